/*
 * Says how a SwitchTrigger changes its switch: Toggle flips it, Activate raises it to the trigger
 * value, Deactivate turns it off.
 */
public enum SwitchTriggerStyle
{
	Toggle = 0,
	Activate,
	Deactivate
};
