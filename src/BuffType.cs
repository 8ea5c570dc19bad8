/// <summary>
/// Names stat buffs 1 to 10 covering armour, damage, critical, regeneration and life steal, with
/// None at 0.
/// </summary>
public enum BuffType
{
	None=0,
	PhysicalArmor,
	MagicalArmor,
	
	PhysicalDamage,
	MagicalDamage,
	
	CriticalDamage,
	CriticalChance,
	
	HealthRegeneration,
	KiRegeneration,
	ZeonRegeneration,
	
	LifeSteal,
	
};
