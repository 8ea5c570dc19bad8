/* Stand-in of the Unity engine: the copy that Object.Instantiate makes. A GameObject is copied with its
   children and components; for the project's classes the fields the engine serialises are copied
   (public or [SerializeField], not [NonSerialized], static or readonly), for the stand-in's own classes
   every field but [NonSerialized] ones; arrays and List<T> element by element, [Serializable] classes
   and the stand-in's own plain classes deeply, structs by value; references to objects inside the copied hierarchy point at their copies.
   Fill gives a script that AddComponent makes the values the serialiser gives fields a scene leaves unset. */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		const int MaxDepth = 10;
		static readonly Assembly stubs = typeof(Object).Assembly;

		internal static object Create(Type type)
		{
			if (type.IsValueType || type.GetConstructor(Declared, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(type, true);
			return RuntimeHelpers.GetUninitializedObject(type);
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source is null)
			{
				Object copy = (Object)Create(original.GetType());
				map[original] = copy;
				CopyFields(original, copy, map, 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject root = CopyTree(source, null, map);
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);
			root.name = source.name + "(Clone)";
			if (position.HasValue) root.transform.position = position.Value;
			if (rotation.HasValue) root.transform.rotation = rotation.Value;
			foreach (Object o in map.Values)
				if (o is GameObject go) go.building = false;
			EngineLoop.RefreshTree(root);
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name, true);
			go.tag = source.tag;
			go.layer = source.layer;
			go.self = source.self;
			go.hideFlags = source.hideFlags;
			map[source] = go;
			map[source.transform] = go.transform;
			if (parent is not null) { go.transform.parentTransform = parent; parent.children.Add(go.transform); }
			foreach (Component c in source.components)
				if (!(c is Transform) && !c.destroyed) map[c] = go.AddRaw(c.GetType());
			foreach (Transform child in source.transform.children) CopyTree(child.gameObject, go.transform, map);
			return go;
		}

		/// <summary>
		/// Gives a new project script's serialised fields that are still null what the engine's
		/// serialiser gives them: strings and arrays and lists empty, [Serializable] classes new.
		/// </summary>
		internal static void Fill(object target, int depth)
		{
			for (Type k = target.GetType(); k != null && k != typeof(object) && k.Assembly != stubs; k = k.BaseType)
				foreach (FieldInfo f in k.GetFields(Declared))
				{
					Type t = f.FieldType;
					if (f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))
						|| t.IsValueType || typeof(Object).IsAssignableFrom(t) || !Serialised(t)) continue;
					object v = f.GetValue(target);
					bool list = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
					if (v is null)
					{
						if (t == typeof(string)) v = "";
						else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
						else if (list || depth < MaxDepth) v = Create(t);
						else continue;
						f.SetValue(target, v);
					}
					if (t != typeof(string) && !t.IsArray && !list && depth < MaxDepth) Fill(v, depth + 1);
				}
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			for (Type k = from.GetType(); k != null && k != typeof(object); k = k.BaseType)
			{
				bool own = k.Assembly == stubs;
				foreach (FieldInfo f in k.GetFields(Declared))
				{
					if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!own && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serialised(f.FieldType))) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
				}
			}
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value is null) return null;
			if (value is Object uo) return map.TryGetValue(uo, out Object copy) ? copy : uo;
			Type type = value.GetType();
			if (type.IsValueType || value is string) return value;
			if (value is Array array && type.GetArrayRank() == 1)
			{
				Array result = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) result.SetValue(CopyValue(array.GetValue(i), map, depth), i);
				return result;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList result = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) result.Add(CopyValue(item, map, depth));
				return result;
			}
			if ((type.Assembly == stubs || type.IsDefined(typeof(SerializableAttribute), false) && !IsSystem(type)) && !(value is Delegate))
			{
				if (depth >= MaxDepth) return null;
				object result = Create(type);
				CopyFields(value, result, map, depth + 1);
				return result;
			}
			return value;
		}

		// Whether the engine would serialise a field of this type in a project class.
		static bool Serialised(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0]);
			if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericTypeDefinition) return false;
			return t.Assembly == stubs || !IsSystem(t) && t.IsDefined(typeof(SerializableAttribute), false);
		}

		static bool Element(Type t)
		{
			return !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && Serialised(t);
		}

		static bool IsSystem(Type t) { return t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.")); }

		sealed class ReferenceComparer : IEqualityComparer<Object>
		{
			internal static readonly ReferenceComparer Instance = new ReferenceComparer();
			public bool Equals(Object x, Object y) { return ReferenceEquals(x, y); }
			public int GetHashCode(Object o) { return RuntimeHelpers.GetHashCode(o); }
		}
	}
}
