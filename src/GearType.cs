/// <summary>
/// Names gear categories 0 to 3, with All at -1, outside the range of the real categories.
/// </summary>
public enum GearType
{
	All=-1,
	Weapon=0,
	Artifact,
	Consumable,
	Other,
}
