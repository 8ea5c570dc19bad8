/*
 * Tracks whether a matching collider is inside this trigger, matching by exact object name when
 * nameExactly is set and by tag otherwise. ForceInside sets the flag without any entry, and only a
 * matching exit clears it.
 */
using UnityEngine;

public class PlayerInsider : MonoBehaviour {

	public string nameExactly;
	public string tag = "Player";

	bool playerInside;

	// Al entrar un objeto al area del trigger.
	//************************************
	void OnTriggerEnter(Collider other) {
		if((string.IsNullOrEmpty(nameExactly) && other.tag == tag)
		|| (! string.IsNullOrEmpty(nameExactly) && other.name == nameExactly))
		{
			playerInside = true;
		}
	}
	//************************************

	void OnTriggerExit(Collider other) {
		if((string.IsNullOrEmpty(nameExactly) && other.tag == tag)
		|| (! string.IsNullOrEmpty(nameExactly) && other.name == nameExactly))
		{
			playerInside = false;
		}
	}

	public bool IsInside()
	{
		return playerInside;
	}

	public void ForceInside()
	{
		playerInside = true;
	}
}
