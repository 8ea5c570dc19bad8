/// <summary>
/// Lists the animation condition kinds Bool, Int, ImproveSkill and Loop as 0 to 3.
/// </summary>
public enum AnimCndType
{
	Bool,
	Int,
	ImproveSkill,
	Loop
};
