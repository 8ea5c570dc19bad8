/* Stand-in of the Unity engine: Physics, RaycastHit and QueryTriggerInteraction, plainly, on the
 * axis-aligned bounds of the colliders (see Collider). Casts test enabled colliders of active objects
 * in the layer mask: a ray against the bounds (slab test), a sphere or capsule as a ray from its
 * centre against the bounds grown by its half size. A ray or sphere misses what it starts inside;
 * CapsuleCastAll reports those at distance 0 with point zero. Triggers are hit unless Ignore is asked.
 * Each fixed step sends OnTriggerEnter, OnTriggerStay and OnTriggerExit (argument: the other collider)
 * to both objects of each pair of enabled colliders of active objects whose bounds start, keep and stop
 * overlapping, where one is a trigger and one is a CharacterController or has a Rigidbody; a pair
 * that is disabled, deactivated, destroyed or ignored stops overlapping. No collision messages. */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	public struct RaycastHit
	{
		Vector3 hitPoint;
		float hitDistance;
		Collider hitCollider;

		internal RaycastHit(Collider collider, Vector3 point, float distance)
		{
			hitCollider = collider;
			hitPoint = point;
			hitDistance = distance;
		}

		public Vector3 point { get { return hitPoint; } set { hitPoint = value; } }
		public float distance { get { return hitDistance; } set { hitDistance = value; } }
		public Collider collider { get { return hitCollider; } }

		/// <summary>The transform of the hit collider's Rigidbody, or of the collider when it has none.</summary>
		public Transform transform
		{
			get
			{
				if (hitCollider == null)
					return null;
				Rigidbody body = hitCollider.attachedRigidbody;
				return body != null ? body.transform : hitCollider.transform;
			}
		}
	}

	public static partial class Physics
	{
		const int DefaultRaycastLayers = -5;
		static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
		static Dictionary<(int, int), Collider[]> touching = new Dictionary<(int, int), Collider[]>();

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
			int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Nearest(Cast(origin, direction, Vector3.zero, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
			int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Cast(origin, direction, Vector3.zero, maxDistance, layerMask, queryTriggerInteraction, false).Count > 0;
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
			int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Nearest(Cast(origin, direction, new Vector3(radius, radius, radius), maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
		}

		public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity,
			int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			Vector3 half = new Vector3(Math.Abs(point1.x - point2.x) / 2f + radius, Math.Abs(point1.y - point2.y) / 2f + radius, Math.Abs(point1.z - point2.z) / 2f + radius);
			return Cast((point1 + point2) * 0.5f, direction, half, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
		}

		/// <summary>Stops or resumes trigger messages and CharacterController blocking between the two colliders.</summary>
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (ignore)
				ignored.Add(Key(collider1, collider2));
			else
				ignored.Remove(Key(collider1, collider2));
		}

		static (int, int) Key(Collider a, Collider b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? (x, y) : (y, x);
		}

		static bool Usable(Collider c)
		{
			return c != null && c.enabled && c.gameObject.activeInHierarchy;
		}

		/// <summary>Whether other stops the controller: a usable non-trigger collider outside the controller's own object and children.</summary>
		internal static bool Blocks(CharacterController controller, Collider other)
		{
			return Usable(other) && !other.isTrigger && !ignored.Contains(Key(controller, other)) && !other.transform.IsChildOf(controller.transform);
		}

		static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, Vector3 half, float maxDistance, int layerMask, QueryTriggerInteraction query, bool keepStartOverlaps)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			float length = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y + direction.z * direction.z);
			if (length == 0f)
				return hits;
			Vector3 dir = direction * (1f / length);
			float[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z }, h = { half.x, half.y, half.z };
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (!Usable(c) || (layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && query == QueryTriggerInteraction.Ignore))
					continue;
				Bounds box = c.bounds;
				Vector3 min = box.min, max = box.max;
				float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
				float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
				for (int i = 0; i < 3; i++)
				{
					float a = lo[i] - h[i], b = hi[i] + h[i];
					if (d[i] == 0f)
					{
						if (o[i] < a || o[i] > b)
							exit = float.NegativeInfinity;
						continue;
					}
					float t1 = (a - o[i]) / d[i], t2 = (b - o[i]) / d[i];
					enter = Math.Max(enter, Math.Min(t1, t2));
					exit = Math.Min(exit, Math.Max(t1, t2));
				}
				if (enter > exit || exit < 0f || enter > maxDistance || (enter < 0f && !keepStartOverlaps))
					continue;
				if (enter < 0f)
				{
					hits.Add(new RaycastHit(c, Vector3.zero, 0f));
					continue;
				}
				Vector3 at = origin + dir * enter;
				hits.Add(new RaycastHit(c, new Vector3(Mathf.Clamp(at.x, min.x, max.x), Mathf.Clamp(at.y, min.y, max.y), Mathf.Clamp(at.z, min.z, max.z)), enter));
			}
			return hits;
		}

		static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
		{
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			foreach (RaycastHit hit in hits)
				if (hit.distance < hitInfo.distance)
					hitInfo = hit;
			return hits.Count > 0;
		}

		static partial void OnFixedStep()
		{
			List<Collider> live = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (Usable(c))
					live.Add(c);
			Bounds[] box = new Bounds[live.Count];
			for (int i = 0; i < live.Count; i++)
				box[i] = live[i].bounds;
			Dictionary<(int, int), Collider[]> now = new Dictionary<(int, int), Collider[]>();
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++)
					if (box[i].Intersects(box[j]) && Triggers(live[i], live[j]))
						now[Key(live[i], live[j])] = new Collider[] { live[i], live[j] };
			Dictionary<(int, int), Collider[]> before = touching;
			touching = now;
			foreach (KeyValuePair<(int, int), Collider[]> pair in before)
				if (!now.ContainsKey(pair.Key))
					Send("OnTriggerExit", pair.Value);
			foreach (KeyValuePair<(int, int), Collider[]> pair in now)
				Send(before.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter", pair.Value);
		}

		static bool Triggers(Collider a, Collider b)
		{
			if (!a.isTrigger && !b.isTrigger || a.gameObject == b.gameObject || ignored.Contains(Key(a, b)))
				return false;
			Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
			if (ra != null && ra == rb)
				return false;
			return ra != null || rb != null || a is CharacterController || b is CharacterController;
		}

		static void Send(string message, Collider[] pair)
		{
			if (pair[0] != null)
				pair[0].gameObject.SendMessage(message, pair[1], SendMessageOptions.DontRequireReceiver);
			if (pair[1] != null)
				pair[1].gameObject.SendMessage(message, pair[0], SendMessageOptions.DontRequireReceiver);
		}
	}
}
