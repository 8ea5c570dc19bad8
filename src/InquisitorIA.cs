/*
 * Drives a boss enemy through its base IA loop. DoAction turns an action index into animator
 * conditions and a sleep time, and CheckCondition answers numbered or named tests about distance,
 * health, height, corners and summons. A waiting phase holds the boss idle and invulnerable until
 * the player comes within range or hits it, then closes the arena. Hurt and death run as
 * coroutines. On death it sends a message, makes its summons kamikaze and lets sibling inquisitors
 * re-check whether any of them is still alive.
 */
using UnityEngine;
using System.Collections;
using System;

public class InquisitorIA : IA
{
    /// <summary>
    /// The incoming integer is cast straight to this enum, so each member's position is its index
    /// (Idle 0, Acercarse 1, Alejarse 2 … RunNearby 12); inserting or reordering members changes
    /// which action an index selects.
    /// </summary>
    private enum ActionTypes
    {
        // Esperar
        Idle,
        // Moverse
        Acercarse,
        Alejarse,
        // Atacar
        Combo,
        // Especiales
        Carga,
        Spell,
        Kurae,
        Rotar,
        RotarInv,
        RunAway,
        AxeAttack,
        CrossbowFire,
        RunNearby,
    }
    /// <summary>
    /// Also indexed by position, both through CheckCondition's integer and through _IsCommand's
    /// name lookup: Distancia0–3 are 0–3, PocaVida is 5, EnemyInDist0 is 10 and SummonedEnemies is
    /// 17.
    /// </summary>
    private enum ConditionTypes
    {
        // 1 - Distancia
        Distancia0, Distancia1, Distancia2, Distancia3,
        // 2 - Enemigos
        EnemyClose, PocaVida, PlayerHardHurt,
        // 3 - Estado
        AlturaBaja, AlturaPlus, Grounded,
        // 4 - Distancia a enemigo
        EnemyInDist0, EnemyInDist1, EnemyInDist2, EnemyInDist3,
        FarFromStart, StickyOnPlayer, EnEsquina, SummonedEnemies
    }
    /// <summary>
    /// Written once in Start into the animator float "crossbow".
    /// </summary>
    [Range(0f, 1f)] public float crossbowState;
    [Range(0f, 1f)] public float parryCounterChance;
    public float runawayDuration = 3f;
    public float waitingDistance = 15f;
    public InquisitorIA[] otherInquisitors;
    public bool destroyOnDeath;
    /// <summary>
    /// Method name sent through SendMessage to targetMsg when the boss dies; an empty value or a
    /// null targetMsg sends nothing.
    /// </summary>
    public string onDeathMsg = "ActivateCutscene";
    public PlayerInsider[] esquinas;
    public TutorialText tutorial;
    public GameObject targetMsg;
    public ClosedZone closedZone;
    public bool startsWaiting;

    /// <summary>
    /// Fixed at two slots, filled by Summon. A slot may be null, and the SummonedEnemies condition
    /// is true while any slot is non-null.
    /// </summary>
    private GameObject[] summonedEnemies = new GameObject[2];
    /// <summary>
    /// While true, every DoAction request is replaced by Idle; it is cleared by StopWait, by being
    /// hit (Impact), or when the player comes within waitingDistance.
    /// </summary>
    private bool waiting;

    #region Sobreescritos
    public override bool DoAction(int iAction)
    {
        // Reset on every call, so a refused or non-moving action leaves no stale sleep from the
        // previous action.
        fSleepTime = 0;
        if (waiting)
        {
            iAction = (int)ActionTypes.Idle;
        }
        // Actions are accepted only from a locomotion state (idle, lateral, run, escape) and not
        // during an action, so attacks, hurts and death are never interrupted; the caller gets
        // false.
        if (!(animController.isInState("Base Layer.idle") || animController.isInState("Base Layer.movlateral") || animController.isInState("Base Layer.movlateralmirror")
            || animController.isInState("Base Layer.run") || animController.isInState("Base Layer.escape")) || bInAction)
        {
            return false;
        }

        // Direction defaults to Towards for each action; Alejarse overrides it to Against below.
        animController.SetMovementDirection(Movement.Towards);

        switch ((ActionTypes)iAction)
        {
            case ActionTypes.Idle:
                StopMovement();
                fSleepTime = 0.5f;
                return true;
            case ActionTypes.Combo:
                ActivateAnimCondition("combo");
                return true;
            // Each movement case sets exactly one locomotion flag true and clears the other three,
            // keeping the animator in a single locomotion state.
            case ActionTypes.Acercarse:
                animController.SetConditionState("movlateral", false);
                animController.SetConditionState("movlateralmirror", false);
                animController.SetConditionState("run", true);
                animController.SetConditionState("escape", false);
                fSleepTime = 0.8f;
                return true;
            case ActionTypes.Alejarse:
                animController.SetConditionState("movlateral", false);
                animController.SetConditionState("movlateralmirror", false);
                animController.SetConditionState("escape", false);
                animController.SetConditionState("run", true);
                UpdateDirections(Movement.Against);
                SetDirection(Movement.Against);
                // Retreat and circling commit for 2 seconds, versus 0.8 for approach.
                fSleepTime = 2.0f;
                return true;
            case ActionTypes.Rotar:
                animController.SetConditionState("run", false);
                animController.SetConditionState("movlateralmirror", false);
                animController.SetConditionState("escape", false);
				animController.SetConditionState("movlateral", true);
                fSleepTime = 2.0f;
                return true;
            case ActionTypes.RotarInv:
                animController.SetConditionState("run", false);
                animController.SetConditionState("escape", false);
                animController.SetConditionState("movlateral", false);
                animController.SetConditionState("movlateralmirror", true);
                fSleepTime = 2.0f;
                return true;
            case ActionTypes.Carga:
                animController.ActivateAnimCondition("charge");
                return true;
            case ActionTypes.Spell:
				{
					ActivateAnimCondition("spell");
					return true;
				}
            case ActionTypes.Kurae:
                {
                    ActivateAnimCondition("kurae");
                    return true;
                }
            // Uses special look type 3 with the escape animation and runs for runawayDuration
            // seconds; RunNearby below is the same move with type 4 and a fixed 1 second.
            case ActionTypes.RunAway:
                {
                    animController.SpecialLookType = 3;
                    SetDirection(Movement.Special);
                    animController.SetConditionState("movlateral", false);
                    animController.SetConditionState("movlateralmirror", false);
                    animController.SetConditionState("escape", true);
					animController.SetConditionState("run", false);
                    animController.FaceTarget(Movement.Special, true);
                    fSleepTime = runawayDuration;
                    return true;
                }
            case ActionTypes.RunNearby:
                {
                    animController.SpecialLookType = 4;
                    SetDirection(Movement.Special);
                    animController.SetConditionState("movlateral", false);
                    animController.SetConditionState("movlateralmirror", false);
                    animController.SetConditionState("escape", true);
                    animController.SetConditionState("run", false);
                    animController.FaceTarget(Movement.Special, true);
                    fSleepTime = 1.0f;
                    return true;
                }
            case ActionTypes.AxeAttack:
                {
                    ActivateAnimCondition("axeattack");
                    return true;
                }
            case ActionTypes.CrossbowFire:
                {
                    ActivateAnimCondition("crossbow-fire");
                    fSleepTime = 0.75f;
                    return true;
                }

        }
        return false;
    }
    private IEnumerator OverrideNextRunDirection()
    {
        do
        {
            yield return 0;
        }while (!animController.isInState("Base Layer.run"));
        animController.FaceTarget(Movement.Special, true);
    }

    public override bool CheckCondition(int iCondition)
    {
        // Every condition reads false during an action, including ones unrelated to the action,
        // such as Grounded.
        if (bInAction)
        {
            return false;
        }
        switch ((ConditionTypes)iCondition)
        {
            case ConditionTypes.Distancia0:
                // Strict comparison: with distances[0] = 3, a player at exactly 3 units does not
                // satisfy Distancia0.
                return Distance2Player() < distances[0];
            case ConditionTypes.Distancia1:
                return Distance2Player() < distances[1];
            case ConditionTypes.Distancia2:
                return Distance2Player() < distances[2];
            case ConditionTypes.Distancia3:
                return Distance2Player() < distances[3];
            case ConditionTypes.PocaVida:
                // Health is clamped to 0–1, so 0.49 counts as low and 0.5 does not.
                return enemyAttributes.Clamped01Health < 0.5f;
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
                // False when there is no rest zone, so an enemy without one never counts as far
                // from start.
                return enemyAttributes.GetRestZone() != null && Vector3.Distance(enemyAttributes.GetRestZone().transform.position, transform.position) > farFromStartDistance;
            case ConditionTypes.StickyOnPlayer:
                return lvlEnemies.GetSticky() != null;
            case ConditionTypes.EnEsquina:
                {
                    // True if the player is inside any corner trigger; an empty array gives false.
                    foreach (var item in esquinas)
                    {
                        if (item.IsInside())
                        {
                            return true;
                        }
                    }
                }
                return false;
            case ConditionTypes.SummonedEnemies:
                {
                    foreach (var item in summonedEnemies)
                    {
                        if (item != null)
                        {
                            return true;
                        }
                    }
                }
                return false;
        }
        return false;
    }
    protected override bool _IsCommand(string sCommand, bool useOnPressAndRelease)
    {
        // Matches the command against enum names exactly and case-sensitively, e.g. "PocaVida"
        // runs condition 5; an unknown name gives false, and useOnPressAndRelease is ignored.
        foreach (ConditionTypes iCondition in Enum.GetValues(typeof(ConditionTypes)))
        {
            if (iCondition.ToString() == sCommand)
            {
                return CheckCondition((int)iCondition);
            }
        }
        return false;
    }
    /// <summary>
    /// Clears all four locomotion flags, which leaves the animator free to return to idle.
    /// </summary>
    public override void StopMovement()
    {
        animController.SetConditionState("run", false);
        animController.SetConditionState("movlateral", false);
        animController.SetConditionState("movlateralmirror", false);
        animController.SetConditionState("escape", false);
    }
    public override void Start()
    {
        // In the loading scene the boss is neither registered nor started, so no IA loop runs.
        if (Application.loadedLevelName == "Loading")
        {
            return;
        }
        base.Start();
        lvlEnemies.AddEnemy(gameObject, enemyAttributes.SubWave);
        animController.SetFloatState("crossbow", crossbowState);
        bInAction = false;
        // Wait is entered before StartIALoop, so the first action the loop requests is already
        // forced to Idle.
        if (startsWaiting)
        {
            Wait();
        }
        StartIALoop();
    }
    protected override void StartDead()
    {
        // Marking the boss in action and uncontrollable makes DoAction and CheckCondition refuse
        // everything; Action_HardHurt then takes its death branch, because the attributes report
        // death.
        base.StartDead();
        trailoff();
        bInAction = true;
        CanControl = false; 
        StopCoroutine("Action_LauncherHurt");
        StopCoroutine("Action_HarAirHurt");
        StartCoroutine(Action_HardHurt());
    }
    protected override void HardHurt()
    {
        // In the air a hard hit speeds up the fall instead of playing a separate air animation;
        // the hard-hurt routine runs either way.
        if (!animController.IsGrounded)
        {
            animController.SpeedUpGravity();
        }
        StartCoroutine(Action_HardHurt());
    }
    protected override void MinorHurt()
    {
        // A minor hit plays an animation only on the ground; in the air it only slows gravity.
        if (animController.IsGrounded)
        {
            ForceAnimCondition("minorhurt");
        }
        else
        {
            animController.SlowGravity();
        }
    }
    protected override void LauncherHurt()
    {
        HardHurt();
    }
    public IEnumerator Action_HardHurt()
    {
        // Invulnerability and enemy collision are switched off for both branches of this routine.
        SetInvulnerable(true);
        CollideWithEnemies = false;
        if (enemyAttributes.IsDead)
        {
            animController.SetConditionState("death", true);
            // Polls each frame until the animator actually enters the death state, so
            // deathEffectWait is counted from the death animation's start.
            do
            {
                yield return 0;
            } while (!animController.isInState("Base Layer.death"));
            yield return new WaitForSeconds(deathEffectWait);
            if (destroyOnDeath)
            {
                UseDeathEffect();
            }
            StartCoroutine(DropSoulsNDie());
        }
        else
        {
            // The hurt condition is forced again every frame until the state is entered, then the
            // routine waits for the state to end.
            do
            {
                ForceAnimCondition("hardhurt");
                yield return 0;
            } while (!animController.isInState("Base Layer.hardhurt"));
            do
            {
                yield return 0;
            } while (animController.isInState("Base Layer.hardhurt"));
        }
    }
    public override IEnumerator OnDeath()
    {
        yield return 0;
        CollideWithEnemies = false;
        // Untagging on the first frame after death stops anything that searches by tag from
        // picking up the body.
        tag = "Untagged";
        foreach (var item in trailGob)
        {
            if (item != null)
                item.SendMessage("DestroyThis", SendMessageOptions.DontRequireReceiver);
        }
        SendDeadMessage();
        yield return new WaitForSeconds(afterEffectDeathIn);
        // Blocks further death handling until a death summon, if one is configured, reports done.
        while (summonOnDeath && !deathSummonDone)
        {
            yield return 0;
        }
        // Each sibling re-checks whether any inquisitor is still alive once this one has finished
        // dying.
        foreach (var item in otherInquisitors)
        {
            if (item != null)
            {
                item.CheckOtherInquisitors();
            }
        }

        // With destroyOnDeath the enemy is fully removed; otherwise the body stays, taken off the
        // list, untargetable and intangible.
        if (destroyOnDeath)
        {
            lvlEnemies.RemoveEnemy(gameObject);
        }
        else
        {
            lvlEnemies.RemoveFromList(gameObject);
            SetUntargetable();
            Intangible();
        }
    }
    private void CheckCounter()
    {
        // Random.Range with floats includes both ends, so a counterChance of 0.3 charges on
        // roughly 30% of calls.
        if (UnityEngine.Random.Range(0f, 1f) <= counterChance)
        {
            ActivateAnimCondition("charge");
        }
    }
    private void CheckParryCounter()
    {
        // Needs both the random roll and Distancia0, which itself is false while an action is
        // running.
        if (UnityEngine.Random.Range(0f, 1f) <= parryCounterChance && CheckCondition((int)ConditionTypes.Distancia0))
        {
            ActivateAnimCondition("counter");
        }
    }
    
    protected override void BlockAttack(DamageInfo dmInfo)
    {
        // Flips the stored parry flag, so successive blocks alternate: the flag false → true
        // passes "parry2", and the next block, true → false, passes "parry".
        bool currentState = !animController.IsAnimCondition("parryState");
        animController.SetConditionState("parryState", currentState);
        ForceAnimCondition("parry", currentState ? "parry2" : "parry");
        enemyAttributes.ComboDeathBar(dmInfo);
    }
    public void CheckOtherInquisitors()
    {
        // An empty array skips this entirely, keeping the current secondary IA and death message.
        if (otherInquisitors.Length > 0)
        {
            bool allDead = false;
            foreach (var item in otherInquisitors)
            {
                // The flag is set as soon as one other inquisitor exists and is alive; only when
                // every entry is null or dead does the boss switch to secondary IA 0 and restore
                // the cutscene message.
                if (item != null && !item.IsDead())
                {
                    allDead = true;
                    break;
                }
            }
            if (!allDead)
            {
                SetSecondaryIA(0);
                onDeathMsg = "ActivateCutscene";
            }
        }
    }

    private void TutorialStage()
    {
        // Tutorial settings: the boss blocks every time and never counter-parries, and the
        // tutorial text is forced on.
        parryCounterChance = 0.0f;
        blockChance = 1f;
        SetSecondaryIA(0);
        tutorial.ForceEnter();
    }
    private void FinishTutorialStage()
    {
        tutorial.HideTutorialText();
        // Leaving the tutorial restores a 0.3 counter chance and 0.8 block chance and switches to
        // secondary IA 1.
        parryCounterChance = 0.3f;
        blockChance = 0.8f;
        SetSecondaryIA(1);
    }

    protected override void Impact(DamageInfo dmInfo, bool blockedAttack)
    {
        base.Impact(dmInfo, blockedAttack);
        // Any hit ends the waiting phase, so WaitForNearPlayer finishes on its next check even if
        // the player is still far.
        waiting = false;
    }
    
    #endregion
    #region Metodos públicos
    public void Wait()
    {
        waiting = true;
        StartCoroutine(WaitForNearPlayer());
    }
    public void StopWait()
    {
        waiting = false;
        SetTargetable();
    }
    private IEnumerator WaitForNearPlayer()
    {
        // The boss stays invulnerable for the whole wait, and the boss bar is cleared every frame
        // while waiting.
        SetInvulnerable(true);
        do
        {
            yield return 0;
            enemyAttributes.RemoveBossNow();
        }while (waiting && Vector3.Distance(transform.position, lvlEnemies.PlayerGObj.transform.position) > waitingDistance);
        StopWait();
        // On release the camera distance is set, the boss bar refreshed, damage re-enabled and the
        // arena closed, in that order.
        mouseCam.SetCameraDistance(8f);
        enemyAttributes.UpdateBarValue();
        SetInvulnerable(false);
        closedZone.CloseZone(true);
    }
    #endregion
    #region Metodos privados
    
    private void SendDeadMessage()
    {
        // targetMsg is cleared after sending, so the death message goes out at most once.
        if (!string.IsNullOrEmpty(onDeathMsg) && targetMsg != null)
        {
            targetMsg.SendMessage(onDeathMsg);
            targetMsg = null;
        }
        for (int i = 0; i < summonedEnemies.Length; i++)
        {
            if (summonedEnemies[i] != null)
            {
                summonedEnemies[i].SendMessage("Kamikaze");
            }
        }
    }
    private void TurnOff()
    {
        // The isDroppingSouls guard makes this teardown run only once, even if it is called again.
        if (!isDroppingSouls)
        {
            isDroppingSouls = true;
            enemyAttributes.DropSoulsInstant();
            enemyAttributes.DestroyWaterParticles();
            lvlEnemies.Untarget(transform);
            enemyAttributes.RemoveBossNow();
            lvlEnemies.RemoveEnemy(gameObject);
        }
    }
    #endregion
    #region Metodos de animación
    private void Summon()
    {
        for (int i = 0; i < summonedEnemies.Length; i++)
        {
            // Both slots are filled on every call, so summonOffset needs at least two entries.
            // Where summonBone is shorter, the boss's own transform is used; with one bone, slot 0
            // spawns at that bone and slot 1 at the boss.
            summonedEnemies[i] = SummonAt(i, summonOffset[i], summonBone.Length>i ? summonBone[i] : this.transform);
        }
    }
    private void ActivateGob()
    {
        // Reactivates this boss's own GameObject.
        gameObject.SetActive(true);
    }
    #endregion
}
