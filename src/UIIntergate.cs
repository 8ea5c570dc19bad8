/*
 * Runs the main menu and options screen. Awake reads stored settings from PersistentData and
 * GameConfig into the NGUI controls. NGUI callbacks then write user changes back through setter
 * methods, which update the live system (audio, screen, quality, language) and save through pData.
 * Key and pad bindings are stored as display labels on objects carrying UISetKey, and paired
 * static helpers convert them to and from KeyCode names and pad codes. Starting a game goes
 * through login, slot listing and SetSlot, which fires one of two UIFade finish messages. Skin
 * browsing keeps one index per character and redraws through ShowSkinNames.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The main interface fo the game
/// </summary>
public class UIIntergate : MonoBehaviour {

    /// <summary>
    /// Audio and mouse controls come in pairs: a scroll bar holding a 0..1 value and a label that
    /// shows it as a percentage.
    /// </summary>
    [SerializeField]
    public UIScrollBar musicScroll;
    public UILabel musicPercent;
    public UIScrollBar sfxScroll;
    public UILabel sfxPercent;
    public UIScrollBar voicesScroll;
    public UILabel voicesPercent;
    public UIScrollBar mouseScroll;
    public UILabel mousePercent;
    public UIPopupList resList;
    public UIPopupList qualityList;
    public UIPopupList framerate;
    public UIPopupList vSync;
    public UIPopupList blur;
    public UIToggle invertY;
    public UIToggle invertX;
    public UIPopupList antialiasing;
    /// <summary>
    /// Popup items are expected in difficulty order, so that the numeric level is an item index;
    /// item 0 (EASY) is the level chosen through the confirmation dialog.
    /// </summary>
    public UIPopupList dificulty;
    public UIPopupList language;
    public UIButtonColor dificultColor;
    /// <summary>
    /// Confirmation dialog shown before dropping to the easiest level; while it is open, the box
    /// colliders under its parent are switched to triggers.
    /// </summary>
    public GameObject confirmationDificulty;
    public UISprite[] dificultyConfirmButtons;
    public UILabel[] dificultyConfirmLabels;
    public UIToggle showEnemyDmg;
    public UIToggle showPlayerDmg;
    public UIToggle autoRotateCam;
    public UIToggle showMinimap;
    public UIToggle	showEnemyLifebars;
    public UIToggle smoothCamera;
    public GameObject mainMenu;
    public GameObject login;
    public UIInput username;
    public UIFade newFade;
    public UIFade continueFade;
    public UILabel continueText;
    //Show when we select the character to Play
    public GameObject selectMenu;

    public AudioClip successLogin;
    public AudioClip failLogin;

    /// <summary>
    /// One label per save slot; the label at index i - 1 shows slot i.
    /// </summary>
    public UILabel[] slotText;
    /// <summary>
    /// Main menu buttons; ContinueAvailable treats entries 0 and 2 as the ones that need an
    /// existing save.
    /// </summary>
    public UIButtonKeys[] menuBts;
    /// <summary>
    /// Set by the new, load and continue entry points and read by SetSlot to decide between the
    /// load and new-game fades.
    /// </summary>
    private bool isLoadedGame = false;
    /// <summary>
    /// Counts failed login attempts over the life of this component; the tenth failure quits the
    /// application.
    /// </summary>
    private int connectAttempts = 0;

   //Options
    public GameObject[] keys;
    public GameObject[] padKeys;
    /// <summary>
    /// keyNames, origKeys and padWin are parallel arrays indexed alike: command name, default key
    /// and default pad code used by RestoreKey.
    /// </summary>
    public string[] keyNames;
    public KeyCode[] origKeys;
    public string[] padWin;
    public string[] padOSX;
    public string[] padLinux;
    public string[] padPS4;    
    public UILabel blackBarText;

    /// <summary>
    /// When set, this component replaces any earlier static instance during Awake instead of
    /// leaving it.
    /// </summary>
    public bool forceInstance = false;

    public UICamera disableInputOnSelect;
    public UIButtonKeys bearerButton;
    public UILabel bearerSkinName;
    /// <summary>
    /// Per character, the skin name keys, prefabs, preview images and requirement codes are
    /// parallel arrays indexed by the current skin index. Requirement 0 means free, 1 means the
    /// game must be completed, and 2 or more is a pack code.
    /// </summary>
    public string[] bearerSkins;
    public Transform[] bearerPrefabs;
    public GameObject[] bearerImgs;
    public int[] bearerReq;

    public UIButtonKeys ergoButton;
    public UILabel ergoSkinName;
    public string[] ergoSkins;
    public Transform[] ergoPrefabs;
    public GameObject[] ergoImgs;
    public int[] ergoReq;

    public UIButtonKeys namelessButton;
    public UILabel namelessSkinName;
    public string[] namelessSkins;
    public Transform[] namelessPrefabs;
    public GameObject[] namelessImgs;
    public int[] namelessReq;
    /// <summary>
    /// One-based slot number chosen by SetSlot; slots 1 to 5 are offered.
    /// </summary>
    public int selectedSlot = 1;

    /// <summary>
    /// The character whose preview image ShowSkinNames shows; the hover handlers change it.
    /// </summary>
    PlayerNames hovered = PlayerNames.Bearer;

    /// <summary>
    /// The Get properties below hand out these same array instances, so a caller that edits an
    /// element changes it for every reader.
    /// </summary>
    string[] combinedA = new string[] { "idle", "run" };
    string[] combinedB = new string[] { "njumpbegin", "njumpends", "falling" };
    /// <summary>
    /// Language codes that run parallel to the items of the language popup; Awake may shorten or
    /// replace this array, and the same index is used in both.
    /// </summary>
    string[] langs = new string[] { "ENG", "ESP", "FRE", "ITA", "CHI", "TCH", "JAP", "KOR" };

    /// <summary>
    /// Skin index currently browsed for each character, which need not be the one in use; Awake and
    /// GetCurrValues load them from pData.
    /// </summary>
    int ergoIndex, bearerIndex, namelessIndex;

    string[] backupNames;

    /// <summary>
    /// Shared instance returned by GetIntergate.
    /// </summary>
    static UIIntergate instance;

    public string[] GetCombA
    {
        get { return combinedA; }
    }

    public string[] GetCombB
    {
        get { return combinedB; }
    }

	// Use this for initialization
	void Awake () {
        // The first instance to wake takes the static slot unless a later one sets forceInstance.
        // Everything after the next line needs pData, so the lookup has to come first.
        if (instance == null || forceInstance)
            instance = this;

        pData = PersistentData.FindPersistenData();

        musicScroll.value = GetMusic();
        musicPercent.text = (int)(musicScroll.value * 100f) + "%";
        sfxScroll.value = GetSFX();
        sfxPercent.text = (int)(sfxScroll.value * 100f) + "%";
        if (voicesScroll != null)
            voicesScroll.value = GetVoices();
        if (voicesPercent != null)
            voicesPercent.text = (int)(voicesScroll.value * 100f) + "%";
        mouseScroll.value = GetSensibility();
        // The percentage is centred on the middle of the bar: a value of 0.75 shows 75 - 50 = 25%,
        // and 0 shows -50%.
        mousePercent.text = ((int)(mouseScroll.value * 100f) - 50) + "%";
        resList.items = new List<string>();

        antialiasing.value = pData.GetAntialiasing();
        int langIndex = 0;
        // Without Chinese text only the first three codes stay, and the popup items past them are
        // removed from the end backwards so that the indices still to be removed do not shift.
        if (!TextsChin.chineseAvailable)
        {
            langs = new string[3] { "ENG", "ESP", "FRE" };
            for (int i = language.items.Count - 1; i >= langs.Length; i--)
            {
                language.RemoveItemAt(i);
            }
        }
        // A non-empty exclusive list keeps only the popup labels whose codes appear in it,
        // collected in the order of the exclusive list, and then makes that list the new langs.
        if (pData.languageExclusive.Length > 0)
        {
            string[] origText = new string[pData.languageExclusive.Length];
            int w = 0;
            for (int j = 0; j < pData.languageExclusive.Length; j++)
            {
                for (int k = 0; k < langs.Length; k++)
                {
                    if (langs[k] == pData.languageExclusive[j])
                    {
                        origText[w++] = language.items[k];
                    }
                }
            }
            language.Clear();
            for(int k = 0; k < w; k++)
            {
                language.AddItem(origText[k]);
            }
            langs = pData.languageExclusive;
        }
        for (int i = 0; i < langs.Length; i++)
        {
            if (langs[i] == PersistentData.language)
            {
                langIndex = i;
                break;
            }
        }
        // Falls back to the first item when the matched index is past the end of the (possibly
        // trimmed) popup.
        language.value = language.items[langIndex < language.items.Count? langIndex : 0];
        // The difficulty popup can only be used when the stored level is MEDIUM and this screen
        // has no character select menu; otherwise it is greyed and its collider and component are
        // turned off.
        bool isMedium = pData.getDificultyLevel() == E_DLevel.MEDIUM && selectMenu == null;
        dificultColor.defaultColor = isMedium? Color.black : Color.grey;
        dificultColor.UpdateColor(true);
        dificulty.GetComponent<Collider>().enabled = isMedium;
        // Messages are switched off while the start value is assigned, so that loading it is not
        // posted as a user choice, and are switched back on only when the popup is usable.
        dificulty.postMessagesEnabled = false;
        if (pData.IsNewGamePlus)
        {
            dificulty.items.Add("Locked");
        }
        // On new game plus the extra "Locked" item is shown; otherwise the level's numeric value
        // picks the item, so MEDIUM (1) shows items[1].
        dificulty.value = pData.IsNewGamePlus? "Locked" : dificulty.items[(int)pData.getDificultyLevel()];
        dificulty.enabled = isMedium;
        dificulty.postMessagesEnabled = isMedium;
        // A stored vsync index beyond the popup's items leaves the popup value unchanged.
        if (pData.GetVSync() < vSync.items.Count)
        {
            vSync.value = vSync.items[pData.GetVSync()] ;
        }
        if(blur != null)
            blur.value = blur.items[pData.GetBlur()];
        // A negative stored frame rate maps to the first item; any other value maps to the second.
        framerate.value = pData.GetFrameRate() < 0 ? framerate.items[0] : framerate.items[1];
        // Builds the resolution list as "WxH" strings and selects the entry that matches the
        // current screen size; if none matches, the value is left unchanged.
        foreach (Resolution res in Screen.resolutions)
        {
            string actRes = res.width +"x"+ res.height;
            resList.items.Add(actRes);
            if (res.width == Screen.width && res.height == Screen.height)
            {
                resList.value = actRes;
            }
        }
        
        //PLAYER
        qualityList.items = new List<string>(QualitySettings.names);
        qualityList.value = QualitySettings.names[QualitySettings.GetQualityLevel()];
        // Inversion is stored as a multiplier, so a toggle is on exactly when its value is -1.
        invertY.value = pData.InvertY == -1.0f;
        invertX.value = pData.InvertX == -1.0f;
        if (showEnemyDmg != null)
            showEnemyDmg.value = GameConfig.Instance.showEnemyDamages;
        if (showPlayerDmg != null)
            showPlayerDmg.value = GameConfig.Instance.showPlayerDamages;
        if (autoRotateCam != null)
            autoRotateCam.value = GameConfig.Instance.autoRotateCam;
        if (showMinimap != null)
            showMinimap.value = GameConfig.Instance.showMinimap;
        if (showEnemyLifebars != null)
            showEnemyLifebars.value = GameConfig.Instance.showEnemyLifebars;
        if (smoothCamera != null)
            smoothCamera.value = GameConfig.Instance.smoothCamMov;

        //APPEARANCE
        ergoIndex = pData.GetErgoIndexSkin;
        bearerIndex = pData.GetBearerIndexSkin;
        namelessIndex = pData.GetNamelessIndexSkin;
        // Button availability depends on pData, so this call comes after pData is loaded.
        ContinueAvailable();

        if (mainMenu != null)
        {
            mainMenu.SetActive(true);
            ShowSkinNames();
        }
        // Fills the LevelEnemies prefab slots with the stored skins only when nothing has set them
        // yet, using the indices read just above.
        if (bearerPrefabs != null && bearerPrefabs.Length > 0)
        {
            if (LevelEnemies.bearerPrefab == null)
                LevelEnemies.bearerPrefab = bearerPrefabs[bearerIndex];
            if (LevelEnemies.ergoPrefab == null)
                LevelEnemies.ergoPrefab = ergoPrefabs[ergoIndex];
        }
        if (continueText != null)
        {
            continueText.text = TextManager.Translate("Continue") + (pData.LastSaveGamePlus? "+" : "");
        }

        // With no saved "Keys" preference every binding is reset to its default and saved.
        // Otherwise only commands with an empty pad binding are restored, and RestoreKey resets
        // their keyboard key as well.
        if (string.IsNullOrEmpty(PlayerPrefsWrapper.GetString("Keys", null)))
        {
            ResetKeys();
        }
        else
        {
            for (int i = 0; i < pData.keysInfo.Length; i++)
            {
                if (string.IsNullOrEmpty(pData.keysInfo[i].padKey))
                {
                    RestoreKeyByName(pData.keysInfo[i].name);
                }
            }
        }
    }

    /// <summary>
    /// Returns the instance stored by Awake, or searches the scene once if no instance has woken
    /// yet.
    /// </summary>
    public static UIIntergate GetIntergate()
    {
        if (instance == null)
            instance = FindObjectOfType(typeof(UIIntergate)) as UIIntergate;
        return instance;
    }

    /// <summary>
    /// Re-syncs every control with the stored settings and pushes the current SFX and music volumes
    /// to NGUI, every PlaySound and the music handler. Unlike Awake, it does not rebuild the
    /// language list and does not touch the key bindings.
    /// </summary>
    public void GetCurrValues()
    {
        musicScroll.value = GetMusic();
        musicPercent.text = (int)(musicScroll.value * 100f) + "%";
        sfxScroll.value = GetSFX();
        sfxPercent.text = (int)(sfxScroll.value * 100f) + "%";
        if (voicesScroll != null)
            voicesScroll.value = GetVoices();
        if (voicesPercent != null)
            voicesPercent.text = (int)(voicesScroll.value * 100f) + "%";
        mouseScroll.value = GetSensibility();
        mousePercent.text = ((int)(mouseScroll.value * 100f) - 50) + "%";

        antialiasing.value = pData.GetAntialiasing();
        int langIndex = 0;
        for (int i = 0; i < langs.Length; i++)
        {
            if (langs[i] == PersistentData.language)
            {
                langIndex = i;
                break;
            }
        }
        // Indexes the popup directly with the langs position, so the two lists must still line up
        // from Awake.
        language.value = language.items[langIndex];

        bool isMedium = pData.getDificultyLevel() == E_DLevel.MEDIUM && selectMenu == null;
        dificultColor.defaultColor = isMedium ? Color.black : Color.grey;
        dificultColor.UpdateColor(true);
        dificulty.GetComponent<Collider>().enabled = isMedium;
        dificulty.value = pData.IsNewGamePlus? "-" : dificulty.items[(int)pData.getDificultyLevel()];
        dificulty.enabled = isMedium;

        vSync.value = vSync.items[pData.GetVSync()];
        framerate.value = pData.GetFrameRate() < 0 ? framerate.items[0] : framerate.items[1];
        foreach (Resolution res in Screen.resolutions)
        {
            string actRes = res.width + "x" + res.height;
            resList.items.Add(actRes);
            if (res.width == Screen.width && res.height == Screen.height)
            {
                resList.value = actRes;
            }
        }
        
        //PLAYER
        qualityList.items = new List<string>(QualitySettings.names);
        qualityList.value = QualitySettings.currentLevel.ToString();
        invertY.value = pData.InvertY == -1.0f;
        invertX.value = pData.InvertX == -1.0f;
        if (showEnemyDmg != null)
            showEnemyDmg.value = GameConfig.Instance.showEnemyDamages;
        if (showPlayerDmg != null)
            showPlayerDmg.value = GameConfig.Instance.showPlayerDamages;
        if (autoRotateCam != null)
            autoRotateCam.value = GameConfig.Instance.autoRotateCam;
        if (showMinimap != null)
            showMinimap.value = GameConfig.Instance.showMinimap;
        if (showEnemyLifebars != null)
            showEnemyLifebars.value = GameConfig.Instance.showEnemyLifebars;
        if (smoothCamera != null)
            smoothCamera.value = GameConfig.Instance.smoothCamMov;

        //APPEARANCE
        ergoIndex = pData.GetErgoIndexSkin;
        bearerIndex = pData.GetBearerIndexSkin;
        namelessIndex = pData.GetNamelessIndexSkin;

        if (mainMenu != null)
        {
            mainMenu.SetActive(true);
            ShowSkinNames();
        }
        if (bearerPrefabs != null && bearerPrefabs.Length > 0)
        {
            if (LevelEnemies.bearerPrefab == null)
                LevelEnemies.bearerPrefab = bearerPrefabs[bearerIndex];
            if (LevelEnemies.ergoPrefab == null)
                LevelEnemies.ergoPrefab = ergoPrefabs[ergoIndex];
        }
        // Sound sources read their volume when updated, so the global NGUI volume is set before
        // each PlaySound refreshes.
        NGUITools.soundVolume = GetSFX();

        foreach(PlaySound sound in FindObjectsOfType<PlaySound>())
        {
            sound.UpdateVolume();
        }
        MusicHandler.GetMusicHandler().UpdateVolume();
    }

    private PersistentData pData;
    private LevelEnemies lvlEnemies;
    private bool userLoaded;
    public void UserLoaded(bool value)
    {
        userLoaded = value;
    }

    /// <summary>
    /// Always returns true, so every guarded save below always runs.
    /// </summary>
    private bool CanSaveConfig
    {
        get { return true; }
    }
    /// <summary>
    /// Set FX volume values
    /// </summary>
    /// <param name="newValue"></param>
    public void SetSFX(float newValue)
    {       
        sfxPercent.text = ((int)(newValue * 100f)) + "%";
        GameConfig.Instance.SfxVolume = newValue;

        if (pData == null)
            pData = PersistentData.FindPersistenData();
        if (CanSaveConfig)
        {
            pData.SetSFX(newValue);
        }

        NGUITools.soundVolume = newValue;

        foreach (PlaySound sound in FindObjectsOfType<PlaySound>())
        {
            sound.UpdateVolume();
        }
    }

    public void SetContinuePlus()
    {
        if (continueText != null)
        {
            if (pData == null)
                pData = PersistentData.FindPersistenData();
            continueText.text = TextManager.Translate("Continue") + (pData.LastSaveGamePlus ? "+" : "");
        }
    }
    /// <summary>
    /// The Store methods feed the current scroll value into the matching setter.
    /// </summary>
    public void StoreSfx()
    {
        SetSFX(sfxScroll.value);
    }
    /// <summary>
    /// Set Voices volume values
    /// </summary>
    /// <param name="newValue"></param>
    public void SetVoices(float newValue)
    {
        voicesPercent.text = ((int)(newValue * 100f)) + "%";
        GameConfig.Instance.VoiceVolume = newValue;

        if (pData == null)
            pData = PersistentData.FindPersistenData();
        if (CanSaveConfig)
        {
            pData.SetVoices(newValue);
        }
    }

    public void StoreVoices()
    {
        SetVoices(voicesScroll.value);
    }
    /// <summary>
    /// Set Music volume values
    /// </summary>
    /// <param name="newValue"></param>
    public void SetMusic(float newValue)
    {
        musicPercent.text = ((int)(newValue * 100f)) + "%";
        
        GameConfig.Instance.SetMusic(newValue);
        MusicHandler.GetMusicHandler().UpdateVolume();

        if (pData == null)
            pData = PersistentData.FindPersistenData();
        if (CanSaveConfig)
        {
            pData.SetMusic(newValue);
        }
       
    }

    /// <summary>
    /// Reads the slider directly, stores it, and applies it to a MouseCamera on the main camera
    /// when both exist.
    /// </summary>
    public void SetSensibility()
    {
        float actSensibility = mouseScroll.value;
        mousePercent.text = ((int)(mouseScroll.value * 100f) - 50) + "%";
        
        if (pData == null)
            pData = PersistentData.FindPersistenData();
        if (CanSaveConfig)
        {
            pData.SetSensibility(actSensibility);
        }
        if (Camera.main != null)
        {
            MouseCamera cam = Camera.main.GetComponent<MouseCamera>();
            if (cam != null)
                cam.SetSensibility(actSensibility);
        }
    }

    private float GetSensibility()
    {
        return pData.GetSensibility();
    }
    /// <summary>
    /// The step methods move a slider by 0.01 and clamp it to the 0..1 range.
    /// </summary>
    private void DecreaseSensibility()
    {
        mouseScroll.value -= 0.01f;
        if (mouseScroll.value < 0)
            mouseScroll.value = 0;
    }

    private void IncreaseSensibility()
    {
        mouseScroll.value += 0.01f;
        if (mouseScroll.value > 1.0f)
            mouseScroll.value = 1.0f;
    }

    public void StoreMusic()
    {
        SetMusic(musicScroll.value);
    }
    private void DecreaseMusic()
    {
        musicScroll.value -= 0.01f;
        if (musicScroll.value < 0)
            musicScroll.value = 0;
    }
    private void IncreaseMusic()
    {
        musicScroll.value += 0.01f;
        if (musicScroll.value > 1.0f)
            musicScroll.value = 1.0f;
    }

    public float GetSFX()
    {
        return GameConfig.Instance.SfxVolume;
    }
    private void DecreaseSFX()
    {
        sfxScroll.value -= 0.01f;
        if (sfxScroll.value < 0)
            sfxScroll.value = 0;
    }
    private void IncreaseSFX()
    {
        sfxScroll.value += 0.01f;
        if (sfxScroll.value > 1.0f)
            sfxScroll.value = 1.0f;
    }

    public float GetVoices()
    {
        return GameConfig.Instance.VoiceVolume;
    }
    private void DecreaseVoices()
    {
        voicesScroll.value -= 0.01f;
        if (voicesScroll.value < 0)
            voicesScroll.value = 0;
    }
    private void IncreaseVoices()
    {
        voicesScroll.value += 0.01f;
        if (voicesScroll.value > 1.0f)
            voicesScroll.value = 1.0f;
    }

    public float GetMusic()
    {
        return GameConfig.Instance.MusicVolume;
    }

    /// <summary>
    /// Expects "WxH", for example "1920x1080" gives 1920 and 1080, and switches to fullscreen at
    /// that size only when it differs from the current one. A string without an 'x' is ignored, and
    /// non-numeric parts make int.Parse throw.
    /// </summary>
    public void SetResolutionValue(string newRes)
    {
        string[] res = newRes.Split('x');
        if (res.Length > 1)
        {
            int x = int.Parse(res[0]), y = int.Parse(res[1]);
            if (Screen.width != x || Screen.height != y)
            {
                Screen.SetResolution(x, y, true);
            }
        }
    }
    public void SetResolution()
    {
        SetResolutionValue(resList.value);
    }

    /// <summary>
    /// After the quality level changes, the vsync and antialiasing popups are set again from the
    /// stored values.
    /// </summary>
    public void SetQuality()
    {
        SetQualitySetting(QualitySettings.names[qualityList.index]);
        if (pData.GetVSync() < vSync.items.Count)
        {
            vSync.value = vSync.items[pData.GetVSync()];
        }
        antialiasing.value = pData.GetAntialiasing();
    }

    /// <summary>
    /// Looks up the level by its name and applies it with expensive changes allowed; a name with no
    /// match leaves the level as it is. The shadow distance is then overridden by the level's own
    /// value whenever a LevelEnemies is found.
    /// </summary>
    public void SetQualitySetting(string newQuality)
    {
        for (int k = 0; k < QualitySettings.names.Length; k++)
        {
            if (newQuality == QualitySettings.names[k])
            {
                if (QualitySettings.GetQualityLevel() != k)
                {
                    QualitySettings.SetQualityLevel(k, true);
                }
            }
        }
        if (lvlEnemies == null)
        {
            lvlEnemies = LevelEnemies.GetLevelEnemies();
        }
        if (lvlEnemies != null)
        {
            QualitySettings.shadowDistance = lvlEnemies.GetLevelShadowDistance;
        }
    }

    /// <summary>
    /// Finds the chosen item's position and uses it as an index into langs, reloading texts only
    /// when the code actually changes, then saves the config in either case.
    /// </summary>
    public void SetLanguage()
    {
        int langIndex = 0;
        for(int i = 0; i < language.items.Count; i++)
        {
            if(language.value == language.items[i])
            {
                langIndex = i;
                break;
            }
        }
        if (PersistentData.language != langs[langIndex])
        {
            ReloadLanguage(langs[langIndex]);
        }
        if (CanSaveConfig)
        {
            if (pData == null)
                pData = PersistentData.FindPersistenData();
            pData.SaveGameConfig();
        }
    }

    /// <summary>
    /// Sets the global language, re-selects its popup item, re-translates the popups and every
    /// UITranslate in the scene, resets the difficulty text, tells the TextManager to switch, and
    /// finally rebuilds the Continue label.
    /// </summary>
    public void ReloadLanguage(string newLang)
    {
        PersistentData.language = newLang;
        int langIndex = 0;
        for (int i = 0; i < langs.Length; i++)
        {
            if (langs[i] == PersistentData.language)
            {
                langIndex = i;
                break;
            }
        }
        language.value = language.items[langIndex];
        antialiasing.Translate();
        if(blur != null)
            blur.Translate();
        qualityList.Translate();
        vSync.Translate();
        foreach (UITranslate text in FindObjectsOfType<UITranslate>())
        {
            text.Translate();
        }
        if (pData == null)
            pData = PersistentData.FindPersistenData();
        // The difficulty text is assigned again here, after the retranslation above.
        dificulty.value = pData.IsNewGamePlus? "Locked" : dificulty.items[(int)pData.getDificultyLevel()];
        TextManager.FindTextManager().ChangeLanguage();

        SetContinuePlus();
    }

    /// <summary>
    /// Writes the stored bindings into each row's KeyCode label, converted to display form; rows
    /// whose command is not found keep their current text.
    /// </summary>
    public void SetKeysWithPData()
    {
        for (int i = 0; i < keys.Length; i++)
        {
            KeyCommand info = pData.GetKeyInfo(keys[i].GetComponent<UISetKey>().keyName);
            if (info != null)
            {
                GetUILabel(keys[i], false).text = GetKeyName(info.primaryKey.ToString());
            }
        }
        for (int i = 0; i < padKeys.Length; i++)
        {
            KeyCommand info = pData.GetKeyInfo(padKeys[i].GetComponent<UISetKey>().keyName);
            if (info != null)
            {
                GetUILabel(padKeys[i], false).text = GetPadName(info.padKey);
            }
        }
    }

    /// <summary>
    /// Reads the labels back into the stored commands and saves them. Enum.Parse throws if a
    /// converted label is not a KeyCode name, and every row's command is expected to exist.
    /// </summary>
    public void StoreKeys()
    {
        foreach (GameObject key in keys)
        {
            KeyCommand info = pData.GetKeyInfo(key.GetComponent<UISetKey>().keyName);
            info.primaryKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), convertToUnityKey(GetUILabel(key, false).text));
        }
        foreach (GameObject key in padKeys)
        {
            KeyCommand info = pData.GetKeyInfo(key.GetComponent<UISetKey>().keyName);
            info.padKey = convertToUnityPad(GetUILabel(key, false).text);
        }
        if (CanSaveConfig)
        {
            pData.SaveKeySettings();
        }
    }

    /// <summary>
    /// Returns the label of the child named KeyName or KeyCode.
    /// </summary>
    public UILabel GetUILabel(GameObject key, bool isName)
    {
        return key.transform.Find(isName? "KeyName" : "KeyCode").GetComponent<UILabel>();
    }

    /// <summary>
    /// Turns a KeyCode name into its shorter menu form: "LeftShift" becomes "L.Shift", "Mouse0"
    /// becomes "L.Click", and "None" becomes an empty label. convertToUnityKey reverses this.
    /// </summary>
    public static string GetKeyName(string origName)
    {
        switch (origName)
        {
            case "LeftArrow":
                return "Left";
            case "RightArrow":
                return "Right";
            case "UpArrow":
                return "Up";
            case "DownArrow":
                return "Down";
            case "Mouse0":
                return "L.Click";
            case "Mouse1":
                return "R.Click";
            case "None":
                return "";
        }
        origName = origName.Replace("Left", "L.");
        origName = origName.Replace("Right", "R.");
        return origName;
    }
    /// <summary>
    /// Reverses GetKeyName: "R.Control" becomes "RightControl", and an empty label becomes "None".
    /// </summary>
    public static string convertToUnityKey(string showedName)
    {
        switch (showedName)
        {
            case "Left":
                return "LeftArrow";
            case "Right":
                return "RightArrow";
            case "Up":
                return "UpArrow";
            case "Down":
                return "DownArrow";
            case "L.Click":
                return "Mouse0";
            case "R.Click":
                return "Mouse1";
            case "":
                return "None";
        }
        showedName = showedName.Replace("L.", "Left");
        showedName = showedName.Replace("R.", "Right");
        return showedName;
    }

    /// <summary>
    /// Maps pad codes to menu labels. Digits 0 to 9 are buttons, and signed Axis3, Axis6 and Axis7
    /// are the triggers and directions. Other codes fall through: "12" becomes "Button 12",
    /// "+Axis4" becomes "Positive Axis 4", and "=Axis2" becomes "Axis 2".
    /// </summary>
    public static string GetPadName(string origName)
    {
        string actName = origName;
        switch (origName)
        {
            case "0":
                actName = "pad_abutton";
                break;
            case "1":
                actName = "pad_bbutton";
                break;
            case "2":
                actName = "pad_xbutton";
                break;
            case "3":
                actName = "pad_ybutton";
                break;
            case "4":
                actName = "pad_lbump";
                break;
            case "5":
                actName = "pad_rbump";
                break;
            case "6":
                actName = "pad_select";
                break;
            case "7":
                actName = "pad_start";
                break;
            case "8":
                actName = "pad_lstick";
                break;
            case "9":
                actName = "pad_rstick";
                break;
            case "+Axis3":
                actName = "pad_ltrigger";
                break;
            case "-Axis3":
                actName = "pad_rtrigger";
                break;
            case "+Axis6":
                actName = "pad_right";
                break;
            case "-Axis6":
                actName = "pad_left";
                break;
            case "+Axis7":
                actName = "pad_up";
                break;
            case "-Axis7":
                actName = "pad_down";
                break;
            default:
                if (!actName.Contains("Axis"))
                {
                    actName = "Button " + actName;
                }
                else
                {
                    actName = actName.Replace("+", "Positive ");
                    actName = actName.Replace("-", "Negative ");
                    actName = actName.Replace("=", "");
                    actName = actName.Replace("Axis", "Axis ");
                }
                break;
        }
        return actName;
    }
    /// <summary>
    /// Reverses GetPadName. "Button 12" becomes "12", and "Positive Axis 4" becomes "+Axis4". An
    /// axis label without a sign gets a leading "=", so "Axis 2" becomes "=Axis2".
    /// </summary>
    public static string convertToUnityPad(string showedName)
    {
        string actName = showedName;
        switch (showedName)
        {
            case "pad_abutton":
                actName = "0";
                break;
            case "pad_bbutton":
                actName = "1";
                break;
            case "pad_xbutton":
                actName = "2";
                break;
            case "pad_ybutton":
                actName = "3";
                break;
            case "pad_lbump":
                actName = "4";
                break;
            case "pad_rbump":
                actName = "5";
                break;
            case "pad_select":
                actName = "6";
                break;
            case "pad_start":
                actName = "7";
                break;
            case "pad_lstick":
                actName = "8";
                break;
            case "pad_rstick":
                actName = "9";
                break;
            case "pad_ltrigger":
                actName = "+Axis3";
                break;
            case "pad_rtrigger":
                actName = "-Axis3";
                break;
            case "pad_right":
                actName = "+Axis6";
                break;
            case "pad_left":
                actName = "-Axis6";
                break;
            case "pad_up":
                actName = "+Axis7";
                break;
            case "pad_down":
                actName = "-Axis7";
                break;
            default:
                if (!actName.Contains("Axis"))
                {
                    actName = actName.Replace("Button ", "");
                }
                else
                {
                    actName = actName.Replace("Positive ", "+");
                    actName = actName.Replace("Negative ", "-");
                    actName = actName.Replace("Axis ", "Axis");
                    if (!actName.StartsWith("+") && !actName.StartsWith("-"))
                    {
                        actName = "=" + actName;
                    }
                }
                break;
        }
        return actName;
    }

    /// <summary>
    /// Popup labels may be translated, so the choice is matched against both the raw name and its
    /// translation, and the raw name is what gets stored.
    /// </summary>
    public void SetAntialiasing()
    {
        string[] array = new string[] { "None", "Low", "High" };
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i] == antialiasing.value || TextManager.Translate(array[i]) == antialiasing.value)
            {
                pData.SetAntialiasing(array[i]);
                break;
            }
        }
        if (CanSaveConfig)
        {
            pData.SaveGameConfig();
        }
    }

    // ------------------------------------------
    //                     SKILLS                
    // ------------------------------------------
    AnimInfo currSkill;
    /// <summary>
    /// Returns the current skill; FindSkillWindow reads its allowedSkills.
    /// </summary>
    public AnimInfo GetSkill()
    {
        return currSkill;
    }
    /// <summary>
    /// Returns the frame range of the first non-null window, or null when the array holds none.
    /// </summary>
    FrameRange GetFrameRange(SkillWindow[] allWnds)
    {
        foreach (SkillWindow wnd in allWnds)
        {
            if (wnd != null)
            {
                return wnd.frameRange;
            }
        }
        return null;
    }
    /// <summary>
    /// Returns the first allowed skill window whose condition equals the name, or null.
    /// </summary>
    SkillWindow FindSkillWindow(string skillName)
    {
        foreach (SkillWindow sw in currSkill.allowedSkills)
        {
            if (sw.condition == skillName)
                return sw;
        }
        return null;
    }
    /// <summary>
    /// Only the first three items are checked. The first stores -1, which Awake reads back as the
    /// first item, and the second and third both store 60.
    /// </summary>
    public void SetFramerate()
    {
        for (int i = 0; i < 3; i++)
        {
            if (framerate.value == framerate.items[i])
            {
                switch (i)
                {
                    case 0:
                        pData.SetFrameRate(-1);
                        break;
                    case 1:
                        pData.SetFrameRate(60);
                        break;
                    case 2:
                        pData.SetFrameRate(60);
                        break;
                }
                break;
            }
        }
        if (CanSaveConfig)
        {
            pData.SaveGameConfig();
        }
    }

    /// <summary>
    /// The position of the chosen item among the first three is what gets stored; Awake and
    /// SetQuality read it back as an item index.
    /// </summary>
    public void SetVSync()
    {
        for (int i = 0; i < 3; i++)
        {
            if (vSync.value == vSync.items[i])
            {
                pData.SetVSync(i);
                break;
            }
        }
        if (CanSaveConfig)
        {
            pData.SaveGameConfig();
        }
    }

    /// <summary>
    /// Same index scheme as vsync. Without a blur popup nothing is stored, but the config is still
    /// saved.
    /// </summary>
    public void SetBlur()
    {
        if (blur != null)
        {
            for (int i = 0; i < 3; i++)
            {
                if (blur.value == blur.items[i])
                {
                    pData.SetMotionBlur(i);
                    break;
                }
            }
        }
        if (CanSaveConfig)
        {
            pData.SaveGameConfig();
        }
    }

    /// <summary>
    /// Application.Quit comes first, then pData.SteamQuit is called when pData is set.
    /// </summary>
    private void QuitGame()
    {
        Application.Quit();

        if (pData != null)
        {
            pData.SteamQuit();
        }
    }

    public void ShowNewKeyText()
    {
        blackBarText.text = "Press the new button to assign, or Esc to cancel.";
    }

    public void HideText()
    {
        blackBarText.text = string.Empty;
    }

    /// <summary>
    /// Toggles are stored as -1 when on and 1 when off, matching the check in Awake.
    /// </summary>
    public void StorePadUse()
    {
        pData.InvertY = invertY.value ? -1 : 1;
        pData.InvertX = invertX.value ? -1 : 1;
        if (CanSaveConfig)
        {
            pData.SaveGameConfig();
        }
    }

    public void ShowEnemyDamage()
    {
        GameConfig.Instance.showEnemyDamages = showEnemyDmg.value;
        if (CanSaveConfig)
        {
            pData.SaveGameConfig();
        }
    }
    public void ShowPlayerDamage()
    {
        GameConfig.Instance.showPlayerDamages = showPlayerDmg.value;
        if (CanSaveConfig)
        {
            pData.SaveGameConfig();
        }
    }

    public void AutoRotateCamera()
    {
        GameConfig.Instance.autoRotateCam = autoRotateCam.value;

        if (CanSaveConfig)
        {
            pData.SaveGameConfig();
        }
    }

    public void ShowEnemyLifebars()
    {
        GameConfig.Instance.showEnemyLifebars = showEnemyLifebars.value;


        if (CanSaveConfig)
        {
            pData.SaveGameConfig();
        }
    }

    /// <summary>
    /// Saves without the CanSaveConfig check; because that property is always true, the outcome is
    /// the same as for the other toggles.
    /// </summary>
    public void SmoothCamera()
    {
        GameConfig.Instance.smoothCamMov = smoothCamera.value;

        pData.SaveGameConfig();
    }

    /// <summary>
    /// Besides storing the flag, this blocks the minimap of the current level when it is turned
    /// off, using LevelEnemies.GetLevelEnemies().
    /// </summary>
    public void ShowMinimap()
    {
        GameConfig.Instance.showMinimap = showMinimap.value;

        LevelEnemies.GetLevelEnemies().BlockMinimap(!showMinimap.value);

        if (CanSaveConfig)
        {
            pData.SaveGameConfig();
        }
    }

    /// <summary>
    /// Restores every keyboard row's command to its defaults, including its pad binding, and saves
    /// once at the end.
    /// </summary>
    public void ResetKeys()
    {
        foreach(GameObject key in keys)
        {
            RestoreKeyByName(key.GetComponent<UISetKey>().keyName);
        }
        if (CanSaveConfig)
        {
            pData.SaveKeySettings();
        }
    }

    /// <summary>
    /// Finds each defaults index whose name matches the command and restores it.
    /// </summary>
    private void RestoreKeyByName(string keyName)
    {
        KeyCommand info = pData.GetKeyInfo(keyName);
        for (int i = 0; i < keyNames.Length; i++)
        {
            if (info.name == keyNames[i])
            {
                RestoreKey(i);
            }
        }
    }

    /// <summary>
    /// Index i selects from the parallel default arrays, and the Windows pad list is the one
    /// applied. A command missing from pData only logs an error.
    /// </summary>
    public void RestoreKey(int i)
    {
        if (pData == null)
            pData = PersistentData.FindPersistenData();
        KeyCommand info = pData.GetKeyInfo(keyNames[i]);
        if (info != null)
        {
            info.primaryKey = origKeys[i];
            info.padKey = padWin[i];
        }
        else
        {
            Debug.LogError("KeyNotFound: " + keyNames[i]);
        }
    }

    private void DisableButtonsOnSelect()
    {
        disableInputOnSelect.allowedInput = false;
    }

    /// <summary>
    /// The two login entry points record whether a save will be loaded, then show the login panel
    /// in place of the select menu; a successful TryLogin swaps them back.
    /// </summary>
    public void NewGameLogin()
    {
        isLoadedGame = false;
        login.SetActive(true);
        selectMenu.SetActive(false);
    }
    public void ContinueLogin()
    {
        isLoadedGame = true;
        login.SetActive(true);
        selectMenu.SetActive(false);
    }
    /// <summary>
    /// NewGame and LoadGame set the mode and refresh the slot labels; the slot buttons then call
    /// SetSlot.
    /// </summary>
    public void NewGame()
    {
        isLoadedGame = false;
        SetSlotNames();
    }
    public void LoadGame()
    {
        isLoadedGame = true;
        SetSlotNames();
    }
    /// <summary>
    /// The last used slot for the current mode (DLC or base) is loaded when it is above zero;
    /// otherwise this falls back to NewGame, which only fills the slot labels.
    /// </summary>
    public void ContinueGame()
    {
        if (pData.IsDlc? pData.lastDlcSlot > 0 : pData.lastSlot > 0)
        {
            isLoadedGame = true;
            SetSlot(pData.IsDlc ? pData.lastDlcSlot : pData.lastSlot);
        }
        else
        {
            NewGame();
        }
    }

    /// <summary>
    /// Base-game and DLC slots are read from different preferences; an empty or missing string
    /// shows the translated Empty text.
    /// </summary>
    private void SetSlotNames()
    {
        string str = "";
        for (int i = 1; i <= slotText.Length; i++)
        {
            if (pData.IsDlc)
            {
                str = PlayerPrefsWrapper.GetString("dlc" + i, null);
            }
            else
            {
                str = PlayerPrefsWrapper.GetString("dateString" + i, null);
            }
            if (!string.IsNullOrEmpty(str))
            {
                if (pData.IsDlc)
                {
                    // DLC entries are '+'-separated fields. A second field of 3 or more adds a "+"
                    // prefix, field 12 goes through checkLvl, field 9 is a lowercased text key for
                    // translation, and field 0 is shown as it is.
                    string[] dlcParams = str.Split(new char[] { '+' });
                    slotText[i - 1].text = string.Concat(new object[] {
                        int.Parse(dlcParams[1]) >= (int)E_DLevel.NEWGAMEPLUS? "+": "", TextManager.Translate("Slot"), " ", i, " - ",
                        TextManager.Translate("Lv")," ", pData.checkLvl(float.Parse(dlcParams[12])),
                        "  ", TextManager.Translate(dlcParams[9].ToLower()),"  ",dlcParams[0]
                    });
                }
                else
                {
                    // The place is the first ';' part of currentPlace, lowercased and prefixed
                    // with "save" before translation. The level is the first ';' part of the level
                    // string, which defaults to "0;0;0" and so gives checkLvl(0).
                    string placeName = TextManager.Translate("save" + PlayerPrefsWrapper.GetString("currentPlace" + i).Split(new char[] { ';' })[0].ToLower());
                    int dificult = PlayerPrefsWrapper.GetInt("dificultyLevel" + i);
                    slotText[i - 1].text = string.Concat(new object[]{
                        dificult >= (int)E_DLevel.NEWGAMEPLUS ? "+" : "",TextManager.Translate("Slot"),i," - ", TextManager.Translate("Lv"), " ",
                        pData.checkLvl(int.Parse(PlayerPrefsWrapper.GetString("level" + i, "0;0;0").Split(new char[] { ';' })[0])),
                        "  ",placeName,"  ", PlayerPrefs.GetString("dateString" + i)
                    });
                }
            }
            else
            {
                slotText[i - 1].text = "- "+TextManager.Translate("Empty")+" -";
            }
        }
    }

    /// <summary>
    /// The array holds base-game names at indices 0 to 4 and DLC names at 5 to 9: slot 1 reads
    /// index 1 - 1 = 0, or 1 + 4 = 5 in DLC mode.
    /// </summary>
    public void SetSlotNamesManually(string[] slotNames)
    {
        for (int i = 1; i <= slotText.Length; i++)
        {
            if (!string.IsNullOrEmpty(slotNames[i + (pData.IsDlc ?4:-1)]))
            {
                slotText[i - 1].text = slotNames[i + (pData.IsDlc ?4:-1)];
            }
            else
            {
                slotText[i - 1].text = "- " + TextManager.Translate("Empty") + " -";
            }
        }
    }

    public void SetSlot1()
    {
        SetSlot(1);
    }
    public void SetSlot2()
    {
        SetSlot(2);
    }
    public void SetSlot3()
    {
        SetSlot(3);
    }
    public void SetSlot4()
    {
        SetSlot(4);
    }
    public void SetSlot5()
    {
        SetSlot(5);
    }

    /// <summary>
    /// DLC slots are checked as numbers 6 to 10, so DLC slot 2 checks 7. Only a load of a saved
    /// slot uses the continue fade; a load of an empty slot starts a new game through the new fade.
    /// </summary>
    private void SetSlot(int i)
    {
        selectedSlot = i;
        if (isLoadedGame)
        {
            if (pData.SlotSaved(selectedSlot + (pData.IsDlc? 5 : 0)))
            {
                continueFade.SendFinishMessage();
            }
            else
            {
                newFade.SendFinishMessage();
            }
        }
        else
        {
            newFade.SendFinishMessage();
        }
    }

    /// <summary>
    /// Compares the entered name case-insensitively against a fixed list. A match hides the login
    /// panel, shows the select menu and plays the success sound. A miss plays the failure sound,
    /// and the tenth miss quits the application.
    /// </summary>
    private void TryLogin()
    {
        // Refreshes NGUI's last input time on every attempt.
        UICamera.lastInputAt = Time.realtimeSinceStartup;
        string[] users = new string[]{
            "Tester001", "Tester002", "Tester003", "Tester004", "Tester005", "Tester006", "Tester007", "Tester008",
            "Tester009", "Tester010", "Tester011", "Tester012", "Tester013", "Tester014", "Tester015",
            "Tester016", "Tester017", "Tester018", "Tester019", "Tester020", "Tester021", "Tester022",
            "Tester023", "Tester024", "Tester025", "Tester026", "Tester027", "Tester028", "Tester029",
            "Tester030", "Tester031", "Tester032", "Tester033", "Tester034", "Tester035", "Tester036",
            "Tester037", "Tester038", "Tester039", "Tester040", "Tester041", "Tester042", "Tester043",
            "Tester044", "Tester045", "Tester046", "Tester047", "Tester048", "Tester049", "Tester050", "Tester051", "Tester052",
            "Tester053", "Tester054", "Tester055", "Tester056", "Tester057", "Tester058", "Tester059", "Tester060",
            "Tester061", "Tester062", "Tester063", "Tester064", "Tester065", "Tester066", "Tester067",
            "Tester068", "Tester069", "Tester070", "Tester071", "Tester072", "Tester073", "Tester074",
            "Tester075", "Tester076", "Tester077", "Tester078", "Tester079", "Tester080", "Tester081", "Tester082",
            "Tester083", "Tester084","Tester085","Tester086", "Tester087", "Tester088", "Tester089", "Tester090", "Soundtest",
            "Tester092", "Tester093", "Tester094", "Tester095", "Tester096", "Tester097", "Tester098",
            "Tester099", "Tester100", "Tester101", "Tester102", "Tester103", "Tester104",
            "Tester105", "Tester106", "Tester107", "Tester108", "Tester109", "Tester110", "Tester111", "Tester112",
            "Tester113", "Tester114", "Tester115", "Tester116", "Tester117", "Tester118", "Tester119", "Tester120",
            "Tester121", "Tester122", "Tester123", "Tester124", "Tester125", "Tester126", "Tester127", "Tester128",
            "Tester129", "Tester130", "Tester131", "Tester132", "Tester133", "Tester134", "Tester135",

            "Tester136","Tester137","Tester138","Tester139","Tester140","Tester141","Tester142",
            "SpecialTest", "AlphaTest", "JohnDoe", "Tester146", "Tester147", "Tester148", "Tester149",
            "Tester150", "Tester151"
        };
        bool valid = false;
        foreach (string user in users)
        {
            if (user.ToLower() == username.value.ToLower())
            {
                valid = true;
                LoginSuccesful();
                break;
            }
        }
        if (!valid)
        {
            NGUITools.PlaySound(failLogin);
            connectAttempts++;
            if (connectAttempts >= 10)
            {
                Application.Quit();
            }
        }
        else
        {
            NGUITools.PlaySound(successLogin);
        }
    }

    private void LoginSuccesful()
    {
        login.SetActive(false);
        selectMenu.SetActive(true);
    }

    /// <summary>
    /// Clears startsSelected on every button, then selects the first button whose collider is
    /// enabled and makes it the controller's current object and the hovered object. An NGUI
    /// controller is created first if none exists.
    /// </summary>
    public void SelectFirstMenuButton()
    {
        bool done = false;
        for (int i = 0; i < menuBts.Length; i++)
        {
            menuBts[i].startsSelected = false;
            if (!done && menuBts[i].GetComponent<Collider>().enabled)
            {
                menuBts[i].startsSelected = true;
                menuBts[i].SelectNow();
                if (UICamera.controller == null)
                {
                    UICamera.controller = new UICamera.MouseOrTouch();
                }
                UICamera.controller.current = UICamera.hoveredObject = menuBts[i].gameObject;
                done = true;
            }
        }
    }

    /// <summary>
    /// With more than two menu buttons, entries 0 and 2 are clickable only when a save exists for
    /// the current mode; afterwards every StartGame refreshes its colours.
    /// </summary>
    public void ContinueAvailable()
    {
        if (menuBts.Length > 2)
        {
            menuBts[0].GetComponent<Collider>().enabled = pData.AnySave(pData.IsDlc);
            menuBts[2].GetComponent<Collider>().enabled = pData.AnySave(pData.IsDlc);
        }
        foreach (StartGame sg in FindObjectsOfType<StartGame>())
        {
            sg.UpdateColors();
        }
    }

    /// <summary>
    /// Acts only when the first item is chosen while the stored level is not EASY. The box
    /// colliders under the dialog's parent become triggers, then the confirmation dialog opens.
    /// </summary>
    public void SelectDificult()
    {
        if (dificulty.value == dificulty.items[0] && pData.getDificultyLevel() != E_DLevel.EASY)
        {
            foreach(BoxCollider bc in confirmationDificulty.transform.parent.GetComponentsInChildren<BoxCollider>())
            {
                bc.isTrigger = true;
            }
            confirmationDificulty.SetActive(true);
        }
    }

    /// <summary>
    /// Stores EASY while keeping the new game plus value, then greys out and disables the popup.
    /// Because Awake enables it only at MEDIUM, the popup stays locked from now on. The dialog
    /// closes, the colliders are restored, and focus returns to the popup.
    /// </summary>
    private void DifConfirm()
    {
        pData.setDificultyLevel(E_DLevel.EASY, pData.GetNewGamePlus);

        dificultColor.defaultColor = Color.grey;
        dificultColor.UpdateColor(true);
        dificulty.GetComponent<Collider>().enabled = false;
        dificulty.enabled = false;
        confirmationDificulty.SetActive(false);
        foreach (BoxCollider bc in confirmationDificulty.transform.parent.GetComponentsInChildren<BoxCollider>())
        {
            bc.isTrigger = false;
        }

        UICamera.Notify(dificulty.gameObject, "OnHover", true);
        UICamera.Notify(dificulty.gameObject, "SelectNow", null);
    }
    /// <summary>
    /// The two hover handlers highlight one confirmation button and its label and dim the other.
    /// </summary>
    private void DifConfirmHover()
    {
        dificultyConfirmButtons[0].color = Color.white;
        dificultyConfirmButtons[1].color = Color.black;
        dificultyConfirmLabels[0].color = Color.white;
        dificultyConfirmLabels[1].color = Color.grey;
    }

    /// <summary>
    /// Puts the popup back on the stored level, closes the dialog, restores the colliders and
    /// returns focus to the popup.
    /// </summary>
    private void DifCancel()
    {
        dificulty.value = dificulty.items[(int)pData.getDificultyLevel()];

        confirmationDificulty.SetActive(false);
        foreach (BoxCollider bc in confirmationDificulty.transform.parent.GetComponentsInChildren<BoxCollider>())
        {
            bc.isTrigger = false;
        }

        UICamera.Notify(dificulty.gameObject, "OnHover", true);
        UICamera.Notify(dificulty.gameObject, "SelectNow", null);
    }
    private void DifCancelHover()
    {
        dificultyConfirmButtons[1].color = Color.white;
        dificultyConfirmButtons[0].color = Color.black;
        dificultyConfirmLabels[1].color = Color.white;
        dificultyConfirmLabels[0].color = Color.grey;
    }

    private void Easy()
    {
        pData.setDificultyLevel(E_DLevel.EASY, 0);
    }
    private void Medium()
    {
        pData.setDificultyLevel(E_DLevel.MEDIUM, 0);
    }
    

    /// <summary>
    /// Stores the skin and its prefab for the given character; GetSkin passes null when the index
    /// is out of range.
    /// </summary>
    public void SetSkin(PlayerNames player, int skinIndex)
    {
        if (pData == null)
            pData = PersistentData.FindPersistenData();
        pData.UseSkin(skinIndex, player, GetSkin(player, skinIndex));
    }

    /// <summary>
    /// Picks the character's prefab array and returns the entry at the index, or null when the
    /// character has no array or the index is past its end.
    /// </summary>
    private Transform GetSkin(PlayerNames player, int index)
    {
        Transform[] array = null;
        switch (player)
        {
            case PlayerNames.Bearer:
                array = bearerPrefabs;
                break;
            case PlayerNames.Ergo:
                array = ergoPrefabs;
                break;
            case PlayerNames.Nameless:
                array = namelessPrefabs;
                break;
        }
        if (array != null && array.Length > index)
            return array[index];
        return null;
    }

    /// <summary>
    /// An unlocked skin is stored, saved and redrawn as in use; a locked skin whose requirement is
    /// 2 or more goes to BuySkinPack.
    /// </summary>
    private void SelectBearerSkin()
    {
        if (SkinUnlocked(bearerReq[bearerIndex]))
        {
            pData.UseSkin(bearerIndex, PlayerNames.Bearer, bearerPrefabs[bearerIndex]);
            if (CanSaveConfig)
            {
                pData.SaveGameConfig();
            }
            ShowSkinNames();
        } else if(bearerReq[bearerIndex] > 1)
        {
            BuySkinPack(bearerReq[bearerIndex]);
        }
    }
    /// <summary>
    /// Next and Previous stop at the ends of the name array without wrapping, redraw, and keep the
    /// character's button selected.
    /// </summary>
    private void NextBearerSkin()
    {
        if (bearerIndex < bearerSkins.Length - 1)
        {
            bearerIndex++;
            ShowSkinNames();
            if (bearerButton != null)
            {
                UICamera.SetSelected(bearerButton.gameObject, true);
            }
        }
    }
    private void PreviousBearerSkin()
    {
        if (bearerIndex > 0)
        {
            bearerIndex--;
            ShowSkinNames();
            if (bearerButton != null)
            {
                UICamera.SetSelected(bearerButton.gameObject, true);
            }
        }
    }


    /// <summary>
    /// Requirement 1 here needs GameCompleted only, without the cheats allowance that SkinUnlocked
    /// grants; requirement 0 is always usable.
    /// </summary>
    private void SelectNamelessSkin()
    {
        if (namelessReq[namelessIndex] == 0 || 
                (namelessReq[namelessIndex] == 1 && pData.GameCompleted ||
                namelessReq[namelessIndex] >= 2 && SkinUnlocked(namelessReq[namelessIndex])))
        {
            pData.UseSkin(namelessIndex, PlayerNames.Nameless, namelessPrefabs[namelessIndex]);
            if (CanSaveConfig)
            {
                pData.SaveGameConfig();
            }
            ShowSkinNames();
        } else if(namelessReq[namelessIndex] > 1)
        {
            BuySkinPack(namelessReq[namelessIndex]);
        }
    }
    private void NextNamelessSkin()
    {
        if (namelessIndex < namelessSkins.Length - 1)
        {
            namelessIndex++;
            ShowSkinNames();
            if (namelessButton != null)
            {
                UICamera.SetSelected(namelessButton.gameObject, true);
            }
        }
    }
    private void PreviousNamelessSkin()
    {
        if (namelessIndex > 0)
        {
            namelessIndex--;
            ShowSkinNames();
            if (namelessButton != null)
            {
                UICamera.SetSelected(namelessButton.gameObject, true);
            }
        }
    }

    private void SelectErgoSkin()
    {
        if (SkinUnlocked(ergoReq[ergoIndex]))
        {
            pData.UseSkin(ergoIndex, PlayerNames.Ergo, ergoPrefabs[ergoIndex]);
            if (CanSaveConfig)
            {
                pData.SaveGameConfig();
            }
            ShowSkinNames();
        } else if (ergoReq[ergoIndex] > 1)
        {
            BuySkinPack(ergoReq[ergoIndex]);
        }
    }

    /// <summary>
    /// 0 is always unlocked, 1 needs a completed game or active cheats, and every other code
    /// returns false.
    /// </summary>
    private bool SkinUnlocked(int skinPack)
    {
        if (skinPack == 0)
            return true;
        if (skinPack == 1)
        {
            return pData.GameCompleted || pData.cheatsActive;
        }
        return false;
    }

    private void BuySkinPack(int skinPack)
    {
    }

    private void NextErgoSkin()
    {
        if (ergoIndex < ergoSkins.Length - 1)
        {
            ergoIndex++;
            ShowSkinNames();
            if (ergoButton != null)
            {
                UICamera.SetSelected(ergoButton.gameObject, true);
            }
        }
    }
    private void PreviousErgoSkin()
    {
        if (ergoIndex > 0)
        {
            ergoIndex--;
            ShowSkinNames();
            if (ergoButton != null)
            {
                UICamera.SetSelected(ergoButton.gameObject, true);
            }
        }
    }

    /// <summary>
    /// The base game shows Bearer and Ergo, and DLC mode shows Nameless. A skin name is orange when
    /// in use, white when unlocked and grey when locked. Only the hovered character's current
    /// preview image is active, a locked preview is tinted black, and each preview's Label child
    /// shows while its skin is locked.
    /// </summary>
    private void ShowSkinNames()
    {
        if (!pData.IsDlc)
        {
            bearerSkinName.text = TextManager.Translate(bearerSkins[bearerIndex]);
            bearerSkinName.color = pData.GetBearerIndexSkin == bearerIndex ? new Color(1.0f, 0.415f, 0.2f) : SkinUnlocked(bearerReq[bearerIndex]) ? Color.white : Color.grey;

            ergoSkinName.text = TextManager.Translate(ergoSkins[ergoIndex]);
            ergoSkinName.color = pData.GetErgoIndexSkin == ergoIndex ? new Color(1.0f, 0.415f, 0.2f) : SkinUnlocked(ergoReq[ergoIndex]) ? Color.white : Color.grey;

            bearerImgs[bearerIndex].GetComponent<UITexture>().color = SkinUnlocked(bearerReq[bearerIndex]) ? Color.white : Color.black;
            ergoImgs[ergoIndex].GetComponent<UITexture>().color = SkinUnlocked(ergoReq[ergoIndex]) ? Color.white : Color.black;

            for (int i = 0; i < bearerImgs.Length; i++)
            {
                bearerImgs[i].SetActive(hovered == PlayerNames.Bearer && i == bearerIndex);
                Transform label = bearerImgs[i].transform.Find("Label");
                if(label != null)
                    label.gameObject.SetActive(!SkinUnlocked(bearerReq[i]));
            }

            for (int i = 0; i < ergoImgs.Length; i++)
            {
                ergoImgs[i].SetActive(hovered == PlayerNames.Ergo && i == ergoIndex);
                Transform label = ergoImgs[i].transform.Find("Label");
                if (label != null)
                    label.gameObject.SetActive(!SkinUnlocked(ergoReq[i]));
            }

        } else {
            namelessSkinName.text = TextManager.Translate(namelessSkins[namelessIndex]);
            namelessSkinName.color = pData.GetNamelessIndexSkin == namelessIndex ? new Color(1.0f, 0.415f, 0.2f) : SkinUnlocked(namelessReq[namelessIndex]) ? Color.white : Color.grey;

            namelessImgs[namelessIndex].GetComponent<UITexture>().color = SkinUnlocked(namelessReq[namelessIndex]) ? Color.white : Color.black;


            for (int i = 0; i < namelessImgs.Length; i++)
            {
                namelessImgs[i].SetActive(hovered == PlayerNames.Nameless && i == namelessIndex);
                Transform label = namelessImgs[i].transform.Find("Label");
                if (label != null)
                    label.gameObject.SetActive(!SkinUnlocked(namelessReq[i]));
            }
        }
    }

    /// <summary>
    /// The hover handlers redraw only when the hovered character actually changes.
    /// </summary>
    private void BearerHovered()
    {
        if (hovered != PlayerNames.Bearer)
        {
            hovered = PlayerNames.Bearer;
            ShowSkinNames();
        }
    }

    private void ErgoHovered()
    {
        if (hovered != PlayerNames.Ergo)
        {
            hovered = PlayerNames.Ergo;
            ShowSkinNames();
        }
    }

    private void NamelessHovered()
    {
        if (hovered != PlayerNames.Nameless)
        {
            hovered = PlayerNames.Nameless;
            ShowSkinNames();
        }
    }
}
