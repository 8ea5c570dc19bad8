/*
 * Editor testing aid: ticking updateIt writes switchState into switchName on the shared switch
 * store during the next frame, then clears the flag so each tick writes only once.
 */
using UnityEngine;

public class SwitchTester : MonoBehaviour 
{
    public E_PSwitchs switchName = E_PSwitchs.PS_NULL;
    public int switchState = 0;
    public bool updateIt = false;

    PersistentSwitchs switchs;

    void Awake()
    {
        switchs = PersistentData.FindPersistenData().Switchs;
    }

	// Update is called once per frame
	void Update () 
    {
        if (updateIt)
        {
            updateIt = false;
            switchs.SetValue(switchName, switchState);
        }
	}
}
