/*
 * Describes one gear entry: a weapon, artifact, consumable or key item, with its stat multipliers,
 * special-effect flags, consumption effects, buffs and shop limits. getMult turns the fields into
 * the factor or bonus asked for by a MultType. The copy constructor gives an independent instance
 * whose buffs are copied one by one. SpecialText and SpecialWithoutNone name the first special
 * flag that is set. CanHaveMore and CanBuyMore check the stack size and shop limits, and the DLC
 * limits are chosen through PersistentData. The static icon helpers add and strip the text prefix
 * for each gear type.
 */
using UnityEngine;

[System.Serializable]
public class Gear
{
    public string name = string.Empty;
    public int id = -1;
    public GearType gearType;
    /// <summary>
    /// These base multipliers default to 1, and getMult adds the flag bonuses on top of them.
    /// </summary>
    public float physicDamage  = 1;
    public float magicDamage   = 1;
    public float critical      = 1;
    public float criticalDmg   = 1;
    /// <summary>
    /// Added directly to the armor factor in getMult, so 0 leaves only the flag bonus.
    /// </summary>
    public float pArmor;
    public float mArmor;
    public bool  soulUp;
    public bool  healthRegen;
    public bool  kiRegen;
    public bool  zeonRegen;
    public bool  resFisica;
    public bool  resMagica;
    public bool  resUp;
    public bool  expUp;
    public bool  maxHpUp;
    public bool  halvesGuts;
    public bool  immuneToAlteredStates;
    public bool  vampiricHp;
    public bool  meleeUp;
    public bool  meleeUpPlus;
    public bool  magicUp;
    public bool  magicUpPlus;
    public bool  atkUp;
    public bool  atkUpPlus;
    public bool  critUp;
    public bool  critUpPlus;
    public bool  deathGeneration;
    public bool  deathConversion;
    public bool  deathDamage;
    public bool  potionUp;
    public float onConsumeHP;
    public float onConsumeKi;
    public float onConsumeZeon;
    public float onConsumeExp;
    public int  onConsumeSouls;
    public bool destroyedOnConsume = true;
    
    public int  consumeSpecial = -1;

    public Buffs[] buffs;

    /// <summary>
    /// This is the price field, and CompareTo includes it.
    /// </summary>
    public int      coste   = 1000;
    public int      amount;
    public int      maxAmount = 99;
    /// <summary>
    /// CanBuyMore treats 0 as sold out. The same value is also the cap compared against
    /// limitedAmountBySwitch.
    /// </summary>
    public int      maxBuyableItems = -1;         //0=SoldOut, -1=noLimit
    /// <summary>
    /// Defaults to 0. In DLC mode without a limiting switch, CanBuyMore therefore returns false
    /// unless this value is changed.
    /// </summary>
    public int      maxBuyableItemsDlc = 0;
    public bool     canBeSold = true;
    public E_PSwitchs limitedAmountBySwitch = E_PSwitchs.PS_NULL;
    public int      tier = 0;
    public bool     keyItem = false;

    public string description = string.Empty;
    public string model = string.Empty;
    public Color[] trailColors;

    public bool resetSkills = false;

    public Gear()
    {
    
    }

    /// <summary>
    /// Each Buffs entry is rebuilt with its own copy constructor, and a null buffs array becomes an
    /// empty one. trailColors is an array, so the copy refers to the same Color array as the
    /// source.
    /// </summary>
    public Gear(Gear refGear)
    {
        id = refGear.id;
        name                = refGear.name;
        gearType            = refGear.gearType;
        physicDamage        = refGear.physicDamage;
        magicDamage         = refGear.magicDamage;
        critical            = refGear.critical;
        criticalDmg         = refGear.criticalDmg;
        pArmor              = refGear.pArmor;
        mArmor              = refGear.mArmor;
        soulUp              = refGear.soulUp;
        healthRegen         = refGear.healthRegen;
        kiRegen             = refGear.kiRegen;
        zeonRegen           = refGear.zeonRegen;
        resFisica           = refGear.resFisica;
        resMagica           = refGear.resMagica;
        resUp               = refGear.resUp;
        expUp               = refGear.expUp;
        maxHpUp             = refGear.maxHpUp;
        halvesGuts          = refGear.halvesGuts;
        immuneToAlteredStates = refGear.immuneToAlteredStates;
        vampiricHp          = refGear.vampiricHp;
        meleeUp             = refGear.meleeUp;
        meleeUpPlus         = refGear.meleeUpPlus;
        magicUp             = refGear.magicUp;
        magicUpPlus         = refGear.magicUpPlus;
        atkUp               = refGear.atkUp;
        atkUpPlus           = refGear.atkUpPlus;
        critUp              = refGear.critUp;
        critUpPlus          = refGear.critUpPlus;
        deathGeneration     = refGear.deathGeneration;
        deathConversion     = refGear.deathConversion;
        deathDamage         = refGear.deathDamage;
        potionUp            = refGear.potionUp;
        onConsumeHP         = refGear.onConsumeHP;
        onConsumeKi         = refGear.onConsumeKi;
        onConsumeZeon       = refGear.onConsumeZeon;
        onConsumeExp        = refGear.onConsumeExp;
        onConsumeSouls      = refGear.onConsumeSouls;
        destroyedOnConsume  = refGear.destroyedOnConsume;
        consumeSpecial      = refGear.consumeSpecial;

        buffs = new Buffs[(refGear.buffs != null) ? refGear.buffs.Length : 0];
        for (int i = 0; i < buffs.Length; i++)
        {
            buffs[i] = new Buffs(refGear.buffs[i]);
        }

        coste               = refGear.coste;
        maxAmount           = refGear.maxAmount;
        maxBuyableItems     = refGear.maxBuyableItems;
        maxBuyableItemsDlc  = refGear.maxBuyableItemsDlc;
        canBeSold           = refGear.canBeSold;
        limitedAmountBySwitch = refGear.limitedAmountBySwitch;
        tier                = refGear.tier;
        keyItem             = refGear.keyItem;
        description         = refGear.description;
        model               = refGear.model;
        trailColors         = refGear.trailColors;
        amount              = refGear.amount;
        resetSkills         = refGear.resetSkills;       
    }

    /// <summary>
    /// Returns true only when every listed field matches. The float stats are compared exactly, so
    /// values that differ by any rounding count as different.
    /// </summary>
    public bool CompareTo(Gear refGear)
    {        
        return (id == refGear.id && name == refGear.name && gearType == refGear.gearType && physicDamage == refGear.physicDamage && magicDamage == refGear.magicDamage && critical == refGear.critical 
                && criticalDmg == refGear.criticalDmg && pArmor == refGear.pArmor && mArmor == refGear.mArmor && soulUp == refGear.soulUp && healthRegen == refGear.healthRegen && kiRegen == refGear.kiRegen 
                && zeonRegen == refGear.zeonRegen && resFisica == refGear.resFisica && resMagica == refGear.resMagica && resUp == refGear.resUp && expUp == refGear.expUp && maxHpUp == refGear.maxHpUp 
                && halvesGuts == refGear.halvesGuts && immuneToAlteredStates == refGear.immuneToAlteredStates && vampiricHp == refGear.vampiricHp && meleeUp == refGear.meleeUp && meleeUpPlus == refGear.meleeUpPlus
                && magicUp == refGear.magicUp && magicUpPlus == refGear.magicUpPlus && atkUp == refGear.atkUp && atkUpPlus == refGear.atkUpPlus && critUp == refGear.critUp && critUpPlus == refGear.critUpPlus 
                && deathGeneration == refGear.deathGeneration && deathConversion == refGear.deathConversion && deathDamage == refGear.deathDamage && potionUp == refGear.potionUp
                && coste == refGear.coste && limitedAmountBySwitch == refGear.limitedAmountBySwitch && tier == refGear.tier && maxBuyableItems == refGear.maxBuyableItems && keyItem == refGear.keyItem && resetSkills == refGear.resetSkills);
    }

    /// <summary>
    /// Armor, regen, pickup and experience return a factor that starts at 1.0. Max health, drain,
    /// death and potion return an additive bonus that starts at 0. Any type not listed here returns
    /// 1.0.
    /// </summary>
    public float getMult(MultType type)
    {
        switch (type)
        {
            case MultType.Exp:              return (expUp)? 1.1f : 1.0f;
            case MultType.PickUp:           return (soulUp)? 1.2f : 1.0f;
            // Example: resFisica with pArmor 0.1 gives 1.15 + 0.1 = 1.25. resUp gives the same
            // 1.15 to both armor types.
            case MultType.PhysicalArmor:    return ((resFisica || resUp)? 1.15f : 1.0f) + pArmor;
            case MultType.MagicalArmor:     return ((resMagica || resUp)? 1.15f : 1.0f) + mArmor;
            case MultType.KiRegen:          return (kiRegen)? 1.2f : 1.0f;
            case MultType.ZeonRegen:        return (zeonRegen)? 1.2f : 1.0f;
            case MultType.HealthRegen:      return (healthRegen)? 1.2f : 1.0f;
            // The plain flag is checked first. If critUp and critUpPlus are both set, only +0.02
            // (and +0.2 for damage) is applied.
            case MultType.Critical:         return critical + ((critUp)?  0.02f :((critUpPlus)? 0.03f : 0.0f));
            case MultType.CriticalDamage:   return criticalDmg + ((critUp)?  0.2f :((critUpPlus)? 0.3f : 0.0f));
            // Example: physicDamage 1 with meleeUpPlus gives 1.1. Adding atkUp drops the result to
            // 1.05, because the plain bonus is checked first.
            case MultType.PhysicalDamage:   return physicDamage + ((meleeUp || atkUp)? 0.05f : ((meleeUpPlus || atkUpPlus)? 0.1f : 0.0f));
            case MultType.MagicalDamage:    return magicDamage + ((magicUp || atkUp)? 0.05f : ((magicUpPlus || atkUpPlus)? 0.1f : 0.0f));
            case MultType.MaxHealth:        return (maxHpUp)? 0.15f : 0.0f;
            case MultType.DrainHp:          return (vampiricHp)? 3.5f : 0.0f;
            case MultType.DeathGeneration:  return (deathGeneration)? 0.25f : 0.0f;
            case MultType.DeathConversion:  return (deathConversion)? 0.125f : 0.0f;
            case MultType.PotionUp:         return (potionUp)? 0.25f : 0.0f;
            case MultType.DeathDamage:      return (deathDamage)? 0.1f : 0.0f;
            default:                        return 1.0f;
        }
    }

    /// <summary>
    /// Returns the special name, or "None" when no flag is set.
    /// </summary>
    public string SpecialText()
    {
        string ret = SpecialWithoutNone();
        if (!string.IsNullOrEmpty(ret))
            return ret;

        return "None";
    }

    /// <summary>
    /// Checks the flags in a fixed order and returns only the first match. A gear with several
    /// flags shows just one of them, and with none it returns an empty string.
    /// </summary>
    public string SpecialWithoutNone()
    {
        if (soulUp) return "Soul Up";
        if (healthRegen) return "Health Regen";
        if (kiRegen) return "Ki Regen";
        // The label depends on whether the current save is in DLC mode, which is read through
        // PersistentData.
        if (zeonRegen) return (PersistentData.FindPersistenData().IsDlc) ? "Thanathos Regen" : "Zeon Regen";
        if (resFisica) return "Res. Fisica";
        if (resMagica) return "Res. Magica";
        if (resUp) return "Res. Up";
        if (expUp) return "Exp. Up";
        if (maxHpUp) return "Max Hp Up";
        if (halvesGuts) return "Halves Guts";
        if (immuneToAlteredStates) return "State Immunity";
        if (vampiricHp) return "Vampiric Attack";        
        if (atkUp) return "Attack Up";
        if (atkUpPlus) return "Attack Up+";
        if (meleeUp) return "Physical Up";
        if (meleeUpPlus) return "Physical Up+";
        if (magicUp) return "Magic Up";
        if (magicUpPlus) return "Magic Up+";
        if (critUp) return "Crit Up";
        if (critUpPlus) return "Crit Up+";
        if (deathGeneration) return "Death Gen. Up";
        if (deathConversion) return "Death Conversion";
        if (potionUp) return "Alchemy";
        if (deathDamage) return "Death Touch";

        return string.Empty;
    }

    /// <summary>
    /// Example: with amount 99 and maxAmount 99 it returns false.
    /// </summary>
    public bool CanHaveMore()
    {
        return amount < maxAmount;
    }

    public bool CanBuyMore()
    {
        PersistentData pData = PersistentData.FindPersistenData();
        if (limitedAmountBySwitch != E_PSwitchs.PS_NULL)
            return !pData.Switchs.GreaterThan(limitedAmountBySwitch, (pData.IsDlc) ? maxBuyableItemsDlc : maxBuyableItems);

        // Without a switch, only a cap of 0 blocks buying. A cap of -1 or any positive value
        // allows it.
        return ((pData.IsDlc ? maxBuyableItemsDlc : maxBuyableItems) != 0);        
    }
    
    /// <summary>
    /// Returns a text prefix with a trailing space. GearType.Other maps to "[key] ", and any other
    /// type gets no prefix.
    /// </summary>
    public static string GetItemIcon(GearType type)
    {
        switch(type)
        {
            case GearType.Weapon:       return "[weapon] ";
            case GearType.Artifact:     return "[artifact] ";
            case GearType.Consumable:   return "[consumable] ";
            case GearType.Other:        return "[key] ";
            default:                    return string.Empty;
        }
    }
    
    /// <summary>
    /// Returns null for a null or empty name. Otherwise it removes every occurrence of each of the
    /// four prefixes, wherever it appears in the string.
    /// </summary>
    public static string RemoveItemIcon(string itemName)
    {
        if(string.IsNullOrEmpty(itemName))
            return null;

        return itemName.Replace("[weapon] ", string.Empty).Replace("[artifact] ", string.Empty).Replace("[consumable] ", string.Empty).Replace("[key] ", string.Empty);
    }
}

/// <summary>
/// A timed effect that a gear entry carries, with its type, multiplier, duration and plus flag.
/// </summary>
[System.Serializable]
public class Buffs
{
    public BuffType buffType;
    public bool     isPlus;
    public float    multValue;
    public float    duration;

    /// <summary>
    /// The defaults are no buff type, a 1.5 multiplier and a 30 second duration.
    /// </summary>
    public Buffs()
    {
        buffType    = BuffType.None;
        multValue   = 1.5f;
        duration    = 30.0f;
        isPlus      = false;
    }

    public Buffs(Buffs refBuff)
    {
        buffType = refBuff.buffType;
        multValue = refBuff.multValue;
        duration = refBuff.duration;
        isPlus = refBuff.isPlus;
    }
}
