/*
 * Runs arena rounds. The static currWave indexes waves, and firstWaveFight splits wave indices
 * into trials: 0–9, 10–24 and 25–74. Start begins the current round when currWave is valid.
 * WaveFinished advances to the next wave, and at the end of a trial reads the reward switch to
 * decide whether to play the reward cutscene, leave the palace, or continue after a pause. Because
 * currWave is static, it keeps its value when scenes change.
 */
using System.Collections.Generic;

using UnityEngine;

public class BloodyPalace : MonoBehaviour
{
    public EnemiesWave[] waves;
    public InteractArea[] alternativeToWaves;
    public ChangeScene exit;
    public InteractArea[] rewardsCut;

    private PersistentData pData;

    private float pauseBetweenFights = 2;

    /// <summary>
    /// -1 means no arena run is in progress.
    /// </summary>
    public static int currWave = -1;

    private int[] firstWaveFight = { 0, 10, 25, 75 };
    private int trialIndex = -1;
    /// <summary>
    /// Finds the trial whose range contains currWave: currWave 12 satisfies 10 &lt;= 12 &lt; 25,
    /// giving 1. Values of 75 or more, and -1, give -1.
    /// </summary>
    private int GetTrialIndex {
        get {
            for (int i = 0; i < firstWaveFight.Length - 1; i++)
            {
                if (firstWaveFight[i] <= currWave && firstWaveFight[i + 1] > currWave)
                {
                    return i;
                }
            }
            return -1;
        }
    }
    /// <summary>
    /// At the first wave of the next trial, returns the reward switch value for the trial just
    /// finished; otherwise returns -1. With trialIndex 0 and currWave 10, it reads rewardsCut[0]'s
    /// switch.
    /// </summary>
    private int WaveGivesItem
    { 
        get
        {
            if (currWave == firstWaveFight[trialIndex + 1])
            {
                return pData.Switchs.GetValue(rewardsCut[trialIndex].triggerSwitch);
            }
            return -1;
        }
    }

    public bool setDefaultWave = false;
    public void Start()
    {
        if (setDefaultWave && currWave == -1)
        {
            currWave = 0;
        }
        // trialIndex is computed only here, so it stays on the trial that was current when the
        // scene started.
        trialIndex = GetTrialIndex;
        if (currWave != -1 && waves.Length > currWave)
        {
            pData = PersistentData.FindPersistenData();

            LevelEnemies lvlEnemies = LevelEnemies.GetLevelEnemies();
            // During arena fights, experience is turned off and HP recovery is cut to a quarter.
            lvlEnemies.ExpAvailable = false;
            lvlEnemies.hpRecoverMult = 0.25f;
            ActivateRound();
        }
        else
        {
            // A wave index with no wave to play resets the arena state.
            currWave = -1;
        }
    }

    void SetWave1()
    {
        currWave = firstWaveFight[0];
    }
    void SetWave2()
    {
        currWave = firstWaveFight[1];
    }
    void SetWave3()
    {
        currWave = firstWaveFight[2];
    }

    private bool ActivateWave()
    {
        if (waves.Length > currWave && waves[currWave] != null)
        {
            waves[currWave].RestartWave();
            // The displayed wave number counts from the start of the trial: currWave 12 in trial 1
            // shows wave 3.
            LevelEnemies.GetLevelEnemies().ShowTranslatedLevelTitle(TextManager.Translate("Wave") + " " + (currWave - firstWaveFight[trialIndex] + 1), string.Empty);
            return true;
        }
        return false;
    }

    private void WaveFinished()
    {
        currWave++;
        // -1 continues to the next round, 0 plays the reward cutscene, 1 leaves the palace, and
        // any other value does nothing.
        switch (WaveGivesItem)
        {
            case -1:
                NextRound();
                break;
            case 0:
                rewardsCut[trialIndex].ActivateCutscene();
                break;
            case 1:
                GoHome();
                break;
            default:
                break;
        }
    }

    private void NextRound()
    {
        StartCoroutine(ActivateNextRound());
    }

    System.Collections.IEnumerator ActivateNextRound()
    {
        yield return new WaitForSeconds(pauseBetweenFights);
        ActivateRound();
    }

    void ActivateRound()
    {
        if (!ActivateWave())
        {
            // When there is no wave object for this index, an alternative cutscene plays in its
            // place.
            alternativeToWaves[currWave].ActivateCutscene();
        }
    }

    private void GoHome()
    {
        // He ganado
        currWave = -1;
        StartCoroutine(ExitPalace());
    }

    System.Collections.IEnumerator ExitPalace()
    {
        yield return new WaitForSeconds(pauseBetweenFights);
        exit.ForceEnter();
    }
}
