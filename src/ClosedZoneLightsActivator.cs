/*
 * Turns the level lights on when the player enters this trigger and off when the player leaves,
 * through LevelEnemies.TurnLight.
 */
using UnityEngine;

public class ClosedZoneLightsActivator : MonoBehaviour
{
    private LevelEnemies lvlEnemies;
    private void Start()
    {
        lvlEnemies = LevelEnemies.GetLevelEnemies();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            lvlEnemies.TurnLight(true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            lvlEnemies.TurnLight(false);
        }
    }
}
