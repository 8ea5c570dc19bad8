/* Stand-in of the Unity engine: AudioClip, AudioSource, AudioListener and AudioRolloffMode. Nothing is
 * heard: a source keeps its settings and counts its clip's time on Time.time, so it is playing from
 * Play until the clip's length has passed (or until stopped while loop is set), and not while paused. */
using System;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public class AudioClip : Object
	{
		/// <summary>Length in seconds; settable here because no sound data is loaded.</summary>
		public float length { get; set; }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool mute { get; set; }
		public bool bypassReverbZones { get; set; }
		public float spatialBlend { get; set; }
		public float spread { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }
		[NonSerialized] bool playing, paused;
		[NonSerialized] float t, stamp;

		float Length { get { return clip != null ? clip.length : 0f; } }

		float Now() { return playing && !paused ? t + (Time.time - stamp) : t; }

		void Check()
		{
			if (playing && !paused && (clip == null || (!loop && Now() >= Length)))
				Stop();
		}

		public bool isPlaying { get { Check(); return playing && !paused; } }

		public float time
		{
			get {
				Check();
				float now = Now();
				return loop && Length > 0f ? now % Length : now;
			}
			set {
				t = value;
				stamp = Time.time;
			}
		}

		public void Play()
		{
			playing = true;
			paused = false;
			t = 0f;
			stamp = Time.time;
		}

		public void PlayOneShot(AudioClip clip) { }

		public void PlayOneShot(AudioClip clip, float volumeScale) { }

		public void Pause()
		{
			if (isPlaying) {
				t = Now();
				paused = true;
			}
		}

		public void UnPause()
		{
			if (paused) {
				stamp = Time.time;
				paused = false;
			}
		}

		public void Stop()
		{
			playing = false;
			paused = false;
			t = 0f;
		}
	}
}
