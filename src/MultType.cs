/*
 * Names the gear bonus that Gear.getMult returns: factors starting at 1 (experience, pickups,
 * armors, regenerations, critical and damage) and additive bonuses starting at 0 (max health,
 * drain, death and potion).
 */
public enum MultType
{
	Exp = 0,
	PickUp,
	PhysicalArmor,
	MagicalArmor,
	KiRegen,
	ZeonRegen,
	HealthRegen,
	Critical,
	CriticalDamage,
	PhysicalDamage,
	MagicalDamage,
	MaxHealth,
	DrainHp,
	DeathGeneration,
	DeathConversion,
	PotionUp,
	DeathDamage
};
