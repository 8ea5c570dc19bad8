/*
 * The text codes of the base game's texts, index-aligned with the language tables (TextsEng.eng,
 * TextsEsp.esp, ...). The base game's texts are not in the repository, so the table is empty and
 * TextManager.Translate finds codes only in the expansion's table, DlcTexts.stringCode.
 */
using UnityEngine;

public class AllTexts : MonoBehaviour {

	public static string[] stringCode = new string[0];
}
