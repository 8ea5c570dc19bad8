/* Small working replacement of iTween: Hash and the per-frame forms MoveUpdate and LookUpdate,
 * which the scripts call every frame (with a GameObject or, as the camera script does, a
 * Transform). Each call moves the transform toward "position", or turns it to face "looktarget"
 * (a Transform or a Vector3), by the part of the way that this frame's Time.deltaTime is of
 * "time" (1 s when not given), so the movement eases out and arrives in about that time; a time
 * of 0 goes there at once. */
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour {
	/// <summary>A Hashtable of the name, value pairs given one after the other.</summary>
	public static Hashtable Hash(params object[] args) {
		if (args.Length % 2 != 0) {
			Debug.LogError("iTween Error: Hash requires an even number of arguments!");
			return null;
		}
		Hashtable table = new Hashtable(args.Length / 2);
		for (int i = 0; i < args.Length; i += 2)
			table[args[i]] = args[i + 1];
		return table;
	}

	public static void MoveUpdate(GameObject target, Hashtable args) {
		if (target != null)
			MoveUpdate(target.transform, args);
	}

	public static void MoveUpdate(Transform target, Hashtable args) {
		if (target == null || args == null)
			return;
		Vector3 pos;
		if (!Point(args["position"], out pos))
			return;
		target.position = Vector3.Lerp(target.position, pos, Step(args));
	}

	public static void LookUpdate(GameObject target, Hashtable args) {
		if (target != null)
			LookUpdate(target.transform, args);
	}

	public static void LookUpdate(Transform target, Hashtable args) {
		if (target == null || args == null)
			return;
		Vector3 point;
		if (!Point(args["looktarget"], out point))
			return;
		Vector3 dir = point - target.position;
		if (dir.sqrMagnitude < 1e-10f)
			return;
		target.rotation = Quaternion.Slerp(target.rotation, Quaternion.LookRotation(dir, Vector3.up), Step(args));
	}

	/// <summary>The position of a Transform, or a Vector3 as it is; false for anything else.</summary>
	static bool Point(object o, out Vector3 point) {
		Transform t = o as Transform;
		point = t != null ? t.position : o is Vector3 ? (Vector3)o : Vector3.zero;
		return t != null || o is Vector3;
	}

	/// <summary>Part of the way to cover this frame: deltaTime over "time", 1 when time is 0.</summary>
	static float Step(Hashtable args) {
		float time = args["time"] != null ? Convert.ToSingle(args["time"]) : 1f;
		return time <= 0f ? 1f : Mathf.Clamp01(Time.deltaTime / time);
	}
}
