/*
 * Says how a persistent switch or achievement value is changed: ForceValue sets it, IncreaseUpTo
 * only raises it to the value, DecreaseUpTo only lowers it to the value.
 */
public enum SwitchTriggerType
{
	ForceValue = 0,
	IncreaseUpTo,
	DecreaseUpTo
};
