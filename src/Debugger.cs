/*
 * Static Log appends a line to the label of the last Debugger to Awake; calls made before that are
 * dropped.
 */
using UnityEngine;

public class Debugger : MonoBehaviour
{
    public UILabel label;

    static Debugger instance;

    void Awake()
    {
        instance = this;
    }

    public static void Log(string text)
    {
        if (instance != null && instance.label != null)
        {
            instance.label.text += text + '\n';
        }
    }
}
