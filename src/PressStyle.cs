/*
 * Says which phase of a key or button press is asked for: ANY while it is held (the default, 0),
 * DOWN on the frame it goes down, UP on the frame it is released.
 */
public enum PressStyle
{
	ANY = 0,
	DOWN,
	UP
};
