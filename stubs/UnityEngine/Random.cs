/* Stand-in of the Unity engine: Random, pseudo-random numbers from System.Random seeded from the clock. */
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random(Environment.TickCount);

		public static void InitState(int seed) { rng = new System.Random(seed); }

		// A float in [0, 1].
		public static float value { get { return (float)rng.NextDouble(); } }

		// A float between min and max, both included.
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// An int from min up to max, max left out (min when they are equal).
		public static int Range(int min, int max) { return min + (int)(rng.NextDouble() * ((long)max - min)); }

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do {
					v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				} while (v.sqrMagnitude > 1f);
				return v;
			}
		}
	}
}
