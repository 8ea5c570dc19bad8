/*
 * The base game's French texts, index-aligned with AllTexts.stringCode. Those texts are not in the
 * repository, so the table is empty like AllTexts.stringCode.
 */
using UnityEngine;

public class TextsFre : MonoBehaviour {

	public static string[] fre = new string[0];
}
