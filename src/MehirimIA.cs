/*
 * Drives a boss enemy's decisions and reactions. The shared IA loop calls CheckCondition to test
 * distance, health and stun gates and DoAction to fire animator conditions. Private handlers set
 * flags and spawn coroutines for the scythe spin, the dizzy phase (which runs an enemy wave or an
 * alternative object) and the takedown. Weak-point hits choose between takedown and dizzy in
 * OnHitEffects, and OnDeath resets waves, records switches, restores the main theme and starts the
 * closing cutscene. Attack state lives in a few bools (inDizzy, inTakedown, inScythe, derribado)
 * that the coroutines poll every frame, so each one must be cleared on the path that ends its
 * phase.
 */
using UnityEngine;
using System.Collections;

public class MehirimIA : IA
{
    /// <summary>
    /// The integer order of these values is the action index that DoAction receives, so reordering
    /// or inserting values changes which attack an existing index triggers.
    /// </summary>
    private enum ActionTypes { Idle, Scythe, ScytheFollows, Smash, Combo, Arrastre, SmashLeft, BeamLeft, BeamRight, Quadrabeam}
    /// <summary>
    /// Values are matched by integer index in CheckCondition and by name in _IsCommand.
    /// Vida75Percent sits last (index 9), so renaming or reordering breaks both lookups.
    /// </summary>
    private enum ConditionTypes { Distancia0, Distancia1, Distancia2, Distancia3, Vida25Percent, Vida50Percent, PlayerHardHurt, DizzyAvailable, TakedownAvailable, Vida75Percent}
    /// <summary>
    /// When true, dizzy and takedown availability depends only on DizzyMsg/TakedownMsg having been
    /// received, not on health thresholds.
    /// </summary>
    public bool dizzyAndTakedownByMsg;
    public EnemiesWave[] oleadas;
    public GameObject[] alternativaAOleadas;
    public GameObject[] collidersAgachado, collidersFisicosAgachado;
    public GameObject repellerPecho;
    public ParticleSystem[] sparksDerecha, sparksIzquierda;
    public ParticleSystem sparkRScythe, sparkLScythe;
    public AudioClip sonidoArrastre;
    public InteractArea deathSequence;
    public E_PSwitchs[] switchsOnDeath;

    /// <summary>
    /// Index into oleadas or alternativaAOleadas for the next dizzy phase. It wraps to 0 only in
    /// the oleadas branch.
    /// </summary>
    private int numOleada;
    private bool inDizzy = false;
    private bool inTakedown = false;
    private bool inScythe = false;
    /// <summary>
    /// True while the boss is knocked down or crouched. ShowParryParticle reads it to suppress
    /// parry effects.
    /// </summary>
    private bool derribado;
    private bool wantsToTakedown;
    private bool wantsToDizzy;
    private int totalRays;
    public float scytheLoopDuration = 3f, scytheSpeed = 5f, scytheWaitBeforeRotation = 0.5f;
    public int dizzyEveryXHP = 100, takedownEveryXHP=140;
    public float takedownDuration = 10f, arrastreVolume = 0.2f;

    /// <summary>
    /// Health values at the last dizzy and takedown. Start overwrites these placeholders with the
    /// starting health, and the next threshold is measured down from them.
    /// </summary>
    private float lastDizzyAt=10000f,lastTakedownAt=10000f;

    /// <summary>
    /// Returns false without acting unless the animator is in a locomotion or idle state and no
    /// action is running. fSleepTime is reset even when the call is refused.
    /// </summary>
    public override bool DoAction(int iAction)
    {
        fSleepTime = 0f;
        if (!(animController.isInState("Base Layer.idle") || animController.isInState("Base Layer.walk") || animController.isInState("Base Layer.movlateral") || animController.isInState("Base Layer.movlateralmirror") || animController.isInState("Base Layer.run")) || bInAction) return false;

        animController.SetMovementDirection(Movement.Towards);
        switch ((ActionTypes)iAction)
        {
            case ActionTypes.Idle:
                StopMovement();
                fDirection = 0f;
                return true;
            case ActionTypes.Scythe:
                ActivateAnimCondition("scythe");
		        StartCoroutine(UseScythe());
		        return true;
            case ActionTypes.ScytheFollows:
                ActivateAnimCondition("scythe");
                StartCoroutine(UseScytheFollow());
                return true;
            case ActionTypes.Smash:
                ActivateAnimCondition("smash");
                return true;
            case ActionTypes.Combo:
                ActivateAnimCondition("smash");
                ActivateAnimCondition("combo");
                return true;
            case ActionTypes.Arrastre:
                ActivateAnimCondition("smash");
                ActivateAnimCondition("arrastre");
                return true;
            case ActionTypes.SmashLeft:
                ActivateAnimCondition("smashleft");
                return true;
            case ActionTypes.BeamLeft:
                ActivateAnimCondition("leftbeam");
                return true;
            case ActionTypes.BeamRight:
                ActivateAnimCondition("rightbeam");
                return true;
            // CheckRay re-triggers combobeam while totalRays is above zero. Starting at 3, it
            // fires 3 more times, giving 4 beams in all.
            case ActionTypes.Quadrabeam:
                totalRays = 3;
                ActivateAnimCondition("combobeam");
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// While an action runs, every condition reports false, including plain distance checks.
    /// </summary>
    public override bool CheckCondition(int iCondition)
    {
        if (bInAction) return false;

        switch ((ConditionTypes)iCondition)
        {
            // Strictly less than, so a player exactly at distances[i] does not satisfy the
            // condition.
            case ConditionTypes.Distancia0:
                return Distance2Player() < distances[0];
            case ConditionTypes.Distancia1:
                return Distance2Player() < distances[1];
            case ConditionTypes.Distancia2:
                return Distance2Player() < distances[2];
            case ConditionTypes.Distancia3:
                return Distance2Player() < distances[3];
            case ConditionTypes.Vida25Percent:
                return enemyAttributes.Clamped01Health < 0.25f;
            case ConditionTypes.Vida50Percent:
                return enemyAttributes.Clamped01Health < 0.5f;
            case ConditionTypes.Vida75Percent:
                return enemyAttributes.Clamped01Health < 0.75f;
            case ConditionTypes.PlayerHardHurt:
                return lvlEnemies.playerHardHurt();
            case ConditionTypes.DizzyAvailable:
                // In message mode, a pending DizzyMsg keeps the condition true until DizzyUsed
                // clears wantsToDizzy.
                if (dizzyAndTakedownByMsg)
                {
                    return !inDizzy && wantsToDizzy;
                }
                // Example: FullHealth 800 with dizzyEveryXHP 25 gives a step of 200. From
                // lastDizzyAt 800 it becomes available at Health ≤ 600, and after DizzyUsed at 590
                // the next one comes at ≤ 390.
                return !inDizzy && enemyAttributes.Health <= lastDizzyAt - ((dizzyEveryXHP / 100f) * enemyAttributes.FullHealth);
            case ConditionTypes.TakedownAvailable:
                if (dizzyAndTakedownByMsg)
                {
                    return !inTakedown && wantsToTakedown; 
                }
                // Same rule as dizzy, but stepped from lastTakedownAt. That value is only updated
                // in TakedownFinished, so the next takedown waits until the boss has got up.
                return !inTakedown && enemyAttributes.Health <= lastTakedownAt - ((takedownEveryXHP / 100f) * enemyAttributes.FullHealth);
            default:
                return false;
        }
    }

    protected override void ApplyDamage2(DamageInfo stDamageInfo)
    {
        // The death check runs on every damage event. CheckDeath does nothing unless this hit left
        // the boss dead.
        base.ApplyDamage2(stDamageInfo);        
        StartCoroutine(CheckDeath());
    }

    IEnumerator CheckDeath()
    {
        if (enemyAttributes.IsDead)
        {
            yield return new WaitForSeconds(deathEffectWait);
            UseDeathEffect();
            StartCoroutine(DropSoulsNDie());
        }
    }
    /// <summary>
    /// Consumes the dizzy request and moves the health baseline to the current value. It also makes
    /// the boss untargetable, disables the scythe collider and starts the wave phase.
    /// </summary>
    private void DizzyUsed()
    {
        wantsToDizzy = false;
        lastDizzyAt = enemyAttributes.Health;
        SetUntargetable();
        ScytheEnds();
        StartCoroutine(DizzyWait());
    }

    /// <summary>
    /// In the alternative-object branch, the loop polls until the object is destroyed, because a
    /// destroyed Unity object compares equal to null. In the wave branch it polls CheckFinished
    /// each frame. Either way, inDizzy is cleared and the boss becomes targetable again only
    /// afterwards.
    /// </summary>
    IEnumerator DizzyWait()
    {
        derribado = true;

        if (alternativaAOleadas.Length > 0)
        {
            if (numOleada < alternativaAOleadas.Length)
            {
                yield return new WaitForSeconds(1.5f);
                alternativaAOleadas[numOleada].SetActive(true);
                do
                {
                    yield return 0;
                }
                while (alternativaAOleadas[numOleada] != null);
                numOleada++;
            }
        }
        else
        {
            // Clearing bStarted and allowing triggers lets the same wave be initialised again on a
            // later dizzy.
            oleadas[numOleada].bStarted = false;
            oleadas[numOleada].triggerAllowed = true;
            oleadas[numOleada].InitEnemiesWave();
            do
            {
                yield return 0;
            }
            while (!oleadas[numOleada].CheckFinished());
            oleadas[numOleada].triggerAllowed = false;
            numOleada++;
            // Wraps around so oleadas is reused cyclically once every wave has run.
            if (numOleada >= oleadas.Length) numOleada = 0;
        }
        inDizzy = false;
        enemyAttributes.UpdateBarValue();
        SetTargetable();
        ActivateAnimCondition("spawn");

        derribado = false;
    }
    /// <summary>
    /// Skips the getup timer if the boss is already dead, so a dead boss is never told to stand up.
    /// </summary>
    private void TakedownUsed()
    {
        wantsToTakedown = false;
        if (!IsDead())
        {
            StartCoroutine(TakedownWait());
        }
    }
    IEnumerator TakedownWait()
    {
        yield return new WaitForSeconds(takedownDuration);

        if (!enemyAttributes.IsDead)
        {
            ActivateAnimCondition("getup");
        }
    }
    /// <summary>
    /// Ends the takedown phase and moves the takedown health baseline to the current value.
    /// </summary>
    private void TakedownFinished()
    {
        inTakedown = false;
        lastTakedownAt = enemyAttributes.Health;
    }

    /// <summary>
    /// Accepts a command only if it spells a ConditionTypes name exactly (case-sensitive). For
    /// example, "Vida50Percent" evaluates that condition, and any other string returns false.
    /// </summary>
    protected override bool _IsCommand(string sCommand, bool useOnPressAndRelease)
    {

        foreach (ConditionTypes con in System.Enum.GetValues(typeof(ConditionTypes)))
        {
            if (con.ToString() == sCommand)
            {
                return CheckCondition((int)con);
            }
        }

        return false;
    }

    public override void StopMovement()
    {
    }

    public override void Start()
    {
        // In the "Loading" scene the method returns before base.Start, so nothing below is
        // initialised there.
        if (Application.loadedLevelName == "Loading") return;
        base.Start();

        // Using the current health as the baseline means the first dizzy or takedown needs a full
        // step of damage from spawn.
        lastDizzyAt = enemyAttributes.Health;
        lastTakedownAt = enemyAttributes.Health;
        bInAction = false;
        // Invulnerability is lifted only by Aparece, once the animator reaches idle.
        SetInvulnerable(true);
        SetBreakable(false);
        CollideWithEnemies = false;
        foreach (GameObject col in collidersAgachado)
        {
            col.SetActive(false);
        }
        foreach (GameObject col in collidersFisicosAgachado)
        {
            col.SetActive(false);
        }
        SparksDerechaOff();
        SparksIzquierdaOff();
        SparkRScytheOff();
        SparkLScytheOff();
        LevelEnemies.GetLevelEnemies().AddEnemy(gameObject, null);
        MusicHandler.GetMusicHandler().SetBattleTheme();
        // Started by name, so it could be stopped by string elsewhere.
        StartCoroutine("Aparece");
    }
    /// <summary>
    /// Waits for the entry animation to reach idle plus one extra frame, and only then allows
    /// damage and starts the decision loop.
    /// </summary>
    public IEnumerator Aparece()
    {
        do
        {
            yield return 0;
        }
        while (!animController.isInState("Base Layer.idle"));
        yield return null;
        SetInvulnerable(false);
        StartIALoop();
    }

    /// <summary>
    /// Sets inTakedown even when the animation was already playing, which keeps OnHitEffects from
    /// re-triggering it. bInAction blocks any further DoAction or condition checks.
    /// </summary>
    protected override void StartDead()
    {
        base.StartDead();
        if (!inTakedown)
        {
            ActivateAnimCondition("takedown");
        }
        inTakedown = true;
        trailoff();
        bInAction = true;
        CanControl = false;
    }
    protected override void HardHurt()
    {
        
    }
    protected override void MinorHurt()
    {
        
    }
    protected override void LauncherHurt()
    {
        
    }
    public IEnumerator ScytheLoop()
    {
        yield return new WaitForSeconds(scytheLoopDuration);
    }

    /// <summary>
    /// The first frame is yielded before resetting waves. Only waves that were started are reset,
    /// and null entries are skipped.
    /// </summary>
    public override IEnumerator OnDeath()
    {
        yield return 0;
        foreach (EnemiesWave oleada in oleadas)
        {
            if (oleada != null && oleada.bStarted)
            {
                oleada.ResetWave();
            }
        }
        CollideWithEnemies = false;
        tag = "Untagged";
        foreach (GameObject trail in trailGob)
        {
            if (trail != null)
                trail.SendMessage("DestroyThis", SendMessageOptions.DontRequireReceiver);
        }
        yield return new WaitForSeconds(afterEffectDeathIn);
        if (!pData.IsDlc)
        {
            // Outside DLC data, the defeat switch is always set.
            pData.Switchs.Active(E_PSwitchs.MEHIRIM_DEFEATED);
        }
        // Activates only the first switch in switchsOnDeath that is not yet active, so each death
        // advances one entry.
        foreach (E_PSwitchs s in switchsOnDeath)
        {
            if (!pData.Switchs.IsActive(s))
            {
                pData.Switchs.Active(s);
                break;
            }
                
        }
        MusicHandler.GetMusicHandler().SetMainTheme();
        deathSequence.ActivateCutscene();
    }

    public void RemoveThisEnemy()
    {
        lvlEnemies.RemoveEnemy(gameObject);
    }


    /// <summary>
    /// The spin direction is chosen once, from the player's side at the start. If the vector from
    /// the player to the boss is closer to transform.right, the sign is flipped.
    /// </summary>
    private IEnumerator UseScythe()
    {
        inScythe = true;
        Quaternion rotateToTarget = Quaternion.identity;
        rotateToTarget.eulerAngles = new Vector3(0, -90, 0);
        // The deadline includes scytheWaitBeforeRotation. With the defaults of 3 and 0.5, the spin
        // itself lasts about 2.5 s.
        float endsAt = Time.time + scytheLoopDuration;

        Vector3 relativePos = this.transform.position - target.transform.position;
        relativePos.y = 0;
        relativePos.Normalize();

        Quaternion rotationToPlayer = Quaternion.LookRotation(relativePos, Vector3.up);
        Vector3 normalizedEuler = rotationToPlayer.eulerAngles.normalized;
        if (Vector3.Distance(relativePos, this.transform.right) < Vector3.Distance(relativePos, -this.transform.right))
        {
            normalizedEuler *= -1;
        }
        yield return new WaitForSeconds(scytheWaitBeforeRotation);
        animController.SetDirection(Vector3.zero, Movement.None);
        // The spin stops early on dizzy, on takedown, or when StopScythe clears inScythe.
        // scytheends fires in every case.
        while (Time.time < endsAt && !inDizzy && !inTakedown && inScythe)
        {
            this.transform.Rotate(new Vector3(0, normalizedEuler.y, 0) * scytheSpeed * Time.deltaTime);
            yield return 0;
        }
        ActivateAnimCondition("scytheends");
        inScythe = false;
    }

    /// <summary>
    /// Recomputes the turn toward the player every frame, so the spin tracks a moving target.
    /// </summary>
    private IEnumerator UseScytheFollow()
    {
        inScythe = true;
        Quaternion rotateToTarget = Quaternion.identity;
        rotateToTarget.eulerAngles = new Vector3(0, 266.4f, 0);
        float endsAt = Time.time + scytheLoopDuration;

        yield return new WaitForSeconds(scytheWaitBeforeRotation);
        animController.SetDirection(Vector3.zero, Movement.None);
        while (Time.time < endsAt && !inDizzy && !inTakedown && inScythe)
        {
            Vector3 relativePos = this.transform.position - target.transform.position;
            relativePos.y = 0;
            relativePos.Normalize();

            Quaternion rotationToPlayer = Quaternion.LookRotation(relativePos, Vector3.up);
            Vector3 normalizedEuler = rotationToPlayer.eulerAngles.normalized;
            if (Vector3.Distance(relativePos, this.transform.right) < Vector3.Distance(relativePos, -this.transform.right))
            {
                normalizedEuler *= -1;
            }

            if (relativePos * -1 != this.transform.forward)
            {
                Vector3 fowar = relativePos * -1;
                Quaternion rotateTest = new Quaternion();
                rotateTest.eulerAngles = fowar;
                float delta = Time.deltaTime;
                Vector3 toAdd = new Vector3(0, normalizedEuler.y, 0) * scytheSpeed * delta;
                // If this frame's step would exceed the remaining yaw gap, the boss snaps to face
                // the player at its own height instead of overshooting. For example, a 4° step
                // against a 3° gap snaps.
                if (Mathf.Abs(toAdd.y) > Mathf.Abs(this.transform.rotation.eulerAngles.y - Quaternion.LookRotation(fowar, Vector3.up).eulerAngles.y))
                {
                    this.transform.LookAt(new Vector3(target.transform.position.x, this.transform.position.y, target.transform.position.z));
                }
                else
                {
                    this.transform.Rotate(toAdd);
                }
            }
            yield return 0;
        }
        ActivateAnimCondition("scytheends");
        inScythe = false;
    }

    private void StopScythe()
    {
        inScythe =false;
    }

    /// <summary>
    /// The physical crouch colliders wait until the player is grounded, so they do not appear under
    /// a player in mid-air.
    /// </summary>
    private void Agacharse()
    {
        foreach (GameObject col in collidersAgachado)
        {
            col.SetActive(true);
        }
        if (collidersFisicosAgachado.Length > 0)
        {
           StartCoroutine("ActivarFisicos");
        }
        repellerPecho.SetActive(false);
        derribado = true;
    }
    IEnumerator ActivarFisicos()
    {
        do
        {
            yield return 0;
        } while (!lvlEnemies.PlayerGObj.GetComponent<PlayerAnimationController>().IsGrounded);
        foreach (GameObject col in collidersFisicosAgachado)
        {
            col.SetActive(true);
        }
    }
    /// <summary>
    /// Reverses Agacharse and restores the chest repeller. It also disables the physical colliders
    /// even if ActivarFisicos has not enabled them yet.
    /// </summary>
    private void Levantarse()
    {
        StopCoroutine("ActivarFisicos");
        foreach (GameObject col in collidersAgachado)
        {
            col.SetActive(false);
        }
        foreach (GameObject col in collidersFisicosAgachado)
        {
            col.SetActive(false);
        }
        repellerPecho.SetActive(true);
        derribado = false;
    }

    /// <summary>
    /// Uses the first crouch collider as the scythe hitbox, so collidersAgachado needs at least one
    /// element.
    /// </summary>
    private void ScytheStarts()
    {
        collidersAgachado[0].SetActive(true); 
    }
    private void ScytheEnds()
    {
        collidersAgachado[0].SetActive(false); 
    }

    #region PS
    private void SparksIzquierdaOn()
    {
        SparksIzquierda(true);
    }

    private void SparksIzquierdaOff()
    {
        SparksIzquierda(false);
    }

    private void SparksIzquierda(bool newState)
    {
        foreach (ParticleSystem ps in sparksIzquierda)
        {
            ps.enableEmission = newState;
        }
    }

    private void SparksDerechaOn()
    {
        SparksDerecha(true);
    }

    private void SparksDerechaOff()
    {
        SparksDerecha(false);
    }

    private void SparksDerecha(bool newState)
    {
        foreach (ParticleSystem ps in sparksDerecha)
        {
            ps.enableEmission = newState;
        }
    }

    private void SparkRScytheOff()
    {
        SparkRScythe(false);
    }

    private void SparkRScytheOn()
    {
        SparkRScythe(true);
    }

    private void SparkRScythe(bool newState)
    {
        sparkRScythe.enableEmission = newState;
    }


    private void SparkLScytheOff()
    {
        SparkLScythe(false);
    }

    private void SparkLScytheOn()
    {
        SparkLScythe(true);
    }

    private void SparkLScythe(bool newState)
    {
        sparkLScythe.enableEmission = newState;
    }
    #endregion

    protected override void Reencararse(DamageInfo dmgInfo)
    {
        UpdateDirections();
        SetDirection();
    }
    /// <summary>
    /// No parry particle while knocked down or in takedown.
    /// </summary>
    protected override bool ShowParryParticle()
    {
        return !derribado && !inTakedown;
    }

    /// <summary>
    /// Only weak-point hits can cause a stun. Takedown takes priority over dizzy, and nothing new
    /// starts while either phase is active.
    /// </summary>
    protected override void OnHitEffects(DamageInfo dmInfo)
    {
        if (dmInfo.fromWeakPoint != null)
        {
            Rim(10, dmInfo.fromWeakPoint.rimMaterialOnHit);
            if (!inDizzy && !inTakedown)
            {
                if (CheckCondition((int)ConditionTypes.TakedownAvailable))
                {
                    // Guards against a takedown that is already queued or playing, so the flag and
                    // trigger are set only once.
                    if (!animController.IsAnimCondition("takedown") && !animController.isInState("Base Layer.takedown"))
                    {
                        inTakedown = true;
                        ActivateAnimCondition("takedown");
                    }
                }
                else if (CheckCondition((int)ConditionTypes.DizzyAvailable))
                {
                    inDizzy = true;
                    ActivateAnimCondition("dizzy");
                }
            }
        }
    }

    private void CheckRay()
    {
        if (totalRays > 0)
        {
            totalRays--;
            ActivateAnimCondition("combobeam");
        }
    }


    /// <summary>
    /// The drag sound plays only when neither arrastre nor combo is still pending.
    /// </summary>
    private void PlaySoundArrastre()
    {
        if (!animController.IsAnimCondition("arrastre")&&!animController.IsAnimCondition("combo"))
        {
            animController.PlaySound(sonidoArrastre, arrastreVolume, 0.6f);
        }
        

    }

    public override void EnvironmentDeath()
    {
    }

    /// <summary>
    /// Sets the request that CheckCondition reads when dizzyAndTakedownByMsg is on. TakedownUsed
    /// clears it.
    /// </summary>
    private void TakedownMsg()
    {
        wantsToTakedown = true;
    }

    /// <summary>
    /// Dizzy counterpart of TakedownMsg. DizzyUsed clears it.
    /// </summary>
    private void DizzyMsg()
    {
        wantsToDizzy = true;
    }
}
