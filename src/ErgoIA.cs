/*
 * Drives one form of a two-form boss: an external decision loop calls DoAction with an ActionTypes
 * index and CheckCondition with a ConditionTypes index, and this class turns them into animator
 * conditions, movement speed and sleep time. Incoming hits go through BlockedAttack,
 * CanApplyDamage and Impact, which can end in a teleport (ErgoTp then EndTp), a hurt reaction, or
 * a counter or transformation roll. When a bearer partner is set, control passes between the two
 * forms through Transformation on one side and TransformationAction plus RestoreAction on the
 * other; only the side with isActiveChar true acts. Flags such as bInAction, inTp and
 * transfActionPending are shared across coroutines and gate what may run next.
 */
using UnityEngine;

using System;
using System.Collections;

public class ErgoIA : IA {
    /// <summary>
    /// Integer order matters: DoAction casts the index back, firstAnims is indexed by it, and
    /// TransformationAction only searches names below Transformation (index 31), so new entries
    /// must go before Transformation to be reachable by name.
    /// </summary>
    private enum ActionTypes {
        Idle,
        Acercarse,
        Alejarse,
        RunAcercarse,
        RunAlejarse,
        Combo1,
        Combo2,
        Combo3,
        Combo4,
        Charge,
        Beam,
        MegaBeam,
        AreaClaw,
        MegaClaw,
        Sphere,
        Dodge,
        AirBeam,
        Dive,
        DoubleJumpDive,
        DoubleJumpBeam,
        LauncherDive,
        Combo2Dodge,
        Combo2Sphere,
        Combo2Beam,
        Combo2MegaClaw,
        Combo3LauncherDive,
        Combo3AreaClaw,
        Ultimate3,
        Ultimate5,
        ReturnToCenter,
        Void,
        Transformation
    }

    /// <summary>
    /// Names are matched as strings by _IsCommand, so renaming an entry changes which command text
    /// triggers it.
    /// </summary>
    private enum ConditionTypes {
        Distancia0,
        Distancia1,
        Distancia2,
        Distancia3,
        EnemyClose,
        Vida50Percent,
        PlayerHardHurt,
        AlturaBaja,
        AlturaPlus,
        Grounded,
        EnemyInDist0,
        EnemyInDist1,
        EnemyInDist2,
        EnemyInDist3,
        FarFromStart,
        Vida35Percent,
        Vida75Percent,
        OutsideCombatZone,
        BallsAvailable,
        Vida50BearerMasVida,
        Vida25BearerMasVida
    }

    public InteractArea deathCut;
    /// <summary>
    /// Magical hits from farther than this (26 by default) are ignored while dodgeBeams is on.
    /// </summary>
    public float distanceToIgnoreMagic= 26f;
    public GameObject tpEffect;
    public Vector3 tpEffectOffset=new Vector3(0,1.5f,0);
    public bool ignoreDodgeOnBlockTp;
    public string forcedDodgeTpState = "dodge";
    /// <summary>
    /// Seconds EndTp waits before moving when waitB4Tp is true.
    /// </summary>
    public float tpWait = 0.5f;
    /// <summary>
    /// Random spread on x and z for a teleport to the player without tpPoints; tripled, it is also
    /// the length of the camera-forward offset.
    /// </summary>
    public float randomTpPos = 5f;
    public float randomChargeTpPos = 2.5f;
    public GameObject[] alitas;
    [Range(0,1)]public float transformCounterChance;
    /// <summary>
    /// Per-phase transformation chance read with fase as index; phases past the end of the array
    /// get 0.
    /// </summary>
    [Range(0,1)]public float[] transformAlterator;
    public float counterDistance = 3f;
    public float sleepTimeWalk=1;
    public float sleepTimeRun=0.3f;
    public PlayerInsider combatZone;
    public Transform mapCenter;
    public Transform[] tpPoints;
    public float ballsWait = 7f;
    public NcTrailTexture[] trailsRight;
    public NcTrailTexture[] trailsLeft;
    public ParticleSystem[] sparksRight;
    public ParticleSystem[] sparksLeft;
    public BearerIA bearer;
    /// <summary>
    /// Read from the bearer by TransformationAction when the requested action name has no match.
    /// </summary>
    public int defaultTransformAction;
    /// <summary>
    /// Animator state names indexed by ActionTypes value; a transform action needs an entry at its
    /// own index.
    /// </summary>
    public string[] firstAnims;
    public GameObject transformationEffect;
    public Vector3 transformationEffPos;
    public Quaternion transformationEffRot;
    /// <summary>
    /// tpPoints closer than this to the target are never chosen as a teleport destination.
    /// </summary>
    public float minSeparationOnTp=3f;
    public GameObject targetMsg;
    public string onDeathMsg=string.Empty;
    /// <summary>
    /// Selects whether air skills set the airAction integer (1 for dive, 2 for air beam) or fire
    /// the older per-skill conditions.
    /// </summary>
    public bool airSkillsWithNewSystem;
    //privates
    private bool isActiveChar = true;
    /// <summary>
    /// Raised by StartIgnoreBeams and read by IgnoreBeam.
    /// </summary>
    private bool dodgeBeams = false;
    private float chargeDuration = 0.15f;
    /// <summary>
    /// Count of FarCamera10 requests still waiting to expire; the camera distance is restored only
    /// when it drops back to 0.
    /// </summary>
    private int farCamTick = 0;
    private float launchedBallsAt = 0;
    /// <summary>
    /// Starts far in the past so IsInvulnerable does not report the transformation window at load.
    /// </summary>
    private float lastTransformationAt = -50;
    /// <summary>
    /// While true the Fade override does nothing.
    /// </summary>
    private bool inTp = false;
    private bool init = false;
    /// <summary>
    /// Set while a transform action waits for its first animation; Impact clears it to cancel that
    /// action.
    /// </summary>
    private bool transfActionPending = false;
    private bool charging = false;
    /// <summary>
    /// Phase counter used as the index into transformAlterator; only NextFase increases it.
    /// </summary>
    private int fase=0;

    public override bool DoAction(int iAction) {
        return DoAction(iAction, false);
    }

    //Ejecuta la accion que hay que hacer cada vez que se pone en marcha e IA
    public bool DoAction(int iAction, bool isTransformAction) {
        fSleepTime = 0;
        if (!animController.isInState("Base Layer.IdleRun") || bInAction || (!isActiveChar && !isTransformAction)) {
            if (!isTransformAction) {
                return false;
            }
        }
        // Every action starts facing toward the target; only the retreat cases below turn it
        // around.
        animController.SetMovementDirection(Movement.Towards);

        switch ((ActionTypes)iAction) {
            case ActionTypes.Idle: {
                StopMovement();
                break;
            }
            // Walking uses Speed 0.5 and sleepTimeWalk; the run cases below use Speed 1 and the
            // shorter sleepTimeRun.
            case ActionTypes.Acercarse: {
                animController.SetFloatState("Speed", 0.5f);
                fSleepTime = sleepTimeWalk;
                break;
            }
            case ActionTypes.Alejarse: {
                animController.SetFloatState("Speed", 0.5f);
                UpdateDirections(Movement.Against);
                SetDirection(Movement.Against);
                fSleepTime = sleepTimeWalk;
                break;
            }
            case ActionTypes.RunAcercarse: {
                animController.SetFloatState("Speed", 1f);
                fSleepTime = sleepTimeRun;
                break;
            }
            case ActionTypes.RunAlejarse: {
                animController.SetFloatState("Speed", 1f);
                UpdateDirections(Movement.Against);
                SetDirection(Movement.Against);
                fSleepTime = sleepTimeRun;
                break;
            }
            // On a transform action the opening condition (combo1, jump, launcher and the like) is
            // skipped, because TransformationAction has already forced the body into firstAnims
            // for this action; only the follow-up links are queued.
            case ActionTypes.Combo1: {
                if (!isTransformAction) {
                    ActivateAnimCondition("combo1");
                }
                break;
            }
            // Combo chains set every link condition from the deepest down, so the animator can
            // pass through combo1, combo2 and so on in turn.
            case ActionTypes.Combo2: {
                ActivateAnimCondition("combo2");
                if (!isTransformAction) {
                    ActivateAnimCondition("combo1");
                }
                break;
            }
            case ActionTypes.Combo3: {
                ActivateAnimCondition("combo3");
                ActivateAnimCondition("combo2");
                if (!isTransformAction) {
                    ActivateAnimCondition("combo1");
                }
                break;
            }
            case ActionTypes.Combo4: {
                ActivateAnimCondition("combo4");
                ActivateAnimCondition("combo3");
                ActivateAnimCondition("combo2");
                if (!isTransformAction) {
                    ActivateAnimCondition("combo1");
                }
                break;
            }
            case ActionTypes.Charge: {
                if (!isTransformAction) {
                    ActivateAnimCondition("assaultbegin");
                }
                break;
            }
            case ActionTypes.Beam: {
                if (!isTransformAction) {
                    ActivateAnimCondition("beam");
                }
                break;
            }
            case ActionTypes.MegaBeam: {
                if (!isTransformAction) {
                    ActivateAnimCondition("megabeam");
                }
                break;
            }
            case ActionTypes.AreaClaw: {
                if (!isTransformAction) {
                    ActivateAnimCondition("areaclaw");
                }
                break;
            }
            case ActionTypes.MegaClaw: {
                if (!isTransformAction) {
                    ActivateAnimCondition("megaclaw");
                }
                break;
            }
            case ActionTypes.Sphere: {
                if (!isTransformAction) {
                    ActivateAnimCondition("sphere");
                }
                break;
            }
            case ActionTypes.Dodge: {
                if (!isTransformAction) {
                    ActivateAnimCondition("dodge");
                }
                break;
            }
            case ActionTypes.AirBeam: {
                // The air cases choose the skill with either the airAction integer or a named
                // condition, then add doublejump or launcher as the entry move.
                if (airSkillsWithNewSystem) {
                    animController.SetIntState("airAction", 2);
                } else {
                    ActivateAnimCondition("airbeam");
                }
                if (!isTransformAction) {
                    ActivateAnimCondition("jump");
                }
                break;
            }
            case ActionTypes.Dive: {
                if (airSkillsWithNewSystem) {
                    animController.SetIntState("airAction", 1);
                } else {
                    ActivateAnimCondition("dive");
                }
                if (!isTransformAction) {
                    ActivateAnimCondition("jump");
                }
                break;
            }
            case ActionTypes.DoubleJumpDive: {
                if (airSkillsWithNewSystem) {
                    animController.SetIntState("airAction", 1);
                } else {
                    ActivateAnimCondition("dive");
                }
                ActivateAnimCondition("doublejump");
                if (!isTransformAction) {
                    ActivateAnimCondition("jump");
                }
                break;
            }
            case ActionTypes.DoubleJumpBeam: {
                if (airSkillsWithNewSystem) {
                    animController.SetIntState("airAction", 2);
                } else {
                    ActivateAnimCondition("airbeam");
                }
                ActivateAnimCondition("doublejump");
                if (!isTransformAction) {
                    ActivateAnimCondition("jump");
                }
                break;
            }
            case ActionTypes.LauncherDive: {
                if (airSkillsWithNewSystem) {
                    animController.SetIntState("airAction", 1);
                } else {
                    ActivateAnimCondition("dive");
                }
                if (!isTransformAction) {
                    ActivateAnimCondition("launcher");
                }
                break;
            }
            case ActionTypes.Combo2Dodge: {
                ActivateAnimCondition("combo2");
                if (!isTransformAction) {
                    ActivateAnimCondition("combo1");
                }
                ActivateAnimCondition("dodge");
                break;
            }
            case ActionTypes.Combo2Sphere: {
                ActivateAnimCondition("combo2");
                if (!isTransformAction) {
                    ActivateAnimCondition("combo1");
                }
                ActivateAnimCondition("sphere");
                break;
            }
            case ActionTypes.Combo2Beam: {
                ActivateAnimCondition("combo2");
                if (!isTransformAction) {
                    ActivateAnimCondition("combo1");
                }
                ActivateAnimCondition("beam");
                break;
            }
            case ActionTypes.Combo2MegaClaw: {
                ActivateAnimCondition("combo2");
                if (!isTransformAction) {
                    ActivateAnimCondition("combo1");
                }
                ActivateAnimCondition("megaclaw");
                break;
            }
            case ActionTypes.Combo3LauncherDive: {
                if (airSkillsWithNewSystem) {
                    animController.SetIntState("airAction", 1);
                } else {
                    ActivateAnimCondition("dive");
                }
                ActivateAnimCondition("combo3");
                ActivateAnimCondition("combo2");
                if (!isTransformAction) {
                    ActivateAnimCondition("combo1");
                }
                ActivateAnimCondition("launcher");
                break;
            }
            case ActionTypes.Combo3AreaClaw: {
                ActivateAnimCondition("combo3");
                ActivateAnimCondition("combo2");
                if (!isTransformAction) {
                    ActivateAnimCondition("combo1");
                }
                ActivateAnimCondition("areaclaw");
                break;
            }
            // Ultimates are chosen by the ultimate integer (1 or 2); DecreaseUltimate counts it
            // down and Impact resets it to 0.
            case ActionTypes.Ultimate3: {
                animController.SetIntState("ultimate", 1);
                break;
            }
            case ActionTypes.Ultimate5: {
                animController.SetIntState("ultimate", 2);
                break;
            }
            // Teleports to mapCenter after tpWait without the closing dodge; the 0.75 sleep covers
            // the wait.
            case ActionTypes.ReturnToCenter: {
                fSleepTime = 0.75f;
                ErgoTp(false, false, true, true);
                break;
            }
            case ActionTypes.Void: {
                if (!isTransformAction) {
                    ActivateAnimCondition("void");
                }
                break;
            }
            // Only does something when a bearer is set and this form is alive, as checked in
            // TransformNow.
            case ActionTypes.Transformation: {
                TransformNow();
                break;
            }
            default: {
                return false;
            }
        }

        return true;
    }

    //Accion para comprobar una condicion
    public override bool CheckCondition(int iCondition) {
        // No condition holds while an action, hurt or teleport is in progress.
        if (bInAction) {
            return false;
        }
        switch ((ConditionTypes)iCondition) {
            // The Distancia cases need at least four entries in distances; each tests strict
            // less-than against the player distance.
            case ConditionTypes.Distancia0: {
                return Distance2Player()<distances[0];
            }
            case ConditionTypes.Distancia1: {
                return Distance2Player()<distances[1];
            }
            case ConditionTypes.Distancia2: {
                return Distance2Player()<distances[2];
            }
            case ConditionTypes.Distancia3: {
                return Distance2Player()<distances[3];
            }
            case ConditionTypes.Vida50Percent: {
                return enemyAttributes.Clamped01Health < 0.5f;
            }
            case ConditionTypes.Vida35Percent: {
                return enemyAttributes.Clamped01Health < 0.35f;
            }
            case ConditionTypes.Vida75Percent: {
                return enemyAttributes.Clamped01Health < 0.75f;
            }
            // Needs bearer to be set. Example: own health 0.4 and bearer health 0.7 give a gap of
            // 0.3, above 0.2, so it is true; with bearer at 0.55 the gap is 0.15 and it is false.
            case ConditionTypes.Vida50BearerMasVida: {
                return enemyAttributes.Clamped01Health<0.5f && bearer.enemyAttributes.Clamped01Health-enemyAttributes.Clamped01Health>0.2f;
            }
            case ConditionTypes.Vida25BearerMasVida: {
                return enemyAttributes.Clamped01Health<0.25f && bearer.enemyAttributes.Clamped01Health-enemyAttributes.Clamped01Health>0.2f;
            }
            case ConditionTypes.EnemyClose: {
                return lvlEnemies.CheckOtherClose(gameObject);
            }
            case ConditionTypes.PlayerHardHurt: {
                return lvlEnemies.playerHardHurt();
            }
            case ConditionTypes.AlturaBaja: {
                return (animController.GetFly()==FlyPosition.Altura_Inicial || animController.GetFly()==FlyPosition.Altura_Jugador);
            }
            case ConditionTypes.AlturaPlus: {
                return (animController.GetFly()==FlyPosition.Altura_InicialPlus || animController.GetFly()==FlyPosition.Altura_JugadorPlus);
            }
            case ConditionTypes.Grounded: {
                return charCtrl.isGrounded;
            }
            case ConditionTypes.EnemyInDist0: {
                return EnemyInDistance(distances[0]);
            }
            case ConditionTypes.EnemyInDist1: {
                return EnemyInDistance(distances[1]);
            }
            case ConditionTypes.EnemyInDist2: {
                return EnemyInDistance(distances[2]);
            }
            case ConditionTypes.EnemyInDist3: {
                return EnemyInDistance(distances[3]);
            }
            // False when there is no rest zone, whatever the distance.
            case ConditionTypes.FarFromStart: {
                return (enemyAttributes.GetRestZone() != null && (Vector3.Distance(enemyAttributes.GetRestZone().transform.position, transform.position) > farFromStartDistance));
            }
            case ConditionTypes.OutsideCombatZone: {
                return !combatZone.IsInside();
            } 
            case ConditionTypes.BallsAvailable: {
                // True once ballsWait seconds (7 by default) have passed since BolasLaunched.
                return Time.time > launchedBallsAt + ballsWait;
            }
        }
 
        // Condition values with no case here, and out-of-range indices, are false.
        return false;
    }

    private string EnumToString(ConditionTypes cnd){
        return cnd.ToString();
    }

    /// <summary>
    /// Maps a command text to the ConditionTypes entry with the same name, so "Grounded" evaluates
    /// CheckCondition(9); a name with no match is false.
    /// </summary>
    protected override bool _IsCommand(string sCommand, bool useOnPressAndRelease) {
        foreach (ConditionTypes condition in Enum.GetValues(typeof(ConditionTypes))) {
            if (condition.ToString()==sCommand) {
                return CheckCondition((int)condition);
            }
        }
        return false;
    }

    public override void StopMovement() {
        animController.SetFloatState("Speed", 0f);
    }


    // Use this for initialization
    public override void Start () {
        // Nothing is set up, and init stays false, while the scene named Loading is active.
        if (Application.loadedLevelName=="Loading") {
            return;
        }
        base.Start();
        StopAllTrails();
        StopAllSparks();
        lvlEnemies.AddEnemy(gameObject);
        // Without a bearer this form starts active and colliding. With one it starts hidden,
        // invulnerable, intangible, untargetable and with bInAction true, so DoAction does nothing
        // until the partner calls RestoreAction.
        if (bearer==null) {
            bInAction = false;
            CollideWithEnemies = true;
        } else {
            bInAction=true;
            isActiveChar = false;
            InstantFadeOut();
            TemporalInvul(true);
            Intangible();
            SetUntargetable();
            bearer.UpdateBarValue();
        }
        SetInvulnerable(false);
        SetBlock(true);
        StartIALoop();
        init = true;
    }
    /// <summary>
    /// Keeps firing spawntype2 every frame until the animator leaves idle, then waits for it to
    /// come back to idle before enabling collisions and the decision loop.
    /// </summary>
    public IEnumerator Aparece(){
        do {
            ActivateAnimCondition("spawntype2");
            yield return 0;
        } while (animController.isInState("Base Layer.idle"));
        do {
            yield return 0;
        } while (!animController.isInState("Base Layer.idle"));
        yield return null;
        SetInvulnerable(false);
        CollideWithEnemies = true;
        StartIALoop();
    }
    /// <summary>
    /// bInAction stays true from here on, so no new action or condition can start after death.
    /// </summary>
    protected override void StartDead(){
        base.StartDead();
        trailoff();
        bInAction = true;
        CanControl = false;
        StopCoroutine("Action_LauncherHurt");
        StopCoroutine("Action_HardHurt");
        StartCoroutine(Action_HardHurt());
    }
    protected override void HardHurt(){
        bInAction = true;
        // In the air the fall is sped up so the hurt animation reaches the ground.
        if (!animController.IsGrounded)
            animController.SpeedUpGravity();

        StartCoroutine("Action_HardHurt");
    }
    protected override void MinorHurt(){
        if (animController.IsGrounded)
            ForceAnimCondition("minorhurt");
        else
            animController.SlowGravity();
    }
    protected override void LauncherHurt(){
        HardHurt();
    }

    /// <summary>
    /// Waits until the hardhurt state is actually entered before the dead check, so the death
    /// effect plays over that animation. bInAction is released only for a living character once the
    /// state is left.
    /// </summary>
    public IEnumerator Action_HardHurt(){
        SetInvulnerable(true);
        ForceAnimCondition("hardhurt");
        do {
            yield return 0;
        } while (!animController.isInState("Base Layer.hardhurt")); 
        if (enemyAttributes.IsDead) {
            yield return new WaitForSeconds(deathEffectWait);
            UseDeathEffect();
            StartCoroutine(DropSoulsNDie());
        }
       
        do {
            yield return 0;
        } while (animController.isInState("Base Layer.hardhurt")); 
 
        if (!enemyAttributes.IsDead) {
            bInAction = false;
        }
    }

    /// <summary>
    /// The one-frame yield lets the current frame finish before tags and collisions change. After
    /// afterEffectDeathIn both this form and the bearer are removed from lvlEnemies and the boss
    /// bar is hidden.
    /// </summary>
    public override IEnumerator OnDeath() {
        yield return 0;
        CollideWithEnemies=false;
        tag="Untagged";
        foreach (GameObject tr in trailGob) {
            if (tr != null)
                tr.SendMessage("DestroyThis", SendMessageOptions.DontRequireReceiver);
        }
        InstantFadeOut();
        if (bearer!=null) {
            bearer.RestoreSkyboxInterpolation();
        }
        if (deathCut!=null) {
            deathCut.ActivateCutscene();
        }
        SendDeadMessage();
        yield return new WaitForSeconds(afterEffectDeathIn);
        if (bearer!=null) {
            lvlEnemies.RemoveEnemy(bearer.gameObject);
        }
        lvlEnemies.HideBossBar();
        lvlEnemies.RemoveEnemy(gameObject);
    }

    //Trails
    public void RightTrails(){
        // Tip size 1 gives the normal trail and 5 the big one; InitTrailObject restarts the trail
        // with the new size.
        foreach (NcTrailTexture tr in trailsRight) {
            tr.m_fTipSize=1;
            tr.InitTrailObject();
        }        
    }
    public void BigRightTrails(){
        foreach (NcTrailTexture tr in trailsRight) {
            tr.m_fTipSize=5;
            tr.InitTrailObject();
        }        
    }
    public void LeftTrails(){
        foreach (NcTrailTexture tr in trailsLeft) {
            tr.m_fTipSize=1;
            tr.InitTrailObject();
        }       
    }
    public void BigLeftTrails(){
        foreach (NcTrailTexture tr in trailsLeft) {
            tr.m_fTipSize=5;
            tr.InitTrailObject();
        }     
    }    
    public void StopAllTrails(){
        foreach (NcTrailTexture tr in trailsRight) {
            tr.OnDisable ();
        }
        foreach (NcTrailTexture tr in trailsLeft) {
            tr.OnDisable ();
        }        
    }    

    //Sparks
    public void RightSparks(){
        foreach(ParticleSystem spark in sparksRight) {
                spark.enableEmission=true;
        }                 
    }
    public void LeftSparks(){
        foreach(ParticleSystem spark in sparksLeft) {
            spark.enableEmission=true;
        }                
    }
    public void StopAllSparks(){
        foreach (ParticleSystem spark in sparksRight) {
            spark.enableEmission=false;
        }
        foreach (ParticleSystem spark in sparksLeft) {
            spark.enableEmission=false;
        }       
    }

    //Dodge Direct Attacks
    protected override bool BlockedAttack(DamageInfo dmInfo){
        // A hit counts as blocked when IgnoreBeam accepts it or, while blocking, a roll passes:
        // with blockChance 0.3 a Range(0,1) roll of 0.3 or less, about 30% of hits.
        return IgnoreBeam(dmInfo) || (blocking && blockChance > 0f && UnityEngine.Random.Range(0f, 1f) <= blockChance);
    }
    private void StartIgnoreBeams(){
        dodgeBeams=true;
    }
    private void StopIgnoreBeams(){
        dodgeBeams=false;
    }
    private bool IgnoreBeam(DamageInfo dmInfo){
        // kiPoison hits are always ignored. Magical hits are ignored only while dodgeBeams is on
        // and the target is farther than distanceToIgnoreMagic.
        return (dodgeBeams && dmInfo.damageType==DamageType.MAGICAL && Vector3.Distance(transform.position, target.transform.position) > distanceToIgnoreMagic) || dmInfo.kiPoison;
    }
    /// <summary>
    /// The charging flag keeps a second start from running two timers.
    /// </summary>
    private void StartCharge(){
        if (!charging) {
            charging = true;
            StartCoroutine("ChargeCoro");
        }
    }
    IEnumerator ChargeCoro() {
        yield return new WaitForSeconds(chargeDuration);
        StopCharge();
    }
    /// <summary>
    /// Ends the assault after chargeDuration (0.15 s), or earlier through AssaultHit; stopping the
    /// coroutine by name works because StartCharge started it by name.
    /// </summary>
    public void StopCharge(){
        StopCoroutine("ChargeCoro");
        animController.ActivateAnimCondition("assaultend");
        charging =false;
    }
    /// <summary>
    /// A hit during the assault ends it early and chains straight into combo1.
    /// </summary>
    void AssaultHit(){
        StopCharge();
        ActivateAnimCondition("combo1");
    }

    //Impactos
    protected override void Impact(DamageInfo dmInfo, bool blockedAttack) {
        // Any impact cancels a queued ultimate and a pending transform action.
        animController.SetIntState("ultimate",0);
        if (blockedAttack) {
            // A blocked hit teleports toward the player after tpWait instead of playing a hurt
            // reaction.
            ErgoTp(true, false, true, ignoreDodgeOnBlockTp);
        } else if (dmInfo.attackType==AttackType.HARD || forceHard || (dmInfo.attackType==AttackType.BREAKER && breakable && breakerIsHard) ) {
            HardHurt();
        } else if (dmInfo.attackType==AttackType.LAUNCHER || dmInfo.attackType==AttackType.BREAKERLAUNCHER) {
            StopCoroutine("restoreAcumSpeed");
            StopAcumSlow();
            LauncherHurt();
        } else if (dmInfo.attackType==AttackType.ACUMULATIONHIT) {
            AcumulaOnHit();
        } else {
            MinorHurt();
        }
        transfActionPending = false;
    }
    protected override bool CanApplyDamage(DamageInfo dmInfo, bool weakSpotHit, bool blockedAttack){
        // bApplyAlways overrides every other check. Otherwise the hit must not be blocked, must
        // either find no parry or be a breaker that IsBreakable accepts, and must also hit the
        // correct character, a weak spot and an affecting damage type.
        return (
            ((!parrying && !blockedAttack) || (IsBreaker(dmInfo.attackType) && IsBreakable(dmInfo) && !blockedAttack)) 
            && 
            (CorrectCharacter() && IsAffectedByDamageType(dmInfo) && weakSpotHit)) || dmInfo.bApplyAlways;
    }


    //Teleport
    private void ErgoTp(bool tpToPlayer, bool chargeTp, bool waitB4Tp, bool ignoreEndDodge){
        // Hides and locks the character at once; the move happens in EndTp. Hurt conditions are
        // cleared so no hurt plays after arrival.
        CanControl=false;
        bInAction = true;
        enemyAttributes.temporalInvulnerability = true;
        animController.SetConditionState("hardhurt",false);
        animController.SetConditionState("minorhurt",false);
        UseTpEffect();
        InstantFadeOut();
        Intangible();
        inTp=true;
        StopMovement();
        // A normal teleport forces IdleRun; a charge teleport ends the assault instead.
        if (!chargeTp) {
            animController.TransformationForceState("IdleRun");
        } else {
            ActivateAnimCondition("assaultend");
        }
        StartCoroutine(EndTp(tpToPlayer,chargeTp, waitB4Tp, ignoreEndDodge));
    }

    /// <summary>
    /// Picks the point nearest to this character among those farther than minSeparationOnTp from
    /// the target. Example with separation 3: points at 2 and 6 units from the player mean the
    /// first is skipped even if it is closest to the boss. If none qualify, mapCenter is returned.
    /// </summary>
    private Transform GetClosestTpPoint() {
        int index = -1;
        float closestDist = Mathf.Infinity;
        for (int i=0; i< tpPoints.Length; i++) {
            if (Vector3.Distance(transform.position, tpPoints[i].position)< closestDist && (Vector3.Distance(target.transform.position, tpPoints[i].position) > minSeparationOnTp)) {
                closestDist = Vector3.Distance(transform.position, tpPoints[i].position);
                index = i;
            }
        }
        return index > -1 ? tpPoints[index] : mapCenter;
    }

    IEnumerator EndTp(bool tpToPlayer, bool chargeTp, bool waitB4Tp, bool ignoreEndDodge){
        if (waitB4Tp) {
            yield return new WaitForSeconds(tpWait);
        }
        // The camera forward with y zeroed is not normalized again, so the offset of randomTpPos*3
        // (15 with defaults) is shorter when the camera is pitched.
        Vector3 tpTo = mouseCam.transform.forward;
        tpTo.y=0;
        Vector3 targetPos = target.transform.position + (tpTo * (randomTpPos*3));
        // Destination order: mapCenter when not going to the player; else the closest tp point if
        // any exist; else the camera-offset target position plus a random 0 to randomTpPos on x
        // and z (0 to randomChargeTpPos for a charge) at the initial height.
        Vector3 newPos = tpToPlayer ? 
                                (tpPoints != null && tpPoints.Length>0? 
                                    GetClosestTpPoint().position
                                    :
                                    new Vector3(targetPos.x + UnityEngine.Random.Range(0,(chargeTp ? randomChargeTpPos : randomTpPos)), animController.GetInitialY(), targetPos.z+UnityEngine.Random.Range(0,(chargeTp ? randomChargeTpPos : randomTpPos)))
                                ) : 
                                mapCenter.position;
        animController.SetGrounded();
        transform.position = newPos;
        // The frame wait lets the new position apply before the arrival effect and fade-in.
        yield return 0;
        if (!chargeTp) {
            UseTpEffect();
        }
        CanControl=true;
        bInAction = false;
        // Unless told otherwise, arrival forces forcedDodgeTpState with the character
        // invulnerable.
        if (!ignoreEndDodge) {
            SetInvulnerable(true);
            animController.TransformationForceState(forcedDodgeTpState);
        }
        enemyAttributes.temporalInvulnerability = false;
        // inTp is cleared before InstantFadeIn so the Fade override no longer blocks fading.
        inTp=false;
        Tangible();
        InstantFadeIn();
    }

    protected override void Fade(float speed, bool onlyIfSameStart, bool includeAll, bool forced){
        if (!inTp) {
            // An inactive form may only fade out, so it cannot reappear while the partner is in
            // control. The alitas objects follow the fade direction.
            if (isActiveChar || speed < 0) {
                foreach (GameObject alita in alitas) {
                    alita.SetActive(speed>0 ? true : false);
                }
                base.Fade(speed, onlyIfSameStart, includeAll, forced);
            }
        }
    }
    private void UseTpEffect(){
        if (tpEffect!=null) {
            Instantiate(tpEffect, transform.position + tpEffectOffset, transform.rotation);
        }
    }
    private void ChargeTp(){
        // Teleport to the player with the smaller charge spread, no wait and no closing dodge.
        ErgoTp(true, true, false, true);
    }
    private void CheckCounter(){
        // Two independent rolls: transformation is tried first, and the counter only fires within
        // counterDistance (3 by default) of the target.
        if (transformCounterChance > UnityEngine.Random.Range(0f, 1f)) {
            TransformNow();
        } else if (counterChance>UnityEngine.Random.Range(0f, 1f) && Vector3.Distance(transform.position, target.transform.position) <= counterDistance) {
            ActivateAnimCondition("counter"); 
        }
    }

    private void RandomDodgeOn(){
        SetBlock(true);
    }
    private void RandomDodgeOff(){
        SetBlock(false);
    }

    private void DecreaseUltimate(){
        animController.SetIntState("ultimate", animController.GetInt("ultimate")-1);
    }
    private void FarCamera10(){
        mouseCam.DistanceCamIn(10f, 0.75f);
        // Each call adds one tick and removes it 6 s later. Example: calls at 0 s and 4 s keep the
        // far camera until 10 s, when the count reaches 0.
        farCamTick++;
        Invoke("FarCameraDone", 6);
    }
    private void FarCameraDone(){
        farCamTick--;
        if (farCamTick == 0) {
             mouseCam.DistanceCamIn(mouseCam.OrigDistance, 0.75f);
        }
    }
    private void BolasLaunched(){
        launchedBallsAt = Time.time;
    }

    public override bool IsInvulnerable() {
        // lastTransformationAt holds the time of the last transformation, and Time.time stays the
        // same within a frame, so this part is true for the rest of the frame in which the
        // transformation happened.
        return (enemyAttributes.bIsInvulnerable || enemyAttributes.temporalInvulnerability || Time.time <= lastTransformationAt);
    }

    public void copyJumpState(EnemyAnimationController refAnimCtrl, string forcedAnim){
        animController.copyJumpState(refAnimCtrl, forcedAnim);
    }

    /// <summary>
    /// Entry point for the partner form: records the time for IsInvulnerable and forces the given
    /// state.
    /// </summary>
    public void TransformationForceState(string forcedAnim){
        lastTransformationAt = Time.time;
        animController.TransformationForceState(forcedAnim);
        animController.CheckCharged(forcedAnim);
    }

    public void UpdateBarValue(){
        if (enemyAttributes != null) {
            enemyAttributes.UpdateBarValue();
        }
    }

    /// <summary>
    /// Asks the bearer which action index matches the current animator transformation name, then
    /// hands that index to Transformation.
    /// </summary>
    public void TransformNow() {
        if (bearer!=null && !enemyAttributes.IsDead) {
            Transformation(bearer.TransformationAction(animController.GetAnimTransformation()));
        }
    }
    public void TransformChance() {
        // Example: fase 1 with transformAlterator {0.1, 0.4} gives a 40% chance.
        if (UnityEngine.Random.Range(0f, 1f) < GetTransPercent()){
            TransformNow();
        }
    }
    private float GetTransPercent(){
        return transformAlterator.Length>fase ? transformAlterator[fase] : 0;
    }
    /// <summary>
    /// Order matters: the bearer is placed on this pose and its action started before this form's
    /// conditions are cleared. Then tags, visibility, collision, invulnerability, targeting and the
    /// health bar move over to the bearer. transformationEffect must be assigned since its rotation
    /// is read.
    /// </summary>
    public void Transformation(int forcedAnim){
        //Transform seguirá sin ser la vista desde las cámaras
        bearer.transform.position = transform.position;
        bearer.transform.rotation = transform.rotation;

        //Se paran los trails
        StopAllTrails();
        StopAllSparks();

        //Se activa la acción que inicie en el cambio
        bearer.TransformationAction(forcedAnim, animController);
        animController.ClearConditions();

        //Se guarda el tiempo de esta acción
        lastTransformationAt = Time.time;

        //Se pone el efecto de cambio
        animController.SpawnEffect(transformationEffect, transform.position + transform.TransformDirection(transformationEffPos), transform.rotation * transformationEffect.transform.rotation * transformationEffRot, null, false);

        //Se restaura el control al transform
        bearer.RestoreAction();
        isActiveChar=false;
        animController.TurnOffWeapons();
        bearer.tag = "Enemy";
        this.tag="Untagged";
        bearer.InstantFadeIn();
        bearer.ShowLibro(true);

        //Se oculta la diosa
        InstantFadeOut();
        bInAction = true;
        StopMovement();
        Intangible();
        bearer.Tangible();
        TemporalInvul(true);
        bearer.TemporalInvul(false);
        bearer.SetTargetable();
        // The shared target only moves to the bearer when this form was the one targeted.
        if (lvlEnemies.GetTarget()==transform) {
            lvlEnemies.SetTarget(bearer.transform);
        }
        SetUntargetable();
        bearer.UpdateBarValue();
    }

    public bool HasBeenInit(){
        return init;
    }

    /// <summary>
    /// Counterpart of the bearer.RestoreAction call in Transformation: makes this form active and
    /// lets DoAction run again.
    /// </summary>
    public void RestoreAction(){
        bInAction = false;
        isActiveChar=true;
    }

    public void TemporalInvul(bool state){
        enemyAttributes.temporalInvulnerability = state;        
    }

    /// <summary>
    /// Used by the partner to turn an animation name into an ActionTypes index, for example "Beam"
    /// gives 10. Names from Transformation on, null or empty text and unknown names return the
    /// bearer's defaultTransformAction.
    /// </summary>
    public int TransformationAction(string action){
        if (!string.IsNullOrEmpty(action)) {
            for (int i=0; i< (int)ErgoIA.ActionTypes.Transformation;i++) {
                if (((ErgoIA.ActionTypes)i).ToString()==action) {
                    return i;
                }
            }
        }
        return bearer.defaultTransformAction;
    }

    /// <summary>
    /// Copies the jump state from the other form's controller and forces firstAnims[action], so the
    /// action continues the other form's motion.
    /// </summary>
    public void TransformationAction(int action, EnemyAnimationController origController){
        copyJumpState(origController, firstAnims[action]);
        TransformationForceState(firstAnims[action]);
        StartCoroutine(DoTransformationAction(action));
    }

    /// <summary>
    /// Waits until the forced first state is reached, then runs the action with isTransformAction
    /// true, skipping the opening condition. If Impact clears transfActionPending first, the wait
    /// ends and the action is dropped.
    /// </summary>
    IEnumerator DoTransformationAction(int action){
        transfActionPending=true;
        do {
            yield return 0;
        } while (!animController.isInState("Base Layer." + firstAnims[action]) && transfActionPending);
        if (transfActionPending) {
            DoAction(action, true);
            transfActionPending = false;
        }
    }

    private void NextFase(){ fase++;}

    /// <summary>
    /// Sends onDeathMsg once and clears targetMsg, so later calls do nothing; with no message name
    /// set nothing is sent.
    /// </summary>
    private void SendDeadMessage(){if (!string.IsNullOrEmpty(onDeathMsg) && targetMsg!=null) { targetMsg.SendMessage(onDeathMsg); targetMsg=null;}}
    /// <summary>
    /// Clears the airAction integer that the air skills set when airSkillsWithNewSystem is on.
    /// </summary>
    private void ResetAirAction(){ animController.SetIntState("airAction",0);}
}
