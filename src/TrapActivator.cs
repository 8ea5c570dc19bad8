/*
 * Starts every CuchillaTrap in allTraps while the player is inside the area and stops them all
 * when the player leaves. OnChildrenEnter, received from child colliders, launches ActivateTraps.
 * That coroutine waits until every trap reports inactive before starting any of them.
 */
using UnityEngine;
using System.Collections;

public class TrapActivator : MonoBehaviour {
	
	public UnityEngine.GameObject[] allTraps;
	public CuchillaTrap[] cuchillaTraps;
		
	private bool trapsState = false;
	private bool activatingTraps = false;
	
	void Awake () {
		// Replaces any assigned array, so cuchillaTraps always lines up with allTraps.
		cuchillaTraps = new CuchillaTrap[allTraps.Length];
		for( int i = 0; i < allTraps.Length; i++ )
		{
			cuchillaTraps[i] = allTraps[i].GetComponent<CuchillaTrap>();
		}
	}
	
	void OnChildrenEnter( Collider other )
	{
		if( other.CompareTag("Player") )
		{
			trapsState = true;
			
			// activatingTraps keeps a single waiting coroutine running; further entries only set
			// trapsState.
			if( !activatingTraps )
			{
				activatingTraps = true;
			    StartCoroutine( ActivateTraps() );
			}
		}
	}
	
	IEnumerator ActivateTraps()
	{
		foreach( CuchillaTrap trap in cuchillaTraps )
		{			
			while ( trap != null && trap.IsTrapActive() )
				yield return 0;
		}
		
		// Checked again after the wait, so the traps are not started if the player left in the
		// meantime.
		if( trapsState )
		{
			foreach( CuchillaTrap trap in cuchillaTraps )
			{	
				if( trap != null && trap.gameObject.activeSelf )
				{
					trap.StartTraps();
				}
			}
		}
		
		activatingTraps = false;
	}
	
	void OnTriggerExit( Collider other )
	{
		if( other.CompareTag("Player") )
		{
			trapsState = false;
			
			foreach( CuchillaTrap trap in cuchillaTraps )
			{
				if( trap != null )
					trap.StopTraps();
			}
		}
	}
	
	public void DestroyTrapActivator()
	{
		foreach( CuchillaTrap trap in cuchillaTraps )
		{
			if( trap != null )
				trap.StopTraps();
		}
		
		Destroy( gameObject );
	}
}
