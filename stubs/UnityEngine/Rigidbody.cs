/* Stand-in of the Unity engine: Rigidbody, plainly. It keeps its values; AddForce and
 * AddExplosionForce change the velocity as one fixed step of a force (ForceMode.Force) on its mass
 * would, and nothing on a kinematic body. It is not moved by its velocity. */
using System;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		float bodyMass = 1f;
		bool kinematic;
		[NonSerialized] Vector3 bodyVelocity;

		public float mass { get { return bodyMass; } set { bodyMass = value; } }
		public bool isKinematic { get { return kinematic; } set { kinematic = value; } }
		public Vector3 velocity { get { return bodyVelocity; } set { bodyVelocity = value; } }

		public void AddForce(Vector3 force)
		{
			if (!kinematic)
				bodyVelocity = bodyVelocity + force * (Time.fixedDeltaTime / bodyMass);
		}

		/// <summary>Pushes away from explosionPosition, the force falling linearly to nothing at
		/// explosionRadius (a radius of 0 pushes with the full force at any distance).</summary>
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			Vector3 away = transform.position - explosionPosition;
			float distance = Vector3.Distance(transform.position, explosionPosition);
			if (explosionRadius > 0f && distance > explosionRadius)
				return;
			float strength = explosionRadius > 0f ? explosionForce * (1f - distance / explosionRadius) : explosionForce;
			AddForce((distance > 0f ? away * (1f / distance) : Vector3.up) * strength);
		}
	}
}
