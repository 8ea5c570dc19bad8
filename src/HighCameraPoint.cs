/*
 * Sets the shared HighCameraPoint flag while a Player-tagged collider is inside this trigger and
 * clears it on exit.
 */
using UnityEngine;

public class HighCameraPoint : MonoBehaviour {

    private LevelEnemies lvlEnemies;

    void Start()
    {
	lvlEnemies = LevelEnemies.GetLevelEnemies();
    }

    void OnTriggerEnter(Collider c)
    {
	if(c.tag == "Player")
	{
	    lvlEnemies.HighCameraPoint = true;
	}
    }

    void OnTriggerExit(Collider c)
    {
	if(c.tag == "Player")
	{
	    lvlEnemies.HighCameraPoint = false;
	}
    }
}
