/*
 * Changes persistent switches when an event occurs, using parallel arrays. Index i holds a switch,
 * the value it must compare to, the comparison, the action, the value to apply and the event that
 * checks it. The events are Start, enabling, a message via ActivateTriggers, damage via
 * ApplyDamage, and the player entering the trigger collider; ForceTriggers checks every entry
 * regardless of event. Each entry whose requirement holds applies its action and sends all
 * onTriggerMsg messages. The object is destroyed once every entry's action already holds and
 * extraConds does not trigger.
 */
using UnityEngine;

public class SwitchState : SwitchTrigger
{
	public E_PSwitchs[] switchNames;
	public int[] stateNeeded;
	public SwitchValue[] neededReq;
	public SwitchTriggerType[] triggeredAction;
	public int[] stateTriggered;
	public TriggerMode[] triggerMode;
	
	public DestroyMultiOption extraConds;
	
	public bool destroyIfAllActive = true;
	public string[] onTriggerMsg;
	public GameObject[] msgTarget;
	
	protected void Start()
	{
		base.Start();
		
		// Runs before the Start-mode entries, so an object whose actions were all applied earlier
		// is removed before anything fires again.
		DestroyWhenActive();
		CheckSwitchsWithTrigger( TriggerMode.Start );
	}
	
	private void CheckSwitchsWithTrigger( TriggerMode modeTriggered )
	{
		// Loops over the length of triggerMode, so the other per-entry arrays must be at least as
		// long.
		for( int i = 0; i < triggerMode.Length; ++i )
		{
			if( triggerMode[i] != modeTriggered )
				continue;
			
			TryToTrigger( i );
		}
	}
	
	public void ActivateTriggers()
	{
		CheckSwitchsWithTrigger( TriggerMode.Message );
	}
	
	public void ForceTriggers()
	{
		for( int i = 0; i < triggerMode.Length; ++i )
			TryToTrigger( i );
	}
	
	private void ApplyDamage( DamageInfo dmInfo )
	{
		CheckSwitchsWithTrigger( TriggerMode.Hit );
	}
	
	private void OnTriggerEnter( Collider other )
	{
		// Walks up the parents, so a collider on any child of the Player-tagged object counts.
		if( PlayerTag( other.gameObject ) )
			CheckSwitchsWithTrigger( TriggerMode.TriggerEnter );
	}
	
	private void TryToTrigger( int switchIndex )
	{
		if( ReqMet( switchNames[ switchIndex ], stateNeeded[ switchIndex ], neededReq[ switchIndex ] ) )
		{
			TriggerSwitch( switchNames[ switchIndex ], stateTriggered[ switchIndex ], triggeredAction[ switchIndex ] );			
			// Sent once for each entry that fires, so two entries met on the same event send every
			// message twice.
			SendTriggerMessages();
			DestroyWhenActive();
		}
	}
	
	private void OnEnable()
	{
		CheckSwitchsWithTrigger( TriggerMode.Enable );
	}
	
	private void TriggerSwitch( E_PSwitchs checkSwitch, int state, SwitchTriggerType triggerAction )
	{
		switch( triggerAction )
		{
		case SwitchTriggerType.DecreaseUpTo:
			Switchs.DecreaseUpTo( checkSwitch, state );
			break;
		case SwitchTriggerType.ForceValue:
			Switchs.SetValue( checkSwitch, state );
			break;
		case SwitchTriggerType.IncreaseUpTo:
			Switchs.IncreaseUpTo( checkSwitch, state );
			break;
		}
	}
	
	public bool AllReqsMet()
	{
		// Runs the base Start on demand because other components may ask before this object's
		// Start has run.
		if( Switchs == null )
			base.Start();
		
		for( int i = 0; i < triggerMode.Length; ++i )
		{
			if( !ReqMet( switchNames[ i ], stateNeeded[ i ], neededReq[ i ] ) )
				return false;	
		}
		
		if( extraConds != null )
		{
			// extraConds triggering means its own object would be destroyed, and here that counts
			// as a failed requirement.
			if( extraConds.ValueTriggered() )
				return false;	
		}
		
		return true;
	}
	
	private bool ReqMet( E_PSwitchs checkSwitch, int state, SwitchValue reqNeeded )
	{
		if( Switchs == null )
			base.Start();
		
		switch( reqNeeded )
		{
		case SwitchValue.Equal:
			return Switchs.EqualValue( checkSwitch, state );
		case SwitchValue.GreaterOrEqual:
			return Switchs.GreaterThan( checkSwitch, state );
		case SwitchValue.LesserOrEqual:
			return Switchs.LesserThan( checkSwitch, state );
		case SwitchValue.Different:
			return !Switchs.EqualValue( checkSwitch, state );
		}
		// An unlisted comparison never counts as met.
		return false;
	}
	
	private bool PlayerTag( GameObject son )
	{
		if( son.tag == "Player" )
			return true;
		
		if( son.transform.parent != null )
			return PlayerTag( son.transform.parent.gameObject );
		return false;
	}
	
	private bool IsActive( int index )
	{
		// Tells whether entry index's action has already taken effect. ForceValue needs the exact
		// value; IncreaseUpTo checks GreaterThan and DecreaseUpTo checks LesserThan against
		// stateTriggered.
		switch( triggeredAction[ index ])
		{
		case SwitchTriggerType.ForceValue:
			return Switchs.EqualValue( switchNames[ index ], stateTriggered[ index ] );
		case SwitchTriggerType.IncreaseUpTo:
			return Switchs.GreaterThan( switchNames[ index ], stateTriggered[ index ] );
		case SwitchTriggerType.DecreaseUpTo:
			return Switchs.LesserThan( switchNames[ index ], stateTriggered[ index ] );
		}
		return false;
	}
	
	private void DestroyWhenActive()
	{
		if( destroyIfAllActive && AllActive() )
			Destroy( gameObject );
	}
	
	public bool AllActive()
	{
		if( Switchs == null )
			base.Start();
		
		for( int i = 0; i < switchNames.Length; ++i )
		{
			if( !IsActive( i ) )
				return false;	
		}
		
		if( extraConds != null )
		{
			if( extraConds.ValueTriggered() )
				return false;	
		}
		
		return true;
	}

	private void SendTriggerMessages()
	{
		// msgTarget is indexed by message position, so it needs one target for each entry in
		// onTriggerMsg.
		for( int i = 0; i < onTriggerMsg.Length; ++i )
			msgTarget[ i ].SendMessage( onTriggerMsg[ i ] );
	}
}
