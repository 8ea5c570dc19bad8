/*
 * Balance tables read by difficulty (four entries, one per E_DLevel level; callers read entry
 * (int)dificultyLevel, EASY being 0) and by the number of dead messengers (0 to 5 in the base game, 0 to 3
 * in the expansion). The game's own numbers are not in the repository: the factors are 1 and the
 * added terms 0, so no difficulty or messenger count changes health, damage or recovery.
 */
public static class DifficultyIndexes
{
	// Enemy health factor; EnemyAttributes.SetMaxHP adds the messenger term and scales the base by it.
	public static readonly float[] EnemiesHpModifier = { 1f, 1f, 1f, 1f };
	public static readonly float[] DlcEnemiesHpModifier = { 1f, 1f, 1f, 1f };

	// Factor on the damage the player takes; PlayerAttributes.DamageMultiplier adds the messenger term.
	public static readonly float[] DificultyDamageModifier = { 1f, 1f, 1f, 1f };
	public static readonly float[] DlcDificultyDamageModifier = { 1f, 1f, 1f, 1f };

	// Factor on health, ki and zeon that souls give back.
	public static readonly float[] SoulRecoveryModifier = { 1f, 1f, 1f, 1f };

	// Terms added per dead messenger to enemy health and to the damage the player takes.
	public static readonly float[] DeadMessengersEnemyDefense = { 0f, 0f, 0f, 0f, 0f, 0f };
	public static readonly float[] DLCDeadMessengersEnemyDefense = { 0f, 0f, 0f, 0f };
	public static readonly float[] DeadMessengersEnemyDamage = { 0f, 0f, 0f, 0f, 0f, 0f };
}
