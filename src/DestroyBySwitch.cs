/*
 * Removes or deactivates a target object when the saved switch state matches a configured
 * condition. The check runs once in Start if triggerMode is Start, and CheckSwitchs runs it on
 * demand. ValueTriggered reads the condition one of three ways: a single switch's on/off state, a
 * single switch's numeric value against switchValue, or how many switches in byActiveCount are in
 * switchStateToDestroy, also against switchValue. WantsToBeDestroyed inverts that result when
 * destroyIfTrue is false, and other components call it to poll the decision without acting on it.
 */
using UnityEngine;

public class DestroyBySwitch : MonoBehaviour
{
	public TriggerMode triggerMode = TriggerMode.Start;
	public GameObject targetGob;
	public E_PSwitchs refSwitch = E_PSwitchs.PS_NULL;
	public int switchValue = -1;
	public SwitchValue switchValueStateToDestroy;
	public bool switchStateToDestroy = true;
	public bool destroyGob = true;
	public bool destroyIfTrue = true;
	public E_PSwitchs[] byActiveCount;
	
	private PersistentData pData;
		
	private void Start()
	{
		this.pData = PersistentData.FindPersistenData();
		TryToTrigger( TriggerMode.Start );
	}
	
	/// <summary>
	/// Falls back to this component's own object when no targetGob is assigned, so every action
	/// works without a separate target.
	/// </summary>
	private GameObject target
	{
		get
		{
			if( targetGob != null )
				return targetGob;
			else return gameObject;
		}
	}
	
	private void TryToTrigger( TriggerMode triggeredAs )
	{
		if( triggeredAs == triggerMode )
			CheckSwitchs();
	}
	
	public bool ValueTriggered()
	{
		// Fetches persistent data again so that callers such as DestroyMultiOption can query this
		// component before its Start has run.
		if( pData == null )
			pData = PersistentData.FindPersistenData();
		
		// A negative switchValue, such as the default -1, selects the plain on/off check at the
		// end; zero or above selects a numeric comparison.
		if( switchValue > -1 )
		{
			if( byActiveCount.Length > 0 )
			{
				// Example: three listed switches, two of them matching switchStateToDestroy, and
				// switchValue 2 with GreaterOrEqual give 2 >= 2, which is true.
				int triggeredCount = 0;
				
				foreach( E_PSwitchs trigerSwitch in byActiveCount )
				{
					if( pData.Switchs.IsActive( trigerSwitch ) == switchStateToDestroy )
						triggeredCount++;
				}
				
				switch( switchValueStateToDestroy )
				{
				case SwitchValue.GreaterOrEqual:
					return triggeredCount >= switchValue;
				case SwitchValue.LesserOrEqual:
					return triggeredCount <= switchValue;
				case SwitchValue.Equal:
					return triggeredCount == switchValue;
				// Any other comparison, including Different, needs the count to differ from
				// switchValue.
				default:
					return triggeredCount != switchValue;
				}
			}
			else
			{
				switch( switchValueStateToDestroy )
				{
				case SwitchValue.GreaterOrEqual:
					return pData.Switchs.GreaterThan( refSwitch, switchValue );
				case SwitchValue.LesserOrEqual:
					return pData.Switchs.LesserThan( refSwitch, switchValue );
				case SwitchValue.Equal:
					return pData.Switchs.EqualValue( refSwitch, switchValue );
				default:
					return !pData.Switchs.EqualValue( refSwitch, switchValue );
				}
			}
		}
		else return pData.Switchs.IsActive( refSwitch ) == this.switchStateToDestroy;
	}
	
	public void CheckSwitchs()
	{
		if( WantsToBeDestroyed() )
			DestroyThis();
	}
	
	public bool WantsToBeDestroyed()
	{
		if( ValueTriggered() )
		{
			if( this.destroyIfTrue )
				return true;			
		}
		else
		{
			if( !this.destroyIfTrue )
				return true;
		}
		
		return false;
	}
	
	private void DestroyThis()
	{
		// With destroyGob false the target is only hidden, so ActivateGob or the Reactivate
		// methods can show it again.
		if( destroyGob )
			MonoBehaviour.Destroy( target );
		else target.SetActive( false );
	}
	
	public void ActivateGob()
	{
		target.SetActive( true );
	}
	
	public void DeactivateGob()
	{
		target.SetActive( false );
	}
	
	/// <summary>
	/// Shows the target exactly when the condition holds and hides it otherwise; ReactivateIfSwitch
	/// below does the opposite.
	/// </summary>
	public void ReactivateIfNoSwitch()
	{
		if( ValueTriggered() )
			target.SetActive( true );
		else target.SetActive( false );
	}
	
	public void ReactivateIfSwitch()
	{
		if( !ValueTriggered() )
			target.SetActive( true );
		else target.SetActive( false );
	}
}
