/* Stand-in of the Unity engine: MonoBehaviour, the base of the scripts. Working: coroutines (started by
   IEnumerator or by method name, stopped by name, IEnumerator or Coroutine, and all of them when the
   object goes inactive or is destroyed), Invoke/InvokeRepeating/CancelInvoke/IsInvoking on scaled time,
   and print. Its messages (Awake, Start, Update...) are called by EngineLoop. */
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Coroutines and invokes live in shared EngineLoop lists, and each entry is tagged with its
	/// owner, so stopping or cancelling matches entries by reference to this script.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, live, started;

		public static void print(object message) { Debug.Log(message); }

		// Coroutines

		public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.Find(GetType(), methodName, value);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			if (!CanStart()) return null;
			IEnumerator routine = (IEnumerator)Messages.Call(this, m, value, false);
			return routine == null ? null : Begin(routine, methodName);
		}

		bool CanStart()
		{
			if (IsAlive(this) && gameObject.activeInHierarchy) return true;
			Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
			return false;
		}

		Coroutine Begin(IEnumerator routine, string method)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (method == null && !CanStart()) return null;
			Coroutine c = new Coroutine(this, routine, method);
			EngineLoop.coroutines.Add(c);
			c.Advance();
			return c;
		}

		public void StopCoroutine(string methodName) { Stop(c => c.method == methodName); }

		public void StopCoroutine(IEnumerator routine) { Stop(c => c.routine == routine); }

		public void StopCoroutine(Coroutine routine) { Stop(c => c == routine); }

		public void StopAllCoroutines() { Stop(c => true); }

		void Stop(Predicate<Coroutine> which)
		{
			foreach (Coroutine c in EngineLoop.coroutines)
				if (ReferenceEquals(c.owner, this) && which(c)) c.done = true;
		}

		// Invokes

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }

		/// <summary>
		/// This stub accepts any repeat rate, including the -1 that Invoke passes, whereas Unity
		/// throws when the rate is not above a small positive minimum.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			EngineLoop.invokes.Add(new EngineLoop.Invocation { owner = this, method = methodName, due = Time.frameTime + time, rate = repeatRate });
		}

		public void CancelInvoke() { EngineLoop.invokes.RemoveAll(i => ReferenceEquals(i.owner, this)); }

		public void CancelInvoke(string methodName) { EngineLoop.invokes.RemoveAll(i => ReferenceEquals(i.owner, this) && i.method == methodName); }

		public bool IsInvoking() { return EngineLoop.invokes.Exists(i => ReferenceEquals(i.owner, this)); }

		public bool IsInvoking(string methodName) { return EngineLoop.invokes.Exists(i => ReferenceEquals(i.owner, this) && i.method == methodName); }
	}
}
