/*
 * Reads named commands from a keyboard key and an optional gamepad binding. A padKey starting with
 * '+', '-' or '=' names an axis read from InputManager after that first character; any other
 * padKey is a Unity button. Axes count as pressed 0.2 past their rest value, and lastTrigger keeps
 * the previous reading so down and up edges can be found between calls. ActionCommand and
 * CmdCondition group key names with press styles into larger commands.
 */
using UnityEngine;
using System;

[System.Serializable]
public class CmdCondition
{
    public string[] keyNames;
    public PressStyle[] pressStyle;
}

[System.Serializable]
public class KeyCommand
{
    public string name;
    public string padKey = string.Empty;
    public KeyCode primaryKey;
    public float initialWin;
    public float initialOsx;
    public float initialLinux;

    /// <summary>
    /// Last axis reading, shared by GetPadKeyDown and GetPadKeyUp and also deciding the rest value
    /// in initialNumber; each edge call replaces it, so calling both in one frame makes the second
    /// compare against the first's reading.
    /// </summary>
    private float lastTrigger;

    public bool GetKey()
    {
        return GetKey(PressStyle.ANY);
    }

    public bool GetKeyDown()
    {
        return GetKey(PressStyle.DOWN);
    }

    public bool GetKeyUp()
    {
        return GetKey(PressStyle.UP);
    }

    public bool GetKeyWithoutPad(PressStyle pressStyle)
    {
        if (pressStyle == PressStyle.ANY)
        {
            return Input.GetKey(primaryKey);
        }
        return pressStyle == PressStyle.DOWN? Input.GetKeyDown(primaryKey) : Input.GetKeyUp(primaryKey);
    }

    public bool GetKey(PressStyle pressStyle)
    {
        if (pressStyle == PressStyle.ANY)
        {
            return Input.GetKey(primaryKey) || GetPadKey(padKey);
        }
        return pressStyle == PressStyle.DOWN ?
        Input.GetKeyDown(primaryKey) || GetPadKeyDown(padKey) :
        Input.GetKeyUp(primaryKey) || GetPadKeyUp(padKey);
    }

    public bool GetPadKey(PressStyle pressStyle)
    {
        if (pressStyle == PressStyle.ANY)
        {
            return GetPadKey(padKey);
        }

        return pressStyle == PressStyle.DOWN ?
        GetPadKeyDown(padKey) :
        GetPadKeyUp(padKey);
    }

    string GetPrefix() {
        return string.Empty;
    }

    float GetPadAxis() {
        // Always reads the axis from the padKey field, whatever key name the caller checked.
        return InputManager.GetAxisRaw(padKey.Substring(1));
    }

    int AxisType(char axisDir) {
        switch(axisDir) {
            case '=': return 0;
            case '+': return 1;
            case '-': return 2;
        }
        return -1;
    }

    bool GetPadKey(string keyName)
    {
        if (string.IsNullOrEmpty(keyName))
        {
            return false;
        }
        int axisType = AxisType(keyName[0]);
        if (axisType == 1 || axisType == 0)
        {
            // For '+' the axis must exceed 0.2; for '=', once lastTrigger is nonzero the rest is
            // -1 and the threshold -0.8.
            return GetPadAxis() > initialNumber(axisType == 0) + 0.2f && GetPadAxis() != initialNumber(axisType == 0);
        }
        else if (axisType == 2)
        {
            // '-' needs a reading below -0.2.
            return GetPadAxis() < initialNumber(false) - 0.2f && GetPadAxis() != 0;
        }
        return Input.GetButton(keyName);
    }
    public float PadAxis(string padKey)
    {
        if (string.IsNullOrEmpty(padKey))
        {
            return 0f;
        }
        bool startsNegative = padKey[0] == '=';
        if (padKey[0] == '+' || startsNegative)
        {
            // Returns the axis but never past the rest value: for '+' a reading of -0.3 returns 0.
            // '-' uses rest 0 and returns the reading only when it is below that.
            return InputManager.GetAxisRaw(GetPrefix() + padKey.Substring(1)) > initialNumber(startsNegative) ? InputManager.GetAxisRaw(GetPrefix() + padKey.Substring(1)) : initialNumber(startsNegative);
        }
        else
        if (padKey[0] == '-')
        {
            return InputManager.GetAxisRaw(GetPrefix() + padKey.Substring(1)) < initialNumber(startsNegative) ? InputManager.GetAxisRaw(GetPrefix() + padKey.Substring(1)) : initialNumber(startsNegative);
        }
        return 0f;
    }
    bool GetPadKeyDown(string keyName)
    {
        if (string.IsNullOrEmpty(keyName))
        {
            return false;
        }
        int axisType = AxisType(keyName[0]);
        if (axisType == 1 || axisType == 0)
        {
            // A down edge means the previous reading was under the threshold and this one is over
            // it. With '+', 0.1 then 0.6 returns true, and 0.6 again returns false.
            bool oldPositive = lastTrigger < initialNumber(axisType == 0) + 0.2f;
            lastTrigger = GetPadAxis();
            return lastTrigger > initialNumber(axisType == 0) + 0.2f && oldPositive;
        }
        else if (axisType == 2)
        {
            bool oldNegative = lastTrigger > initialNumber(false) - 0.2f;
            lastTrigger = GetPadAxis();
            return lastTrigger < initialNumber(false) - 0.2f && oldNegative;
        }
        return Input.GetButtonDown(keyName);
    }
    bool GetPadKeyUp(string keyName)
    {
        if (string.IsNullOrEmpty(keyName))
        {
            return false;
        }
        int axisType = AxisType(keyName[0]);
        if (axisType == 1 || axisType == 0)
        {
            // The mirror of the down edge: over the threshold before, under it now.
            bool oldPositive = lastTrigger > initialNumber(axisType == 0) + 0.2f;
            lastTrigger = GetPadAxis();
            return lastTrigger < initialNumber(axisType == 0) + 0.2f && oldPositive;
        }
        else if (axisType == 2)
        {
            bool oldNegative = lastTrigger < initialNumber(false) - 0.2f;
            lastTrigger = GetPadAxis();
            return lastTrigger > initialNumber(false) - 0.2f && oldNegative;
        }
        return Input.GetButtonUp(keyName);
    }

    float initialNumber(bool startsNegative)
    {
        // -1 only for '=' axes once lastTrigger is nonzero; at startup lastTrigger is 0, so the
        // rest value stays 0 until a first nonzero reading.
        return startsNegative && lastTrigger != 0 ? -1f : 0f;
    }
}

/// <summary>
/// Información sobre un comando de input, formado por condiciones de teclas y su tipo de pulsación
/// </summary>
[System.Serializable]
public class ActionCommand
{
    public string name;
    public CmdCondition[] condition;
}
