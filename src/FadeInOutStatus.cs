/// <summary>
/// Lists fade modes In, Out and InOut at 0 to 2, then their AfterCollision forms at 3 to 6.
/// </summary>
public enum FadeInOutStatus
{
	In=0,
	Out,
	InOut,
	
	In_OutAfterCollision,
	InAfterCollision,
	OutAfterCollision,
	InOutAfterCollision
};
