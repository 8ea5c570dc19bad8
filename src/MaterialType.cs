/// <summary>
/// Numbers material kinds explicitly: DEFAULT is -1, CLARO 0, OSCURO 1, SPECIAL1 2 and SPECIAL2 3.
/// </summary>
public enum MaterialType
{
	DEFAULT=-1,
	CLARO=0,
	OSCURO=1,
	SPECIAL1=2,
	SPECIAL2=3,
};
