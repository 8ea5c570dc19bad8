/* Stand-in of the Unity engine: Collider and its kinds (BoxCollider, CapsuleCollider, MeshCollider)
 * and PhysicMaterial, plainly: a collider is its axis-aligned world bounds, the local shape's centre
 * put through the transform and its size scaled by the scale of the transform and its parents
 * (rotation is not applied). A MeshCollider is a unit box whatever its mesh. Physics uses these bounds. */
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		bool isEnabled = true;
		bool trigger;
		PhysicMaterial physicMaterial;

		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
		public bool isTrigger { get { return trigger; } set { trigger = value; } }
		public PhysicMaterial material { get { return physicMaterial; } set { physicMaterial = value; } }

		/// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
					if (body != null)
						return body;
				}
				return null;
			}
		}

		public Bounds bounds
		{
			get
			{
				Vector3 scale = transform.lossyScale;
				Vector3 size = LocalSize;
				return new Bounds(transform.TransformPoint(LocalCenter),
					new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), Math.Abs(size.z * scale.z)));
			}
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			return bounds.ClosestPoint(position);
		}

		internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
		internal virtual Vector3 LocalSize { get { return Vector3.zero; } }
	}

	public class BoxCollider : Collider
	{
		Vector3 boxCenter = Vector3.zero, boxSize = Vector3.one;

		public Vector3 center { get { return boxCenter; } set { boxCenter = value; } }
		public Vector3 size { get { return boxSize; } set { boxSize = value; } }
		internal override Vector3 LocalCenter { get { return boxCenter; } }
		internal override Vector3 LocalSize { get { return boxSize; } }
	}

	public class CapsuleCollider : Collider
	{
		Vector3 capsuleCenter = Vector3.zero;
		float capsuleRadius = 0.5f, capsuleHeight = 2f;
		int axis = 1;

		public Vector3 center { get { return capsuleCenter; } set { capsuleCenter = value; } }
		public float radius { get { return capsuleRadius; } set { capsuleRadius = value; } }
		public float height { get { return capsuleHeight; } set { capsuleHeight = value; } }
		/// <summary>The axis of the capsule: 0 x, 1 y, 2 z.</summary>
		public int direction { get { return axis; } set { axis = value; } }
		internal override Vector3 LocalCenter { get { return capsuleCenter; } }
		internal override Vector3 LocalSize
		{
			get
			{
				float d = 2f * capsuleRadius, length = Math.Max(capsuleHeight, d);
				return new Vector3(axis == 0 ? length : d, axis == 1 ? length : d, axis == 2 ? length : d);
			}
		}
	}

	public class MeshCollider : Collider
	{
		bool isConvex;
		Mesh mesh;

		public bool convex { get { return isConvex; } set { isConvex = value; } }
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
		internal override Vector3 LocalSize { get { return Vector3.one; } }
	}

	public class PhysicMaterial : Object
	{
	}
}
