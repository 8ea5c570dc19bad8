/*
 * Drives the statue room from statuesSwitch. At Start, CheckSwitchs(true) restores the saved state
 * at once, hiding destroyed statues and seals; FadeSeals later runs the same checks as gradual
 * fades. Destroying the statue raises the switch and plays showDoor's cutscene. WaitEvents waits
 * for that cutscene before activating the listed waves and objects, and StopThis records cutSeen
 * and switches the manager off once the switch is greater than 3.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EstatuasFolkloreManager : MonoBehaviour
{

    public E_PSwitchs statuesSwitch = E_PSwitchs.FOLKLORE_ENTRANCESTATUES;
    public int thisLevelStatueValue = 2;

    public E_PSwitchs cutSeen = E_PSwitchs.FOLKLORE_SEALDOOR;
    public int cutSeenValue = 1;

    public EnemiesWave[] oleadas;
    public GameObject[] activateWithWaves;

    public ParticleSystem smokeStatue;
    public MaterialFader[] sealsFade;

    public InteractArea showDoor;
    public GameObject statue;

    private PersistentSwitchs switchs;

    public float fadeSpeed = -2.5f;

    /// <summary>
    /// Cleared when Start replays the door cutscene for an already finished room, so ActivaOleadas
    /// then skips the waves and objects.
    /// </summary>
    private bool activatesWave = true;

    void Start()
    {
        switchs = PersistentData.FindPersistenData().Switchs;
        CheckSwitchs(true);
    }

    void CheckSwitchs(bool instant)
    {
        if (switchs.LesserThan(statuesSwitch, 0))
        {
            //Si no has pasado por esta estancia las estatuas estan permanentemente intactas.
            return;
        }

        // Above 3 the room is finished; the values 1 and 2 each mark one fallen statue, matching
        // seal 0 and seal 1.
        if (switchs.GreaterThan(statuesSwitch, 3))
        {
            //Esta estancia está destruida y el sello se ha activado
            if (instant)
            {
                if (smokeStatue != null)
                {
                    smokeStatue.gameObject.SetActive(false);
                }
                if (statue != null)
                {
                    Destroy(statue);
                }

                // Once cutSeen is reached the manager switches itself off; otherwise the door
                // cutscene plays again, without waves.
                if (switchs.GreaterThan(cutSeen, cutSeenValue))
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    if (showDoor != null)
                    {
                        activatesWave = false;
                        showDoor.ActivateCutscene();
                    }
                }
            }
            else
            {
                for (int iSeal = 0; iSeal < sealsFade.Length; ++iSeal)
                {
                    //Activamos el fade de sello de los sellos destruidos para tener un FadeOut gradual
                    if (sealsFade[iSeal].gameObject.activeSelf)
                        FadeSeal(iSeal, fadeSpeed);
                }
            }
        }
        else
        {
            if (switchs.EqualValue(statuesSwitch, 1))
            {
                //Estatua de piedra destruida
                if (instant)
                {
                    if (sealsFade.Length > 0)
                    {
                        sealsFade[0].gameObject.SetActive(false);
                    }
                    // The seal is hidden in every level, but the statue is removed only where
                    // thisLevelStatueValue matches the value recorded.
                    if (statue != null && thisLevelStatueValue == 1)
                    {
                        if (smokeStatue != null)
                        {
                            smokeStatue.gameObject.SetActive(false);
                        }
                        Destroy(statue);
                    }
                }
                else
                {
                    FadeSeal(0, fadeSpeed);
                }
            } else
            {
                if (switchs.EqualValue(statuesSwitch, 2))
                {
                    //Estatua de fuego destruida
                    if (instant)
                    {
                        if (sealsFade.Length > 1)
                        {
                            sealsFade[1].gameObject.SetActive(false);
                        }
                        if (statue != null && thisLevelStatueValue == 2)
                        {
                            if (smokeStatue != null)
                            {
                                smokeStatue.gameObject.SetActive(false);
                            }
                            Destroy(statue);
                        }
                    }
                    else
                    {
                        FadeSeal(1, fadeSpeed);
                    }
                }
            }
        }
    }

    void EstatuaDestruida()
    {
        // When the switch is already greater than 1 it is raised to 3; otherwise it is raised to
        // thisLevelStatueValue.
        if (switchs.GreaterThan(statuesSwitch, 1))
        {
            //Segunda vez que se destruye la estatua en esta sesión
            switchs.IncreaseUpTo(statuesSwitch, 3);
        } else
        {
            switchs.IncreaseUpTo(statuesSwitch, thisLevelStatueValue);
        }

        if (smokeStatue != null)
        {
            // Stops new smoke while letting the particles already emitted play out.
            smokeStatue.enableEmission = false;
        }
        if (showDoor != null)
        {
            showDoor.ActivateCutscene();
        }
    }

    IEnumerator WaitEvents( )
    {
        //Esperamos a que termine la primera
        if (showDoor != null)
        {
            while (showDoor.UsingItem)
                yield return 0;
        }

        // Runs only after the door cutscene ends, so the waves never start during it.
        ActivaOleadas();
    }

    void ActivaOleadas()
    {
        if (activatesWave)
        {
            foreach (EnemiesWave ew in oleadas)
            {
                ew.ForceActivateWaveGob();
            }

            foreach (GameObject go in activateWithWaves)
            {
                if (go != null)
                    go.SetActive(true);
            }
        }

        StartCoroutine(StopThis());
    }

    IEnumerator StopThis()
    {
        // Always yields one frame before testing UsingItem, then waits for the cutscene to end.
        do { yield return 0; } while (showDoor.UsingItem);

        // Only a finished room records cutSeen and disables the manager; otherwise it stays
        // active.
        if (switchs.GreaterThan(statuesSwitch, 3))
        {
            switchs.IncreaseUpTo(cutSeen, cutSeenValue);
            gameObject.SetActive(false);
        }
    }

    void FadeSeals()
    {
        CheckSwitchs(false);
    }

    void FadeSeal(int sealNum, float speed )
    {
        // Indices beyond sealsFade are ignored, so a room with fewer seals skips that fade.
        if (sealsFade.Length > sealNum)
        {
            sealsFade[sealNum].Fade(speed);
            StartCoroutine(RemoveSeal(sealNum));
        }
    }

    IEnumerator RemoveSeal(int sealNum)
    {
        // Waits for the fade and then for any door cutscene before hiding the seal; the seal at
        // index 2 stays active.
        do
        {
            yield return 0;
        } while (sealsFade[sealNum].IsFading());
        do
        {
            yield return 0;
        } while (showDoor.UsingItem);
        if (sealNum != 2)
        {
            sealsFade[sealNum].gameObject.SetActive(false);
        }
    }
}
