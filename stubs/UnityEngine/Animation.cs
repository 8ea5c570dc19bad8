/* Stand-in of the Unity engine: the legacy Animation component, AnimationState, AnimationClip, Motion,
 * WrapMode and PlayMode. No clip data is loaded: a clip is a name, a length and a frame rate. A state
 * plays on Time.time from Play until its clip's length has passed at its speed (looping wrap modes play
 * until stopped); a finished or stopped state is rewound, as Unity documents for WrapMode.Once. */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class Motion : Object
	{
	}

	public class AnimationClip : Motion
	{
		/// <summary>Length in seconds; settable here because no clip data is loaded.</summary>
		public float length { get; set; }
		public float frameRate { get; set; } = 30f;
		public WrapMode wrapMode { get; set; }
	}

	public class AnimationState
	{
		float t, stamp, spd = 1f;
		bool on;

		internal AnimationState(AnimationClip clip, string name)
		{
			this.clip = clip;
			this.name = name;
			wrapMode = clip.wrapMode;
			weight = 1f;
		}

		public string name { get; set; }
		public AnimationClip clip { get; private set; }
		public WrapMode wrapMode { get; set; }
		public float weight { get; set; }
		public int layer { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }
		public bool enabled { get { Check(); return on; } set { Check(); Fold(); on = value; } }
		public float speed { get { return spd; } set { Fold(); spd = value; } }
		public float time { get { Check(); return Now(); } set { t = value; stamp = Time.time; } }
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }

		float Now() { return on ? t + (Time.time - stamp) * spd : t; }

		void Fold() { t = Now(); stamp = Time.time; }

		bool Loops { get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever; } }

		/// <summary>Ends a non-looping state whose time has run past its clip (or before 0 when reversed).</summary>
		void Check()
		{
			if (!on || Loops)
				return;
			float now = Now();
			if (spd >= 0f ? now >= length : now <= 0f)
				Stop();
		}

		internal bool Playing { get { Check(); return on; } }

		internal void Start()
		{
			Check();
			if (!on) {
				stamp = Time.time;
				on = true;
			}
		}

		internal void Stop()
		{
			on = false;
			t = 0f;
			stamp = Time.time;
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip { get; set; }
		public WrapMode wrapMode { get; set; }
		List<AnimationClip> clips = new List<AnimationClip>();
		List<string> clipNames = new List<string>();
		[NonSerialized] List<AnimationState> states;
		[NonSerialized] AnimationState queued;

		List<AnimationState> States
		{
			get {
				if (states == null) {
					states = new List<AnimationState>();
					for (int i = 0; i < clips.Count; i++)
						states.Add(NewState(clips[i], clipNames[i]));
				}
				return states;
			}
		}

		/// <summary>A state of the clip; a clip that sets no wrap mode takes the Animation's.</summary>
		AnimationState NewState(AnimationClip clip, string name)
		{
			AnimationState s = new AnimationState(clip, name);
			if (s.wrapMode == WrapMode.Default)
				s.wrapMode = wrapMode;
			return s;
		}

		AnimationState Find(string name)
		{
			foreach (AnimationState s in States)
				if (s.name == name)
					return s;
			return null;
		}

		/// <summary>The named state, made with an empty clip of that name when no clip was added under it.</summary>
		AnimationState Get(string name)
		{
			AnimationState s = Find(name);
			if (s == null) {
				AnimationClip c = new AnimationClip();
				c.name = name;
				AddClip(c, name);
				s = Find(name);
			}
			return s;
		}

		public AnimationState this[string name] { get { return Find(name); } }

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState old = Find(newName);
			if (old != null) {
				int i = States.IndexOf(old);
				states.RemoveAt(i);
				clips.RemoveAt(i);
				clipNames.RemoveAt(i);
			}
			AnimationState s = NewState(clip, newName);
			States.Add(s);
			clips.Add(clip);
			clipNames.Add(newName);
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s = Find(name);
			return s != null ? s.clip : null;
		}

		public int GetClipCount() { return States.Count; }

		public bool isPlaying
		{
			get {
				StartQueued();
				foreach (AnimationState s in States)
					if (s.Playing)
						return true;
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			StartQueued();
			AnimationState s = Find(name);
			return s != null && s.Playing;
		}

		public bool Play()
		{
			if (clip == null)
				return false;
			if (Find(clip.name) == null)
				AddClip(clip, clip.name);
			return Play(clip.name);
		}

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		public bool Play(string animation, PlayMode mode)
		{
			queued = null;
			AnimationState s = Get(animation);
			foreach (AnimationState o in States)
				if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer))
					o.Stop();
			s.weight = 1f;
			s.Start();
			return true;
		}

		/// <summary>Plays the state once the states playing on its layer have ended (a looping one never ends).</summary>
		public AnimationState PlayQueued(string animation)
		{
			AnimationState s = Get(animation);
			queued = s;
			StartQueued();
			return s;
		}

		void StartQueued()
		{
			if (queued == null)
				return;
			foreach (AnimationState o in States)
				if (o != queued && o.layer == queued.layer && o.Playing)
					return;
			Play(queued.name);
		}

		/// <summary>Fades in at once: the same as Play.</summary>
		public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
		{
			Play(animation, mode);
		}

		/// <summary>Plays the state at the target weight and leaves the others playing.</summary>
		public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f)
		{
			AnimationState s = Get(animation);
			s.weight = targetWeight;
			s.Start();
		}

		public void Stop()
		{
			queued = null;
			foreach (AnimationState s in States)
				s.Stop();
		}

		public IEnumerator GetEnumerator() { return States.ToArray().GetEnumerator(); }
	}
}
