/// <summary>
/// Names what a condition checks: a Switch, which is 0, or an Item, which is 1.
/// </summary>
public enum ConditionType
{
	Switch=0,
	Item
};
