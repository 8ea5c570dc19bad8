/* Stand-in of the Unity engine: CharacterController and CollisionFlags, plainly. The controller is an
 * upright box (radius across, height tall) for Physics. Move shifts the transform by the motion
 * across freely; going down it stops on the top of the highest non-trigger collider under its
 * footprint that was below its bottom, and then reports Below (isGrounded) when it rests within a
 * small skin of it (a move with no downward part touches nothing below); going up it stops under a non-trigger collider above it and reports Above. */
using System;

namespace UnityEngine
{
	[Flags]
	public enum CollisionFlags
	{
		None = 0,
		Above = 2,
		Below = 4
	}

	public class CharacterController : Collider
	{
		const float Skin = 0.01f;
		Vector3 controllerCenter = Vector3.zero;
		float controllerRadius = 0.5f, controllerHeight = 2f;
		[NonSerialized] bool grounded;

		public Vector3 center { get { return controllerCenter; } set { controllerCenter = value; } }
		public float radius { get { return controllerRadius; } set { controllerRadius = value; } }
		public float height { get { return controllerHeight; } set { controllerHeight = value; } }
		public bool isGrounded { get { return grounded; } }
		internal override Vector3 LocalCenter { get { return controllerCenter; } }
		internal override Vector3 LocalSize
		{
			get { float d = 2f * controllerRadius; return new Vector3(d, Math.Max(controllerHeight, d), d); }
		}

		public CollisionFlags Move(Vector3 motion)
		{
			CollisionFlags flags = CollisionFlags.None;
			if (!enabled || !gameObject.activeInHierarchy)
				return flags;
			Bounds own = bounds;
			Vector3 min = own.min, max = own.max;
			float floor = float.NegativeInfinity, ceiling = float.PositiveInfinity;
			// Only a move up or down can meet a floor or a ceiling.
			if (motion.y != 0f)
				foreach (Collider other in Object.FindObjectsOfType<Collider>())
				{
					if (!Physics.Blocks(this, other))
						continue;
					Bounds box = other.bounds;
					Vector3 omin = box.min, omax = box.max;
					if (omin.x >= max.x + motion.x || omax.x <= min.x + motion.x || omin.z >= max.z + motion.z || omax.z <= min.z + motion.z)
						continue;
					if (omax.y <= min.y + Skin)
						floor = Math.Max(floor, omax.y);
					else if (omin.y >= max.y - Skin)
						ceiling = Math.Min(ceiling, omin.y);
				}
			float dy = motion.y;
			if (dy < 0f && min.y + dy <= floor + Skin)
			{
				dy = floor - min.y;
				flags |= CollisionFlags.Below;
			}
			else if (dy > 0f && max.y + dy >= ceiling - Skin)
			{
				dy = Math.Max(0f, Math.Min(dy, ceiling - max.y));
				flags |= CollisionFlags.Above;
			}
			transform.position = transform.position + new Vector3(motion.x, dy, motion.z);
			grounded = (flags & CollisionFlags.Below) != 0;
			return flags;
		}
	}
}
