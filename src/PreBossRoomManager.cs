/*
 * Sets up a room of memory columns from saved switches. Columns already set replay their animation
 * and lose their interaction. The building animation plays while the building switch is unset, or,
 * when there is no building switch, while fewer than three columns are restored. Each
 * ActivateMemoryN message spends one memory item to light an unlit column.
 */
using UnityEngine;

public class PreBossRoomManager : MonoBehaviour {

	public Animation[] columnAnimations;
	public E_PSwitchs[] columnSwitchs;
	public InteractArea[] columnInteracts;
	public Animation buildingAnims;
	public InteractArea buildingRises;
	PersistentData pData;
	public int memoryItemId = 65;
	/// <summary>
	/// Counts lit columns, whether restored at load or newly lit. Only a fresh activation that
	/// brings it to exactly 3 starts the rising cutscene.
	/// </summary>
	int currentlyActive;
	public E_PSwitchs buildingSwitch = E_PSwitchs.PS_NULL;
	
	void Awake()
	{
		pData = PersistentData.FindPersistenData();
		for(int i = 0; i < columnSwitchs.Length; i++)
		{
			if(pData.Switchs.IsActive(columnSwitchs[i]))
			{
				ForceActivation(i, false);
			}
		}
		
		if(buildingSwitch != E_PSwitchs.PS_NULL)
		{
			if(!pData.Switchs.IsActive(buildingSwitch))
			{
				buildingAnims.Play();
			}
		}
		else if(currentlyActive < 3)
		{
			buildingAnims.Play();
		}
	}
	
	void ActivateMemory(int index)
	{
		if(!pData.Switchs.IsActive(columnSwitchs[index]) && pData.allGear[memoryItemId].amount > 0)
		{
			ForceActivation(index, true);
		}
	}
	
	void ForceActivation(int index, bool firstActivation)
	{
		currentlyActive++;
		if(firstActivation)
		{
			pData.Switchs.Active(columnSwitchs[index]);
			pData.allGear[memoryItemId].amount--;
			if(currentlyActive == 3)
			{
				buildingRises.ActivateCutscene();
			}
			columnAnimations[index].GetComponent<PlaySound>().enabled = true;
		}
		columnInteracts[index].gameObject.GetComponent<Collider>().enabled = false;
		columnInteracts[index].ForceExit();
		columnAnimations[index].Play();
	}
	
	void ActivateMemory1()
	{
		ActivateMemory(0);
	}
	
	void ActivateMemory2()
	{
		ActivateMemory(1);
	}
	
	void ActivateMemory3()
	{
		ActivateMemory(2);
	}
	
	void ActivateMemory4()
	{
		ActivateMemory(3);
	}
	
	void ActivateMemory5()
	{
		ActivateMemory(4);
	}
	
	void ActivateMemory6()
	{
		ActivateMemory(5);
	}
}
