/*
 * Trigger that raises a persistent switch to mapState, reveals one minimap part and hides others.
 * It fires either at Start or when the object returned by GetErgo or GetBearer enters it. Awake
 * removes the unlocker beforehand when the switch already passes mapState, so each unlock runs
 * once across saves.
 */
using UnityEngine;

/// <summary>
/// Map unlocker.
/// Trigger que pasa un switch a un estate deseado y activa el mapa requerido
/// en base al estado del switch
/// </summary>
public class MapUnlocker : MonoBehaviour {

	public TriggerMode triggerMode = TriggerMode.TriggerEnter;
	public E_PSwitchs mapSwitch = E_PSwitchs.PS_NULL;
	public int mapState = 1;

	public GameObject activateMinimapPart;
	public GameObject[] deactivateMinimapPart;
	public bool destroyGameObjectOnTrigger = true;
	
	private PersistentSwitchs pSwitchs;
	private LevelEnemies lvlEnemies;

	void Awake(){
		pSwitchs = PersistentData.FindPersistenData().Switchs;
		lvlEnemies = LevelEnemies.GetLevelEnemies();

		// With PS_NULL this check is skipped, so the unlocker is never removed early and fires
		// every time.
		if(mapSwitch != E_PSwitchs.PS_NULL && pSwitchs.GreaterThan(mapSwitch, mapState)){
			if(destroyGameObjectOnTrigger){
				Destroy(gameObject);
			}else{
				Destroy(this);
			}
		}
	}

	void Start(){
		if(triggerMode == TriggerMode.Start){
			UnlockMap();
		}
	}

	void UnlockMap(){
		pSwitchs.IncreaseUpTo(mapSwitch, mapState);

		ActivateMinimap();

		if(destroyGameObjectOnTrigger){
			Destroy(gameObject);
		}else{
			Destroy(this);
		}
	}

	/// <summary>
	/// This touches no switch, so it can be called on its own.
	/// </summary>
	public void ActivateMinimap(){
		if(activateMinimapPart != null){
			activateMinimapPart.SetActive(true);
		}

		foreach(GameObject go in deactivateMinimapPart){
			go.SetActive(false);
		}
	}

	void OnTriggerEnter(Collider other){
		if(triggerMode == TriggerMode.TriggerEnter){
			if(other.gameObject == lvlEnemies.GetErgo() || other.gameObject == lvlEnemies.GetBearer()){
				UnlockMap();
			}
		}
	}
}
