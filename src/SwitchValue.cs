/*
 * The comparison a switch condition makes between a stored value and a wanted one; Module asks
 * whether the first divides evenly by the second. Equal is the default, 0.
 */
public enum SwitchValue
{
	Equal = 0,
	Different,
	GreaterThan,
	GreaterOrEqual,
	LesserOrEqual,
	Module
};
