/*
 * The tutorial numbers kept in LevelEnemies.tutorial: 0 means no tutorial is running (1 to 4 are
 * the inventory tutorials that DropPickup starts).
 */
public static class TutorialType
{
	public const int NO_TUTORIAL = 0;
}
