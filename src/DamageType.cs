/// <summary>
/// Numbers damage kinds 0 to 4, with the three TRUE variants after PHYSICAL and MAGICAL.
/// </summary>
public enum DamageType
	{
		PHYSICAL=0,		// 0x00000000
		MAGICAL,		// 0x00000001
		TRUEPHYSICAL,	// 0x00000002
		TRUEMAGICAL,	// 0x00000003
		TRUE,			// 0x00000004
	};
