/*
 * Removes or hides its GameObject at start by comparing QualitySettings.currentLevel with the set
 * QualityLevel under the chosen SwitchValue. WantsToBeDestroyed returns the comparison when
 * destroyIfTrue is set and its negation otherwise. DestroyThis destroys or deactivates as
 * destroyGob picks. ReactivateIfNoSwitch turns the object on when the comparison holds, and
 * ReactivateIfSwitch turns it on when the comparison fails.
 */
using UnityEngine;

public class DestroyByQuality : MonoBehaviour
{
    public UnityEngine.QualityLevel quality;
    public SwitchValue stateToDestroy;
    public bool destroyGob = true;
    public bool destroyIfTrue = true;

    void Start()
    {
        CheckSwitchs();
    }

    public bool ValueTriggered()
    {
        switch (stateToDestroy)
        {
            case SwitchValue.GreaterOrEqual:
                // Ordered comparisons use the enum's integer order; for example, GreaterOrEqual
                // with Good matches Good, Beautiful and Fantastic.
                return (int)QualitySettings.currentLevel >= (int)quality;
            case SwitchValue.LesserOrEqual:
                return (int)QualitySettings.currentLevel <= (int)quality;
            case SwitchValue.Equal:
                return QualitySettings.currentLevel == quality;
            case SwitchValue.Different:
                return QualitySettings.currentLevel != quality;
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
        if (ValueTriggered())
            gameObject.SetActive(true);
        else
            gameObject.SetActive(false);
    }

    public void ReactivateIfSwitch()
    {
        if (!ValueTriggered())
            gameObject.SetActive(true);
        else
            gameObject.SetActive(false);
    }
}
