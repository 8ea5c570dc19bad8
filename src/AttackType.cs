/// <summary>
/// Names attack kinds 0 to 7; the combined BREAKER kinds come after NONE, which is 4.
/// </summary>
public enum AttackType
{
	SOFT=0,		// 0x00000000
	BREAKER,	// 0x00000001
	HARD,		// 0x00000002
	LAUNCHER,	// 0x00000003
	NONE,		// 0x00000004
	
	BREAKERSOFT,	// 0x00000005
	BREAKERLAUNCHER,// 0x00000006
	ACUMULATIONHIT// 0x00000007
};
