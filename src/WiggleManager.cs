/*
 * Each frame, finds the active wiggle object nearest to the player and sets the camera's PP_Wiggle
 * amplitude from that distance, so closer means stronger. While FadeOut runs, the coroutine's
 * value overrides the distance result. The fadingOut flag stops a second fade from starting.
 */
using UnityEngine;
using System.Collections;

public class WiggleManager : MonoBehaviour {
	
	public GameObject[] allWiggleMods;

	float minAmplitud = 0.0f;
	float maxAmplitud = 0.01f;

	public
	float detectionDistance = 25f;

	LevelEnemies lvlEnemies;
	PP_Wiggle wiggleEffect;
	
	
	void Start() {
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		
		wiggleEffect = Camera.main.GetComponent<PP_Wiggle>();
	}



	
	void Update() {

		// Starting at the limit means that with no active object nearer than detectionDistance the
		// value stays at the limit, and the effect is disabled.
		float usedDistance = detectionDistance;
		
		foreach(GameObject mod in allWiggleMods){
			
			if(mod != null){
				float dist = Vector3.Distance(mod.transform.position, lvlEnemies.PlayerGObj.transform.position);
				if(mod.activeSelf && dist < usedDistance){
					usedDistance = dist;
				}
			}


			
		}



		if (fadingOut) {
			wiggleEffect.amplitude = fadingValue;
				
		} else {
			SetWiggleBasedOnDistance(usedDistance);

		}



	}

	public void SetWiggleBasedOnDistance(float distance){
		
		
		
		if(distance < detectionDistance){
			wiggleEffect.enabled = true;
			// Example: detectionDistance 25 and distance 5 give (25 - 5) / 25 = 0.8, so the
			// amplitude is 0.008.
			wiggleEffect.amplitude = Mathf.Lerp(minAmplitud, maxAmplitud, (detectionDistance - distance)/ detectionDistance);
		}else{
			wiggleEffect.amplitude = minAmplitud;
			wiggleEffect.enabled = false;
		}
		
	}

	float fadingValue;
	bool fadingOut = false;
	public void FadeOut(float duration){
		if(!fadingOut){
			StartCoroutine( this.FadeOutEffect(duration) );
		}
	}

	IEnumerator FadeOutEffect(float fadeDuration){
		float startingValue = wiggleEffect.amplitude;
		float startAt = Time.time;
		
		fadingValue = startingValue;
		fadingOut = true;
		
		do{
			
			yield return 0;
			
			fadingValue = Mathf.Lerp(startingValue, 0, (Time.time - startAt)/fadeDuration);
		}while(Time.time < startAt+fadeDuration);
		
		fadingValue = 0;
		fadingOut = false;
	}
	
}
