/*
 * Base for switch components. Start caches the persistent data and its switch set, which derived
 * classes use through Switchs. OnTriggerSwitch applies one Switch according to its style and
 * returns the switch's new on/off state.
 */
using UnityEngine;

public class SwitchTrigger : MonoBehaviour
{
	protected PersistentData pData;
	protected PersistentSwitchs Switchs;
	
	protected void Start()
	{
		pData = PersistentData.FindPersistenData();
		Switchs = pData.Switchs;
	}

	protected bool OnTriggerSwitch( Switch affectedSwitch )
	{			
		if( affectedSwitch.triggerStyle == SwitchTriggerStyle.Toggle )
		{
			// Toggle reads the current state, writes its opposite and returns the value written.
			bool activeSwitch = !Switchs.IsActive( affectedSwitch.switchCode );
			Switchs.Active( affectedSwitch.switchCode, activeSwitch );
			return activeSwitch;
		}
		else if( affectedSwitch.triggerStyle == SwitchTriggerStyle.Activate )
		{
			// Activate raises the value to triggerValue via IncreaseUpTo and reports true.
			Switchs.IncreaseUpTo( affectedSwitch.switchCode, affectedSwitch.triggerValue );
			return true;
		}
		else if( affectedSwitch.triggerStyle == SwitchTriggerStyle.Deactivate )
		{
			Switchs.Active( affectedSwitch.switchCode, false );	
			return false;
		}
		
		return false;
	}	
}
