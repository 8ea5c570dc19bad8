/*
 * Says which hero can hurt an enemy. Both is 0, so BaalHumanIA's colour state -1 (no colour cycle)
 * casts to Both; Bearer 1 and Ergo 2 follow the numbers of PlayerNames.
 */
public enum PlayableCharacters
{
	Both = 0,
	Bearer = 1,
	Ergo = 2
};
