/*
 * Says how a character faces or steers. The number of Towards (1), None (0) and Against (-1) is
 * used as a factor on the direction to the target, so its sign turns towards or away and None
 * stops; the player's modes come after them.
 */
public enum Movement
{
	Against = -1,
	None = 0,
	Towards = 1,
	Special,
	NoChange,
	Pressed,
	PressNToward,
	PressNClosest,
	PointedPressed,
	PointedPressedClosest,
	TowardsClosest,
	PointedClosest
};
