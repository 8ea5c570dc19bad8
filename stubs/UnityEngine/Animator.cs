/* Stand-in of the Unity engine: Animator, AnimatorStateInfo, AnimatorClipInfo and
 * RuntimeAnimatorController. No controller or clip data is loaded and no state machine runs: the
 * Animator keeps its parameters and the state last given to Play, with the time since then (on
 * Time.time, times speed); each state has an empty clip named after it whose length may be set. After
 * Update, an Animator with applyRootMotion moves its object by its clip's root motion, through the
 * object's CharacterController when it has one, as the engine does; with no clip data that motion is zero. */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	public struct AnimatorClipInfo
	{
		AnimationClip c;
		float w;

		internal AnimatorClipInfo(AnimationClip clip, float weight)
		{
			c = clip;
			w = weight;
		}

		public AnimationClip clip { get { return c; } }
		public float weight { get { return w; } }
	}

	public struct AnimatorStateInfo
	{
		string n;
		float len, norm;

		internal AnimatorStateInfo(string name, float length, float normalizedTime)
		{
			n = name;
			len = length;
			norm = normalizedTime;
		}

		/// <summary>True for the state's name or its path ("Base Layer.Name").</summary>
		public bool IsName(string name)
		{
			return n != null && (name == n || name == "Base Layer." + n);
		}

		public float length { get { return len; } }
		public float normalizedTime { get { return norm; } }
	}

	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public bool applyRootMotion { get; set; }
		float spd = 1f;
		[NonSerialized] Dictionary<string, float> pars;
		[NonSerialized] Dictionary<string, AnimationClip> clips;
		[NonSerialized] string state;
		[NonSerialized] float stateTime, stamp;

		Dictionary<string, float> Pars { get { return pars ?? (pars = new Dictionary<string, float>()); } }

		float Par(string name)
		{
			float v;
			return Pars.TryGetValue(name, out v) ? v : 0f;
		}

		public void SetBool(string name, bool value) { Pars[name] = value ? 1f : 0f; }
		public bool GetBool(string name) { return Par(name) != 0f; }
		public void SetInteger(string name, int value) { Pars[name] = value; }
		public int GetInteger(string name) { return (int)Par(name); }
		public void SetFloat(string name, float value) { Pars[name] = value; }
		public float GetFloat(string name) { return Par(name); }
		public void SetTrigger(string name) { Pars[name] = 1f; }
		public void ResetTrigger(string name) { Pars[name] = 0f; }

		/// <summary>Moves the parameter toward value by deltaTime / dampTime of the way (at once when dampTime is 0).</summary>
		public void SetFloat(string name, float value, float dampTime, float deltaTime)
		{
			float cur = Par(name);
			Pars[name] = dampTime <= 0f ? value : cur + (value - cur) * Math.Min(1f, deltaTime / dampTime);
		}

		float Elapsed() { return stateTime + (Time.time - stamp) * spd; }

		public float speed
		{
			get { return spd; }
			set {
				stateTime = Elapsed();
				stamp = Time.time;
				spd = value;
			}
		}

		/// <summary>Plays the state given by its name or its path ("Base Layer.Name").</summary>
		public void Play(string stateName)
		{
			state = stateName.StartsWith("Base Layer.") ? stateName.Substring("Base Layer.".Length) : stateName;
			stateTime = 0f;
			stamp = Time.time;
		}

		AnimationClip Clip()
		{
			if (clips == null)
				clips = new Dictionary<string, AnimationClip>();
			AnimationClip c;
			if (!clips.TryGetValue(state, out c)) {
				c = new AnimationClip();
				c.name = state;
				clips[state] = c;
			}
			return c;
		}

		/// <summary>The state last played; its length is its clip's, or 1 s for a clip of length 0.</summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (state == null)
				return new AnimatorStateInfo();
			float len = Clip().length > 0f ? Clip().length : 1f;
			return new AnimatorStateInfo(state, len, Elapsed() / len);
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

		public bool IsInTransition(int layerIndex) { return false; }

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			return state == null ? new AnimatorClipInfo[0] : new AnimatorClipInfo[] { new AnimatorClipInfo(Clip(), 1f) };
		}

		public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }

		internal static void ApplyRootMotions()
		{
			foreach (Animator a in Object.FindObjectsOfType<Animator>())
			{
				CharacterController c = a.applyRootMotion && a.isActiveAndEnabled ? a.GetComponent<CharacterController>() : null;
				if (c != null)
					c.Move(Vector3.zero);
			}
		}
	}
}
