/*
 * Saves progress when the player enters its trigger or when another script asks, storing the scene
 * and this object's name as the checkpoint. SaveGame skips saving while the checkpoint is
 * temporarily disabled or the player is dead, and can disable itself afterwards. SaveAfterCuts
 * waits for cutscenes to end before saving, and MovePlayerHere respawns the player at spawnPoint.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

public class CheckPoint : MonoBehaviour
{
    public GameObject spawnPoint;
    public bool fullHP = false;
    public bool onDisableTurnOffCollider = false;
    public bool destroyAfterSave = false;
    public bool saveGame = true;

    private bool tempDisabled;

    private float nextTrigger = 0;

    private PersistentData pData;
    private LevelEnemies lvlEnemies;

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            // Entering saves at most once per 20 s, and every entry restarts that window, so
            // walking in and out repeatedly does not save again.
            if (Time.time > nextTrigger)
            {
                SaveGame();
            }
            nextTrigger = Time.time + 20;
        }
    }

    public void SaveGame()
    {
        // tempDisabled blocks both saving and self-disabling.
        if (!tempDisabled)
        {
            if (saveGame)
            {
                if (pData == null)
                {
                    pData = PersistentData.FindPersistenData();
                }

                if (lvlEnemies == null)
                {
                    lvlEnemies = LevelEnemies.GetLevelEnemies();
                }
                if (lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().IsDead)
                {
                    return;
                }

                // With cheats active, the player rests before the save.
                if (pData.cheatsActive)
                {
                    lvlEnemies.Rest();
                }
                SetCheckPoint();
                lvlEnemies.ShowSaveImage();
            }
            if (destroyAfterSave)
            {
                Disable();
            }
        }
    }

    public void SaveWhenCutscenesAreOver()
    {
        StartCoroutine(SaveAfterCuts());
    }
    /// <summary>
    /// Checks once per frame and saves only after no cutscene has been running for more than 1 s in
    /// a row; any cutscene restarts the wait.
    /// </summary>
    IEnumerator SaveAfterCuts()
    {
        if (lvlEnemies == null)
        {
            lvlEnemies = LevelEnemies.GetLevelEnemies();
        }
        float minWaitTime = 1;
        float exitTime = 0;
        while (true)
        {
            yield return 0;
            if (lvlEnemies.GetCurrentCutscene() == null)
            {
                if (exitTime == 0)
                {
                    exitTime = Time.time;
                }
                else if (Time.time > exitTime + minWaitTime)
                {
                    break;
                }
            }
            else
            {
                exitTime = 0;
            }
        }

        SaveGame();
    }

    public void SetCheckPoint()
    {
        if (pData == null)
        {
            pData = PersistentData.FindPersistenData();
        }
        // The scene name and the GameObject's name together identify this checkpoint.
        pData.SetCheckPoint(Application.loadedLevelName, gameObject.name, false, fullHP, saveGame);
    }

    void MovePlayerHere()
    {
        if (lvlEnemies == null)
        {
            lvlEnemies = LevelEnemies.GetLevelEnemies();
        }

        lvlEnemies.RestartAtPoint(spawnPoint.transform);
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawIcon(spawnPoint.transform.position, "climb_node.psd");
    }

    public void Disable()
    {
        tempDisabled = true;
        if (onDisableTurnOffCollider)
        {
            GetComponent<Collider>().enabled = false;
        }
    }
    public void Enable()
    {
        tempDisabled = false;
        if (onDisableTurnOffCollider)
        {
            GetComponent<Collider>().enabled = true;
        }
    }

    /// <summary>
    /// Re-enables the checkpoint first, so a disabled checkpoint still saves.
    /// </summary>
    public void ForceSave()
    {
        Enable();
        SaveGame();
    }
}
