/*
 * Resets ERGOSEALS to zero, then counts the seals that are activated. When the count reaches the
 * number of dead messengers, it waits briefly and forces the final fight scene. With three dead
 * messengers, the third seal starts it.
 */
using UnityEngine;
using System.Collections;

public class ErgoPrebossManager : MonoBehaviour {

	public float wait = 0.75f;
	public ChangeScene finalFight;
	private int activeSeals;
	private PersistentData pData;

	void Start () {
		pData = PersistentData.FindPersistenData();
		pData.Switchs.SetValue(E_PSwitchs.ERGOSEALS, 0);
	}

	void ActivateSeal () {
		if( ++activeSeals >= pData.DeadMessengers() ) {
			StartCoroutine( FinalFightEnter() );
		}
	}

	IEnumerator FinalFightEnter() {
		yield return new WaitForSeconds(wait);
		finalFight.ForceEnter();
	}
}
