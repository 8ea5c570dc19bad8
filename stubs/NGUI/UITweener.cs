/* Small working replacement of NGUI: the tweens. UITweener moves its factor from 0 to 1 (or back)
 * over `duration` seconds after `delay`, in the frame loop (Update), on real time unless
 * ignoreTimeScale is cleared, once, looping or back and forth; played once, it stops at the end,
 * disables itself and runs onFinished. TweenColor, the kind the scripts use, colours its object's
 * widget from `from` to `to`. */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour {
	public enum Style { Once, Loop, PingPong }

	/// <summary>The tween whose onFinished is running.</summary>
	public static UITweener current;

	public Style style = Style.Once;
	public float delay = 0f;
	public float duration = 1f;
	public bool ignoreTimeScale = true;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	[NonSerialized] float mFactor, mStartAt, mLast;
	[NonSerialized] float mDirection = 1f;
	[NonSerialized] bool mStarted;

	float now {
		get { return ignoreTimeScale ? RealTime.time : Time.time; }
	}

	void Update() {
		float t = now;
		if (!mStarted) {
			mStarted = true;
			mStartAt = t + delay;
			mLast = t;
		}
		float delta = Mathf.Min(t - mLast, t - mStartAt);
		mLast = t;
		if (t < mStartAt)
			return;
		mFactor += (duration > 0f ? delta / duration : 1f) * mDirection;
		if (style == Style.Loop && (mFactor > 1f || mFactor < 0f)) {
			mFactor -= Mathf.Floor(mFactor);
		} else if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f)) {
			mFactor = mFactor > 1f ? 2f - mFactor : -mFactor;
			mDirection = -mDirection;
		}
		if (style == Style.Once && (duration <= 0f || (mDirection > 0f ? mFactor >= 1f : mFactor <= 0f))) {
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			current = this;
			EventDelegate.Execute(onFinished);
			current = null;
		} else {
			Sample(mFactor, false);
		}
	}

	public void Sample(float factor, bool isFinished) {
		OnUpdate(Mathf.Clamp01(factor), isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	/// <summary>The T tween of go (added when missing), set to play forward from its start over duration.</summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener {
		T comp = go.GetComponent<T>();
		if (comp == null)
			comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.mDirection = 1f;
		comp.delay = 0f;
		comp.style = Style.Once;
		comp.duration = duration;
		comp.enabled = true;
		return comp;
	}
}

public class TweenColor : UITweener {
	public Color from = Color.white;
	public Color to = Color.white;

	/// <summary>The colour of this object's widget.</summary>
	public Color value {
		get {
			UIWidget widget = GetComponent<UIWidget>();
			return widget != null ? widget.color : to;
		}
		set {
			UIWidget widget = GetComponent<UIWidget>();
			if (widget != null)
				widget.color = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished) {
		value = Color.Lerp(from, to, factor);
	}

	/// <summary>Tweens go's widget from its colour now to color over duration.</summary>
	public static TweenColor Begin(GameObject go, float duration, Color color) {
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		return comp;
	}
}
