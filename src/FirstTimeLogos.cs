/*
 * On first launch (LogoState 0) the scene change is told to wait; Update calls WaitDone every
 * frame once wait reaches zero.
 */
using UnityEngine;

public class FirstTimeLogos : MonoBehaviour
{
    public ChangeScene nextLevel;
    public float wait = 17.5f;

    PersistentData pData;

    void Start()
    {
        pData = PersistentData.FindPersistenData();
        if (pData.LogoState == 0)
        {
            nextLevel.WaitForMe();
        }
        nextLevel.ForceEnter();
    }

    void Update()
    {
        wait -= Time.deltaTime;
        if (wait <= 0.0f)
        {
            nextLevel.WaitDone();
        }
    }
}
