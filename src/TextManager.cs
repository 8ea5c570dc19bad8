/*
 * Turns text codes into on-screen strings and runs the NGUI panels that show them during play and
 * cutscenes. Translate finds a code's index in AllTexts.stringCode (then DlcTexts.stringCode) and
 * reads the same index from the current language array, then ReplaceDinamicText expands bracket
 * tokens such as item counts and button hints. The instance methods show or hide panels by
 * toggling the label's parent or grandparent object, and coroutines drive the timed parts:
 * background crossfades, cutscene bars, tutorial timeouts, the souls counter and the experience
 * popup. Awake must run before other calls, because it caches PersistentData, LevelEnemies,
 * BarManager and the panel roots. interactingGob records which object owns the interact prompt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PostProcessing;

public class TextManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; FindTextManager falls back to a scene search when it is requested before
    /// any Awake has run.
    /// </summary>
    public static TextManager Instance = null;

    public UILabel title;
    public UILabel titleRight;
    /// <summary>
    /// Holds the dialogue text when a title is shown; biggerText holds the same string and is shown
    /// instead when there is no title.
    /// </summary>
    public UILabel text;
    public UILabel biggerText;
    public UILabel fullText;
    /// <summary>
    /// Overlay that fades in over fondoText; FondoCoro then copies its texture down to fondoText
    /// and hides it again.
    /// </summary>
    public UITexture newFondo;
    public UITexture fondoText;
    public UITexture backgroundTexture;

    /// <summary>
    /// Both bars are driven by named clips and shown or hidden through their grandparent object in
    /// Bar and TurnOffBar.
    /// </summary>
    public Animation inferiorCutsceneBar;
    public Animation superiorCutsceneBar;
    public UITexture cutsceneFade;
    public UISprite talkBackground;

    public UILabel tutorialText;
    public GameObject nextText;
    public UILabel interactText;

    public MemoryReader memoryReader;

    public UILabel questionTitle;
    public UILabel[] questionLabels;
    public UILabel decisionTitle;
    public UILabel[] decisionLabels;

    /// <summary>
    /// Written only by SelectQuestion in this class, always together with optPressed; optPressed is
    /// never reset here.
    /// </summary>
    [HideInInspector]
    public int optionSelected = 0;
    [HideInInspector]
    public bool optPressed = false;

    public GameObject skip;

    public AudioClip converSelectSound;
    public AudioClip converHighlightSound;

    public ConversationModelsPool leftModels;
    public ConversationModelsPool rightModels;
    public UILabel dmgNum;
    public UILabel souls;
    public UILabel exp;
    public GameObject unasignedPoints;
    public GameObject levelUp;

    /// <summary>
    /// Souls counter state: picking is true while PickingSouls interpolates, pickingTime is the
    /// last pickup time and startAmount is the value the count starts from.
    /// </summary>
    private bool picking = false;
    private float pickingTime = 0f;
    private int startAmount = 0;
    /// <summary>
    /// Experience popup state: gains add up in expGained until 2.5 seconds pass without a new gain.
    /// </summary>
    private bool pickingExp = false;
    private float pickingExpTime = 0f;
    private float expGained = 0f;

    public Camera guiCam;
    private PersistentData pData;
    private LevelEnemies lvlEnemies;
    private BarManager barMgr;
    /// <summary>
    /// Object that currently owns the interact prompt; only that object can switch the prompt off,
    /// and any caller can take it over by switching it on.
    /// </summary>
    protected GameObject interactingGob;
    private GameObject parentGob;
    public GameObject optionParent;
    public MenuBack optionBack;
    public GameObject decisionParent;
    public MenuBack decisionBack;
    private GameObject fondoParent;

    private bool controllingCam = false;
    private Vector3 localPanelPos = Vector3.zero;

    /// <summary>
    /// Absolute Time.time deadline polled by TutorialCoro; setting it to 0 ends the tutorial on the
    /// next frame.
    /// </summary>
    private float showTutorialUntil = 0f;

    private bool init = false;

    /// <summary>
    /// Stored here and not read anywhere else in this class.
    /// </summary>
    public bool ControllingCam { get { return controllingCam; } set { controllingCam = value; } }

    private bool inCutscene = false;
    public bool isInCutscene { get { return inCutscene; } set { inCutscene = value; } }

    /// <summary>
    /// True while either options menu is still running its MenuBack animations.
    /// </summary>
    public bool PlayingOptionAnim { get { return optionBack.PlayingAnims() || decisionBack.PlayingAnims(); } }
    public bool ShowingOptions { get { return optionParent.activeSelf || decisionParent.activeSelf; } }

    /// <summary>
    /// Returns the cached instance, or searches the scene once and caches the result; it returns
    /// null when no TextManager exists.
    /// </summary>
    public static TextManager FindTextManager()
    {
        if (Instance == null)
            Instance = UnityEngine.Object.FindObjectOfType(typeof(TextManager)) as TextManager;

        return Instance;
    }

    /// <summary>
    /// The order matters: pData is read for coins below, and parentGob and fondoParent are taken
    /// two levels above their labels because the panels are switched on and off at that level.
    /// </summary>
    void Awake()
    {
        Instance = this;
        pData = PersistentData.FindPersistenData();
        lvlEnemies = LevelEnemies.GetLevelEnemies();
        parentGob = title.transform.parent.parent.gameObject;
        fondoParent = talkBackground.transform.parent.parent.gameObject;

        barMgr = BarManager.FindBarManager();

        // Seeds the displayed souls so the first PickUpSouls counts up from the value already on
        // screen.
        startAmount = pData.coins;
        souls.text = "" + startAmount;

        init = true;
    }

    /// <summary>
    /// Snapshot of pData.usingBearer taken each time the component is enabled; GetGearInfo uses it
    /// to pick which equipment set to compare against.
    /// </summary>
    private bool checkingBearer = true;

    private void OnEnable()
    {
        checkingBearer = pData.usingBearer;
    }

    /// <summary>
    /// Picks the main or DLC text array for PersistentData.language; an unlisted language code
    /// falls back to English. Each array must be index-aligned with its matching stringCode array.
    /// </summary>
    private static string[] GetCurrentLang(bool useDlcText)
    {
        switch (PersistentData.language)
        {
            case "ESP":
                return useDlcText ? DlcTextsEsp.esp : TextsEsp.esp;
            case "FRE":
                return useDlcText ? DlcTextsFre.fre : TextsFre.fre;
            case "ITA":
                return useDlcText ? DlcTextsIta.ita : TextsIta.ita;
            case "CHI":
                return useDlcText ? DlcTextsChin.Chin : TextsChin.Chin;
            case "TCH":
                return useDlcText ? DlcTextsTChin.tchin : TextsTChin.tchin;
            case "KOR":
                return useDlcText ? DlcTextsKor.kor : TextsKor.kor;
            case "JAP":
                return useDlcText ? DlcTextsJap.Jap : TextsJap.Jap;
            case "ENG":
            default:
                return useDlcText ? DlcTextsEng.eng : TextsEng.eng;
        }
    }

    /// <summary>
    /// Linear search: the main table is checked first, so a code present in both tables always
    /// resolves from the main one. For example, if "Talk" sits at index 12 of AllTexts.stringCode,
    /// the result is entry 12 of the current language array with its tokens expanded. Null or empty
    /// gives an empty string, and an unknown code gives a readable not-found message, never null.
    /// </summary>
    public static string Translate(string code)
    {
        if (string.IsNullOrEmpty(code))
            return string.Empty;

        // Try to find in AllTexts.stringCode
        for (int i = 0; i < AllTexts.stringCode.Length; i++)
        {
            if (AllTexts.stringCode[i] == code)
                return ReplaceDinamicText(GetCurrentLang(false)[i]);
        }
        // Try to find in DlcTexts.stringCode
        for (int i = 0; i < DlcTexts.stringCode.Length; i++)
        {
            if (DlcTexts.stringCode[i] == code)
                return ReplaceDinamicText(GetCurrentLang(true)[i]);
        }

        return "Text with code " + code + " not found!";
    }

    /// <summary>
    /// Compares enum names for every value from 0 up to MenuEquip; a string that matches none of
    /// them yields Cancel.
    /// </summary>
    private static KeyCmdName GetKeyCmdIndex(string keyCmd)
    {
        for (int i = 0; i <= (int)KeyCmdName.MenuEquip; i++)
        {
            if ((KeyCmdName)i + "" == keyCmd)
                return (KeyCmdName)i;
        }

        return KeyCmdName.Cancel;
    }
    /// <summary>
    /// Shortens Unity KeyCode names for display, e.g. LeftShift becomes "L.Shift" and RightControl
    /// becomes "R.Control"; the arrow keys and the two mouse buttons map to fixed tokens, and None
    /// gives an empty string.
    /// </summary>
    private static string GetKeyName(KeyCode keyName)
    {
        string newName = keyName + "";
        switch (newName)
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
                return "mouse_lmb";
            case "Mouse1":
                return "mouse_rmb";
            case "None":
                return string.Empty;
            default:
                newName = newName.Replace("Left", "L.");
                newName = newName.Replace("Right", "R.");
                return newName;
        }
    }

    /// <summary>
    /// Builds a button hint from the player's current bindings. When pData.console is 0 it prefixes
    /// the bound primary key and " / ", so with jump bound to Space the Jump hint is "Space /
    /// pad_abutton"; any other console value gives only the pad token. Directions always return
    /// fixed letters and unlisted commands return an empty string.
    /// </summary>
    private static string ShowButton(KeyCmdName keyCmd)
    {
        PersistentData pData = PersistentData.FindPersistenData();
        switch (keyCmd)
        {
            case KeyCmdName.Attack:
                return (pData.console == 0 ? GetKeyName(pData.GetKeyInfo("attack").primaryKey) + " / " : "") + "pad_xbutton";
            case KeyCmdName.Defense:
                return (pData.console == 0 ? GetKeyName(pData.GetKeyInfo("dodge").primaryKey) + " / " : "") + "pad_rtrigger";
            case KeyCmdName.ChangeChar:
                return (pData.console == 0 ? GetKeyName(pData.GetKeyInfo("transformation").primaryKey) + " / " : "") + "pad_rbump";
            case KeyCmdName.Skill1:
                return (pData.console == 0 ? GetKeyName(pData.GetKeyInfo("skill0").primaryKey) + " / " : "") + "pad_ybutton";
            case KeyCmdName.Skill2:
                return (pData.console == 0 ? GetKeyName(pData.GetKeyInfo("skill1").primaryKey) + " / " : "") + "pad_bbutton";
            case KeyCmdName.Skill3:
                return (pData.console == 0 ? GetKeyName(pData.GetKeyInfo("skill2").primaryKey) + " / " : "") + "pad_lbump";
            case KeyCmdName.Skill4:
                return (pData.console == 0 ? GetKeyName(pData.GetKeyInfo("skill3").primaryKey) + " / " : "") + "pad_ltrigger";
            case KeyCmdName.Up:
                return "W";
            case KeyCmdName.Down:
                return "S";
            case KeyCmdName.Right:
                return "D";
            case KeyCmdName.Left:
                return "A";
            case KeyCmdName.Item1:
                return (pData.console == 0 ? GetKeyName(pData.GetKeyInfo("use1").primaryKey) + " / " : "") + "pad_up";
            case KeyCmdName.Item2:
                return (pData.console == 0 ? GetKeyName(pData.GetKeyInfo("use2").primaryKey) + " / " : "") + "pad_left";
            case KeyCmdName.Item3:
                return (pData.console == 0 ? GetKeyName(pData.GetKeyInfo("use3").primaryKey) + " / " : "") + "pad_right";
            case KeyCmdName.Jump:
                return (pData.console == 0 ? GetKeyName(pData.GetKeyInfo("jump").primaryKey) + " / " : "") + "pad_abutton";
            case KeyCmdName.Map:
                return (pData.console == 0 ? GetKeyName(pData.GetKeyInfo("map").primaryKey) + " / " : "") + "pad_down";
            case KeyCmdName.OpenMenu:
                return (pData.console == 0 ? "Esc / " : "") + "pad_start";
            case KeyCmdName.Inventory:
                return (pData.console == 0 ? GetKeyName(pData.GetKeyInfo("inventory").primaryKey) + " / " : "") + "pad_select";
            case KeyCmdName.LockTarget:
                return (pData.console == 0 ? GetKeyName(pData.GetKeyInfo("nexttarget").primaryKey) + " / " : "") + "pad_rstick";
            case KeyCmdName.RestoreCam:
                return (pData.console == 0 ? GetKeyName(pData.GetKeyInfo("restorecamera").primaryKey) + " / " : "") + "pad_lstick";
            case KeyCmdName.Ok:
                return (pData.console == 0 ? GetKeyName(pData.GetKeyInfo("jump").primaryKey) + " / " : "") + "pad_xbutton";
            case KeyCmdName.Cancel:
                return (pData.console == 0 ? "Esc / " : "") + "pad_start";
            case KeyCmdName.MenuPrevChar:
                return (pData.console == 0 ? "Q / " : "") + "pad_ltrigger";
            case KeyCmdName.MenuNextChar:
                return (pData.console == 0 ? "E / " : "") + "pad_rtrigger";
            case KeyCmdName.MenuEquip:
                return (pData.console == 0 ? "E / " : "") + "pad_ybutton";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Replaces one token per pass, in a fixed priority order, and restarts the search after each
    /// replacement; continue jumps to the while test with i at or above 0, so the loop ends only on
    /// a pass where no token is found. Each token needs a closing bracket, and the ItemNum and
    /// MemoriesLeft payloads must be integers or int.Parse throws.
    /// </summary>
    private static string ReplaceDinamicText(string text)
    {
        int i = -1;
        int j = -1;

        do
        {
            i = text.IndexOf("[ItemNum:");
            if (i > -1)
            {
                j = text.IndexOf("]", i);
                // 9 is the length of "[ItemNum:", so the substring is the digits before the
                // bracket: "[ItemNum:3]" becomes the amount held of allGear[3].
                int itemNum = int.Parse(text.Substring(i + 9, j - i - 9));
                text = text.Substring(0, i) + PersistentData.FindPersistenData().allGear[itemNum].amount + text.Substring(j + 1);
                continue;
            }
            i = text.IndexOf("[MemoriesLeft:");
            if (i > -1)
            {
                j = text.IndexOf("]", i);
                // Shows the number remaining: "[MemoriesLeft:10]" with 3 memories counted becomes
                // "7", and it goes negative once more than the payload are counted.
                int itemNum = int.Parse(text.Substring(i + 14, j - i - 14));
                text = text.Substring(0, i) + (itemNum - PersistentData.FindPersistenData().CountMemories()) + text.Substring(j + 1);
                continue;
            }
            i = text.IndexOf("[Ok]");
            if (i > -1)
            {
                j = text.IndexOf("]", i);
                // With asianInput the confirm and cancel pad tokens swap; Cancel below swaps the
                // other way.
                text = text.Substring(0, i) + (PersistentData.FindPersistenData().asianInput ? "pad_bbutton" : "pad_xbutton") + text.Substring(j + 1);
                continue;
            }
            i = text.IndexOf("[Cancel]");
            if (i > -1)
            {
                j = text.IndexOf("]", i);
                text = text.Substring(0, i) + (PersistentData.FindPersistenData().asianInput ? "pad_abutton" : "pad_bbutton") + text.Substring(j + 1);
                continue;
            }
            i = text.IndexOf("[ShowButton:");
            if (i > -1)
            {
                j = text.IndexOf("]", i);
                // 12 is the length of "[ShowButton:"; the command name inside goes through
                // GetKeyCmdIndex and ShowButton, so "[ShowButton:Attack]" becomes the attack hint.
                text = text.Substring(0, i) + ShowButton(GetKeyCmdIndex(text.Substring(i + 12, j - i - 12))) + text.Substring(j + 1);
            }
        } while (i != -1);

        return text;
    }

    /// <summary>
    /// Fills the stat placeholders in a gear description with the item's base value and two deltas.
    /// Each delta compares the current equipment with a two-element set pairing this item with one
    /// equipped entry, equippedGears[0] for the first column and equippedGears[1] for the second. A
    /// placeholder missing from the description is left out, since Replace only acts on text that
    /// is present.
    /// </summary>
    public string GetGearInfo(Gear gearInfo)
    {
        string result = Translate(gearInfo.description);

        int[] equippedGears = pData.GetGear(checkingBearer);
        int[] partialEquip0 = new int[] { gearInfo.id, equippedGears[0] };
        int[] partialEquip1 = new int[] { gearInfo.id, equippedGears[1] };

        float val0, val1, realVal;
        float rounded0, rounded1, rounded;
        float lastRound0, lastRound1;

        // PDD
        val0 = Mathf.Round(pData.CalculatePDamage(partialEquip0) * 100);
        val1 = Mathf.Round(pData.CalculatePDamage(partialEquip1) * 100);
        realVal = Mathf.Round(pData.CalculatePDamage(equippedGears) * 100);

        rounded0 = Mathf.Round((val0 - realVal));
        rounded1 = Mathf.Round((val1 - realVal));
        result = result.Replace("[Damage]", (gearInfo.physicDamage + 9) + InventoryManager.GetColor(realVal, val0) + (rounded0 > 0 ? "+" : "") + rounded0
                                                         + InventoryManager.GetColor(0, 0) + "\t"
                                                         + InventoryManager.GetColor(realVal, val1) + (rounded1 > 0 ? "+" : "") + rounded1
                                                         + InventoryManager.GetColor(0, 0) + "\n");

        // CriticalProb
        val0 = Mathf.Round(pData.getMult(MultType.Critical, partialEquip0) * 100 - 100);
        val1 = Mathf.Round(pData.getMult(MultType.Critical, partialEquip1) * 100 - 100);
        realVal = Mathf.Round(pData.getMult(MultType.Critical, equippedGears) * 100 - 100);

        rounded0 = Mathf.Round(val0 - realVal);
        rounded1 = Mathf.Round(val1 - realVal);
        result = result.Replace("[Critical]", gearInfo.critical + "%"
            + '\t' + InventoryManager.GetColor(realVal, val0) + (rounded0 > 0 ? "+" : "") + rounded0 + "%" + InventoryManager.GetColor(0, 0)
            + '\t' + InventoryManager.GetColor(realVal, val1) + (rounded1 > 0 ? "+" : "") + rounded1 + "%" + InventoryManager.GetColor(0, 0) + '\n');

        // CriticalDamage
        val0 = pData.getMult(MultType.CriticalDamage, partialEquip0);
        val1 = pData.getMult(MultType.CriticalDamage, partialEquip1);
        realVal = pData.getMult(MultType.CriticalDamage, equippedGears);

        rounded0 = val0 - realVal; rounded0 = Mathf.Round(rounded0 * 100) / 100;
        rounded1 = val1 - realVal; rounded1 = Mathf.Round(rounded1 * 100) / 100;
        result = result.Replace("[CriticalDamage]", "x" + gearInfo.criticalDmg
            + '\t' + InventoryManager.GetColor(realVal, val0) + (rounded0 > 0 ? "+" : "") + rounded0 + InventoryManager.GetColor(0, 0)
            + '\t' + InventoryManager.GetColor(realVal, val1) + (rounded1 > 0 ? "+" : "") + rounded1 + InventoryManager.GetColor(0, 0) + '\n');

        // MDD
        val0 = Mathf.Round(pData.CalculateMDamage(partialEquip0) * 100);
        val1 = Mathf.Round(pData.CalculateMDamage(partialEquip1) * 100);
        realVal = Mathf.Round(pData.CalculateMDamage(equippedGears) * 100);

        // val0, val1 and realVal are already rounded, so the difference is a whole number and
        // needs no second rounding.
        rounded0 = (val0 - realVal);
        rounded1 = (val1 - realVal);
        result = result.Replace("[Magic]", (gearInfo.magicDamage + 9) + InventoryManager.GetColor(realVal, val0) + (rounded0 > 0 ? "+" : "") + rounded0
            + InventoryManager.GetColor(0, 0) + "\t"
            + InventoryManager.GetColor(realVal, val1) + (rounded1 > 0 ? "+" : "") + rounded1
            + InventoryManager.GetColor(0, 0) + '\n');

        // PR
        val0 = Mathf.Round(pData.getMult(MultType.PhysicalArmor, partialEquip0) * 100);
        val1 = Mathf.Round(pData.getMult(MultType.PhysicalArmor, partialEquip1) * 100);
        realVal = Mathf.Round(pData.getMult(MultType.PhysicalArmor, equippedGears) * 100);

        rounded0 = (val0 - realVal);
        rounded1 = (val1 - realVal);
        result = result.Replace("[Armor]", (gearInfo.pArmor + 9) + InventoryManager.GetColor(realVal, val0) + (rounded0 > 0 ? "+" : "") + rounded0
            + InventoryManager.GetColor(0, 0) + "\t"
            + InventoryManager.GetColor(realVal, val1) + (rounded1 > 0 ? "+" : "") + rounded1
            + InventoryManager.GetColor(0, 0) + '\n');

        // MR
        val0 = Mathf.Round(pData.getMult(MultType.MagicalArmor, partialEquip0) * 100);
        val1 = Mathf.Round(pData.getMult(MultType.MagicalArmor, partialEquip1) * 100);
        realVal = Mathf.Round(pData.getMult(MultType.MagicalArmor, equippedGears) * 100);

        rounded0 = (val0 - realVal);
        rounded1 = (val1 - realVal);
        result = result.Replace("[MagicArmor]", (gearInfo.mArmor + 9) + InventoryManager.GetColor(realVal, val0) + (rounded0 > 0 ? "+" : "") + rounded0
            + InventoryManager.GetColor(0, 0) + "\t"
            + InventoryManager.GetColor(realVal, val1) + (rounded1 > 0 ? "+" : "") + rounded1
            + InventoryManager.GetColor(0, 0) + '\n');

        return result;
    }

    /// <summary>
    /// Reverse lookup over the current language's main array only; the first entry with an
    /// identical string wins, and text with no match gives a not-found message.
    /// </summary>
    public string Detranslate(string text)
    {
        string[] langArray = GetCurrentLang(false);

        for (int i = 0; i < langArray.Length; i++)
        {
            if (langArray[i] == text)
                return AllTexts.stringCode[i];
        }

        return "Code of text '" + text + "' not found";
    }

    public bool ShowingGui { get { return parentGob.activeSelf; } }

    /// <summary>
    /// Opens the dialogue panel and always closes the talk options. Without a background the talk
    /// background's alpha is set to 0, and the boss bar is reloaded after the visibility change.
    /// </summary>
    public void ShowGui(bool showBackground, bool showTalkBackground)
    {
        UICamera.mouseClickSelects = false;
        backgroundTexture.enabled = showBackground;
        if (!showBackground)
        {
            talkBackground.alpha = 0f;
        }
        fondoParent.SetActive(showTalkBackground);
        parentGob.SetActive(true);
        optionParent.SetActive(false);
        barMgr.ReloadBossBar();
    }

    /// <summary>
    /// SetText with empty codes clears every label and hides fullText, which fades the background
    /// out if fullText was showing. The background texture and the cutscene bars are hidden only
    /// when asked.
    /// </summary>
    public void HideGui(bool hideAlsoBars, bool hideAlsoBGTexture = false)
    {
        SetText(string.Empty, string.Empty, false);
        parentGob.SetActive(false);
        optionParent.SetActive(false);
        UICamera.mouseClickSelects = false;
        fondoParent.SetActive(false);
        if (hideAlsoBGTexture)
        {
            backgroundTexture.enabled = false;
        }
        if (hideAlsoBars)
        {
            SuperiorBar(false);
            InferiorBar(false);
        }
        barMgr.ReloadBossBar();
    }

    /// <summary>
    /// With a title, the text label and one of the two title labels are shown, chosen by
    /// alignRight; with no title only biggerText is shown. Both body labels always receive the same
    /// string.
    /// </summary>
    public void SetText(string idCode, string idTitle, bool alignRight)
    {
        if (optionParent.activeSelf)
        {
            optionParent.SetActive(false);
        }

        bool showRealTitle = !string.IsNullOrEmpty(idTitle);

        biggerText.text = text.text = Translate(idCode);
        if (showRealTitle)
        {
            SetTitle(idTitle);
        }
        SetTextLabelsState(showRealTitle, showRealTitle && !alignRight, showRealTitle && alignRight, !showRealTitle, false);
    }

    /// <summary>
    /// fullText is toggled only when its state changes, so turning it off starts exactly one
    /// background fade-out and repeated calls do not stack coroutines.
    /// </summary>
    public void SetTextLabelsState(bool bText, bool bTitle, bool bTitleRight, bool bBiggerText, bool bFullText)
    {
        text.gameObject.SetActive(bText);
        title.gameObject.SetActive(bTitle);
        titleRight.gameObject.SetActive(bTitleRight);
        biggerText.gameObject.SetActive(bBiggerText);
        if (fullText.gameObject.activeSelf != bFullText)
        {
            fullText.gameObject.SetActive(bFullText);
            if (!bFullText)
            {
                ApagaFondos();
            }
        }
    }

    /// <summary>
    /// With a new texture, fades newFondo in over fondoText over 2 seconds; after 1 second its
    /// alpha is 0.5. With no texture, fades fondoText out over 2 seconds instead. The texture then
    /// moves to fondoText at full alpha, and the coroutine waits one frame before hiding newFondo,
    /// so both show the same image during that frame.
    /// </summary>
    System.Collections.IEnumerator FondoCoro()
    {
        float fondoStartAt = Time.time;
        if (newFondo.mainTexture != null)
        {
            do
            {
                yield return 0;
                newFondo.alpha = Mathf.Lerp(0f, 1f, (Time.time-fondoStartAt) / 2f);

            } while (newFondo.alpha < 1f);
        }
        else
        {
            do
            {
                yield return 0;
                fondoText.alpha = Mathf.Lerp(1f, 0f, (Time.time - fondoStartAt) / 2f);

            } while (fondoText.alpha > 0f);
        }

        fondoText.mainTexture = newFondo.mainTexture;
        fondoText.alpha = 1f;
        yield return 0;
        newFondo.gameObject.SetActive(false);
    }

    /// <summary>
    /// Loads Resources/FondosCutscene/&lt;name&gt;. A coroutine starts only if newFondo is
    /// inactive; otherwise the fade already running keeps going with the new texture, and alpha is
    /// reset to 0 here.
    /// </summary>
    public void SetFondo(string fondoName)
    {
        Texture newTex = Resources.Load<Texture>("FondosCutscene/" + fondoName);

        if (newTex != null)
        {
            newFondo.mainTexture = newTex;
            newFondo.alpha = 0f;

            if (!newFondo.gameObject.activeSelf)
            {
                newFondo.gameObject.SetActive(true);
                StartCoroutine(FondoCoro());
            }
        }
        else
        {
            Debug.LogError("Fondo no encontrado en /Resources/FondosCutscene/" + fondoName + " : " + Resources.Load("FondosCutscene/" + fondoName));
        }
    }

    /// <summary>
    /// A null texture sends FondoCoro down its fade-out branch; every call starts a new coroutine.
    /// </summary>
    public void ApagaFondos()
    {
        newFondo.mainTexture = null;
        StartCoroutine(FondoCoro());
    }

    // Set the text of the buttons
    public void SetOptions(int[] availableOptions, TalkOption allOptions, bool isChoose, string titleMsg, bool blockEsc)
    {
        if (parentGob.activeSelf)
        {
            parentGob.SetActive(false);
        }
        // Only when the mouse is hidden does this switch on UICamera.mouseClickSelects; ShowGui
        // and HideGui switch it back off.
        if (!pData.IsMouseVisible)
        {
            UICamera.mouseClickSelects = true;
        }
        if (isChoose)
        {
            if (blockEsc)
                decisionBack.DisableEsc();
            else
                decisionBack.EnableEsc();

            decisionParent.SetActive(true);
            if (decisionTitle != null)
                decisionTitle.text = Translate(string.IsNullOrEmpty(titleMsg) ? "Choose" : titleMsg);
            for (int i = 0; i < decisionLabels.Length; i++)
            {
                decisionLabels[i].transform.parent.gameObject.SetActive(i < availableOptions.Length);
                if (i < availableOptions.Length && availableOptions[i] >= 0)
                {
                    decisionLabels[i].text = "[-]" + Translate(allOptions.optionText[availableOptions[i]]);
                }
            }
        }
        else
        {
            if (blockEsc)
                optionBack.DisableEsc();
            else
                optionBack.EnableEsc();

            optionParent.SetActive(true);
            if (questionTitle != null)
                questionTitle.text = Translate(string.IsNullOrEmpty(titleMsg) ? "Talk" : titleMsg);
            for (int i = 0; i < questionLabels.Length; i++)
            {
                questionLabels[i].transform.parent.gameObject.SetActive(i < availableOptions.Length);
                if (i < availableOptions.Length && availableOptions[i] >= 0)
                {
                    questionLabels[i].text = "[-]" + Translate(allOptions.optionText[availableOptions[i]]);
                }
            }
        }
    }

    /// <summary>
    /// index must be valid for questionLabels; decisionLabels is written only when it has that many
    /// entries.
    /// </summary>
    public void SetOption(string text, int index)
    {
        questionLabels[index].text = "[-]" + Translate(text);
        if (decisionLabels.Length > index)
        {
            decisionLabels[index].text = "[-]" + Translate(text);
        }
    }

    /// <summary>
    /// Records the chosen row; the six wrappers below fix the index for rows 0 to 5 and are not
    /// called from within this class.
    /// </summary>
    private void SelectQuestion(int i)
    {
        optionSelected = i;
        optPressed = true;
    }

    void SelectQuestion0()
    {
        SelectQuestion(0);
    }
    void SelectQuestion1()
    {
        SelectQuestion(1);
    }
    void SelectQuestion2()
    {
        SelectQuestion(2);
    }
    void SelectQuestion3()
    {
        SelectQuestion(3);
    }
    void SelectQuestion4()
    {
        SelectQuestion(4);
    }
    void SelectQuestion5()
    {
        SelectQuestion(5);
    }

    public void SetTitle(string idCode)
    {
        titleRight.text = title.text = Translate(idCode);
    }

    // Enables one model and prepares for animating it
    private Animator GetModel(string modelName, bool onLeftSide)
    {
        Transform model;
        if (onLeftSide)
        {
            model = leftModels.Find(modelName);
        }
        else
        {
            model = rightModels.Find(modelName);
        }

        if (model != null)
        {
            if (!model.gameObject.activeSelf)
            {
                model.gameObject.SetActive(true);
                foreach (TransparentFader fade in model.GetComponentsInChildren<TransparentFader>())
                {
                    fade.Fade(2f);
                }
            }
            return model.GetComponent<Animator>();
        }
        return null;
    }

    public void EnableModel(string modelName, bool onLeftSide, string animState)
    {
        Animator model = GetModel(modelName, onLeftSide);
        
        // Post-processing is turned on even when no model was found.
        SetModelsAntialiasing(true);

        // The state is looked up on the base layer, e.g. "Idle" plays "Base Layer.Idle".
        if (model != null && !string.IsNullOrEmpty(animState))
            model.Play("Base Layer." + animState);
    }

    // Turn off the selected model
    public void DisableModel(string modelName, bool onLeftSide)
    {
        Transform model;
        if (onLeftSide)
        {
            model = leftModels.Find(modelName);
        }
        else
        {
            model = rightModels.Find(modelName);
        }

        if (model != null)
        {
            bool animAny = false;
            foreach (TransparentFader fade in model.GetComponentsInChildren<TransparentFader>())
            {
                fade.Fade(-2f);
                animAny = true;
            }

            if (!animAny)
            {
                model.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Switches off every instanced model at once, with no fade, and disables post-processing.
    /// </summary>
    public void DisableAllModels()
    {
        foreach (GameObject model in leftModels.GetInstancedModels())
        {
            if (model.activeSelf)
            {
                model.SetActive(false);
            }
        }
        foreach (GameObject model in rightModels.GetInstancedModels())
        {
            if (model.activeSelf)
            {
                model.SetActive(false);
            }
        }
        SetModelsAntialiasing(false);
    }
    /// <summary>
    /// Enables or disables the whole PostProcessingBehaviour on the grandparent of the left model
    /// pool, when one is there.
    /// </summary>
    public void SetModelsAntialiasing(bool newValue)
    {
        PostProcessingBehaviour postProc = leftModels.transform.parent.parent.GetComponent<PostProcessingBehaviour>();
        if (postProc != null)
            postProc.enabled = newValue;
    }
    public void InferiorBar(bool isVisible)
    {
        Bar(isVisible, inferiorCutsceneBar);
    }

    public void SuperiorBar(bool isVisible)
    {
        Bar(isVisible, superiorCutsceneBar);
    }

    /// <summary>
    /// The clip name comes from the bar and the direction: hiding the lower bar plays "barras
    /// cutscene inferior reverse". Nothing is replayed when that clip is already set, so repeated
    /// calls are harmless. Stopping by name cancels every pending TurnOffBar on this component, for
    /// either bar.
    /// </summary>
    private void Bar(bool isVisible, Animation usedBar)
    {
        GameObject parentBar = usedBar.transform.parent.parent.gameObject;
        if (!parentBar.activeSelf && isVisible)
        {
            parentBar.SetActive(true);
        }
        string clipName = isVisible ? "barras cutscene " + (usedBar == inferiorCutsceneBar ? "inferior" : "superior") : "barras cutscene " + (usedBar == inferiorCutsceneBar ? "inferior" : "superior") + " reverse";
        if (usedBar.clip == null || clipName != usedBar.clip.name)
        {
            StopCoroutine("TurnOffBar");
            usedBar.clip = usedBar[clipName].clip;
            usedBar.Play();
            if (!isVisible)
            {
                StartCoroutine("TurnOffBar", usedBar);
            }
        }
    }

    /// <summary>
    /// Waits until the clip has played through, then clears the clip so the next Bar call plays
    /// again, and hides the bar's grandparent.
    /// </summary>
    private System.Collections.IEnumerator TurnOffBar(Animation usedBar)
    {
        while (usedBar.clip != null && usedBar.isPlaying && barInAnim(usedBar))
        {
            yield return 0;
        }
        usedBar.Stop();
        usedBar.clip = null;
        usedBar.transform.parent.parent.gameObject.SetActive(false);
    }
    private bool barInAnim(Animation usedBar)
    {
        return usedBar[usedBar.clip.name].time < usedBar.clip.length;
    }

    /// <summary>
    /// The deadline counts from now: with Time.time 10, prevWait 1 and duration 5 the panel shows
    /// from 11 until 16. If the panel is already visible, only the text and the deadline change,
    /// which extends the display.
    /// </summary>
    public void ShowTutorialText(string idCode, float duration = 6f, float prevWait = 0f)
    {
        showTutorialUntil = prevWait + duration + Time.time;
        tutorialText.text = Translate(idCode);
        GameObject tutorialParent = tutorialText.transform.parent.parent.gameObject;
        if (!tutorialParent.activeSelf)
            StartCoroutine(TutorialCoro(tutorialParent, prevWait));
    }

    public void HideTutorialText()
    {
        showTutorialUntil = 0;
    }

    public bool ShowingTutorialText()
    {
        return tutorialText.transform.parent.parent.gameObject.activeSelf;
    }

    /// <summary>
    /// Combos are disabled for as long as the tutorial panel is visible and enabled again when it
    /// closes.
    /// </summary>
    private System.Collections.IEnumerator TutorialCoro(GameObject tutoParent, float prevWait)
    {
        yield return new WaitForSeconds(prevWait);
        tutoParent.SetActive(true);
        barMgr.SetComboAvailability(false);
        while (Time.time < showTutorialUntil)
        {
            yield return 0;
        }
        tutoParent.SetActive(false);
        barMgr.SetComboAvailability(true);
    }

    // Show or hide the text indicating the user can advance
    public void ShowPressText(bool showIt)
    {
        nextText.SetActive(showIt);
    }

    /// <summary>
    /// Each call restarts the 4 second timer, so the skip prompt stays up 4 seconds after the last
    /// call.
    /// </summary>
    public void ShowSkip()
    {
        StopCoroutine("HideSkip");
        skip.SetActive(true);
        StartCoroutine("HideSkip");
    }
    public void ForceHideSkip()
    {
        StopCoroutine("HideSkip");
        skip.SetActive(false);
    }

    System.Collections.IEnumerator HideSkip()
    {
        yield return new WaitForSeconds(4f);
        skip.SetActive(false);
    }

    public bool InteractTextActive() { return interactingGob != null; }
    /// <summary>
    /// Switching on takes ownership; switching off works only for the current owner. The panel
    /// stays hidden while hidingInteractText is set, but ownership and text still update.
    /// </summary>
    public void InteractButton(GameObject newGob, string idText, bool turnOn)
    {
        if (turnOn || interactingGob == newGob)
        {
            interactingGob = turnOn ? newGob : null;
            barMgr.ReloadBossBar();
            interactText.text = Translate(idText);
            if (interactText != null)
            {
                interactText.transform.parent.parent.gameObject.SetActive(turnOn && !hidingInteractText);
            }
        }
    }

    /// <summary>
    /// Uses the same ownership test as the interact prompt without changing the owner; turning on
    /// passes false to Skill0State.
    /// </summary>
    public void TransformationAllowed(GameObject newGob, bool turnOn)
    {
        if (turnOn || interactingGob == newGob)
        {
            lvlEnemies.Skill0State(!turnOn);
        }
    }

    public void RestorePlayerTransformation()
    {
        if (lvlEnemies != null)
        {
            lvlEnemies.Skill0State(true);
        }
    }

    private bool hidingInteractText = false;
    /// <summary>
    /// Hiding takes effect at once; un-hiding shows the panel again only if some object owns the
    /// prompt.
    /// </summary>
    public void HideInteractText(bool b)
    {
        hidingInteractText = b;
        if (b && interactText.transform.parent.parent.gameObject.activeSelf)
        {
            interactText.transform.parent.parent.gameObject.SetActive(false);
        }
        else if (!b && interactingGob != null)
        {
            interactText.transform.parent.parent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Clears the flag without showing the panel again.
    /// </summary>
    public void RestoreInteractText()
    {
        hidingInteractText = false;
    }

    /// <summary>
    /// Delays HideInteractText until the given area stops reporting UsingItem.
    /// </summary>
    public void HideInteractText(bool b, InteractArea cutscene)
    {
        StartCoroutine(InteractTextAfterCut(b, cutscene));
    }

    private System.Collections.IEnumerator InteractTextAfterCut(bool b, InteractArea cutscene)
    {
        while (cutscene.UsingItem)
        {
            yield return 0;
        }
        HideInteractText(b);
    }

    /// <summary>
    /// The fade object is active only while the alpha is above 0; its grandparent is activated when
    /// needed and never deactivated here.
    /// </summary>
    public void Fade(float newValue)
    {
        GameObject parentFade = cutsceneFade.transform.parent.parent.gameObject;
        if (!parentFade.activeSelf && newValue > 0f)
        {
            parentFade.SetActive(true);
        }
        cutsceneFade.alpha = newValue;
        if (cutsceneFade.gameObject.activeSelf != (newValue > 0))
        {
            cutsceneFade.gameObject.SetActive(newValue > 0);
        }
    }

    /// <summary>
    /// Clones the template label under the same parent and copies its scale; critical hits are 1.4
    /// times larger. The clone is configured before SetActive, and it becomes
    /// charAttr.currDmgNumber, replacing any earlier one.
    /// </summary>
    public void SpawnDamage(Transform hitTarget, Vector3 hitOffset, int value, Color colorCode, CharacterAttributes charAttr, bool isCrit)
    {
        GameObject newDmgNumber = Instantiate(dmgNum.gameObject) as GameObject;
        UILabel newDmgNLabel = newDmgNumber.GetComponent<UILabel>();
        newDmgNLabel.transform.parent = dmgNum.transform.parent;
        newDmgNLabel.transform.localScale = dmgNum.transform.localScale;
        if (isCrit)
        {
            newDmgNLabel.transform.localScale *= 1.4f;
        }

        UIFloatingNumber floatingNum = newDmgNumber.GetComponent<UIFloatingNumber>();
        floatingNum.offset = hitOffset;
        floatingNum.target = hitTarget;
        floatingNum.affectedChar = charAttr;
        floatingNum.isCrit = isCrit;
        floatingNum.SetLevelEnemies(lvlEnemies);

        newDmgNLabel.text = "" + value;
        newDmgNLabel.color = colorCode;

        charAttr.currDmgNumber = floatingNum;

        newDmgNumber.SetActive(true);
    }


    /// <summary>
    /// Clears the model reference of every pool entry whose name is not listed in excluded; the
    /// names must match exactly.
    /// </summary>
    public void DeleteTalkModels(bool left, string[] excluded)
    {
        ConversationModelsPool pool = left ? leftModels : rightModels;
        for (int i = 0; i < pool.allModels.Length; i++)
        {
            if (pool.allModels[i].model != null && !NameInList(pool.allModels[i].model.name, excluded))
            {
                pool.allModels[i].model = null;
            }
        }
    }

    public void RestorePrefabModels()
    {
    }

    private bool NameInList(string name, string[] list)
    {
        for (int i = 0; i < list.Length; i++)
        {
            if (name == list[i])
                return true;
        }

        return false;
    }

    /// <summary>
    /// Nothing happens while the component is disabled. itemCode 0 or above indexes pData.allGear
    /// and fills the [Item] token with a color tag, icon and translated name; -1 shows "NewEntry"
    /// and any other negative value shows "NewReport". A positive duration schedules the prompt's
    /// removal.
    /// </summary>
    public void PickupItem(int itemCode, GameObject pickGob, bool turnOn, float duration, bool showPickupText)
    {
        if (turnOn || interactingGob == pickGob)
        {
            if (enabled)
            {
                interactingGob = turnOn ? pickGob : null;
                barMgr.ReloadBossBar();
                if (itemCode >= 0)
                {
                    interactText.text = Translate(showPickupText ? "obtained" : "Max")
                        .Replace("[Item]", GetItemColor(pData.allGear[itemCode].gearType)
                        + Gear.GetItemIcon(pData.allGear[itemCode].gearType) + Translate(pData.allGear[itemCode].name) + "[-]");
                }
                else
                {
                    interactText.text = Translate(itemCode == -1 ? "NewEntry" : "NewReport");
                }
                if (interactText != null)
                {
                    interactText.transform.parent.parent.gameObject.SetActive(turnOn);
                }
                if (turnOn && duration > 0)
                {
                    StartCoroutine(InteractTextOffIn(pickGob, duration));
                }
            }
        }
    }

    private System.Collections.IEnumerator InteractTextOffIn(GameObject pickGob, float wait)
    {
        yield return new WaitForSeconds(wait);
        // turnOn false only hides the prompt if pickGob still owns it; item code 0 just refills
        // the text.
        PickupItem(0, pickGob, false, -1, false);
    }

    /// <summary>
    /// Waits first for the narration reader to open and then for it to close, so the pickup message
    /// follows the narration; both phases must happen in that order.
    /// </summary>
    public System.Collections.IEnumerator PickupNarrationItem(int itemCode, GameObject pickGob, bool turnOn, float duration, bool showPickupText)
    {
        GameObject narrationParent = memoryReader.transform.parent.gameObject;
        while (!narrationParent.activeSelf || !memoryReader.gameObject.activeSelf)
        {
            yield return 0;
        }

        while (narrationParent.activeSelf && memoryReader.gameObject.activeSelf)
        {
            yield return 0;
        }

        PickupItem(itemCode, pickGob, turnOn, duration, showPickupText);
    }

    /// <summary>
    /// Each pickup restarts the 0.5 second count from the value now shown: shown 100 and coins 150
    /// shows 125 after 0.25 seconds. A running count is not restarted, but it picks up the new
    /// start and time.
    /// </summary>
    public void PickUpSouls()
    {
        pickingTime = Time.time;
        startAmount = int.Parse(souls.text);
        if (!picking)
        {
            StopCoroutine("PickingSouls");
            StartCoroutine("PickingSouls");
        }
    }

    /// <summary>
    /// Goes through ShowTutorialText for 5 seconds with no delay.
    /// </summary>
    public static void AchievementUnlockedDebug(Achievements logro, int valor, int maximo)
    {
        FindTextManager().ShowTutorialText(logro.ToString() + ": " + valor + "/" + maximo, 5f, 0f);
    }

    /// <summary>
    /// After the count finishes the panel stays for 2 seconds, and it is hidden only if no new
    /// count began meanwhile; a pickup during that wait stops this coroutine and starts a fresh
    /// one.
    /// </summary>
    IEnumerator PickingSouls()
    {
        picking = true;
        GameObject parent = souls.transform.parent.parent.gameObject;
        parent.SetActive(true);
        while (pickingTime + 0.5f > Time.time)
        {
            souls.text = "" + (startAmount + (int)(((Time.time - pickingTime) / 0.5f) * (pData.coins - startAmount)));
            yield return 0;
        }
        souls.text = "" + pData.coins;
        picking = false;
        yield return new WaitForSeconds(2f);
        if (!picking)
            parent.SetActive(false);
    }

    /// <summary>
    /// Gains add up, and each one restarts the 2.5 second display window.
    /// </summary>
    public void GetExperience(float amount)
    {
        pickingExpTime = Time.time;
        expGained += amount;
        if (!pickingExp)
        {
            StopCoroutine("PickingExp");
            StartCoroutine("PickingExp");
        }
    }

    IEnumerator PickingExp()
    {
        pickingExp = true;
        GameObject parent = exp.transform.parent.gameObject;
        parent.SetActive(true);
        while (pickingExpTime + 2.5f > Time.time)
        {
            exp.text = "+" + (int)expGained + " " + Translate("Exp");
            // t stays negative for the first 2 seconds, so Lerp holds alpha at 1; it then fades
            // over 0.5 seconds, e.g. alpha 0.5 at 2.25 seconds.
            exp.alpha = Mathf.Lerp(1f, 0f, (Time.time - (pickingExpTime + 2f)) / 0.5f);
            yield return 0;
        }
        pickingExp = false;
        // The running total resets only after the popup closes.
        expGained = 0;
        if (!pickingExp)
            parent.SetActive(false);
    }

    /// <summary>
    /// Returns an NGUI color tag per gear type; unlisted types get "[-]".
    /// </summary>
    private string GetItemColor(GearType type)
    {
        switch (type)
        {
            case GearType.Weapon:
                return "[DDD724]";
            case GearType.Artifact:
                return "[0065CB]";
            case GearType.Consumable:
                return "[D00000]";
            case GearType.Other:
                return "[007F11]";
            default:
                return "[-]";
        }
    }

    public void ShowNarration(string titleCode, string textCode, string audioNarration)
    {
        StartCoroutine(Narration(titleCode, textCode, audioNarration, 0.6f));
    }

    /// <summary>
    /// Player control and pausing are stopped before the 0.6 second wait, so no input gets through
    /// while the reader opens.
    /// </summary>
    System.Collections.IEnumerator Narration(string titleCode, string textCode, string audioNarration, float wait)
    {
        lvlEnemies.StopControl();
        lvlEnemies.DisablePause();

        yield return new WaitForSeconds(wait);

        GameObject narrationParent = memoryReader.transform.parent.gameObject;
        narrationParent.SetActive(true);
        memoryReader.ShowText(Translate(titleCode), Translate(textCode), audioNarration);
    }

    /// <summary>
    /// Passes the change on to the bar manager and level enemies when they exist; labels shown by
    /// this class are not retranslated here.
    /// </summary>
    public void ChangeLanguage()
    {
        if (barMgr != null)
            barMgr.ChangeLanguage();

        if (lvlEnemies != null)
            lvlEnemies.ChangeLanguage();
    }
}
