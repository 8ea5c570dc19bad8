/* Small working replacement of NGUI: UIPlayAnimation (plays the Animation it points at, on a click
 * or a hover), ActiveAnimation (plays an Animation forward or backward and runs onFinished when
 * it has stopped playing) and AnimatedAlpha (hands its alpha to its widget or panel each frame). */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPlayAnimation : MonoBehaviour {
	public enum Trigger { OnClick, OnHover }

	/// <summary>Animation to play; the first one on this object or its children when not set.</summary>
	public Animation target;
	/// <summary>Clip to play; the animation's own clip when empty.</summary>
	public string clipName;
	public Trigger trigger = Trigger.OnClick;
	/// <summary>Makes the next hover play nothing (the flag is then cleared).</summary>
	public bool ignoreFirstHover;

	void OnClick() {
		if (enabled && trigger == Trigger.OnClick)
			Play(true);
	}

	void OnHover(bool isOver) {
		if (!enabled || trigger != Trigger.OnHover)
			return;
		if (ignoreFirstHover) {
			ignoreFirstHover = false;
			return;
		}
		Play(isOver);
	}

	public void Play(bool forward) {
		Animation anim = target != null ? target : GetComponentInChildren<Animation>();
		ActiveAnimation.Play(anim, clipName, forward);
	}
}

public class ActiveAnimation : MonoBehaviour {
	/// <summary>The ActiveAnimation whose onFinished is running.</summary>
	public static ActiveAnimation current;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	[NonSerialized] Animation mAnim;
	[NonSerialized] string mClip;
	[NonSerialized] bool mPlaying;

	Animation anim {
		get {
			if (mAnim == null)
				mAnim = GetComponent<Animation>();
			return mAnim;
		}
	}

	/// <summary>Whether the animation (its played clip, if one was named) is playing.</summary>
	public bool isPlaying {
		get {
			Animation a = anim;
			if (a == null)
				return false;
			return string.IsNullOrEmpty(mClip) ? a.isPlaying : a.IsPlaying(mClip);
		}
	}

	/// <summary>Plays clipName (the animation's clip when empty) forward from its start or backward from its end.</summary>
	public static ActiveAnimation Play(Animation anim, string clipName, bool forward) {
		if (anim == null)
			return null;
		ActiveAnimation aa = anim.GetComponent<ActiveAnimation>();
		if (aa == null)
			aa = anim.gameObject.AddComponent<ActiveAnimation>();
		aa.mAnim = anim;
		aa.mClip = clipName;
		string name = !string.IsNullOrEmpty(clipName) ? clipName : anim.clip != null ? anim.clip.name : null;
		AnimationState state = name != null ? anim[name] : null;
		if (state == null) {
			PlayOn(anim, clipName);
			state = name != null ? anim[name] : null;
		}
		// The direction and the starting end are set first; playing then runs from there.
		if (state != null) {
			float speed = Mathf.Abs(state.speed);
			state.speed = forward ? speed : -speed;
			if (forward && state.time >= state.length)
				state.time = 0f;
			else if (!forward && state.time <= 0f)
				state.time = state.length;
		}
		PlayOn(anim, clipName);
		aa.mPlaying = true;
		aa.enabled = true;
		return aa;
	}

	static void PlayOn(Animation anim, string clipName) {
		if (string.IsNullOrEmpty(clipName))
			anim.Play();
		else
			anim.Play(clipName);
	}

	void Update() {
		if (mPlaying && !isPlaying) {
			mPlaying = false;
			enabled = false;
			current = this;
			EventDelegate.Execute(onFinished);
			current = null;
		}
	}
}

public class AnimatedAlpha : MonoBehaviour {
	public float alpha = 1f;

	void OnEnable() {
		LateUpdate();
	}

	void LateUpdate() {
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null) {
			widget.alpha = alpha;
			return;
		}
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
			panel.alpha = alpha;
	}
}
