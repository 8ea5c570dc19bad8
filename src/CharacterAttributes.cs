/*
 * Base for character health: subclasses supply armor, damage multiplier, buff reduction and bar
 * updates, and this class combines them into damage. ApplyDamage2 checks CanBeDamaged, marks the
 * character hurt, may start the delayed bomb, rolls a critical, subtracts the total, feeds combo
 * and life drain, shows the damage number and checks death. Death is a fraction: the character
 * counts as dead once health over full health reaches deadAt, or when OnDeath or EnvironmentKill
 * sets the flag. Awake must run before any damage, since it records full health and finds
 * PersistentData, BarManager and LevelEnemies.
 */
using UnityEngine;
using System.Collections;

public abstract class CharacterAttributes : MonoBehaviour
{

    [Header("CharacterInfo")]
    /// <summary>
    /// Vida del personaje
    /// </summary>
    public float iHealth;
    /// <summary>
    /// Muerto en %
    /// </summary>
    [Range(0f, 1f)]
    public float deadAt;
    /// <summary>
    /// Si es considerado un jefe.
    /// </summary>
    public bool isBoss = false;
    public float bossDistance;
    /// <summary>
    /// Invulnerable?
    /// </summary>
    private bool isInvul;
    /// <summary>
    /// Si la invulnerabilidad es temporal.
    /// </summary>
    public bool temporalInvulnerability = false;
    /// <summary>
    /// Referencia de coordenadas para spawn de numeritos.
    /// </summary>
    public Transform hitRefPoint;
    /// <summary>
    /// Referencia si hay numero de daño reciente, para combinarlo.
    /// </summary>
    [HideInInspector]
    public UIFloatingNumber currDmgNumber;


    /// <summary>
    /// Persistent Data
    /// </summary>
    protected PersistentData pData;
    /// <summary>
    /// BarManager
    /// </summary>
    protected BarManager barMgr;
    /// <summary>
    /// Referencia al LevelEnemies
    /// </summary>
    protected LevelEnemies lvlEnemies;
    /// <summary>
    /// Vida total
    /// </summary>
    protected float iFullHealth;
    protected float lastHP;
    protected bool bIsDead;
    private bool bIsHurt;
    /// <summary>
    /// True while a delayed bomb is pending, so further bomb hits do not queue extra explosions.
    /// </summary>
    private bool delayingAttack;
    /// <summary>
    /// Set by CheckDeathAfterDamage, telling a damage death apart from OnDeath or EnvironmentKill,
    /// which leave it unchanged.
    /// </summary>
    protected bool diedByDamage;
    
    [HideInInspector]
    public bool suicided;

    /// <summary>
    /// Referencia a la barra de mini hp
    /// </summary>
    [HideInInspector]
    public BarInfo minibarRef;

    public Vector3 hitOffset = Vector3.zero;

    public bool bIsInvulnerable
    {
        get { return isInvul; }
        set { isInvul = value; }
    }

    /// <summary>
    /// Obtiene la animación actual.
    /// </summary>
    /// <returns>The current animation.</returns>
    protected virtual string GetCurrentAnim()
    {
        return string.Empty;
    }

    /// <summary>
    /// Obtiene la última animación.
    /// </summary>
    /// <returns>The last animation.</returns>
    protected virtual string GetLastAnim()
    {
        return string.Empty;
    }

    public bool DeathByDamage
    {
        get { return diedByDamage; }
        set { diedByDamage = value; }
    }

    public bool IsDead
    {
        // With full health 400 and deadAt 0.1, health of 40 or less counts as dead even before
        // bIsDead is set.
        get { return bIsDead || Clamped01Health <= deadAt; }
    }

    public bool IsHurt
    {
        get { return bIsHurt; }
        set { bIsHurt = value; }
    }

    public float Health
    {
        get { return iHealth; }

        set { iHealth = value;
            // The bar is only refreshed while the object is active; an inactive character's bar
            // keeps its old value.
            if (gameObject.activeSelf) {
            UpdateBarValue();
            }
        }
    }

    public float FullHealth
    {
        get { return iFullHealth; }
        set { iFullHealth = value; }
    }

    public float Clamped01Health
    {
        // A plain ratio with no clamping: 200 of 400 gives 0.5.
        get { return iHealth / iFullHealth; }
    }

    public virtual void Awake()
    {
        // Full health is taken from the inspector health here, so any health set before Awake also
        // becomes the maximum.
        iFullHealth = iHealth;
        pData = PersistentData.FindPersistenData();
        barMgr = BarManager.FindBarManager();
        lvlEnemies = LevelEnemies.GetLevelEnemies();
    }

    public void RestoreFullHealth()
    {
        Health = iFullHealth;
    }

    IEnumerator DelayAttack() {
        delayingAttack = true;
        // Eight seconds after the first bomb hit it sends 50 TRUE, HARD damage with bApplyAlways,
        // which passes invulnerability.
        yield return new WaitForSeconds(8f);
        DamageInfo explosion = new DamageInfo();
        explosion.Damage = 50;
        explosion.bApplyAlways = true;
        explosion.damageType = DamageType.TRUE;
        explosion.attackType = AttackType.HARD;
        SendMessage("ApplyDamage", explosion);
        delayingAttack = false;
    }

    public int CalculateTotalDamage(DamageInfo stDamageInfo)
    {
        // Passes 1 as the critical term, so this total uses the damage multiplier plus 1, while
        // ApplyDamage2 passes 0 when there is no critical.
        return CalculateTotalDamage(stDamageInfo, 1.0f);
    }

    public int CalculateTotalDamage(DamageInfo stDamageInfo, float criticalMult)
    {
        bool IsEnemy = !CompareTag("Player");
        // Damage is divided by 100 for reducedDmg against non-Player tags, then scaled by
        // (multiplier + criticalMult), armor and buffs, and truncated. Damage 40, multiplier 1,
        // crit 1.5, armor 0.5, buffs 1 gives 40*2.5*0.5 = 50; with no crit, 20.
        return (int)((stDamageInfo.Damage / (stDamageInfo.reducedDmg && IsEnemy? 100: 1) )
        * (DamageMultiplier(stDamageInfo.damageType, stDamageInfo.messengerMult) + criticalMult) * ArmorReduction(stDamageInfo.damageType) * GetReductionBuffs(stDamageInfo.damageType));
    }

    public bool CanBeDamaged(DamageInfo dmInfo) {
        // False when invulnerable without bApplyAlways, or when health is already 0 or below.
        return !((bIsInvulnerable && !dmInfo.bApplyAlways) || iHealth <= 0);
    }

    public virtual void ApplyDamage2(DamageInfo dmInfo)
    {
        if (!CanBeDamaged(dmInfo))
        {
            return;
        }
        if (!bIsHurt)
        {
            bIsHurt = true;
        }
        if ( dmInfo.delayedBomb && !delayingAttack) {
            StartCoroutine(DelayAttack());
        }

        bool IsEnemy = !CompareTag("Player");
        float satisfiedCriticalChance;
        // TRUE damage never crits; for other types the returned value is added to the damage
        // multiplier.
        if (dmInfo.damageType == DamageType.TRUE)
        {
            satisfiedCriticalChance = 0f;
        }else{
            satisfiedCriticalChance = GetCritMult(dmInfo, IsEnemy);
        }
        int damage = CalculateTotalDamage(dmInfo, satisfiedCriticalChance);
        if (satisfiedCriticalChance > 0)
        {
            CritAction(dmInfo, damage, IsEnemy);
        }
        Health -= damage;
        OnDamageEffect(damage, dmInfo);
        ShowDamage(IsEnemy, dmInfo, damage, satisfiedCriticalChance);
        CheckDeathAfterDamage();
    }
    public void ComboDeathBar(DamageInfo dmInfo) {
        barMgr.ComboDeathBar(dmInfo);
    }

    protected virtual void OnDamageEffect(int dmgReceived, DamageInfo dmInfo)
    {
        if (!suicided)
        {
            // Only positive damage goes to the player's LifeDrain, found through LevelEnemies,
            // whoever was hit; the combo bar gets every amount unless the character suicided.
            if (dmgReceived > 0) {
                lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().LifeDrain(dmgReceived);
            }
            barMgr.Combo(dmgReceived, dmInfo);
        }
    }

    public void CritAction(DamageInfo dmInfo, int totalDamage, bool IsEnemy)
    {
    }

    public void ShowDamage(bool IsEnemy, DamageInfo dmInfo, int totalDamage, float critMult)
    {
        if ((IsEnemy && GameConfig.Instance.showEnemyDamages) || (!IsEnemy && GameConfig.Instance.showPlayerDamages))
        {
            if (!suicided 
            && dmInfo.showsDamage) {
                // Player-tagged characters show damage divided by 100, so 250 shows 2 and anything
                // under 100 shows nothing; the number sits on the weak point, else hitRefPoint,
                // else this transform.
                if ((IsEnemy? totalDamage: totalDamage/100) > 0 && lvlEnemies.EffectsAllowed) {
                        barMgr.ShowDamage(dmInfo.fromWeakPoint != null? dmInfo.fromWeakPoint.transform: hitRefPoint != null? hitRefPoint: transform, hitOffset, IsEnemy ? totalDamage: totalDamage/100, GetColor(IsEnemy, dmInfo.damageType), this, critMult > 0);
                }
            }
        }
    }

    public virtual bool AttackerInDeathState()
    {
        return lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().InDeathState();
    }

    public float GetCritMult(DamageInfo dmInfo, bool IsEnemy)
    {
        // Only non-Player targets roll: a critical happens when Random.value is within the crit
        // chance, plus 0.1 times the nivel of the NThanatCrit sphere when IsDlc is set and
        // AttackerInDeathState holds, and then returns CriticalDamage. Player targets always get
        // lvlEnemies.extraCritMult, which counts as a critical when above zero.
        if (IsEnemy && Random.value <= pData.CriticalChance( pData.usingBearer) + (pData.IsDlc && AttackerInDeathState()? pData.FindSphere(ImproveSkill.NThanatCrit).nivel*0.1f : 0)) {
            return  pData.CriticalDamage(pData.usingBearer);
        }

        return IsEnemy? 0.0f : lvlEnemies.extraCritMult;
    }

	public virtual void CheckDeathAfterDamage()
    {
        // Sets the dead flags once; a suicided character never gets them here.
        if (!bIsDead && !suicided && Clamped01Health <= deadAt)
        {
            bIsDead = true;
            diedByDamage = true;
        }
    }

    private Color GetColor(bool isEnemy, DamageType dmgType)
    {
        if (!isEnemy)
        {
            if (dmgType == DamageType.MAGICAL)
                return new Color(0.58f, 0f, 0.54f);
            else if(dmgType == DamageType.PHYSICAL)
                return new Color(1f, 0.14f, 0.14f);
            else
                return Color.white;
        }
        else {
            if (dmgType == DamageType.MAGICAL)
                return new Color(0f, 0.5f, 1f);
            else if(dmgType == DamageType.PHYSICAL)
                return Color.yellow;
            else
                return Color.white;
        }
    }

    /// <summary>
    /// El daño se calcula a partir de la resistencia del player
    /// </summary>
    /// <param name="dmg">Daño base.</param>
    /// <param name="dmgType">Tipo de daño.</param>
    public void DamageOverTime(int dmg, DamageType dmgType)
    {
        int damage = (int)(dmg * DamageMultiplier(dmgType, 0f) * ArmorReduction(dmgType) * GetReductionBuffs(dmgType));
        // Damage over time cannot kill: if it would bring the ratio to deadAt or below, health
        // becomes the lowest whole value above deadAt, never more than the current health. With
        // full 400, deadAt 0.1, health 50 and 20 damage, 30/400 = 0.075, so health is set to 41.
        if (bIsDead || (iHealth - damage) / iFullHealth > deadAt)
        {
            Health -= damage;
        }else{
            Health = Mathf.Min(iHealth, Mathf.Floor(deadAt * iFullHealth) + 1);
        }
    }

    public void OnDeath()
    {
        Health = 0;
        bIsDead = true;
    }

    public void checkIsDead()
    {
        if (iHealth <= 0)
        {
            OnDeath();
        }
    }
    
    public void EnvironmentKill() {
        // Sets only the flag and leaves health as it is.
        bIsDead = true;
    }	
	
	 public void SetHP(float newHP)
    {
        Health = newHP;
        // Boss bars get the health ratio keyed by BossName.
        if (isBoss)
        {
            barMgr.setBossHP(Clamped01Health, BossName());
        }
    }

    public void RemoveBoss()
    {
        if (isBoss)
        {
            barMgr.RemoveBoss(BossName());
        }
    }
    public void RemoveBossNow()
    {
        if (isBoss && IsCurrentBoss())
        {
            barMgr.RemoveBossNow();
        }
    }
    public bool IsCurrentBoss()
    {
        if (isBoss)
        {
            return barMgr.IsCurrentBoss(BossName());
        }
        return false;
    }
    public void PhoenixDown()
    {
        // Clears only the flag; IsDead stays true while the health ratio is at or below deadAt.
        bIsDead = false;
    }

    /// <summary>
    /// These three factors multiply the damage in CalculateTotalDamage and DamageOverTime.
    /// </summary>
    public abstract float ArmorReduction(DamageType dmgType);

    public abstract float DamageMultiplier(DamageType dmgType, float messengerMult);

    public abstract float GetReductionBuffs(DamageType dmgType);

    public abstract void UpdateBarValue();

    protected virtual string BossName() {
        return name;
    }
}
