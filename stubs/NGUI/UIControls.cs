/* Small working replacement of NGUI: the value controls UIToggle (a click flips it), UIScrollBar
 * (value and bar size from 0 to 1) and UIInput (text). They hold their value and draw nothing; a
 * change of a toggle's or a scroll bar's value runs its onChange. */
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour {
	/// <summary>The toggle whose change is being announced.</summary>
	public static UIToggle current;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	bool mValue;

	public bool value {
		get { return mValue; }
		set {
			if (mValue == value)
				return;
			mValue = value;
			current = this;
			EventDelegate.Execute(onChange);
		}
	}

	void OnClick() {
		if (enabled)
			value = !mValue;
	}
}

public class UIScrollBar : MonoBehaviour {
	public List<EventDelegate> onChange = new List<EventDelegate>();
	float mValue, mSize = 1f;

	public float value {
		get { return mValue; }
		set {
			float v = Mathf.Clamp01(value);
			if (mValue == v)
				return;
			mValue = v;
			EventDelegate.Execute(onChange);
		}
	}

	/// <summary>Visible part of the content, from 0 to 1.</summary>
	public float barSize {
		get { return mSize; }
		set { mSize = Mathf.Clamp01(value); }
	}
}

public class UIInput : MonoBehaviour {
	string mValue = "";

	public string value {
		get { return mValue; }
		set { mValue = value ?? ""; }
	}
}
