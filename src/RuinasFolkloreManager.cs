/*
 * Runs the ruins seal puzzle, backed by a persistent switch. Awake turns off the listed cutscene
 * areas when the switch already compares greater than switchValueTriggered. ActivateSeals shows
 * the wanderer talk box, removes the pre-puzzle waves and enables the seal triggers. CheckColumns
 * compares every seal state with neededValues. When they all match and the switch test passes, it
 * raises the switch, reveals the reward, removes the wanderer and starts the memory cutscene.
 */
using UnityEngine;

public class RuinasFolkloreManager : MonoBehaviour {

	public E_PSwitchs puzzleSwitch = E_PSwitchs.FOLKLORE_RUINSPUZZLE;
	public int switchValueTriggered = 2;
	public ColorChargeSeal[] allSeals;

	public GameObject[] sealTriggers;
	public InteractArea[] completePuzzleTurnOff;
	public int[] neededValues;
	public InteractArea camMemory;

	public GameObject reward; //talisman ;)
	public InteractArea wandererTalkBox;
	public GameObject wanderer;
	public GameObject wandererMap;

	public EnemiesWave[] wavesPrePuzzle;

	PersistentSwitchs switchs;

	void Awake () {
		switchs = PersistentData.FindPersistenData().Switchs;

		if( switchs.GreaterThan ( puzzleSwitch , switchValueTriggered)) {
			foreach( InteractArea a in completePuzzleTurnOff) {
				a.canPlayCutscene = false;
			}
		}
	}

	void ActivateSeals (){
		if (wandererTalkBox != null) {
			wandererTalkBox.gameObject.SetActive (true);
		}

		DestroyWave ();

		foreach(GameObject trigger in sealTriggers) {
			trigger.SetActive(true);
		}
	}


	public void CheckColumns () {
		// todas las septas en el color correcto
		var allCorrect = CorrectColumns();

		// resuelto el puzzle se activa la recompensa, el memory game se activa y se desactiva el resto del puzzle
		if ( !switchs.GreaterThan ( puzzleSwitch , switchValueTriggered) && allCorrect) {
			switchs.IncreaseUpTo(puzzleSwitch, switchValueTriggered);

			foreach( InteractArea a in completePuzzleTurnOff) {
				a.canPlayCutscene = false;
			}

			reward.SetActive(true);
			Destroy(wanderer);
			Destroy(wandererMap);

			camMemory.ActivateCutscene();
		}
	}

	/// <summary>
	/// Seals are compared with neededValues by index, so neededValues needs at least as many
	/// entries as allSeals. An empty allSeals counts as solved.
	/// </summary>
	bool CorrectColumns (){
		for (int i = 0; i < allSeals.Length; i++){
			if (allSeals[i].GetState() != neededValues[i])
				return false;
		}
		return true;
	}

	void DestroyWave(){
		// Entries that are already destroyed or left empty are skipped.
		foreach(EnemiesWave w in wavesPrePuzzle) {
			if (w != null)
				Destroy(w.gameObject);
		}
	}
}
