/*
 * The base game's Italian texts, index-aligned with AllTexts.stringCode. Those texts are not in the
 * repository, so the table is empty like AllTexts.stringCode.
 */
using UnityEngine;

public class TextsIta : MonoBehaviour {

	public static string[] ita = new string[0];
}
