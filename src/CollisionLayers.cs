/// <summary>
/// Gives each collision layer an explicit number from 9 to 24 with no gaps, so reordering the
/// members keeps their values. None is 22, a real number inside that run, not zero or -1.
/// </summary>
public enum CollisionLayers
{	
	Intangible               =       9,       
	Tangible                 =       10,
	Always                   =       11,      
	Player                   =       12,
	TangibleEnemiesWall      =       13,
	AllEnemiesWall           =       14,
	MissileToEnemies         =       15,
	MissileToPlayer          =       16,
	PlayerWall               =       17,
	PlayerIgnoreEnemies      =       18,
	ClosedZone			     =   	 19,
	PlayerIgnoreMissiles	 =       20,
	IgnoreMissiles			 =       21,
	None					 =       22,
	IgnoreCamera			 =       23,
	Ghost					 =       24,
};
