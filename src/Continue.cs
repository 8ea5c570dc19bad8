/*
 * Drives the continue window: one action reloads the level's checkpoint state, the other gives
 * control back to the player, restores the HUD, unpauses and hides the window's top object.
 */
using UnityEngine;

public class Continue : MonoBehaviour {
	
	[HideInInspector]
	public bool reloadSlot = false;
	
	[HideInInspector]
	public bool ignoreBossSave = false;
	
	public void RestartFromCheckPoint()
	{
		// Ignoring the boss save applies the menu saves and forces reloadSlot true, which stays
		// set for later calls.
		if(ignoreBossSave)
		{
			PersistentData.FindPersistenData().SavesFromMenu();
			reloadSlot = true;
		}
		LevelEnemies.GetLevelEnemies().LoadCheckpointState(reloadSlot);
	}
	
	public void DestroyWindow()
	{
		LevelEnemies level  =LevelEnemies.GetLevelEnemies();
		level.Pause(false);
		level.RepositionIconGrid();
		GetParent(gameObject).SetActive(false);
	}
	
	void DestroyParent(GameObject son)
	{
		if(son.transform.parent == null)
		{
			Destroy(son);
			return;
		}
		DestroyParent(son.transform.parent.gameObject);
	}
	
	GameObject GetParent(GameObject son)
	{
		// Climbs to the root, or stops below an ancestor tagged MainCamera, so only the window is
		// deactivated.
		if(son.transform.parent !=  null && son.transform.parent.tag != "MainCamera")
			return GetParent(son.transform.parent.gameObject);
		else
			return son;
	}
	
	public void RestorePlayerControl()
	{
		LevelEnemies level  =LevelEnemies.GetLevelEnemies();
		
		level.RestoreControl();
		level.ShowMinimap(true);
		
		TextManager textManager = TextManager.FindTextManager();
		textManager.InferiorBar(false);
		textManager.SuperiorBar(false);
		
		level.ShowBars(true, false);
		
		TextManager.FindTextManager().HideInteractText(false);
		
		level.EnablePause();
		DestroyWindow();
	}
}
