/*
 * Where an enemy teleports next: None (the default, 0) stays put; the others pick a teleport point
 * at random, nearest or farthest to the enemy or to the player, a special one, or another one.
 */
public enum TeleportPlace
{
	None = 0,
	RandomPoint,
	NearestPoint,
	FarestPoint,
	Closest2Player,
	Farest2Player,
	Special,
	Another
};
