/*
 * Sends one configurable message to a target on enable, and another message to a possibly
 * different target on disable. Either send is skipped if its target or its message is unset.
 */
using UnityEngine;

public class OnEnableSendMessage : MonoBehaviour {

	public GameObject target;
	public GameObject disableTarget;

	public bool activateTargetIfInactive = false;
	public string message = string.Empty;
	public string disableMessage = string.Empty;
	
	void OnEnable ()
	{
		if(target && !string.IsNullOrEmpty(message))
		{
			// When the flag is set, an inactive target is activated before the message is sent;
			// the same flag governs both targets.
			if(activateTargetIfInactive && !target.activeSelf)
				target.SetActive(true);
			target.SendMessage(message);
		}
	}

	void OnDisable ()
	{
		if(disableTarget && !string.IsNullOrEmpty(disableMessage))
		{
			if(activateTargetIfInactive && !disableTarget.activeSelf)
				disableTarget.SetActive(true);
			disableTarget.SendMessage(disableMessage);
		}
	}
}
