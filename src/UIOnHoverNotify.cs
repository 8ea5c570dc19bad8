/*
 * Passes NGUI's hover event on: when the pointer or keyboard moves onto this object, functionName
 * is sent to target with this object as the argument.
 */
using UnityEngine;

public class UIOnHoverNotify : MonoBehaviour {

	public GameObject target;
	public string functionName = "OnHoverItem";

	void OnHover(bool isOver)
	{
		if(isOver && target != null)
		{
			target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}
