/*
 * When enabled, puts this object under the player object, unless it is already there.
 */
using UnityEngine;

public class OnEnableAttachToPlayer : MonoBehaviour {

	void OnEnable ()
	{
		LevelEnemies lvlEnemies = LevelEnemies.GetLevelEnemies();
		if(lvlEnemies.PlayerGObj != null && transform.parent !=  lvlEnemies.PlayerGObj.transform)
		{
			// The previous world position is reused as the local offset under the player.
			Vector3 localP = transform.position;
			transform.parent = lvlEnemies.PlayerGObj.transform;
			transform.localPosition = localP;
		}
	}
}
