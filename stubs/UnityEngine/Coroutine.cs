/* Stand-in of the Unity engine: coroutines and what they yield. Working: a coroutine runs to its first
   yield when started, then EngineLoop resumes it after null (next frame), WaitForSeconds (scaled time),
   WaitForSecondsRealtime, WaitForFixedUpdate, WaitForEndOfFrame, a Coroutine (when that one ends) or
   a nested IEnumerator (run in place). */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForSecondsRealtime : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSecondsRealtime(float time) { seconds = time; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly string method;
		internal readonly IEnumerator routine;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int waitFrame;
		internal double resumeAt;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			this.owner = owner;
			this.routine = routine;
			this.method = method;
			stack.Push(routine);
		}

		// Whether a coroutine waiting on null, seconds or another coroutine may go on in this frame.
		internal bool Ready
		{
			get
			{
				if (done || waitFrame >= Time.frameCount && !(wait is Coroutine)) return false;
				if (wait is WaitForSeconds) return Time.frameTime + Time.Epsilon >= resumeAt;
				if (wait is WaitForSecondsRealtime) return Time.realTime + Time.Epsilon >= resumeAt;
				if (wait is Coroutine other) return other.done;
				return !(wait is WaitForEndOfFrame || wait is WaitForFixedUpdate);
			}
		}

		// Runs the coroutine to its next yield (or its end) and records what it waits for.
		internal void Advance()
		{
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, owner); Finish(); return; }
				if (done) return;
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) { Finish(); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { stack.Push(nested); continue; }
				if (y is Coroutine other && other.done) continue;
				wait = y;
				waitFrame = Time.frameCount;
				if (y is WaitForSeconds ws) resumeAt = Time.frameTime + ws.seconds;
				else if (y is WaitForSecondsRealtime wr) resumeAt = Time.realTime + wr.seconds;
				return;
			}
		}

		// Ends the coroutine and resumes at once the coroutines that wait on it.
		void Finish()
		{
			done = true;
			foreach (Coroutine c in EngineLoop.coroutines.ToArray())
				if (c.wait == this && !c.done && c.owner.gameObject.activeInHierarchy) c.Advance();
		}
	}
}
