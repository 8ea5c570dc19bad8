/*
 * The walls of a boss arena. EnemiesWave sends CloseZone when its wave starts, which raises the
 * walls and, when asked to change the lights, turns the closed zone light on around the player;
 * OpenZone, sent when the wave ends, drops the walls and turns off the light it turned on.
 */
using UnityEngine;

public class ClosedZone : MonoBehaviour {

	public GameObject[] walls;
	public bool turnsLight = true;

	private bool lightOn;

	public void CloseZone(bool changeLights)
	{
		SetWalls(true);
		lightOn = turnsLight && changeLights;
		if(lightOn)
		{
			LevelEnemies.GetLevelEnemies().TurnLight(true);
		}
	}

	public void OpenZone()
	{
		SetWalls(false);
		if(lightOn)
		{
			LevelEnemies.GetLevelEnemies().TurnLight(false);
			lightOn = false;
		}
	}

	void SetWalls(bool up)
	{
		foreach(GameObject wall in walls)
		{
			if(wall != null)
			{
				wall.SetActive(up);
			}
		}
	}
}
