/*
 * Starts the level's slow-motion effect using four values kept together in one Vector4 so they can
 * be edited in the inspector.
 */
using UnityEngine;

public class BulletTimeActivator : MonoBehaviour
{
    public Vector4 bulletValues = new Vector4(0.05f, 0, 0.02f, 0.015f);
    private LevelEnemies lvlEnemies;
    private void Awake()
    {
        lvlEnemies = LevelEnemies.GetLevelEnemies();
    }

    public void BulletTime()
    {
        lvlEnemies.BulletTime(bulletValues.x, bulletValues.y, bulletValues.z, bulletValues.w, 1, true);
    }
}
