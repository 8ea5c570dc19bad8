/*
 * A one-shot hint that LevelEnemies adds for each alert. ShowDodge shows the dodge hint as a
 * tutorial text and records DODGE_ALERT so it is not shown again; ShowTransformation shows the
 * transformation hint. The component removes itself once the text is up. On consoles the codes
 * get the "xbone" suffix, as tutorial texts do.
 */
using UnityEngine;

public class DodgeAlerter : MonoBehaviour {

	public string dodgeCode = "dodgealert";
	public string transformationCode = "transformationalert";
	public float duration = 6f;

	public void ShowDodge()
	{
		Show(dodgeCode);
		PersistentData.FindPersistenData().Switchs.Active(E_PSwitchs.DODGE_ALERT);
	}

	public void ShowTransformation()
	{
		Show(transformationCode);
	}

	void Show(string code)
	{
		string consoleCode = PersistentData.FindPersistenData().console > 0 ? "xbone" : string.Empty;
		TextManager.FindTextManager().ShowTutorialText(code + consoleCode, duration);
		Destroy(this);
	}
}
