/*
 * Says whether an animation window still fires when its animation ends before the window's frame:
 * None only on its frame (the default, 0), ForceIfNoHurt unless a hurt animation follows,
 * ForceAlways in every case.
 */
public enum MsgStyle
{
	None = 0,
	ForceIfNoHurt,
	ForceAlways
};
