/* Stand-in of Unity's Standard Assets image effects: Bloom and SunShafts of
 * UnityStandardAssets.ImageEffects and, from the Unity 4 (Pro) image effects, AntialiasingAsPostEffect.
 * Components that keep what is set on them and draw nothing. */
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Bloom : MonoBehaviour
	{
		/// <summary>The bloom's strength and threshold, as the SetIntensity and SetThreshold messages that
		/// bloom controls send to the camera set them.</summary>
		public float bloomIntensity = 0.5f, bloomThreshold = 0.5f;

		void SetIntensity(float intensity) {
			bloomIntensity = intensity;
		}

		void SetThreshold(float threshold) {
			bloomThreshold = threshold;
		}

		/// <summary>The last fade asked for by ArtisticFadeInAndOut: ramp-up, pause and ramp-down times,
		/// peak intensity, threshold and tint.</summary>
		public float fadeIncreaseSpeed, fadePause, fadeDecreaseSpeed, fadeIntensity, fadeThreshold;
		public Color fadeColor = Color.white;

		public void ArtisticFadeInAndOut(float increaseSpeed, float pause, float decreaseSpeed, float intensity, float threshold) {
			ArtisticFadeInAndOut(increaseSpeed, pause, decreaseSpeed, intensity, threshold, Color.white);
		}

		public void ArtisticFadeInAndOut(float increaseSpeed, float pause, float decreaseSpeed, float intensity, float threshold, Color color) {
			fadeIncreaseSpeed = increaseSpeed;
			fadePause = pause;
			fadeDecreaseSpeed = decreaseSpeed;
			fadeIntensity = intensity;
			fadeThreshold = threshold;
			fadeColor = color;
		}
	}

	public class SunShafts : MonoBehaviour
	{
	}
}

public class AntialiasingAsPostEffect : MonoBehaviour
{
}
