/*
 * Each frame, picks the zone point the player is most inside and blends the ambient sky colour,
 * fog colour and fog density from their baselines toward that point's values. The weight is 1
 * within fullValueZone and falls linearly to 0 at gradualValueZone. The ambient baseline is read
 * from LevelEnemies each time, while the fog baselines are captured at Start. wasInside remembers
 * last frame's point, so the baselines are written back only once after the player leaves all
 * zones.
 */
using UnityEngine;


// Adjusts RenderSettings.ambientSkyColor and the fogsettings depending on the player's distance from some points.
public class AmbientFogColor : MonoBehaviour {
	public float[] fullValueZone;
	public float[] gradualValueZone;
	public Transform[] maxZoomPoints;
	public bool[] checksY; // If false, it sets the check point's y value to the player's. If true, it uses the point's y value
	public Color[] newAmbientColor;
	public Color[] newFogColor;
	public float[] newFogDensity;
	public bool restoreValuesOnDisable = false;
	protected LevelEnemies lvlEnemies;
	private Color origFogColor;
	private float origFogDensity;
	protected float origDistance = -1;
	protected int wasInside = -1;
	private Vector3 pointRef = Vector3.zero;

	void Start() {		
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		origFogColor = RenderSettings.fogColor;
		origFogDensity = RenderSettings.fogDensity;
	}


	
	void Update() {
		SetCameraDistance();
	}

	void SetCameraDistance() {
		float bestAmount = 0;
		Vector3 playerPos = lvlEnemies.PlayerGObj.transform.position;
		int closestIdx = -1;
		for (int i =0; i < maxZoomPoints.Length; i++) {
			pointRef.x = maxZoomPoints[i].position.x;
			// Without a true checksY entry the point takes the player's height, so only horizontal
			// distance counts.
			pointRef.y = checksY.Length > i && checksY[i]? maxZoomPoints[i].position.y: playerPos.y;
			pointRef.z = maxZoomPoints[i].position.z;
			float distance = Vector3.Distance(pointRef, playerPos);
			if(distance < gradualValueZone[i]) {
				// Example: full 5, gradual 15 and distance 10 give 1-(5/10) = 0.5; distance 3
				// clamps to 0 and gives weight 1. Overlapping zones don't add; the heaviest wins,
				// and ties keep the lower index.
				float amt = Mathf.Max((distance - fullValueZone[i])/(gradualValueZone[i]-fullValueZone[i]), 0f);
				amt = 1f-amt;
				if (amt > bestAmount) {
					closestIdx = i;
					bestAmount = amt;
				}
			}
		}
		if (closestIdx > -1) {
			// Arrays shorter than maxZoomPoints leave that setting untouched for the point.
			if (newAmbientColor.Length > closestIdx)
				RenderSettings.ambientSkyColor = Color.Lerp(lvlEnemies.ambientSkyColor, newAmbientColor[closestIdx], bestAmount);
			if (newFogColor.Length > closestIdx)
	        	RenderSettings.fogColor = Color.Lerp(origFogColor, newFogColor[closestIdx], bestAmount);
	        if (newFogDensity.Length > closestIdx)
	        	RenderSettings.fogDensity = Mathf.Lerp(origFogDensity, newFogDensity[closestIdx], bestAmount);
		}
		else if (wasInside > -1) {
        	RestoreOriginalValues();
		}
		wasInside = closestIdx;
	}
	
	public void RestoreOriginalValues() {
        if (lvlEnemies != null)
        	RenderSettings.ambientSkyColor = lvlEnemies.ambientSkyColor;
        RenderSettings.fogColor = origFogColor;
        RenderSettings.fogDensity = origFogDensity;
	}
	
	void OnDisable() {
		if(restoreValuesOnDisable && wasInside > -1) {
			wasInside = -1;
			RestoreOriginalValues();
		}
	}

	// Draw debug lines for max zoom points
	public void OnDrawGizmos() {
		Gizmos.color = Color.gray;
		if (maxZoomPoints != null) {
			for (int i=0; i<maxZoomPoints.Length; i++) {
				if (maxZoomPoints[i] != null) {
					Vector3 center = maxZoomPoints[i].position;
					Gizmos.DrawWireSphere(center, fullValueZone[i]);
					Gizmos.DrawWireSphere (center, gradualValueZone[i]);
				}
			}
		}
	}
}
