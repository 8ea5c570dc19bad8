/*
 * On load, starts the inquisitor encounter when the activator switch is set and the destroyed
 * switch is not. FightTheInquisitor also restores the animator change, and ShowTutorials shows
 * fight tutorials on a timer.
 */
using UnityEngine;
using System.Collections;

public class DlcBosqueManager : MonoBehaviour {

	public E_PSwitchs inquisitorActivator;
	public E_PSwitchs inquisitorDestroyed = E_PSwitchs.PS_DUNGEON2A2;
	public InquisitorIA inquisitor;
	public AnimatorChanger animChanger;
	public float[] fightWaits;
	public TutorialText[] fightTutorials;

	private PersistentSwitchs switchs;

	void Awake () {
		switchs = PersistentData.FindPersistenData().Switchs;
		if( !switchs.IsActive(inquisitorDestroyed) && switchs.IsActive (inquisitorActivator) ) {
			ActivateInquisitor();
		}
	}

	public void ActivateInquisitor() {
		inquisitor.gameObject.SetActive(true);
		inquisitor.Wait ();
	}

	public void FightTheInquisitor() {
		ActivateInquisitor ();
		animChanger.RestoreAndDestroy ();
	}

	public void ShowTutorials() {
		StartCoroutine(fightTutorialTexts());
	}

	/// <summary>
	/// The waits add up, so waits of 2 and 3 show the first tutorial after 2 seconds and the second
	/// after 5. fightTutorials needs at least as many entries as fightWaits.
	/// </summary>
	IEnumerator fightTutorialTexts() {
		for( int i = 0; i < fightWaits.Length; i++ ) {
			yield return new WaitForSeconds(fightWaits[i]);
			fightTutorials[i].ForceEnter();
		}

	}
}
