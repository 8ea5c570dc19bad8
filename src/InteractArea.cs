/*
 * Plays scripted cutscenes from an object in the scene. Depending on triggerMode, one of these
 * starts the PlayCutscene coroutine through CheckCutsceneTrigger: Start, OnEnable, an
 * ActivateCutscene or ApplyDamage message, the player entering the trigger, or a use key press
 * inside it. PlayCutscene takes the configured CutscenePlayer or asks FindCutscene for one and
 * waits for its turn in the LevelEnemies queue. It then applies setup through InitParams1 and
 * InitParams2, runs the action list with PerformAllActions (which hands each action to
 * PerformAction, or to InstantAction when instant or skipping), and undoes everything with
 * EndParams and DestroyCut. The fields playingCutscene, skipping, forceFinish and inSubText are
 * shared by all of these coroutines. ForceStop is the synchronous alternative that applies start
 * and end effects at once.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InteractArea : MonoBehaviour
{
    /// <summary>
    /// Awake caches a PushObject from this object when there is one, and a use press then starts
    /// pushing it instead of a cutscene. It is also what the player turns to when
    /// rotatesToTargetOnUse is set.
    /// </summary>
    public GameObject target;
    public FollowCamera followCam;
    /// <summary>
    /// Cutscene being run. When posibleCutscenes is empty, the value set here is kept and replayed
    /// on every trigger. Otherwise PlayCutscene and ForceStop clear it after a run so FindCutscene
    /// chooses again next time.
    /// </summary>
    public CutscenePlayer cutscene;
    /// <summary>
    /// Compared with the mode passed to CheckCutsceneTrigger, so only the matching event starts
    /// PlayCutscene. Update shows the interact prompt and reads the use key only in Use mode.
    /// </summary>
    public TriggerMode triggerMode;
    public string interactTextId = "InteractExamine";
    public bool rotatesToTargetOnUse;
    /// <summary>
    /// When not PS_NULL, finishing a cutscene raises this persistent switch up to triggerValue.
    /// With destroyOnSwitch the area is destroyed at the end of that run, and Awake also destroys
    /// it once pData.Switchs.GreaterThan(triggerSwitch, triggerValue) holds.
    /// </summary>
    public E_PSwitchs triggerSwitch = E_PSwitchs.PS_NULL;
    public bool destroyOnSwitch = true;
    public int triggerValue = 1;
    /// <summary>
    /// Checked in order by GetInteractText. The first entry whose cutscene currently qualifies
    /// replaces interactTextId as the prompt.
    /// </summary>
    public InteractTextInfo[] interactTextAlternatives;
    /// <summary>
    /// SetBool is called on it at the end of every run that reaches EndParams or ForceStop.
    /// </summary>
    public AnimatorSetBool characterReacts;
    /// <summary>
    /// Cleared by disableTalkboxAfter or the BlockCutscene message. While false,
    /// CheckCutsceneTrigger ignores every trigger and pushedObjOk in Update is false, so the prompt
    /// is not shown either.
    /// </summary>
    public bool canPlayCutscene = true;
    public CutscenePlayer[] posibleCutscenes;
    /// <summary>
    /// When set, PlayCutscene keeps looping and takes a new, not yet played candidate on each pass
    /// until FindCutscene finds none.
    /// </summary>
    public bool playAllPosibleCutscenes = false;
    /// <summary>
    /// Only read in the loop condition of PlayCutscene. There the cutscene is already non-null, so
    /// this flag and the null test lead to the same result.
    /// </summary>
    public bool playAllCutsUntilDestroyed;
    public bool wait1FrameAtStart = true;
    /// <summary>
    /// While any listed wave has started and is not finished, inWave makes pushedObjOk false, so
    /// the use prompt and the use key are ignored.
    /// </summary>
    public EnemiesWave[] waveBlockers;
    /// <summary>
    /// Toggled by HideInteractText and AllowInteractText. It gates only showing the prompt, not the
    /// use key itself.
    /// </summary>
    private bool canShowText = true;

    private PushObject pushObject;
    private TextManager txtMgr;
    private LevelEnemies lvlEnemies;
    private BarManager barMgr;
    private PersistentData pData;
    private MouseCamera cam;
    private bool isInside;
    /// <summary>
    /// Target volume for this area's AudioSource, set each time a cutscene sound starts; -1 until
    /// then. Update reapplies it while a cutscene runs, except while FadeOutSound is lowering the
    /// volume.
    /// </summary>
    private float desiredVolume = -1;
    /// <summary>
    /// 0 while idle or still queued, 1 once the run has its turn, 2 after InitParams1. Being above
    /// zero keeps UsingItem true and makes CheckCutsceneTrigger refuse a second start.
    /// </summary>
    private int playingCutscene;
    private bool usingItem;
    /// <summary>
    /// Set by the skip keys in Update or by Skip. Every wait loop in the action coroutines checks
    /// it, so a skip makes the remaining waits end early. PlayCutscene clears it after each run.
    /// </summary>
    private bool skipping;
    private bool showingInteractText;
    /// <summary>
    /// Ends the repeat of a SetOptionText menu in PerformAllActions. It does not stop the later
    /// actions in the same list.
    /// </summary>
    private bool forceFinish;
    /// <summary>
    /// True while SubText runs. PerformAllActions inside a branch therefore leaves forceFinish set
    /// for the menu that opened that branch.
    /// </summary>
    private bool inSubText;
    /// <summary>
    /// Set by the model actions in PerformAction, so EndParams and ForceStop know to turn model
    /// antialiasing off once at the end.
    /// </summary>
    private bool camModelsActive;
    /// <summary>
    /// Set by EndParams and consumed by PlayCutscene after its loop. Control is therefore given
    /// back once, after the last cutscene of a playAll run.
    /// </summary>
    private bool restoreControl;
    /// <summary>
    /// Set by the DestroyAtEnd message. DestroyCut then destroys this area whatever the cutscene's
    /// own flags say.
    /// </summary>
    private bool forceDestroy;
    /// <summary>
    /// Fetched from this GameObject in Awake. Each cutscene sound, each Sound marker in typed text
    /// and FadeOutSound use this one source.
    /// </summary>
    private new AudioSource audio;
    /// <summary>
    /// True while FadeOutSound runs, so Update does not push the volume back to desiredVolume in
    /// the middle of a fade.
    /// </summary>
    private bool fadingOutAudio;
    /// <summary>
    /// Seconds after MarkTriggeredTime before Update may show the interact prompt again.
    /// </summary>
    public float timeToShowInteractAgain = 3;
    /// <summary>
    /// Cutscenes that FindCutscene leaves out. In single mode it holds only the last one played. In
    /// playAll mode it grows by one each pass and is cleared after the loop.
    /// </summary>
    protected List<CutscenePlayer> lastCuts = new List<CutscenePlayer>();

    /// <summary>
    /// Starts at -100 so the cooldown test in Update already holds on the first frame. With the
    /// default of 3 seconds, Time.time only has to reach -97.
    /// </summary>
    private float lastTriggerAt = -100;
    /// <summary>
    /// Set by SetShadowDistance. EndParams resets QualitySettings.shadowDistance to the level's
    /// value only when this is true.
    /// </summary>
    private bool shadowDistanceChanged;
    /// <summary>
    /// True while a SetOptionText menu that needs input is open. Skippable returns false meanwhile,
    /// so the skip keys cannot close the menu.
    /// </summary>
    private bool skipBlocked;
    /// <summary>
    /// Written by ForceStop with the cutscene it stopped, before the cutscene field may be cleared.
    /// </summary>
    protected CutscenePlayer lastCut;

    /// <summary>
    /// Start-mode areas fire here, after Awake has cached the singletons that PlayCutscene uses.
    /// </summary>
    protected void Start()
    {
        CheckCutsceneTrigger(TriggerMode.Start);
    }

    /// <summary>
    /// Caches the level singletons that every other method dereferences without null checks. This
    /// runs before OnEnable and Start, which may already start a cutscene.
    /// </summary>
    private void Awake()
    {
        cam = MouseCamera.GetMouseCamera();
        lvlEnemies = LevelEnemies.GetLevelEnemies();
        txtMgr = TextManager.FindTextManager();
        barMgr = BarManager.FindBarManager();
        if (target != null)
        {
            pushObject = target.GetComponent<PushObject>();
        }
        pData = PersistentData.FindPersistenData();
        // An area whose switch has already been raised past triggerValue removes itself, so it
        // does not trigger again. With destroyOnSwitch false the area stays and the switch is only
        // raised at the end of each run.
        if (triggerSwitch != E_PSwitchs.PS_NULL && destroyOnSwitch && pData.Switchs.GreaterThan(triggerSwitch, triggerValue))
        {
            Destroy(gameObject);
        }
        audio = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Null entries are skipped and an empty array gives false. Example: wave A started and
    /// finished, wave B started and running: A fails the IsFinished test, B passes it, so the
    /// result is true.
    /// </summary>
    private bool inWave()
    {
        foreach (EnemiesWave oWave in waveBlockers)
        {
            if (oWave != null && oWave.bStarted && oWave.IsFinished == false)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The coroutine is started by its string name so that ForceStop can stop it with
    /// StopCoroutine("PlayCutscene"), which only reaches coroutines started that way. The
    /// playingCutscene test keeps a second run from starting once one has its turn.
    /// </summary>
    private void CheckCutsceneTrigger(TriggerMode modeTriggered)
    {
        if (triggerMode == modeTriggered && playingCutscene == 0 && canPlayCutscene)
        {
            StartCoroutine("PlayCutscene");
        }
    }
    
    /// <summary>
    /// Returns the cutscene to play next from posibleCutscenes, or null when none qualifies. It
    /// works in three steps: filter by requisites and conditions, drop those already played when
    /// there is a choice, then keep the highest priority and pick one of the ties at random.
    /// </summary>
    protected CutscenePlayer FindCutscene()
    {
        List<CutscenePlayer> list = new List<CutscenePlayer>();
        foreach (CutscenePlayer currCut in posibleCutscenes)
        {
            // A candidate passes when it is non-null, its switchRequisitesNTrigger is absent or
            // reports AllReqsMet, and MeetsRequeriments accepts it: not blocked and its conditions
            // met.
            if (currCut != null && ((currCut.switchRequisitesNTrigger != null && currCut.switchRequisitesNTrigger.AllReqsMet()) || currCut.switchRequisitesNTrigger == null))
            {
                if (MeetsRequeriments(currCut))
                {
                    list.Add(currCut);
                }
            }
        }
        // Played cutscenes are removed only when there is more than one candidate or in playAll
        // mode. A lone qualifying cutscene can therefore be picked again right after it played. In
        // playAll mode this removal is what eventually empties the list and ends the loop.
        if (list.Count > 1 || playAllPosibleCutscenes)
        {
            foreach (CutscenePlayer alreadyPlayed in lastCuts.ToArray())
            {
                list.Remove(alreadyPlayed);
            }
        }
        if (list.Count > 0)
        {
            // Example: candidates with priorities 1, 4 and 4 give maxPriority 4 and two results.
            // Random.Range(0, 2) then returns 0 or 1, since its integer upper bound is exclusive.
            int maxPriority = -1000;
            foreach (CutscenePlayer cut in list)
            {
                if (cut != null && cut.priority > maxPriority)
                {
                    maxPriority = cut.priority;
                }
            }
            List<CutscenePlayer> result = new List<CutscenePlayer>();
            foreach (CutscenePlayer cut in list)
            {
                if (cut != null && cut.priority == maxPriority)
                {
                    result.Add(cut);
                }
            }
            return result[UnityEngine.Random.Range(0, result.Count)];
        }
        return null;
    }

    /// <summary>
    /// Runs one trigger's worth of cutscenes. Each pass selects a cutscene, waits for the player to
    /// be grounded and for its queue slot, sets up, runs the actions and tears down. The loop
    /// repeats only in playAll mode. After the loop it restores control if EndParams asked for it,
    /// starts the prompt cooldown and frees the queue slot.
    /// </summary>
    public IEnumerator PlayCutscene()
    {
        if (wait1FrameAtStart)
        {
            yield return 0;
        }
        do
        {
            // A new pick is made on every pass in playAll mode, or whenever nothing is selected. A
            // selected cutscene with playAll off is reused as it is.
            if (cutscene == null || playAllPosibleCutscenes)
            {
                cutscene = FindCutscene();
            }
            if (cutscene != null)
            {
                // With waitUntilGrounded the start is held until the player lands, checked once
                // per frame.
                while (cutscene.waitUntilGrounded && lvlEnemies.playerInfo.getJumpState() != JumpState.Grounded)
                {
                    yield return 0;
                }
                // Registers this area in the LevelEnemies queue. With usesPriority the run waits
                // until GetCurrentCutscene returns this area. RemoveCutscene after the loop frees
                // the slot.
                lvlEnemies.AddCutscene(this);
                while (cutscene.usesPriority && lvlEnemies.GetCurrentCutscene() != this)
                {
                    yield return 0;
                }
                playingCutscene = 1;
                // Fast path: with no delay, no fade and no turning, both setup halves run in the
                // same frame.
                if (InstantInitParams(cutscene))
                {
                    InitParams1(cutscene);
                    InitParams2(cutscene);
                }
                else
                {
                    // Slow path, in this order: optional delay, InitParams1, optional fade out,
                    // optional turn toward target, InitParams2.
                    if (cutscene.previousWait > 0)
                    {
                        yield return new WaitForSeconds(cutscene.previousWait);
                    }
                    InitParams1(cutscene);
                    // If the player dies during previousWait, the fade and InitParams2 are
                    // skipped. InitParams1 has already run, so the skip prompt may be shown, but
                    // control was never taken from the player.
                    if (!lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().IsDead)
                    {
                        if (cutscene.fadeOut)
                        {
                            if (cutscene.artisticFade)
                            {
                                yield return StartCoroutine(lvlEnemies.ArtisticFade(0.5f, 0f, false));
                            }
                            else
                            {
                                yield return StartCoroutine(lvlEnemies.Fade(0.5f, 0f, cutscene.blackFade ? Color.black : Color.white));
                            }
                        }
                    }
                    if (!lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().IsDead)
                    {
                        if (rotatesToTargetOnUse && target != null)
                        {
                            lvlEnemies.playerInfo.LookAt(target);
                            // After the player is turned, the camera is put back behind them and
                            // one frame passes before InitParams2 applies the rest of the setup.
                            cam.BackCamOnce();
                            yield return 0;
                        }
                        InitParams2(cutscene);
                    }
                }
                // Actions play only in the menu or while the player is alive. A dead player's
                // cutscene is dropped without EndParams. In playAll mode it is still added to
                // lastCuts so the next pass moves on to another one.
                if (lvlEnemies.isMenu || !lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().IsDead)
                {
                    yield return StartCoroutine(PerformAllActions(cutscene));
                    yield return StartCoroutine(EndParams(cutscene));
                    // DestroyCut may destroy this component or its GameObject. Unity defers that
                    // to the end of the frame, so the bookkeeping below still runs before the
                    // coroutine stops at its next yield.
                    DestroyCut(cutscene);
                    skipping = false;
                    CutscenePlayer playedCut = cutscene;
                    // In single mode lastCuts is emptied and then refilled with only the cutscene
                    // just played. FindCutscene then avoids repeating it back to back whenever two
                    // or more cutscenes qualify.
                    if (!playAllPosibleCutscenes)
                    {
                        lastCuts.Clear();
                        if (posibleCutscenes.Length > 0)
                        {
                            cutscene = null;
                        }
                    }
                    lastCuts.Add(playedCut);
                }
                else if (playAllPosibleCutscenes)
                {
                    lastCuts.Add(cutscene);
                }
            }
            else
            {
                break;
            }
        }
        while (playAllPosibleCutscenes && ((!playAllCutsUntilDestroyed && cutscene != null) || (playAllCutsUntilDestroyed)));
        // Control is handed back here rather than in EndParams, so a playAll run keeps the player
        // blocked between cutscenes and restores control, enemies and pause only once.
        if (restoreControl)
        {
            lvlEnemies.RestoreControl();
            lvlEnemies.ReanimeEnemies();
            lvlEnemies.EnablePause();
            txtMgr.isInCutscene = false;
            restoreControl = false;
        }
        // Starting the cooldown keeps the interact prompt hidden for timeToShowInteractAgain
        // seconds. Setting playingCutscene to 0 lets triggers through again.
        MarkTriggeredTime();
        lvlEnemies.RemoveCutscene(this);
        playingCutscene = 0;
        UsingItem = false;
        if (playAllPosibleCutscenes)
        {
            if (posibleCutscenes.Length > 0)
            {
                cutscene = null;
            }
            lastCuts.Clear();
        }
    }

    /// <summary>
    /// First half of setup. It copies the cutscene's childrens prefab under the cutscene, sets
    /// playingCutscene to 2 and, for a skippable cutscene, shows the skip prompt.
    /// </summary>
    private void InitParams1(CutscenePlayer currCut)
    {
        if (currCut.childrens != null)
        {
            // The copy is placed at the cutscene's own position, rotation and unit scale, so its
            // children keep the offsets they had inside the prefab.
            Transform copiedChildrens = ((GameObject)Instantiate(currCut.childrens)).transform;
            copiedChildrens.parent = currCut.transform;
            copiedChildrens.localPosition = Vector3.zero;
            copiedChildrens.localRotation = Quaternion.identity;
            copiedChildrens.localScale = new Vector3(1, 1, 1);
            // Walks backwards because moving a child out of copiedChildrens shrinks its child
            // list, and counting down keeps every remaining index valid. Example: with 3 children,
            // indices 2, 1 and 0 are moved, then the empty container is destroyed.
            for (int i = copiedChildrens.childCount - 1; i >= 0; --i)
            {
                copiedChildrens.GetChild(i).parent = currCut.transform;
            }
            Destroy(copiedChildrens.gameObject);
        }
        // From here Update reads the skip keys and keeps the audio volume up to date, since both
        // need playingCutscene above 1.
        playingCutscene = 2;
        if (currCut.canSkipSequence)
        {
            txtMgr.ShowSkip();
            // The pause menu stays disabled until EndParams re-enables it with restorePauseOnSkip,
            // or until the control restore at the end of PlayCutscene.
            lvlEnemies.DisablePause();
        }
    }

    /// <summary>
    /// Second half of setup, covering the visible changes. It hides the minimap and combo bar,
    /// sends the start message, lowers ambient sound, blocks control and the camera, and forces the
    /// character. It also hides the mesh, the GUI and the interact text, shows the cinematic bars
    /// and clears effects, each according to a cutscene flag.
    /// </summary>
    private void InitParams2(CutscenePlayer currCut)
    {
        if (currCut.hideMinimap)
        {
            lvlEnemies.ShowMinimap(false);
        }
        barMgr.ShowComboBar(false);
        if (currCut.movePlayerToCheckPoint)
        {
            lvlEnemies.RestartAtCheckPoint();
        }
        if (!String.IsNullOrEmpty(currCut.msgOnStart) && currCut.startMsgTarget != null)
        {
            SendMessageTo(currCut.startMsgTarget, currCut.msgOnStart);
        }
        if (currCut.reducesAmbientSounds)
        {
            MusicHandler mh = MusicHandler.GetMusicHandler();
            if (mh != null)
            {
                mh.ReduceAmbientSounds(true);
            }
        }
        // Enemies are paused, control is stopped and pause is disabled. These are undone only when
        // restorePlayerControl is also set, through restoreControl at the end of PlayCutscene.
        if (currCut.blockPlayerControl)
        {
            txtMgr.isInCutscene = true;
            lvlEnemies.PauseEnemies();
            lvlEnemies.StopControl();
            lvlEnemies.DisablePause();
        }
        if (currCut.getCamControlOnStart)
        {
            GetCameraControl();
        }
        if (currCut.blockCamera)
        {
            cam.forceBackPos = true;
        }
        if (followCam != null)
        {
            followCam.ForceEnter();
        }
        // playerUsed forces one of the two characters. Any other value leaves the current one
        // active.
        if (currCut.playerUsed == PlayerNames.Bearer)
        {
            lvlEnemies.ForceBearer();
        }
        if (currCut.playerUsed == PlayerNames.Ergo)
        {
            lvlEnemies.ForceErgo();
        }
        if (currCut.hidePlayerMesh)
        {
            lvlEnemies.HidePlayerMesh();
        }
        if (currCut.hideGameGui)
        {
            lvlEnemies.ShowBars(false);
            barMgr.SetComboAvailability(false);
        }
        if (currCut.blockInteractText)
        {
            txtMgr.HideInteractText(true);
        }
        if (currCut.showInferiorBar)
        {
            txtMgr.InferiorBar(true);
        }
        if (currCut.showSuperiorBar)
        {
            txtMgr.SuperiorBar(true);
        }
        // EndParams allows effects again but does not bring back the ones cleared here.
        if (currCut.removeEffects)
        {
            lvlEnemies.EffectsAllowed = false;
            lvlEnemies.DestroyAllEffects();
        }
    }

    /// <summary>
    /// True when setup needs no waiting. Example: previousWait 0, fadeOut off, rotatesToTargetOnUse
    /// on but target null gives true, so the setup is done in one frame.
    /// </summary>
    private bool InstantInitParams(CutscenePlayer currCut)
    {
        return !(currCut.previousWait > 0 || currCut.fadeOut || (rotatesToTargetOnUse && target != null));
    }

    private IEnumerator InitParams(CutscenePlayer currCut)
    {
        if (currCut.previousWait > 0)
        {
            yield return new WaitForSeconds(currCut.previousWait);
        }
        InitParams1(currCut);
        if (!lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().IsDead)
        {
            if (currCut.fadeOut)
            {
                if (currCut.artisticFade)
                {
                    yield return StartCoroutine(lvlEnemies.ArtisticFade(0.5f, 0f, false));
                }
                else
                {
                    yield return StartCoroutine(lvlEnemies.Fade(0.5f, 0f, currCut.blackFade ? Color.black : Color.white));
                }
            }
        }
        if (!lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().IsDead)
        {
            if (rotatesToTargetOnUse && target != null)
            {
                lvlEnemies.playerInfo.LookAt(target);
                cam.BackCamOnce();
                yield return 0;
            }
            InitParams2(currCut);
        }
        yield return null;
    }

    /// <summary>
    /// Undoes the setup for one cutscene. The order is: optional fade out, restore camera, GUI and
    /// mesh, raise the switch and send the finish message, optional fade in, then the GUI,
    /// requisite triggers and skip prompt. Control is only flagged for restoring here. A null
    /// cutscene does nothing.
    /// </summary>
    private IEnumerator EndParams(CutscenePlayer currCut)
    {
        if (currCut != null)
        {
            // With fadeOutB4FadeIn the screen is covered first, so the restore steps below happen
            // behind the fade and the fadeIn step reveals the result.
            if (currCut.fadeOutB4FadeIn)
            {
                if (currCut.artisticFade)
                {
                    yield return StartCoroutine(lvlEnemies.ArtisticFade(0.5f, 0f, false));
                }
                else
                {
                    yield return StartCoroutine(lvlEnemies.Fade(0.5f, 0f, currCut.blackFade ? Color.black : Color.white));
                }
            }
            if (camModelsActive)
            {
                camModelsActive = false;
                txtMgr.SetModelsAntialiasing(false);
            }
            // Stops a camera animation still running from a PlayCamera action before the camera is
            // handed back.
            if (cam.GetComponent<Animation>() != null && cam.GetComponent<Animation>().isPlaying)
            {
                cam.GetComponent<Animation>().Stop();
            }
            txtMgr.HideGui(currCut.hideBarsOnHideGui);
            if (currCut.blockCamera)
            {
                cam.forceBackPos = false;
            }
            if (currCut.hidePlayerMesh && currCut.restorePlayerMeshAfter)
            {
                lvlEnemies.RestorePlayerMesh();
            }
            if (currCut.showMinimapAfter)
            {
                lvlEnemies.ShowMinimap(true);
            }
            barMgr.ShowComboBar(true);
            if (currCut.removeEffects)
            {
                lvlEnemies.EffectsAllowed = true;
            }
            if (triggerSwitch != E_PSwitchs.PS_NULL)
            {
                PersistentData.FindPersistenData().Switchs.IncreaseUpTo(triggerSwitch, triggerValue);
            }
            if (!String.IsNullOrEmpty(currCut.msgOnFinish) && currCut.finishMsgTarget != null)
            {
                SendMessageTo(currCut.finishMsgTarget, currCut.msgOnFinish);
            }
            if (currCut.reducesAmbientSounds)
            {
                MusicHandler mh = MusicHandler.GetMusicHandler();
                if (mh != null)
                {
                    mh.ReduceAmbientSounds(false);
                }
            }
            if (followCam != null)
            {
                followCam.ForceExit();
            }
            // The camera is returned only when ControllingCam is set and the cutscene asks for
            // restoreCamera. Otherwise it stays with the camera animation.
            if (txtMgr.ControllingCam && currCut.restoreCamera)
            {
                txtMgr.ControllingCam = false;
                cam.RestoreCameraControl();
            }
            if (currCut.hideBarsAfter)
            {
                if (currCut.showInferiorBar)
                {
                    txtMgr.InferiorBar(false);
                }
                if (currCut.showSuperiorBar)
                {
                    txtMgr.SuperiorBar(false);
                }
            }
            // Restarts the cooldown and hides the button. Update shows the prompt again through
            // StartUse once timeToShowInteractAgain has passed.
            if (currCut.restoreInteractText)
            {
                MarkTriggeredTime();
                showingInteractText = false;
                txtMgr.InteractButton(gameObject, GetInteractText(), false);
                txtMgr.RestoreInteractText();
            }

            // The fade back in uses the same helpers as the fade outs, with -0.5 in place of 0.5.
            if (currCut.fadeIn)
            {
                if (currCut.artisticFade)
                {
                    yield return StartCoroutine(lvlEnemies.ArtisticFade(-0.5f, 0f, false));
                }
                else
                {
                    yield return StartCoroutine(lvlEnemies.Fade(-0.5f, 0f, currCut.blackFade ? Color.black : Color.white));
                }
            }
            if (shadowDistanceChanged)
            {
                QualitySettings.shadowDistance = lvlEnemies.GetLevelShadowDistance;
                shadowDistanceChanged = false;
            }
            if (currCut.hideGameGui && currCut.restoreGameGuiAfter)
            {
                lvlEnemies.ShowBars(true);
                barMgr.SetComboAvailability(true);
            }
            // Only flags the restore. PlayCutscene acts on it after its loop.
            if (currCut.blockPlayerControl && currCut.restorePlayerControl)
            {
                restoreControl = true;
            }
            if (currCut.switchRequisitesNTrigger != null)
            {
                currCut.switchRequisitesNTrigger.ForceTriggers();
            }
            if (characterReacts != null)
            {
                characterReacts.SetBool();
            }
            if (currCut.unloadUnusedAssetsAfter)
            {
                Resources.UnloadUnusedAssets();
            }
            // The skip prompt is hidden. Pause is re-enabled here only with restorePauseOnSkip;
            // otherwise it waits for the control restore.
            if (currCut.canSkipSequence)
            {
                txtMgr.ForceHideSkip();
                if (currCut.restorePauseOnSkip)
                {
                    lvlEnemies.EnablePause();
                }
            }
        }
    }

    /// <summary>
    /// Decides what is removed after a run. The area goes when forced by DestroyAtEnd, when the
    /// cutscene has destroyAfter, or when a switch is configured with destroyOnSwitch. The cutscene
    /// object goes when it has destroyCutscene. A null cutscene without forceDestroy does nothing.
    /// </summary>
    private void DestroyCut(CutscenePlayer currCut)
    {
        if (currCut == null && !forceDestroy)
        {
            return;
        }
        // forceDestroy is tested first, so a null currCut with forceDestroy set never reaches
        // currCut.destroyAfter.
        if (forceDestroy || currCut.destroyAfter || (triggerSwitch != E_PSwitchs.PS_NULL && destroyOnSwitch))
        {
            txtMgr.RestorePlayerTransformation();
            // destroyOnlyScript removes only this component and leaves the GameObject and its
            // collider in place.
            if (currCut != null && currCut.destroyOnlyScript)
            {
                Destroy(this);
            }
            else
            {
                Destroy(gameObject);
            }
        }
        if (currCut != null)
        {
            if (currCut.disableTalkboxAfter)
            {
                // Later triggers are ignored from now on until an AllowCutscene message sets
                // canPlayCutscene again.
                canPlayCutscene = false;
            }
            if (currCut.destroyCutscene)
            {
                txtMgr.RestorePlayerTransformation();
                Destroy(currCut.gameObject);
            }
        }
    }

    /// <summary>
    /// Runs the cutscene's actions in list order. An action whose condition fails is skipped. While
    /// skipping, only ignoreSkip, ForceFinish and SetOptionText actions still run. Instant or
    /// skipped actions go through InstantAction in the same frame, and the rest are awaited through
    /// PerformAction.
    /// </summary>
    public IEnumerator PerformAllActions(CutscenePlayer currCut)
    {
        foreach (CutsceneAction action in currCut.actions)
        {
            if (MeetsRequeriments(action.condition, action.conditionsNeeded, action.condNeededValueMustBe))
            {
                if (!skipping || action.ignoreSkip || action.action == ActionType.ForceFinish || action.action == ActionType.SetOptionText)
                {
                    // A menu cancels skipping so the player still gets to choose.
                    if (action.action == ActionType.SetOptionText)
                    {
                        skipping = false;
                    }
                    // A SetOptionText action repeats its menu after each chosen branch. It stops
                    // when the action is a one-time option, when forceFinish is set (exit chosen,
                    // menu closed, or ForceFinish inside the branch) or when skipping begins.
                    do
                    {
                        if ((action.instantAction || skipping) && action.action != ActionType.SetOptionText)
                        {
                            InstantAction(action, currCut);
                        }
                        else
                        {
                            yield return StartCoroutine(PerformAction(action, currCut));
                        }
                    }
                    while (action.action == ActionType.SetOptionText && !action.infoOneTimeOption && !forceFinish && !skipping);
                    // Cleared only at the top level. Inside SubText the flag is left set so the
                    // menu that opened the branch also ends.
                    if (forceFinish && !inSubText)
                    {
                        forceFinish = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stops PlayCutscene at once and applies the cutscene's effects without fades or waits. If the
    /// run had not yet taken its turn and the player is alive, the start effects are applied first
    /// so the end effects have something to undo. The area then frees its queue slot and starts the
    /// prompt cooldown like a finished run.
    /// </summary>
    public void ForceStop()
    {
        StopCoroutine("PlayCutscene");
        if (cutscene != null)
        {
            if (playingCutscene == 0 && !lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().IsDead)
            {
                if (cutscene.hideMinimap)
                {
                    lvlEnemies.ShowMinimap(false);
                }
                barMgr.ShowComboBar(false);
                if (cutscene.movePlayerToCheckPoint)
                {
                    lvlEnemies.RestartAtCheckPoint();
                }
                if (!String.IsNullOrEmpty(cutscene.msgOnStart) && cutscene.startMsgTarget != null)
                {
                    SendMessageTo(cutscene.startMsgTarget, cutscene.msgOnStart);
                }
                if (cutscene.reducesAmbientSounds)
                {
                    MusicHandler mh = MusicHandler.GetMusicHandler();
                    if (mh != null)
                    {
                        mh.ReduceAmbientSounds(true);
                    }
                }
                if (cutscene.blockPlayerControl)
                {
                    txtMgr.isInCutscene = true;
                    lvlEnemies.PauseEnemies();
                    lvlEnemies.StopControl();
                    lvlEnemies.DisablePause();
                }
                if (cutscene.getCamControlOnStart)
                {
                    GetCameraControl();
                }
                if (cutscene.blockCamera)
                {
                    cam.forceBackPos = true;
                }
                if (cutscene.playerUsed == PlayerNames.Bearer)
                {
                    lvlEnemies.ForceBearer();
                }
                if (cutscene.playerUsed == PlayerNames.Ergo)
                {
                    lvlEnemies.ForceErgo();
                }
                if (cutscene.hidePlayerMesh)
                {
                    lvlEnemies.HidePlayerMesh();
                }
                if (cutscene.hideGameGui)
                {
                    lvlEnemies.ShowBars(false);
                }
                if (cutscene.blockInteractText)
                {
                    txtMgr.HideInteractText(true);
                }
                if (cutscene.showInferiorBar)
                {
                    txtMgr.InferiorBar(true);
                }
                if (cutscene.showSuperiorBar)
                {
                    txtMgr.SuperiorBar(true);
                }
            }
            // Actions marked ignoreSkip, or every action when the cutscene cannot be skipped, are
            // applied through InstantAction so their lasting effects still take place.
            foreach (CutsceneAction action in cutscene.actions)
            {
                if (action.ignoreSkip || !cutscene.canSkipSequence)
                {
                    InstantAction(action, cutscene);
                }
            }
            if (camModelsActive)
            {
                camModelsActive = false;
                txtMgr.SetModelsAntialiasing(false);
            }
            if (cam.GetComponent<Animation>() != null && cam.GetComponent<Animation>().isPlaying)
            {
                cam.GetComponent<Animation>().Stop();
            }
            txtMgr.HideGui(cutscene.hideBarsOnHideGui);
            if (cutscene.blockCamera)
            {
                cam.forceBackPos = false;
            }
            if (cutscene.hidePlayerMesh && cutscene.restorePlayerMeshAfter)
            {
                lvlEnemies.RestorePlayerMesh();
            }
            if (cutscene.showMinimapAfter)
            {
                lvlEnemies.ShowMinimap(true);
            }
            barMgr.ShowComboBar(true);
            TriggerTheSwitch();
            if (!String.IsNullOrEmpty(cutscene.msgOnFinish) && cutscene.finishMsgTarget != null)
            {
                SendMessageTo(cutscene.finishMsgTarget, cutscene.msgOnFinish);
            }
            if (cutscene.reducesAmbientSounds)
            {
                MusicHandler mh = MusicHandler.GetMusicHandler();
                if (mh != null)
                {
                    mh.ReduceAmbientSounds(false);
                }
            }
            if (txtMgr.ControllingCam && cutscene.restoreCamera)
            {
                txtMgr.ControllingCam = false;
                cam.RestoreCameraControl();
            }
            if (cutscene.hideBarsAfter)
            {
                if (cutscene.showInferiorBar)
                {
                    txtMgr.InferiorBar(false);
                }
                if (cutscene.showSuperiorBar)
                {
                    txtMgr.SuperiorBar(false);
                }
            }
            if (cutscene.restoreInteractText)
            {
                txtMgr.HideInteractText(false);
            }
            if (cutscene.hideGameGui && cutscene.restoreGameGuiAfter)
            {
                lvlEnemies.ShowBars(true);
            }
            // Unlike the coroutine path, control, enemies and pause are given back here directly
            // rather than through restoreControl.
            if (cutscene.blockPlayerControl && cutscene.restorePlayerControl)
            {
                lvlEnemies.RestoreControl();
                lvlEnemies.ReanimeEnemies();
                lvlEnemies.EnablePause();
                txtMgr.isInCutscene = false;
            }
            if (cutscene.canSkipSequence)
            {
                txtMgr.ForceHideSkip();
            }
            if (cutscene.switchRequisitesNTrigger != null)
            {
                cutscene.switchRequisitesNTrigger.ForceTriggers();
            }
            if (characterReacts != null)
            {
                characterReacts.SetBool();
            }
            if (cutscene.unloadUnusedAssetsAfter)
            {
                Resources.UnloadUnusedAssets();
            }
            if (cutscene.destroyAfter || (triggerSwitch != E_PSwitchs.PS_NULL && destroyOnSwitch))
            {
                if (cutscene.destroyOnlyScript)
                {
                    Destroy(this);
                }
                else
                {
                    Destroy(gameObject);
                }
            }
            if (cutscene.destroyCutscene)
            {
                Destroy(cutscene.gameObject);
            }
            skipping = false;
            // The stopped cutscene stays reachable through lastCut. The field is cleared only when
            // there is a list to choose from next time.
            lastCut = cutscene;
            if (posibleCutscenes.Length > 0)
            {
                cutscene = null;
            }
        }
        MarkTriggeredTime();
        lvlEnemies.RemoveCutscene(this);
        playingCutscene = 0;
        UsingItem = false;
    }

    /// <summary>
    /// The same switch raise that EndParams performs inline, used by ForceStop.
    /// </summary>
    private void TriggerTheSwitch()
    {
        if (triggerSwitch != E_PSwitchs.PS_NULL)
        {
            PersistentData.FindPersistenData().Switchs.IncreaseUpTo(triggerSwitch, triggerValue);
        }
    }

    /// <summary>
    /// The selected cutscene's priority, or -1 when nothing is selected.
    /// </summary>
    public int GetPriority()
    {
        return cutscene != null ? cutscene.priority : -1;
    }

    /// <summary>
    /// A blocked cutscene fails before its conditions are checked.
    /// </summary>
    private bool MeetsRequeriments(CutscenePlayer cutsceneRef)
    {
        if (cutsceneRef.blocked)
        {
            return false;
        }
        return MeetsRequeriments(cutsceneRef.optionCondition, cutsceneRef.conditionsNeeded, cutsceneRef.condNeededValueMustBe);
    }

    /// <summary>
    /// Counts how many conditions hold and compares that count with conditionsNeeded using
    /// operatorType, with Equal as the default. A null or empty array passes whatever the operator.
    /// </summary>
    private bool MeetsRequeriments(TalkCondition[] conditions, int conditionsNeeded, SwitchValue operatorType)
    {
        if (conditions == null || conditions.Length == 0)
        {
            return true;
        }
        int amountMet = 0;
        foreach (TalkCondition condition in conditions)
        {
            if (MeetsRequeriments(condition))
            {
                ++amountMet;
            }
        }
        // Example: 3 conditions, 2 met, conditionsNeeded 2. GreaterOrEqual, LesserOrEqual and
        // Equal give true; Different gives false.
        switch (operatorType)
        {
            case SwitchValue.GreaterOrEqual:
                return amountMet >= conditionsNeeded;
            case SwitchValue.LesserOrEqual:
                return amountMet <= conditionsNeeded;
            case SwitchValue.Different:
                return amountMet != conditionsNeeded;
            default:
                return amountMet == conditionsNeeded;
        }
    }

    /// <summary>
    /// One TalkCondition holds parallel arrays read at the same index i: conditionType,
    /// conditionValue, switchCondition or itemId, and value. Every entry must pass, so the first
    /// failing one returns false. Condition types other than Switch and Item pass.
    /// </summary>
    private bool MeetsRequeriments(TalkCondition condition)
    {
        for (int i = 0; i < condition.conditionType.Length; ++i)
        {
            switch (condition.conditionType[i])
            {
                case ConditionType.Switch:
                    // Switch tests go through the persistent switch helpers. GreaterOrEqual maps
                    // to Switchs.GreaterThan and LesserOrEqual to Switchs.LesserThan.
                    switch (condition.conditionValue[i])
                    {
                        case SwitchValue.Equal:
                            if (!pData.Switchs.EqualValue(condition.switchCondition[i], condition.value[i]))
                            {
                                return false;
                            }
                            break;
                        case SwitchValue.Different:
                            if (pData.Switchs.EqualValue(condition.switchCondition[i], condition.value[i]))
                            {
                                return false;
                            }
                            break;
                        case SwitchValue.GreaterOrEqual:
                            if (!pData.Switchs.GreaterThan(condition.switchCondition[i], condition.value[i]))
                            {
                                return false;
                            }
                            break;
                        case SwitchValue.LesserOrEqual:
                            if (!pData.Switchs.LesserThan(condition.switchCondition[i], condition.value[i]))
                            {
                                return false;
                            }
                            break;
                    }
                    break;
                case ConditionType.Item:
                    // Item tests compare the amount stored in pData.allGear at itemId. Example:
                    // amount 3, value 2: Equal fails, Different passes, GreaterOrEqual passes,
                    // LesserOrEqual fails.
                    switch (condition.conditionValue[i])
                    {
                        case SwitchValue.Equal:
                            if (pData.allGear[condition.itemId[i]].amount != condition.value[i])
                            {
                                return false;
                            }
                            break;
                        case SwitchValue.Different:
                            if (pData.allGear[condition.itemId[i]].amount == condition.value[i])
                            {
                                return false;
                            }
                            break;
                        case SwitchValue.GreaterOrEqual:
                            if (pData.allGear[condition.itemId[i]].amount < condition.value[i])
                            {
                                return false;
                            }
                            break;
                        case SwitchValue.LesserOrEqual:
                            if (pData.allGear[condition.itemId[i]].amount > condition.value[i])
                            {
                                return false;
                            }
                            break;
                    }
                    break;
            }
        }
        return true;
    }

    /// <summary>
    /// Runs a nested CutscenePlayer, such as a chosen menu option, inside the current run. With
    /// useInitEndParams it gets the same setup, EndParams and DestroyCut as a full run. Without it
    /// only its start and finish messages are sent around the actions. The cutscene field is not
    /// changed, so camera handling still reads the outer cutscene.
    /// </summary>
    public IEnumerator SubText(CutscenePlayer subCut, bool useInitEndParams)
    {
        inSubText = true;
        if (useInitEndParams)
        {
            if (InstantInitParams(subCut))
            {
                InitParams1(subCut);
                InitParams2(subCut);
            }
            else
            {
                if (subCut.previousWait > 0)
                {
                    yield return new WaitForSeconds(subCut.previousWait);
                }
                InitParams1(subCut);
                if (!lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().IsDead)
                {
                    if (subCut.fadeOut)
                    {
                        if (subCut.artisticFade)
                        {
                            yield return StartCoroutine(lvlEnemies.ArtisticFade(0.5f, 0f, false));
                        }
                        else
                        {
                            yield return StartCoroutine(lvlEnemies.Fade(0.5f, 0f, subCut.blackFade ? Color.black : Color.white));
                        }
                    }
                }
                if (!lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().IsDead)
                {
                    if (rotatesToTargetOnUse && target != null)
                    {
                        lvlEnemies.playerInfo.LookAt(target);
                        cam.BackCamOnce();
                        yield return 0;
                    }
                    InitParams2(subCut);
                }
            }
        }
        else
        {
            // Without setup, the start message is still sent so a branch can notify its target.
            if (!String.IsNullOrEmpty(subCut.msgOnStart) && subCut.startMsgTarget != null)
            {
                SendMessageTo(subCut.startMsgTarget, subCut.msgOnStart);
            }
        }
        yield return StartCoroutine(PerformAllActions(subCut));
        if (useInitEndParams)
        {
            yield return StartCoroutine(EndParams(subCut));
            DestroyCut(subCut);
        }
        else
        {
            if (!String.IsNullOrEmpty(subCut.msgOnFinish) && subCut.finishMsgTarget != null)
            {
                SendMessageTo(subCut.finishMsgTarget, subCut.msgOnFinish);
            }
        }
        inSubText = false;
    }

    /// <summary>
    /// Types text into label a step at a time, by default one letter every 0.015 s. Attack or jump
    /// makes the text up to the next marker appear at once. Each '&gt;' consumes the next
    /// ActionConfig entry, and the end of the text counts as one more '&gt;'.
    /// </summary>
    private IEnumerator WriteLetters(string text, UILabel label, ActionConfig[] config, AudioClip letterSound)
    {
        int letterIndex = 0;
        label.text = string.Empty;
        // An inactive label gets one frame to become active before typing starts.
        if (!label.gameObject.activeSelf)
        {
            yield return 0;
        }
        float writeLetterDuration = 0.015f;
        bool skipWriting = false;
        float lastBlinkAt = 0;
        bool needsInputToContinue = false;
        int confIndex = 0;
        bool textFinished = false;
        // If the confirm key is pressed this very frame, that press is recorded, so the 0.2 s
        // debounce below keeps it from skipping the text at once.
        float lastInput = InputToContinue() ? Time.time : 0;
        while (!textFinished)
        {
            if (letterIndex >= text.Length)
            {
                textFinished = true;
            }
            float writingLetterAt = Time.time;
            // Waits one letter's duration, or without limit while a StopUntilInput pause is
            // pending. The wait is left early on skipping or on a confirm press.
            while (!skipping && !skipWriting && (Time.time < writingLetterAt + writeLetterDuration || needsInputToContinue))
            {
                // Presses closer than 0.2 s apart are ignored. A press during a pause also hides
                // the press prompt and stops the blink.
                if (InputToContinue() && lastInput + 0.2f < Time.time)
                {
                    lastInput = Time.time;
                    skipWriting = true;
                    if (needsInputToContinue)
                    {
                        txtMgr.ShowPressText(false);
                        if (label.blink != null)
                        {
                            label.blink.StopBlink();
                        }
                    }
                }
                if (!skipWriting)
                {
                    yield return 0;
                }
            }
            if (needsInputToContinue)
            {
                // A pause is answered by the same press that set skipWriting. Both flags are
                // cleared so the next segment types at normal speed instead of appearing at once.
                needsInputToContinue = skipWriting = false;
            }
            bool isFunction = false;
            string toWrite = String.Empty;
            bool blink = false;
            char c;
            // Collects what this step appends. It keeps reading while inside a bracketed run, or
            // while skipWriting, until a '>' marker clears skipWriting.
            do
            {
                if (letterIndex < text.Length)
                {
                    c = text[letterIndex++];
                }
                else
                {
                    // Past the end of the text a virtual '>' is read. The last step therefore
                    // applies the next config entry, or StopUntilInput once the entries run out.
                    c = '>';
                }
                bool writeIt = true;
                switch (c)
                {
                    // Brackets are written like any other character. Everything between them is
                    // appended in one step instead of letter by letter.
                    case '[':
                        isFunction = true;
                        break;
                    case ']':
                        isFunction = false;
                        break;
                    case '>':
                        // Markers are matched to config entries by count. Example: "Hi>there" with
                        // one LettersSpeed entry switches speed after "Hi", and the end of the
                        // text then falls back to StopUntilInput.
                        TyppingAction act = (config != null && config.Length > confIndex) ? config[confIndex].action : TyppingAction.StopUntilInput;
                        if (skipWriting)
                        {
                            skipWriting = false;
                        }
                        switch (act)
                        {
                            case TyppingAction.StopUntilInput:
                                needsInputToContinue = true;
                                lastBlinkAt = Time.time;
                                txtMgr.ShowPressText(true);
                                writeIt = false;
                                blink = true;
                                break;
                            case TyppingAction.LettersSpeed:
                                writeIt = false;
                                // The value is seconds per letter. Example: "0.05" gives 20
                                // letters per second.
                                writeLetterDuration = float.Parse(config[confIndex].value);
                                break;
                            case TyppingAction.Sound:
                                writeIt = false;
                                desiredVolume = GameConfig.Instance.SfxVolume;
                                // The clip is loaded from Resources under Sounds/Cutscenes/. The
                                // volume is not set here; Update applies desiredVolume while the
                                // cutscene runs.
                                audio.clip = Resources.Load<AudioClip>("Sounds/Cutscenes/" + config[confIndex].value);
                                audio.loop = false;
                                audio.Play();
                                break;
                            case TyppingAction.Background:
                                writeIt = false;
                                txtMgr.SetFondo(config[confIndex].value);
                                break;
                        }
                        ++confIndex;
                        break;
                }
                if (writeIt)
                {
                    toWrite += c;
                }
            }
            while (isFunction || skipWriting);
            if (toWrite.Length > 0)
            {
                label.text += toWrite;
            }
            if (blink && label.gameObject.activeSelf)
            {
                // At a StopUntilInput marker, c still holds '>' here, and that character is passed
                // to StartBlink.
                label.StartBlink(c.ToString(), 0.7f);
            }
            // The letter sound plays once per step, so a bracketed run or skipped segment makes a
            // single sound.
            if (letterSound != null)
            {
                lvlEnemies.PlaySound(letterSound, GameConfig.Instance.SfxVolume, 1);
            }
        }
    }

    /// <summary>
    /// Runs one action and waits as it requires. It may first wait for the cutscene's Animation or
    /// for a TriggerEvent call. Then it starts the action's sound, performs the action, and may
    /// wait for confirm input, hide the text and fade the sound. Skipping ends every wait early.
    /// </summary>
    private IEnumerator PerformAction(CutsceneAction performAction, CutscenePlayer currCut)
    {
        if (performAction.waitToFinishAnim && currCut.GetComponent<Animation>() != null)
        {
            // Holds until the cutscene object's legacy Animation stops playing.
            while (currCut.GetComponent<Animation>().isPlaying && !skipping)
            {
                yield return 0;
            }
        }
        if (performAction.waitForEventTrigger)
        {
            // Released when TriggerEvent is called with this action's name.
            while (!performAction.IsTriggered && !skipping)
            {
                yield return 0;
            }
        }
        // TyppingText is excluded because its playSound is passed to WriteLetters as the
        // per-letter sound instead.
        if (performAction.playSound != null && !skipping && performAction.action != ActionType.TyppingText)
        {
            desiredVolume = performAction.soundIsVoice ? GameConfig.Instance.VoiceVolume : GameConfig.Instance.SfxVolume;
            SetVolume(desiredVolume);
            audio.clip = performAction.playSound;
            audio.loop = false;
            audio.Play();
        }
        switch (performAction.action)
        {
            case ActionType.PlayCameraOnce:
                GetCameraControl();
                cam.GetComponent<Animation>()[performAction.name].wrapMode = WrapMode.Once;
                cam.GetComponent<Animation>().clip = cam.GetComponent<Animation>().GetClip(performAction.name);
                cam.GetComponent<Animation>().Play();
                if (!skipping)
                {
                    // The wait is the longer of the clip length and minDuration. Example: a 2.5 s
                    // clip with minDuration 4 waits 4 s; with minDuration 1 it waits 2.5 s.
                    yield return StartCoroutine(WaitTimeOrSkip(Mathf.Max(cam.GetComponent<Animation>()[performAction.name].length, performAction.minDuration)));
                }
                break;
            case ActionType.PlayCameraLoop:
                GetCameraControl();
                cam.GetComponent<Animation>().clip = cam.GetComponent<Animation>().GetClip(performAction.name);
                cam.GetComponent<Animation>().Play();
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.SetText:
                EnableTextGui(currCut);
                txtMgr.SetText(performAction.name, performAction.info, performAction.infoAlignRight);
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.TyppingText:
                EnableTextGui(currCut);
                if (!skipping)
                {
                    txtMgr.SetTextLabelsState(false, false, false, false, true);
                    yield return StartCoroutine(WriteLetters(TextManager.Translate(performAction.name), txtMgr.fullText, performAction.actionOptions, performAction.playSound));
                }
                // The blink and press prompt left by WriteLetters' final marker are cleared here.
                // The needsInputToContinue step below can show the prompt again.
                txtMgr.fullText.StopBlink();
                txtMgr.ShowPressText(false);
                break;
            case ActionType.SetOptionText:
                // A single option is not offered as a choice. It runs as a full SubText if its
                // conditions hold, and forceFinish keeps the menu from repeating.
                if (performAction.options.options.Length == 1)
                {
                    if (MeetsRequeriments(performAction.options.options[0].optionCondition, performAction.options.options[0].conditionsNeeded, performAction.options.options[0].condNeededValueMustBe))
                    {
                        yield return StartCoroutine(SubText(performAction.options.options[0], true));
                    }
                    forceFinish = true;
                }
                else
                {
                    int[] availableOptions = new int[0];
                    // Right-aligned menus take at most 2 options and skip the condition checks.
                    // Other menus take up to 6 options that meet both their conditions and their
                    // requisites.
                    int maxOptions = performAction.infoAlignRight ? 2 : 6;
                    for (int i = 0; i < performAction.options.options.Length; ++i)
                    {
                        if (maxOptions == 2 || (
                            MeetsRequeriments(performAction.options.options[i].optionCondition,
                                                performAction.options.options[i].conditionsNeeded,
                                                performAction.options.options[i].condNeededValueMustBe)
                            && (performAction.options.options[i].switchRequisitesNTrigger == null ||
                                performAction.options.options[i].switchRequisitesNTrigger.AllReqsMet()))
                            )
                        {
                            if (availableOptions.Length < maxOptions)
                            {
                                Array.Resize<int>(ref availableOptions, availableOptions.Length + 1);
                                availableOptions[availableOptions.Length - 1] = i;
                            }
                        }
                    }
                    // Non-empty info adds an exit entry, stored as index -1. It is appended when
                    // there is room and otherwise replaces the last slot. Example: 7 qualifying
                    // options in a 6-slot menu fill indices 0 to 5, and the exit then replaces 5,
                    // giving 0 to 4 and -1.
                    bool hasExitOption = !String.IsNullOrEmpty(performAction.info);
                    if (hasExitOption)
                    {
                        if (availableOptions.Length < maxOptions)
                        {
                            Array.Resize<int>(ref availableOptions, availableOptions.Length + 1);
                            availableOptions[availableOptions.Length - 1] = -1;
                        }
                        else
                        {
                            availableOptions[availableOptions.Length - 1] = -1;
                        }
                    }
                    if (availableOptions.Length > 0)
                    {
                        skipping = false;
                        if (performAction.needsInputToContinue)
                        {
                            // The skip keys are locked out while such a menu is open.
                            skipBlocked = true;
                        }
                        txtMgr.SetOptions(availableOptions, performAction.options, performAction.infoAlignRight, performAction.actionOptions != null && performAction.actionOptions.Length > 0 ? performAction.actionOptions[0].value : String.Empty, performAction.needsInputToContinue);
                        if (hasExitOption)
                        {
                            txtMgr.SetOption(performAction.info, availableOptions.Length - 1);
                        }
                        // Waits frame by frame while TextManager still shows the options.
                        do
                        {
                            yield return 0;
                        }
                        while (txtMgr.ShowingOptions);
                        if (performAction.needsInputToContinue)
                        {
                            skipBlocked = false;
                        }
                        // The menu counts as closed when it went away without an option press and
                        // without skipping.
                        bool exitByClose = (txtMgr.optPressed || skipping) == false;
                        txtMgr.optPressed = false;
                        // Choosing the exit entry, or closing the menu, ends the repeat through
                        // forceFinish. Otherwise optionSelected indexes availableOptions, and that
                        // option runs as a branch without setup or teardown.
                        if (hasExitOption && txtMgr.optionSelected == availableOptions.Length - 1 || exitByClose)
                        {
                            forceFinish = true;
                        }
                        else if (!skipping)
                        {
                            lvlEnemies.ShowCursor(false);
                            yield return StartCoroutine(SubText(performAction.options.options[availableOptions[txtMgr.optionSelected]], false));
                            skipping = false;
                        }
                    }
                    else
                    {
                        forceFinish = true;
                    }
                }
                break;
            case ActionType.SendMessage:
                if (performAction.target == null)
                {
                    // The target is written back into the action, so later runs reuse it.
                    performAction.target = gameObject;
                }
                SendMessageTo(performAction.target.gameObject, performAction.name);
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.HideGuiText:
                txtMgr.HideGui(currCut.hideBarsOnHideGui, performAction.hideTextHidesBGTexture);
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.PlayAnimationOnce:
                if (performAction.target == null)
                {
                    performAction.target = currCut.gameObject;
                }
                performAction.target.GetComponent<Animation>()[performAction.name].wrapMode = WrapMode.Once;
                performAction.target.GetComponent<Animation>().clip = performAction.target.GetComponent<Animation>().GetClip(performAction.name);
                performAction.target.GetComponent<Animation>().Play();
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.PlayAnimationLoop:
                if (performAction.target == null)
                {
                    performAction.target = currCut.gameObject;
                }
                performAction.target.GetComponent<Animation>().clip = performAction.target.GetComponent<Animation>().GetClip(performAction.name);
                performAction.target.GetComponent<Animation>().Play();
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.LeftModelAnim:
                camModelsActive = true;
                txtMgr.EnableModel(performAction.name, true, performAction.info);
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.RightModelAnim:
                camModelsActive = true;
                txtMgr.EnableModel(performAction.name, false, performAction.info);
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.LeftModelOff:
                txtMgr.DisableModel(performAction.name, true);
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.RightModelOff:
                txtMgr.DisableModel(performAction.name, false);
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.FadeIn:
                if (!skipping && performAction.minDuration > 0)
                {
                    // FadeOrSkip ramps the screen fade. The fixed value set after it makes a
                    // skipped ramp still end fully in or out.
                    yield return StartCoroutine(FadeOrSkip(0, performAction.minDuration));
                }
                txtMgr.Fade(0);
                break;
            case ActionType.FadeOut:
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(FadeOrSkip(1, performAction.minDuration));
                }
                txtMgr.Fade(1);
                break;
            case ActionType.HidePlayerMesh:
                lvlEnemies.HidePlayerMesh();
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.RestorePlayerMesh:
                lvlEnemies.RestorePlayerMesh();
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.ActivateGameObject:
                if (performAction.target == null)
                {
                    // A missing target is looked up by child name under the cutscene and cached in
                    // the action.
                    performAction.target = FindChild(currCut, performAction.info);
                }
                if (performAction.target != null)
                {
                    performAction.target.SetActive(true);
                }
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.DeactivateGameObject:
                if (performAction.target == null)
                {
                    performAction.target = FindChild(currCut, performAction.info);
                }
                if (performAction.target != null)
                {
                    performAction.target.SetActive(false);
                }
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.ForceFinish:
                forceFinish = true;
                break;
            case ActionType.ShowInfNSupBars:
                txtMgr.InferiorBar(true);
                txtMgr.SuperiorBar(true);
                break;
            case ActionType.HideInfNSupBars:
                txtMgr.InferiorBar(false);
                txtMgr.SuperiorBar(false);
                break;
            case ActionType.TeleportPlayerHere:
                lvlEnemies.PlayerGObj.transform.position = performAction.target.transform.position;
                lvlEnemies.PlayerGObj.transform.rotation = performAction.target.transform.rotation;
                // The camera is put back behind the player after the jump.
                cam.BackCamOnce();
                break;
            case ActionType.ActivateAnimCondition:
                if (performAction.target != null)
                {
                    performAction.target.GetComponent<Animator>().SetBool(performAction.name, true);
                }
                else
                {
                    lvlEnemies.playerInfo.ActivateAnimCondition(performAction.name);
                }
                break;
            case ActionType.ActivateAnimConditionAndWait:
                if (string.IsNullOrEmpty(performAction.info))
                {
                    // An empty info defaults to the condition name as the state name to wait for.
                    performAction.info = performAction.name;
                }
                if (performAction.target != null)
                {
                    Animator animator = performAction.target.GetComponent<Animator>();
                    animator.SetBool(performAction.name, true);
                    // Waits until the bool has been cleared or the state named in info is playing
                    // on layer 0.
                    while (animator.GetBool(performAction.name) && !animator.GetCurrentAnimatorStateInfo(0).IsName(performAction.info) && !skipping)
                    {
                        yield return 0;
                    }
                }
                else
                {
                    lvlEnemies.playerInfo.ActivateAnimCondition(performAction.name);
                    while (lvlEnemies.playerInfo.IsAnimCondition(performAction.name) && !lvlEnemies.playerInfo.isInState(performAction.info) && !skipping)
                    {
                        yield return 0;
                    }
                }
                break;
            case ActionType.MovePlayerHere:
                lvlEnemies.playerInfo.SetMovingPos(performAction.target.transform.position);
                // Waits until the player stops walking to the target position.
                while (lvlEnemies.playerInfo.PlayerWalkingToPos() && !skipping)
                {
                    yield return 0;
                }
                break;
            case ActionType.LookHere:
                Quaternion lookRotation = Quaternion.LookRotation(performAction.target.transform.position - lvlEnemies.PlayerGObj.transform.position);
                // Only the horizontal angle is kept, so the player stays upright when the target
                // is above or below.
                lookRotation.eulerAngles = new Vector3(0, lookRotation.eulerAngles.y, 0);
                lvlEnemies.PlayerGObj.transform.rotation = lookRotation;
                break;
            // Like SetOptionText but without a menu. A single option runs as a full SubText.
            // Otherwise one qualifying option is chosen with Random.Range and run as a branch.
            case ActionType.SetRandomOption:
                if (performAction.options.options.Length == 1)
                {
                    if (MeetsRequeriments(performAction.options.options[0].optionCondition, performAction.options.options[0].conditionsNeeded, performAction.options.options[0].condNeededValueMustBe))
                    {
                        yield return StartCoroutine(SubText(performAction.options.options[0], true));
                    }
                    forceFinish = true;
                }
                else
                {
                    int[] availableOptions = new int[0];
                    for (int i = 0; i < performAction.options.options.Length; ++i)
                    {
                        if (MeetsRequeriments(performAction.options.options[i].optionCondition, performAction.options.options[i].conditionsNeeded, performAction.options.options[i].condNeededValueMustBe))
                        {
                            Array.Resize<int>(ref availableOptions, availableOptions.Length + 1);
                            availableOptions[availableOptions.Length - 1] = i;
                        }
                    }
                    if (availableOptions.Length > 0)
                    {
                        yield return StartCoroutine(SubText(performAction.options.options[availableOptions[UnityEngine.Random.Range(0, availableOptions.Length)]], false));
                    }
                    else
                    {
                        forceFinish = true;
                    }
                }
                break;
            case ActionType.HideEnemiesMesh:
                lvlEnemies.HideMeshEnemies();
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.ShowEnemiesMesh:
                lvlEnemies.RestoreMeshEnemies();
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.ArtisticFadeIn:
                float fadeInDuration = performAction.minDuration > 0 ? performAction.minDuration : 0.5f;
                // When minDuration is 0 or less, the duration defaults to 0.5 s. The fade-out
                // passes it negated.
                yield return StartCoroutine(lvlEnemies.ArtisticFade(fadeInDuration, 0, false));
                break;
            case ActionType.ArtisticFadeOut:
                float fadeOutDuration = performAction.minDuration > 0 ? performAction.minDuration : 0.5f;
                yield return StartCoroutine(lvlEnemies.ArtisticFade(-fadeOutDuration, 0, false));
                break;
            case ActionType.BlockSkip:
                // Cancels a skip already in progress as well as blocking new ones.
                skipping = false;
                cutscene.canSkipSequence = false;
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.AllowSkip:
                cutscene.canSkipSequence = true;
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.InstantiateGob:
                Instantiate(performAction.target, transform.position, transform.rotation);
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.SetMusic:
                if (performAction.musicInfo.theme != AllThemes.None)
                {
                    if (performAction.musicInfo.newClip == null)
                    {
                        // A missing clip is loaded from Resources under Music/ with the action's
                        // name and cached in the action's music info.
                        performAction.musicInfo.newClip = (AudioClip)Resources.Load("Music/" + performAction.name);
                    }
                    MusicHandler.GetMusicHandler().ChangeTheme(performAction.musicInfo, performAction.floatValue, skipping);
                }
                else
                {
                    AudioClip music = (AudioClip)Resources.Load("Music/" + performAction.name);
                    MusicHandler mh = MusicHandler.GetMusicHandler();
                    // infoOneTimeOption turns looping off for this track.
                    mh.loopMusic = !performAction.infoOneTimeOption;
                    mh.SetMusic(music);
                }
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.SetBattleMusic:
                if (performAction.musicInfo.theme != AllThemes.None)
                {
                    MusicHandler.GetMusicHandler().ChangeTheme(performAction.musicInfo, -1, skipping);
                }
                else
                {
                    MusicHandler.GetMusicHandler().SetBattleTheme();
                }
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.SetMainMusic:
                if (performAction.musicInfo.theme != AllThemes.None)
                {
                    MusicHandler.GetMusicHandler().ChangeTheme(performAction.musicInfo, -1, skipping);
                }
                else
                {
                    MusicHandler.GetMusicHandler().SetMainTheme();
                }
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
            case ActionType.SetAmbientSkyColor:
                lvlEnemies.SetAmbientSkyColor(performAction.color, performAction.minDuration);
                break;
            case ActionType.SetOrigAmbientSkyColor:
                lvlEnemies.SetAmbientSkyColor(lvlEnemies.ambientSkyColor, performAction.minDuration);
                break;
            case ActionType.SetShadowDistance:
                QualitySettings.shadowDistance = performAction.floatValue;
                // Marks the change so EndParams puts the level's shadow distance back.
                shadowDistanceChanged = true;
                if (!skipping && performAction.minDuration > 0)
                {
                    yield return StartCoroutine(WaitTimeOrSkip(performAction.minDuration));
                }
                break;
        }
        // Waits for attack or jump, ignoring input while the game is paused. Menus handle their
        // own input, so they are excluded.
        if (performAction.needsInputToContinue && performAction.action != ActionType.SetOptionText)
        {
            txtMgr.ShowPressText(true);
            while ((!InputToContinue() || lvlEnemies.IsPaused) && !skipping)
            {
                yield return 0;
            }
            if (performAction.action == ActionType.TyppingText && txtMgr.fullText.blink != null)
            {
                txtMgr.fullText.blink.StopBlink();
            }
            txtMgr.ShowPressText(false);
        }
        // Hiding applies only to the text actions.
        if (performAction.hidesTextAfter)
        {
            if (performAction.action == ActionType.SetText || performAction.action == ActionType.SetOptionText || performAction.action == ActionType.TyppingText)
            {
                txtMgr.HideGui(false, performAction.hideTextHidesBGTexture);
            }
        }
        // A sound still playing is faded out. When the sound belongs only to this action, the fade
        // is awaited. While skipping, it runs alongside and does not spare a clip started later.
        if (audio.isPlaying)
        {
            if (performAction.soundOnlyInAction || skipping)
            {
                if (skipping)
                {
                    StartCoroutine(FadeOutSound(false));
                }
                else
                {
                    yield return StartCoroutine(FadeOutSound(true));
                }
            }
        }
    }

    private void SetVolume(float newVolume)
    {
        audio.volume = newVolume;
    }

    /// <summary>
    /// Applies an action's lasting effect in the same frame, with no waits, for instant actions,
    /// skips and ForceStop. Durations become 0. Actions that need frames to finish (menus, walking
    /// and random options) only log an error here.
    /// </summary>
    private void InstantAction(CutsceneAction performAction, CutscenePlayer currCut)
    {
        if (performAction.playSound != null)
        {
            desiredVolume = performAction.soundIsVoice ? GameConfig.Instance.VoiceVolume : GameConfig.Instance.SfxVolume;
            SetVolume(desiredVolume);
            audio.clip = performAction.playSound;
            audio.loop = false;
            audio.Play();
        }
        switch (performAction.action)
        {
            case ActionType.PlayCameraOnce:
                GetCameraControl();
                cam.GetComponent<Animation>()[performAction.name].wrapMode = WrapMode.Once;
                cam.GetComponent<Animation>().clip = cam.GetComponent<Animation>().GetClip(performAction.name);
                cam.GetComponent<Animation>().Play();
                break;
            case ActionType.PlayCameraLoop:
                GetCameraControl();
                cam.GetComponent<Animation>().clip = cam.GetComponent<Animation>().GetClip(performAction.name);
                cam.GetComponent<Animation>().Play();
                break;
            case ActionType.SetText:
                EnableTextGui(currCut);
                txtMgr.SetText(performAction.name, performAction.info, performAction.infoAlignRight);
                break;
            case ActionType.SetOptionText:
                Debug.LogError("SetOptionText no puede ser una accion instantanea");
                break;
            case ActionType.SendMessage:
                if (performAction.target == null)
                {
                    performAction.target = gameObject;
                }
                SendMessageTo(performAction.target.gameObject, performAction.name);
                break;
            case ActionType.HideGuiText:
                txtMgr.HideGui(currCut.hideBarsOnHideGui, performAction.hideTextHidesBGTexture);
                break;
            case ActionType.PlayAnimationOnce:
                if (performAction.target == null)
                {
                    performAction.target = currCut.gameObject;
                }
                performAction.target.GetComponent<Animation>()[performAction.name].wrapMode = WrapMode.Once;
                performAction.target.GetComponent<Animation>().clip = performAction.target.GetComponent<Animation>().GetClip(performAction.name);
                performAction.target.GetComponent<Animation>().Play();
                break;
            case ActionType.PlayAnimationLoop:
                if (performAction.target == null)
                {
                    performAction.target = currCut.gameObject;
                }
                performAction.target.GetComponent<Animation>().clip = performAction.target.GetComponent<Animation>().GetClip(performAction.name);
                performAction.target.GetComponent<Animation>().Play();
                break;
            case ActionType.LeftModelAnim:
                txtMgr.EnableModel(performAction.name, true, performAction.info);
                break;
            case ActionType.RightModelAnim:
                txtMgr.EnableModel(performAction.name, false, performAction.info);
                break;
            case ActionType.LeftModelOff:
                txtMgr.DisableModel(performAction.name, true);
                break;
            case ActionType.RightModelOff:
                txtMgr.DisableModel(performAction.name, false);
                break;
            case ActionType.FadeIn:
                txtMgr.Fade(0);
                break;
            case ActionType.FadeOut:
                txtMgr.Fade(1);
                break;
            case ActionType.HidePlayerMesh:
                lvlEnemies.HidePlayerMesh();
                break;
            case ActionType.RestorePlayerMesh:
                lvlEnemies.RestorePlayerMesh();
                break;
            case ActionType.ActivateGameObject:
                if (performAction.target == null)
                {
                    performAction.target = FindChild(currCut, performAction.info);
                }
                if (performAction.target != null)
                {
                    performAction.target.SetActive(true);
                }
                break;
            case ActionType.DeactivateGameObject:
                if (performAction.target == null)
                {
                    performAction.target = FindChild(currCut, performAction.info);
                }
                if (performAction.target != null)
                {
                    performAction.target.SetActive(false);
                }
                break;
            case ActionType.ForceFinish:
                forceFinish = true;
                break;
            case ActionType.ShowInfNSupBars:
                txtMgr.InferiorBar(true);
                txtMgr.SuperiorBar(true);
                break;
            case ActionType.HideInfNSupBars:
                txtMgr.InferiorBar(false);
                txtMgr.SuperiorBar(false);
                break;
            case ActionType.TeleportPlayerHere:
                lvlEnemies.PlayerGObj.transform.position = performAction.target.transform.position;
                lvlEnemies.PlayerGObj.transform.rotation = performAction.target.transform.rotation;
                cam.BackCamOnce();
                break;
            case ActionType.ActivateAnimCondition:
            // Without waiting, this action behaves like ActivateAnimCondition.
            case ActionType.ActivateAnimConditionAndWait:
                if (performAction.target != null)
                {
                    performAction.target.GetComponent<Animator>().SetBool(performAction.name, true);
                }
                else
                {
                    lvlEnemies.playerInfo.ActivateAnimCondition(performAction.name);
                }
                break;
            case ActionType.MovePlayerHere:
                Debug.LogError("MovePlayerHere no puede ser una accion instantanea");
                break;
            case ActionType.LookHere:
                Quaternion lookRotation = Quaternion.LookRotation(performAction.target.transform.position - lvlEnemies.PlayerGObj.transform.position);
                lookRotation.eulerAngles = new Vector3(0, lookRotation.eulerAngles.y, 0);
                lvlEnemies.PlayerGObj.transform.rotation = lookRotation;
                break;
            case ActionType.SetRandomOption:
                Debug.LogError("SetRandomOption no puede ser una accion instantanea");
                break;
            case ActionType.HideEnemiesMesh:
                lvlEnemies.HideMeshEnemies();
                break;
            case ActionType.ShowEnemiesMesh:
                lvlEnemies.RestoreMeshEnemies();
                break;
            case ActionType.BlockSkip:
                skipping = false;
                currCut.canSkipSequence = false;
                break;
            case ActionType.AllowSkip:
                currCut.canSkipSequence = true;
                break;
            case ActionType.InstantiateGob:
                Instantiate(performAction.target, transform.position, transform.rotation);
                break;
            case ActionType.SetMusic:
                if (performAction.musicInfo.theme != AllThemes.None)
                {
                    if (performAction.musicInfo.newClip == null)
                    {
                        performAction.musicInfo.newClip = (AudioClip)Resources.Load("Music/" + performAction.name);
                    }
                    MusicHandler.GetMusicHandler().ChangeTheme(performAction.musicInfo, performAction.floatValue, skipping);
                }
                else
                {
                    AudioClip music = (AudioClip)Resources.Load("Music/" + performAction.name);
                    MusicHandler mh = MusicHandler.GetMusicHandler();
                    mh.loopMusic = !performAction.infoOneTimeOption;
                    mh.SetMusic(music);
                }
                break;
            case ActionType.SetBattleMusic:
                if (performAction.musicInfo.theme != AllThemes.None)
                {
                    MusicHandler.GetMusicHandler().ChangeTheme(performAction.musicInfo, -1, skipping);
                }
                else
                {
                    MusicHandler.GetMusicHandler().SetBattleTheme();
                }
                break;
            case ActionType.SetMainMusic:
                if (performAction.musicInfo.theme != AllThemes.None)
                {
                    MusicHandler.GetMusicHandler().ChangeTheme(performAction.musicInfo, -1, skipping);
                }
                else
                {
                    MusicHandler.GetMusicHandler().SetMainTheme();
                }
                break;
            case ActionType.SetAmbientSkyColor:
                lvlEnemies.SetAmbientSkyColor(performAction.color, 0);
                break;
            case ActionType.SetOrigAmbientSkyColor:
                lvlEnemies.SetAmbientSkyColor(lvlEnemies.ambientSkyColor, 0);
                break;
            case ActionType.SetShadowDistance:
                QualitySettings.shadowDistance = performAction.floatValue;
                shadowDistanceChanged = true;
                break;
        }
        if (performAction.action == ActionType.SetText || performAction.action == ActionType.SetOptionText)
        {
            if (performAction.hidesTextAfter)
            {
                txtMgr.HideGui(false, performAction.hideTextHidesBGTexture);
            }
        }
        // A sound started here is faded out right away over 0.35 s, unless a new clip replaces it
        // first.
        if (audio.isPlaying)
        {
            StartCoroutine(FadeOutSound(true));
        }
    }
    
    /// <summary>
    /// True on the frame attack or jump is pressed.
    /// </summary>
    public bool InputToContinue()
    {
        return lvlEnemies.GetKey("attack", PressStyle.DOWN, true) || lvlEnemies.GetKey("jump", PressStyle.DOWN, true);
    }

    /// <summary>
    /// The text GUI is opened once per showing, with the cutscene's background choices.
    /// </summary>
    public void EnableTextGui(CutscenePlayer currCut)
    {
        if (!txtMgr.ShowingGui)
        {
            txtMgr.ShowGui(currCut.showBlackBackground, currCut.showTalkBackground);
        }
    }

    /// <summary>
    /// Takes the camera only if nothing holds it yet, using the selected cutscene's audio listener
    /// setting. EndParams and ForceStop hand it back when restoreCamera is set.
    /// </summary>
    private void GetCameraControl()
    {
        if (!txtMgr.ControllingCam)
        {
            txtMgr.ControllingCam = true;
            cam.GetCameraControl(cutscene.camGetsAudioListener);
        }
    }

    public void ActivateCutscene()
    {
        CheckCutsceneTrigger(TriggerMode.Message);
    }

    /// <summary>
    /// Unity's SendMessage also reaches private methods, so a message named ApplyDamage fires
    /// Hit-mode areas.
    /// </summary>
    private void ApplyDamage(DamageInfo dmInfo)
    {
        CheckCutsceneTrigger(TriggerMode.Hit);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only the two player characters count, and only while this component is enabled.
        if (CorrectTag(other.gameObject) && enabled)
        {
            ForceEnter();
        }
    }

    /// <summary>
    /// isInside keeps repeated enters from triggering twice.
    /// </summary>
    public void ForceEnter()
    {
        if (isInside == false)
        {
            isInside = true;
            CheckCutsceneTrigger(TriggerMode.TriggerEnter);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (CorrectTag(other.gameObject))
        {
            ForceExit();
        }
    }

    /// <summary>
    /// Leaving hides the prompt and stops any push in progress.
    /// </summary>
    public void ForceExit()
    {
        if (isInside)
        {
            isInside = false;
            StopUse(true);
        }
    }

    private void OnEnable()
    {
        CheckCutsceneTrigger(TriggerMode.Enable);
    }

    /// <summary>
    /// Handles the Use mode: shows the prompt, reads the use key and starts pushing or a cutscene.
    /// While a cutscene is set up, it also keeps the audio volume and reads the skip keys.
    /// </summary>
    private void Update()
    {
        if (!lvlEnemies.isMenu)
        {
            // Use is allowed only when a push object is reachable or absent, the player is
            // grounded, cutscenes are allowed, no blocking wave runs and the game is not paused.
            bool pushedObjOk = (pushObject == null || pushObject.ReachablePush()) && (lvlEnemies.playerInfo.getJumpState() == JumpState.Grounded) && (canPlayCutscene == true) && (inWave() == false) && (lvlEnemies.IsPaused == false);
            if (isInside && triggerMode == TriggerMode.Use)
            {
                if (pushedObjOk && playingCutscene == 0)
                {
                    txtMgr.TransformationAllowed(gameObject, true);
                    // The prompt appears once per showing, and only after the cooldown since the
                    // last run.
                    if (!showingInteractText && canShowText && Time.time >= lastTriggerAt + timeToShowInteractAgain)
                    {
                        showingInteractText = true;
                        StartUse();
                    }
                }
                // KeyPressed needs a fresh press to start and the key held to continue, so a push
                // lasts as long as the key is held.
                if (KeyPressed() && lvlEnemies.playerInfo.getJumpState() == JumpState.Grounded && FacingTarget() && pushedObjOk && playingCutscene == 0)
                {
                    if (!UsingItem)
                    {
                        if (rotatesToTargetOnUse && target != null)
                        {
                            lvlEnemies.playerInfo.LookAt(target);
                        }
                        // A push object takes precedence over any cutscene.
                        if (pushObject)
                        {
                            lvlEnemies.playerInfo.StartPush(pushObject);
                        }
                        else if (cutscene || posibleCutscenes.Length > 0)
                        {
                            CheckCutsceneTrigger(TriggerMode.Use);
                        }
                        UsingItem = true;
                    }
                }
                else
                {
                    // Without the key, or when use is not allowed, any push stops. The prompt flag
                    // is dropped so it can be shown again once use is allowed.
                    StopUse(false);
                    if (!pushedObjOk || playingCutscene > 0)
                    {
                        if (showingInteractText)
                        {
                            showingInteractText = false;
                        }
                    }
                }
            }
        }
        // Only after InitParams1 has run.
        if (playingCutscene > 1)
        {
            if (desiredVolume >= 0 && desiredVolume != audio.volume && !fadingOutAudio)
            {
                SetVolume(desiredVolume);
            }
            if (Skippable)
            {
                // Escape, the pad start button, or the pad cancel button when the cutscene allows
                // it request a skip. Requests are ignored while an option animation plays.
                if (Input.GetKeyDown(KeyCode.Escape) || InputManager.PadStartPressed() || (InputManager.CancelPadPressed() && cutscene.canSkipWithPadCancel))
                {
                    if (!txtMgr.PlayingOptionAnim)
                    {
                        txtMgr.ForceHideSkip();
                        skipping = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// True while the selected cutscene can be skipped and no menu has locked skipping.
    /// </summary>
    public bool Skippable
    {
        get
        {
            return cutscene != null ? (cutscene.canSkipSequence && !skipBlocked) : false;
        }
    }

    public void HideInteractText()
    {
        canShowText = false;
        txtMgr.HideInteractText(true);
    }

    public void AllowInteractText()
    {
        canShowText = true;
        txtMgr.HideInteractText(false);
    }

    private bool FacingTarget()
    {
        return true;
    }

    /// <summary>
    /// Leaving also hides the prompt and restores the player's transformation. A push is stopped
    /// only if the player is moving this object.
    /// </summary>
    private void StopUse(bool forcedByExit)
    {
        if (forcedByExit)
        {
            showingInteractText = false;
            txtMgr.RestorePlayerTransformation();
            txtMgr.InteractButton(gameObject, GetInteractText(), false);
        }
        if (pushObject != null && lvlEnemies.PlayerGObj != null && lvlEnemies.playerInfo.IsMovingObject(pushObject))
        {
            lvlEnemies.playerInfo.StopPush(pushObject);
            UsingItem = false;
        }
    }

    private void StartUse()
    {
        if (triggerMode == TriggerMode.Use)
        {
            txtMgr.TransformationAllowed(gameObject, true);
            txtMgr.InteractButton(gameObject, GetInteractText(), true);
        }
    }

    /// <summary>
    /// Uses the same qualification test as FindCutscene, so the prompt can name the cutscene that
    /// would play. The first match in array order wins.
    /// </summary>
    private string GetInteractText()
    {
        if (interactTextAlternatives != null)
        {
            foreach (InteractTextInfo interactInfo in interactTextAlternatives)
            {
                if (interactInfo.cutscene != null)
                {
                    if ((interactInfo.cutscene.switchRequisitesNTrigger != null && interactInfo.cutscene.switchRequisitesNTrigger.AllReqsMet()) || interactInfo.cutscene.switchRequisitesNTrigger == null)
                    {
                        if (MeetsRequeriments(interactInfo.cutscene))
                        {
                            return interactInfo.alternativeText;
                        }
                    }
                }
            }
        }
        return interactTextId;
    }

    void OnDisable()
    {
        StopUse(true);
    }

    private bool KeyPressed()
    {
        // While in use the key only has to be held; otherwise it needs a fresh press.
        return UsingItem ? lvlEnemies.IsKey("transformation") : lvlEnemies.GetKey("transformation", PressStyle.DOWN);
    }

    private bool CorrectTag(GameObject son)
    {
        return (son == lvlEnemies.GetErgo() || son == lvlEnemies.GetBearer());
    }

    /// <summary>
    /// Reads true during any cutscene run, even when the flag is false. The setter changes only the
    /// flag.
    /// </summary>
    public bool UsingItem
    {
        get {return playingCutscene>0 || usingItem;}
        set {usingItem=value;}
    }
	
	/// <summary>
	/// Fades this area's sound to zero over 0.35 s and then stops it. With stopWithNewAudio, a new
	/// clip taking over ends the fade and is left playing.
	/// </summary>
	private IEnumerator FadeOutSound(bool stopWithNewAudio)
	{
        float startVolume = audio.volume;
        float startTime = Time.time;
        AudioClip playingClip = audio.clip;
        fadingOutAudio = true;
        float audioVolume = audio.volume;
        while (audioVolume > 0 && (!stopWithNewAudio || (playingClip == audio.clip)))
        {
            // Example: start volume 0.8, 0.175 s in: the ratio is 0.5, giving volume 0.4.
            audioVolume = Mathf.Lerp(startVolume, 0, Mathf.Min(1, (Time.time - startTime) / 0.35f));
            SetVolume(audioVolume);
            yield return 0;
        }
        if (!stopWithNewAudio || (playingClip == audio.clip))
        {
            audio.Stop();
        }
        fadingOutAudio = false;
	}

    private IEnumerator WaitTimeOrSkip(float time)
    {
        float finishTime = Time.time + time;
        while (Time.time < finishTime && !skipping)
        {
            yield return 0;
        }
    }

    /// <summary>
    /// A fadeInOut of 1 ramps from 0 to 1, and 0 ramps from 1 to 0. The final value is left to the
    /// caller. Example: a 2 s ramp to 1 is at 0.5 after 1 s.
    /// </summary>
    private IEnumerator FadeOrSkip(float fadeInOut, float time)
    {
        float initTime = Time.time;
        float initialFade = fadeInOut > 0 ? 0 : 1;
        float endFade = fadeInOut;
        while (Time.time < initTime + time && !skipping)
        {
            txtMgr.Fade(Mathf.Lerp(initialFade, endFade, (Time.time - initTime) / time));
            yield return 0;
        }
    }

    /// <summary>
    /// Releases every action of the selected cutscene with this name that is waiting in
    /// PerformAction for its event.
    /// </summary>
    public void TriggerEvent(string eventName)
    {
        foreach (CutsceneAction action in cutscene.actions)
        {
            if (action.name == eventName)
            {
                action.Trigger();
            }
        }
    }
    
    private void SendMessageTo(GameObject target, string message)
    {
        if (target != null)
        {
            // Inactive targets are activated first so the message reaches active components.
            if (!target.activeSelf)
            {
                target.SetActive(true);
            }
            target.SendMessage(message);
        }
    }

    public void MarkTriggeredTime()
    {
        lastTriggerAt = Time.time;
    }

    public void StopAudio()
    {
        StartCoroutine(FadeOutSound(false));
    }

    /// <summary>
    /// Private, yet reachable by SendMessage, including a SendMessage action, whose target defaults
    /// to this object.
    /// </summary>
    void BlockCutscene()
    {
        canPlayCutscene = false;
    }

    void AllowCutscene()
    {
        canPlayCutscene = true;
    }
    
    /// <summary>
    /// Direct children are searched first, last to first. Then the whole hierarchy is searched,
    /// including inactive objects and the cutscene object itself.
    /// </summary>
    private GameObject FindChild(CutscenePlayer cut, string childName)
    {
        if (cut == null || String.IsNullOrEmpty(childName))
        {
            return null;
        }
        Transform son = cut.transform;
        for (int i = son.childCount - 1; i >= 0; --i)
        {
            Transform grandson = son.GetChild(i);
            if (grandson.name == childName)
            {
                return grandson.gameObject;
            }
        }
        Transform[] root = cut.transform.GetComponentsInChildren<Transform>(true);

        foreach (Transform candidate in root)
        {
            if (candidate.name == childName)
            {
                return candidate.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Reached by message. The next DestroyCut destroys the area regardless of the cutscene's
    /// flags.
    /// </summary>
    private void DestroyAtEnd()
    {
        forceDestroy = true;
    }

    private void TurnOffGob()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Makes every pending wait end on its next check, just as the skip keys do.
    /// </summary>
    public void Skip()
    {
        skipping = true;
    }
}
