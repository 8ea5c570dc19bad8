/*
 * The base game's Japanese texts, index-aligned with AllTexts.stringCode. Those texts are not in the
 * repository, so the table is empty like AllTexts.stringCode.
 */
using UnityEngine;

public class TextsJap : MonoBehaviour {

	public static string[] Jap = new string[0];
}
