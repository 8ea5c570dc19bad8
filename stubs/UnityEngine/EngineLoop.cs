/* Stand-in of the Unity engine: the frame loop (EngineLoop, which only the stand-in has; the host and
   the tests drive it) and Time. Working, in the order the engine documents: Awake/OnEnable when an
   object becomes active, Start before the first Update, FixedUpdate steps (each followed by the
   physics hook), Update, invokes and coroutines, root motion, LateUpdate, OnGUI, end-of-frame coroutines,
   destruction with OnDisable/OnDestroy, the pending level load, the input hook. Time moves by a fixed
   frame length of 0.02 s, scaled by Time.timeScale. */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal const float FrameLength = 0.02f;

		internal sealed class Invocation
		{
			internal MonoBehaviour owner;
			internal string method;
			internal double due;
			internal float rate;
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
		internal static bool quit, quitSent;

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			DestroyDue();
			Time.BeginFrame();
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.live && !mb.started) { mb.started = true; Messages.Call(mb, "Start"); }

			while (Time.fixedDeltaTime > 0f && Time.fixedTime <= Time.frameTime + Time.Epsilon)
			{
				Time.inFixedStep = true;
				Send("FixedUpdate");
				Guard(Physics.FixedStep);
				Resume(c => c.wait is WaitForFixedUpdate);
				Time.inFixedStep = false;
				Time.fixedTime += Time.fixedDeltaTime;
			}

			Send("Update");
			foreach (Invocation i in invokes.ToArray())
			{
				if (!invokes.Contains(i) || Time.frameTime + Time.Epsilon < i.due) continue;
				if (i.rate > 0f) i.due += i.rate; else invokes.Remove(i);
				System.Reflection.MethodInfo m = Messages.Find(i.owner.GetType(), i.method, null, false);
				if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
				else Messages.Call(i.owner, m, null, true);
			}
			Resume(c => c.Ready);
			Guard(Animator.ApplyRootMotions);
			Send("LateUpdate");
			Send("OnGUI");
			Resume(c => c.wait is WaitForEndOfFrame);

			DestroyDue();
			Application.FinishLevelLoad();
			if (quit && !quitSent)
			{
				quitSent = true;
				foreach (MonoBehaviour mb in behaviours.ToArray())
					if (mb.gameObject.activeInHierarchy) Messages.Call(mb, "OnApplicationQuit");
			}
			Guard(Input.FrameEnd);
		}

		/// <summary>Destroys what is due; also at the start of a frame, for what was destroyed between frames (a scene's Awake).</summary>
		static void DestroyDue()
		{
			foreach (KeyValuePair<Object, double> d in destroys.ToArray())
				if (d.Value <= Time.frameTime + Time.Epsilon) { destroys.Remove(d); DestroyNow(d.Key); }
		}

		/// <summary>Runs frames until that many have run or Application.Quit was called.</summary>
		public static void Run(int frames)
		{
			for (int i = 0; i < frames && !quit; i++) Step();
		}

		/// <summary>Destroys every object at once and resets Time, the loaded level and the quit flag.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parentTransform is null) DestroyNow(go);
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroys.Clear();
			quit = quitSent = false;
			Time.Reset();
			Application.Reset();
			Resources.Reset();
		}

		static void Guard(Action hook)
		{
			try { hook(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		// Sends an engine message to every enabled, active and started behaviour.
		static void Send(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.live && mb.started) Messages.Call(mb, message);
		}

		static void Resume(Predicate<Coroutine> ready)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && !c.owner.destroyed && c.owner.gameObject.activeInHierarchy && ready(c)) c.Advance();
			coroutines.RemoveAll(c => c.done);
		}

		// Brings a behaviour's messages in line with its state: Awake once when its object is first active,
		// OnEnable/OnDisable when it starts or stops being enabled and active; coroutines stop when its
		// object goes inactive.
		internal static void Refresh(MonoBehaviour mb)
		{
			if (mb.destroyed) return;
			bool active = !mb.dying && mb.gameObject.activeInHierarchy;
			if (active && !mb.awoken)
			{
				mb.awoken = true;
				Messages.Call(mb, "Awake");
				if (mb.destroyed) return;
				active = !mb.dying && mb.gameObject.activeInHierarchy;
			}
			bool want = active && mb.enabled;
			if (want && !mb.live) { mb.live = true; Messages.Call(mb, "OnEnable"); }
			else if (!want && mb.live) { mb.live = false; Messages.Call(mb, "OnDisable"); }
			if (!active) mb.StopAllCoroutines();
		}

		internal static void RefreshTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb) Refresh(mb);
			foreach (Transform child in go.transform.children.ToArray()) RefreshTree(child.gameObject);
		}

		internal static void DestroyNow(Object obj)
		{
			if (!Object.IsAlive(obj)) return;
			if (obj is GameObject go)
			{
				go.dying = true;
				RefreshTree(go);
				SendDestroy(go);
				go.transform.Detach();
				Forget(go);
			}
			else if (obj is Component c)
			{
				c.dying = true;
				if (c is MonoBehaviour mb)
				{
					Refresh(mb);
					if (mb.awoken) Messages.Call(mb, "OnDestroy");
				}
				c.gameObject.components.Remove(c);
				Forget(c);
			}
			else obj.destroyed = true;
		}

		static void SendDestroy(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && mb.awoken) Messages.Call(mb, "OnDestroy");
			foreach (Transform child in go.transform.children.ToArray()) SendDestroy(child.gameObject);
		}

		static void Forget(Object obj)
		{
			obj.destroyed = true;
			if (obj is GameObject go)
			{
				objects.Remove(go);
				foreach (Component c in go.components.ToArray()) Forget(c);
				foreach (Transform child in go.transform.children.ToArray()) Forget(child.gameObject);
			}
			else if (obj is MonoBehaviour mb)
			{
				behaviours.Remove(mb);
				mb.StopAllCoroutines();
				mb.CancelInvoke();
			}
		}
	}

	public static class Time
	{
		internal const double Epsilon = 1e-5;
		internal static double frameTime, fixedTime, realTime, unscaled, sinceLevel;
		internal static bool inFixedStep;
		static float delta = EngineLoop.FrameLength;
		static float fixedDelta = EngineLoop.FrameLength;
		static float scale = 1f;
		static int frames;

		public static float time { get { return (float)(inFixedStep ? fixedTime : frameTime); } }
		public static float deltaTime { get { return inFixedStep ? fixedDelta : delta; } }
		public static float fixedDeltaTime { get { return fixedDelta; } set { fixedDelta = value; } }
		public static float timeScale { get { return scale; } set { scale = Math.Max(0f, value); } }
		public static float unscaledTime { get { return (float)unscaled; } }
		public static float unscaledDeltaTime { get { return EngineLoop.FrameLength; } }
		public static float realtimeSinceStartup { get { return (float)realTime; } }
		public static float timeSinceLevelLoad { get { return (float)sinceLevel; } }
		public static int frameCount { get { return frames; } }

		internal static void BeginFrame()
		{
			frames++;
			delta = EngineLoop.FrameLength * scale;
			if (frames == 1) return;
			frameTime += delta;
			sinceLevel += delta;
			unscaled += EngineLoop.FrameLength;
			realTime += EngineLoop.FrameLength;
		}

		internal static void Reset()
		{
			frameTime = fixedTime = realTime = unscaled = sinceLevel = 0;
			inFixedStep = false;
			delta = fixedDelta = EngineLoop.FrameLength;
			scale = 1f;
			frames = 0;
		}
	}
}
