/*
 * Deactivates target, which defaults to this GameObject when left unset.
 */
using UnityEngine;

public class TurnOffReceiver : MonoBehaviour 
{
	public GameObject target;

	void Start () 
	{
		if (target == null)
		{
			target = gameObject;
		}
	}

	public void TurnOff()
	{
		target.SetActive(false);
	}
}
