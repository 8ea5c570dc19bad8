/*
 * Drives the forest night seal event from persistent switches: watchSeal holds story progress, and
 * each entry in sealTriggers marks one seal piece as destroyed. Awake reads the saved state, then
 * enables or removes waves, the red lady trigger and her checkpoint to match it. It then calls
 * CheckSwitchs without visuals, so the seal's fade and particles jump straight to the saved state.
 * Later message handlers change switches, save at the red lady checkpoint and call CheckSwitchs,
 * which plays a camera sequence that fades out part of the seal.
 */
using System.Collections.Generic;

using UnityEngine;

public class BosqueInicialNocheSello : MonoBehaviour
{
    /// <summary>
    /// Waves guarding each seal piece, matched by index with sealTriggers; the parent of each wave
    /// is destroyed once its piece is done.
    /// </summary>
    public EnemiesWave[] oleadasSeal;
    public EnemiesWave[] preRedLadyWaves;
    public EnemiesWave[] postRedLadyWaves;
    public InteractArea[] sealTexts;
    public GameObjectActivator waterActivator;
    public SwitchState switchCutscene;
    public ParticleEmitter[] particles;
    public ParticleSystem wallParticle;
    public MeshRenderer selloFade;
    public Collider wallCollider;
    public Transform camPos;
    public GameObject[] interactAreasPreSeal;
    public InteractArea redLadySequence;
    public InteractArea runawaySequence;
    public GameObject redLadyEnemy;
    public GameObject redLadyActivator;
    public CheckPoint redLadyCheckpoint;

    /// <summary>
    /// Number of active seal triggers handled last time, so visuals update only when the count
    /// changes.
    /// </summary>
    private int lastActiveTriggers = 0;
    public float camDuration = 3;
    public float waitOnSealDestruction = 2;

    public E_PSwitchs watchSeal = E_PSwitchs.PS_BOSQUENOCHE_WATCHSEAL;
    public E_PSwitchs[] sealTriggers;

    private PersistentSwitchs Switchs;
    private MouseCamera cam;
    private LevelEnemies lvlEnemies;
    private void Awake()
    {
        lvlEnemies = LevelEnemies.GetLevelEnemies();
        Switchs = PersistentData.FindPersistenData().Switchs;
        CheckSwitchs(true);
        // Until watchSeal is above 2 the seal waves stay disabled; after that the pre-seal
        // interact areas are removed.
        if (!Switchs.GreaterThan(watchSeal, 2))
        {
            foreach (EnemiesWave oleada in oleadasSeal)
            {
                oleada.GetComponent<Collider>().enabled = false;
            }
        }
        else
        {
            DestroyInteractAreasPreSeal();
        }
        // Above 1 the red lady encounter is over, so her activator and the waves before her are
        // removed; otherwise her checkpoint and the later waves stay off until she runs away.
        if (Switchs.GreaterThan(watchSeal, 1))
        {
            Destroy(redLadyActivator);
            foreach (EnemiesWave preRedLadyWave in preRedLadyWaves)
            {
                Destroy(preRedLadyWave.gameObject);
            }
        }
        else
        {
            redLadyCheckpoint.GetComponent<Collider>().enabled = false;
            foreach(EnemiesWave postRedLadyWave in postRedLadyWaves)
            {
                postRedLadyWave.GetComponent<Collider>().enabled = false;
            }
        }

        cam = Camera.main.GetComponent<MouseCamera>();
    }

    /// <summary>
    /// Each ActivateSeal method marks one seal piece, saves at the red lady checkpoint, and updates
    /// the visuals through the camera sequence.
    /// </summary>
    void ActivateSealOne()
    {
        Switchs.Active(sealTriggers[0]);
        redLadyCheckpoint.SaveGame();
        CheckSwitchs();
    }

    void ActivateSealTwo()
    {
        Switchs.Active(sealTriggers[1]);
        redLadyCheckpoint.SaveGame();
        CheckSwitchs();
    }

    void ActivateSealThree()
    {
        Switchs.Active(sealTriggers[2]);
        redLadyCheckpoint.SaveGame();
        CheckSwitchs();
    }

    void ActivateWaves()
    {
        foreach (EnemiesWave oleada in oleadasSeal)
        {
            if (oleada != null)
            {
                oleada.GetComponent<Collider>().enabled = true;
            }
        }
        foreach (EnemiesWave postRedLadyWave in postRedLadyWaves)
        {
            postRedLadyWave.GetComponent<Collider>().enabled = true;
        }
    }

    void StartSealCutscene()
    {
        ActivateWaves();
        DestroyInteractAreasPreSeal();
        waterActivator.ForceEnter();
    }

    void EndSealCutscene()
    {
        waterActivator.ForceExit();
        runawaySequence.GetComponent<Collider>().enabled = false;
        redLadyCheckpoint.GetComponent<Collider>().enabled = true;
        redLadyCheckpoint.SaveGame();
    }

    void CheckSwitchs()
    {
        CheckSwitchs(false);
    }
    /// <summary>
    /// Brings waves and visuals in line with the switches. When watchSeal is above 1 the seal fades
    /// in if it is hidden; otherwise the seal and its particles are switched off. Each active seal
    /// trigger removes its wave group, and each inactive one re-enables it.
    /// </summary>
    void CheckSwitchs(bool ignoreVisuals)
    {
        int totalActive = 0;
        if (Switchs.GreaterThan(watchSeal, 2))
        {
            ActivateWaves();
            if (!selloFade.enabled)
            {
                StartCoroutine(SealAppear());
            }
        }
        else if (Switchs.GreaterThan(watchSeal, 1))
        {
            if (runawaySequence != null)
            {
                runawaySequence.GetComponent<Collider>().enabled = true;
            }
            if (!selloFade.enabled)
            {
                StartCoroutine(SealAppear());
            }
        }
        else
        {
            selloFade.enabled = false;
            wallParticle.enableEmission = false;
            foreach (ParticleEmitter particle in particles)
            {
                particle.emit = false;
            }
        }
        for (int i = 0; i < sealTriggers.Length; i++)
        {
            if (Switchs.IsActive(sealTriggers[i]))
            {
                totalActive++;
                if (oleadasSeal[i] != null)
                {
                    // The null checks here and below treat destroyed waves as null, as Unity does
                    // for destroyed objects.
                    Destroy(oleadasSeal[i].transform.parent.gameObject);
                }
            }
            else
            {
                if (oleadasSeal[i] != null)
                {
                    oleadasSeal[i].transform.parent.gameObject.SetActive(true);
                }
            }
        }

        if (totalActive != lastActiveTriggers)
        {
            if (ignoreVisuals)
            {
                Color toFade = selloFade.material.GetColor("_TintColor");
                // Remaining alpha is the fraction of pieces still intact: with 1 of 3 active it is
                // 2/3.
                toFade.a = 1 - ((float)totalActive / sealTriggers.Length);
                selloFade.material.SetColor("_TintColor", toFade);

                // Emitters are matched by index with pieces, so the first totalActive emitters
                // stop.
                for (int i=0; i < totalActive; i++)
                {
                    if (i < particles.Length && particles[i] != null)
                    {
                        particles[i].emit = false;
                    }
                }
                // When every piece is gone, the wall's particles and collider are switched off,
                // opening the way.
                if (totalActive == particles.Length)
                {
                    wallParticle.enableEmission = false;
                    wallCollider.enabled = false;
                }
            }
            else
            {
                // During play the change is shown through the camera sequence rather than applied
                // at once.
                StartCoroutine(CameraWatch(totalActive));
            }
            lastActiveTriggers = totalActive;
        }
    }

    /// <summary>
    /// After waitOnSealDestruction, moves the camera to camPos if one is set and plays the text for
    /// the latest destroyed piece. It stops the matching emitters and fades the seal, then restores
    /// the camera.
    /// </summary>
    private System.Collections.IEnumerator CameraWatch(int totalActive)
    {
        if (camPos != null)
        {
            yield return new WaitForSeconds(waitOnSealDestruction);
            cam.GetCameraControl();
            cam.transform.position = camPos.position;
            cam.transform.rotation = camPos.rotation;
        }
        if (totalActive > 0)
        {
            StartCoroutine(sealTexts[totalActive - 1].PlayCutscene());
        }

        float startTime = Time.time;
        for (int i = 0; i < totalActive; i++)
        {
            if (i < particles.Length && particles[i] != null)
            {
                particles[i].emit = false;
            }
        }
        if (totalActive == particles.Length)
        {
            wallParticle.enableEmission = false;
            wallCollider.enabled = false;
        }
        Color toFade = selloFade.material.GetColor("_TintColor");
        float startAlpha = toFade.a;
        do
        {
            // Alpha starts at its current value and moves toward the remaining fraction: with 2 of 3
            // pieces done it goes from 2/3 to 1/3.
            toFade.a = Mathf.Lerp(startAlpha, 1 - ((float)totalActive / sealTriggers.Length), ((Time.time - startTime) / camDuration));
            selloFade.material.SetColor("_TintColor", toFade);
            yield return 0;
        } while (Time.time < startTime + camDuration && totalActive > 0 && sealTexts[totalActive-1].UsingItem);
        if (totalActive == particles.Length)
        {
            // When every piece is destroyed, the seal object itself is removed.
            Destroy(selloFade.gameObject);
        }
        if (camPos != null)
        {
            cam.RestoreCameraControl();
        }
    }

    /// <summary>
    /// Turns off the wall particles, fades the seal in from alpha 0 to 1 over camDuration, then
    /// starts every seal emitter.
    /// </summary>
    private System.Collections.IEnumerator SealAppear()
    {
        wallParticle.enableEmission = false;
        Color toFade = selloFade.material.GetColor("_TintColor");
        selloFade.enabled = true;
        float startTime = Time.time;
        do
        {
            toFade.a = Mathf.Lerp(0, 1, (Time.time - startTime) / camDuration);
            selloFade.material.SetColor("_TintColor", toFade);
            yield return 0;
        }
        while (Time.time < startTime + camDuration);
        foreach (ParticleEmitter particle in particles)
        {
            particle.emit = true;
        }
    }

    private void OnDrawGizmos()
    {
        if (camPos != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(camPos.position, 1);
            Gizmos.DrawRay(camPos.position, camPos.forward * 50);
        }
    }

    private void DestroyInteractAreasPreSeal()
    {
        foreach (GameObject area in interactAreasPreSeal)
        {
            Destroy(area);
        }
    }

    private void RedLadyDerrotada()
    {
        switchCutscene.ForceTriggers();
        redLadySequence.ActivateCutscene();
    }
    /// <summary>
    /// Only before watchSeal is active: stops the pre-red-lady waves from triggering, resets them,
    /// and starts her entrance.
    /// </summary>
    private void ApareceRedLady()
    {
        if (!Switchs.IsActive(watchSeal))
        {
            foreach (EnemiesWave preRedLadyWave in preRedLadyWaves)
            {
                preRedLadyWave.triggerAllowed = false;
                preRedLadyWave.ResetWave();
            }
            StartCoroutine(RedLadyAppears());
        }
    }

    /// <summary>
    /// Holds player control until the nexttarget key is pressed, then removes the activator and the
    /// tutorial text and enables the red lady.
    /// </summary>
    private System.Collections.IEnumerator RedLadyAppears()
    {
        lvlEnemies.StopControl();
        while (!lvlEnemies.GetKey("nexttarget", PressStyle.DOWN, true))
        {
            yield return 0;
        }
        lvlEnemies.RestoreControl();

        Destroy(redLadyActivator);
        TextManager.FindTextManager().HideTutorialText();
        redLadyEnemy.SetActive(true);
    }

    /// <summary>
    /// After the red lady flees, advances watchSeal, updates the visuals, and enables the runaway
    /// sequence, the later waves and her checkpoint.
    /// </summary>
    private void RedLadyRunaway()
    {
        Switchs.IncreaseUpTo(watchSeal, 1);
        CheckSwitchs();
        runawaySequence.GetComponent<Collider>().enabled = true;
        foreach (EnemiesWave postRedLadyWave in postRedLadyWaves)
        {
            postRedLadyWave.GetComponent<Collider>().enabled = true;
        }
        redLadyCheckpoint.GetComponent<Collider>().enabled = true;
    }
}
