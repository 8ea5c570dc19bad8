/*
 * Forwards an animation event name to TriggerEvent on targetEvent; this SendMessage requires a
 * receiver.
 */
using UnityEngine;

public class AnimEventTrigger : MonoBehaviour {
	public GameObject targetEvent;

	public void TriggerEvent ( string eventName ){
		targetEvent.SendMessage("TriggerEvent", eventName);
	}
}
