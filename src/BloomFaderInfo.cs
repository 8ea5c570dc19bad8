/*
 * Groups a bloom on/off flag with ramp speeds, a pause, intensity, threshold and colour in one
 * serializable value.
 */
using UnityEngine;

[System.Serializable]
public struct BloomFaderInfo
{
	public bool			useBloom;
	public float		increaseSpeed;
	public float		pause;
	public float		decreaseSpeed;
	public float		intensity;
	public float		threshold;
	public Color		color;
}
