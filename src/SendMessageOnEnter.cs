/*
 * Sends a named message to a target object when the player enters this trigger, and an optional
 * second message when the player leaves. It removes itself when it has no target or no messages.
 */
using UnityEngine;

public class SendMessageOnEnter : MonoBehaviour
{
	public GameObject target;
	public bool activateTargetIfInactive;
	public bool destroyOnUse;
	public string message = string.Empty;
	public string exitMessage = string.Empty;
	public bool destroyAlsoGob = true;
	
	private LevelEnemies lvlEnemies;
	private bool isInside;
	
	private void Start ()
	{
		CheckAvailable();
		lvlEnemies = LevelEnemies.GetLevelEnemies ();
	}
	
	private void CheckAvailable ()
	{
		if (target == null || (string.IsNullOrEmpty(message) && string.IsNullOrEmpty(exitMessage)))
			DestroyThis();
	}
	
	private void OnTriggerEnter (Collider other)
	{
		// Start is run here if a trigger event arrives before Start has looked up the level.
		if (lvlEnemies == null)
			Start ();
		if (lvlEnemies != null && other.gameObject == lvlEnemies.PlayerGObj) {
			isInside = true;
			CheckAvailable();
			SendIt ();
		}
	}
	
	private void OnTriggerExit (Collider other)
	{
		// An exit message is sent only after the player's own entry was seen.
		if (isInside && other.gameObject == lvlEnemies.PlayerGObj && !string.IsNullOrEmpty(exitMessage)) {
			CheckAvailable();
			SendMsg(exitMessage);
			isInside = false;
		}
	}
	
	private void SendIt ()
	{
		SendMsg (message);
	}
	
	private void SendMsg (string msg)
	{
		if (!string.IsNullOrEmpty (msg) && target != null) {
			// An inactive target gets nothing unless activateTargetIfInactive is set, which
			// activates it first.
			if (target.activeSelf || activateTargetIfInactive) {
				if (activateTargetIfInactive && !target.activeSelf) {
					target.SetActive(true);
				}
				target.SendMessage (msg);
				// Removal happens after the first message sent, so with destroyOnUse no exit
				// message follows an entry message.
				if (destroyOnUse) {
					DestroyThis ();
				}
			}
		}
	}
	
	private void DestroyThis () {
		if (destroyAlsoGob) {
			Destroy (gameObject);
		} else {
			Destroy (this);
		}
	}
}
