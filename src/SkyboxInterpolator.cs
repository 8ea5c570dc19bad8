/*
 * Drives the _Blend value of the current skybox material. It either ping-pongs between 0 and 1
 * over time or slides from the current value to a target over the duration given to
 * ChangeInterpolation. The material is written only when the value changes.
 */
using UnityEngine;

public class SkyboxInterpolator : MonoBehaviour {

	public float lerpInterpolation;
	public bool autoInterpolate;
	
	float lastInterpolation = -1f;
	
	void Update() {
		if(autoInterpolate){
			lerpInterpolation = Mathf.PingPong(Time.time,1);
		}else if(movingTo > -1f){
			float percentDone = (Time.time - movingAt)/movingTime;
			lerpInterpolation = Mathf.Lerp(movingFrom, movingTo, percentDone);
			if(percentDone >= 1f){
				movingTime = -1f;
				movingFrom = -1f;
				movingTo = -1f;
				movingAt = -1f;
			}
		}
		
		
		if(lerpInterpolation != lastInterpolation){
			RenderSettings.skybox.SetFloat("_Blend",lerpInterpolation);
			lastInterpolation = lerpInterpolation;
		}
	}
	
	
	
	
	float	movingFrom = -1f,
			movingTo = -1f;
	float	movingTime = -1f,
			movingAt = -1f;
	
	public void ChangeInterpolation(float newValue, float duration){
		if(duration>0f){
			movingTime = duration;
			movingFrom = lerpInterpolation;
			movingTo = newValue;
			movingAt = Time.time;
		}else{
			lerpInterpolation = newValue;
		}
	}
}
