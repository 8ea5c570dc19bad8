/*
 * Handles the floor-tile trap puzzle. Solving it activates candado, and Awake switches off a
 * puzzle solved earlier. In both cases TurnOff recolours every tile and destroys the manager half
 * a second later.
 */
using UnityEngine;

public class BaldosasManager : MonoBehaviour {

	public E_PSwitchs candado = E_PSwitchs.PS_NULL;

	public BaldosasTrap[] baldosas;

	PersistentData pData;
	bool destroyed;

	void Awake () {
		pData = PersistentData.FindPersistenData();

		// With no tiles set in the inspector, the BaldosasTrap components under this object are
		// used.
		if (baldosas.Length < 1)
			baldosas = GetComponentsInChildren<BaldosasTrap>();

		if (pData.Switchs.IsActive(candado)) {
			TurnOff();
		}

	}


	// Se hace bien
	public void FinishPuzzle () {
		//Si ya estaba destruido se ignora
		if (!destroyed) {
			pData.Switchs.Active(candado);

			TurnOff();
		}
	}


	// Desaparece
	void TurnOff () {
		//Si ya estaba destruido se ignora
		if (!destroyed) {
			//Para que no se pueda volver a llamar a esta función de "desacierto"
			destroyed = true;

			// The destroyed flag lets TurnOff and FinishPuzzle act only once, even though the
			// object lives another 0.5 s.
			foreach (BaldosasTrap bt in baldosas) {
				bt.AlternativeColor();
			}

			
			this.Invoke("SelfDestruction", 0.5f);
		}


	}


	void SelfDestruction () {
		Destroy(this.gameObject);
	}
}
