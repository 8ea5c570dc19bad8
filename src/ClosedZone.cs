/*
 * The walls of a boss arena. CloseZone(true) raises the walls and turns the closed zone light on
 * around the player; CloseZone(false) opens the arena again.
 */
using UnityEngine;

public class ClosedZone : MonoBehaviour {

	public GameObject[] walls;
	public bool turnsLight = true;

	public void CloseZone(bool close)
	{
		foreach(GameObject wall in walls)
		{
			if(wall != null)
			{
				wall.SetActive(close);
			}
		}
		if(turnsLight)
		{
			LevelEnemies.GetLevelEnemies().TurnLight(close);
		}
	}
}
