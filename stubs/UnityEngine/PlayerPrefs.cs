/* Stand-in of the Unity engine: PlayerPrefs, real storage in the text file PlayerPrefs.txt under
 * Application.persistentDataPath. Each key has one type (int, float or string); a read of another
 * type gives the default. Every change is written through; when persistentDataPath names another
 * folder, the file of that folder is read. File: one line per key, "i", "f" or "s", a tab, the key, a
 * tab, the value; in key and value a backslash is written "\\" and each control character or lone
 * surrogate as "\uXXXX", so any string round-trips. */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static partial class PlayerPrefs
	{
		const string FileName = "PlayerPrefs.txt";
		static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
		static string folder;

		public static int GetInt(string key, int defaultValue) { object v = Get(key); return v is int ? (int)v : defaultValue; }
		public static float GetFloat(string key, float defaultValue) { object v = Get(key); return v is float ? (float)v : defaultValue; }
		public static string GetString(string key, string defaultValue) { object v = Get(key); return v is string ? (string)v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static void Save() { Load(); Write(); }

		static object Get(string key)
		{
			Load();
			object v;
			return key != null && prefs.TryGetValue(key, out v) ? v : null;
		}

		static void Set(string key, object value)
		{
			Load();
			prefs[key] = value;
			Write();
		}

		static void Load()
		{
			string dir = Application.persistentDataPath;
			if (dir == folder)
				return;
			folder = dir;
			prefs.Clear();
			string path = Path.Combine(dir, FileName);
			if (!File.Exists(path))
				return;
			foreach (string line in File.ReadAllText(path, Encoding.UTF8).Split('\n'))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3)
					continue;
				string key = Unescape(parts[1]), text = Unescape(parts[2]);
				if (parts[0] == "i")
					prefs[key] = int.Parse(text, CultureInfo.InvariantCulture);
				else if (parts[0] == "f")
					prefs[key] = float.Parse(text, CultureInfo.InvariantCulture);
				else if (parts[0] == "s")
					prefs[key] = text;
			}
		}

		static void Write()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in prefs)
			{
				object v = kv.Value;
				string type = v is int ? "i" : v is float ? "f" : "s";
				string text = v is float ? ((float)v).ToString("R", CultureInfo.InvariantCulture) : v is int ? ((int)v).ToString(CultureInfo.InvariantCulture) : (string)v;
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(text)).Append('\n');
			}
			File.WriteAllText(Path.Combine(folder, FileName), sb.ToString(), new UTF8Encoding(false));
		}

		static string Escape(string s)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in s)
			{
				if (c == '\\')
					sb.Append("\\\\");
				else if (c < ' ' || char.IsSurrogate(c))
					sb.Append("\\u").Append(((int)c).ToString("X4"));
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\')
					sb.Append(s[i]);
				else if (s[++i] == '\\')
					sb.Append('\\');
				else
				{
					sb.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber));
					i += 4;
				}
			}
			return sb.ToString();
		}
	}
}
