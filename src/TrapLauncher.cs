/*
 * Spawns a copy of prefab as a child at its own position every fInterval seconds while active.
 * Timing follows global time, so each spawn falls fPhase seconds into its interval.
 */
using UnityEngine;
using System.Collections;

public class TrapLauncher : MonoBehaviour {
	
	public float fPhase = 0;
	public float fInterval = 1.0f;
	public UnityEngine.GameObject prefab;
	public bool bActive = false;
	/// <summary>
	/// True while a spawn loop runs, so Start and Activate never start a second one.
	/// </summary>
	private bool looping = false;
	
	void Start () {
		if( !looping )
			StartCoroutine( TrapCoroutine() );
	}
	
	public void Activate()
	{
		// Sets the flag before starting, because TrapCoroutine spawns only if bActive is true when
		// it begins.
		bActive = true;
		if( !looping )
			StartCoroutine( TrapCoroutine() );
	}
	
	public void Deactivate()
	{
		bActive = false;
		looping = false;
		// Stops the spawn loop; objects already spawned stay.
		StopAllCoroutines();
	}
	
	void OnDisable()
	{
		// A deactivated object loses its coroutines, so a later Activate may start the loop again.
		if( !gameObject.activeInHierarchy )
			looping = false;
	}
	
	IEnumerator TrapCoroutine()
	{
		if( bActive )
		{
			looping = true;
			float t, fMod;
		
			t = Time.time;
		
			// Modulo the current time with the interval time to get what is in excess on this interval
			fMod = Mathf.Repeat( t, fInterval );
		
			// Wait for the phase plus (or minus) the module till we are on the right phase
			t = fPhase - fMod;
			// Example: interval 2, phase 0.5 and time 7.2 give fMod 1.2 and t -0.7, raised to 1.3.
			// The first spawn then comes at 8.5, which is 0.5 into its interval.
			t = ( t < 0.0f ) ? t + fInterval : t;
			yield return new WaitForSeconds( t );
		
		
			while( true )
			{
				GameObject gobj = (GameObject)Instantiate( prefab );
				gobj.transform.parent = transform;
				gobj.transform.localPosition = Vector3.zero;
			
				yield return new WaitForSeconds( fInterval );
			}
		}
	}
}
