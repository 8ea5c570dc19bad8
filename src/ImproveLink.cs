/// <summary>
/// VIDA, KI and ZEON are 0 to 2; PHYSIC_DMG is set to 3, matching its implicit value, so MAGIC_DMG
/// is 4 and CRITICAL 5.
/// </summary>
public enum ImproveLink
{
	VIDA=0,
	KI,
	ZEON,
	PHYSIC_DMG=3,
	MAGIC_DMG,
	CRITICAL,
}
