/*
 * Static pass-through to Unity's PlayerPrefs: every getter and setter forwards its key and value
 * unchanged, and the one-argument getters supply the value returned for a missing key.
 */
using UnityEngine;

public struct PlayerPrefsWrapper
{
    //-------------------------------------------------
    // PUBLIC METHODS
    //-------------------------------------------------

    public static int GetInt(string name)
    {
        // A missing key reads as 0 here, as an empty string in GetString and as 0 in GetFloat.
        return GetInt(name, 0);
    }

    public static string GetString(string name)
    {
        return GetString(name, "");
    }

    public static float GetFloat(string name)
    {
        return GetFloat(name, 0);
    }

    public static string GetString(string prefName, string defaultValue)
    {
        return PlayerPrefs.GetString(prefName, defaultValue);
    }

    public static int GetInt(string prefName, int defaultValue)
    {
        return PlayerPrefs.GetInt(prefName, defaultValue);
    }

    public static float GetFloat(string prefName, float defaultValue)
    {
        return PlayerPrefs.GetFloat(prefName, defaultValue);
    }

    public static void SetString(string prefName, string setValue)
    {
        PlayerPrefs.SetString(prefName, setValue);
    }

    public static void SetInt(string prefName, int setValue)
    {
        PlayerPrefs.SetInt(prefName, setValue);
    }

    public static void SetFloat(string prefName, float setValue)
    {
        PlayerPrefs.SetFloat(prefName, setValue);
    }

    public static void Save()
    {
        // Writes pending preference changes to disk now instead of waiting for the application to
        // quit.
        PlayerPrefs.Save();
    }
}
