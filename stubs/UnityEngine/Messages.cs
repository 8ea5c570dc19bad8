/* Stand-in of the Unity engine: how messages reach scripts. Methods are found by name through reflection
   on every MonoBehaviour of an object, at any access level and in base classes; they take no argument or
   one; one returning IEnumerator is started as a coroutine. An exception in a script is logged, as the
   engine does, and the caller goes on. */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	internal static class Messages
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

		static MethodInfo[] Candidates(Type type, string name)
		{
			if (cache.TryGetValue((type, name), out MethodInfo[] found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type k = type; k != null && k != typeof(MonoBehaviour) && k != typeof(object); k = k.BaseType)
				foreach (MethodInfo m in k.GetMethods(Declared))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
			return cache[(type, name)] = list.ToArray();
		}

		// The method a message with this value calls: one taking the value, else one taking nothing (and
		// for no value, one taking nothing, else one taking a reference that gets null).
		internal static MethodInfo Find(Type type, string name, object value, bool allowOne = true)
		{
			MethodInfo none = null, one = null;
			foreach (MethodInfo m in Candidates(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) none = none ?? m;
				else if (allowOne && Accepts(ps[0].ParameterType, value)) one = one ?? m;
			}
			return value == null ? none ?? one : one ?? none;
		}

		static bool Accepts(Type p, object value)
		{
			if (value == null) return !p.IsValueType;
			return p.IsInstanceOfType(value) || p.IsPrimitive && value.GetType().IsPrimitive;
		}

		internal static object Call(MonoBehaviour mb, MethodInfo m, object value, bool startRoutine)
		{
			try
			{
				object r = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { value });
				if (startRoutine && r is IEnumerator routine) mb.StartCoroutine(routine);
				return r;
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException, mb); }
			catch (ArgumentException e) { Debug.LogException(e, mb); }
			return null;
		}

		// An engine message without argument (Awake, Start, Update...).
		internal static void Call(MonoBehaviour mb, string message)
		{
			MethodInfo m = Find(mb.GetType(), message, null, false);
			if (m != null) Call(mb, m, null, true);
		}

		internal static void Send(GameObject go, string name, object value, SendMessageOptions options, bool upwards, bool broadcast)
		{
			bool received = false;
			if (upwards)
				for (Transform t = go.transform; t is not null; t = t.parentTransform) received |= SendOne(t.gameObject, name, value);
			else
				received = broadcast ? SendTree(go, name, value) : SendOne(go, name, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		static bool SendTree(GameObject go, string name, object value)
		{
			bool received = SendOne(go, name, value);
			foreach (Transform child in go.transform.children.ToArray()) received |= SendTree(child.gameObject, name, value);
			return received;
		}

		// Messages are not sent to inactive objects; every MonoBehaviour, enabled or not, receives them.
		static bool SendOne(GameObject go, string name, object value)
		{
			if (!go.activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
				MethodInfo m = Find(mb.GetType(), name, value);
				if (m == null) continue;
				received = true;
				Call(mb, m, value, true);
			}
			return received;
		}
	}
}
