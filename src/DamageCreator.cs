/*
 * Each press of onPressKey spawns cubePrefab at the player's current position and rotation.
 */
using UnityEngine;

public class DamageCreator : MonoBehaviour {
	public GameObject cubePrefab;
	public KeyCode onPressKey;

	LevelEnemies lvlEnemies;

	void Start () {
		lvlEnemies = LevelEnemies.GetLevelEnemies();
	}

	void Update () {
		if (Input.GetKeyDown(onPressKey)) {
			Instantiate(cubePrefab, lvlEnemies.PlayerGObj.transform.position, lvlEnemies.PlayerGObj.transform.rotation);
		}
	}
}
