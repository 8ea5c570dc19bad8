/*
 * While the player is inside this trigger, each listed enemy switches to the secondary behaviour
 * at the same index in iaNum. When the player leaves, their main behaviour comes back, unless
 * restoreIaOnExit is off.
 */
using UnityEngine;

public class SetSecondaryIA : MonoBehaviour {
	public IA[] enemies;
	public int[] iaNum;
	public bool restoreIaOnExit = true;
	
	private LevelEnemies lvlEnemies;
	
	private void Start () {
		lvlEnemies = LevelEnemies.GetLevelEnemies ();
	}
	
	private void OnTriggerEnter (Collider other) {
		if (other.gameObject == lvlEnemies.PlayerGObj) {
			for (int i = 0; i < enemies.Length; i++) {
				IA target = enemies[i];
				if (target != null)
					target.SetSecondaryIA ( iaNum[i] );
			}
		}
	}
	
	private void OnTriggerExit (Collider other) {
		if (restoreIaOnExit && other.gameObject == lvlEnemies.PlayerGObj) {
			for (int i = 0; i < enemies.Length; i++) {
				IA target = enemies[i];
				if (target != null)
					target.RestoreMainIA ();
			}
		}
	}
}
