/*
 * Each parameterless SetRespawnN method can be reached by name, for example through SendMessage.
 * It points every fall trigger in deathZones at respawnPoints[N].
 */
using UnityEngine;

public class SetDeathZoneSpawn : MonoBehaviour {
	public Transform[] respawnPoints;
	public FallTrigger[] deathZones;
	
	private void SetRespawn (int num) {
		foreach (FallTrigger fall in deathZones) {
			// respawnPoints needs more than N entries for SetRespawnN to find its point.
			fall.respawnPoint = respawnPoints[num];
		}
	}
	
	private void SetRespawn0 () { SetRespawn (0); }
	
	private void SetRespawn1 () { SetRespawn (1); }
	
	private void SetRespawn2 () { SetRespawn (2); }
	
	private void SetRespawn3 () { SetRespawn (3); }
	
	private void SetRespawn4 () { SetRespawn (4); }
	
	private void SetRespawn5 () { SetRespawn (5); }
	
	private void SetRespawn6 () { SetRespawn (6); }
	
	private void SetRespawn7 () { SetRespawn (7); }
	
	private void SetRespawn8 () { SetRespawn (8); }
	
	private void SetRespawn9 () { SetRespawn (9); }
	
	private void SetRespawn10 () { SetRespawn (10); }
}
