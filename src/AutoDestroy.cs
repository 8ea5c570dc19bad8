/*
 * Counts down from time, then asks LevelEnemies to remove the target as an effect and destroys it,
 * or only deactivates it when destroyGob is false. The countdown either subtracts frame time and
 * restarts on every enable or disable, or, with useRealTimeSinceAwake, runs on real time from
 * Awake, so time scale and toggling don't change it.
 */
using UnityEngine;

// Will automatically destroy a GameObject after a delay.  Useful for killing effects attached to a dead enemy.
// If "destroyParent" is set to true, it will destroy the parent of the game object
// NOTE: This script might have problems if it's attached to a gameobject that gets disabled.
public class AutoDestroy : MonoBehaviour {
	public bool destroyParent = false;
	public bool useRealTimeSinceAwake = false;
	public float time = 1.0f;
	public bool destroyGob = true;
	private float remainingTime = 100000f;
	private float awakeTime;

	// Use this for initialization
	void Awake () {
		remainingTime = time;
		awakeTime = Time.realtimeSinceStartup + time;
	}
		
	void OnEnable() {
		if(!useRealTimeSinceAwake)
			remainingTime = time;
	}
	
	void OnDisable() {
		if(!useRealTimeSinceAwake)
			remainingTime = time;
	}

	// Update is called once per frame
	void Update () {
		if(useRealTimeSinceAwake)
			remainingTime = awakeTime - Time.realtimeSinceStartup;
		else
			remainingTime -= Time.deltaTime;
		
		if (remainingTime < 0)
			DestroyGob(destroyParent && transform.parent != null? transform.parent.gameObject: gameObject);
	}
	
	void DestroyGob(GameObject toDestroy) {
		if(destroyGob) {
			LevelEnemies lvlEnemies = LevelEnemies.GetLevelEnemies();
			if (lvlEnemies != null)
				lvlEnemies.RemoveEffect(toDestroy != null? toDestroy.transform : null);
			GameObject.Destroy(toDestroy);
		}
		else {
			toDestroy.SetActive(false);
		}
	}
}
