/* Stand-in of the Unity engine: Application and Resources. Application works for what the scripts ask:
   LoadLevel (at the end of the frame, destroys every object not kept by DontDestroyOnLoad, records the
   level and sends OnLevelWasLoaded; scenes are not written, so the level is empty and has no index when
   loaded by name), Quit (ends EngineLoop.Run), targetFrameRate, systemLanguage (English unless set) and
   persistentDataPath (the folder GAME_DATA names, or ./data). Resources.Load makes a blank placeholder of
   the asked type named after the path, since no asset is in the repository (without a type, of the kind
   the project keeps in that folder). */
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	public static class Application
	{
		static string levelName = "", pendingName;
		static int levelIndex, pendingIndex;
		static bool loading;

		[Obsolete] public static string loadedLevelName { get { return levelName; } }
		[Obsolete] public static int loadedLevel { get { return levelIndex; } }
		[Obsolete] public static bool isLoadingLevel { get { return loading; } }

		[Obsolete] public static void LoadLevel(string name) { Load(name, -1); }
		[Obsolete] public static void LoadLevel(int index) { Load("", index); }

		static void Load(string name, int index)
		{
			pendingName = name;
			pendingIndex = index;
			loading = true;
		}

		public static void Quit() { EngineLoop.quit = true; }

		public static int targetFrameRate { get; set; } = -1;

		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA");
				dir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "data" : dir);
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		internal static void FinishLevelLoad()
		{
			if (pendingName == null) return;
			foreach (GameObject go in EngineLoop.objects.ToArray())
				if (go.transform.parentTransform is null && !go.keepOnLoad && !go.asset) EngineLoop.DestroyNow(go);
			levelName = pendingName;
			levelIndex = pendingIndex;
			pendingName = null;
			loading = false;
			Time.sinceLevel = 0;
			foreach (GameObject go in EngineLoop.objects.ToArray())
				Messages.Send(go, "OnLevelWasLoaded", levelIndex, SendMessageOptions.DontRequireReceiver, false, false);
		}

		internal static void Reset()
		{
			levelName = "";
			pendingName = null;
			levelIndex = pendingIndex = 0;
			loading = false;
			targetFrameRate = -1;
			systemLanguage = SystemLanguage.English;
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, List<Object>> loaded = new Dictionary<string, List<Object>>();

		// Without a type the placeholder is of the kind the project keeps in that folder: a clip under Music/ and
		// Sounds/, a texture under Textures/, a prefab elsewhere; unless something was already loaded from that path.
		public static Object Load(string path)
		{
			return loaded.TryGetValue(path, out List<Object> list) && list.Count > 0 ? list[0]
				: Load(path, path.StartsWith("Music/") || path.StartsWith("Sounds/") ? typeof(AudioClip) : path.StartsWith("Textures/") ? typeof(Texture2D) : typeof(GameObject));
		}

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		internal static Object Load(string path, Type systemTypeInstance)
		{
			if (!loaded.TryGetValue(path, out List<Object> list)) loaded[path] = list = new List<Object>();
			foreach (Object o in list)
				if (systemTypeInstance.IsInstanceOfType(o)) return o;
			Object made = Make(path.Substring(path.LastIndexOf('/') + 1), systemTypeInstance);
			if (made is not null) list.Add(made);
			return made;
		}

		static Object Make(string name, Type type)
		{
			if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(name, false);
				go.asset = go.keepOnLoad = true;
				return type == typeof(GameObject) || type == typeof(Object) ? go : type == typeof(Transform) ? go.transform : go.AddComponent(type);
			}
			if (type.IsAbstract) return null;
			Object obj = (Object)Cloner.Create(type);
			obj.name = name;
			return obj;
		}

		public static Object[] LoadAll(string path) { return new Object[0]; }

		public static T[] LoadAll<T>(string path) where T : Object { return new T[0]; }

		// Placeholders are never unloaded; the operation is done at once.
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

		internal static void Reset() { loaded.Clear(); }
	}
}
