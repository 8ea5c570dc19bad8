/*
 * Keeps one player character's health, Ki and Zeon in step with the HUD bars and with saved data
 * in pData, and turns hits into status effects. Awake loads the maximum and current values, using
 * full values when the level asks for a full reload, and finds the BarManager. Every later change
 * writes through barMgr, so Awake must run before any Add, Consume or Recalculate call. Timed
 * buffs are granted through pData, and Update hides each icon and resets its buff once its timer
 * passes. isTheBearer picks which character's gear, pools and skills are read throughout.
 */
using UnityEngine;
using System.Collections;
using MitaRexCommon;

public class PlayerAttributes : CharacterAttributes
{
    private int iScore;
    public bool bIsInClosedArea;	// cierto cuando esta en una zona donde vuelve a juego
    /// <summary>
    /// Holds a PlayerBehaviour.DodgingStyle value stored as an int; NONE means the character is not
    /// dodging.
    /// </summary>
    private int dodging;

    public Transform handBone;

    public int Score
    {
        get
        {
            return iScore;
        }
        set
        {
            iScore += value;
        }
    }

    //---------- from V1 ---------

    protected float iKiPower, iKiMaxPower;
    protected float iZeon, iZeonMax;

    protected bool bIsMagic;
    public bool Magic { get { return bIsMagic; } }

    protected PlayerAnimationController animController;

    protected bool confused;
    public bool Confused { get { return confused; } set { confused = value; } }

    public bool Sealed { get { return muted; } set { muted = value; } }

    protected bool poisoned;
    public bool Poisoned { get { return poisoned; } set { poisoned = value; } }

    protected bool zeonDrain;
    public bool ZeonDrain { get { return zeonDrain; } set { zeonDrain = value; } }

    protected bool kiDrain;
    public bool KiDrain { get { return kiDrain; } set { kiDrain = value; } }

    protected bool muted;

    protected float dizzyEndsAt = 0.0f;
    protected GameObject dizzyInstance;

    protected float healthPickUp = 1f;
    public float HealthPickUp { get { return healthPickUp; } }

    protected float kiPickUp = 1f;
    public float KiPickUp { get { return kiPickUp; } }
    protected float zeonPickUp = 1f;
    public float ZeonPickUp { get { return zeonPickUp; } }

    public float dizzyReducedWithKey = 0.05f;

    public bool IsDodging { get { return dodging != (int)PlayerBehaviour.DodgingStyle.NONE; } }
    public bool DodgeStyle(int style) { return dodging == style; }
    /// <summary>
    /// The animation layer is refreshed on every change; before Start has set animController the
    /// state is only stored.
    /// </summary>
    public void SetDodge(int dodgeState) { dodging = dodgeState; if (animController != null) { animController.UpdateLayer(); } }


    private float gutsEndsAt = 0.0f;
    private float gutsDuration = 120f;

    private PlayerBehaviour pBehaviour;

    /// <summary>
    /// Picks which of the two characters' data this instance reads: health, Ki and Zeon maxima,
    /// armor, gear and the skills checked on damage.
    /// </summary>
    public bool isTheBearer = true;

	public float MaxKi { get { return iKiMaxPower; } }
    public float KiPower { get { return iKiPower; } }

	public float MaxZeon { get { return iZeonMax; } }
	public float Zeon { get { return iZeon; } }
    public float Clamped01KiPower { get { return KiPower / iKiMaxPower; } }
    public float Clamped01Zeon { get { return Zeon / iZeonMax; } }
    
	/// <summary>
	/// Returns the share of damage that gets through: physical and magical damage are scaled by 1
	/// minus the armor value, and the true types ignore armor.
	/// </summary>
	public override float ArmorReduction(DamageType dmgType) {
		switch (dmgType) {
			case DamageType.PHYSICAL: return 1f - pData.FArmor(isTheBearer);
			case DamageType.MAGICAL: return 1f - pData.MArmor(isTheBearer);
		    case DamageType.TRUEPHYSICAL:
		    case DamageType.TRUEMAGICAL:
		        return 1f;
        }
        return 1f;
	}

	// Reemplaza a ArmorReduction incluyendo unicamente los armor buffs provenientes de las esferas
	public override float GetReductionBuffs(DamageType dmgType) 
	{
		// Armor buffs are stored as multipliers with 1 as neutral, so 2 minus the buff turns them
		// into a damage factor: a 1.3 buff gives 0.7, and an expired buff gives 1.
		switch (dmgType) 
		{
		   case DamageType.PHYSICAL:
		   case DamageType.TRUEPHYSICAL:
			   return 2f - pData.GetFArmorBuff;
           case DamageType.MAGICAL:
		   case DamageType.TRUEMAGICAL:
			   return 2f - pData.GetMArmorBuff;
        }
        return 1f;
	}
	
	// ATAQUE
	public void PowerUpAttack () 
	{
  	    // Arguments are the multiplier, the duration in seconds and the plus flag; plus variants
  	    // grant a stronger multiplier.
  	    pData.PhysicalDamageBuff(1.25f, 30, false); // BUFF DE ESFERA
	}
	public void PowerUpAttackPlus ()
	{
		pData.PhysicalDamageBuff(1.5f, 30, true); // BUFF DE ESFERA
	}
	
	// M·GICO
	public void PowerUpMAttack () 
	{
  	  pData.MagicalDamageBuff(1.25f, 30, false); // BUFF DE ESFERA
	}
	public void PowerUpMAttackPlus()
	{
	    pData.MagicalDamageBuff(1.5f, 30, true); // BUFF DE ESFERA
	}
	
	// DEFENSA
	public void PowerUpArmor () 
	{
 	    pData.PhysicalArmorBuff(1.3f, 30, false); // BUFF DE ESFERA
	}
	public void PowerUpMArmor () 
	{
 	    pData.MagicalArmorBuff(1.3f, 30, false); // BUFF DE ESFERA
	}

    public void DodgeArmors()
    {
        // Short armor bonus of 1.5 seconds granted around a dodge, separate from the 30 second
        // sphere buffs.
        pData.PhysicalArmorBuff(1.3f, 1.5f, false);
        pData.MagicalArmorBuff(1.3f, 1.5f, false);
    }

    public void DodgeDamages()
    {
        pData.PhysicalDamageBuff(1.5f, 1.5f, false);
        pData.MagicalDamageBuff(1.5f, 1.5f, false);
    }

    public void HardHurtArmors()
    {
        pData.PhysicalArmorBuff(1.3f, 2.5f, false);
        pData.MagicalArmorBuff(1.3f, 2.5f, false);
    }
	
	// CRITICO
	public void PowerUpCrit () {
  	  pData.CriticalChanceBuff(0.15f, 30, false); // BUFF DE ESFERA
	}
	
	public void PowerUpCritPlus () {
  	  pData.CriticalChanceBuff(0.25f, 30, true); // BUFF DE ESFERA
	}
	
	public void PowerUpCritDam () {
  	  pData.CriticalDamageBuff(0.5f, 30, false); // BUFF DE ESFERA
	}
	
	// REGEN VIDA
	public void PowerUpLife () {
  	  pData.HealthRegenerationBuff(0.4f, 20, false); // BUFF DE ESFERA
	}
	
	// KI
	public void PowerUpKi () {
  	  pData.KiRegenerationBuff(0.5f, 30, false); // BUFF DE ESFERA
	}
	
	// ZEON
	public void PowerUpZeon () {
  	  pData.ZeonRegenerationBuff(0.5f, 30, false); // BUFF DE ESFERA
	}

	// VIDA ROBADA
	public void LifeSteal () {
  	  pData.LifeStealBuff(3f, 30, false); // BUFF DE ESFERA
	}
	
	/// <summary>
	/// Polls every frame and restores each expired buff to its neutral value: 1 for the
	/// multiplicative armor and damage buffs, 0 for the additive crit, regen and life steal buffs.
	/// The neutral check skips buffs that are not active, and the icon timer is treated as the
	/// buff's expiry time.
	/// </summary>
	void Update()
	{
		// Perdida del buff en caso de ser necesario
		if(pData.GetFArmorBuff != 1f && barMgr.GetIconTimer(BarManager.IconTypes.PDef) < Time.time) 
		{
			// Ocultar ˇcono y reducir a su mÝnimo
			barMgr.ShowIcon(BarManager.IconTypes.PDef, false, false);
			pData.GetFArmorBuff = 1f;
		}
		if(pData.GetMArmorBuff != 1f && barMgr.GetIconTimer(BarManager.IconTypes.MDef) < Time.time)
		{
			// Ocultar ˇcono y reducir a su mÝnimo
			barMgr.ShowIcon(BarManager.IconTypes.MDef, false, false);
			pData.GetMArmorBuff = 1f;
		}
		if(pData.GetFDamageBuff != 1f && barMgr.GetIconTimer(BarManager.IconTypes.PDmg) < Time.time)
		{
			// Ocultar ˇcono y reducir a su mÝnimo
			barMgr.ShowIcon(BarManager.IconTypes.PDmg, false, false);
			pData.GetFDamageBuff = 1f;
		}
		if(pData.GetMDamageBuff != 1f && barMgr.GetIconTimer(BarManager.IconTypes.MDmg) < Time.time)
		{
			// Ocultar ˇcono y reducir a su mÝnimo
			barMgr.ShowIcon(BarManager.IconTypes.MDmg, false, false);
			pData.GetMDamageBuff = 1f;
		}
		if(pData.GetCritDmgBuff != 0f && barMgr.GetIconTimer(BarManager.IconTypes.CritDmg) < Time.time)
		{
			// Ocultar ˇcono y reducir a su mÝnimo
			barMgr.ShowIcon(BarManager.IconTypes.CritDmg, false, false);
			pData.GetCritDmgBuff = 0f;
		}
		if(pData.GetCritChanceBuff != 0f && barMgr.GetIconTimer(BarManager.IconTypes.CritChance) < Time.time)
		{
			// Ocultar ˇcono y reducir a su mÝnimo
			barMgr.ShowIcon(BarManager.IconTypes.CritChance, false, false);
			pData.GetCritChanceBuff = 0f;
		}
		if(pData.GetHealthRegenBuff != 0f && barMgr.GetIconTimer(BarManager.IconTypes.LifeRegen) < Time.time)
		{
			// Ocultar ˇcono y reducir a su mÝnimo
			barMgr.ShowIcon(BarManager.IconTypes.LifeRegen, false, false);
			pData.GetHealthRegenBuff = 0f;
		}
		if(pData.GetKiRegenBuff != 0f && barMgr.GetIconTimer(BarManager.IconTypes.KiRegen) < Time.time)
		{
			// Ocultar ˇcono y reducir a su mÝnimo
			barMgr.ShowIcon(BarManager.IconTypes.KiRegen, false, false);
			pData.GetKiRegenBuff = 0f;
		}
		if(pData.GetZeonRegenBuff != 0f && barMgr.GetIconTimer(BarManager.IconTypes.ZeonRegen) < Time.time)
		{
			// Ocultar ˇcono y reducir a su mÝnimo
			barMgr.ShowIcon(BarManager.IconTypes.ZeonRegen, false, false);
			pData.GetZeonRegenBuff = 0f;
		}
		if(pData.GetLifeStealBuff != 0f && barMgr.GetIconTimer(BarManager.IconTypes.LifeSteal) < Time.time)
		{
			// Ocultar ˇcono y reducir a su mÝnimo
			barMgr.ShowIcon(BarManager.IconTypes.LifeSteal, false, false);
			pData.GetLifeStealBuff = 0f;
		}
		
	    // Once the survival skill's cooldown icon expires, gutsEndsAt is reset to 0 so
	    // CheckDeathAfterDamage can fire again.
	    if (gutsEndsAt > 0f && barMgr.GetIconTimer(BarManager.IconTypes.GutsDebuf) < Time.time)
	    {
	        barMgr.ShowIcon(BarManager.IconTypes.GutsDebuf, false, false);
	        gutsEndsAt = 0f;
	    }
	}

	public override float DamageMultiplier(DamageType dmgType, float messengerMult)
	{
	    // Damage taken is the difficulty entry plus a messenger term. The table is indexed by
	    // dificultyLevel, so EASY (0) reads entry 0. A positive messengerMult such as 0.5
	    // is added as given; 0 or less uses the entry for the current dead-messenger count
	    // instead.
	    float[] damageMultipliers = pData.IsDlc
	        ? DifficultyIndexes.DlcDificultyDamageModifier
	        : DifficultyIndexes.DificultyDamageModifier;
        
        return damageMultipliers[(int)PersistentData.dificultyLevel]
	                + (messengerMult > 0 ? messengerMult : DifficultyIndexes.DeadMessengersEnemyDamage[pData.DeadMessengers()]);
	}

    public override bool AttackerInDeathState()
    {
        return false;
	}
	
	public bool InDeathState() {
		// The null check covers calls made before Start has cached the animation controller.
		return animController != null && (animController.IsAnimCondition("deathskill") || animController.IsAnimCondition("deathstate"));
	}

    public override void Awake()
    {
        base.Awake();
        pBehaviour = GetComponent<PlayerBehaviour>();

        bIsInClosedArea = false;    // por defecto no ha de afectar
        bIsMagic = false;

        // With reloadFullHP set, health, Ki and Zeon start full instead of at the saved values.
        bool reload = lvlEnemies != null && lvlEnemies.reloadFullHP;

        iKiMaxPower = pData.GetKi(isTheBearer);
        iKiPower = reload ? iKiMaxPower : pData.GetCurrKi();

        iZeonMax = pData.GetZeon(isTheBearer);
        iZeon = reload ? iZeonMax : pData.GetCurrZeon();

        // The bar manager must be found before RecalculateMaxHealth, which writes the health bar,
        // and FullHealth must be set before Health is assigned from it.
        barMgr = BarManager.FindBarManager();
        RecalculateMaxHealth();
        Health = reload ? FullHealth : pData.GetCurrHealth(isTheBearer);        
	}

	public void RecalculateMaxHealth()
	{    
        // DLC play always reads the Dlc character; otherwise isTheBearer chooses between the two
        // named characters. Cheats multiply the maximum by 100.
        FullHealth = pData.GetHealth(pData.IsDlc ? PlayerNames.Dlc : isTheBearer ? PlayerNames.LillyChan : PlayerNames.Jhuon)
            * (pData.cheatsActive ? 100 : 1);

	    // Inactive duplicates skip the bar so that only the visible character drives the HUD.
	    if (gameObject.activeSelf) {
	        barMgr.setHP(Clamped01Health);
	    }
    }

    public void reloadSpheres()
    {
    }

    public void Start()
    {
        animController = GetComponent<PlayerAnimationController>();

        reloadSpheres();

        //si no es el refCharacter escondelo
         if (lvlEnemies.PlayerGObj != gameObject && Application.loadedLevelName!= "Loading")
             gameObject.SetActive(false);
    }

    public void AddHealth(float iPoints)
    {
        AddHealth(iPoints, true);
    }

    public void AddHealth(float iPoints, bool updateBar)
    {
        // Only caps at FullHealth; for example, Health 90 of 100 plus 25 gives 100.
        if ((Health + iPoints) <= FullHealth)
            Health += iPoints;
        else
            Health = FullHealth;

        if (updateBar)
        {
            barMgr.setHP(Clamped01Health);
        }
    }

	public void LifeDrain(float damage) {
		// The drain multiplier is the sphere life-steal buff plus every equipped gear's DrainHp
		// value, and empty gear slots are skipped. With a buff of 3 and one gear at 0.5, 10 damage
		// heals 35.
		float drainMult = pData.GetLifeStealBuff;
	    int[] lilly = pData.GetGear(isTheBearer);
        for (int i = 0; i < lilly.Length; i++)
	    {
	        Gear g = pData.getGear(lilly[i]);
            if (g == null)
	            continue;
	        float gearDrainMult = g.getMult(MultType.DrainHp);
	        drainMult += gearDrainMult;
	    }
		AddHealth(damage * drainMult);
	}
    
	public void usePotion(Potion p) {
		lvlEnemies.usePotion(p);
	}
	
	IEnumerator DizzyCoro() {
		animController.SetConditionState("dizzy", true);
		
		// Holds the dizzy animation condition until dizzyEndsAt passes or the condition is cleared
		// elsewhere, then clears it.
		while (Time.time < dizzyEndsAt && animController.IsAnimCondition("dizzy"))
			yield return 0;
		
		animController.SetConditionState("dizzy", false);
	}
	
	public void ReduceDizzy() {
		// Each call shortens dizziness by dizzyReducedWithKey, but only while the dizzy animation
		// is actually playing. The bearer checks the "dizzy" state and the other character checks
		// "dizzyloop". At 0.05 per call, 20 presses cut one second.
		if (isTheBearer ? animController.isInState("dizzy") : animController.isInState("dizzyloop")) {
			dizzyEndsAt -= dizzyReducedWithKey;
		}	
	}
	
	public void ShowDizzy() {
		barMgr.ShowDizzy(true);
	}
	
	public bool InDizzy() {
		return dizzyEndsAt > Time.time;
	}
	
	public void RemoveDizzy() {
		HideDizzy();
		dizzyEndsAt = 0;
		// The coroutine is stopped by name, which only reaches coroutines that were started by
		// name, as ApplyDamage2 does.
		StopCoroutine("DizzyCoro");
		animController.SetConditionState("dizzy", false);
	}

    public void HideDizzy()
    {
        barMgr.ShowDizzy(false);
    }

	public bool ImmuneToAlteredStates
	{
		get
		{
	        // True as soon as any equipped gear has the immunity flag; empty slots are skipped.
	        int[] lilly = pData.GetGear(isTheBearer);
            for (int i = 0; i < lilly.Length; i++)
            {
                Gear g = pData.getGear(lilly[i]);
                if (g == null || !g.immuneToAlteredStates)
                    continue;
                return true;
		    }
            return false;
		}
	}
	
	public override void ApplyDamage2(DamageInfo stDamageInfo) {
		// Damage is applied first; status effects follow only when no equipped gear grants
		// immunity.
		base.ApplyDamage2(stDamageInfo);
        if (ImmuneToAlteredStates)
            return;
		
		if (stDamageInfo.confuses) {
	        // Each effect runs as a coroutine on lvlEnemies. Stopping it before starting it again
	        // restarts its duration on every new hit instead of stacking copies.
	        lvlEnemies.StopCoroutine("ConfusionCoroutine");
			lvlEnemies.StartCoroutine("ConfusionCoroutine");
		}
		if (stDamageInfo.hpPoison) {
            lvlEnemies.StopCoroutine("HPPoisonCoro");
		    lvlEnemies.StartCoroutine("HPPoisonCoro");
		}
		if (stDamageInfo.kiPoison) {
            lvlEnemies.StopCoroutine("KiPoisonCoro");
            lvlEnemies.StartCoroutine("KiPoisonCoro");
        }
		if (stDamageInfo.zeonPoison) {
            lvlEnemies.StopCoroutine("ZeonPoisonCoro");
            lvlEnemies.StartCoroutine("ZeonPoisonCoro");
        }
		if (stDamageInfo.seals) {
			lvlEnemies.StopCoroutine("SealedCoroutine");
			lvlEnemies.StartCoroutine("SealedCoroutine");
		}
		// DLC play has no dizziness. Otherwise every hit clears current dizziness, and a hit with
		// a dizzy value above 0 on a living character starts a new period of that many seconds.
		if (pData.IsDlc) return;
		RemoveDizzy();
		if (stDamageInfo.dizzy > 0 && !IsDead) {
			dizzyEndsAt = Time.time + stDamageInfo.dizzy;
			if (!animController.IsAnimCondition("dizzy"))
				StartCoroutine("DizzyCoro");
        }
    }

    private bool GearHalvesGuts()
    {
        // Always reads the bearer's gear, whatever isTheBearer is set to.
        for (int i = 0; i < pData.GetGear(true).Length; i++)
        {
            var gear = pData.getGear(pData.GetGear(true)[i]);
            if (gear == null)
                continue;
            if (gear.halvesGuts)
                return true;
        }

        return false;
    }

    public override void CheckDeathAfterDamage()
	{
        if (!bIsDead && iHealth <= 0 && !suicided)
        {
            // Survival skill: in DLC play, with the NGuts sphere learned and the cooldown over, a
            // killing blow leaves 1 health instead. It then starts a 120 second cooldown, or 60
            // seconds with halving gear, and shows it as the GutsDebuf icon.
            if (pData.IsDlc && Time.time > gutsEndsAt && pData.FindSphere(ImproveSkill.NGuts).nivel > 0)
            {
                gutsEndsAt = Time.time + (GearHalvesGuts() ? gutsDuration / 2f : gutsDuration);
                Health = 1f;
                barMgr.SetIconTimer(BarManager.IconTypes.GutsDebuf, GearHalvesGuts() ? gutsDuration / 2f : gutsDuration);
                barMgr.ShowIcon(BarManager.IconTypes.GutsDebuf, false, true);
            }
            else
            {
                bIsDead = true;
                diedByDamage = true;
            }
		}
	}

    protected override void OnDamageEffect(int dmgReceived, DamageInfo dmInfo)
    {
        // Skills turn 80% of damage taken into a pool: 50 damage grants 40 Ki or 40 Zeon. Outside
        // DLC play, Zeon and Ki are checked separately, and both can trigger from one hit.
        if (pData.IsDlc)
        {
            if (pData.FindSphere(ImproveSkill.NDefensiveSeal).nivel > 0)
            {
                AddKi(dmgReceived * 0.8f);
            }
        }
        else
        {
            if (pData.FindSphere(isTheBearer ? ImproveSkill.LNZeonDamaged : ImproveSkill.JHDZeonDamaged).nivel > 0)
            {
                AddZeon(dmgReceived * 0.8f);
            }
            if (pData.FindSphere(isTheBearer ? ImproveSkill.LNKiDash : ImproveSkill.JHDKiDamaged).nivel > 0)
            {
                AddKi(dmgReceived * 0.8f);
            }
        }
        
        if (pBehaviour.OnHitAllowed(dmInfo, pBehaviour.WeakSpotHit(dmInfo)))
        {
            // The combo bar receives the hit as a fraction of maximum health, and only for hits
            // PlayerBehaviour allows to react.
            barMgr.ComboDamaged(dmgReceived / iFullHealth, dmInfo);
        }
    }

	public void CopyHP(PlayerAttributes refAttr)
	{
		// Copies current and maximum health from another instance without refreshing the bar.
		Health = refAttr.Health;
		iFullHealth = refAttr.iFullHealth;
	}

    public void SetFace()
    {
        if (barMgr == null)
        {
            // Awake runs again when the bar manager is missing, which also reloads health, Ki and
            // Zeon from pData.
            Awake();
        }
        barMgr.SetFace(isTheBearer);
    }

    public void AddKi(float iPoints)
    {
        // Clamps the result to the range from 0 to MaxKi: Ki 90 of 100 plus 25 gives 100, and
        // minus 120 gives 0.
        if ((iKiPower + iPoints) < 0)
            iKiPower = 0;
        else if ((iKiPower + iPoints) <= iKiMaxPower)
            iKiPower += iPoints;
        else
            iKiPower = iKiMaxPower;

        barMgr.setKi(Clamped01KiPower);
    }

	public void CopyKi(PlayerAttributes refAttr)
	{
		// Copies the values without refreshing the Ki bar.
		iKiPower = refAttr.iKiPower;
		iKiMaxPower = refAttr.iKiMaxPower;
	}
	
	public void AddDeath(float iPoints, bool useSkillMult)
	{
	    // Each point grants 10 Zeon, or with the skill multiplier 10 plus 4 per NZeonRegen level,
	    // counting at most two levels. At level 3 the multiplier is 18, so 2 points give 36 Zeon.
	    float deathMult = useSkillMult ? 10f + Mathf.Min(pData.FindSphere(ImproveSkill.NZeonRegen).nivel, 2) * 4f : 10f;
		AddZeon(iPoints * deathMult);
	}
	
	public void AddDeathOnAttack(float amount, bool useSkillMult)
	{
		// Starts at 1 and adds every equipped gear's DeathGeneration value before the skill
		// multiplier is applied.
		float deathMult = 1f;
		int[] lilly = pData.GetGear(isTheBearer);
        for (int i = 0; i < lilly.Length; i++)
        {
            Gear g = pData.getGear(lilly[i]);
            if (g == null)
                continue;
	        deathMult += g.getMult(MultType.DeathGeneration);
	    }
		AddDeath(amount * deathMult, useSkillMult);
	}

    /// <summary>
    /// Clamped to the range from 0 to MaxZeon, like AddKi.
    /// </summary>
    public void AddZeon(float iPoints)
    {
        if ((iZeon + iPoints) < 0)
            iZeon = 0;
        else if ((iZeon + iPoints) <= iZeonMax)
            iZeon += iPoints;
        else
            iZeon = iZeonMax;

        barMgr.setZeon(Clamped01Zeon);
    }

	public void CopyZeon(PlayerAttributes refAttr)
	{
        iZeon = refAttr.iZeon;
        iZeonMax = refAttr.iZeonMax;
    }

    public float ConsumeKi(float iPoints)
    {
        // Returns the amount actually removed. When the request reaches or exceeds the current Ki,
        // all of it is drained; Ki 30 with a request of 50 returns 30.
        if (iKiPower > iPoints)
        {
            iKiPower -= iPoints;
            barMgr.setKi(Clamped01KiPower);
        }
        else
        {
            iPoints = iKiPower;
            iKiPower = 0;
            barMgr.setKi(Clamped01KiPower);
        }
        return iPoints;
    }
        
    public bool TryConsumeKi(float iPoints)
    {
        // All or nothing: Ki changes only when the full amount is available.
        if (iKiPower >= iPoints)
        {
            iKiPower -= iPoints;
            barMgr.setKi(Clamped01KiPower);
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool CheckEnoughKi(float iPoints)
    {
        return iKiPower >= iPoints;
    }

    public void zeroKi()
    {
        // Sets Ki to 0 directly, unlike zeroZeon, which goes through ConsumeZeon.
        iKiPower = 0;
        barMgr.setKi(Clamped01KiPower);
    }

    public void RestoreFullKi()
    {
        iKiPower = iKiMaxPower;
        barMgr.setKi(Clamped01KiPower);
    }

    void ConvertDeathToHealth(float amount)
    {
        // DLC only: spent Zeon heals amount times the sum of the equipped gear's DeathConversion
        // values, and nothing happens when that sum is 0.
        if (pData.IsDlc)
        {
            float convMult = 0;
            int[] lilly = pData.GetGear(isTheBearer);
            for (int i = 0; i < lilly.Length; i++)
            {
                Gear g = pData.getGear(lilly[i]);
                if(g != null)
                    convMult += g.getMult(MultType.DeathConversion);
            }
            if (convMult > 0)
            {
                AddHealth(amount*convMult);
            }
        }
    }

    public float ConsumeZeon(float iPoints)
    {
        // As with Ki, the return value is what was really spent, and only that amount is converted
        // to health.
        if (iZeon > iPoints)
        {
            iZeon -= iPoints;
            ConvertDeathToHealth(iPoints);
        }
        else
        {
            iPoints = iZeon;
            ConvertDeathToHealth(iPoints);
            iZeon = 0;
        }

        barMgr.setZeon(Clamped01Zeon);

        return iPoints;
    }

    public bool TryConsumeZeon(float fPoints)
    {
        // All or nothing; the conversion to health runs only when the spend succeeds.
        if (iZeon >= fPoints)
        {
            iZeon -= fPoints;
            ConvertDeathToHealth(fPoints);

            barMgr.setZeon(Clamped01Zeon);

            return true;
        }
        else
        {
            return false;
        }
    }

    public bool CheckEnoughZeon(int iPoints)
    {
        return iZeon >= iPoints;
    }

    public void zeroZeon()
    {
        // Emptying Zeon through ConsumeZeon also applies the health conversion to the amount
        // removed.
        ConsumeZeon(iZeonMax);
    }

    public void RestoreFullZeon()
    {
        iZeon = iZeonMax;
        barMgr.setZeon(Clamped01Zeon);
    }

    void Reset()
    {
        // Unity calls Reset when the component is added or reset in the editor, and it tags the
        // object as the player.
        gameObject.tag = "Player";
    }	
	
	public void PlaySound(AudioClip sound, float volume, float pitch) {
		animController.PlaySound(sound, volume, pitch);
	}

	public bool InAlteredState() {
		// Combines the status flags, the dizzy timer, the level's inverted camera and the gear
		// immunity into one check.
		return Confused || Sealed || Poisoned || KiDrain || ZeonDrain
            || Time.time < dizzyEndsAt || lvlEnemies.InvertedCam || ImmuneToAlteredStates;
	}

    public override void UpdateBarValue()
    {
        barMgr.setHP(Clamped01Health);
    }
}
