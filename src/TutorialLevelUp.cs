/*
 * When LevelUpTutorial is invoked, reveals an optional profile pickup and raises the player to at
 * least minLevelForce. Outside new game plus it then shows the level-up and the inventory prompt
 * before handing back control. In new game plus it restores control at once.
 */
using UnityEngine;
using System.Collections;

public class TutorialLevelUp : MonoBehaviour {


	public TutorialText tutorialText;

	public DropPickup namelessProfile;



	PersistentData pData;
	LevelEnemies lvlEnemies;
	
	public int setTutorial = 3;
	public int startMenuIn = 1; // 0 menu, 1 character, 2 items

	public int minLevelForce = 3;
	

	void Awake(){
		pData = PersistentData.FindPersistenData();
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		
	}



	void LevelUpTutorial(){



		if(namelessProfile != null){
			// activar carta nameless
			namelessProfile.ForceEnter();
		}


		// Example: at player level 1 with minLevelForce 3 this is 2, so experience is reset and
		// refilled with the level 3 total; at level 3 or above nothing changes.
		float deltaLevels = minLevelForce - pData.GetPlayerLevel();
		bool levelUp = false;

		if(deltaLevels > 0){

			pData.ResetExp();
			pData.Exp(pData.TotalLevelExpReq(minLevelForce), true);
			levelUp = true;

		}


		if(!pData.IsNewGamePlus){
			StartCoroutine( WaitForInventory(levelUp) );
		}else{
			lvlEnemies.RestoreControl();
			lvlEnemies.ReanimeEnemies();
		}

	}




	IEnumerator WaitForInventory(bool lvlUp){



		yield return new WaitForSeconds(1); // espero 1 segundo



		if(lvlUp){


			// Waits at least one frame and then until any screen fade ends, so the level-up
			// display is not hidden by a fade.
			do{ yield return 0; } while(lvlEnemies.IsFadingScreen());
			lvlEnemies.LevelUp();
			
			lvlEnemies.DisablePause();
			yield return new WaitForSeconds(3);
			lvlEnemies.EnablePause();
		}


		lvlEnemies.tutorial = setTutorial;
		lvlEnemies.startMenuIn = startMenuIn; // 0 menu, 1 character, 2 items
		
		tutorialText.ForceEnter(); // entrar en el texto


		while(!pData.GetKey("inventory",PressStyle.DOWN)){ // pulso el botón del inventario
			yield return 0;
		}
		
		tutorialText.HideTutorialText();
		
		
		lvlEnemies.RestoreControl();
		lvlEnemies.ReanimeEnemies();
	}

}
