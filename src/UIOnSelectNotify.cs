/*
 * Passes NGUI's select event on: when this object is selected, functionName is sent to target
 * with this object as the argument.
 */
using UnityEngine;

public class UIOnSelectNotify : MonoBehaviour {

	public GameObject target;
	public string functionName = "OnSelectItem";

	void OnSelect(bool isSelected)
	{
		if(isSelected && target != null)
		{
			target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}
