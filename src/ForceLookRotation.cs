/*
 * When the player object itself enters (matched by reference, not by tag), every listed enemy is
 * turned toward lookTarget. With restoreLookOnExit set, leaving passes null to undo it.
 */
using UnityEngine;

public class ForceLookRotation : MonoBehaviour {

	public EnemyAnimationController[] enemies;
	public Transform lookTarget;

	public bool restoreLookOnExit = false;

	private LevelEnemies lvlEnemies;

	void Start()
	{
		lvlEnemies = LevelEnemies.GetLevelEnemies();
	}
	void OnTriggerEnter(Collider other)
	{
		if(other.gameObject == lvlEnemies.PlayerGObj)
		{
			foreach(EnemyAnimationController enemy in enemies)
			{
				if(enemy != null)
				{
					enemy.ForceLookRotation(lookTarget);
				}
			}
		}
	}
	void OnTriggerExit(Collider other)
	{
		if(restoreLookOnExit)
		{
			if(other.gameObject == lvlEnemies.PlayerGObj)
			{
				foreach(EnemyAnimationController enemy in enemies)
				{
					if(enemy != null)
					{
						enemy.ForceLookRotation(null);
					}
				}
			}
		}
	}
}
