/*
 * The label text becomes the persistent entry point before the level restarts at it and the cheat
 * window closes.
 */
using UnityEngine;

public class GoToCheckPointButton : MonoBehaviour {
	
	public UILabel spawnName;
	
	public UICheckpointCheats baseWnd;
	
	public void SetSpawnName(string newName)
	{
		spawnName.text = newName;
	}
	
	public void OnClick()
	{
		PersistentData.FindPersistenData().entryPoint = spawnName.text;
		LevelEnemies.GetLevelEnemies().RestartAtCheckPoint();
		baseWnd.DestroyWindow();
	}
}//</class>
