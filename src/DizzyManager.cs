/*
 * Each frame calls HideDizzy on the player's PlayerAttributes while InDizzy is false, and destroys
 * this component once LevelEnemies or its player object is missing.
 */
using UnityEngine;

public class DizzyManager : MonoBehaviour
{
    private LevelEnemies lvlEnemies;

    private void Awake()
    {
        lvlEnemies = LevelEnemies.GetLevelEnemies();
    }

    private void Update()
    {
        if (lvlEnemies != null && lvlEnemies.PlayerGObj != null)
        {
            PlayerAttributes playerAttrs = lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>();
            if (playerAttrs != null && !playerAttrs.InDizzy())
                playerAttrs.HideDizzy();
        }
        else
        {
            Destroy(this);
        }
    }
}
