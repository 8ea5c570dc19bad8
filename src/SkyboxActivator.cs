/*
 * Swaps the render skybox while a collider that is tagged Player, or lies under a Player-tagged
 * parent, is inside the trigger. It applies onEnter on entry and onExit on leaving. isInside
 * ignores repeated enters or exits, so each fires only once per visit.
 */
using UnityEngine;

public class SkyboxActivator : MonoBehaviour {
	
	public enum UseParameter {None,UseNew,UseOriginal}
	
	public Material newSkybox;
	public UseParameter onEnter = UseParameter.UseNew,
						onExit = UseParameter.UseOriginal;
	
	bool isInside = false;
	Material origSkybox;
	
	
	void Awake() {
		// Captured on load so that UseOriginal restores this sky; None leaves the skybox
		// untouched.
		origSkybox = RenderSettings.skybox;
	}
	
	void OnTriggerEnter(Collider other) {
		if(!isInside && CorrectTag(other.transform)){
			ForceEnter();
		}
	}
	public void ForceEnter(){
		isInside = true;
		switch(onEnter){
		case UseParameter.UseNew:
			RenderSettings.skybox = newSkybox;
			break;
		case UseParameter.UseOriginal:
			RenderSettings.skybox = origSkybox;
			break;
		}
	}
	
	void OnTriggerExit(Collider other) {
		if(isInside && CorrectTag(other.transform)){
			ForceExit();
		}
	}
	public void ForceExit(){
		isInside = false;
		switch(onExit){
		case UseParameter.UseNew:
			RenderSettings.skybox = newSkybox;
			break;
		case UseParameter.UseOriginal:
			RenderSettings.skybox = origSkybox;
			break;
		}
	}
	
	
	
	
	string usedTag = "Player";
	bool CorrectTag(Transform son){
		if(son.CompareTag(usedTag))
			return son;
		else if(son.parent != null){
			return CorrectTag(son.parent);
		}else{
			return false;
		}
	}
}
