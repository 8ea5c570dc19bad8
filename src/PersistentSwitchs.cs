/*
 * Holds two integer tables: numbered progress switches, read and changed through E_PSwitchs codes,
 * and per-achievement progress indexed by Achievements values and measured against a fixed table
 * of targets. Switches are saved as a digit string, either to player preferences or returned to
 * the caller, and LoadData rebuilds them from that string; achievement progress has its own
 * x-separated save string. SetAchievement updates local progress and, through SetSteamAchievement,
 * pushes stats and unlocks to Steam when PersistentData reports Steam as initialized.
 * AchievementEarned asks Steam when it is available and otherwise compares local progress, and
 * getPercentage turns the later achievements into a completion percentage.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PersistentSwitchs
{
    /// <summary>
    /// One slot per E_PSwitchs value, indexed by the enum cast to int; every slot starts at zero.
    /// </summary>
    protected int[] Switches = new int[(int)E_PSwitchs.PS_TOTAL];
    /// <summary>
    /// Progress per Achievements value; its 52 entries line up one-to-one with
    /// achievementMaxValues.
    /// </summary>
    protected int[] achievements = new int[(int)Achievements.DLC_TOTAL];

    /// <summary>
    /// Target progress for each achievement, in the same order as achievements; reporting a value
    /// equal to the target unlocks the achievement on Steam.
    /// </summary>
    protected int[] achievementMaxValues = new int[]{
		1,//ACH_AMIGO_EXPLORADOR = 0,
		1,//ACH_AMIGO_ESPECTROMETRO = 1,		
		1,//ACH_AMIGO_MUNDO = 2,
		1,//ACH_APACHURRAR_BICHOS = 3,
		1,//ACH_ARRASAR_PUEBLOS = 4,				
		1,//ACH_PRESTIDIGITADOR = 5,			
		1,//ACH_CARRETERA_INFINITA = 6,
		1,//ACH_GENERADOROS = 7,
		1,//ACH_DINAMENADOR_DE_PLANETAS = 8,
		1,//ACH_PIENSA_COMO_MAGA = 9,
		1,//ACH_BUENA_GRATIS = 10,
		1,//ACH_CHRONOS = 11,
		128,//ACH_QUE_PESADO = 12,
		20,//ACH_FRUTEROS = 13,
		1,//ACH_HOMBRE_ARAÑA = 14,
		25,//ACH_ARBORADOR = 15,		
		1,//ACH_DOMINADOR_GENTETICO = 16,
		1, //ACH_SOLITARIO = 17,
		8, //ACH_S_O_S = 18,
		11, //ACH_LIMITE_DE_PASAJE = 19,	
		1,//ACH_UN_BUEN_MAIR = 20,
		1,//ACH_MACGYVUR = 21,
		1,//ACH_EXCURSION = 22,
		1,//ACH_PARAMOTOR = 23,	
		1, //ACH_MITOMANIACO = 24,
		0,//ACH_CARTOGRAFO = 25,	
		0,//ACH_TRANSPORTISTA = 26,
		1, //ACH_IMBATIBLE = 27,
		1, //ACH_CONTRARIAN = 28,
		1, //ACH_CONTRARIAN_GARDEN_CORNER = 29,
		1, //ACH_GENTECHNO = 30,
		87, //ACH_LECAPIZ = 31,
		1, //ACH_CACA = 32,
		16, //ACH_SAPOEME = 33,
		4, //ACH_CACHONDEO = 34,
		7, //ACH_CUBIA = 35,
		3, //ACH_INUNDACION_DE_BICHOS = 36
		1, // "ACH_STACKED_UP" = 37
		1, // "ACH_OVERFLOW
		1, // ACH_ESTAS_PIXELADO
		1, // ACH_ACNE
		1, //ACH_ACHUCHOLOW
		1, // ACH_PARKING_STADIUM_EXIT
		1, // ACH_RANSER_INFIERNO
		1, // ACH_GNUS_CHALLENGE
		1, //ACH_PIL_LADO
		1, // ACH_PIL_NETOD
		1, // ACH_GENTOCRIMEN
		1, // ACH_HUTCHITO_ARENA_3
		1, // ACH_HUTCHITO_ARENA_LESSGIRLS_3
		1, // ACH_HUTCHITO_ARENA_ROUND_1
		1, // ACH_HUTCHITO_ARENA_ROUND_2
    };


    public PersistentSwitchs()
    {
        for (int i = 0; i < Switches.Length; i++)
        {
            Switches[i] = 0;
        }
    }

    public static bool MathOperation(float firstValue, SwitchValue operation, float secondValue)
    {
        // Module is true when firstValue divides evenly by secondValue, so 9 Module 3 is true and
        // 9 Module 4 is false; a zero secondValue gives NaN and so false, and an operation not
        // listed returns true.
        bool valueEvaluated = true;
        switch (operation)
        {
            case SwitchValue.Equal:
                valueEvaluated = firstValue == secondValue;
                break;
            case SwitchValue.GreaterOrEqual:
                valueEvaluated = firstValue >= secondValue;
                break;
            case SwitchValue.LesserOrEqual:
                valueEvaluated = firstValue <= secondValue;
                break;
            case SwitchValue.Different:
                valueEvaluated = firstValue != secondValue;
                break;
            case SwitchValue.Module:
				valueEvaluated = (firstValue % secondValue == 0);
                break;
        }
        return valueEvaluated;
    }

    //-------------------------------------------------
    //Persistence methods
    //-------------------------------------------------

    public void StoreData(int numSlot)
    {
        string dataToSave = ("");//

        // Each value is appended as its decimal text with no separator, so the string reads back
        // correctly only while every switch holds a single digit from 0 to 9.
        for (int i = 0; i < Switches.Length; i++)
        {
            dataToSave += ("") + Switches[i];
        }
		// The key is "switchs" followed by the slot number, so slot 2 is stored under switchs2.
		PlayerPrefsWrapper.SetString("switchs" + numSlot, dataToSave);
    }

    public string GetSaveData()
    {
        string dataToSave = ("");//

        for (int i = 0; i < Switches.Length; i++)
        {
            dataToSave += ("") + Switches[i];
        }
        return dataToSave;
    }

	public void LoadData(string dataLoaded)
    {
        string achsLoad = dataLoaded;

        // Reads one character per switch: "102" sets switches 0, 1 and 2 to 1, 0 and 2, and every
        // switch past the end of the string becomes 0; a character that is not a digit makes
        // int.Parse throw.
        for (int i = 0; i < Switches.Length; i++)
        {
            int value = 0;
            if (i < achsLoad.Length)
            {
                string sValue = achsLoad.Substring(i, 1);
                value = int.Parse(sValue);
            }
            Switches[i] = value;
        }
    }

    public void ResetAchievements(bool isDlc, bool isDual)
    {
        // Zeroes every achievement entry; switches are left as they are.
        for (int i = 0; i < achievements.Length; i++)
        {
            achievements[i] = 0;
        }
    }
    //-------------------------------------------------
    // Accesors & Modifiers
    //-------------------------------------------------

    public bool IsActive(E_PSwitchs mySwitch)
    {
        // Active means a value of at least 1; PS_NULL is never active.
        return GreaterThan(mySwitch, 1);
    }

    public int Count(E_PSwitchs[] mySwitchs)
    {
        int tmpCounter = 0;
        // A code repeated in the array is counted once per occurrence.
        foreach (E_PSwitchs s in mySwitchs)
        {
            if (IsActive(s))
            {
                tmpCounter++;
            }
        }
        return tmpCounter;
    }

    public bool GreaterThan(E_PSwitchs mySwitch, int valueNeeded)
    {
        // PS_NULL always tests false here and in EqualValue and LesserThan; otherwise the test is
        // inclusive, value >= valueNeeded.
        if (mySwitch == E_PSwitchs.PS_NULL)
        {
            return false;
        }
        return GetValue(mySwitch) >= valueNeeded;
    }

    public bool EqualValue(E_PSwitchs mySwitch, int valueNeeded)
    {
        if (mySwitch == E_PSwitchs.PS_NULL)
        {
            return false;
        }
        return GetValue(mySwitch) == valueNeeded;
    }

    public bool LesserThan(E_PSwitchs mySwitch, int valueNeeded)
    {
        if (mySwitch == E_PSwitchs.PS_NULL)
        {
            return false;
        }
        // Inclusive as well: a value equal to valueNeeded passes.
        return GetValue(mySwitch) <= valueNeeded;
    }

    public void Active(E_PSwitchs mySwitch)
    {
        Active(mySwitch, true);
    }

    public void SetValue(E_PSwitchs mySwitch, int newValue)
    {
        // Writes to PS_NULL are dropped.
        if (mySwitch != E_PSwitchs.PS_NULL)
        {
            Switches[(int)mySwitch] = newValue;
        }
    }

    public void IncreaseBy(E_PSwitchs mySwitch, int extraValue)
    {
        SetValue(mySwitch, Switches[(int)mySwitch] + extraValue);
    }

    public void IncreaseUpTo(E_PSwitchs mySwitch, int newValue)
    {
        if (mySwitch != E_PSwitchs.PS_NULL)
        {
            // Only raises: with a current value of 3, a newValue of 1 leaves 3, while from 0 it
            // sets 1.
            if (newValue > Switches[(int)mySwitch])
            {
                SetValue(mySwitch, newValue);
            }
        }
    }

    public void DebugValue(E_PSwitchs mySwitch)
    {
        Debug.Log(mySwitch + " = " + Switches[(int)mySwitch]);
    }

    public int GetValue(E_PSwitchs mySwitch)
    {
        return (Switches[(int)mySwitch]);
    }

    public void DecreaseUpTo(E_PSwitchs mySwitch, int newValue)
    {
        if (mySwitch != E_PSwitchs.PS_NULL)
        {
            // Only lowers, the mirror of IncreaseUpTo.
            if (newValue < Switches[(int)mySwitch])
            {
                SetValue(mySwitch, newValue);
            }
        }
    }

    public void Active(E_PSwitchs mySwitch, bool b)
    {
        // Activating ensures at least 1 and keeps any higher count; deactivating sets any positive
        // value back to 0.
        if (b)
        {
            IncreaseUpTo(mySwitch, 1);
        }
        else
        {
            DecreaseUpTo(mySwitch, 0);
        }
    }

    public void DebugMaxAchievements() {
        for (int i = 0; i < achievementMaxValues.Length; ++i)
        {
            Debug.Log("Achievement[" + i + "]: " + ((Achievements)i) + "'s MaxValue = " + achievementMaxValues[i]);
        }
    }
    // STEAM achievements
    public void SetAchievement(Achievements logro, SwitchTriggerType triggerType, int newValue, int maxValue)
    {
        // AchievementsHaveInt returns true, so newValue keeps its count here instead of being
        // reduced to 1 or -1.
        if (!AchievementsHaveInt())
        {
            newValue = newValue == maxValue ? 1 : -1;
        }

        if (logro != Achievements.NONE)
        {
            // Unless forcing, nothing changes once the achievement counts as earned: with Steam
            // running that means its unlock flag, otherwise local progress already at or above
            // newValue (at maxValue for DecreaseUpTo), so offline IncreaseUpTo can only raise
            // progress.
            if (triggerType == SwitchTriggerType.ForceValue || !AchievementEarned(logro, SwitchValue.GreaterOrEqual, triggerType == SwitchTriggerType.DecreaseUpTo ? maxValue : newValue, maxValue))
            {
                // -1 means no change; DecreaseUpTo yields a value only when the stored progress is
                // above newValue.
                int finalValue = -1;
                switch (triggerType)
                {
                    case SwitchTriggerType.IncreaseUpTo:
                        finalValue = newValue;
                        break;
                    case SwitchTriggerType.ForceValue:
                        finalValue = newValue;
                        break;
                    case SwitchTriggerType.DecreaseUpTo:
                        if (achievements[(int)logro] > newValue)
                        {
                            finalValue = newValue;
                        }
                        break;
                }
                if (finalValue != -1)
                {
                    // Example: stored 5, newValue 7, IncreaseUpTo, offline: not yet earned, so
                    // progress becomes 7 and Steam is told; a repeat call with 7 finds it earned
                    // and does nothing.
                    if (achievements[(int)logro] != finalValue)
                    {
                        achievements[(int)logro] = finalValue;
                        SetSteamAchievement(logro, triggerType, newValue, maxValue);
                    }
                }
            }
        }
    }

    private void SetSteamAchievement(Achievements logro, SwitchTriggerType triggerType, int newValue, int maxValue)
    {
        PersistentData pd = PersistentData.FindPersistenData();
        if (pd.SteamInitialized())
        {
            // Only counted achievements, those with a target above 1, get a stat, named after the
            // achievement plus STAT; the unlock fires when newValue reaches the target exactly.
            if (maxValue > 1)
            {
                Steamworks.SteamUserStats.SetStat(logro.ToString() + "STAT", newValue);
            }
            if (newValue == maxValue)
            {
                Steamworks.SteamUserStats.SetAchievement(logro.ToString());
            }
            // If Steam does not store the stats now, PersistentData's StoreSteamStats is called
            // instead.
            if (!Steamworks.SteamUserStats.StoreStats()) 
            {
                pd.StoreSteamStats();
            }
        }
    }

    private bool AchievementsHaveInt()
    {
        return true;
    }

    private void ResizeAchievements(int size)
    {
        // Array.Resize keeps existing entries up to the new size and zero-fills any added ones.
        if (size != achievements.Length)
        {
            System.Array.Resize(ref achievements, size);
        }
    }

    public bool AchievementEarned(Achievements logro, SwitchValue state, int valueNeeded, int maxValue)
    {
        // With Steam running only the unlock flag counts; state, valueNeeded and maxValue are not
        // used.
        if (PersistentData.FindPersistenData().SteamInitialized())
        {
            bool result = false;
            Steamworks.SteamUserStats.GetAchievement(logro.ToString(), out result);
            return result;
        }
        else
        {
            if (!AchievementsHaveInt())
            {
                valueNeeded = valueNeeded > 0 ? 1 : 0;
            }
            // The offline check compares local progress; Module and any other operator give false.
            switch (state)
            {
                case SwitchValue.GreaterOrEqual:
                    return achievements[(int)logro] >= valueNeeded;
                case SwitchValue.LesserOrEqual:
                    return achievements[(int)logro] <= valueNeeded;
                case SwitchValue.Equal:
                    return achievements[(int)logro] == valueNeeded;
                case SwitchValue.Different:
                    return achievements[(int)logro] != valueNeeded;
                default:
                    return false;
            }
        }
    }

    public string AchievementsForSave() 
    {
        string ret = string.Empty;
        for (int i = 0; i < achievements.Length; i++)
        {
            // Example: progress 3, 0, 7 gives "3x0x7".
            ret += (i > 0 ? "x" : string.Empty) + achievements[i];
        }
        return ret;
    }

    public void SetAchievements(string achievementsSaved)
    {
        // A null or empty string leaves progress untouched; fields beyond the 52 entries are
        // ignored, entries with no field keep their value, and a non-numeric field makes int.Parse
        // throw.
        if (!string.IsNullOrEmpty(achievementsSaved))
        {
            string[] iSplit = achievementsSaved.Split('x');
            for (int i = 0; i < iSplit.Length; i++)
            {
                if (iSplit.Length > i && achievements.Length > i)
                {
                    achievements[i] = int.Parse(iSplit[i]);
                }
            }
        }
    }

    public double getPercentage()
    {
        double perc = 0d;
        // Only indices 27 to 51 count, 25 entries each worth 100/25 = 4 points scaled by progress
        // over target; this also keeps the zero targets at 25 and 26 out of the division.
        int ultimIdClassic = 27;
        for (int i = ultimIdClassic; i < achievementMaxValues.Length; ++i)
        {
            perc += ((double)(achievements[i]) / (double)(achievementMaxValues[i])) * (100d / (achievementMaxValues.Length - ultimIdClassic));
        }
        // Example: one entry with target 16 at progress 8 adds 0.5 x 4 = 2.0; totals of 1 or less
        // report 0, and others are rounded to one decimal.
        return perc <= 1d ? 0d : System.Math.Round(perc, 1);
    }

}
