/* Small working replacement of NGUI: UIPanel (alpha and clipping rectangle, drawing nothing),
 * UIDraggablePanel (the values its users set) and SpringPanel, which moves its panel's local
 * position toward a target in the frame loop, on real time so that it also runs while the game
 * is paused, until it arrives or StopPanel is called. */
using System;
using UnityEngine;

public class UIPanel : MonoBehaviour {
	float mAlpha = 1f;

	public float alpha {
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	/// <summary>Clipping rectangle: centre x and y, width and height.</summary>
	public Vector4 clipRange { get; set; }
}

public class UIDraggablePanel : MonoBehaviour {
	/// <summary>Height of the content when it is set by hand rather than measured.</summary>
	public float manualHeight;
	/// <summary>Whether the panel scrolls vertically even when its content fits.</summary>
	public bool moveVerticallyForced;

	public UIPanel panel {
		get { return GetComponent<UIPanel>(); }
	}
}

public class SpringPanel : MonoBehaviour {
	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	[NonSerialized] float mLast = -1f;

	/// <summary>Starts moving go's panel toward pos; a larger strength arrives sooner.</summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength) {
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null)
			sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	public void StopPanel() {
		enabled = false;
	}

	void OnEnable() {
		mLast = -1f;
	}

	void Update() {
		float now = RealTime.time;
		float delta = mLast < 0f ? 0f : now - mLast;
		mLast = now;
		Vector3 pos = Vector3.Lerp(transform.localPosition, target, 1f - Mathf.Exp(-strength * delta));
		if ((pos - target).sqrMagnitude < 0.0001f) {
			pos = target;
			enabled = false;
		}
		transform.localPosition = pos;
	}
}
