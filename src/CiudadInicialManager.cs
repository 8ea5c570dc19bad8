/*
 * Manages the town tutorial. If the first red lady talk switch is already set, she is removed.
 * Otherwise her talk starts the first wave and shows fight hints one at a time, each after its
 * wait, and a talk box appears a short time after the wave ends.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

public class CiudadInicialManager : MonoBehaviour
{
    public EnemiesWave firstWave;
    public GameObject firstTutorial;
    public float[] fightWaits;
    public GameObject[] fightTutorials;
    public AnimatorSetBool redLady;

    public GameObject talkBoxPostCombat;
    public float postCombatWait = 1;

    public E_PSwitchs firstLadyTalk = E_PSwitchs.CITY_FIRSTREDLADY;

    private void Start()
    {
        if (PersistentData.FindPersistenData().Switchs.IsActive(firstLadyTalk))
        {
            Destroy(redLady.gameObject);
        }
    }

    private void RedLadyFirstTalk()
    {
        firstWave.InitEnemiesWave();
        redLady.SetBool();
        StartCoroutine(fightTutorialTexts());
    }

    /// <summary>
    /// Waits add up: hint i appears fightWaits[i] seconds after hint i-1, so fightTutorials needs
    /// at least as many entries as fightWaits.
    /// </summary>
    IEnumerator fightTutorialTexts()
    {
        for(int i=0; i<fightWaits.Length; i++)
        {
            yield return new WaitForSeconds(fightWaits[i]);
            fightTutorials[i].SetActive(true);
        }
    }

    private void TutorialWaveFinished()
    {
        StartCoroutine(postCombatTalkBox());
    }

    IEnumerator postCombatTalkBox()
    {
        yield return new WaitForSeconds(postCombatWait);
        talkBoxPostCombat.SetActive(true);
    }

    private void ShowFirstTutorial()
    {
        firstTutorial.SetActive(true);
    }
}
