/*
 * At start, shows the red lady object only when the first switch is set and the second is not;
 * ActivateRedLady can also show it directly.
 */
using UnityEngine;

public class NamelessBosque2 : MonoBehaviour {
	
	public E_PSwitchs switchToActivate = E_PSwitchs.PS_DUNGEON4A2;
	public E_PSwitchs switchToDestroy = E_PSwitchs.PS_DUNGEON5A1;
	public GameObject redLady;
	PersistentSwitchs Switchs;
	
	
	void Start()
	{
		Switchs = PersistentData.FindPersistenData().Switchs;
		if(Switchs.IsActive(switchToActivate) && !Switchs.IsActive(switchToDestroy))
		{
			ActivateRedLady();
		}
	}
	
	public void ActivateRedLady()
	{
		redLady.SetActive(true);
	}
}
