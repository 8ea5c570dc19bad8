/*
 * Every loopDuration seconds, while the player is inside shakeZone, plays the door particles and
 * sound and shakes the camera by an amount set by the player's distance from the door.
 */
using UnityEngine;
using System.Collections;

public class DoorStomp : MonoBehaviour {

	public Vector2 shakeMod = new Vector2( 0.4f, 0.05f );
	public float loopDuration = 5f;
	public float maxDistanceShake = 25;
	public PlaySound doorSound;
	public PlayerInsider shakeZone;
	public ParticleSystem[] particles;

	private MouseCamera cam;
	private LevelEnemies lvlEnemies;
	
	void Start () {
		cam = MouseCamera.GetMouseCamera();
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		StartCoroutine("DoorActions");
	}

	void StopDoor() {
		// Stopping by name works because the coroutine was started with the same string.
		StopCoroutine("DoorActions");
		gameObject.SetActive(false);
	}
	
	IEnumerator DoorActions() {
		while(true) {
			yield return new WaitForSeconds(loopDuration);
			if( shakeZone.IsInside() ) {
				foreach( var part in particles ) {
					part.Play();
				}
				doorSound.PlayTheSound();
				// Lerp clamps distance / maxDistanceShake to the range 0 to 1. With the defaults,
				// 12.5 units away gives 0.05 + 0.5 × 0.35 = 0.225, and 25 units or more gives 0.4.
				cam.StartShake(Mathf.Lerp( shakeMod.y, shakeMod.x, Vector3.Distance(lvlEnemies.PlayerGObj.transform.position, transform.position) / maxDistanceShake ));
			}
		}
	}
}
