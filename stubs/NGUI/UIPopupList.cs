/* Small working replacement of NGUI: UIPopupList, a drop-down list that holds its items and its
 * value and draws nothing. A change of value (while postMessagesEnabled) sets UIPopupList.current,
 * runs onChange and sends functionName with the value to eventReceiver. A click opens the list
 * (one list is open at a time); while open, the up and down keys move the highlight, a click
 * picks the highlighted item and closes it, Escape closes it unless selfManagement is set. */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour {
	/// <summary>The list that last opened or changed.</summary>
	public static UIPopupList current;
	static UIPopupList mOpen;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public GameObject eventReceiver;
	public string functionName = "OnSelectionChange";
	/// <summary>Label showing the value (localized), when set.</summary>
	public UILabel textLabel;
	public string defaultValue;
	/// <summary>When false, a change of value is not announced.</summary>
	public bool postMessagesEnabled = true;
	/// <summary>Tells the script that closes the list on Escape not to announce the value.</summary>
	public bool ignoreNotifyOnEsc;
	/// <summary>Set when another script closes the list on Escape, so the list does not close itself.</summary>
	public bool selfManagement;

	string mSelected;
	[NonSerialized] int mHighlight = -1;

	public static bool isOpen {
		get { return mOpen != null; }
	}

	public string value {
		get { return mSelected; }
		set {
			if (mSelected == value)
				return;
			mSelected = value;
			mHighlight = index;
			Translate();
			if (postMessagesEnabled)
				Notify();
		}
	}

	/// <summary>Position of the value among the items, -1 when it is none of them.</summary>
	public int index {
		get { return items.IndexOf(mSelected); }
	}

	public void Clear() {
		items.Clear();
	}

	public void AddItem(string text) {
		items.Add(text);
	}

	public void RemoveItemAt(int i) {
		items.RemoveAt(i);
	}

	/// <summary>Announces the current value, as a change does.</summary>
	public void CloseNotify() {
		Notify();
	}

	/// <summary>Puts the highlight back on the current value.</summary>
	public void CancelHighlight() {
		mHighlight = index;
	}

	public void CloseSelf() {
		if (mOpen == this)
			mOpen = null;
	}

	/// <summary>Shows the value again in the label, in the current language.</summary>
	public void Translate() {
		if (textLabel != null)
			textLabel.text = Localization.Get(mSelected);
	}

	void Notify() {
		current = this;
		EventDelegate.Execute(onChange);
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, mSelected, SendMessageOptions.DontRequireReceiver);
	}

	void OnClick() {
		if (!enabled)
			return;
		if (mOpen == this) {
			if (mHighlight >= 0 && mHighlight < items.Count)
				value = items[mHighlight];
			CloseSelf();
		} else {
			mOpen = this;
			current = this;
			mHighlight = index;
		}
	}

	void OnKey(KeyCode key) {
		if (mOpen != this || items.Count == 0)
			return;
		if (key == KeyCode.UpArrow)
			mHighlight = Mathf.Max(0, mHighlight - 1);
		else if (key == KeyCode.DownArrow)
			mHighlight = Mathf.Min(items.Count - 1, mHighlight + 1);
		else if (key == KeyCode.Escape && !selfManagement) {
			CancelHighlight();
			CloseSelf();
		}
	}

	void OnDisable() {
		CloseSelf();
	}
}
