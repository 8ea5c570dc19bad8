/*
 * Shows a short rising "critical" marker at a world position. A shared instance is picked up in
 * Awake or found on demand, the marker prefab is loaded in Start, and CriticalHit starts a
 * coroutine that spawns the marker, lifts it and destroys it.
 */
using UnityEngine;
using System.Collections;

public class HitManager : MonoBehaviour {

	//shared (all hit managers) variables
	public static HitManager Instance = null;
		
	//local private vars
	protected GameObject critPrefab;
	private float showTime = 0.4f;
	
	void Awake(){
		if (Instance == null){
			Instance = this;
		}
	}

	void Start(){
		critPrefab = Resources.Load("PrefabMisc/Critical") as GameObject;
	}

	//GETTER
	public static HitManager GetHitManager()
	{
		if (Instance == null){
			Instance = FindObjectOfType(typeof(HitManager)) as HitManager;
		}
		
		return Instance;
	}

	public void CriticalHit(Vector3 location)
	{
		StartCoroutine(showCritical(location));
	}
	
	private IEnumerator showCritical(Vector3 location)
	{
		GameObject critObj = (GameObject)Instantiate(critPrefab,location,critPrefab.transform.rotation);
		
		float moved = 0;
		Vector3 finalPosition = location + new Vector3(0,1f,0);
		float waitTime = 0.01f;
		
		// Steps of 0.01 toward showTime 0.4 give 40 steps, so after 0.1 the marker is a quarter of
		// the way, 0.25 units up; WaitForSeconds follows the time scale, so the marker stalls
		// while time is frozen.
		while (moved < showTime)
		{
			moved += waitTime;
			critObj.transform.position = Vector3.Lerp(location,finalPosition,moved/showTime);
			yield return new WaitForSeconds(waitTime);
		}
		Destroy(critObj);
	}
}
