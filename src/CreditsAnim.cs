/*
 * Plays the credits animation and leaves the scene when the clip ends, when exitByTime seconds
 * pass (if it is non-negative), or when cancel or Escape is pressed. Holding the fast-forward keys
 * runs the clip at eight times speed. The ENDING_TRUE switch chooses the exit scene.
 */
using UnityEngine;
using System.Collections;

public class CreditsAnim : MonoBehaviour
{
    public Animation creditsAnim;
    public ChangeScene saveAfterCredits;
    public ChangeScene lastScene;

    /// <summary>
    /// A negative value disables the timed exit, and 0 exits after the first frame.
    /// </summary>
    public float exitByTime = -1.0f;

    PersistentData pData;

    void Start()
    {
        pData = PersistentData.FindPersistenData();
        if (creditsAnim != null)
        {
            creditsAnim.Play();
        }
        StartCoroutine(WaitForAnim());
    }

    IEnumerator WaitForAnim()
    {
        float startsAt = Time.time;
        do
        {
            if (creditsAnim != null)
            {
                creditsAnim[creditsAnim.clip.name].speed = FastForwardInput() ? 8.0f : 1.0f;
            }
            yield return 0;
            //Salimos si se acaba la animacion o ya ha pasado el tiempo establecido
            if ((creditsAnim != null && !creditsAnim.isPlaying) ||
                (exitByTime >= 0 && Time.time >= startsAt + exitByTime))
                    break;
        } while (!InputManager.CancelPadPressed() && !Input.GetKeyDown(KeyCode.Escape));

        if (pData.Switchs.IsActive(E_PSwitchs.ENDING_TRUE))
            lastScene.ForceEnter();
        else
            saveAfterCredits.ForceEnter();
    }

    bool FastForwardInput( )
    {
        return (pData.asianInput ? (pData.GetKey("skill1")) : (pData.GetKey("attack") || pData.GetKey("jump")));
    }
}
