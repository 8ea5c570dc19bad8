/* Small working replacement of NGUI: the buttons. UIButtonColor (and UIButton) keep a default, a
 * hover and a pressed colour and give the tween target's widget the one that fits the button's
 * state (hovered or selected, pressed), at once or through a TweenColor. UIButtonKeys gives its
 * object the keyboard focus (UICamera's hovered object) and moves it to its neighbours on the
 * arrow keys; selecting is left to the submit key or a click, since the scripts act on OnSelect. */
using System;
using UnityEngine;

public class UIButtonColor : MonoBehaviour {
	/// <summary>Object whose widget is coloured; this object when not set.</summary>
	public GameObject tweenTarget;
	public Color hover = new Color(0.85f, 0.85f, 0.85f, 1f);
	public Color pressed = new Color(0.7f, 0.7f, 0.7f, 1f);
	public float duration = 0.2f;

	Color mDefault;
	bool mInit;
	[NonSerialized] bool mHovered, mSelected, mPressed;

	/// <summary>The colour of the button at rest; at first the colour its target's widget had.</summary>
	public Color defaultColor {
		get { Init(); return mDefault; }
		set { Init(); mDefault = value; }
	}

	GameObject target {
		get { return tweenTarget != null ? tweenTarget : gameObject; }
	}

	void Init() {
		if (mInit)
			return;
		mInit = true;
		UIWidget widget = target.GetComponent<UIWidget>();
		mDefault = widget != null ? widget.color : Color.white;
	}

	void OnHover(bool isOver) {
		if (!enabled)
			return;
		mHovered = isOver;
		UpdateColor(false);
	}

	void OnSelect(bool isSelected) {
		if (!enabled)
			return;
		mSelected = isSelected;
		UpdateColor(false);
	}

	void OnPress(bool isPressed) {
		if (!enabled)
			return;
		mPressed = isPressed;
		UpdateColor(false);
	}

	/// <summary>Gives the target the colour of the current state, at once or over `duration`.</summary>
	public void UpdateColor(bool instant) {
		Color c = mPressed ? pressed : (mHovered || mSelected) ? hover : defaultColor;
		if (instant || duration <= 0f) {
			TweenColor tween = target.GetComponent<TweenColor>();
			if (tween != null)
				tween.enabled = false;
			UIWidget widget = target.GetComponent<UIWidget>();
			if (widget != null)
				widget.color = c;
		} else {
			TweenColor.Begin(target, duration, c);
		}
	}
}

public class UIButton : UIButtonColor {
}

public class UIButtonKeys : MonoBehaviour {
	public bool startsSelected;
	public UIButtonKeys selectOnClick, selectOnUp, selectOnDown, selectOnLeft, selectOnRight;

	/// <summary>A button that starts selected takes the focus when nothing active has it, or when UICamera.autoSelectNext is set.</summary>
	public void OnEnable() {
		if (startsSelected && (UICamera.autoSelectNext || !NGUITools.GetActive(UICamera.hoveredObject))) {
			UICamera.autoSelectNext = false;
			SelectNow();
		}
	}

	/// <summary>Gives this object the keyboard focus: it becomes the hovered object.</summary>
	public void SelectNow() {
		UICamera.hoveredObject = gameObject;
	}

	/// <summary>Gives this object the focus and makes it the controller's current object too.</summary>
	public void ForceSelect() {
		SelectNow();
		if (UICamera.controller == null)
			UICamera.controller = new UICamera.MouseOrTouch();
		UICamera.controller.current = gameObject;
	}

	void OnKey(KeyCode key) {
		if (!enabled || !NGUITools.GetActive(gameObject) || UIPopupList.isOpen)
			return;
		UIButtonKeys next = null;
		switch (key) {
			case KeyCode.UpArrow: next = selectOnUp; break;
			case KeyCode.DownArrow: next = selectOnDown; break;
			case KeyCode.LeftArrow: next = selectOnLeft; break;
			case KeyCode.RightArrow: next = selectOnRight; break;
		}
		if (next != null && NGUITools.GetActive(next.gameObject))
			next.SelectNow();
	}

	void OnClick() {
		if (enabled && selectOnClick != null)
			selectOnClick.SelectNow();
	}
}
