/*
 * Tells a searcher when the player enters or leaves this zone; the searcher treats the player as
 * hidden while inside any zone.
 */
using UnityEngine;

public class MalekithSearchSafeZone : MonoBehaviour {
	
	public MalekithSearcher malekithSearch;
	private bool disabled;
	
	void Awake()
	{
		PersistentData pData = PersistentData.FindPersistenData();
		// Once that switch is greater than 7, the component destroys itself at load and never
		// reports.
		if(pData.Switchs.GreaterThan(E_PSwitchs.MAP_GRAVEN, 7))
		{
			disabled = true;
			Destroy(this);
		}
	}
	
	void OnTriggerEnter(Collider other) {
		if(other.tag == "Player" && malekithSearch != null && !disabled)
		{
			malekithSearch.Enter(this);
		}
	}
	
	void OnTriggerExit(Collider other) {
		if(other.tag == "Player" && malekithSearch != null && !disabled)
		{
			malekithSearch.Exit(this);
		}
	}
}
