/*
 * Sets a label to per-language text each time it is enabled or reloaded. The label's own text
 * serves as the default, and a localized string replaces it only when those languages are
 * available and that string is set.
 */
using UnityEngine;

public class TextByLanguage : MonoBehaviour {
	public UILabel label;
	public string defaultText = string.Empty;
	public string chinesseText = string.Empty;
	public string traditionalChinesseText = string.Empty;
	public string japaneseText = string.Empty;
	public string koreanText = string.Empty;

	void Awake () {
		if (label == null)
			label = GetComponent<UILabel>();
		// The label's starting text is kept as the fallback only if no default was given.
		if (string.IsNullOrEmpty(defaultText))
			defaultText = label.text;
	}
	
	void OnEnable () {
		Reload();
	}

	private string GetText(){
		if (TextsChin.chineseAvailable){
			switch (PersistentData.language){
				case "CHI":
					if (!string.IsNullOrEmpty(chinesseText)){
						return chinesseText;
					}
				break;
				case "JAP":
					if (!string.IsNullOrEmpty(japaneseText)){
						return japaneseText;
					}
				break;
				case "TCH":
					if (!string.IsNullOrEmpty(traditionalChinesseText)){
						return traditionalChinesseText;
					}
				break;
				case "KOR":
					if (!string.IsNullOrEmpty(koreanText)){
						return koreanText;
					}
				break;
			}
		}
		return defaultText;
	}

	/// <summary>
	/// Unknown language codes are ignored, and the new text shows only on the next Reload or
	/// enable.
	/// </summary>
	public void SetLanguage(string lang, string simbol){
		switch (lang){
			case "CHI":
				chinesseText = simbol+string.Empty; //some trash to avoid warnings
			break;
			case "JAP":
				japaneseText = simbol+string.Empty;
			break;
			case "TCH":
				traditionalChinesseText = simbol+string.Empty;
			break;
			case "KOR":
				koreanText = simbol+string.Empty;
			break;
		}
	}

	public void Reload(){
		// Lets Reload run before Awake, for example when it is called on an object that has not
		// been activated yet.
		if (label == null)
			Awake();
		label.text = GetText();
	}
}
