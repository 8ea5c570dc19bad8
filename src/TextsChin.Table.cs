/*
 * The base game's Simplified Chinese texts, index-aligned with AllTexts.stringCode, and whether
 * Chinese texts exist. Those texts are not in the repository, so the table is empty and
 * chineseAvailable is false.
 */
public partial class TextsChin {

	public static string[] Chin = new string[0];

	public static bool chineseAvailable = false;
}
