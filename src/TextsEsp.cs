/*
 * The base game's Spanish texts, index-aligned with AllTexts.stringCode. Those texts are not in the
 * repository, so the table is empty like AllTexts.stringCode.
 */
using UnityEngine;

public class TextsEsp : MonoBehaviour {

	public static string[] esp = new string[0];
}
