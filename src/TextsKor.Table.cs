/*
 * The base game's Korean texts, index-aligned with AllTexts.stringCode. Those texts are not in the
 * repository, so the table is empty like AllTexts.stringCode.
 */
public partial class TextsKor {

	public static string[] kor = new string[0];
}
