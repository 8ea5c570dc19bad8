/*
 * Keeps the screen black and audio muted while one instance of every prefab in each listed pool is
 * spawned. It then waits one second and until any save or load has finished, restores the volume
 * and loads nextLevel.
 */
using UnityEngine;
using System.Collections;

public class LoadingBlack : MonoBehaviour {

	public PathologicalGames.SpawnPool[] allPools;
	public string nextLevel;
	private Texture2D black;

	void Start () {
		black = Resources.Load("Textures/black") as Texture2D;
		StartCoroutine(FirstChargeEverything());
	}

	void OnGUI(){
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), black);
	}

	IEnumerator FirstChargeEverything(){
		AudioListener.volume = 0;
		foreach(PathologicalGames.SpawnPool pool in allPools){
			foreach(PathologicalGames.PrefabPool prefabPool in pool._perPrefabPoolOptions){
				// The pool is looked up by its poolName in PoolManager.Pools instead of being
				// spawned through the serialized reference.
				PathologicalGames.PoolManager.Pools[pool.poolName].Spawn(prefabPool.prefab);
			}
		}

		yield return new WaitForSeconds(1); //espero a que se generen bien los particles

		PersistentData pData = PersistentData.FindPersistenData();
		while(pData != null && (pData.Saving || pData.Loading)){
			yield return 0;
		}
		
		AudioListener.volume = 1;
		Application.LoadLevel(nextLevel);
	}
}
