/* Small working replacement of NGUI: its helpers NGUITools (children, activation, parent search;
 * PlaySound plays nothing), RealTime, EventDelegate, BetterList<T> and Localization (languages set
 * in memory through Set; Get gives back the key when no text is known). */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools {
	static float mSoundVolume = 1f;

	public static float soundVolume {
		get { return mSoundVolume; }
		set { mSoundVolume = value; }
	}

	/// <summary>Sounds are not played here: nothing to hear, so no AudioSource is returned.</summary>
	public static AudioSource PlaySound(AudioClip clip) {
		return null;
	}

	/// <summary>Instantiates the prefab under parent with a reset local transform and the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab) {
		GameObject go = UnityEngine.Object.Instantiate(prefab);
		if (go != null && parent != null) {
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static void SetActive(GameObject go, bool state) {
		if (go != null)
			go.SetActive(state);
	}

	public static bool GetActive(GameObject go) {
		return go != null && go.activeInHierarchy;
	}

	/// <summary>The first T on go or on one of its parents, nearest first.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component {
		if (go == null)
			return null;
		for (Transform t = go.transform; t != null; t = t.parent) {
			T comp = t.GetComponent<T>();
			if (comp != null)
				return comp;
		}
		return null;
	}
}

public class RealTime : MonoBehaviour {
	/// <summary>Seconds of real (unscaled) time since start.</summary>
	public static float time {
		get { return Time.realtimeSinceStartup; }
	}
}

public class EventDelegate {
	public delegate void Callback();

	readonly Callback mCallback;

	public EventDelegate(Callback call) {
		mCallback = call;
	}

	public void Execute() {
		if (mCallback != null)
			mCallback();
	}

	/// <summary>Runs every delegate of the list; one added or removed meanwhile does not disturb the run.</summary>
	public static void Execute(List<EventDelegate> list) {
		if (list == null)
			return;
		foreach (EventDelegate del in list.ToArray())
			if (del != null)
				del.Execute();
	}

	/// <summary>Appends the callback to the list unless it is already there.</summary>
	public static EventDelegate Add(List<EventDelegate> list, Callback callback) {
		if (list == null || callback == null)
			return null;
		foreach (EventDelegate del in list)
			if (del != null && del.mCallback == callback)
				return del;
		EventDelegate added = new EventDelegate(callback);
		list.Add(added);
		return added;
	}
}

public class BetterList<T> : IEnumerable<T> {
	public T[] buffer;
	public int size;

	public T this[int i] {
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public void Add(T item) {
		if (buffer == null || size == buffer.Length)
			Array.Resize(ref buffer, Math.Max(8, size * 2));
		buffer[size++] = item;
	}

	public bool Contains(T item) {
		return buffer != null && Array.IndexOf(buffer, item, 0, size) >= 0;
	}

	public bool Remove(T item) {
		int i = buffer == null ? -1 : Array.IndexOf(buffer, item, 0, size);
		if (i < 0)
			return false;
		size--;
		Array.Copy(buffer, i + 1, buffer, i, size - i);
		buffer[size] = default(T);
		return true;
	}

	public void Sort(Comparison<T> comparer) {
		if (size > 1)
			Array.Sort(buffer, 0, size, Comparer<T>.Create(comparer));
	}

	public IEnumerator<T> GetEnumerator() {
		for (int i = 0; i < size; i++)
			yield return buffer[i];
	}

	IEnumerator IEnumerable.GetEnumerator() {
		return GetEnumerator();
	}
}

public class Localization : MonoBehaviour {
	static readonly Dictionary<string, Dictionary<string, string>> mLanguages = new Dictionary<string, Dictionary<string, string>>();
	static string mLanguage;

	/// <summary>The languages whose texts are known, or null when none is.</summary>
	public static string[] knownLanguages {
		get {
			if (mLanguages.Count == 0)
				return null;
			string[] names = new string[mLanguages.Count];
			mLanguages.Keys.CopyTo(names, 0);
			return names;
		}
	}

	/// <summary>The current language; before one is chosen, the first known one.</summary>
	public static string language {
		get {
			if (mLanguage == null)
				foreach (string name in mLanguages.Keys)
					return name;
			return mLanguage;
		}
		set { mLanguage = value; }
	}

	/// <summary>Makes a language known with its texts by key.</summary>
	public static void Set(string languageName, Dictionary<string, string> dictionary) {
		mLanguages[languageName] = dictionary ?? new Dictionary<string, string>();
	}

	/// <summary>The text of key in the current language, or the key itself when none is known.</summary>
	public static string Get(string key) {
		Dictionary<string, string> dict;
		string text;
		string lang = language;
		if (key != null && lang != null && mLanguages.TryGetValue(lang, out dict) && dict.TryGetValue(key, out text))
			return text;
		return key;
	}
}
