/*
 * Destroys or hides its own object unless enough of the listed DestroyBySwitch components would
 * keep their targets; the check runs once at Start. Each destroyer that does not want to be
 * destroyed counts as one survival vote. Reaching levelNeeded outside New Game Plus adds one more
 * vote.
 */
using UnityEngine;

public class DestroyMultiOption : MonoBehaviour
{		
	private PersistentData pData;
		
	public int neededToSurvive = 1;
	public bool destroyGob = true;
	public DestroyBySwitch[] allDestroyers;	
	public int levelNeeded;
	
	private void Start()
	{
		this.pData = PersistentData.FindPersistenData();
		CheckDestroyers();
	}
	
	private void CheckDestroyers()
	{
		if( ValueTriggered() )
			DestroyThis();
	}
	
	public bool ValueTriggered()
	{
		int surviveCount = 0;
		
		foreach( DestroyBySwitch desBySwitch in allDestroyers )
		{
			if( !desBySwitch.WantsToBeDestroyed() )
				surviveCount++;	
		}
		
		if( levelNeeded > 0 )
		{
			if( !pData.IsNewGamePlus && pData.GetPlayerLevel() >= levelNeeded )
				surviveCount++;	
		}
		
		// True means too few votes. With neededToSurvive 1, no surviving destroyer and no level
		// vote give 0 < 1, so the object goes.
		return surviveCount < neededToSurvive;
	}
	
	private void DestroyThis()
	{
		if( destroyGob )
			Destroy( gameObject );
		else gameObject.SetActive( false );
	}
	
	public void ActivateGob()
	{
		gameObject.SetActive( true );
	}
	
	public void ReactivateIfNoSwitch()
	{
		if( ValueTriggered() )
			gameObject.SetActive( true );
		else gameObject.SetActive( false );
	}
	
	public void ReactivateIfSwitch()
	{
		if( !ValueTriggered() )
			gameObject.SetActive( true );
		else gameObject.SetActive( false );
	}
}
