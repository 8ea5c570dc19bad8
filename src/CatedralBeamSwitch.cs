/*
 * Controls a beam switch. EnableKames sets the persistent switch and allows a talk cutscene, and
 * each CheckSwitchs call toggles the fire wall and its blocking collider together.
 */
using UnityEngine;

public class CatedralBeamSwitch : MonoBehaviour
{
    public ParticleSystem fireWall;
    public Collider blockWall;
    public ActivateSwitchOnKame activatorObj;
    public InteractArea shotItTalk;

    private E_PSwitchs kameSwitch = E_PSwitchs.KAME_SWITCHER;
    private bool triggered = false;
    private PersistentData pData;

    private void Awake()
    {
        pData = PersistentData.FindPersistenData();
    }

    public void EnableKames()
    {
        pData.Switchs.Active(kameSwitch);
        activatorObj.AddItemToEnemiesList();
        shotItTalk.canPlayCutscene = true;
    }

    public void CheckSwitchs()
    {
        // This toggles rather than sets: starting from false, the first call turns the wall on and
        // the next turns it off.
        triggered = !triggered;
        fireWall.enableEmission = triggered;
        blockWall.enabled = triggered;
        // Turning the wall off also stops the talk cutscene from playing.
        if (shotItTalk.canPlayCutscene && !triggered)
        {
            shotItTalk.canPlayCutscene = false;
        }
    }
}
