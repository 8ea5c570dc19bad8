/*
 * Runs the player character's side of combat and respawn. It loads the equipped weapon model under
 * a bone, turns dodges, hits, deaths and teleports into animation conditions, and counts hits so
 * that a burst of them forces a hard hurt. It places the character at the saved checkpoint, and it
 * hands control, stats and status over to the other character on a swap. Its animation-driven
 * methods switch weapon trails, sparks, buffs and beams on and off. Most actions read upgrade
 * levels from pData and go through playerAttr and animController.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class PlayerBehaviour : CommandController
{
    /// <summary>
    /// The dodge state PlayerAttributes keeps as an int: StartDodge sets GROUND, StartAirDodge AIR,
    /// FinishDodge NONE.
    /// </summary>
    public enum DodgingStyle { NONE = 0, GROUND = 1, AIR = 2 }

    private PlayerAttributes playerAttr;
    private MouseCamera cam;
    private PlayerAnimationController animController;
    public Vector3 tpAirEffPos = new Vector3(0, 1.5f, 1f);
    private bool extraRegenEnabled = true;
    public GameObject pagesParticles;

    public Xft.XWeaponTrail[] trailsRight;
    public Xft.XWeaponTrail[] trailsLeft;
    public Xft.XWeaponTrail trailLibro;
    public ParticleSystem[] sparksRight;
    public ParticleSystem[] empoweredSparksRight;
    public ParticleSystem[] sparksLeft;
    public ParticleSystem[] empoweredSparksLeft;
    public ParticleSystem[] breakerEffect;
    public GameObject transformationEffect;
    public Vector3 transformationEffPos;
    public Quaternion transformationEffRot;
    public InstantiableGameObject[] buffParticlePrefabs;
    private List<ParticleSystem> buffParticles = new List<ParticleSystem>();
    public GameObject tpEffect;
    public GameObject tpAirEffect;

    public Transform weaponBone;
    protected GameObject tpTarget;
    protected int totalHits;
    protected bool alteredCam;
    protected bool empowered;
    protected bool hiddenMesh;
    private GameObject wpModel;
    private bool blockedFade;
    private MultipleBeam currMultiBeam;
    /// <summary>
    /// Time of the last typed hit that got through. Starting at -100 means the very first hit
    /// always passes the interval check.
    /// </summary>
    private float fLastHitTime = -100f;
    public float fMinHitTime = 0.3f;

    /// <summary>
    /// RestartAtCheckPoint runs before cam, playerAttr and animController are assigned, so
    /// RestartAtPoint null-checks them and fetches the camera itself. Control stays off until
    /// RestoreControlIn turns it back on.
    /// </summary>
    void Awake()
    {
        CanControl = false;
        RestartAtCheckPoint();
        cam = Camera.main.GetComponent<MouseCamera>();
        playerAttr = GetComponent<PlayerAttributes>();
        animController = GetComponent<PlayerAnimationController>();
    }

    public override void Start()
    {
        base.Start();

        // The extra matFader slot is only added when there is a weapon bone, which matches the
        // only case in which LoadWeapon writes to it.
        if (weaponBone != null)
        {
            System.Array.Resize(ref matFader, matFader.Length + 1);
        }
        LoadWeapon();

        StopAllTrails();
        StopAllSparks();
        StopBreakerEffect();


        StartCoroutine(RestoreControlIn(2f));
    }

    /// <summary>
    /// Can be called again to swap weapons. It destroys the old model and reuses the same last
    /// matFader slot, so the array does not grow.
    /// </summary>
    public void LoadWeapon()
    {
        if (weaponBone != null)
        {
            // Uses the first id returned by GetGear(true). A missing gear or an empty model name
            // falls back to the "Nekrom" prefab.
            Gear g = pData.getGear(pData.GetGear(true)[0]);
            if (wpModel != null)
                Destroy(wpModel);
            GameObject objAux = (GameObject)Resources.Load("weapons/" + ((g != null && !string.IsNullOrEmpty(g.model)) ? g.model : "Nekrom"));
            wpModel = (GameObject)Instantiate(objAux);
            wpModel.transform.parent = weaponBone;
            // The prefab's own world position, rotation and scale become the offsets relative to
            // weaponBone, so each weapon prefab stores its grip alignment in its root transform.
            wpModel.transform.localPosition = objAux.transform.position;
            Quaternion rot = wpModel.transform.localRotation;
            rot.eulerAngles = objAux.transform.rotation.eulerAngles;
            wpModel.transform.localRotation = rot;
            wpModel.transform.localScale = objAux.transform.localScale;

            MaterialFader mf = wpModel.GetComponent<MaterialFader>();

            // If the new model has no MaterialFader, the slot keeps whatever it held before.
            if (mf != null)
            {
                matFader[matFader.Length - 1] = mf;
            }
        }
    }

    public void TurnOffWeapon()
    {
        WeaponState(false);
    }

    public void TurnOnWeapon()
    {
        WeaponState(true);
    }

    public void WeaponState(bool newState)
    {
        if (wpModel != null)
        {
            wpModel.SetActive(newState);
        }
    }

    /// <summary>
    /// Waits one frame and then the given delay. Control is granted only if the level still allows
    /// it at that moment.
    /// </summary>
    IEnumerator RestoreControlIn(float wait)
    {
        yield return 0;

        yield return new WaitForSeconds(wait);

        if (lvlEnemies.playerHasControl)
            CanControl = true;
    }

    private void StartDodge()
    {
        playerAttr.SetDodge(1);
    }

    private void StartDodgeMovement()
    {
        // Only the DLC character gets scripted forward movement. In other modes the dodge relies
        // on animation alone.
        if (pData.IsDlc)
        {
            StartCoroutine("DodgeMovCoro");
        }
    }

    /// <summary>
    /// Spreads a forward push of 17 along transform.forward over about 0.2 s. Each frame moves
    /// deltaTime/0.2 of it, and the last step is clamped so the fractions add up to exactly 1.0,
    /// which ends the loop. At 60 fps each step is about 0.083, so it takes around 12 frames.
    /// </summary>
    IEnumerator DodgeMovCoro()
    {
        const float fPercToMove = 17.0f;
        float distMoved = 0.0f;
        float totalMovTime = 0.2f;
        do
        {
            yield return 0;
            float distToMove = Time.deltaTime / totalMovTime;
            if (distMoved + distToMove > 1.0f)
            {
                distToMove = 1.0f - distMoved;
                distMoved = 1.0f;
            }
            else
            {
                distMoved += distToMove;
            }
            animController.Move(this.transform.forward * distToMove * fPercToMove);

        } while (distMoved != 1.0f);
    }

    private void StartAirDodge()
    {
        playerAttr.SetDodge(2);
    }

    /// <summary>
    /// Ends the dodge state once. Level 3 or higher of the matching dodge sphere then grants armor
    /// to the bearer or bonus damage to the other character. In DLC mode it also cancels the dodge
    /// movement coroutine.
    /// </summary>
    public void FinishDodge()
    {
        if (playerAttr.IsDodging)
        {
            playerAttr.SetDodge(0);
            if (!pData.IsDlc)
            {
                if (pData.FindSphere((playerAttr.isTheBearer ? ImproveSkill.BDodge : ImproveSkill.EDodge)).nivel >= 3)
                {
                    if (playerAttr.isTheBearer)
                        playerAttr.DodgeArmors();
                    else
                        playerAttr.DodgeDamages();
                }

            }
            else
            {
                StopCoroutine("DodgeMovCoro");
                if (pData.FindSphere(ImproveSkill.NDodge).nivel >= 3)
                {
                    playerAttr.DodgeDamages();
                }
            }
        }
    }

    protected override AnimationController GetAnimController()
    {
        return animController;
    }

    /// <summary>
    /// Dissolve is skipped in DLC mode. The rest slows the game, starts bullet time and the death
    /// slow-down.
    /// </summary>
    protected override void StartDead()
    {
        if (!pData.IsDlc)
        {
            Dissolve(-2.5f);
        }
        HardHurt();
        Fade(100.0f, true);
        lvlEnemies.SetTimeScale(0.6f);
        lvlEnemies.BulletTime(0.1f, 0.3f, 100000.0f, 0.0f, 100);
        lvlEnemies.DeathSlow();
    }

    protected override bool _IsCommand(string sCommand)
    {
        if (lvlEnemies.IsPaused)
            return false;
        return _IsCommand(sCommand, true);
    }

    /// <summary>
    /// Rejects hits that arrive within fMinHitTime of the last one. With the last hit at 10.0 and
    /// fMinHitTime 0.3, a hit at 10.2 fails and one at 10.31 passes. Hits of type NONE pass the
    /// check but do not reset the timer.
    /// </summary>
    protected override bool MinTimeToGetHurt(DamageInfo dmInfo)
    {
        bool b = fLastHitTime + fMinHitTime < Time.time;
        if (b && dmInfo.attackType != AttackType.NONE)
            fLastHitTime = Time.time;
        return b;
    }

    public override void SetInvulnerable(bool b)
    {
        playerAttr.bIsInvulnerable = b;
    }

    /// <summary>
    /// bApplyAlways overrides everything. Otherwise the player must not be invulnerable, must not
    /// be dodging unless the attack ignores dodges, and must be grounded if the attack only hits
    /// grounded targets.
    /// </summary>
    protected override bool IsVulnerable(DamageInfo dmInfo)
    {
        return ((!IsInvulnerable() && (!playerAttr.IsDodging || dmInfo.ignoresDodging) 
            && (!dmInfo.onlyGrounded || GetAnimController().getJumpState() == JumpState.Grounded)) 
            || dmInfo.bApplyAlways );
    }

    /// <summary>
    /// Stopping MaxHit by name drops every pending decrement, which is why totalHits is reset to 0
    /// here instead of counting down.
    /// </summary>
    protected override void HardHurt()
    {
        StopCoroutine("MaxHit");
        totalHits = 0;
        forceHard = false;
        animController.ForceAnimCondition("hardhurt");
    }

    /// <summary>
    /// Minor hits taken while airborne are escalated to a hard hurt.
    /// </summary>
    protected override void MinorHurt()
    {
        if (!animController.IsAnimCondition("grounded"))
        {
            HardHurt();
        }
        else
        {
            animController.ForceAnimCondition("minorhurt", "hardhurt");
        }
    }

    protected override void LauncherHurt()
    {
        animController.ForceAnimCondition("launcherhurt");
    }

    protected override void ApplyDamage2(DamageInfo dmInfo)
    {
        // Damage cancels any pending teleport, so a later MoveToTpTarget does nothing.
        tpTarget = null;
        playerAttr.ApplyDamage2(dmInfo);
    }

    public override bool IsInvulnerable()
    {
        return playerAttr.bIsInvulnerable || playerAttr.temporalInvulnerability;
    }

    protected override void ActivateAnimCondition(string condition)
    {
        animController.ActivateAnimCondition(condition);
    }

    public override bool IsDead()
    {
        // A missing PlayerAttributes counts as dead.
        return playerAttr == null || playerAttr.IsDead;
    }

    protected override void StartAcumSlow()
    {
        animController.StartAcumSlow();
    }

    protected override void StopAcumSlow()
    {
        animController.StopAcumSlow();
    }

    /// <summary>
    /// Only stores the target. The actual move happens when MoveToTpTarget runs, and it clears
    /// tpTarget so that one teleport is used only once.
    /// </summary>
    public void PrepareTeleport(GameObject tpTarget)
    {
        ActivateAnimCondition("teleport");
        this.tpTarget = tpTarget;
    }

    public void MoveToTpTarget()
    {
        if (tpTarget != null)
        {
            animController.TeleportTo(tpTarget.transform);
            tpTarget = null;
        }
    }

    /// <summary>
    /// Loads pData and lvlEnemies on demand because it runs from Awake. It takes the first
    /// checkpoint whose name matches the saved entry point. If none matches, it logs a warning and
    /// respawns in place, which still resets dodge, mesh and camera.
    /// </summary>
    public void RestartAtCheckPoint()
    {
        if (pData == null) pData = PersistentData.FindPersistenData();
        if (lvlEnemies == null) lvlEnemies = LevelEnemies.GetLevelEnemies();
        string sPointName = pData.entryPoint;
        if (!string.IsNullOrEmpty(sPointName))
        {
            CheckPoint[] vCheckpoints = lvlEnemies.GetCheckpoints();
            GameObject goPoint = null;
            foreach (CheckPoint cp in vCheckpoints)
            {
                if (cp.name == sPointName)
                {
                    goPoint = cp.spawnPoint;
                    break;
                }
            }
            if (goPoint == null)
                Debug.LogWarning("Checkpoint no encontrado: " + sPointName);

            RestartAtPoint(goPoint != null ? goPoint.transform : this.transform);
        }
    }

    public void RestartAtPoint(Transform point)
    {
        if (point != null)
        {
            this.transform.position = point.position;
            // The physics position is synced right after the teleport so the animation controller
            // does not pull the character back.
            if (animController != null)
                animController.UpdatePhysicsPosition();
            this.transform.rotation = point.rotation;
            if (cam == null)
                cam = Camera.main.GetComponent<MouseCamera>();
            cam.BackCamOnce();
        }
        if (playerAttr != null)
            playerAttr.SetDodge(0);

        RestoreMesh();
    }

    protected override void OnHitEffects(DamageInfo dmInfo)
    {
    }

    /// <summary>
    /// After the base handling, it counts the hit toward a forced hard hurt, undoes any raised
    /// camera, cancels charging, restores camera follow speed and ends any active dodge.
    /// </summary>
    protected override void OnHit()
    {
        base.OnHit();

        StartCoroutine("MaxHit");
        if (alteredCam)
            RestoreCamera();
        animController.StopCharge();
        ResetCamFollowSpeed();
        FinishDodge();
    }

    /// <summary>
    /// Sliding-window hit counter. Each hit adds one and removes it 2 s later, so 3 hits within 2 s
    /// set forceHard until the count drops below 3.
    /// </summary>
    IEnumerator MaxHit()
    {
        ++totalHits;
        if (totalHits >= 3)
        {
            forceHard = true;
        }
        yield return new WaitForSeconds(2);
        --totalHits;
        if (totalHits < 3)
        {
            forceHard = false;
        }
    }

    private void UpCamera()
    {
        alteredCam = true;
        mouseCam.SendMessage("UpCamera", 0, SendMessageOptions.DontRequireReceiver);
    }

    public void RestoreCamera()
    {
        alteredCam = false;
        mouseCam.SendMessage("RestoreDistance", 0, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Hides the mesh and spawns the page particles at once. The optional screen fade runs
    /// alongside, and the coroutine simply lasts for the given duration.
    /// </summary>
    public IEnumerator PagesExplosion(bool usesFade, float duration)
    {
        if (usesFade)
        {
            StartCoroutine(lvlEnemies.Fade(duration, 0f, Color.black));
        }
        HideMesh();
        Instantiate(pagesParticles, transform.position, transform.rotation);
        yield return new WaitForSeconds(duration);
    }

    public void HideMesh()
    {
        hiddenMesh = true;
        SkinnedMeshRenderer[] vSkinMesh = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer smr in vSkinMesh)
        {
            smr.enabled = false;
        }
    }

    public void RestoreMesh()
    {
        if (hiddenMesh)
        {
            hiddenMesh = false;
            // Passing true also finds renderers on inactive children, so every renderer hidden by
            // HideMesh is turned back on.
            SkinnedMeshRenderer[] vSkinMesh = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            foreach (SkinnedMeshRenderer smr in vSkinMesh)
            {
                smr.enabled = true;
            }
        }
        if (pData.IsDlc)
        {
            InstantFadeIn();
        }
    }

    protected override bool InvulnerableToProjectiles()
    {
        return false;
    }

    public void RemoveFall()
    {
        animController.RemoveAnimCondition("fall");
    }

    private void RemoveHurts()
    {
        animController.RemoveAnimCondition("minorhurt");
        animController.RemoveAnimCondition("hardhurt");
    }

    private void PlayEndWaveSound(AudioClip sound)
    {
        if (sound != null)
            StartCoroutine(PlaySoundIn(sound, 0.15f));
    }

    private IEnumerator PlaySoundIn(AudioClip sound, float time)
    {
        yield return new WaitForSeconds(time);
        animController.PlaySound(sound);
    }

    /// <summary>
    /// Hands control from this character to the other one. It copies control, ki, zeon,
    /// invulnerability and status effects, and it clears trails, sparks and breaker effects on
    /// both. The target then takes over the jump state and forced animation. Costs are truncated to
    /// int, so 12.7 becomes 12. The target's animation stays blocked during setup and is unblocked
    /// only at the end, after this character is blocked.
    /// </summary>
    public void Transformation(string forcedAnim, float kiCost, float zeonCost)
    {
        // Swap
        bool isBearer = lvlEnemies.GetBearer() == gameObject;
        PlayerAttributes attSelf = (isBearer ? lvlEnemies.GetBearer() : lvlEnemies.GetErgo()).GetComponent<PlayerAttributes>();
        PlayerAttributes attTarget = (isBearer ? lvlEnemies.GetErgo() : lvlEnemies.GetBearer()).GetComponent<PlayerAttributes>();
        PlayerBehaviour pBehTarget = attTarget.GetComponent<PlayerBehaviour>();
        PlayerAnimationController animSelf = attSelf.GetComponent<PlayerAnimationController>();
        PlayerAnimationController animTarget = attTarget.GetComponent<PlayerAnimationController>();
        animTarget.block = true;
        lvlEnemies.PreEnableChars(!isBearer);

        pBehTarget.CanControl = CanControl;
        attTarget.CopyKi(attSelf);
        attTarget.CopyZeon(attSelf);
        attTarget.bIsInvulnerable = attSelf.bIsInvulnerable;
        attTarget.Confused = attSelf.Confused;
        attTarget.Sealed = attSelf.Sealed;
        attTarget.Poisoned = attSelf.Poisoned;
        StopAllTrails();
        StopAllSparks();
        RemoveCurrSparks();
        StopBreakerEffect();
        pBehTarget.StopAllTrails();
        pBehTarget.StopAllSparks();
        pBehTarget.RemoveCurrSparks();
        pBehTarget.StopBreakerEffect();
        Disolve dis = attTarget.GetComponent<Disolve>();
        if (dis != null)
            dis.Restaurar();
        animTarget.copyJumpState(animSelf, forcedAnim);
        if (kiCost > 0.0f || zeonCost > 0.0f)
            animTarget.ConsumeCosts((int)kiCost, (int)zeonCost);
        // The combo discount is decided by the outgoing character's sphere and applied to the
        // incoming character's next cost.
        if ((isBearer && pData.FindSphere(ImproveSkill.BCombo).IsActive()) ||
            (!isBearer && pData.FindSphere(ImproveSkill.ECombo).IsActive()))
        {
            animTarget.DecreaseNextCost();
        }
        animTarget.TransformationForceState(forcedAnim);
        animTarget.CheckCharged(forcedAnim);
        cam.SetCharacter(attTarget.transform);
        attTarget.SetFace();
        lvlEnemies.UseCharacter(!isBearer);
        TransformationSmoke(true);
        animSelf.block = true;
        animTarget.block = false;
    }

    public void TransformationSmoke(bool useSelf)
    {
        // With useSelf, or in DLC mode, this object's effect settings are used. Otherwise the
        // other character's prefab and offsets are used, still placed relative to this transform.
        PlayerBehaviour pBeh = useSelf || pData.IsDlc ? this : (playerAttr.isTheBearer ? lvlEnemies.GetErgo(): lvlEnemies.GetBearer()).GetComponent<PlayerBehaviour>();
        if (pBeh.transformationEffect != null)
        {
            animController.SpawnEffect(pBeh.transformationEffect, transform.position + transform.TransformDirection(pBeh.transformationEffPos), transform.rotation * pBeh.transformationEffect.transform.rotation * pBeh.transformationEffRot);
        }
    }

    public void RightTrails()
    {
        foreach (Xft.XWeaponTrail xwt in trailsRight)
        {
            xwt.Activate();
        }
    }

    public void BigRightTrails()
    {
        foreach (Xft.XWeaponTrail xwt in trailsRight)
        {
            xwt.Activate();
        }
    }

    public void LeftTrails()
    {
        foreach (Xft.XWeaponTrail xwt in trailsLeft)
        {
            xwt.Activate();
        }
    }

    public void BigLeftTrails()
    {
        foreach (Xft.XWeaponTrail xwt in trailsLeft)
        {
            xwt.Activate();
        }
    }

    public void StopAllTrails()
    {
        foreach (Xft.XWeaponTrail xwt in trailsRight)
        {
            xwt.Deactivate();
        }

        foreach (Xft.XWeaponTrail xwt in trailsLeft)
        {
            xwt.Deactivate();
        }
        if (trailLibro != null)
        {
            trailLibro.Deactivate();
        }
    }

    public void ResetTrails()
    {
        trailLibro.Deactivate();
        trailLibro.Activate();
    }

    public void TrailLibro()
    {
        trailLibro.Activate();
    }

    /// <summary>
    /// The empowered flag picks which set of spark systems starts emitting. StopAllSparks turns off
    /// both sets.
    /// </summary>
    public void RightSparks()
    {
        if (!empowered)
        {
            foreach (ParticleSystem go in sparksRight)
            {
                go.enableEmission = true;
            }
        }
        else
        {
            foreach (ParticleSystem go in empoweredSparksRight)
            {
                go.enableEmission = true;
            }
        }
    }

    public void LeftSparks()
    {
        if (!empowered)
        {
            foreach (ParticleSystem go in sparksLeft)
            {
                go.enableEmission = true;
            }
        }
        else
        {
            foreach (ParticleSystem go in empoweredSparksLeft)
            {
                go.enableEmission = true;
            }
        }
    }

    public void StopAllSparks()
    {
        foreach (ParticleSystem go in sparksRight)
        {
            go.enableEmission = false;
        }
        foreach (ParticleSystem go in empoweredSparksRight)
        {
            go.enableEmission = false;
        }
        foreach (ParticleSystem go in sparksLeft)
        {
            go.enableEmission = false;
        }
        foreach (ParticleSystem go in empoweredSparksLeft)
        {
            go.enableEmission = false;
        }
    }

    /// <summary>
    /// Sets every live particle's remaining lifetime to -1 so it expires on the next update,
    /// instead of waiting for it to fade. One buffer is reused and grown to the largest
    /// maxParticles it meets. Emission itself is not changed here.
    /// </summary>
    public void RemoveCurrSparks()
    {
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[0];
        int numParticlesAlive = 0;

        foreach (ParticleSystem go in sparksRight)
        {
            if (particles.Length < go.maxParticles)
                particles = new ParticleSystem.Particle[go.maxParticles];
            numParticlesAlive = go.GetParticles(particles);
            for (int i = 0; i < numParticlesAlive; i++)
            {
                particles[i].remainingLifetime = -1.0f;
            }
            go.SetParticles(particles, numParticlesAlive);
        }
        foreach (ParticleSystem go in empoweredSparksRight)
        {
            if (particles.Length < go.maxParticles)
                particles = new ParticleSystem.Particle[go.maxParticles];
            numParticlesAlive = go.GetParticles(particles);
            for (int i = 0; i < numParticlesAlive; i++)
            {
                particles[i].remainingLifetime = -1.0f;
            }
            go.SetParticles(particles, numParticlesAlive);
        }
        foreach (ParticleSystem go in sparksLeft)
        {
            if (particles.Length < go.maxParticles)
                particles = new ParticleSystem.Particle[go.maxParticles];
            numParticlesAlive = go.GetParticles(particles);
            for (int i = 0; i < numParticlesAlive; i++)
            {
                particles[i].remainingLifetime = -1.0f;
            }
            go.SetParticles(particles, numParticlesAlive);
        }
        foreach (ParticleSystem go in empoweredSparksLeft)
        {
            if (particles.Length < go.maxParticles)
                particles = new ParticleSystem.Particle[go.maxParticles];
            numParticlesAlive = go.GetParticles(particles);
            for (int i = 0; i < numParticlesAlive; i++)
            {
                particles[i].remainingLifetime = -1.0f;
            }
            go.SetParticles(particles, numParticlesAlive);
        }
    }

    public void ResetCamFollowSpeed()
    {
        cam.DefaultFollowSpeed();
    }

    public void SlowCamFollowSpeed()
    {
        cam.SlowFollowSpeed();
    }

    private void DodgeAlert()
    {
        // The alert shows only in a real save slot, outside New Game Plus, and while the
        // DODGE_ALERT switch is not yet active.
        if (pData.Slot > -1 && pData.IsNewGamePlus == false && !pData.Switchs.IsActive(E_PSwitchs.DODGE_ALERT))
        {
            lvlEnemies.DodgeAlert();
        }
    }

    private void BreakerEffect()
    {
        PlayBreakerEffect();
        // The breaker particles play for 0.7 s and are then stopped by turnOffBreaker.
        StartCoroutine(turnOffBreaker());
    }

    private void PlayBreakerEffect()
    {
        foreach (ParticleSystem go in breakerEffect)
        {
            go.Play();
        }
    }

    private void StopBreakerEffect()
    {
        foreach (ParticleSystem go in breakerEffect)
        {
            go.Stop();
        }
    }

    private IEnumerator turnOffBreaker()
    {
        yield return new WaitForSeconds(0.7f);
        StopBreakerEffect();
    }

    private void ProtectionSeals()
    {
        // In DLC mode the NDefensiveSeal sphere needs level 2 or more. Otherwise the character's armor
        // (protection seals) sphere needs level 1 or more.
        if (pData.FindSphere((pData.IsDlc ? ImproveSkill.NDefensiveSeal : (playerAttr.isTheBearer ? ImproveSkill.BProtectSeals : ImproveSkill.EProtectSeals))).nivel > (pData.IsDlc ? 1 : 0))
            playerAttr.HardHurtArmors();
    }

    /// <summary>
    /// Levels are cumulative. Level 1 grants armor and magic armor, level 2 adds zeon, and level 3
    /// adds the magic attack bonus.
    /// </summary>
    private void AzraelBless()
    {
        LvlImprove impr = pData.FindSphere(ImproveSkill.BAzraelBless);
        if (impr.nivel >= 1)
        {
            playerAttr.PowerUpArmor();
            playerAttr.PowerUpMArmor();
        }
        if (impr.nivel >= 2)
        {
            playerAttr.PowerUpZeon();
        }
        if (impr.nivel >= 3)
        {
            playerAttr.PowerUpMAttackPlus();
        }
    }

    /// <summary>
    /// Level 1 gives life steal and critical chance for 60 s. Level 2 also adds physical damage, ki
    /// regeneration and critical damage for the same time.
    /// </summary>
    private void NamelessBuff()
    {
        LvlImprove impr = pData.FindSphere(ImproveSkill.NBufo);
        if (impr.nivel >= 1)
        {
            pData.LifeStealBuff(3.0f, 60.0f, false);
            pData.CriticalChanceBuff(0.25f, 60.0f, true);
        }
        if (impr.nivel >= 2)
        {
            pData.PhysicalDamageBuff(1.25f, 60.0f);
            pData.KiRegenerationBuff(0.5f, 60.0f);
            pData.CriticalDamageBuff(0.5f, 60.0f);
        }
    }

    private void HealSpell()
    {
        pData.HealEffect(60.0f, 8000);
    }

    /// <summary>
    /// Cumulative like AzraelBless. Level 1 powers up ki and attack, level 2 critical chance and
    /// damage, and level 3 magic attack and the attack bonus.
    /// </summary>
    private void RiseOfPower()
    {
        LvlImprove impr = pData.FindSphere(ImproveSkill.ERisePower);
        if (impr.nivel >= 1)
        {
            playerAttr.PowerUpKi();
            playerAttr.PowerUpAttack();
        }
        if (impr.nivel >= 2)
        {
            playerAttr.PowerUpCrit();
            playerAttr.PowerUpCritDam();
        }
        if (impr.nivel >= 3)
        {
            playerAttr.PowerUpMAttack();
            playerAttr.PowerUpAttackPlus();
        }
    }

    private void ConsumeAllZeon()
    {
        playerAttr.ConsumeZeon(playerAttr.MaxZeon);
    }

    private void ConsumeAllKi()
    {
        playerAttr.ConsumeKi(playerAttr.MaxKi);
    }

    /// <summary>
    /// Tries to pay the ultimate's ki cost: 2500 above sphere level 1, otherwise 3000. Failing ends
    /// the beam. UltimateLoopKi only checks that the amount is available and spends nothing.
    /// </summary>
    private void CheckUltimateKi()
    {
        if (!playerAttr.TryConsumeKi(pData.FindSphere(ImproveSkill.EUltimate).nivel > 1 ? 2500.0f : 3000.0f))
            animController.ActivateAnimCondition("endbeam");
    }

    private void UltimateLoopKi()
    {
        if (!playerAttr.CheckEnoughKi(pData.FindSphere(ImproveSkill.EUltimate).nivel > 1 ? 2500.0f : 3000.0f))
            animController.ActivateAnimCondition("endbeam");
    }

    /// <summary>
    /// If the character was faded by a dodge, it reappears at once and spawns the ground or air
    /// teleport effect according to the dodge style.
    /// </summary>
    private void CheckInvisible()
    {
        if (IsFaded())
        {
            InstantFadeIn();
            if (playerAttr.DodgeStyle(1))
            {
                UseTpEffect();
            }
            else if (playerAttr.DodgeStyle(2))
            {
                UseAirTpEffect();
            }
        }
    }

    public void UseTpEffect()
    {
        animController.SpawnEffect(tpEffect, transform.position + transform.TransformDirection(new Vector3(0, 1.5f, 1f)), transform.rotation * tpEffect.transform.rotation);
    }

    public void UseAirTpEffect()
    {
        animController.SpawnEffect(tpAirEffect, transform.position + transform.TransformDirection(tpAirEffPos), transform.rotation * tpAirEffect.transform.rotation);
    }

    /// <summary>
    /// While FadeState(false) is in effect, every fade request is refused.
    /// </summary>
    protected override bool CanFade(float speed, bool forced)
    {
        if (blockedFade)
            return false;
        return base.CanFade(speed, forced);
    }

    /// <summary>
    /// True only while fading is blocked and the character is currently faded, that is, kept
    /// invisible.
    /// </summary>
    public bool IsHidden()
    {
        return blockedFade && IsFaded();
    }

    public void FadeState(bool b)
    {
        blockedFade = !b;
    }

    /// <summary>
    /// Destroyed buff particles are purged first, so the list does not keep growing across
    /// InstantiateBuffParticles calls.
    /// </summary>
    public override void RemoveOnFade(bool newState)
    {
        foreach (ParticleSystem go in animController.deathStateParticles)
        {
            go.gameObject.SetActive(newState);
        }
        while (buffParticles.Contains(null))
        {
            buffParticles.Remove(null);
        }
        foreach (ParticleSystem go in buffParticles)
        {
            if (go != null)
                go.gameObject.SetActive(newState);
        }
    }

    public bool ExtraRegen()
    {
        return extraRegenEnabled;
    }

    public void ExtraRegenOn()
    {
        extraRegenEnabled = true;
    }

    public void ExtraRegenOff()
    {
        extraRegenEnabled = false;
    }

    public void SetMultiBeam(MultipleBeam multiBeam)
    {
        currMultiBeam = multiBeam;
    }

    /// <summary>
    /// Does nothing when no multi-beam has been registered through SetMultiBeam.
    /// </summary>
    public void AllowNextRay()
    {
        if (currMultiBeam != null)
        {
            currMultiBeam.AllowNextRay();
        }
    }

    public void ShotAllBeams()
    {
        if (currMultiBeam != null)
        {
            currMultiBeam.ReleaseTheBeams();
        }
    }

    private void AddFadeableParticles(Transform instancedGob)
    {
        if (instancedGob != null)
        {
            foreach (ParticleSystem ps in instancedGob.GetComponentsInChildren<ParticleSystem>())
            {
                buffParticles.Add(ps);
            }
        }
    }

    /// <summary>
    /// Prefabs with a parent get their position and rotation passed along with that parent. Prefabs
    /// without one are offset from this transform. All the spawned particle systems are stored so
    /// RemoveOnFade can hide and show them.
    /// </summary>
    private void InstantiateBuffParticles()
    {
        foreach (InstantiableGameObject go in buffParticlePrefabs)
        {
            if (go.parent != null)
            {
                AddFadeableParticles(animController.SpawnEffect(go.gameObject, go.position, go.gameObject.transform.rotation * go.rotation, go.parent));
            }
            else
            {
                AddFadeableParticles(animController.SpawnEffect(go.gameObject, transform.position + go.position, transform.rotation * go.gameObject.transform.rotation * go.rotation));
            }
        }
    }

    protected override void ControlStopped()
    {
        if (animController != null)
            animController.StopSpeed();
    }

}
