/*
 * When a component fires: when the player uses it (the default, 0, as an InteractArea expects),
 * at Start, when enabled, on a message, when hit, or when the player enters its trigger.
 */
public enum TriggerMode
{
	Use = 0,
	Start,
	Enable,
	Message,
	Hit,
	TriggerEnter
};
