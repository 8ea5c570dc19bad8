/* Stand-in of the Unity engine: Object, the base of everything the engine owns. Working: name, the
   "destroyed equals null" rule, Instantiate (copy of the object, its children and components, see
   Cloner), Destroy at the end of the frame or after a delay, DestroyImmediate, DontDestroyOnLoad and
   FindObjectOfType(s) over the active objects of the scene. */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// IsAlive is false both for null and for a destroyed object, so == treats the two alike, and a
	/// destroyed object also tests false as a bool. Destroy only queues the object with a due time,
	/// and FindObjectsOfType builds an array of the requested type, so the generic cast succeeds.
	/// </summary>
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int lastId;
		[NonSerialized] int id;
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objectName = "";

		public HideFlags hideFlags { get; set; }

		public string name
		{
			get { return this is Component c ? c.gameObject.name : objectName ?? ""; }
			set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
		}

		/// <summary>
		/// An ID is assigned on the first call, counting up from 1, so the order of IDs follows the
		/// order of calls, whereas Unity fixes the ID when the object is created.
		/// </summary>
		public int GetInstanceID() { return id != 0 ? id : (id = ++lastId); }

		internal static bool IsAlive(Object o) { return o is not null && !o.destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xa = IsAlive(x), ya = IsAlive(y);
			if (!xa || !ya) return xa == ya;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static implicit operator bool(Object o) { return IsAlive(o); }

		public override bool Equals(object other) { return other is Object o ? this == o : other is null && !IsAlive(this); }

		public override int GetHashCode() { return GetInstanceID(); }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original)
		{
			if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			return Cloner.Clone(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			return Cloner.Clone(original, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj)) return;
			if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. Destroy the GameObject instead."); return; }
			EngineLoop.destroys.Add(new KeyValuePair<Object, double>(obj, Time.frameTime + t));
		}

		[Obsolete] public static void DestroyObject(Object obj) { Destroy(obj, 0f); }

		[Obsolete] public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }

		public static void DestroyImmediate(Object obj)
		{
			if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. Destroy the GameObject instead."); return; }
			EngineLoop.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (IsAlive(go)) go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in EngineLoop.objects.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components)
					if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }

		[Obsolete] public static Object[] FindSceneObjectsOfType(Type type) { return FindObjectsOfType(type); }
	}
}
