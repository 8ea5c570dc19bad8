/*
 * Drives one scripted enemy: a decision loop passes integer codes to DoAction and CheckCondition,
 * which cast them to the two private enums, or asks for a condition by its enum name through
 * _IsCommand. Most actions only raise animator conditions, and the resulting animation states do
 * the actual work. Start plays a spawn sequence and starts the decision loop only once that
 * sequence has returned to idle. The fire shield is toggled through SetFireParticles, which keeps
 * fireState, the collider, the particles, the eye objects, physical vulnerability and an optional
 * weak core in step. The spinning beam lives in currKaiser: the UseKaiser coroutines create it,
 * and DestroyKaiser removes it on a hit or on death.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Death takes one of two paths: with a weak core it goes straight to dropping souls, otherwise it
/// passes through the hard-hurt coroutine, which checks IsDead.
/// </summary>
public class MarionetteIA: IA {

    public bool isNinja;
    public bool isGayFly;

    public GameObject kaiserPrefab;
    public bool shakeCameraOnDead;

    /// <summary>
    /// The live beam instance. It stays non-null while dieKaiser waits, so StartKaiser can tell
    /// that a beam is still being removed.
    /// </summary>
    protected GameObject currKaiser;
    /// <summary>
    /// Measured from the moment the beam spawns, so kaiserWaitBeforeRotation is part of it: with 3
    /// and 0.5, the body spins for about 2.5 seconds.
    /// </summary>
    public float kaiserDuration = 3f;
    /// <summary>
    /// Turn rate in degrees per second; the spin coroutines multiply it by a direction of plus or
    /// minus one.
    /// </summary>
    public float kaiserSpeed = 5f;
    public float kaiserDestroyWait = 1.2f;
    public float kaiserWaitBeforeRotation = 0.5f;
    /// <summary>
    /// True from DestroyKaiser until dieKaiser has destroyed the beam.
    /// </summary>
    protected bool destroyingKaiser = false;

    public float sleepTimeMagicBeam = 2f;

    public MarionetteBomb bomb;

    public Collider fireCollider;
    /// <summary>
    /// Fire emission is switched off in OnDeath one frame after death, whereas
    /// instantDisableFireOnDeath switches it off in Action_HardHurt before the death-effect wait.
    /// </summary>
    public bool disableFireOnDeath = false;
    public bool instantDisableFireOnDeath = false;

    public ParticleSystem[] fireParticles;
    public InstantiationInfo onFireActivation;
    public InstantiationInfo onFireWarning;
    /// <summary>
    /// When set, physical vulnerability always mirrors the fire state: vulnerable while the fire is
    /// off, invulnerable while it is on.
    /// </summary>
    public bool invul2PhysicalWithMagicShield = false;

    /// <summary>
    /// Template for the weak core. A fresh copy is placed under the same parent each time the fire
    /// goes off, so the template itself is never shown.
    /// </summary>
    public GameObject weakCore;
    private GameObject coreInstance;
    /// <summary>
    /// Redirects launcher hits: hard hurt wins if both flags are set; with neither set, the
    /// launcher animation plays.
    /// </summary>
    public bool launcherIsHardHurt;
    public bool launcherIsMinorHurt;
    /// <summary>
    /// Health-bar offset used while weak; WeakMinibarPosCoro blends between this and
    /// origMinibarPos.
    /// </summary>
    public Vector3 weakMinibarPos = new Vector3(0f, 3.4f, 0f);

    /// <summary>
    /// Objects that are shown only while the fire is on.
    /// </summary>
    public GameObject[] ojos;

    /// <summary>
    /// Captured at the end of Start and used as the resting bar offset to return to after the weak
    /// state.
    /// </summary>
    private Vector3 origMinibarPos;

    /// <summary>
    /// Starts true, so a first SetFireParticles(true) call changes nothing.
    /// </summary>
    private bool fireState = true;

    /// <summary>
    /// Set by MagicShieldEffects when the shield drops on a body that has a weak core; CheckWeak
    /// acts on it.
    /// </summary>
    private bool isWeak = false;

    /// <summary>
    /// The integer the decision loop passes to DoAction is cast straight to this enum, so
    /// reordering or inserting members changes which action a given script number triggers.
    /// </summary>
    private enum ActionTypes{
        Idle,
        Acercarse,
        Alejarse,
        Combo1,
        Carga,
        Rotar,
        JumpBack,
        Taunt,
        Kick,
        PunchGround,
        MagicBeam,
        VerticalSlash,
        Block,
        AlturaInicial,
        AlturaInicialPlus,
        AlturaPlayer,
        AlturaPlayerPlus,
        TeleportRandom,
        TeleportFarest,
        TeleportNearest,
        DivingPunch,
        Kaiser,
        FloatMagic,
        RotarInv,
        RunAcercarse,
        RunAlejarse,
        Respawn,
        ChargeSpell,
        EnergyCombo,
        Combo1_2,
        ComboDash,
        JumpbackDash,
    }

    /// <summary>
    /// The members' names double as command strings in _IsCommand, and their positions are the
    /// integers used by CheckCondition, so renaming or reordering breaks existing scripts.
    /// </summary>
    private enum ConditionTypes{
        Distancia0,
        Distancia1,
        Distancia2,
        Distancia3,
        EnemyClose,
        PocaVida,
        PlayerHardHurt,
        AlturaBaja,
        AlturaPlus,
        Grounded,
        EnemyInDist0,
        EnemyInDist1,
        EnemyInDist2,
        EnemyInDist3,
        FarFromStart,
        WeakState,
        StickyOnPlayer,
    }

    /// <summary>
    /// Returns true only when the action was issued. Outside the listed locomotion and weak states,
    /// or while bInAction is set, it refuses and leaves fSleepTime at zero.
    /// </summary>
    public override bool DoAction(int iAction){
        fSleepTime = 0f;
        if ((!animController.isInState("Base Layer.idle") &&
            !animController.isInState("Base Layer.walk") &&
            !animController.isInState("Base Layer.movlateral") && 
            !animController.isInState("Base Layer.movlateralmirror") &&  
            !animController.isInState("Base Layer.run")  && 
            !animController.isInState("Base Layer.weak"))||
            bInAction)

            return false;

        // Reset before every action, so the two retreat actions must explicitly switch to Against
        // afterwards.
        animController.SetMovementDirection(Movement.Towards);

        switch ((ActionTypes)iAction){
        case ActionTypes.Idle:
            StopMovement();
            return true;
        case ActionTypes.Combo1:
            ActivateAnimCondition("combo1");
            return true;
        case ActionTypes.EnergyCombo:
            ActivateAnimCondition("combo");
            return true;
        case ActionTypes.Combo1_2:
            ActivateAnimCondition("combo2");
            ActivateAnimCondition("combo1");
            return true;
        case ActionTypes.ComboDash:
            ActivateAnimCondition("combo1");
            ActivateAnimCondition("dashattack");
            return true;
        case ActionTypes.JumpbackDash:
            ActivateAnimCondition("jumpback");
            ActivateAnimCondition("dashattack");
            return true;
        // The walk actions clear the lateral and run flags, so only one locomotion condition is
        // active at once; the loop then sleeps one second.
        case ActionTypes.Acercarse:
                animController.SetConditionState("movlateral", false);
                animController.SetConditionState("movlateralmirror", false);
                animController.SetConditionState("walk", true);
                animController.SetConditionState("run", false);
                fSleepTime = 1f;
            return true;
        case ActionTypes.Alejarse:
                animController.SetConditionState("movlateral", false);
                animController.SetConditionState("movlateralmirror", false);
                animController.SetConditionState("walk", true);
                animController.SetConditionState("run", false);
                UpdateDirections(Movement.Against);
                SetDirection(Movement.Against);
                fSleepTime = 1f;
            return true;
        case ActionTypes.RunAcercarse:
                animController.SetConditionState("movlateral", false);
                animController.SetConditionState("movlateralmirror", false);
                animController.SetConditionState("walk", false);
                animController.SetConditionState("run", true);
                fSleepTime = 1f;
            return true;
        case ActionTypes.RunAlejarse:
                animController.SetConditionState("movlateral", false);
                animController.SetConditionState("movlateralmirror", false);
                animController.SetConditionState("walk", false);
                animController.SetConditionState("run", true);
                UpdateDirections(Movement.Against);
                SetDirection(Movement.Against);
                fSleepTime = 1f;
            return true;
        // Strafing sleeps two seconds instead of one.
        case ActionTypes.Rotar:
                animController.SetConditionState("walk", false);
                animController.SetConditionState("run", false);
                animController.SetConditionState("movlateralmirror", false);
                animController.SetConditionState("movlateral", true);
                fSleepTime = 2f;
            return true;
        case ActionTypes.RotarInv:
                animController.SetConditionState("walk", false);
                animController.SetConditionState("run", false);
                animController.SetConditionState("movlateral", false);
                animController.SetConditionState("movlateralmirror", true);
                fSleepTime = 2f;
            return true;
        case ActionTypes.Carga:
            animController.ActivateAnimCondition("dashattack");
            return true;
        case ActionTypes.JumpBack:
            ActivateAnimCondition("jumpback");
            return true;
        case ActionTypes.Taunt:
            ActivateAnimCondition("taunt");
            return true;
        case ActionTypes.Kick:
            ActivateAnimCondition("kick");
            return true;
        case ActionTypes.PunchGround:
            ActivateAnimCondition("punchground");
            return true;
        case ActionTypes.MagicBeam:
            // The sleep is set before the animation is triggered, so the loop stays idle for as
            // long as the beam is cast.
            fSleepTime = sleepTimeMagicBeam;
            ActivateAnimCondition("magicbeam");
            return true;
        case ActionTypes.VerticalSlash:
            ActivateAnimCondition("verticalslash");
            return true;
        case ActionTypes.Block:
            ActivateAnimCondition("block");
            return true;
        case ActionTypes.AlturaInicial:
            animController.SetFly(FlyPosition.Altura_Inicial);
            return true;
        case ActionTypes.AlturaInicialPlus:
            animController.SetFly(FlyPosition.Altura_InicialPlus);
            return true;
        case ActionTypes.AlturaPlayer:
            animController.SetFly(FlyPosition.Altura_Jugador);
            return true;
        case ActionTypes.AlturaPlayerPlus:
            animController.SetFly(FlyPosition.Altura_JugadorPlus);
            return true;
        // tpPlace is stored before the teleport animation runs; OnHit resets it to None if the
        // enemy is struck first.
        case ActionTypes.TeleportRandom:
            tpPlace = TeleportPlace.RandomPoint;
            ActivateAnimCondition("teleport");
            return true;
        case ActionTypes.TeleportNearest:
            tpPlace = TeleportPlace.NearestPoint;
            ActivateAnimCondition("teleport");
            return true;
        case ActionTypes.TeleportFarest:
            tpPlace = TeleportPlace.FarestPoint;
            ActivateAnimCondition("teleport");
            return true;
        // Raises both conditions; the DivingPunch method below moves the body seven units above
        // the target.
        case ActionTypes.DivingPunch:
            ActivateAnimCondition("divingpunch");
            ActivateAnimCondition("teleport");
            return true;
        case ActionTypes.Kaiser:
            ActivateAnimCondition("kaiser");
            return true;
        case ActionTypes.Respawn:
            // The flag is set before the despawn animation starts.
            shouldRespawn = true;
            ActivateAnimCondition("despawn");
            return true;
        case ActionTypes.FloatMagic:
            ActivateAnimCondition("floatmagicfull");
            return true;
        case ActionTypes.ChargeSpell:
            ActivateAnimCondition("flyspell");
            return true;
        }

        

        // Reached for values outside the enum.
        return false;
    }

    /// <summary>
    /// Distance checks use a strict less-than against the distances array, so Distancia0 is true at
    /// 2.9 with distances[0] = 3, but false at exactly 3. Every condition reports false while an
    /// action is running.
    /// </summary>
    public override bool CheckCondition(int iCondition){
        if (bInAction)
            return false;

        switch ((ConditionTypes)iCondition){
        case ConditionTypes.Distancia0:
            return Distance2Player() < distances[0];
        case ConditionTypes.Distancia1:
            return Distance2Player() < distances[1];
        case ConditionTypes.Distancia2:
            return Distance2Player() < distances[2];
        case ConditionTypes.Distancia3:
            return Distance2Player() < distances[3];
        case ConditionTypes.PocaVida:
            // True below half health: at 0.49 yes, at 0.5 no.
            return enemyAttributes.Clamped01Health < 0.5f;
        case ConditionTypes.EnemyClose:
            return lvlEnemies.CheckOtherClose(gameObject);
        case ConditionTypes.PlayerHardHurt:
            return lvlEnemies.playerHardHurt();
        case ConditionTypes.AlturaBaja:
            return (animController.GetFly() == FlyPosition.Altura_Inicial || 
                    animController.GetFly() == FlyPosition.Altura_Jugador);
        case ConditionTypes.AlturaPlus:
            return (animController.GetFly() == FlyPosition.Altura_InicialPlus || 
                    animController.GetFly() == FlyPosition.Altura_JugadorPlus);
        case ConditionTypes.Grounded:
            return (charCtrl.isGrounded);
        case ConditionTypes.EnemyInDist0:
            return EnemyInDistance(distances[0]);
        case ConditionTypes.EnemyInDist1:
            return EnemyInDistance(distances[1]);
        case ConditionTypes.EnemyInDist2:
            return EnemyInDistance(distances[2]);
        case ConditionTypes.EnemyInDist3:
            return EnemyInDistance(distances[3]);
        case ConditionTypes.FarFromStart:
            // False when there is no rest zone, rather than measuring from a missing point.
            return (enemyAttributes.GetRestZone() != null && Vector3.Distance(enemyAttributes.GetRestZone().transform.position, transform.position) > farFromStartDistance);
        case ConditionTypes.WeakState:
            // True if the flag was set by the shield logic or if the animator is already in the
            // weak condition.
            return isWeak || animController.IsAnimCondition("weakstate");
        case ConditionTypes.StickyOnPlayer:
            return (lvlEnemies.GetSticky() != null);
        }
        return false;
    }
    /// <summary>
    /// Looks the command up by its exact, case-sensitive enum name; a string with no matching
    /// member returns false.
    /// </summary>
    protected override bool _IsCommand(string sCommand, bool useOnPressAndRelease) {
        foreach (ConditionTypes ct in (ConditionTypes[])Enum.GetValues(typeof(ConditionTypes))) {
            if (ct.ToString() == sCommand) {
                return CheckCondition((int)ct);
            }
        }
        return false;
    }

    public override void StopMovement(){
        animController.SetConditionState("walk", false);
        animController.SetConditionState("run", false);
        animController.SetConditionState("movlateral", false);
        animController.SetConditionState("movlateralmirror", false);
    }

    /// <summary>
    /// Does nothing in the level named Loading, so no spawn sequence, collision setup or decision
    /// loop runs there.
    /// </summary>
    public override void Start(){
        if (Application.loadedLevelName == "Loading")
            return;

        base.Start();
        SpawnEffect();

        bInAction = false;

        SetBreakable(false);
        SetIninterruptible();
        // Collisions with other enemies stay off until the spawn sequence in Aparece has finished.
        this.CollideWithEnemies = false;

        if (invul2PhysicalWithMagicShield)
            vulnerableToPhysical = false;

        StartCoroutine("Aparece");

        if(weakCore != null)
            enemyAttributes.SetMinibarHeight(enemyAttributes.targetPos, enemyAttributes.selfBarOffset);

        origMinibarPos = enemyAttributes.selfBarOffset;
    }

    /// <summary>
    /// The first loop raises the spawn condition every frame until the animator leaves idle. The
    /// second loop waits until it comes back to idle; one frame later, collisions are restored and
    /// the decision loop begins.
    /// </summary>
    public IEnumerator Aparece() {
        do {
            if(isNinja)
                ActivateAnimCondition("spawntype1");
            else
                ActivateAnimCondition("spawntype2");
            yield return 0;
        } while(animController.isInState("Base Layer.idle"));

        do {
            yield return 0;
        } while(!animController.isInState("Base Layer.idle"));
        yield return null;
        CollideWithEnemies = true;

        StartIALoop();
    }

    /// <summary>
    /// Stops the hurt coroutines by name so they cannot start another animation over the death
    /// sequence.
    /// </summary>
    protected override void StartDead() {
        base.StartDead();
        if(shakeCameraOnDead)
            ShakeCamera();
        trailoff();
        bInAction = true;
        CanControl = false;

        StopCoroutine("Action_LauncherHurt");
        StopCoroutine("Action_HardHurt");

        if(weakCore != null) {
            //Prohibo que se le agregue fuego por si esta en el medio de la animación
            SetInvulnerable(true);
            animController.SetConditionState("death", true);
            UseDeathEffect();

            if(coreInstance != null)
                Destroy(coreInstance);

            // With a weak core, the death animation and effect run here and the hard-hurt path is
            // skipped entirely.
            StartCoroutine(DropSoulsNDie());
        }
        else {
            // Without a weak core, death goes through Action_HardHurt, which sees IsDead and plays
            // the death effect there.
            StartCoroutine(Action_HardHurt());
        }
    }

    protected override void HardHurt() {
        // Airborne hits make the body fall faster, while grounded minor hits play an animation and
        // airborne ones slow the fall instead.
        if(!this.animController.IsGrounded)
            animController.SpeedUpGravity();
        StartCoroutine("Action_HardHurt");
    }

    protected override void MinorHurt() {
        if(this.animController.IsGrounded)
            ForceAnimCondition("minorhurt");
        else
            animController.SlowGravity();
    }

    protected override void LauncherHurt() {
        if(launcherIsHardHurt)
            this.HardHurt();
        else if(launcherIsMinorHurt)
            this.MinorHurt();
        else
            ForceAnimCondition("launcherhurt", "launchstart");
    }

    /// <summary>
    /// Waits until the animator has actually entered the hardhurt state, then runs the death
    /// sequence if health is gone, and finally waits for the state to end. Invulnerability and
    /// enemy collision are turned off here and are not restored within this method.
    /// </summary>
    public IEnumerator Action_HardHurt() {
        SetInvulnerable(true);
        CollideWithEnemies = false;
        ForceAnimCondition("hardhurt");
        do {
            yield return 0;
        } while(!animController.isInState("Base Layer.hardhurt"));
        if(enemyAttributes.IsDead) {
            // Removes any active beam before the death effect starts.
            DestroyKaiser();
            if(instantDisableFireOnDeath) {
                foreach(var fire in fireParticles) {
                    if(fire)
                        fire.enableEmission = false;
                }
            }
            yield return new WaitForSeconds(deathEffectWait);
            UseDeathEffect();
            StartCoroutine(DropSoulsNDie());
        }
        do {
            yield return 0;
        } while(animController.isInState("Base Layer.hardhurt"));
    }

    /// <summary>
    /// Untags the object and asks every trail to destroy itself, waits afterEffectDeathIn plus any
    /// pending death summon, then removes the enemy from the level's list.
    /// </summary>
    public override IEnumerator OnDeath() {

        yield return 0;
        CollideWithEnemies = false;

        tag = "Untagged";
        foreach(var s in trailGob)
            if (s != null)
                s.SendMessage("DestroyThis", SendMessageOptions.DontRequireReceiver);

        if(disableFireOnDeath) {
            foreach(var fire in fireParticles) {
                if(fire)
                    fire.enableEmission = false;
            }
        }

        yield return new WaitForSeconds(afterEffectDeathIn);
        while(summonOnDeath && !deathSummonDone) {
            yield return 0;
        }
        lvlEnemies.RemoveEnemy(gameObject);

    }

    private void DivingPunch() {
        // Puts the body seven units directly above the target's current position.
        TeleportTo(target.transform.position + new Vector3(0f, 7f, 0f));
    }

    /// <summary>
    /// At most one beam exists at a time: a beam still being removed is destroyed at once, and a
    /// new one starts only when currKaiser is null.
    /// </summary>
    private void StartKaiser() {
        if(destroyingKaiser) {
            StopCoroutine("dieKaiser");
            Destroy(currKaiser);
            currKaiser = null;
            destroyingKaiser = false;
        }
        if(currKaiser == null) {
            // Started by name so that DestroyKaiser can stop it by name.
            StartCoroutine("UseKaiser");
        }
    }

    private void StartKaiserFollow() {
        if(destroyingKaiser) {
            StopCoroutine("dieKaiser");
            Destroy(currKaiser);
            currKaiser = null;
            destroyingKaiser = false;
        }
        if(currKaiser == null) {
            StartCoroutine("UseKaiserFollow");
        }
    }

    /// <summary>
    /// The beam is parented to the body, so spinning the body sweeps the beam. The spin direction
    /// is fixed once, before the spin starts.
    /// </summary>
    private IEnumerator UseKaiser() {
        Quaternion rotateToTarget = Quaternion.identity;
        rotateToTarget.eulerAngles = new Vector3(0f, -90f, 0f);
        currKaiser = Instantiate(kaiserPrefab, transform.position + transform.TransformDirection(new Vector3(0f, 2.5f, 1f)), transform.rotation * rotateToTarget) as GameObject;
        currKaiser.transform.parent = gameObject.transform;
        float endsAt = Time.time + kaiserDuration;
        // Points from the target to this enemy, flattened to the ground plane. With no pitch or
        // roll, the normalized angle vector becomes (0, 1, 0), or zero if the yaw is zero.
        Vector3 relativePos = transform.position - target.transform.position;
        relativePos.y = 0f;
        relativePos.Normalize();
        Quaternion rotationToPlayer = Quaternion.LookRotation(relativePos, Vector3.up);

        Vector3 normalizedEuler = rotationToPlayer.eulerAngles.normalized;

        // If that vector is closer to the body's right side, the target lies on the left, so the
        // sign flips and the spin turns left: with speed 5 that is minus 5 degrees per second.
        if(Vector3.Distance(relativePos, transform.right) < Vector3.Distance(relativePos, -transform.right))
            normalizedEuler = normalizedEuler * -1f;
        yield return new WaitForSeconds(kaiserWaitBeforeRotation);
        // Movement stops only after the wait, so the body keeps moving during the wind-up.
        animController.SetDirection(Vector3.zero, Movement.None);
        while(Time.time < endsAt && !enemyAttributes.IsDead) {
            transform.Rotate(new Vector3(0f, normalizedEuler.y, 0f) * kaiserSpeed * Time.deltaTime);
            yield return 0;
        }
        // Reached when the time runs out or the enemy dies; a hit instead ends the beam through
        // DestroyKaiser.
        ActivateAnimCondition("kaiserends");
    }

    /// <summary>
    /// Like UseKaiser, but the turn direction is recomputed every frame, so the beam keeps tracking
    /// the target as it moves.
    /// </summary>
    private IEnumerator UseKaiserFollow() {
        Quaternion rotateToTarget = Quaternion.identity;
        rotateToTarget.eulerAngles = new Vector3(0, 269.67F, 0);
        currKaiser = Instantiate(kaiserPrefab, transform.position + transform.TransformDirection(new Vector3(0f, 2.5f, 1f)), transform.rotation * rotateToTarget) as GameObject;
        currKaiser.transform.parent = gameObject.transform;
        float endsAt = Time.time + kaiserDuration;
        yield return new WaitForSeconds(kaiserWaitBeforeRotation);
        animController.SetDirection(Vector3.zero, Movement.None);
        while(Time.time < endsAt && !enemyAttributes.IsDead) {
            Vector3 relativePos = transform.position - target.transform.position;
            relativePos.y = 0f;
            relativePos.Normalize();
            Quaternion rotationToPlayer = Quaternion.LookRotation(relativePos, Vector3.up);

            Vector3 normalizedEuler = rotationToPlayer.eulerAngles.normalized;

            if(Vector3.Distance(relativePos, transform.right) < Vector3.Distance(relativePos, -transform.right))
                normalizedEuler = normalizedEuler * -1f;

            // No turn is applied when the direction to the target already equals the body's
            // forward vector.
            if(relativePos * -1f != transform.forward) {
                Vector3 euler = relativePos * -1f;
                Quaternion q = new Quaternion();
                q.eulerAngles = euler;
                float delta = Time.deltaTime;
                Vector3 aplyRot = new Vector3(0f, normalizedEuler.y, 0f) * kaiserSpeed * delta;
                // If this frame's step is larger than the raw difference between the two yaw
                // angles, the body snaps to face the target at its own height instead of
                // overshooting.
                if(Mathf.Abs(aplyRot.y) > Mathf.Abs(transform.rotation.eulerAngles.y-Quaternion.LookRotation(euler, Vector3.up).eulerAngles.y)) {
                    transform.LookAt(new Vector3(target.transform.position.x,transform.position.y,target.transform.position.z));
                } else
                    transform.Rotate(aplyRot);
            }
            yield return 0;
        }
        ActivateAnimCondition("kaiserends");
    }

    /// <summary>
    /// Does nothing without a beam. Otherwise it stops both spin coroutines, ends the beam
    /// animation and hands the object to dieKaiser.
    /// </summary>
    private void DestroyKaiser() {
        if(currKaiser != null) {
            destroyingKaiser = true;
            StopCoroutine("UseKaiser");
            StopCoroutine("UseKaiserFollow");
            ActivateAnimCondition("kaiserends");
            StartCoroutine("dieKaiser");
        }
    }

    /// <summary>
    /// Detaches the beam so it stays where it was, stops its emitters and turns off its colliders,
    /// then destroys it after kaiserDestroyWait.
    /// </summary>
    private IEnumerator dieKaiser() {
        currKaiser.transform.parent = null;
        foreach(ParticleEmitter emitters in currKaiser.GetComponentsInChildren<ParticleEmitter>()) {
            emitters.emit = false;
        }
        foreach(Collider col in currKaiser.GetComponentsInChildren<Collider>()) {
            col.enabled = false;
        }

        yield return new WaitForSeconds(kaiserDestroyWait);
        Destroy(currKaiser);
        destroyingKaiser = false;
    }

    /// <summary>
    /// Any hit cancels a pending teleport target and tears down the beam.
    /// </summary>
    protected override void OnHit(){
        base.OnHit();
        tpPlace = TeleportPlace.None;

        DestroyKaiser();
    }

    public override IEnumerator InstantiateDeathParticles() {
        // The bomb explodes only after the base death particles have finished.
        yield return StartCoroutine(base.InstantiateDeathParticles());
        if(bomb != null)
            bomb.Explode();

    }

    /// <summary>
    /// With probability counterChance, sets meleeCounter from condition 0, which is Distancia0,
    /// then starts the counter. That check reads false while an action is running.
    /// </summary>
    private void CheckCounter(){
        if (UnityEngine.Random.Range(0f, 1f) <= counterChance){
            animController.SetConditionState("meleeCounter", this.CheckCondition(0));
            ActivateAnimCondition("counter");
        }
    }

    /// <summary>
    /// With a weak core, the shield is tied to weakness: shield off makes the body weak for
    /// CheckWeak to act on, and shield on removes the core and relights the fire. Without a core,
    /// the fire simply follows the shield.
    /// </summary>
    protected override void MagicShieldEffects(bool b) {
        if(weakCore != null) {
            isWeak = !b;
            if(b)
                DestroyCore();
        }
        else
            SetFireParticles(b);
        
    }

    /// <summary>
    /// Shows the warning effect only when the shield is about to turn on. With a parent, the stored
    /// position and rotation are used as given; without one, they are offsets from this body.
    /// </summary>
    protected override void MagicShieldPreEffects(bool b) {
        if(b && onFireWarning.toInstantiate != null)
            animController.SpawnEffect(onFireWarning.toInstantiate, (onFireWarning.parent != null ? onFireWarning.position : transform.position + onFireWarning.position),
                                        (onFireWarning.parent != null ? onFireWarning.rotation : transform.rotation * onFireWarning.rotation), onFireWarning.parent, false);
    }

    /// <summary>
    /// Plays the core instance's animation rather than destroying it here. Clearing weakstate also
    /// ends the first loop of WeakMinibarPosCoro, which starts moving the bar back.
    /// </summary>
    private void DestroyCore() {
        if(coreInstance != null) {
            var anim = coreInstance.GetComponentInChildren<Animation>();
            anim.Play();
        }
        animController.SetConditionState("weakstate", false);
        
        SetFireParticles(true);
    }

    /// <summary>
    /// Acts only when the requested state differs from fireState, so repeated calls do nothing.
    /// </summary>
    private void SetFireParticles(bool b) {
        if(fireState != b) {
            fireState = b;

            if(invul2PhysicalWithMagicShield)
                vulnerableToPhysical = !b;

            if(fireCollider)
                fireCollider.enabled = b;

            foreach(var fire in fireParticles) {
                if(fire)
                    fire.enableEmission = b;
            }

            if(weakCore != null && !b) {

                if(coreInstance != null)
                    Destroy(coreInstance);

                // Replaces any previous core with a fresh copy at the template's local position,
                // then activates it.
                coreInstance = Instantiate(weakCore.gameObject) as GameObject;
                coreInstance.transform.parent = weakCore.transform.parent;
                coreInstance.transform.localPosition = weakCore.transform.localPosition;
                coreInstance.gameObject.SetActive(true);
            }


            foreach(var ojo in ojos) {
                if(ojo)
                    ojo.SetActive(b);
            }

            // The activation effect is spawned only when the fire turns on.
            if(b && onFireActivation.toInstantiate != null)
                animController.SpawnEffect(onFireActivation.toInstantiate, transform.position + onFireActivation.position, transform.rotation * onFireActivation.rotation, onFireActivation.parent, false);

        }
    }

    private void CheckWeak() {

        // Enters the weak animation, drops the fire and exposes a new core, then starts moving the
        // health bar.
        if(isWeak) {
            animController.SetConditionState("weakstate", true);
            SetFireParticles(false);

            //MinibarPos
            StartCoroutine(WeakMinibarPosCoro());

        }
    }

    private IEnumerator WeakMinibarPosCoro() {
        var startTime = Time.time;
        var relocationTime = 0.5f;
        // Lerp clamps its factor, so the bar reaches weakMinibarPos after 0.5 seconds and stays
        // there for as long as weakstate holds; at 0.25 seconds it is halfway.
        while(animController.IsAnimCondition("weakstate")) {
            enemyAttributes.SetMinibarHeight(enemyAttributes.targetPos, Vector3.Lerp(origMinibarPos, weakMinibarPos, (Time.time - startTime) / relocationTime));
            yield return 0;
        }

        startTime = Time.time;
        // Blends back over the same half second, then sets the exact original offset so no
        // fraction is left over.
        while(Time.time - startTime < relocationTime) {
            enemyAttributes.SetMinibarHeight(enemyAttributes.targetPos, Vector3.Lerp(weakMinibarPos, origMinibarPos, (Time.time - startTime) / relocationTime));
            yield return 0;
        }
        enemyAttributes.SetMinibarHeight(enemyAttributes.targetPos, origMinibarPos);

    }

    /// <summary>
    /// Clears both hurt conditions.
    /// </summary>
    private void RemoveDmgConds() {
        animController.SetConditionState("minorhurt", false);
        animController.SetConditionState("hardhurt", false);
    }

    /// <summary>
    /// Thin wrappers that switch the fire on or off through the shared state check.
    /// </summary>
    private void ParticlesOn() {
        SetFireParticles(true);
    }

    private void ParticlesOff() {
        SetFireParticles(false);
    }

}
