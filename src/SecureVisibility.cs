/*
 * Forces zoneActivator to enter only if the player was not already inside, and later forces the
 * exit only in that case; call TurnOnVisibility first.
 */
using UnityEngine;

public class SecureVisibility : MonoBehaviour {

	public GameObjectActivator zoneActivator;
	bool playerWasInside;

	public void TurnOnVisibility()
	{
		playerWasInside = zoneActivator.PlayerIsInside;
		if (!playerWasInside)
		{
			zoneActivator.ForceEnter();
		}
	}

	public void TurnOffVisibility()
	{
		if (!playerWasInside)
		{
			zoneActivator.ForceExit();
		}
	}
}
