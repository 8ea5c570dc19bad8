/// <summary>
/// Numbers animation positions explicitly: None 0, Neutral 1, Combo 2, Air 3.
/// </summary>
public enum AnimPosition
{
	None=0,
	Neutral=1,
	Combo=2,
	Air=3,
};
