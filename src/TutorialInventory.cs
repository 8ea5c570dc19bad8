/*
 * On load, freezes player control and enemies and can open the menu on items. It then polls each
 * frame for the inventory key, and on a press restores everything, hides the text and destroys
 * itself.
 */
using UnityEngine;
using System.Collections;

public class TutorialInventory : MonoBehaviour {

    public string keyName = "inventory";

	public bool goToItems;

	LevelEnemies lvlEnemies;


	void Awake () {

		lvlEnemies = LevelEnemies.GetLevelEnemies();
		
		ShowTutorial();
	}


	void ShowTutorial(){

		StartCoroutine( waitForInput() );
	}



	IEnumerator waitForInput(){

		lvlEnemies.StopControl();
		lvlEnemies.PauseEnemies();

		if(goToItems)
			lvlEnemies.startMenuIn = 2; // 2 = items


		while(!lvlEnemies.GetKey(keyName, PressStyle.DOWN, true)){ // pulso el botón del inventario
			yield return 0;
		}



		lvlEnemies.RestoreControl();
		lvlEnemies.ReanimeEnemies();

		TextManager.FindTextManager().HideTutorialText();
		Destroy(gameObject);


	}

}
