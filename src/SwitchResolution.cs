/*
 * Chooses a render resolution of ShadowResolutionManager's table. Any number from 0 to 10 cast to
 * this type is an index into that table; KeepCurrent, outside it, keeps the current resolution.
 */
public enum SwitchResolution
{
	KeepCurrent = -1
};
