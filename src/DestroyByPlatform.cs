/*
 * Destroys its GameObject in Awake when platform is PC and destroyIfPlatform is true, or when
 * platform is anything else and destroyIfPlatform is false.
 */
using UnityEngine;

public class DestroyByPlatform : MonoBehaviour
{
    public enum ConsolePlatforms
    {
        PC = 0,
        PS4 = 1,
        XBOX1 = 2,
        SWITCH = 3
    };

    public ConsolePlatforms platform;
    public bool destroyIfPlatform = true;

    void Awake()
    {
        if ((platform == ConsolePlatforms.PC) == destroyIfPlatform)
        {
            Destroy(gameObject);
        }
    }
}
