/*
 * DamageInfo.cs's own copies of AttackType, AnimPosition and DamageType, moved here and left out
 * of the build: the callers use the members of AttackType.cs, AnimPosition.cs and DamageType.cs.
 */
public enum AttackType
{
	ALL,
	HARD,
	MEDIUM,
	SOFT,
	SHOOT,
	SPECIAL,
	CRITIC
}
/// <summary>
/// The type of AnimInfo.animPos.
/// </summary>
public enum AnimPosition
{
	BOTH,
	UPPER,
	LOWER
}
public enum DamageType
{
	PHYSICAL,
	HEALING,
	KI,
	HPBURNER,
	DRAIN,
	DEATH,
	ZEON,
	FATIGUE,
}
