/*
 * Serializable settings for one combo cancel window: frame range, -1 by default, cancel condition,
 * command, and next and death animations.
 */
using UnityEngine;

[System.Serializable]
public class CancelComboWindow
{
    public ImproveSkill skillReq;
    public float iOnFrame = -1;
    public float iOffFrame = -1;
    public string sCancelCondition = string.Empty;
    public string command = string.Empty;
    public string nextAnim = string.Empty;
    public string deathAnim = string.Empty;

    public enum CancelMethod
    {
        METHOD_INSTANT,
        METHOD_BUFFER
    };
}
