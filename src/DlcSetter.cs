/*
 * ForceEnter writes dlcState into the persistent IsDlc flag, using the data found in Awake.
 */
using UnityEngine;

public class DLCSetter : MonoBehaviour {
    public bool dlcState = true;

    PersistentData pData;

    void Awake() {
        pData = PersistentData.FindPersistenData( );
    }

	public void ForceEnter()
	{
        ChangeDlcState();
	}

    void ChangeDlcState() {
        pData.IsDlc = dlcState;
    }
}
