/*
 * Starts the player's activate animation and waits until that state is entered. It then blends the
 * rotator's colour over activationDuration toward bearerColor or ergoColor, plays the sound,
 * records the result, starts the rotator and asks manager to check the columns.
 */
using UnityEngine;
using System.Collections;

public class ColorChargeSeal : MonoBehaviour
{
    public Color bearerColor = Color.blue;
    public Color ergoColor = Color.red;
    public AudioClip activationSound;
    public RuinasFolkloreManager manager;
    public rotateThis rotator;
    public float activationDuration = 1.5f;
    public InteractArea selfTalkBox;

    /// <summary>
    /// 0 before activation, then 1 if the bearer activated the seal and 2 otherwise.
    /// </summary>
    int state = 0;
    LevelEnemies lvlEnemies;

    public int GetState() { return state; }

    void Awake()
    {
        lvlEnemies = LevelEnemies.GetLevelEnemies();
    }

    void ActivateSeal()
    {
        StartCoroutine(ActivationCoro());
    }

    IEnumerator ActivationCoro()
    {
        lvlEnemies.playerInfo.SetConditionState("activate", true);
        while (lvlEnemies.playerInfo.IsAnimCondition("activate") && !lvlEnemies.playerInfo.isInState("activate"))
            yield return 0;
        lvlEnemies.playerInfo.SetConditionState("activate", false);

        float initTime = Time.time;
        Material mat = rotator.GetComponent<Renderer>().material;
        bool isBearer = lvlEnemies.PlayerGObj == lvlEnemies.GetBearer();
        Color initColor = mat.GetColor("_Color");

        do
        {
            // Lerp clamps t, so the last frame reaches the target colour; with 1.5 s, 0.75 s in
            // gives the halfway colour.
            mat.SetColor("_Color", Color.Lerp(initColor, isBearer ? bearerColor : ergoColor, (Time.time - initTime) / activationDuration));
            yield return 0;
        }
        while (Time.time < initTime + activationDuration);

        GetComponent<AudioSource>().PlayOneShot(activationSound, GameConfig.Instance.SfxVolume);
        state = isBearer ? 1 : 2;
        rotator.enabled = true;
        manager.CheckColumns();
    }
}
