/*
 * When enabled, sends OnSelect(true) to target, which must have a receiver for that message.
 */
using UnityEngine;

public class OnEnableSelect : MonoBehaviour {

	public GameObject target;
	
	void OnEnable()
	{
		target.SendMessage("OnSelect", (object)true);
	}
}
