/*
 * Records destroyed statues in a persistent switch and saves at a checkpoint after each one,
 * starting the door cutscene once the switch reaches 7; the cutscene hooks retire the first enemy
 * wave group, enable the second and hide the door.
 */
using UnityEngine;

public class FolkloreBossEntrance : MonoBehaviour
{ 	
	public GameObject[] oleadasParent;
	public InteractArea showDoor;
	public CheckPoint[] checkPoints;
	public GameObject door;

	public E_PSwitchs statuesSwitch = E_PSwitchs.FOLKLORE_ENTRANCESTATUES;	
	private PersistentSwitchs switchs;
	
	void Start()
	{	
		switchs = PersistentData.FindPersistenData().Switchs;
	}
	
	void DestroyStatue1()
	{
		SetState(5);
		checkPoints[0].SaveGame();
	}
	
	void DestroyStatue2()
	{
		SetState(6);
		checkPoints[1].SaveGame();
	}
	
	void CutsceneFirstWatch()
	{		
		EnemiesWave[] wavesWatches = oleadasParent[0].GetComponentsInChildren<EnemiesWave>();
		foreach (EnemiesWave wave in wavesWatches) 
		{
			wave.DisableWave();
		}
		
		// Just in case there are more enemies inside
		oleadasParent[0].SetActive(false);
	}
	
	void CutsceneFirstWatchDone()
	{
		oleadasParent[1].SetActive(true);
	}
	
	void CutsceneOpenDoor()
	{
		door.SetActive(false);
	}
	
	private void SetState(int newValue)
	{		
		// Example: the switch already holds 6 and SetState(5) is called; GreaterThan passes, so
		// the switch is raised to 7 and the door cutscene starts.
		if(newValue == 5 || newValue == 6)
		{
			if(switchs.GreaterThan(statuesSwitch, 5))
			{
				switchs.IncreaseUpTo(statuesSwitch, 7);
				newValue = 7;
			}
			else
			{
				switchs.IncreaseUpTo(statuesSwitch, newValue);
			}
		}
		
		if(newValue == 7)
		{
			showDoor.ActivateCutscene();
		}
	}
}
