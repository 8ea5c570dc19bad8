/*
 * Tracks which wanderers have been freed. At load it destroys each wanderer whose paired switch is
 * already set. Each FreeWandererN message spends one of item 64, sets that wanderer's switch,
 * disables its colliders and plays the freeing cutscene.
 */
using UnityEngine;

public class Mansion4Manager : MonoBehaviour {

	public E_PSwitchs[] wandererSwitchs;
	public GameObject[] wanderers;
	public InteractArea freeWanderersCut;
	
	PersistentData pData;

	void Awake()
	{
		pData = PersistentData.FindPersistenData();
		// wandererSwitchs must be at least as long as wanderers; index i pairs the two arrays.
		for(int i = 0; i < wanderers.Length; i++)
		{
			if(pData.Switchs.IsActive(wandererSwitchs[i]))
			{
				Destroy(wanderers[i]);
			}
		}
	}
	
	void FreeWanderer1()
	{
		FreeWanderer(0);
	}
	
	void FreeWanderer2()
	{
		FreeWanderer(1);
	}
	
	void FreeWanderer3()
	{
		FreeWanderer(2);
	}
	
	void FreeWanderer4()
	{
		FreeWanderer(3);
	}
	
	void FreeWanderer5()
	{
		FreeWanderer(4);
	}
	
	void FreeWanderer6()
	{
		FreeWanderer(5);
	}
	
	void FreeWanderer7()
	{
		FreeWanderer(6);
	}
	
	void FreeWanderer8()
	{
		FreeWanderer(7);
	}
	
	void FreeWanderer(int arrayNum)
	{
		pData.allGear[64].amount--;
		pData.Switchs.Active(wandererSwitchs[arrayNum]);
		foreach(Collider col in wanderers[arrayNum].GetComponentsInChildren<Collider>())
		{
			col.enabled = false;
		}
		freeWanderersCut.ActivateCutscene();
	}
}
