/*
 * When enabled, asks the bar manager, if one exists, to set its consumable name.
 */
using UnityEngine;

public class OnEnableGetConsumable : MonoBehaviour {
	
	void OnEnable ()
	{
		BarManager manager = BarManager.FindBarManager();
		if(manager != null)
			manager.SetConsumableName();
	}
}
