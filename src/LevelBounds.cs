/*
 * Each frame clamps the player object's Z position between bounds.z and bounds.w, leaving X and Y
 * untouched.
 */
using UnityEngine;

public class LevelBounds : MonoBehaviour {
	
	public Vector4 bounds;
	//x = lowX
	//y = highX
	//z = lowZ
	//w = highZ
	private LevelEnemies lvlEnemies;
	
	// Use this for initialization
	void Start () {
		lvlEnemies = LevelEnemies.GetLevelEnemies();
	}
	
	// Update is called once per frame
	void Update () {
		// The player is read from the manager every frame, so this always uses whatever object the
		// manager reports now.
		Transform player = lvlEnemies.PlayerGObj.transform;
		if(player.position.z < bounds.z)
		{
			player.position = new Vector3(player.position.x, player.position.y, bounds.z);
		}
		else if(player.position.z > bounds.w)
		{
			player.position = new Vector3(player.position.x, player.position.y, bounds.w);
		}
	}
}
