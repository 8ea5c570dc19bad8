/*
 * Names a playable character by number: None 0, the bearer 1, Ergo 2 and the expansion's
 * character, Nameless, 4 (InventoryManager casts those numbers). LillyChan, Jhuon and Dlc are the
 * names PlayerAttributes uses for the same three characters, so they share their numbers.
 */
public enum PlayerNames
{
	None = 0,
	Bearer = 1,
	Ergo = 2,
	Nameless = 4,
	LillyChan = Bearer,
	Jhuon = Ergo,
	Dlc = Nameless
};
