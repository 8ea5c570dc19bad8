/*
 * Switches every direct child of its object on or off together, as the inventory does with the
 * equipped marker of a row.
 */
using UnityEngine;

public class ChildManager : MonoBehaviour {

	public void ActivateChildren()
	{
		SetChildren(true);
	}

	public void DeactivateChildren()
	{
		SetChildren(false);
	}

	void SetChildren(bool state)
	{
		for(int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(state);
		}
	}
}
