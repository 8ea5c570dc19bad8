/*
 * Menu picker between the base game and the expansion, driven by NGUI messages. Awake clears the
 * expansion flag and resets the input keys. The selection handlers set pData.IsDlc and enter the
 * matching menu, and the pressed flag makes the first accepted choice final. Choosing the
 * expansion before the first game is completed shows a warning instead. Its confirm handler goes
 * on to the expansion anyway, and its cancel handler hands focus back to the expansion button.
 */
using UnityEngine;
using System.Collections;

public class SwitchGameSelector : MonoBehaviour {

    private PersistentData pData;

    public ChangeScene baseMenu;
    public ChangeScene dlcMenu;

    public GameObject warning;
    public UIButtonKeys baseSelection;
    public UIButtonKeys namelessSelection;

    public UIPlayAnimation[] anims;

    public UILabel confirm;
    public UILabel cancel;
    
    public UISprite hoverConfirm;
    public UISprite hoverCancel;

    bool pressed = false;

    void Awake()
    {
        pData = PersistentData.FindPersistenData();
        pData.IsDlc = false;

        UIIntergate intergate = UIIntergate.GetIntergate();
        if (intergate != null)
            intergate.ResetKeys();
    }

    void BaseSelected()
    {
        if (!pressed)
        {
            pressed = true;
            baseMenu.ForceEnter();
        }
    }
    void NamelessSelected()
    {
        if (!pressed)
        {
            if (pData.FirstGameCompleted)
            {
                pData.IsDlc = true;
                dlcMenu.ForceEnter();
                
                pressed = true;

                // Pushes NGUI's next allowed event five seconds of real time ahead, so no further
                // menu input is handled while the menu change goes through.
                UICamera.mNextEvent = RealTime.time + 5f;
                return;
            }

            warning.SetActive(true);            
        }
    }

    void WarningCancel()
    {
        // Focus is moved back onto the expansion button by setting the hovered object and forcing
        // selection, with ignoreFirstHover set on anims[1] before that hover arrives.
        anims[1].ignoreFirstHover = true;
        UICamera.hoveredObject = namelessSelection.gameObject;
        namelessSelection.ForceSelect();
        
        warning.SetActive(false);

    }

    void WarningConfirm()
    {
        if (!pressed)
        {
            foreach (UIPlayAnimation anim in anims)
                anim.enabled = false;

            warning.SetActive(false);
            pData.IsDlc = true;
            pressed = true;

            dlcMenu.ForceEnter();
        }
    }

    void CancelHover()
    {
        hoverCancel.color = Color.white;
        hoverConfirm.color = Color.black;
        
        confirm.color = Color.grey;
        cancel.color = Color.white;
    }

    void ConfirmHover()
    {
        hoverCancel.color = Color.black;
        hoverConfirm.color = Color.white;

        confirm.color = Color.white;
        cancel.color = Color.grey;
    }

    void HoverBaseGame()
    {
        baseSelection.ForceSelect();
    }

    void EnableAnimation()
    {
        StartCoroutine(AnimOnCoro());
    }

    IEnumerator AnimOnCoro()
    {
        // Enables anims[0] one frame after EnableAnimation is called rather than in the same call.
        yield return 0;
        anims[0].enabled = true;
    }
}
