/*
 * Search hints at the player's distance from the orb: it shows the text for the first threshold
 * the distance exceeds. If it exceeds none, it shows the last text, plays the found cutscene and
 * removes the orb item.
 */
using UnityEngine;

public class SearchOrb : MonoBehaviour {

	public float[] distances;
	public DropPickup memoryReward;
	public InteractArea orbFoundCut;

	public int searchOrbID = 107;
	
	
	PersistentData pData;
	LevelEnemies lvlEnemies;
	TextManager txtMgr;
	
	
	void Awake () {
		pData = PersistentData.FindPersistenData();
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		
		txtMgr = TextManager.FindTextManager();
		
	}
	

	
	public void Search(){

		float distance = Vector3.Distance(transform.position, lvlEnemies.PlayerGObj.transform.position);
		
		
		bool found = false;
		// Example: thresholds 30, 15, 5 and distance 20 show searchorb2; distance 3 exceeds none
		// and shows searchorb4.
		for(int i =0; i < distances.Length; i++){
			if(distance > distances[i]){
				txtMgr.ShowTutorialText("searchorb"+(i+1) );
				
				found = true;
				break;
			}
		}
		
		
		if(!found){ // --> orb encontrado
			
			txtMgr.ShowTutorialText("searchorb"+(distances.Length+1) );
			orbFoundCut.ActivateCutscene();
			
			pData.DecreaseFromInventory(searchOrbID);
		}
		
	}

}
