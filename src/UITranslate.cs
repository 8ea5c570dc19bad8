/*
 * Shows the translation of textCode on this object's UILabel. The code defaults to the label's
 * own text, and Translate runs at start and again whenever the language changes.
 */
using UnityEngine;

public class UITranslate : MonoBehaviour {

	public string textCode = string.Empty;

	private UILabel label;

	void Start()
	{
		Translate();
	}

	public void Translate()
	{
		if(label == null)
		{
			label = GetComponent<UILabel>();
			if(label != null && string.IsNullOrEmpty(textCode))
			{
				textCode = label.text;
			}
		}
		if(label != null)
		{
			label.text = TextManager.Translate(textCode);
		}
	}
}
