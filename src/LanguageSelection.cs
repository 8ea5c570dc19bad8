/*
 * Fills an NGUI popup list with the known localization languages and switches the active language
 * whenever the player picks a different entry.
 */
using UnityEngine;

/// <summary>
/// Very simple script that manages the behaviour of the Language selection drop-down list.
/// Attach it to the localization drop-down list in order for it to work.
/// </summary>

[RequireComponent(typeof(UIPopupList))]
[AddComponentMenu("NGUI/Interaction/Language Selection")]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	void Awake ()
	{
		mList = GetComponent<UIPopupList>();
		// Refresh runs in Awake, so the list is already filled before Start attaches the change
		// handler, and setting value here cannot reach that handler.
		Refresh();
	}

	void Start ()
	{
		// UIPopupList.current is the list raising the event, so its value is the language name
		// just picked.
		EventDelegate.Add(mList.onChange, delegate() {Localization.language = UIPopupList.current.value;});
	}

	/// <summary>
	/// Localization list refresh – clears the previous list and re-adds all known languages.
	/// </summary>

	public void Refresh ()
	{
		// Does nothing if Awake hasn't run yet or no languages are known; in that case the
		// existing items stay as they are.
		if (mList != null && Localization.knownLanguages != null)
		{
			mList.Clear();
			
			for (int i = 0, imax = Localization.knownLanguages.Length; i < imax; ++i)
				mList.items.Add(Localization.knownLanguages[i]);

			mList.value = Localization.language;
		}
	}
}
