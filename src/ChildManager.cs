/*
 * Switches the direct children of its object that show no text on or off together, as the
 * inventory does with the equipped marker of a row; a child with a label (the row's amount) stays
 * shown.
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
			if(transform.GetChild(i).GetComponent<UILabel>() == null)
				transform.GetChild(i).gameObject.SetActive(state);
		}
	}
}
