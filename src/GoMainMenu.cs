/*
 * On a click, asks the level object to return to the main menu.
 */
using UnityEngine;

public class GoMainMenu : MonoBehaviour {	
	
	void OnClick()
	{
		LevelEnemies.GetLevelEnemies().GoToMainMenu();
	}
}
