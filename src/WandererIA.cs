/*
 * Drives a wanderer enemy that can turn invisible and back. Start either fades it out or plays a
 * spawn effect, and calls Kamikaze when its death switch is already set. Aparece makes it visible,
 * waits for the animator to settle back in idle, then lets it be hurt and starts the AI loop. On
 * death it sets its switches, sends an optional message, kills a linked wanderer and hides itself
 * by turning off its talk and visibility colliders. The hidden flag gates InquisitorAway and
 * InquisitorNear, so their fades and effects play only while it is not hidden.
 */
using UnityEngine;
using System.Collections;

public class WandererIA : IA {
    /// <summary>
    /// Members are matched by position to DoAction's index, and ConditionTypes also by name in
    /// _IsCommand.
    /// </summary>
    enum ActionTypes {
        Idle,
        FullFadeOut,
    }

    enum ConditionTypes {
        Distancia0,
        Distancia1,
        Distancia2,
        Distancia3,
        EnemyClose,
        PocaVida,
        PlayerHardHurt,
        Grounded,
        EnemyInDist0,
        EnemyInDist1,
        EnemyInDist2,
        EnemyInDist3,
        FarFromStart,
    }

    /// <summary>
    /// Activated in StartDead; if it is already active when Start runs, the wanderer calls Kamikaze
    /// at once.
    /// </summary>
    public E_PSwitchs wandererSwitch = E_PSwitchs.PS_NULL;
    public E_PSwitchs aditionalSwitchs = E_PSwitchs.PS_NULL;

    public bool shakeCameraOnDead;

    /// <summary>
    /// Its collider and cutscene permission are turned off by HideWanderer and back on by
    /// RestoreWanderer.
    /// </summary>
    public InteractArea talkBox;
    public AnimatorSetBool visibleController;
    /// <summary>
    /// Another wanderer that receives Kamikaze when this one dies, but only if it is active at that
    /// moment.
    /// </summary>
    public WandererIA killsOnDeath;

    public string startAnimCond = string.Empty;
    public bool startAnimState;

    /// <summary>
    /// Paired by index with startAnimStates, which must be at least as long.
    /// </summary>
    public string[] startAnimConds;
    public bool[]	startAnimStates;

    public GameObject targetMsg;
    public string onDeathMsg = string.Empty;

    /// <summary>
    /// When set, fading out also stops collision with enemies and fading in turns it back on.
    /// </summary>
    public bool updateLayersOnFade;
    public GameObject disappearEffect;
    /// <summary>
    /// Set by HideWanderer; while it is true, InquisitorAway and InquisitorNear do nothing.
    /// </summary>
    bool hidden;

    public override bool DoAction(int iAction)
    {
        fSleepTime = 0;

        // Do not continue running while doing an action
        if ((!animController.isInState("Base Layer.idle") &&
            !animController.isInState("Base Layer.walk") &&
            !animController.isInState("Base Layer.movlateral") &&
            !animController.isInState("Base Layer.movlateralmirror") &&
            !animController.isInState("Base Layer.run")) ||
            bInAction)
            return false;

        // Unlike the boss, actions may start from walking, strafing and running states as well as
        // idle.
        animController.SetMovementDirection(Movement.Towards);

        switch ((ActionTypes)iAction)
        {
            case ActionTypes.Idle:
                StopMovement();
                return true;
            case ActionTypes.FullFadeOut:
                ActivateAnimCondition("fadeout");
                return true;
            default:
                return false;
        }
    }

    public override bool CheckCondition(int iCondition) {
        // Do nothing while in another action/conjuration
        if (bInAction) return false;

        switch ((ConditionTypes)iCondition) {

            // player distance conditions
            case ConditionTypes.Distancia0:
                return Distance2Player() < distances[0];
            case ConditionTypes.Distancia1:
                return Distance2Player() < distances[1];
            case ConditionTypes.Distancia2:
                return Distance2Player() < distances[2];
            case ConditionTypes.Distancia3:
                return Distance2Player() < distances[3];

            case ConditionTypes.PocaVida:
                // True below half health.
                return enemyAttributes.Clamped01Health < 0.5f;
            case ConditionTypes.EnemyClose:
                return lvlEnemies.CheckOtherClose(gameObject);
            case ConditionTypes.PlayerHardHurt:
                return lvlEnemies.playerHardHurt();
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
                return enemyAttributes.GetRestZone() != null && Vector3.Distance(enemyAttributes.GetRestZone().transform.position, transform.position) > farFromStartDistance;
            default:
                return false;
        }
    }
        
    protected override bool _IsCommand(string sCommand, bool useOnPressAndRelease) {
        foreach (ConditionTypes action in System.Enum.GetValues(typeof(ConditionTypes)))
        {
            if (action.ToString() == sCommand)
                return CheckCondition((int)action);
        }
        return false;
    }

    public override void StopMovement() { }

    public override void Start()
    {
        // Do not run in the loading scene
        if (Application.loadedLevelName == "Loading")
            return;

        base.Start();

        if (disappearEffect != null)
            InquisitorAway();
        else
            SpawnEffect();

        // It starts unlockable and not colliding with enemies; Aparece turns the collision on.
        enemyAttributes.canBeLocked = false;
        bInAction = false;
        CollideWithEnemies = false;

        // A switch already set by an earlier death means the wanderer is removed as soon as it
        // starts.
        if (pData.Switchs.IsActive(wandererSwitch))
            Kamikaze();

        if (!string.IsNullOrEmpty(startAnimCond))
            animController.SetConditionState(startAnimCond, startAnimState);

        for (int i = 0; i < startAnimConds.Length; i++)
            animController.SetConditionState(startAnimConds[i], startAnimStates[i]);
    }

    public IEnumerator Aparece()
    {
        // Make him visible
        do
        {
            // The visible trigger is sent again every frame until the animator leaves idle.
            ActivateAnimCondition("visible");
            yield return 0;
        } while (animController.isInState("Base Layer.idle"));

        // Wait to show
        do
        {
            // Then waits for the animator to come back to idle, plus one more frame.
            yield return 0;
        } while (!animController.isInState("Base Layer.idle"));
        yield return null;

        // Let him be hurt
        SetInvulnerable(false);
        CollideWithEnemies = true;
        // Start does not start the AI loop; it begins here, after the appearance finishes.
        StartIALoop();
    }

    void SendDeadMessage()
    {
        // targetMsg is cleared after sending, so the message goes out at most once.
        if (!string.IsNullOrEmpty(onDeathMsg) && targetMsg != null)
        {
            targetMsg.SendMessage(onDeathMsg);
            targetMsg = null;
        }
    }

    protected override void StartDead()
    {
        base.StartDead();
        if (shakeCameraOnDead) ShakeCamera();
        trailoff();
        bInAction = true;
        CanControl = false;

        // Setting wandererSwitch here is what makes a later Start remove this wanderer.
        pData.Switchs.Active(wandererSwitch);
        pData.Switchs.Active(aditionalSwitchs);
        SendDeadMessage();

        // Checked with activeSelf, so an inactive linked wanderer is left alone.
        if (killsOnDeath != null && killsOnDeath.gameObject.activeSelf)
            killsOnDeath.Kamikaze();
        

        // Hide wanderer temporally
        HideWanderer();
    }

    /// <summary>
    /// Left empty, so hard and minor hits cause no reaction; only launcher hits force an animation.
    /// </summary>
    protected override void HardHurt()
    {

    }

    protected override void MinorHurt()
    {

    }

    protected override void LauncherHurt()
    {
        ForceAnimCondition("launcherhurt", "launchstart");
    }

    public IEnumerator Action_HardHurt()
    {
        SetInvulnerable(true);
        CollideWithEnemies = false;
        ForceAnimCondition("hardhurt");

        // Waits for the animator to enter hardhurt before checking for death, and later for it to
        // leave.
        do
        {
            yield return 0;
        }
        while (!animController.isInState("Base Layer.hardhurt"));

        if (enemyAttributes.IsDead)
        {
            yield return new WaitForSeconds(deathEffectWait);
            UseDeathEffect();
            StartCoroutine(DropSoulsNDie());
        }

        do
        {
            yield return 0;
        }
        while (animController.isInState("Base Layer.hardhurt"));

        // Collision with enemies comes back only if the wanderer survived the hard-hurt animation.
        if (!enemyAttributes.IsDead)
        {
            bInAction = false;
            CollideWithEnemies = true;
        }
    }

    /// <summary>
    /// No death message is sent here, because StartDead has already sent it.
    /// </summary>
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

        yield return new WaitForSeconds(afterEffectDeathIn);

        lvlEnemies.RemoveEnemy(gameObject);
    }

    protected override void OnHit()
    {
        base.OnHit();
        // Set to None after the base hit handling, replacing whatever value it holds.
        tpPlace = TeleportPlace.None;
    }

    public void CharCtrlOff()
    {
        // Looks up the CharacterController on each call rather than using charCtrl.
        gameObject.GetComponent<CharacterController>().enabled = false;
    }

    public void CharCtrlOn()
    {
        gameObject.GetComponent<CharacterController>().enabled = true;
    }

    /// <summary>
    /// InquisitorAway runs before hidden is set, because it does nothing once hidden is true.
    /// </summary>
    void HideWanderer()
    {
        if (talkBox != null)
        {
            talkBox.GetComponent<Collider>().enabled = false;
            talkBox.canPlayCutscene = false;
            talkBox.ForceExit();
        }
        if (visibleController != null)
        {
            visibleController.GetComponent<Collider>().enabled = false;
            visibleController.ForceExit();
        }
        if (charCtrl != null)
            charCtrl.enabled = false;
        if (disappearEffect != null)
            InquisitorAway();
        hidden = true;
    }

    void RestoreWanderer()
    {
        // hidden is cleared first so that InquisitorNear at the end can run.
        hidden = false;
        if (talkBox != null)
        {
            talkBox.GetComponent<Collider>().enabled = true;
            talkBox.canPlayCutscene = true;
        }
        if (visibleController != null)
        {
            visibleController.GetComponent<Collider>().enabled = true;
        }
        if (charCtrl != null)
            charCtrl.enabled = true;
        if (disappearEffect != null)
            InquisitorNear();
    }

    void InquisitorAway()
    {
        if (!hidden)
        {
            FadeOut();
            // The same disappearEffect prefab is spawned at the wanderer's position for both
            // fading out and fading in.
            if (disappearEffect != null) Instantiate(disappearEffect, transform.position, transform.rotation);
            if (updateLayersOnFade) CollideWithEnemies = false;
        }
    }

    void InquisitorNear()
    {
        if (!hidden) {
            FadeIn();
            if (disappearEffect != null) Instantiate(disappearEffect, transform.position, transform.rotation);
            if (updateLayersOnFade) CollideWithEnemies = true;
        }
    }
}
