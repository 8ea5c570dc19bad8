/*
 * While the player is inside this trigger, every listed hazard has killsOnTouch off. Leaving the
 * zone, or switching it off through SetState, turns them back on.
 */
using UnityEngine;

public class SafeZone : MonoBehaviour {

	public KillToCheckpoint[] allTheThingsThatKILL;
	private bool isInside;
  
  private Collider coll;

  private void Awake() {
    coll = GetComponent<Collider>();
  }

  private void OnTriggerEnter ( Collider other ) {
		if(PlayerTag(other.transform)) {
			foreach (KillToCheckpoint kTC in allTheThingsThatKILL) {
				if(kTC != null)
					kTC.killsOnTouch = false;
			}
			isInside = true;
		}
	}

	private void OnTriggerExit ( Collider other ) {
		if(isInside && PlayerTag(other.transform)) {
			ForceExit();
		}
	}

	private void ForceExit() {
		foreach (KillToCheckpoint kTC in allTheThingsThatKILL) {
			if(kTC != null)
				kTC.killsOnTouch = true;
		}
		isInside = false;
	}

	/// <summary>
	/// Walks up the parents, so a collider on any child of the Player-tagged object counts.
	/// </summary>
	bool PlayerTag (Transform son) {
		if(son.CompareTag("Player"))
			return true;
		if(son.parent != null)  
			return PlayerTag(son.parent);
		return false;
	}

    public void SetState(bool state) {
        coll.enabled = state;
        // Re-arms the hazards at once when the zone is switched off with the player inside.
        if (isInside && !state)
            ForceExit();
    }
}
