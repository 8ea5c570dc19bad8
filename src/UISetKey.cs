/*
 * One keyboard row of the controls menu; keyName names its command. A click starts a rebind,
 * one at a time across all rows: OnGUI waits for a key press, Escape cancels. The key
 * is written in menu form to the row's KeyCode label, taken off any other row showing it, and
 * the bindings are stored. started is the real time the last rebind ended, and -1 while one
 * runs, so menu navigation can ignore the press that set the key. Pad rows (those that also
 * carry TestPadKeys) are left to TestPadKeys.
 */
using UnityEngine;
using System.Collections;

public class UISetKey : MonoBehaviour {

	public static float started = 0f;

	public string keyName = string.Empty;

	private bool reading;
	private bool escapePressed;
	private bool keyRead;
	private KeyCode readKey;

	void OnClick()
	{
		if(started >= 0f && !TestPadKeys.started && GetComponent<TestPadKeys>() == null)
		{
			StartCoroutine(DetectKey());
		}
	}

	void OnGUI()
	{
		if(reading)
		{
			Event e = Event.current;
			// Only presses count, so releasing the key that opened the rebind does not; key events
			// with code 0 only carry a typed character.
			if(e != null && e.type == EventType.KeyDown && (int)e.keyCode != 0)
			{
				if(e.keyCode == KeyCode.Escape)
				{
					escapePressed = true;
				}
				else
				{
					readKey = e.keyCode;
					keyRead = true;
				}
			}
		}
	}

	IEnumerator DetectKey()
	{
		started = -1f;
		UIIntergate intergate = UIIntergate.GetIntergate();
		MenuBack menuBack = transform.parent != null ? transform.parent.GetComponent<MenuBack>() : null;
		if(menuBack != null)
			menuBack.DisableEsc();
		intergate.ShowNewKeyText();
		UICamera.blockControl = true;
		keyRead = false;
		escapePressed = false;
		// The click that started the rebind must not be read as the new key.
		yield return 0;
		reading = true;
		do
		{
			yield return 0;
		}while(!keyRead && !escapePressed);
		reading = false;

		if(!escapePressed)
		{
			string keyText = UIIntergate.GetKeyName(readKey.ToString());
			foreach(GameObject key in intergate.keys)
			{
				if(key != gameObject && intergate.GetUILabel(key, false).text == keyText)
				{
					intergate.GetUILabel(key, false).text = string.Empty;
				}
			}
			intergate.GetUILabel(gameObject, false).text = keyText;
			intergate.StoreKeys();
		}
		intergate.HideText();
		if(menuBack != null)
			menuBack.EnableEsc();
		UICamera.blockControl = false;
		started = Time.realtimeSinceStartup;
	}
}
