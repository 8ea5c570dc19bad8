/*
 * Drives a boss whose AI asks it for numbered actions and conditions. DoAction turns an index, or
 * a pending forced action, into animator triggers and ints. CheckCondition answers distance,
 * health, height and summon-slot tests. A per-frame loop pushes the player away with a soft or
 * hard force; a timed hard push remembers the mode it replaced and restores it when it runs out.
 * ActivateCaperucita fades to black and moves the target transform into a second arena with its
 * own skybox, floor and water, and CaperucitaDied reverses each step. bInAction stays true for
 * that whole stretch, which makes DoAction and CheckCondition refuse everything.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UniverseIA : IA
{
    public GameObject targetMsg;

    // Set in Editor -----------------------------
    public ParticleSystem[] hardPushParticles;
    public RedHoodIA caperucita;

    public Material caperucitaSkybox;
    /// <summary>
    /// Captured from RenderSettings in Start and put back when the fight returns from the second
    /// arena.
    /// </summary>
    Material universeSkybox;
    /// <summary>
    /// Where the target transform is placed when entering the second arena; playerTpUniversePos is
    /// used on the way back.
    /// </summary>
    public Transform playerTpCaperucitaPos;
    public Transform playerTpUniversePos;
    
    public GameObject[] turnOffOnFade;
    public WaterInteractions waterIntUniverse;
    public GameObject waterIntCaperucita;
    /// <summary>
    /// Index 1 is the floor switched on for the second arena and index 0 the other one, so the
    /// array needs at least two entries.
    /// </summary>
    public GameObject[] suelos;

    public string onDeathMsg = "ActivateCutscene";
    /// <summary>
    /// x is the per-frame force while pushMode is 1 (soft), and y is used for any other positive
    /// mode (hard is 2).
    /// </summary>
    public Vector2 forcePush = new Vector2(3, 100);
    public float hardPushDuration = 1;
    public float duracionANegro = 0.75f;
    public int maxSummonedEnemies = 3;
    /// <summary>
    /// A player closer than this ends a ray sequence early, in CheckPlayerDistance.
    /// </summary>
    public float minRayDistance = 23;
    // -------------------------------------------

    PlayerAnimationController playerCtrl;
    /// <summary>
    /// 0 is off, 1 soft and 2 hard; Update pushes only while it is above 0.
    /// </summary>
    int pushMode;
    /// <summary>
    /// The mode to return to when a hard push runs out; requests made during a hard push are parked
    /// here as well.
    /// </summary>
    int prevPushMode;
    float hardPushStartedAt;
    /// <summary>
    /// Any value other than Idle replaces the index passed to DoAction until it is cleared.
    /// </summary>
    ActionTypes forcedAction = ActionTypes.Idle;
    /// <summary>
    /// 0 is normal, 1 runs from LastPhase until the next push mode change, and 2 holds after that.
    /// </summary>
    int inLastPhase = 0;

    /// <summary>
    /// May hold destroyed objects, which are pruned only when the count reaches maxSummonedEnemies.
    /// </summary>
    List<GameObject> summonedEnemies = new List<GameObject>();

    /// <summary>
    /// Members are matched by position to the integer passed to DoAction, so inserting or
    /// reordering them changes which action each index fires.
    /// </summary>
    enum ActionTypes
    {
        Idle,
        HardPush,
        Ray1,
        Ray3,
        ExtenderBrazos,
        Spell,
        SpellFront,
        AttackFront,
        Fetal,
        Spell2,
        RayFast3,
        Columnas,
        BetaRay3,
        Summon,
        SpellFrontFast,
    }

    /// <summary>
    /// Matched by position in CheckCondition and by member name in _IsCommand.
    /// </summary>
    enum ConditionTypes
    {
        Distancia0,
        Distancia1,
        Distancia2,
        Distancia3,
        EnemyClose,
        Vida80Percent,
        Vida60Percent,
        Vida40Percent,
        Vida20Percent,
        PlayerHardHurt,
        AlturaBaja,
        AlturaPlus,
        Grounded,
        EnemyInDist0,
        EnemyInDist1,
        EnemyInDist2,
        EnemyInDist3,
        FarFromStart,
        StickyOnPlayer,
        EnEsquina,
        SummonAvailable,
    }

    public override bool DoAction(int iAction)
    {
        fSleepTime = 0;

        // The override happens before the state check, so a forced action that cannot run yet
        // stays pending and is retried on later calls.
        if (forcedAction != ActionTypes.Idle) iAction = (int)forcedAction;

        // Do not continue running while doing an action
        if ((!animController.isInState("Base Layer.idle") &&
            !animController.isInState("Base Layer.holdlateral-loop")) ||
            bInAction)
            return false;

        animController.SetMovementDirection(Movement.Towards);

        switch ((ActionTypes)iAction)
        {
            case ActionTypes.Idle:
                StopMovement();
                fSleepTime = 0.5f;
                return true;
            case ActionTypes.HardPush:
                ActivateAnimCondition("hardpush");
                // Clearing it here makes a forced hard push fire once, while a forced Fetal stays
                // set until ActivateCaperucita.
                forcedAction = ActionTypes.Idle;
                return true;
            case ActionTypes.Ray1:
                // raytype picks the ray variant per case (0 here, 1 for RayFast3, 2 for BetaRay3),
                // and rayAmount sets the count that CastRay counts down.
                animController.SetIntState("raytype", 0);
                animController.SetIntState("rayAmount", 1);
                return true;
            case ActionTypes.Ray3:
                animController.SetIntState("raytype", 0);
                animController.SetIntState("rayAmount", 3);
                return true;
            case ActionTypes.RayFast3:
                animController.SetIntState("raytype", 1);
                animController.SetIntState("rayAmount", 3);
                return true;
            case ActionTypes.BetaRay3:
                animController.SetIntState("raytype", 2);
                animController.SetIntState("rayAmount", 3);
                return true;
            case ActionTypes.ExtenderBrazos:
                ActivateAnimCondition("open");
                return true;
            case ActionTypes.Spell:
                ActivateAnimCondition("spell");
                return true;
            case ActionTypes.Spell2:
                ActivateAnimCondition("spell2");
                return true;
            case ActionTypes.SpellFront:
                ActivateAnimCondition("spell-front");
                return true;
            case ActionTypes.SpellFrontFast:
                ActivateAnimCondition("spell-frontfast");
                return true;
            case ActionTypes.AttackFront:
                ActivateAnimCondition("attackfront");
                return true;
            case ActionTypes.Fetal:
                // Fetal reuses the hardpush trigger and also sets the fetal flag, which
                // ActivateCaperucita clears.
                ActivateAnimCondition("hardpush");
                animController.SetConditionState("fetal", true);
                return true;
            case ActionTypes.Columnas:
                ActivateAnimCondition("columnas");
                return true;
            case ActionTypes.Summon:
                ActivateAnimCondition("summon");
                return true;
            default:
                return false;
        }
    }

    public override bool CheckCondition(int iCondition)
    {
        // Do nothing while in another action/conjuration
        if (bInAction) return false;

        switch ((ConditionTypes)iCondition)
        {
            case ConditionTypes.Distancia0:
                return Distance2Player() < distances[0];
            case ConditionTypes.Distancia1:
                return Distance2Player() < distances[1];
            case ConditionTypes.Distancia2:
                return Distance2Player() < distances[2];
            case ConditionTypes.Distancia3:
                return Distance2Player() < distances[3];
            // Each threshold is a fraction of health. At 0.55, Vida80Percent and Vida60Percent are
            // true and the lower two are false.
            case ConditionTypes.Vida80Percent:
                return enemyAttributes.Clamped01Health < 0.8f;
            case ConditionTypes.Vida60Percent:
                return enemyAttributes.Clamped01Health < 0.6f;
            case ConditionTypes.Vida40Percent:
                return enemyAttributes.Clamped01Health < 0.4f;
            case ConditionTypes.Vida20Percent:
                return enemyAttributes.Clamped01Health < 0.2f;
            case ConditionTypes.EnemyClose:
                return lvlEnemies.CheckOtherClose(gameObject);
            case ConditionTypes.PlayerHardHurt:
                return lvlEnemies.playerHardHurt();
            case ConditionTypes.AlturaBaja:
                return animController.GetFly() == FlyPosition.Altura_Inicial || animController.GetFly() == FlyPosition.Altura_Jugador;
            case ConditionTypes.AlturaPlus:
                return animController.GetFly() == FlyPosition.Altura_InicialPlus || animController.GetFly() == FlyPosition.Altura_JugadorPlus;
            case ConditionTypes.Grounded:
                return charCtrl.isGrounded;
            case ConditionTypes.EnemyInDist0:
                return EnemyInDistance(distances[0]);
            case ConditionTypes.EnemyInDist1:
                return EnemyInDistance(distances[1]);
            case ConditionTypes.EnemyInDist2:
                return EnemyInDistance(distances[2]);
            case ConditionTypes.EnemyInDist3:
                return EnemyInDistance(distances[3]);
            case ConditionTypes.FarFromStart:
                // False when there is no rest zone, whatever the distance.
                return enemyAttributes.GetRestZone() != null && Vector3.Distance(enemyAttributes.GetRestZone().transform.position, transform.position) > farFromStartDistance;
            case ConditionTypes.StickyOnPlayer:
                return lvlEnemies.GetSticky() != null;
            case ConditionTypes.SummonAvailable:
                // Pruning happens only at the cap. With a cap of 3 and three entries, one of them
                // destroyed, RemoveAll leaves two and the test passes; Unity's == null is true for
                // destroyed objects.
                if (summonedEnemies.Count >= maxSummonedEnemies)
                {
                    summonedEnemies.RemoveAll(go => go == null);
                    return summonedEnemies.Count < maxSummonedEnemies;
                }
                return true;
            default:
                return false;
        }
    }

    protected override bool _IsCommand(string sCommand, bool useOnPressAndRelease)
    {
        // Commands are looked up by enum member name, so renaming a ConditionTypes member changes
        // the command string it answers to; an unmatched name gives false.
        foreach (ConditionTypes action in System.Enum.GetValues(typeof(ConditionTypes)))
        {
            if (action.ToString() == sCommand)
                return CheckCondition((int)action);
        }
        return false;
    }

    /// <summary>
    /// Left empty, so the Idle action only sets the sleep time and issues no stop.
    /// </summary>
    public override void StopMovement() { }

    public override void Start()
    {
        // Do not run in the loading scene
        if (Application.loadedLevelName == "Loading")
            return;

        base.Start();

        playerCtrl = lvlEnemies.PlayerGObj.GetComponent<PlayerAnimationController>();

        // Add this enemy to the session list
        lvlEnemies.AddEnemy(gameObject, enemyAttributes.SubWave);

        // Whatever skybox is active when the boss starts is what RestoringAfterCaperucita puts
        // back.
        universeSkybox = RenderSettings.skybox;

        bInAction = false;

        // Start the AI
        StartIALoop();
    }

    protected override void StartDead()
    {
        base.StartDead();
        trailoff();
        // Holding bInAction true makes DoAction and CheckCondition refuse everything while dying.
        bInAction = true;
        CanControl = false;

        StopCoroutine("Action_LauncherHurt");
        StopCoroutine("Action_HarAirHurt");

        // Action_HardHurt acts only once IsDead is true, so here it waits deathEffectWait and then
        // starts DropSoulsNDie.
        StartCoroutine(Action_HardHurt());
    }

    protected override void HardHurt()
    {
        ShakeCamera();
        // The coroutine ends at once while the boss is alive, so a hard hit on a living boss only
        // shakes the camera.
        StartCoroutine(Action_HardHurt());
    }

    protected override void MinorHurt()
    {
        SoftShakeCamera();
    }

    protected override void LauncherHurt()
    {
        HardHurt();
    }

    public IEnumerator Action_HardHurt()
    {
        if (enemyAttributes.IsDead)
        {
            yield return new WaitForSeconds(deathEffectWait);
            StartCoroutine(DropSoulsNDie());
        }
    }

    public override IEnumerator OnDeath()
    {
        // Stop received and causing damage
        yield return 0;
        CollideWithEnemies = false;
        tag = "Untagged";

        // No trail
        foreach (GameObject go in trailGob)
            if (go != null)
                go.SendMessage("DestroyThis", SendMessageOptions.DontRequireReceiver);

        // SendDeadMessage clears targetMsg after sending, so the message goes out at most once.
        SendDeadMessage();

        yield return new WaitForSeconds(afterEffectDeathIn);

        lvlEnemies.RemoveEnemy(gameObject);
    }

    void SendDeadMessage()
    {
        if (!string.IsNullOrEmpty(onDeathMsg) && targetMsg != null)
        {
            targetMsg.SendMessage(onDeathMsg);
            targetMsg = null;
        }
    }

    void PushPlayerAway()
    {
        // Runs every frame while pushMode is above 0, so the force is applied frame after frame
        // rather than once.
        playerCtrl.ExternalPush(Direction3Player() * (pushMode == 1 ? forcePush.x : forcePush.y));

        // For example, a hard push started at time 10 with hardPushDuration 1 ends on the first
        // frame after time 11 and returns to prevPushMode.
        if (pushMode == 2 && Time.time > hardPushStartedAt + hardPushDuration)
            RestorePrevPush();
    }

    void Update()
    {
        if (pushMode > 0)
            PushPlayerAway();
    }

    void ForceHardPush()
    {
        forcedAction = ActionTypes.HardPush;
    }

    void LastPhase()
    {
        inLastPhase = 1;
        ForceHardPush();
    }

    void HardPush()
    {
        // The start time is reset even when a hard push is already running. SetPush then sees no
        // change, so a repeated call only extends the push.
        hardPushStartedAt = Time.time;
        SetPush(2, false);
    }

    void SoftPush()
    {
        SetPush(1, false);
    }

    void PushOff()
    {
        SetPush(0, false);
    }

    void RestorePrevPush()
    {
        SetPush(prevPushMode, true);
    }

    /// <summary>
    /// Only a caller passing canStopHardPush can end a hard push; any other request made during it
    /// is parked in prevPushMode. For example, from soft (1), HardPush gives mode 2 with prev 1. A
    /// PushOff during it sets prev to 0, and on expiry RestorePrevPush sets mode 0.
    /// </summary>
    void SetPush(int newMode, bool canStopHardPush)
    {
        if (newMode != pushMode)
        {
            if (canStopHardPush || pushMode != 2)
            {
                prevPushMode = pushMode;
                pushMode = newMode;
            }
            else
                prevPushMode = newMode;

            // Emission is on only while the mode is 2.
            SetPushParticles(pushMode == 2);

            // On the first mode change after LastPhase, prevPushMode is forced to 1, so the hard
            // push decays into a soft push when it ends. SetInvulnerableToMagic runs once as
            // inLastPhase moves to 2.
            if (inLastPhase == 1)
            {
                inLastPhase = 2;
                prevPushMode = 1;
                SetInvulnerableToMagic();
            }
        }
    }

    void SetPushParticles(bool newState)
    {
        foreach (ParticleSystem ps in hardPushParticles)
            ps.enableEmission = newState;
    }

    void CastRay()
    {
        // Each cast takes one from rayAmount: Ray3 sets 3, and successive casts leave 2, 1 and 0.
        animController.SetIntState("rayAmount", animController.GetInt("rayAmount") - 1);
    }

    void CheckPlayerDistance()
    {
        // Drops the remaining count straight to zero instead of letting casts run it down.
        if (Distance2Player() < minRayDistance)
            animController.SetIntState("rayAmount", 0);
    }

    public void ActivateCaperucita()
    {
        // bInAction stays true through both arena coroutines and is cleared at the end of
        // RestoringAfterCaperucita, which pauses the boss AI meanwhile.
        bInAction = true;
        forcedAction = ActionTypes.Idle;
        animController.SetConditionState("fetal", false);
        StartCoroutine(CaperucitaCoro());
    }

    IEnumerator CaperucitaCoro()
    {
        yield return StartCoroutine(lvlEnemies.Fade(duracionANegro, 0, Color.black));

        // Effects stay disallowed from full black until the fade back, while summons are dismissed
        // and trails destroyed.
        lvlEnemies.EffectsAllowed = false;

        foreach (GameObject go in summonedEnemies)
            if (go != null) go.SendMessage("Kamikaze");

        if (caperucita != null)
            caperucita.gameObject.SetActive(true);

        waterIntUniverse.gameObject.SetActive(false);
        // The second-arena floor is switched on before the target is moved and the first floor is
        // switched off a frame later, so one floor is active throughout the switch.
        suelos[1].SetActive(true);

        target.transform.position = playerTpCaperucitaPos.position;
        target.transform.rotation = playerTpCaperucitaPos.rotation;

        // One frame passes between the move and the cleanup that follows.
        yield return 0;

        // Hide all effect trails
        lvlEnemies.DestroyAllEffects();

        suelos[0].SetActive(false);
        MouseCamera.GetMouseCamera().BackCamOnce();

        waterIntCaperucita.SetActive(true);

        RenderSettings.skybox = caperucitaSkybox;
        InstantFadeOut();

        // The same fade call with the duration negated.
        yield return StartCoroutine(lvlEnemies.Fade(-duracionANegro, 0, Color.black));
        lvlEnemies.EffectsAllowed = true;
    }

    public void CaperucitaDied()
    {
        StartCoroutine(RestoringAfterCaperucita());
    }

    IEnumerator RestoringAfterCaperucita()
    {
        // Mirrors CaperucitaCoro step for step with the arenas swapped, starting after a 1.5
        // second delay.
        yield return new WaitForSeconds(1.5f);

        yield return StartCoroutine(lvlEnemies.Fade(duracionANegro, 0, Color.black));

        // Hide all effect trails
        lvlEnemies.DestroyAllEffects();

        waterIntCaperucita.SetActive(false);
        suelos[0].SetActive(true);

        target.transform.position = playerTpUniversePos.position;
        target.transform.rotation = playerTpUniversePos.rotation;

        // The universe water is repositioned around the target's new place before it is enabled
        // again.
        waterIntUniverse.RepositionAtPlayer();
        waterIntUniverse.RepositionEmitters();

        yield return 0;

        suelos[1].SetActive(false);
        MouseCamera.GetMouseCamera().BackCamOnce();

        waterIntUniverse.gameObject.SetActive(true);

        RenderSettings.skybox = universeSkybox;
        InstantFadeIn();

        yield return StartCoroutine(lvlEnemies.Fade(-duracionANegro, 0, Color.black));

        enemyAttributes.UpdateBarValue();

        // Clearing forcedAction and bInAction together hands control back to the normal action
        // loop.
        forcedAction = ActionTypes.Idle;
        bInAction = false;
    }

    protected override void Fade(float speed)
    {
        base.Fade(speed);

        // The listed objects are active only while fading with a positive speed.
        foreach (GameObject elem in turnOffOnFade)
          elem.SetActive(speed > 0);
    }

    void Summon()
    {
        // Prefab i uses summonOffset[i], which must exist for every prefab, and uses summonBone[i]
        // when that bone exists, otherwise this transform. With three prefabs and two bones, the
        // third is anchored here. Nothing here checks the cap, so one call adds
        // summonPrefabs.Length entries even past maxSummonedEnemies.
        for (int i = 0; i < summonPrefabs.Length; i++)
            summonedEnemies.Add(SummonAt(i, summonOffset[i], summonBone.Length > i ? summonBone[i] : transform));
    }

    void ForceCaperucita()
    {
        // Stays forced until ActivateCaperucita resets it, so DoAction keeps choosing Fetal
        // whatever index it receives.
        forcedAction = ActionTypes.Fetal;
    }

    /// <summary>
    /// IA1 to IA4 map to secondary AI indices 0 to 3.
    /// </summary>
    void IA1()
    {
        SetSecondaryIA(0);
    }

    void IA2()
    {
        SetSecondaryIA(1);
    }

    void IA3()
    {
        SetSecondaryIA(2);
    }

    void IA4()
    {
        SetSecondaryIA(3);
    }
}
