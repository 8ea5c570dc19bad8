/* Stand-in of the cakeslice outline effect: Outline (per renderer: colour index, erase flag) and the
 * camera's OutlineEffect, reachable through Instance once it has woken. They draw nothing. */
using UnityEngine;

namespace cakeslice
{
	public class Outline : MonoBehaviour
	{
		public int color;
		public bool eraseRenderer;
	}

	public class OutlineEffect : MonoBehaviour
	{
		public static OutlineEffect Instance { get; private set; }

		public bool updateOutlines = true;

		void Awake() {
			Instance = this;
		}

		void OnDestroy() {
			if (Instance == this) {
				Instance = null;
			}
		}
	}
}
