/* Small working replacement of NGUI: UICamera, the event system. It keeps the selected and the
 * hovered object, sending OnSelect(false)/OnHover(false) to the one that loses it and
 * OnSelect(true)/OnHover(true) to the one that gains it, and passes messages by SendMessage. It
 * reads no pointer: the hovered object is the keyboard focus, which UIButtonKeys moves. While
 * enabled, the first enabled UICamera turns the keys set through the stand-in Input into events
 * for the hovered object (the selected one when nothing active is hovered): an arrow key or
 * Escape becomes OnKey(key); the submit key (Return, or the pad's first button) selects the
 * object, so it gets OnSelect(true), and then sends it OnClick, as a click does. */
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour {
	public class MouseOrTouch {
		/// <summary>The object under this touch, mouse or controller.</summary>
		public GameObject current;
	}

	public static MouseOrTouch currentTouch, controller;
	/// <summary>Object that takes the focus (hover) back at the next key when nothing active is hovered or selected.</summary>
	public static GameObject returnOnNav;
	/// <summary>While set, keys are not turned into events.</summary>
	public static bool blockControl;
	/// <summary>Lets the next UIButtonKeys that starts selected take the focus even from another object.</summary>
	public static bool autoSelectNext;
	/// <summary>Whether the hover comes from the keys (navigation) rather than a pointer.</summary>
	public static bool keyboardHover;
	/// <summary>Whether a pointer click selects; kept only, as no pointer is read.</summary>
	public static bool mouseClickSelects = true;
	/// <summary>Time.realtimeSinceStartup of the last key turned into an event.</summary>
	public static float lastInputAt;
	/// <summary>No key is turned into an event before RealTime.time reaches this.</summary>
	public static float mNextEvent;

	static readonly List<UICamera> mList = new List<UICamera>();
	static GameObject mSelected, mHovered;
	static readonly KeyCode[] mKeys = { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.Escape };

	/// <summary>When false, this camera turns no key into an event.</summary>
	public bool allowedInput = true;
	public KeyCode submitKey0 = KeyCode.Return;
	public KeyCode submitKey1 = KeyCode.JoystickButton0;

	/// <summary>The first enabled UICamera, the one that handles the keys.</summary>
	public static UICamera eventHandler {
		get {
			return mList.Count > 0 ? mList[0] : null;
		}
	}

	public static GameObject selectedObject {
		get { return mSelected; }
		set {
			if (mSelected == value)
				return;
			GameObject old = mSelected;
			mSelected = value;
			Notify(old, "OnSelect", false);
			Notify(value, "OnSelect", true);
		}
	}

	public static GameObject hoveredObject {
		get { return mHovered; }
		set {
			if (mHovered == value)
				return;
			GameObject old = mHovered;
			mHovered = value;
			Notify(old, "OnHover", false);
			Notify(value, "OnHover", true);
		}
	}

	/// <summary>Kept only; nothing reads it.</summary>
	public static GameObject lastSelected;

	/// <summary>Selects go, or with state false takes the selection from it if it has it.</summary>
	public static void SetSelected(GameObject go, bool state) {
		if (state)
			selectedObject = go;
		else if (mSelected == go)
			selectedObject = null;
	}

	/// <summary>Hovers go, or with state false takes the hover from it if it has it.</summary>
	public static void SetHovered(GameObject go, bool state) {
		if (state)
			hoveredObject = go;
		else if (mHovered == go)
			hoveredObject = null;
	}

	/// <summary>Sends funcName with obj to an active go, by SendMessage that requires no receiver.</summary>
	public static void Notify(GameObject go, string funcName, object obj) {
		if (NGUITools.GetActive(go))
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>Whether the submit key went down this frame; withPad also counts the pad's submit button.</summary>
	public bool SubmitKeyDown(bool withPad) {
		return Input.GetKeyDown(submitKey0) || (withPad && Input.GetKeyDown(submitKey1));
	}

	void OnEnable() {
		if (!mList.Contains(this))
			mList.Add(this);
	}

	void OnDisable() {
		mList.Remove(this);
	}

	void Update() {
		if (eventHandler != this || !allowedInput || blockControl || RealTime.time < mNextEvent)
			return;
		foreach (KeyCode key in mKeys)
			if (Input.GetKeyDown(key))
				ProcessKey(key, false);
		if (SubmitKeyDown(true))
			ProcessKey(KeyCode.Return, true);
	}

	static void ProcessKey(KeyCode key, bool submit) {
		if (!NGUITools.GetActive(mHovered) && !NGUITools.GetActive(mSelected) && NGUITools.GetActive(returnOnNav)) {
			hoveredObject = returnOnNav;
			returnOnNav = null;
		}
		GameObject target = NGUITools.GetActive(mHovered) ? mHovered : mSelected;
		if (!NGUITools.GetActive(target))
			return;
		// Escape is not recorded as input, so scripts that go back on Escape after a pause since
		// the last input still see that pause.
		if (key != KeyCode.Escape) {
			lastInputAt = Time.realtimeSinceStartup;
			keyboardHover = true;
		}
		if (submit) {
			if (mSelected == target)
				Notify(target, "OnSelect", true);
			else
				selectedObject = target;
			target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		} else {
			Notify(target, "OnKey", key);
		}
	}
}
