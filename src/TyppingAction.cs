/*
 * What a '>' mark does in text written letter by letter: StopUntilInput waits for a key (the
 * default, 0, also used when no config is given), LettersSpeed, Sound and Background take their
 * value from the ActionConfig.
 */
public enum TyppingAction
{
	StopUntilInput = 0,
	LettersSpeed,
	Sound,
	Background
};
