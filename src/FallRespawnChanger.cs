/*
 * When the player enters, points every listed FallTrigger at a new respawn Transform, skipping
 * null entries and doing nothing while a fall runs.
 */
using UnityEngine;

public class FallRespawnChanger : MonoBehaviour {

	public Transform newRespawnPoint;
	public FallTrigger[] affectedTriggers;
	
	void OnTriggerEnter(Collider c)
	{
		if(c.CompareTag("Player"))
		{
			ChangeRespawn(newRespawnPoint);
		}
		
	}
	public void ChangeRespawn(Transform newRespawn)
	{
		if(!FallTrigger.fallTriggered.triggered)
		{
			foreach(FallTrigger fall in affectedTriggers)
			{
				if(fall != null)
				{
					fall.ChangeRespawn(newRespawn);
				}
			}
		}
	}
}
