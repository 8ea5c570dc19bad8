/*
 * Moves the camera bloom between presets. Preset i is intensities[i] and thresholds[i]; -1, or any
 * index outside the lists, is the level's original bloom. SetBloomValues applies a blend of the
 * original and a preset at once (amount 1 is the whole preset); LerpBloomValues goes from the
 * current values to a preset over a duration. The values are kept here and sent to the bloom
 * camera as SetIntensity and SetThreshold messages, as other bloom controls do.
 */
using UnityEngine;
using System.Collections;

public class BloomChanger : MonoBehaviour {

	public float[] intensities = new float[0];
	public float[] thresholds = new float[0];
	public float originalIntensity = 0.7f;
	public float originalThreshold = 0.5f;
	/// <summary>
	/// Object that receives the bloom messages; the main camera when unset.
	/// </summary>
	public GameObject bloomCamera;

	[HideInInspector]
	public float currentIntensity;
	[HideInInspector]
	public float currentThreshold;

	void Awake()
	{
		currentIntensity = originalIntensity;
		currentThreshold = originalThreshold;
	}

	public void SetBloomValues(int preset, float amount)
	{
		StopAllCoroutines();
		Apply(Mathf.Lerp(originalIntensity, PresetIntensity(preset), amount), Mathf.Lerp(originalThreshold, PresetThreshold(preset), amount));
	}

	public void LerpBloomValues(int preset, float duration)
	{
		StopAllCoroutines();
		StartCoroutine(LerpTo(preset, duration));
	}

	IEnumerator LerpTo(int preset, float duration)
	{
		float fromIntensity = currentIntensity;
		float fromThreshold = currentThreshold;
		float startAt = Time.time;
		while(Time.time < startAt + duration)
		{
			float lerp = (Time.time - startAt) / duration;
			Apply(Mathf.Lerp(fromIntensity, PresetIntensity(preset), lerp), Mathf.Lerp(fromThreshold, PresetThreshold(preset), lerp));
			yield return 0;
		}
		Apply(PresetIntensity(preset), PresetThreshold(preset));
	}

	float PresetIntensity(int preset)
	{
		return preset >= 0 && preset < intensities.Length ? intensities[preset] : originalIntensity;
	}

	float PresetThreshold(int preset)
	{
		return preset >= 0 && preset < thresholds.Length ? thresholds[preset] : originalThreshold;
	}

	void Apply(float intensity, float threshold)
	{
		currentIntensity = intensity;
		currentThreshold = threshold;
		GameObject target = bloomCamera;
		if(target == null && Camera.main != null)
		{
			target = Camera.main.gameObject;
		}
		if(target != null)
		{
			target.SendMessage("SetIntensity", intensity, SendMessageOptions.DontRequireReceiver);
			target.SendMessage("SetThreshold", threshold, SendMessageOptions.DontRequireReceiver);
		}
	}
}
