/*
 * At start, activates the dlcGobs in the expansion and the noDlcGobs in the base game; it only
 * ever activates, so objects in either list stay hidden in the other mode only if they start
 * inactive.
 */
using UnityEngine;

public class DestroyByDlc : MonoBehaviour {
    private PersistentData pData;

    public GameObject[] noDlcGobs;
    public GameObject[] dlcGobs;

    void Start()
    {
        pData = PersistentData.FindPersistenData();
        CheckVisibility();
    }

    public void CheckVisibility ()
    {
        if (pData.IsDlc)
        {
            foreach (GameObject gob in dlcGobs)
            {
                gob.SetActive(true);

             }
        }
        else
        {
            foreach (GameObject gob in noDlcGobs)
            {
                gob.SetActive(true);
            }
        }
    }
}
