/*
 * The base game's Traditional Chinese texts, index-aligned with AllTexts.stringCode. Those texts
 * are not in the repository, so the table is empty like AllTexts.stringCode.
 */
public partial class TextsTChin {

	public static string[] tchin = new string[0];
}
