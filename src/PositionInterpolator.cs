/*
 * Each frame places this object on the line from origenPos to the player, at fraction
 * lerpToPlayer; 0.9 puts it 90% of the way to the player.
 */
using UnityEngine;

public class PositionInterpolator : MonoBehaviour {

	public float lerpToPlayer = 0.9f;
	public Transform origenPos;
	private LevelEnemies lvlEnemies;
	
	// Use this for initialization
	void Start () {
		lvlEnemies = LevelEnemies.GetLevelEnemies();
	}
	
	// Update is called once per frame
	void Update () {
		transform.position = Vector3.Lerp(origenPos.position, lvlEnemies.PlayerGObj.transform.position, lerpToPlayer);
	}
}
