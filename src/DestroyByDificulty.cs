/*
 * Removes or hides its GameObject at start, based on how the saved difficulty compares with the
 * set level. ValueTriggered compares the two enum values by integer order under the chosen
 * SwitchValue. WantsToBeDestroyed returns that result when destroyIfTrue is set and its negation
 * otherwise, and DestroyThis destroys or deactivates as destroyGob picks. ReactivateIfNoSwitch and
 * ReactivateIfSwitch set the object active from the same test or from its negation.
 */
using UnityEngine;

public class DestroyByDificulty : MonoBehaviour {
    private PersistentData pData;

    public E_DLevel dificulty = E_DLevel.EASY;
    public SwitchValue stateToDestroy;
    public bool destroyGob = true;
    public bool destroyIfTrue = true;

    void Start()
    {
        pData = PersistentData.FindPersistenData();
        CheckSwitchs();
    }

    public bool ValueTriggered()
    {
        if (pData == null)
            pData = PersistentData.FindPersistenData();
        switch (stateToDestroy)
        {
            case SwitchValue.GreaterOrEqual:
                // Ordering relies on E_DLevel's integer values; for example, GreaterOrEqual with
                // EASY matches EASY and every level declared with a higher value.
                return (int)pData.getDificultyLevel() >= (int)dificulty;
            case SwitchValue.LesserOrEqual:
                return (int)pData.getDificultyLevel() <= (int)dificulty;
            case SwitchValue.Equal:
                return pData.getDificultyLevel() == dificulty;
            case SwitchValue.Different:
                return pData.getDificultyLevel() != dificulty;
            default:
                return false;
        }
    }

    public void CheckSwitchs()
    {
        if (WantsToBeDestroyed())
        {
            DestroyThis();
        }
    }

    public bool WantsToBeDestroyed()
    {
        if (ValueTriggered())
        {
            if (destroyIfTrue) return true;
        }
        else
        {
            if (!destroyIfTrue) return true;
        }


        return false;
    }

    void DestroyThis()
    {
        if (destroyGob) Destroy(gameObject);
        else gameObject.SetActive(false);
    }

    public void ActivateGob()
    {
        gameObject.SetActive(true);
    }

    public void DeactivateGob()
    {
        gameObject.SetActive(false);
    }

    public void ReactivateIfNoSwitch()
    {
        gameObject.SetActive(ValueTriggered());
    }

    public void ReactivateIfSwitch()
    {
        gameObject.SetActive(!ValueTriggered());
    }
}
