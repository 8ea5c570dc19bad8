/*
 * Forwards ForceEnter to the demo or the normal scene change, depending on the persistent demo
 * flag.
 */
using UnityEngine;

public class SceneSelectorDemo : MonoBehaviour {
	public ChangeScene normalScene;
	public ChangeScene demoScene;

	PersistentData pData;

	void Start () {
		pData = PersistentData.FindPersistenData();
	}

	void ForceEnter(){
		if(pData.isDemo){
			demoScene.ForceEnter();
		}else{
			normalScene.ForceEnter();
		}
	}

}
