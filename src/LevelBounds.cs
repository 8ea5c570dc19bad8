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
		Transform telefo = lvlEnemies.PlayerGObj.transform;
		if(telefo.position.z < bounds.z)
		{
			telefo.position = new Vector3(telefo.position.x, telefo.position.y, bounds.z);
		}
		else if(telefo.position.z > bounds.w)
		{
			telefo.position = new Vector3(telefo.position.x, telefo.position.y, bounds.w);
		}
	}
}
