/*
 * Copies one persistent switch's on/off state into the public isActive field once, at Start.
 */
using UnityEngine;

public class TestingTrigger : MonoBehaviour
{
	public E_PSwitchs trigger;
	public bool isActive;

	private PersistentSwitchs Switchs;
		
	private void Start()
	{		 
		Switchs = PersistentData.FindPersistenData().Switchs;
		
		CheckSwitchs();
	}
		
	private void CheckSwitchs()
	{				
		isActive = Switchs.IsActive( trigger );
	}
}
