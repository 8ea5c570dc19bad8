/*
 * When a Player-tagged collider enters, gives the hunter this zone's close and far search points
 * and their wait ranges.
 */
using UnityEngine;

public class MalekithSearchNewZone : MonoBehaviour {
	
	public MalekithIA malekith;
	public TeleportPoint closePoint, farPoint;
	public Vector2 closeWaitRange, farWaitRange;
	public bool startsClose;
	public bool movesOnEnter = true;
	
	void OnTriggerEnter(Collider other) {
		if(other.tag == "Player")
		{
			malekith.SetNewSearchSpot(closePoint, farPoint, closeWaitRange, farWaitRange, startsClose, movesOnEnter);
		}
	}
}
