/*
 * Runs a five-tab pause menu: character stats with equipment and skill slots, the skill-sphere
 * tree, the inventory, the memories reader and the area maps. The tab index held in
 * mainButtonSelected is 0 for stats, 1 for spheres, 2 for inventory, 3 for memories and 4 for
 * maps, as set by the SelectMainButton calls. All game data is read from and written to
 * PersistentData (pData) and LevelEnemies (lvlEnemies), which InitializeValues fetches once; every
 * entry point runs it lazily through the init flag. Shared state drives the flow: checkingBearer
 * picks which character is shown, rlNavAvailable gates tab and character switching, and
 * lvlEnemies.tutorial (1 to 4) selects a guided tutorial that locks parts of the UI. Update polls
 * input per tab each frame, and the other methods handle UI events.
 */
using UnityEngine;
using System.Collections.Generic;

public class InventoryManager : MonoBehaviour 
{
	/// <summary>
	/// Animation names whose AnimInfo carries the four neutral skill slots; outside DLC, CheckSkill
	/// and FillSkillList find that AnimInfo by matching its name against this list.
	/// </summary>
	public static string[] neutralSkills = new string[] {
		"idle",
		"idlespecial",
		"run",
		"fly",
		"dodge",
		"dodgefloor",
		"land",
		"diveattackend",
		"diveattackland",
		"hardhurt",
		"hardhurtfloor",
		"minorhurt",
		"airdodge",
		"changerun",
		"dodgeend",
		"dashinit",
		"dashloop",
		"dashends",
		"walk",
		"3hitcombo4"
	};
	
	/// <summary>
	/// Animation names for the combo slots, matched the same way; CheckSkill also passes this list
	/// when a neutral skill is copied into an empty combo slot. NameInArray only tests membership,
	/// so order here does not matter.
	/// </summary>
	public static string[] comboSkills = new string[] {
		"combo1",
		"combo2",
		"combo3",
		"combo4",
		"attack1",
		"attack2",
		"attack3",
		"beam1",
		"beam2",
		"beam2loop",
		"beam2end",
		"beam3",
		"beam3end",
		"beam",
		"beamend",
		"hardattack",
		"powerup",
		"areaclaw",
		"assaultend",
		"assaultbegin",
		"assaultloop",
		"assault2end",
		"assault2begin",
		"assault2loop",
		"beamattack2",
		"buffspellbegin",
		"buffspellloop",
		"buffspellend",
		"void",
		"ultimate",
		"chargeup",
		"healend",
		"chargemove",
		"megaclawhard",
		"megaclawsoft",
		"powerup2begin",
		"powerup2loop",
		"powerup2end",
		"strongattack",
		"healbegin",
		"healloop",
		"healend",
		"groundattack",
		"3hitcombo",
		"3hitcombo2",
		"3hitcombo3",
		"doubleslash",
		"cargaini",
		"cargaloop",
		"cargaend",
		"combo1Recogida"
	};
	
	/// <summary>
	/// Animation names for the air slots, used like the two lists above.
	/// </summary>
	public static string[] airSkills = new string[] {
		"aircombo1",
		"aircombo2",
		"aircombo3",
		"airbeam",
		"njumpbegin",
		"njumpends",
		"falling",
		"doublejump",
		"launcher",
		"newair",
		"relauncher",
		"jump"
	};
	
	/// <summary>
	/// One button per tab; the array index is the tab number used by SelectMainButton, Update and
	/// the shoulder-button cycling.
	/// </summary>
	public UIButtonColor[] mainButtons;
	private int mainButtonSelected = 0;
	/// <summary>
	/// Weapon popups fill gear slots 0 and 1 and artifact popups fill slots 2 to 4; a null
	/// artifact3 switches CheckNewGear, UpdateHighlight and EquipItem to the two-artifact layout.
	/// </summary>
	public UIPopupList weapon1, weapon2, artifact1, artifact2, artifact3,
	neutral1, neutral2, neutral3, neutral4, combo1, combo2, combo3, combo4,
	air1, air2, air3, air4;
	public UILabel stats, specials, skillPoints;
	public UIButtonColor ergoSelect, bearerSelect;
	public UILabel otherChar;
	public GameObject ergoImage, bearerImage;
	public UILabel souls;
	public UIGrid tableItems, tableAmounts;
	public GameObject itemRef, amountRef;
	public UILabel itemDescription, generalItemDesc;
	public UILabel itemName;
	public UILabel[] weaponStats, artifactStats;
	public UILabel confirm, cancel, levelUpTutorial;
	public GameObject tutorialInput, sphereButtons;
	public UISprite hoverConfirm, hoverCancel;
	public UIScrollBar scrollItems;
	public UILabel gearType;
	public RLNavigation gearTypeNavigation;
	public UIButton[] memoriesButtons;
	public GameObject[] memoriesContent;
	public UILabel diaryTitles;
	public string[] diaryTitleNames;
	public E_PSwitchs[] diaryEntrySwitchs;
	public GameObject[] diaryButtons, diaryContent;
	public UILabel gaiaTitles;
	public string[] gaiaTitleNames;
	public E_PSwitchs[] gaiaEntrySwitchs;
	public GameObject[] gaiaButtons, gaiaContent;
	public UILabel messengerNames;
	public E_PSwitchs[] messengerSwitchs;
	public GameObject[] messengerButtons;
	public UILabel genericChapters;
	public GameObject messengerContent;
	public string[] messengerTextIds, messengerTitleIds;
	public UILabel messengerText, messengerTitle;
	public string[] messengerSounds;
	public UILabel enemyTitles;
	private string origEnemyTitles;
	public E_PSwitchs[] enemyEntrySwitchs;
	public GameObject[] enemyButtons, enemyContent;
	public E_PSwitchs[] tutorialEntrySwitchs;
	public GameObject[] tutorialButtons, tutorialContent;
	public MenuBack backButton;
	public UIGrid mapGrid;
	public UIButtonKeys[] mapButtons;
	public string[] mapNames;
	public DoubleString[] shortenedMapNames;
	public Vector4[] mapBounds;
	public UILabel currentMapName;
	public UISprite mapSelectedSprite;
	public UIPanel mapPanel;
	public GameObject playerPos;
	public UIScrollBar mapScroll;
	public Vector3[] mapPos;
	public Vector2[] mapScale;
	public Collider[] onTutConsDisable;
	public GameObject consumablesButtons;
	public UILabel[] consumableTexts;
	public GameObject[] consumablesAsigned;
	/// <summary>
	/// Real time at which the consumable slot overlay closes after an assignment; 0 means no close
	/// is pending. Update polls it.
	/// </summary>
	private float closeConsumableEquipAt = 0f;
	public Collider[] onTutEquipDisable, onTutLevelUpDisable, onMapMoveDisable;
	public GameObject[] flechas;
	public UILabel sphereConfirm, sphereCancel;
	public UISprite hoverSphereConfirm, hoverSphereCancel;
	public UILabel sphereDescription;
	public XboxOneVideoPlaybackLauncher xBoxPlayer;
	public PS4VideoPlaybackLauncher ps4Player;
	/// <summary>
	/// Scroll bar of the memories page being read, set through SetScroll and moved by Update on tab
	/// 3.
	/// </summary>
	private UIScrollBar scrollReader;
	private GameObject currVideo = null;
	public UILabel[] playerLvlLabel;
	public SphereTableKeys[] spherePanels;
	public GameObject[] activeSpheres, inactiveSpheres, noneSpheres, links;
	public ImproveSkill[] linkConexions;
	public GameObject[] lines;
	public UISprite refColor;
	public UILabel[] skillLabels;
	public UISprite[] skillLevels;
	public Transform video;
	public UITable tableRefresh;
	/// <summary>
	/// First disabled UIPlayAnimation found on the sphere tab button; OnEnable turns it on or off
	/// according to game progress.
	/// </summary>
	private UIPlayAnimation disabledSphereAnim = null;
	public AudioClip itemHoverSound;
	public AudioClip hoverSound;
	public AudioClip confirmSound;
	public AudioClip cancelSound;
	
	private GameObject currMap;
	private bool canMoveMap = false;
	private Bounds mBounds;
	private float lastFrameRealTime;
	public float scrollReaderSpeed = 2.3f;
	
	private Vector3 itemRefPos = Vector3.zero;
	private Vector3 amountRefPos = Vector3.zero;
	public float itemDistance = 55f;
	
	private Gear gearConfirmation = null;
	/// <summary>
	/// Index of the messenger whose chapters are listed; ShowMessengerText adds it times 6 to a
	/// chapter number.
	/// </summary>
	private int selectedMessenger = -1;
	/// <summary>
	/// Gear id of the consumable being assigned to a quick slot, or -1 when no assignment is in
	/// progress.
	/// </summary>
	private int assigningConsumable = -1;
	/// <summary>
	/// Quick slot (0 to 2) chosen while assigning a consumable, or -1 before a slot key is pressed.
	/// </summary>
	private int consumableSlotSelect = -1;
	
	/// <summary>
	/// Current step of the level-up tutorial. It starts at 2, Update advances it, and LevelUpSphere
	/// resets it to 7 when the DLC tutorial starts.
	/// </summary>
	private int tutorialLvl = 2;
	private LvlImprove sphereConfirmation = null;
	/// <summary>
	/// Link target of the last sphere shown. CheckSpheres makes the matching sphere the panel's
	/// first button, so E or Y on the tree opens the other character's tree at that sphere.
	/// </summary>
	private ImproveSkill currLink = ImproveSkill.None;
	
	/// <summary>
	/// Gear each popup showed after the last commit; CheckNewGear compares the popups with these to
	/// tell which slot changed.
	/// </summary>
	private Gear lastWeapon1, lastWeapon2, lastArtifact1, lastArtifact2, lastArtifact3;
	private int selectedMap = -1;
	private int hoveredMap = -1;
	/// <summary>
	/// Map zoom limits and speeds; Update scales zoom and pan by the real frame time.
	/// </summary>
	private float maxZoom = 3.5f, minZoom = 1f, zoomSpeed = 7f, moveSpeed = 500f;
	/// <summary>
	/// Number of visible map buttons, counted in CheckVisitedAreas and used by both map scroll
	/// helpers.
	/// </summary>
	private int activeMaps = 1;
	private PersistentData pData;
	/// <summary>
	/// True when the bearer's gear, skills and spheres are shown, false for Ergo; it also picks
	/// which of the two gear arrays pData.GetGear returns.
	/// </summary>
	private bool checkingBearer = false;
	/// <summary>
	/// True while ShowStats is showing a preview that differs from the equipped gear; CheckNewGear
	/// uses it to redraw plain stats when a popup closes without a change.
	/// </summary>
	private bool comparingItems = false;
	/// <summary>
	/// inventoryLabels, inventoryIDs and amountLabels are parallel arrays indexed by inventory row,
	/// rebuilt by FillWith and shrunk by ConfirmItemUse.
	/// </summary>
	private UILabel[] inventoryLabels = new UILabel[0];
	private int[] inventoryIDs = new int[0];
	private UILabel[] amountLabels = new UILabel[0];
	private LevelEnemies lvlEnemies;
	private bool narrated;
	private bool autoSelectMap;
	/// <summary>
	/// Sentinel for an empty slot, with id -1; GetGear and GetGearByName return it instead of null.
	/// </summary>
	private Gear gearNone = new Gear();
	public bool TriggerNavigationAvailable { get { return rlNavAvailable; } }
	/// <summary>
	/// Translated names in the same order as pData.allGear, rebuilt in OnEnable whenever the
	/// language changes; GetGearByName depends on the two staying index-aligned.
	/// </summary>
	private List<string> translatedGear = new List<string>();
	private string translatedLang = string.Empty;
	/// <summary>
	/// Skill slot that the DLC tutorial asks the player to fill, picked at tutorial step 8.
	/// </summary>
	private int freeSlot = 0;
	private bool lastSkillWasAir;
	private bool canSaveValues;
	private UIPopupList[] neutralPopup, comboPopup, airPopup;
	private ImproveSkill tutorialSkillDlc = ImproveSkill.NDive;
	/// <summary>
	/// Untranslated skill conditions for each AnimPosition, indexed (int)animPos-1. FillSkillList
	/// orders each list like the sorted popup items, so a popup index maps straight to a condition.
	/// </summary>
	private List<string>[] skillsList = new List<string>[3];
	/// <summary>
	/// Writes postMessagesEnabled on all twelve skill popups and mirrors the flag into
	/// canSaveValues. While false, CheckSkills and CheckNewGear return at once, so values set by
	/// code during a rebuild are not saved as new assignments.
	/// </summary>
	private bool saveValues {
		set {
			foreach(UIPopupList neutralList in neutralPopup) {
				neutralList.postMessagesEnabled = value;
			}
			foreach(UIPopupList comboList in comboPopup) {
				comboList.postMessagesEnabled = value;
			}
			foreach(UIPopupList airList in airPopup) {
				airList.postMessagesEnabled = value;
			}
			canSaveValues = value;
		}
	}

	/// <summary>
	/// One-time setup. It must build the three popup arrays before FillSkillList and the saveValues
	/// setter read them, and it must record the template row positions before FillWith moves copies
	/// around.
	/// </summary>
	private void InitializeValues() {
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		
		pData = PersistentData.FindPersistenData();
		neutralPopup = new UIPopupList[] {neutral1, neutral2, neutral3, neutral4};
		comboPopup = new UIPopupList[] {combo1, combo2, combo3, combo4};
		airPopup = new UIPopupList[] {air1, air2, air3, air4};
		
		gearNone.id = -1;
		gearNone.name = "None";
		lastWeapon1 = lastWeapon2 = lastArtifact1 = lastArtifact2 = lastArtifact3 = gearNone;
		// The menu starts on the character the player is controlling.
		checkingBearer = lvlEnemies.PlayerGObj == lvlEnemies.GetBearer();
		
		for (int i = 0; i < skillsList.Length; i++) {
			skillsList[i] = new List<string>();
		}
		
		// Turned off before the skill lists are filled and back on at the end, so filling them
		// does not reassign skills.
		saveValues = false;
		FillSkillList(neutralSkills, neutralPopup, AnimPosition.Neutral);
		FillSkillList(comboSkills, comboPopup, AnimPosition.Combo);
		FillSkillList(airSkills, airPopup, AnimPosition.Air);
		
		itemRefPos = itemRef.transform.localPosition;
		amountRefPos = amountRef.transform.localPosition;
		
		// enemyOptions replaces placeholders in this label in place, so the untouched text is kept
		// here and InitializeMemories restores it.
		origEnemyTitles = enemyTitles.text;
		
		saveValues = true;
		init = true;
	}
	
	/// <summary>
	/// Fades the music and frees the sphere preview video when the menu closes.
	/// </summary>
	void OnDisable() {
		MusicHandler musicHandler = MusicHandler.GetMusicHandler();
		if (musicHandler) {
			musicHandler.CutSound(1f);
		}
		if (currVideo != null) {
			Destroy(currVideo);
			Resources.UnloadUnusedAssets();
		}
	}
	
	/// <summary>
	/// Prepares the menu each time it opens: it refreshes the gear name cache, sets the equipment
	/// popups, chooses the opening tab and starts any pending tutorial. The order matters because
	/// UpdateEquiped assigns popup values, so popup messages are turned off around that call and
	/// CheckNewGear does not take those values as a new choice.
	/// </summary>
	void OnEnable() {
		if (!init) {
			InitializeValues();
		}
		// Each entry in translatedGear lines up with pData.allGear by index, so the whole list is
		// rebuilt when the language has changed.
		if (PersistentData.language != translatedLang) {
			translatedLang = PersistentData.language;
			translatedGear = new List<string>();
			foreach(Gear gear in pData.allGear) {
				translatedGear.Add(TextManager.Translate(gear.name));
			}
		}
		MusicHandler.GetMusicHandler().CutSound(0.5f);
		narrated = false;
		rlNavAvailable = true;
		// The disabled animation is looked up once and cached.
		if (disabledSphereAnim == null) {
			foreach(UIPlayAnimation play in mainButtons[1].GetComponents<UIPlayAnimation>()){
				if (!play.enabled) {
					disabledSphereAnim = play;
					break;
				}
			}
		}
		currLink = ImproveSkill.None;
		// The sphere tab's extra animation is enabled only in New Game Plus, in DLC, with slot -1,
		// during the level-up tutorial, or once ENTER_THE_ARCANE is set.
		if (pData.IsNewGamePlus || pData.Switchs.IsActive(E_PSwitchs.ENTER_THE_ARCANE) || pData.Slot == -1 || lvlEnemies.tutorial == 3 || pData.IsDlc) {
			disabledSphereAnim.enabled = true;
		} else {
			disabledSphereAnim.enabled = false;
		}
		
		weapon1.postMessagesEnabled = artifact1.postMessagesEnabled = artifact2.postMessagesEnabled = false;
		if (weapon2 != null) {
			weapon2.postMessagesEnabled = false;
		}
		if (artifact3 != null) {
			artifact3.postMessagesEnabled = false;
		}
		UpdateEquiped();
		weapon1.postMessagesEnabled = artifact1.postMessagesEnabled = artifact2.postMessagesEnabled = true;
		if (weapon2 != null) {
			weapon2.postMessagesEnabled = true;
		}
		if (artifact3 != null) {
			artifact3.postMessagesEnabled = true;
		}
		
		// Opening tab: equip tutorials (1 or 4) open stats, the level-up tutorial opens spheres,
		// an explicit startMenuIn wins next, and a pending LastItem opens the inventory. Example:
		// tutorial 0, startMenuIn 0 and LastItem 12 give tab 2.
		int first = 0;
		firstStatButton = 1;
		if (lvlEnemies.tutorial == 1 || lvlEnemies.tutorial == 4) {
			first = 0;
			// Picks which popup SelectFirstStatButton focuses: 1 is the first weapon and 3 is the
			// first artifact.
			firstStatButton = GetGear(lvlEnemies.LastItem).gearType == GearType.Weapon ? 1 : 3;
		} else if (lvlEnemies.tutorial == 3) {
			first = 1;
		} else if (lvlEnemies.startMenuIn > 0) {
			first = lvlEnemies.startMenuIn;
		} else if (lvlEnemies.LastItem != -1) {
			first = 2;
		}
		// A request to open on the map tab also enters map move mode; Update consumes
		// autoSelectMap once the current map is found.
		if (lvlEnemies.startMenuIn == 4) {
			autoSelectMap = true;
		}
		// startMenuIn is read once and cleared, so the next opening falls back to the default tab.
		lvlEnemies.startMenuIn = 0;
		mainButtons[first].SendMessage("OnSelect", true);
		
		ActivateTutorial();
		
		// Resets the frame clock so the first Update delta does not include the time the menu was
		// closed.
		lastFrameRealTime = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Sets up the tutorial named by lvlEnemies.tutorial: 2 teaches assigning a consumable, 1 and 4
	/// teach equipping, and 3 teaches leveling up. Each mode turns off tab cycling, Esc and its own
	/// collider list, then shows the instruction panel.
	/// </summary>
	private void ActivateTutorial() {
		if (lvlEnemies.tutorial == 2) {
			rlNavAvailable = false;
			backButton.DisableEsc();
			foreach (Collider col in onTutConsDisable) {
				col.enabled = false;
			}
			levelUpTutorial.text = TextManager.Translate("TutorialEquipItem");
			tutorialInput.SetActive(false);
			levelUpTutorial.transform.parent.gameObject.SetActive(true);
		} else if (lvlEnemies.tutorial == 1 || lvlEnemies.tutorial == 4) {
			rlNavAvailable = false;
			backButton.DisableEsc();
			foreach (Collider col in onTutEquipDisable) {
				col.enabled = false;
			}
			levelUpTutorial.text = TextManager.Translate("TutorialEquipWeapon");
			tutorialInput.SetActive(false);
			levelUpTutorial.transform.parent.gameObject.SetActive(true);
		} else if (lvlEnemies.tutorial == 3) {
			sphereButtons.SetActive(false);
			rlNavAvailable = false;
			backButton.DisableEsc();
			foreach (SphereTableKeys table in spherePanels) {
				table.locked = true;
			}
			foreach(GameObject sphere in inactiveSpheres) {
				sphere.GetComponent<Collider>().enabled = false;
			}
			foreach(GameObject sphere in noneSpheres) {
				sphere.GetComponent<Collider>().enabled = false;
			}
			foreach (Collider col in onTutLevelUpDisable) {
				col.enabled = false;
			}
			// When the DLC tutorial restarts at step 7, the text for step 8 is shown. Example:
			// tutorialLvl 7 shows "LevelUpTutorialDlc8".
			if (pData.IsDlc && tutorialLvl == 7) {
				levelUpTutorial.text = TextManager.Translate("LevelUpTutorial" + (pData.IsDlc ? "Dlc" : string.Empty) + (tutorialLvl+1));
			} else {
				levelUpTutorial.text = TextManager.Translate("LevelUpTutorial" + (pData.IsDlc ? "Dlc" : string.Empty) + tutorialLvl);
			}
			tutorialInput.SetActive(true);
			levelUpTutorial.transform.parent.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Ends the current tutorial mode: it records progress in a switch, re-enables what
	/// ActivateTutorial turned off and clears the mode. The consumable and equip modes also leave
	/// the menu through GoBack.
	/// </summary>
	private void CompleteTutorial() {
		if (lvlEnemies.tutorial == 2) {
			// In the consumable tutorial, FIRSTITEM already at 1 is raised with a limit of 3,
			// otherwise with a limit of 2; the equip branch below mirrors this. The two tutorials
			// can therefore finish in either order.
			if (pData.Switchs.EqualValue(E_PSwitchs.FIRSTITEM, 1)) {
				pData.Switchs.IncreaseUpTo(E_PSwitchs.FIRSTITEM, 3);
			} else {
				pData.Switchs.IncreaseUpTo(E_PSwitchs.FIRSTITEM, 2);
			}
			levelUpTutorial.transform.parent.gameObject.SetActive(false);
			foreach (Collider col in onTutConsDisable) {
				col.enabled = true;
			}
			// tutorial is cleared before CloseConsumableEquip, which re-enables Esc instead of
			// showing the tutorial panel again only when the mode is no longer 2.
			lvlEnemies.tutorial = TutorialType.NO_TUTORIAL;
			CloseConsumableEquip();
			rlNavAvailable = true;
			lvlEnemies.LastItem = -1;
			backButton.EnableEsc();
			backButton.GoBack();
		} else if (lvlEnemies.tutorial == 1 || lvlEnemies.tutorial == 4) {
			if (lvlEnemies.tutorialSwitch != E_PSwitchs.PS_NULL) {
				pData.Switchs.IncreaseUpTo(lvlEnemies.tutorialSwitch, 1);
			} else if (pData.Switchs.EqualValue(E_PSwitchs.FIRSTITEM, 2)) {
				pData.Switchs.IncreaseUpTo(E_PSwitchs.FIRSTITEM, 3);
			} else {
				pData.Switchs.IncreaseUpTo(E_PSwitchs.FIRSTITEM, 1);
			}
			levelUpTutorial.transform.parent.gameObject.SetActive(false);
			foreach (Collider col in onTutEquipDisable) {
				col.enabled = true;
			}
			lvlEnemies.SetTutorial(0, E_PSwitchs.PS_NULL);
			rlNavAvailable = true;
			backButton.EnableEsc();
			backButton.GoBack();
			lvlEnemies.LastItem = -1;
		} else if (lvlEnemies.tutorial == 3) {
			sphereButtons.SetActive(true);
			levelUpTutorial.transform.parent.gameObject.SetActive(false);
			foreach (Collider col in onTutLevelUpDisable) {
				col.enabled = true;
			}
			foreach(SphereTableKeys table in spherePanels) {
				table.locked = false;
			}
			foreach(GameObject sphere in inactiveSpheres) {
				sphere.GetComponent<Collider>().enabled = true;
			}
			foreach(GameObject sphere in noneSpheres) {
				sphere.GetComponent<Collider>().enabled = true;
			}
			lvlEnemies.tutorial = TutorialType.NO_TUTORIAL;
			rlNavAvailable = true;
			backButton.EnableEsc();
		}
	}
	
	/// <summary>
	/// Rebuilds the weapon and artifact popup lists and selects the current character's equipped
	/// items. An item is listed only while the player owns more copies than both characters have
	/// equipped together. Example: amount 2 with one copy worn by Ergo gives TotalUsed 1, so it is
	/// listed. In DLC every owned weapon is listed and there is no "None" weapon entry.
	/// </summary>
	private void UpdateEquiped() {
		if (!init) {
			InitializeValues();
		}
		souls.text = string.Empty + pData.coins;
		int[] gear = pData.GetGear(checkingBearer);
		List<string> lista = new List<string>();
		if (!pData.IsDlc) {
			lista.Add(TextManager.Translate("None"));
		}
		foreach (Gear g in pData.allGear) {
			if (g.gearType == GearType.Weapon) {
				if (g.amount > (pData.IsDlc ? 0 : TotalUsed(g))) {
					lista.Add(TextManager.Translate(g.name));
				}
			}
		}
		weapon1.items = weapon2.items = lista;
		// Gear array layout: indexes 0 and 1 are weapons, 2 to 4 are artifacts, and -1 means an
		// empty slot.
		if (gear != null && gear.Length >= 2) {
			lastWeapon1 = GetGear(gear[0]);
			weapon1.defaultValue = weapon1.value = TextManager.Translate(lastWeapon1.name);
			lastWeapon2 = GetGear(gear[1]);
			weapon2.defaultValue = weapon2.value = TextManager.Translate(lastWeapon2.name);
		}
		
		lista = new List<string>();
		lista.Add(TextManager.Translate("None"));
		foreach (Gear g in pData.allGear) {
			if (g.gearType == GearType.Artifact) {
				if (g.amount > TotalUsed(g)) {
					lista.Add(TextManager.Translate(g.name));
				}
			}
		}
		artifact1.items = artifact2.items = lista;
		if (artifact3 != null) {
			artifact3.items = lista;
		}
		if (gear != null && gear.Length >= 4) {
			lastArtifact1 = GetGear(gear[2]);
			artifact1.defaultValue = artifact1.value = TextManager.Translate(lastArtifact1.name);
			lastArtifact2 = GetGear(gear[3]);
			artifact2.defaultValue = artifact2.value = TextManager.Translate(lastArtifact2.name);
			if (artifact3 != null) {
				lastArtifact3 = GetGear(gear[4]);
				artifact3.defaultValue = artifact3.value = TextManager.Translate(lastArtifact3.name);
			}
		}
		
		// Equipment can change max health, so both characters recompute it after each refresh.
		RecalculateMaxHealth();
	}
	
	/// <summary>
	/// Ergo is recomputed only outside DLC, because DLC has only the bearer.
	/// </summary>
	private void RecalculateMaxHealth() {
		lvlEnemies.GetBearer().GetComponent<PlayerAttributes>().RecalculateMaxHealth();
		if (!pData.IsDlc) {
			lvlEnemies.GetErgo().GetComponent<PlayerAttributes>().RecalculateMaxHealth();
		}
	}
	
	/// <summary>
	/// Any negative id maps to the empty sentinel. Other ids are used directly as indexes into
	/// pData.allGear, so a gear id is expected to equal its list position.
	/// </summary>
	private Gear GetGear(int id) {
		if (id < 0) {
			return gearNone;
		}
		return pData.allGear[id];
	}
	
	/// <summary>
	/// Counts how many slots, across both characters' gear arrays, hold this item. Example: worn as
	/// bearer weapon 1 and Ergo weapon 2 gives 2.
	/// </summary>
	private int TotalUsed(Gear gearUsed) {
		if (!init) {
			InitializeValues();
		}
		int i = 0;
		foreach (int gearId in pData.GetGear(true)) {
			if (gearId == gearUsed.id) {
				i++;
			}
		}
		foreach (int gearId in pData.GetGear(false)) {
			if (gearId == gearUsed.id) {
				i++;
			}
		}
		return i;
	}
	
	/// <summary>
	/// Linear search by translated name; returns -1 when no item matches.
	/// </summary>
	private int FindIndex(Gear[] list, string value) {
		for (int i = 0; i < list.Length; i++) {
			if (TextManager.Translate(list[i].name) == value) {
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Maps a translated popup value back to gear through the aligned translatedGear list; the
	/// first match wins, and a value with no match (such as the translated "None") gives the empty
	/// sentinel.
	/// </summary>
	private Gear GetGearByName(string translatedValue) {
		for (int i = 0; i < translatedGear.Count; i++) {
			if (translatedGear[i] == translatedValue) {
				return pData.allGear[i];
			}
		}
		return gearNone;
	}
	
	/// <summary>
	/// Handles a changed equipment popup. It decides whether anything changed, resolves two slots
	/// showing the same item, writes all slots to pData, refreshes lists and stats, and may finish
	/// an equip tutorial.
	/// </summary>
	public void CheckNewGear() {
		if (!canSaveValues) return;
		bool newGear = weapon1.value != TextManager.Translate(lastWeapon1.name) || weapon2.value != TextManager.Translate(lastWeapon2.name);
		// When both weapon popups show one item and the slot that kept its old value holds an item
		// with fewer than two copies, that slot takes the other slot's previous item. Example:
		// weapon1 A, weapon2 B, and the player picks A in weapon2 with only one A; weapon1 becomes
		// B, which swaps the two.
		if (newGear && weapon1.value == weapon2.value && weapon1.value != TextManager.Translate(gearNone.name)) {
			if (weapon1.value == TextManager.Translate(lastWeapon1.name) && lastWeapon1.amount < 2) {
				newGear = true;
				weapon1.value = TextManager.Translate(lastWeapon2.name);
			} else if (weapon2.value == TextManager.Translate(lastWeapon2.name) && lastWeapon2.amount < 2) {
				newGear = true;
				weapon2.value = TextManager.Translate(lastWeapon1.name);
			}
		}
		// In the three-artifact layout only the first changed slot is checked. amountSelected
		// counts the slots showing the same item, and when the slot's previous item has fewer
		// copies than that count, the clashing slot receives the previous item. Any detected
		// change marks newGear.
		if (artifact3 != null) {
			Gear newA1 = GetGearByName(artifact1.value);
			Gear newA2 = GetGearByName(artifact2.value);
			Gear newA3 = GetGearByName(artifact3.value);
			if (newA1 != lastArtifact1) {
				int amountSelected = 1;
				if (artifact1.value == artifact2.value) {
					amountSelected++;
					if (lastArtifact1.amount < amountSelected) {
						newGear = true;
						artifact2.value = TextManager.Translate(lastArtifact1.name);
					}
				}
				if (!newGear && artifact1.value == artifact3.value) {
					amountSelected++;
					if (lastArtifact1.amount < amountSelected) {
						newGear = true;
						artifact3.value = TextManager.Translate(lastArtifact1.name);
					}
				}
				newGear = true;
			} else if (newA2 != lastArtifact2) {
				int amountSelected = 1;
				if (artifact2.value == artifact1.value) {
					amountSelected++;
					if (lastArtifact2.amount < amountSelected) {
						newGear = true;
						artifact1.value = TextManager.Translate(lastArtifact2.name);
					}
				}
				if (!newGear && artifact2.value == artifact3.value) {
					amountSelected++;
					if (lastArtifact2.amount < amountSelected) {
						newGear = true;
						artifact3.value = TextManager.Translate(lastArtifact2.name);
					}
				}
				newGear = true;
			} else if (newA3 != lastArtifact3) {
				int amountSelected = 1;
				if (artifact3.value == artifact2.value) {
					amountSelected++;
					if (lastArtifact3.amount < amountSelected) {
						newGear = true;
						artifact2.value = TextManager.Translate(lastArtifact3.name);
					}
				}
				if (!newGear && artifact3.value == artifact1.value) {
					amountSelected++;
					if (lastArtifact3.amount < amountSelected) {
						newGear = true;
						artifact1.value = TextManager.Translate(lastArtifact3.name);
					}
				}
				newGear = true;
			}
		} else {
			// The two-artifact layout resolves a clash the same way as the weapons.
			Gear newA1 = GetGearByName(artifact1.value);
			Gear newA2 = GetGearByName(artifact2.value);
			if (newA1 != lastArtifact1 || newA2 != lastArtifact2) {
				if (artifact1.value == artifact2.value && artifact1.value != TextManager.Translate(gearNone.name)) {
					if (artifact1.value == TextManager.Translate(lastArtifact1.name) && lastArtifact1.amount < 2) {
						newGear = true;
						artifact1.value = TextManager.Translate(lastArtifact2.name);
					} else if (artifact2.value == TextManager.Translate(lastArtifact2.name) && lastArtifact2.amount < 2) {
						newGear = true;
						artifact2.value = TextManager.Translate(lastArtifact1.name);
					}
				}
				newGear = true;
			}
		}
		
		// Writes every slot, not only the changed one, then redraws stats and rebuilds the popup
		// lists so the owned-versus-equipped counts include the new choice.
		if (newGear) {
			lastWeapon1 = GetGearByName(weapon1.value);
			pData.setGear(lastWeapon1.id, 0, checkingBearer);
			lastWeapon2 = GetGearByName(weapon2.value);
			pData.setGear(lastWeapon2.id, 1, checkingBearer);
			lastArtifact1 = GetGearByName(artifact1.value);
			pData.setGear(lastArtifact1.id, 2, checkingBearer);
			lastArtifact2 = GetGearByName(artifact2.value);
			pData.setGear(lastArtifact2.id, 3, checkingBearer);
			if (artifact3 != null) {
				lastArtifact3 = GetGearByName(artifact3.value);
				pData.setGear(lastArtifact3.id, 4, checkingBearer);
			}
			ShowStats(pData.GetGear(checkingBearer));
			UpdateEquiped();
			
			// In DLC the equip tutorial does not count weapon id 154 in the first slot as the
			// player's own choice; outside DLC the value is -1, so any real weapon in either slot
			// completes it.
			int specialTut3 = pData.IsDlc ? 154 : -1;
			
			if (lvlEnemies.tutorial == 1 || lvlEnemies.tutorial == 4) {
				if ((GetGear(lvlEnemies.LastItem).gearType == GearType.Weapon && (lastWeapon1.id != specialTut3 || (!pData.IsDlc && lastWeapon2.id != specialTut3))) 
					|| (GetGear(lvlEnemies.LastItem).gearType == GearType.Artifact && (lastArtifact1.id >= 0 || lastArtifact2.id >= 0 || lastArtifact3.id >= 0))) {
					CompleteTutorial();
				}
			}
		} else if(comparingItems) {
			ShowStats(pData.GetGear(checkingBearer));
		}
	}
	
	/// <summary>
	/// Previews a hovered entry in the open equipment popup. In the three-artifact layout no
	/// partner popup is passed, so CompareItems counts copies across all three slots.
	/// </summary>
	private void UpdateHighlight(UILabel lbl) {
		Gear newGear = GetGearByName(lbl.text);
		
		if (UIPopupList.isOpen) {
			if (UIPopupList.current == weapon1) {
				CompareItems(weapon1, weapon2, newGear, true);
			} else if(UIPopupList.current == weapon2) {
				CompareItems(weapon2, weapon1, newGear, true);
			} else if (artifact3 != null) {
				CompareItems(UIPopupList.current, null, newGear, true);
			} else if (UIPopupList.current == artifact1) {
				CompareItems(artifact1, artifact2, newGear, true);
			} else if(UIPopupList.current == artifact2) {
				CompareItems(artifact2, artifact1, newGear, true);
			}
		}
	}
	
	/// <summary>
	/// Shows a stat preview for putting newGear in the slot of openPopup, unless that would need
	/// more copies than owned. It copies the current gear array, replaces that one slot and passes
	/// both arrays to ShowStats.
	/// </summary>
	private void CompareItems(UIPopupList openPopup, UIPopupList comparePopup, Gear newGear, bool canHaveEqual) {
		bool compare = true;
		if (comparePopup != null) {
			if (TextManager.Translate(newGear.name) == comparePopup.value && newGear.name != "None") {
				if (!canHaveEqual || newGear.amount < 2) {
					compare = false;
				}
			}
		} else if(newGear.name != "None") {
			// Counts how many artifact popups already show the item. Example: shown in artifact1
			// and artifact2 with 1 copy owned gives 2, which is more than 1, so no preview.
			int amountSelected = 0;
			string gearName = TextManager.Translate(newGear.name);
			if (gearName == artifact1.value) {
				amountSelected++;
			}
			if (gearName == artifact2.value) {
				amountSelected++;
			}
			if (gearName == artifact3.value) {
				amountSelected++;
			}
			if (!canHaveEqual || newGear.amount < amountSelected) {
				compare = false;
			}
		} 
		
		if (compare) {
			int[] oldGears = pData.GetGear(checkingBearer);
			int[] newGears = new int[oldGears.Length];
			for (int i = 0; i < newGears.Length; i++) {
				newGears[i] = oldGears[i];
			}
			
			if (openPopup == weapon1) {
				newGears[0] = newGear.id;
			} else if(openPopup == weapon2) {
				newGears[1] = newGear.id;
			} else if (openPopup == artifact1) {
				newGears[2] = newGear.id;
			} else if(openPopup == artifact2) {
				newGears[3] = newGear.id;
			} else if(openPopup == artifact3) {
				newGears[4] = newGear.id;
			}
			
			ShowStats(oldGears, newGears);
		}
	}
	
	/// <summary>
	/// Returns an NGUI color tag comparing two stats, with black as the default.
	/// </summary>
	public static string GetColor(float origValue = 0f, float newValue = 0f) {
		return GetColor(origValue, newValue, "[000000]");
	}
	
	/// <summary>
	/// Green when the new value is higher, red when lower, otherwise defaultColor. ShowStats also
	/// calls it with (1,0) for red, (0,1) for green and (0,0) for the default.
	/// </summary>
	public static string GetColor(float origValue, float newValue, string defaultColor) {
		string greenColor = "[228B22]";
		string redColor = "[FF0000]";
		if (origValue < newValue) {
			return greenColor;
		}
		if (origValue > newValue) {
			return redColor;
		}
		
		return defaultColor;
	}
	
	/// <summary>
	/// Passing the same array twice shows plain stats with no differences and resets
	/// comparingItems.
	/// </summary>
	private void ShowStats(int[] gearToShow) {
		ShowStats(gearToShow, gearToShow);
	}
	
	/// <summary>
	/// Builds the stats text for newGear, colored and with differences against currGear.
	/// Multipliers are shown as percent over the base, value*100-100. Example: physical damage 1.25
	/// equipped and 1.40 previewed shows "40 (+15)" in green.
	/// </summary>
	private void ShowStats(int[] currGear, int[] newGear) {
		bool comparing = false;
		for (int i = 0; i < currGear.Length; i++) {
			if (currGear[i] != newGear[i]) {
				comparing = true;
				break;
			}
		}
		float newValue = Mathf.Round(pData.PDamage(checkingBearer, newGear) * 100 - 100);
		float origValue = Mathf.Round(pData.PDamage(checkingBearer, currGear) * 100 - 100);
		float diffValue = Mathf.Round(newValue - origValue);
		int playerLevel = pData.GetPlayerLevel();
		
		string text = GetColor(0, 0) + " " + playerLevel + "\n" +
			GetColor(0, 0) + " " + ((pData.MaxLevelReached()) ? "Max" : string.Empty + pData.totalExp + "/" + pData.TotalLevelExpReq(playerLevel+1)) + "\n\n" +
			GetColor(origValue, newValue) + " " + newValue + (newValue != origValue ? " (" + (diffValue > 0 ? "+" : string.Empty) + diffValue + ")" : string.Empty) + "[-]" + "\n";
		
		newValue = Mathf.Round(pData.MDamage(checkingBearer, newGear) * 100 - 100);
		origValue = Mathf.Round(pData.MDamage(checkingBearer, currGear) * 100 - 100);
		diffValue = Mathf.Round(newValue - origValue);
		text = text + GetColor(origValue, newValue) + " " + newValue + (newValue != origValue ? " (" + (diffValue > 0 ? "+" : string.Empty) + diffValue + ")" : string.Empty) + "[-]" + "\n";
		
		newValue = Mathf.Round(pData.CriticalChance(checkingBearer, newGear) * 100);
		origValue = Mathf.Round(pData.CriticalChance(checkingBearer, currGear) * 100);
		diffValue = Mathf.Round(newValue - origValue);
		text = text + GetColor(origValue, newValue) + " " + newValue + "%" + (newValue != origValue ? " (" + (diffValue > 0 ? "+" : string.Empty) + diffValue + ")" : string.Empty) + "[-]" + "\n";
		
		// Critical damage is shown as a factor rounded to two decimals. Example: 0.5 shows "x1.5".
		newValue = 1 + Mathf.Round(pData.CriticalDamage(checkingBearer, newGear) * 100)/100;
		origValue = 1 + Mathf.Round(pData.CriticalDamage(checkingBearer, currGear) * 100)/100;
		diffValue = Mathf.Round((newValue - origValue) * 100)/100;
		text = text + GetColor(origValue, newValue) + " x" + newValue + (newValue != origValue ? " (" + (diffValue > 0 ? "+" : string.Empty) + diffValue + ")" : string.Empty) + "[-]" + "\n";
		
		text = text + "\n";
		
		newValue = Mathf.Round(pData.getMult(MultType.PhysicalArmor, newGear) * 100 - 100);
		origValue = Mathf.Round(pData.getMult(MultType.PhysicalArmor, currGear) * 100 - 100);
		diffValue = Mathf.Round(newValue - origValue);
		text = text + GetColor(origValue, newValue) + " " + newValue + (newValue != origValue ? " (" + (diffValue > 0 ? "+" : string.Empty) + diffValue + ")" : string.Empty) + "[-]" + "\n";
		
		newValue = Mathf.Round(pData.getMult(MultType.MagicalArmor, newGear) * 100 - 100);
		origValue = Mathf.Round(pData.getMult(MultType.MagicalArmor, currGear) * 100 - 100);
		diffValue = Mathf.Round(newValue - origValue);
		text = text + GetColor(origValue, newValue) + " " + newValue + (newValue != origValue ? " (" + (diffValue > 0 ? "+" : string.Empty) + diffValue + ")" : string.Empty) + "[-]" + "\n";
		
		text = text + "\n";
		
		// Health and Ki come from the character, not the gear, so they are never colored. The
		// PlayerNames value is 4 in DLC, otherwise 1 for the bearer and 2 for Ergo.
		text = text + GetColor(0, 0) + " " + Mathf.Floor(pData.GetHealth((PlayerNames)(pData.IsDlc ? 4 : (checkingBearer ? 1 : 2)))/100f) + "\n" +
			GetColor(0, 0) + " " + pData.GetKi(checkingBearer)/100f + "\n";
		
		// Ki regeneration per second is (gear multiplier + buff) times baseKiRegen / 100, raised
		// by 1.1 in DLC; Zeon below is scaled by 0.125 in DLC instead.
		newValue = Mathf.Round((pData.getMult(MultType.KiRegen, newGear) + pData.GetKiRegenBuffFrom(checkingBearer)) * lvlEnemies.baseKiRegen/100 * (pData.IsDlc ? 1.1f : 1f));
		origValue = Mathf.Round((pData.getMult(MultType.KiRegen, currGear) + pData.GetKiRegenBuffFrom(checkingBearer)) * lvlEnemies.baseKiRegen/100 * (pData.IsDlc ? 1.1f : 1f));
		diffValue = Mathf.Round(newValue - origValue);
		text = text + GetColor(origValue, newValue) + " " + newValue + (newValue != origValue ? " (" + (diffValue > 0 ? "+" : string.Empty) + diffValue + ")" : string.Empty) + "[-]" + "/" + TextManager.Translate("sec") + "\n" +

			GetColor(0, 0) + " " + pData.GetZeon(checkingBearer)/100f + "\n";

		newValue = Mathf.Round((pData.getMult(MultType.ZeonRegen, newGear) + pData.GetZeonRegenBuffFrom(checkingBearer)) * lvlEnemies.baseZeonRegen/100 * (pData.IsDlc ? 0.125f : 1f));
		origValue = Mathf.Round((pData.getMult(MultType.ZeonRegen, currGear) + pData.GetZeonRegenBuffFrom(checkingBearer)) * lvlEnemies.baseZeonRegen/100 * (pData.IsDlc ? 0.125f : 1f));
		diffValue = Mathf.Round(newValue - origValue);
		text = text + GetColor(origValue, newValue) + " " + newValue + (newValue != origValue ? " (" + (diffValue > 0 ? "+" : string.Empty) + diffValue + ")" : string.Empty) + "[-]" + "/" + TextManager.Translate("sec") + "\n";
		
		// Specials are compared as lists. One kept in both is black, one only in the current gear
		// is red (lost), and one only in the new gear is green (gained). Each match blanks its
		// entry in newGears, so duplicates pair off one to one.
		specials.text = string.Empty;
		stats.text = text;
		string[] currGears = getSpecials(currGear);
		string[] newGears = getSpecials(newGear);
		
		foreach (string g in currGears) {
			bool found = false;
			for (int i = 0; i < newGears.Length; i++) {
				if (g == newGears[i]) {
					newGears[i] = string.Empty;
					specials.text = specials.text + (!string.IsNullOrEmpty(specials.text) ? string.Empty + '\n' : string.Empty) + GetColor(0, 0) + TextManager.Translate(g) + GetColor(0, 0);
					found = true;
					break;
				}
			}
			if (!found) {
				specials.text = specials.text + (!string.IsNullOrEmpty(specials.text) ? string.Empty + '\n' : string.Empty) + GetColor(1, 0) + TextManager.Translate(g) + GetColor(0, 0);
			}
		}
		
		foreach (string g in newGears) {
			if (!string.IsNullOrEmpty(g)) {
				specials.text = specials.text + (!string.IsNullOrEmpty(specials.text) ? string.Empty + '\n' : string.Empty) + GetColor(0, 1) + TextManager.Translate(g) + GetColor(0, 0);
			}
		}
		
		if (string.IsNullOrEmpty(specials.text)) {
			specials.text = GetColor(0, 0) + TextManager.Translate("None") + GetColor(0, 0);
		}
		
		// Set last so that CheckNewGear knows whether a preview is still on screen.
		comparingItems = comparing;
	}
	
	/// <summary>
	/// Collects the non-empty special text of each gear id; an id for which pData.getGear returns
	/// null adds nothing.
	/// </summary>
	private string[] getSpecials(int[] gearIds) {
		string[] specials = new string[0];
		foreach (int id in gearIds) {
			Gear g = pData.getGear(id);
			string s = g != null ? g.SpecialWithoutNone() : string.Empty;
			if (!string.IsNullOrEmpty(s)) {
				System.Array.Resize(ref specials, specials.Length+1);
				specials[specials.Length-1] = s;
			}
		}
		return specials;
	}
	
	/// <summary>
	/// Switches the stats tab to Ergo (never in DLC). Popup messages stay off during the reload so
	/// the new character's values are not saved as changes, and an open popup is closed first so it
	/// does not keep the other character's list.
	/// </summary>
	private void SelectErgo() {
		if (checkingBearer && !pData.IsDlc) {
			saveValues = false;
			checkingBearer = false;
			Color c = ergoSelect.defaultColor;
			c.a = 1f;
			ergoSelect.defaultColor = c;
			c = bearerSelect.defaultColor;
			c.a = 0.5f;
			bearerSelect.defaultColor = c;
			otherChar.text = TextManager.Translate("Ergo");
			ergoImage.SetActive(true);
			bearerImage.SetActive(false);
			if (UIPopupList.isOpen) {
				UIPopupList.current.CloseSelf();
			}
			UpdateEquiped();
			ShowStats(pData.GetGear(checkingBearer));
			FillSkillList(neutralSkills, neutralPopup, AnimPosition.Neutral);
			FillSkillList(comboSkills, comboPopup, AnimPosition.Combo);
			FillSkillList(airSkills, airPopup, AnimPosition.Air);
			saveValues = true;
		}
	}
	
	/// <summary>
	/// Switches the stats tab to the bearer with the same steps as SelectErgo.
	/// </summary>
	private void SelectBearer() {
		if (!checkingBearer) {
			saveValues = false;
			checkingBearer = true;
			Color c = ergoSelect.defaultColor;
			c.a = 0.5f;
			ergoSelect.defaultColor = c;
			c = bearerSelect.defaultColor;
			c.a = 1f;
			bearerSelect.defaultColor = c;
			otherChar.text = TextManager.Translate("Bearer");
			ergoImage.SetActive(false);
			bearerImage.SetActive(true);
			if (UIPopupList.isOpen) {
				UIPopupList.current.CloseSelf();
			}
			UpdateEquiped();
			ShowStats(pData.GetGear(checkingBearer));
			FillSkillList(neutralSkills, neutralPopup, AnimPosition.Neutral);
			FillSkillList(comboSkills, comboPopup, AnimPosition.Combo);
			FillSkillList(airSkills, airPopup, AnimPosition.Air);
			saveValues = true;
		}
	}
	
	/// <summary>
	/// Records the active tab and dims the other tab buttons to alpha 0.6.
	/// </summary>
	private void SelectMainButton(int index) {
		mainButtonSelected = index;
		for (int i = 0; i < mainButtons.Length; i++) {
			Color c = mainButtons[i].defaultColor;
			c.a = (i == index) ? 1f : 0.6f;
			mainButtons[i].defaultColor = c;
			mainButtons[i].tweenTarget.GetComponent<UISprite>().alpha = (i == index) ? 1f : 0.6f;
		}
	}
	
	/// <summary>
	/// Opens the stats tab on the controlled character. checkingBearer is set to the opposite first
	/// so the guard in SelectErgo or SelectBearer passes and a full refresh runs. Example: playing
	/// as the bearer sets it false, so SelectBearer runs.
	/// </summary>
	private void SelectCurrent() {
		if (!init) {
			InitializeValues();
		}
		SelectMainButton(0);
		checkingBearer = lvlEnemies.PlayerGObj != lvlEnemies.GetBearer();
		if (checkingBearer && !pData.IsDlc) {
			SelectErgo();
		} else {
			SelectBearer();
		}
	}
	
	private void SelectTree() {
		SelectMainButton(1);
	}
	
	/// <summary>
	/// Saves the skill popup choices. It does nothing until setup is done and while saveValues is
	/// off.
	/// </summary>
	public void CheckSkills() {
		if (!canSaveValues || !init) return;
		CheckSkill(neutralSkills, neutralPopup, AnimPosition.Neutral);
		CheckSkill(comboSkills, comboPopup, AnimPosition.Combo);
		CheckSkill(airSkills, airPopup, AnimPosition.Air);
	}
	
	/// <summary>
	/// The origStrings argument is not used; the lookup is done by TextManager.
	/// </summary>
	private string Detranslate(string translated, string[] origStrings) {
		return TextManager.FindTextManager().Detranslate(translated);
	}
	
	/// <summary>
	/// Compares each popup of one slot group with what the animation has assigned and reassigns
	/// where they differ. The popup index is turned back into an untranslated condition through
	/// skillsList, which FillSkillList keeps aligned with the sorted items. Slots are numbered 0 to
	/// 3 for neutral, 4 to 7 for combo and 8 to 11 for air.
	/// </summary>
	private void CheckSkill(string[] skillNames, UIPopupList[] skillLists, AnimPosition animPos) {
		SkillWindow newSkill = null;
		AnimInfo animInfo = null;
		PlayerAnimationController animControl = checkingBearer ? lvlEnemies.GetBearer().GetComponent<PlayerAnimationController>() : lvlEnemies.GetErgo().GetComponent<PlayerAnimationController>();
		foreach (AnimInfo anim in animControl.arrAnimInfo) {
			// Outside DLC the first AnimInfo whose name is in the group's list hosts the slots; in
			// DLC the first one with that anim position does.
			if ((pData.IsDlc?anim.animPos == animPos:NameInArray(skillNames, anim.name))) {
				animInfo = anim;
				break;
			}
		}
		if (animInfo != null) {
			for (int i = 0; i < skillLists.Length; i++) {
				string currString = skillsList[(int)animPos-1][skillLists[i].index];
				if (animInfo.assignedSkills[i] == null || currString != animInfo.assignedSkills[i].condition) {
					// GetSkillWindow returns null for "None" or an unknown condition, and that
					// null is what gets assigned.
					newSkill = GetSkillWindow(currString, pData.IsDlc ? animControl.GetAllowedSkill(animPos) : animInfo.allowedSkills);
					animControl.AssignSkill(skillNames, newSkill, i, (animPos == AnimPosition.Neutral) ? 0 : (animPos == AnimPosition.Combo) ? 4 : 8, animPos);
					// A neutral skill is also copied into the matching combo slot when that slot
					// is empty. Example: neutral slot 1 set while skill 5 is empty also sets combo
					// slot 1 and its popup.
					if (animPos == AnimPosition.Neutral && newSkill != null && string.IsNullOrEmpty(pData.getSkill(i+4, checkingBearer))) {
						animControl.AssignSkill(comboSkills, newSkill, i, 4, animPos);
						comboPopup[i].value = skillLists[i].value;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the first allowed skill whose condition matches, or null.
	/// </summary>
	private SkillWindow GetSkillWindow(string conditionName, SkillWindow[] allowedSkills) {
		foreach (SkillWindow skill in allowedSkills) {
			if (skill.condition == conditionName) {
				return skill;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Rebuilds one group's four popups from the skills the current character has unlocked, and
	/// preselects what each slot has assigned. Items are then sorted by translated text, "None" is
	/// put first, and skillsList is reordered to match so popup indexes map to untranslated
	/// conditions.
	/// </summary>
	private void FillSkillList(string[] skillNames, UIPopupList[] skillLists, AnimPosition animPos) {
		foreach(UIPopupList skillList in skillLists) {
			skillList.items.Clear();
			skillList.defaultValue = skillList.value = TextManager.Translate("None");
			skillList.transform.Find("Label").GetComponent<UILabel>().text = skillList.value;
		}
		skillsList[(int)animPos-1].Clear();
		PlayerAnimationController animControl = checkingBearer ? lvlEnemies.GetBearer().GetComponent<PlayerAnimationController>() : lvlEnemies.GetErgo().GetComponent<PlayerAnimationController>();
		foreach (AnimInfo anim in animControl.arrAnimInfo) {
			if (!pData.IsDlc && NameInArray(skillNames, anim.name)) {
				foreach(SkillWindow skill in anim.allowedSkills) {
					if (NameInArray(pData.GetUnlockedSkills(checkingBearer), skill.condition)) {
						for (int i = 0; i < skillLists.Length; i++) {
							// A skill is added to all four popups the first time it is met; the
							// Contains check skips it when several AnimInfos allow the same skill.
							if (!skillLists[i].items.Contains(TextManager.Translate(skill.condition))) {
								skillLists[i].items.Add(TextManager.Translate(skill.condition));
								if(!skillsList[(int)animPos-1].Contains(skill.condition)) {
									skillsList[(int)animPos-1].Add(skill.condition);
								}
								if(anim.assignedSkills[i] != null && anim.assignedSkills[i].condition == skill.condition) {
									skillLists[i].defaultValue = skillLists[i].value = TextManager.Translate(skill.condition);
									skillLists[i].transform.Find("Label").GetComponent<UILabel>().text = skillLists[i].value;
								}
							}
						}
					}
				}
			} else if (pData.IsDlc && animPos == anim.animPos) {
				foreach (SkillWindow skill in animControl.GetAllowedSkill(animPos)) {
					if (NameInArray(pData.GetUnlockedSkills(checkingBearer), skill.condition)) {
						for (int i = 0; i < skillLists.Length; i++) {
							if (!skillLists[i].items.Contains(TextManager.Translate(skill.condition))) {
								skillLists[i].items.Add(TextManager.Translate(skill.condition));
								if(!skillsList[(int)animPos-1].Contains(skill.condition)) {
									skillsList[(int)animPos-1].Add(skill.condition);
								}
								if(anim.assignedSkills[i] != null && anim.assignedSkills[i].condition == skill.condition) {
									skillLists[i].defaultValue = skillLists[i].value = TextManager.Translate(skill.condition);
									skillLists[i].transform.Find("Label").GetComponent<UILabel>().text = skillLists[i].value;
								}
							}
						}
					}
				}
			}
		}
		foreach(UIPopupList skillList in skillLists) {
			skillList.items.Sort();
			skillList.items.Insert(0, TextManager.Translate("None"));
		}
		// skillsList gets its "None" entry at 0 to match the popups, and the reorder below starts
		// at 1.
		skillsList[(int)animPos-1].Insert(0, "None");
		CopyUntranslatedSortingListOrder(skillsList[(int)animPos-1], skillLists[0].items);
	}
	
	/// <summary>
	/// Reorders the untranslated list so that entry i translates to translatedList[i]. It swaps the
	/// entry at i into the position of its translation until position i holds the right one.
	/// Example: [None, b, a] against sorted [None, A, B] swaps b to index 2, giving [None, a, b].
	/// </summary>
	private void CopyUntranslatedSortingListOrder(List<string> untranslatedList, List<string> translatedList) {
		for (int i = 1; i < translatedList.Count; i++) {
			int inSorted;
			do {
				inSorted = translatedList.LastIndexOf(TextManager.Translate(untranslatedList[i]));
				if (inSorted != i) {
					string aux = untranslatedList[i];
					untranslatedList[i] = untranslatedList[inSorted];
					untranslatedList[inSorted] = aux;
				}
			} while(inSorted != i);
		}
	}
	
	/// <summary>
	/// The FillWith* wrappers let each category button fill the list with a single argument-free
	/// call.
	/// </summary>
	private void FillWithWeapons() {
		FillWith(GearType.Weapon);
	}
	
	private void FillWithArtifacts() {
		FillWith(GearType.Artifact);
	}
	
	private void FillWithConsumables() {
		FillWith(GearType.Consumable);
	}
	
	private void FillWithOthers() {
		FillWith(GearType.Other);
	}
	
	private void FillWithAll() {
		FillWith(GearType.All);
	}
	
	/// <summary>
	/// When false, Update ignores shoulder-button tab cycling and trigger character switching.
	/// Tutorials, confirmations, consumable assignment and map moving clear it.
	/// </summary>
	private bool rlNavAvailable = true;
	
	/// <summary>
	/// Opens the inventory tab with the confirmation dialog closed. The category shown is
	/// consumables in the consumable tutorial, the type of the pending LastItem when there is one,
	/// and otherwise all items.
	/// </summary>
	private void FillInventoryList() {
		SelectMainButton(2);
		itemName.transform.localScale = Vector3.one * 0.001427f;
		gearTypeNavigation.Reset();
		gearTypeNavigation.enabled = true;
		ConfirmHover();
		gearConfirmation = null;
		confirm.transform.parent.gameObject.SetActive(false);
		confirm.gameObject.SetActive(false);
		cancel.gameObject.SetActive(false);
		if (lvlEnemies != null && (lvlEnemies.LastItem != -1 || lvlEnemies.tutorial == 2 || lvlEnemies.tutorial == 1 || lvlEnemies.tutorial == 4)) {
			if (lvlEnemies.tutorial == 2) {
				FillWith(GearType.Consumable);
			} else if (lvlEnemies.tutorial == 1 || lvlEnemies.tutorial == 4) {
				FillWith(GetGear(lvlEnemies.LastItem).gearType);
			} else {
				FillWith(GetGear(lvlEnemies.LastItem).gearType);
			}
		} else {
			FillWith(GearType.All);
		}
	}
	
	/// <summary>
	/// Fills the inventory list with owned items of one type. It reuses the existing row objects,
	/// creates more from the itemRef and amountRef templates when needed and hides the leftovers,
	/// then selects a row and links rows for keyboard and pad navigation.
	/// </summary>
	private void FillWith(GearType gType) {
		if (itemHoverSound != null) {
			NGUITools.PlaySound(itemHoverSound);
		}
		scrollItems.value = 0;
		itemDescription.text = string.Empty;
		itemName.text = string.Empty;
		generalItemDesc.text = string.Empty;
		switch (gType) {
		case GearType.Weapon : gearType.text = TextManager.Translate("Weapons"); break;
		case GearType.Artifact : gearType.text = TextManager.Translate("Artifacts"); break;
		case GearType.Consumable : gearType.text = TextManager.Translate("Consumables"); break;
		case GearType.Other : gearType.text = TextManager.Translate("Others"); break;
		default : gearType.text = TextManager.Translate("All"); break;
		}
		
		weaponStats[0].transform.parent.gameObject.SetActive(false);
		artifactStats[0].transform.parent.gameObject.SetActive(false);
		
		// Gathers every child except the template, in child order. Once itemRef is stored at index
		// i, passed shifts later children down one so the next child overwrites it. Example:
		// children [r0, itemRef, r1] give [r0, r1].
		int childCount = tableItems.transform.childCount;
		GameObject[] prefabObjects = new GameObject[childCount-1];
		bool passed = false;
		for (int i = 0; i < childCount; i++) {
			if (prefabObjects.Length > i || (prefabObjects.Length >= i && passed)) {
				prefabObjects[passed ? i-1:i] = tableItems.transform.GetChild(i).gameObject;
				if (!passed && prefabObjects[i] == itemRef) {
					passed = true;
				}
			}
		}
		inventoryLabels = new UILabel[0];
		inventoryIDs = new int[0];
		
		childCount = tableAmounts.transform.childCount;
		GameObject[] amountObjects = new GameObject[childCount-1];
		passed = false;
		for (int i = 0; i < childCount; i++) {
			if (amountObjects.Length > i || (amountObjects.Length >= i && passed)) {
				amountObjects[passed ? i-1:i] = tableAmounts.transform.GetChild(i).gameObject;
				if (!passed && amountObjects[i] == amountRef) {
					passed = true;
				}
			}
		}
		amountLabels = new UILabel[0];
		
		// Templates are activated while copies are made so new copies start active, then hidden
		// again after the loop.
		itemRef.SetActive(true);
		amountRef.SetActive(true);
		int index = 0;
		
		// Each row sits itemDistance above the previous one. Example: row 2 with itemDistance 55
		// is placed 110 units above the template position.
		foreach(int i in pData.CheckInventory()) {
			Gear g = pData.allGear[i];
			if (g.amount > 0) {
				if (gType == GearType.All || g.gearType == gType) {
					System.Array.Resize(ref inventoryLabels, inventoryLabels.Length+1);
					System.Array.Resize(ref inventoryIDs, inventoryLabels.Length);
					int idx = inventoryLabels.Length-1;
					string namePrefab = TextManager.Translate(g.name);
					GameObject newObj = prefabObjects.Length > index ? prefabObjects[index] : null;
					
					if (newObj == null) {
						newObj = Instantiate(itemRef) as GameObject;
					} else if (!newObj.activeSelf) {
						newObj.SetActive(true); 
					}
					
					newObj.transform.parent = tableItems.transform;
					newObj.transform.localScale = itemRef.transform.localScale;
					newObj.transform.localPosition = itemRefPos + Vector3.up * itemDistance * idx;
					newObj.transform.localRotation = itemRef.transform.localRotation;
					newObj.name = namePrefab;
					inventoryLabels[idx] = newObj.GetComponentInChildren<UILabel>();
					inventoryLabels[idx].text = Gear.GetItemIcon(g.gearType) + TextManager.Translate(g.name);
					inventoryIDs[idx] = g.id;
					
					System.Array.Resize(ref amountLabels, amountLabels.Length+1);
					
					newObj = amountObjects.Length > index ? amountObjects[index] : null;
					if (newObj == null) {
						newObj = Instantiate(amountRef) as GameObject;
					} else if (!newObj.activeSelf) {
						newObj.SetActive(true); 
					}
					
					// Shows or hides the row's equipped marker.
					CheckEquiped(newObj.GetComponent<ChildManager>(), g);
					
					newObj.transform.parent = tableAmounts.transform;
					newObj.transform.localScale = amountRef.transform.localScale;
					newObj.transform.localPosition = amountRefPos + Vector3.up * itemDistance * idx;
					newObj.transform.localRotation = amountRef.transform.localRotation;
					newObj.name = namePrefab;
					amountLabels[idx] = newObj.GetComponentInChildren<UILabel>();
					amountLabels[idx].text = "x" + g.amount;
					
					index++;
				}
			}
		}
		
		// Rows beyond the new item count are hidden, not destroyed, so the next fill can reuse
		// them.
		for (int i = index; i < prefabObjects.Length; i++) {
			if (prefabObjects[i] != null) {
				prefabObjects[i].SetActive(false);
			}
			if (amountObjects[i] != null) {
				amountObjects[i].SetActive(false);
			}
		}
		itemName.gameObject.SetActive(inventoryLabels.Length > 0);
		generalItemDesc.gameObject.SetActive(inventoryLabels.Length > 0);
		
		itemRef.SetActive(false);
		amountRef.SetActive(false);
		
		tableItems.Reposition();
		tableAmounts.Reposition();
		
		// Focuses the first row, or the row for lvlEnemies.LastItem when one is pending. Up and
		// down navigation wraps around, so up on the first row goes to the last.
		int firstIndx = -1;
		List<Transform> items = tableItems.GetChildList();
		for (int i = 0; i < items.Count; i++) {
			UIButtonKeys itemButton = items[i].GetComponent<UIButtonKeys>();
			if (firstIndx < 0 && (lvlEnemies.LastItem == -1 || lvlEnemies.LastItem == GetInventoryID(items[i].GetComponentInChildren<UILabel>().transform))) {
				firstIndx = i;
				itemButton.startsSelected = true;
				itemButton.SelectNow();
				ItemDesc(i, items[i].GetComponentInChildren<UILabel>());
			}
			itemButton.selectOnUp = (i > 0) ? items[i-1].GetComponent<UIButtonKeys>() : items[items.Count-1].GetComponent<UIButtonKeys>();
			itemButton.selectOnDown = (i < items.Count - 1) ? items[i+1].GetComponent<UIButtonKeys>() : items[0].GetComponent<UIButtonKeys>();
			itemButton.enabled = true;
		}
		
		// The pending item is cleared once shown, except in the equip tutorials, which still read
		// it to decide completion.
		if (lvlEnemies.LastItem != -1 && lvlEnemies.tutorial != 1 && lvlEnemies.tutorial != 4) {
			lvlEnemies.LastItem = -1;
		}
	}
	
	/// <summary>
	/// Finds the gear id of the row whose label has this transform; -1 when none.
	/// </summary>
	private int GetInventoryID(Transform fromHere) {
		for (int i = 0; i < inventoryLabels.Length; i++) {
			if (inventoryLabels[i] != null && inventoryLabels[i].transform == fromHere) {
				return inventoryIDs[i];
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Acts on the hovered row when E or Y is pressed. A consumable opens the quick slot overlay. A
	/// weapon or artifact opens the stats tab with the first empty matching slot focused. Example:
	/// weapon slot 0 filled and slot 1 empty gives firstStatButton 2, so weapon2 gets focus.
	/// </summary>
	private void EquipItem(GameObject getLabelFromHere) {
		if (getLabelFromHere != null && getLabelFromHere.GetComponent<Collider>().enabled && getLabelFromHere.GetComponentInChildren<UILabel>() != null) {
			UILabel itemLabel = getLabelFromHere.GetComponentInChildren<UILabel>();
			string gearName = itemLabel.text;
			int idx = -1;
			for (int i = 0; i < inventoryLabels.Length; i++) {
				if (inventoryLabels[i] == itemLabel) {
					idx = i;
					break;
				}
			}
			
			Gear newGear = pData.getGear(idx > -1 ? GetInventoryID(itemLabel.transform) : -1);
			if (newGear == null) {
				return;
			}
			if (newGear.gearType == GearType.Consumable) {
				assigningConsumable = newGear.id;
				levelUpTutorial.transform.parent.gameObject.SetActive(false);
				ShowConsumableTexts();
				ConsumableButtons(true);
			} else if (newGear.gearType == GearType.Weapon) {
				if (pData.GetGear(checkingBearer)[0] == -1 || pData.IsDlc) {
					firstStatButton = 1;
				} else if (pData.GetGear(checkingBearer)[1] == -1) {
					firstStatButton = 2;
				} else {
					firstStatButton = 1;
				}
				GoToStats();
			} else if (newGear.gearType == GearType.Artifact) {
				if (pData.GetGear(checkingBearer)[2] == -1) {
					firstStatButton = 3;
				} else if (pData.GetGear(checkingBearer)[3] == -1) {
					firstStatButton = 4;
				} else if (artifact3 != null && pData.GetGear(checkingBearer)[4] == -1) {
					firstStatButton = 5;
				} else {
					firstStatButton = 3;
				}
				GoToStats();
			}
		}
	}
	
	/// <summary>
	/// Popup that SelectFirstStatButton focuses: 1 and 2 are the weapons, 3 to 5 the artifacts. It
	/// is reset to 1 after use.
	/// </summary>
	private int firstStatButton = 1;
	
	/// <summary>
	/// Assigning the consumable already in the slot clears the slot (a toggle). Otherwise the slot
	/// takes it and every other slot holding it is cleared, so a consumable sits in at most one
	/// slot. The overlay closes 0.5 s of real time later through Update. The tutorial completes
	/// only when the slot ends up filled.
	/// </summary>
	private void ConfirmConsumableEquip(int slot) {
		if (pData.assignedConsumable[slot] != assigningConsumable) {
			pData.assignedConsumable[slot] = assigningConsumable;
			for (int i = 0; i < pData.assignedConsumable.Length; i++) {
				if (i != slot && pData.assignedConsumable[i] == assigningConsumable) {
					pData.assignedConsumable[i] = -1;
				}
			}
		} else {
			pData.assignedConsumable[slot] = -1;
		}
		for (int i = 0; i < amountLabels.Length; i++) {
			CheckEquiped(amountLabels[i].transform.parent.GetComponent<ChildManager>(), pData.getGear(inventoryIDs[i]));
		}
		closeConsumableEquipAt = Time.realtimeSinceStartup + 0.5f;
		if (lvlEnemies.tutorial == 2 && pData.assignedConsumable[slot] != -1) {
			CompleteTutorial();
		}
	}
	
	/// <summary>
	/// Releases the input block set by ShowConsumableTexts and resets the assignment state. During
	/// the consumable tutorial it shows the instruction panel again and keeps Esc disabled.
	/// </summary>
	private void CloseConsumableEquip() {
		UICamera.blockControl = false;
		assigningConsumable = -1;
		consumableSlotSelect = -1;
		ConsumableButtons(false);
		if (lvlEnemies.tutorial != 2) {
			backButton.EnableEsc();
		} else {
			backButton.DisableEsc();
			levelUpTutorial.transform.parent.gameObject.SetActive(true);
		}
		closeConsumableEquipAt = 0;
	}
	
	/// <summary>
	/// Turns inventory rows on or off while a dialog or overlay is open; rows are left alone during
	/// the consumable tutorial.
	/// </summary>
	private void BlockConsumables(bool block) {
		if (lvlEnemies.tutorial != 2) {
			foreach(UILabel lbl in inventoryLabels) {
				Transform item = lbl.transform.parent;
				item.GetComponent<Collider>().enabled = !block;
				item.GetComponent<UIButtonKeys>().enabled = !block;
			}
		}
	}
	
	/// <summary>
	/// Shows the quick slot overlay. Outside the consumable tutorial it also freezes tab cycling,
	/// category switching and the rows while the overlay is open.
	/// </summary>
	private void ConsumableButtons(bool enabled) {
		consumablesButtons.SetActive(enabled);
		
		if (lvlEnemies.tutorial != 2) {
			rlNavAvailable = !enabled;
			gearTypeNavigation.enabled = !enabled;
			BlockConsumables(enabled);
		}
	}
	
	/// <summary>
	/// Consumables are marked when assigned to any quick slot, and weapons and artifacts when
	/// either character has them equipped.
	/// </summary>
	private void CheckEquiped(ChildManager cMgr, Gear g) {
		if (g.gearType == GearType.Consumable) {
			bool use = false;
			foreach(int id in pData.assignedConsumable) {
				if (g.id == id) {
					use = true;
					break;
				}
			}
			if (use) {
				cMgr.ActivateChildren();
			} else {
				cMgr.DeactivateChildren();
			}
		} else if (g.gearType == GearType.Artifact || g.gearType == GearType.Weapon) {
			cMgr.DeactivateChildren();
			foreach(int id in pData.GetGear(true)) {
				if (id == g.id) {
					cMgr.ActivateChildren();
					break;
				}
			}
			foreach(int id in pData.GetGear(false)) {
				if (id == g.id) {
					cMgr.ActivateChildren();
					break;
				}
			}
		} else {
			cMgr.DeactivateChildren();
		}
	}
	
	private bool NameInArray(string[] availableSkills, string newSkill) {
		foreach (string skill in availableSkills) {
			if (skill == newSkill) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// CancelHover and ConfirmHover swap highlight colors between the two buttons of the item-use
	/// dialog.
	/// </summary>
	private void CancelHover() {
		hoverCancel.color = Color.white;
		hoverConfirm.color = Color.black;
		confirm.color = Color.grey;
		cancel.color = Color.white;
	}
	private void ConfirmHover() {
		hoverCancel.color = Color.black;
		hoverConfirm.color = Color.white;
		confirm.color = Color.white;
		cancel.color = Color.grey;
	}
	
	/// <summary>
	/// Shows the description of a hovered row unless a use confirmation is open. The row index
	/// comes from the row's position among tableItems' children.
	/// </summary>
	private void ShowItemDesc(UnityEngine.Object getLabelFromHere) {
		if (gearConfirmation == null && getLabelFromHere != null) {
			UILabel itemLabel = ((GameObject)getLabelFromHere).GetComponent<UILabel>();
			int idx = -1;
			List<Transform> children = tableItems.GetChildList();
			for (int i = 0; i < children.Count; i++) {
				if (children[i] == itemLabel.transform.parent) {
					idx = i;
					break;
				}
			}
			ItemDesc(idx, itemLabel);
		}
	}
	
	/// <summary>
	/// Fills the description and stat panels for one row and scrolls to keep it visible. Weapon
	/// stats are percent over base. Example: physicDamage 1.2 shows 20. Armor is shown as
	/// value*100, so 0.15 shows 15.
	/// </summary>
	private void ItemDesc(int indx, UILabel gearName) {
		if (indx >= inventoryIDs.Length) {
			return;
		}
		Gear newGear = pData.getGear(indx > -1 ? GetInventoryID(gearName.transform) : -1);
		if (newGear == null) {
			return;
		}
		if (itemHoverSound != null) {
			NGUITools.PlaySound(itemHoverSound);
		}
		
		itemDescription.text = TextManager.Translate(newGear.description);
		generalItemDesc.text = TextManager.Translate(newGear.description);
		weaponStats[0].transform.parent.gameObject.SetActive(newGear.gearType == GearType.Weapon);
		weaponStats[0].text = string.Empty + Mathf.Round(newGear.physicDamage * 100 - 100);
		weaponStats[1].text = string.Empty + Mathf.Round(newGear.magicDamage * 100 - 100);
		weaponStats[2].text = Mathf.Round(newGear.critical*100 - 100) + "%";
		weaponStats[3].text = Mathf.Round(newGear.criticalDmg*100 - 100) + "%";
		weaponStats[4].text = TextManager.Translate(newGear.SpecialText());
		
		artifactStats[0].transform.parent.gameObject.SetActive(newGear.gearType == GearType.Artifact);
		artifactStats[0].text = string.Empty + Mathf.Round(newGear.pArmor*100);
		artifactStats[1].text = string.Empty + Mathf.Round(newGear.mArmor*100);
		artifactStats[2].text = TextManager.Translate(newGear.SpecialText());
		
		itemName.text = gearName.text;
		if (indx > -1) {
			scrollItems.value = CalculateScroll(indx);
		}
	}
	
	/// <summary>
	/// Scroll value that keeps row i visible with 16 rows on screen. topScroll would put row i at
	/// the top and bottomScroll at the bottom, and the current value is kept when it already lies
	/// between them. Example: 26 rows and i 20 give bottom 0.5, so 0.3 becomes 0.5. barSize of 0 or
	/// at least 1 means no scrolling, so it returns 0.
	/// </summary>
	private float CalculateScroll(int i) {
		float visibleItems = 16;
		float topScroll = itemDistance * i / (itemDistance * (inventoryLabels.Length - visibleItems));
		float bottomScroll = Mathf.Min(itemDistance * (i - visibleItems+1) / (itemDistance * (inventoryLabels.Length - visibleItems)), 1f);
		if (scrollItems.barSize >= 1 || scrollItems.barSize == 0) {
			return 0;
		} else if (scrollItems.value <= topScroll && scrollItems.value >= bottomScroll) {
			return scrollItems.value;
		} else if (scrollItems.value < bottomScroll) {
			return bottomScroll;
		} else if (scrollItems.value > topScroll) {
			return topScroll;
		}
		return 0;
	}
	
	/// <summary>
	/// Same rule for the map list with 20 visible buttons; the count used is the number of active
	/// buttons.
	/// </summary>
	private float CalculateMapScroll(int i) {
		float visibleItems = 20;
		if (activeMaps <= visibleItems) {
			return 0;
		}
		
		List<Transform> buttons = mapGrid.GetChildList();
		int currPos = 0;
		int index = 0;
		for (int j = 0; j < buttons.Count; j++) {
			if (buttons[j] == mapButtons[i].transform) {
				index = j;
			}
			if (buttons[j].gameObject.activeSelf) {
				currPos++;
			}
		}
		
		float topScroll = index / (currPos - visibleItems);
		float bottomScroll = Mathf.Min((index - visibleItems + 1) / (currPos - visibleItems), 1f);
		if (mapScroll.barSize >= 1 || mapScroll.barSize == 0) {
			return 0;
		} else if (mapScroll.value <= topScroll && mapScroll.value >= bottomScroll) {
			return mapScroll.value;
		} else if (mapScroll.value < bottomScroll) {
			return bottomScroll;
		} else if (mapScroll.value > topScroll) {
			return topScroll;
		}
		return 0;
	}
	
	/// <summary>
	/// Opens the use dialog for a consumable (never during the consumable tutorial). Setting
	/// gearConfirmation makes ShowItemDesc ignore hovers until the dialog closes.
	/// </summary>
	private void ShowItemUseConfirm(UnityEngine.Object getLabelFromHere) {
		if (getLabelFromHere != null && lvlEnemies.tutorial != 2) {
			gearTypeNavigation.enabled = false;
			UILabel itemLabel = ((GameObject)getLabelFromHere).GetComponent<UILabel>();
			int idx = -1;
			for (int i = 0; i < inventoryLabels.Length; i++) {
				if (inventoryLabels[i] == itemLabel) {
					idx = i;
					break;
				}
			}
			string gearName = itemLabel.text;
			
			Gear newGear = pData.getGear(idx > -1 ? GetInventoryID(itemLabel.transform) : -1);
			if (newGear.gearType == GearType.Consumable) {
				gearConfirmation = newGear;
				confirm.transform.parent.gameObject.SetActive(true);
				confirm.gameObject.SetActive(true);
				cancel.gameObject.SetActive(true);
				BlockConsumables(true);
				itemDescription.text = TextManager.Translate("Do you want to use [item]?").Replace("[item]", TextManager.Translate(newGear.name));
			}
		}
	}
	
	/// <summary>
	/// Closes the use dialog and refocuses the confirmed item's row; it reads gearConfirmation, so
	/// it must run before that is cleared.
	/// </summary>
	private void CancelItemUse() {
		BlockConsumables(false);
		for (int i = 0; i < inventoryLabels.Length; i++) {
			if (inventoryIDs[i] == gearConfirmation.id) {
				inventoryLabels[i].transform.parent.GetComponent<UIButtonKeys>().SelectNow();
			}
		}
		gearConfirmation = null;
		confirm.transform.parent.gameObject.SetActive(false);
		confirm.gameObject.SetActive(false);
		cancel.gameObject.SetActive(false);
		backButton.EnableEsc();
		gearTypeNavigation.enabled = true;
	}
	
	/// <summary>
	/// Uses the item. If copies remain, or the item is not destroyed on use, the count is updated.
	/// Otherwise the row is removed: each later row's text, id and name shift up one, the last
	/// row's objects are destroyed and the arrays shrink. Example: rows [A, B, C] with B used up
	/// become [A, C].
	/// </summary>
	private void ConfirmItemUse() {
		pData.UseConsumable(gearConfirmation);
		bool found = false, amountFound = false;
		UIButtonKeys physUp = null, physDown = null; string selectedName = string.Empty;
		for (int i = 0; i < inventoryLabels.Length; i++) {
			if (!found && inventoryIDs[i] == gearConfirmation.id){
				if (gearConfirmation.amount > 0 || !gearConfirmation.destroyedOnConsume) {
					amountLabels[i].text = "x" + gearConfirmation.amount;
					inventoryLabels[i].transform.parent.GetComponent<UIButtonKeys>().SelectNow();
					amountFound = true;
				} else {
					found = true;
					UIButtonKeys item = inventoryLabels[i].transform.parent.GetComponent<UIButtonKeys>();
					selectedName = item.name;
					physUp = item.selectOnUp;
					physDown = item.selectOnDown;
				}
			}
			if (found) {
				if (i+1 < inventoryLabels.Length) {
					GameObject obj = amountLabels[i].transform.parent.gameObject;
					string swapName = inventoryLabels[i+1].transform.parent.gameObject.name;
					inventoryLabels[i].transform.parent.gameObject.name = swapName;
					obj.name = swapName;
					inventoryLabels[i].text = inventoryLabels[i+1].text;
					inventoryIDs[i] = inventoryIDs[i+1];
					amountLabels[i].text = amountLabels[i+1].text;
				} else {
					if (inventoryLabels.Length > i && inventoryLabels[i] != null) {
						DestroyImmediate(inventoryLabels[i].transform.parent.gameObject);
					}
					if (amountLabels.Length > i && amountLabels[i] != null) {
						DestroyImmediate(amountLabels[i].transform.parent.gameObject);
					}
					int size = (inventoryLabels.Length > i) ? inventoryLabels.Length-1:inventoryLabels.Length;
					System.Array.Resize(ref inventoryLabels, size);
					System.Array.Resize(ref inventoryIDs, size);
					System.Array.Resize(ref amountLabels, size);
					itemName.gameObject.SetActive(inventoryLabels.Length > 0);
					generalItemDesc.gameObject.SetActive(inventoryLabels.Length > 0);
				}
			}
		}
		tableItems.Reposition();
		tableAmounts.Reposition();
		List<Transform> items = tableItems.GetChildList();
		for (int i = 0; i < items.Count; i++) {
			UIButtonKeys itemButton = items[i].GetComponent<UIButtonKeys>();
			
			// After a removal, focus goes to the first row whose name sorts after the removed
			// item's name, or to the last row.
			if (!amountFound) {
				if (itemButton.name.CompareTo(selectedName) > 0 || i == items.Count-1) {
					amountFound = true;
					itemButton.SelectNow();
					ItemDesc(i, items[i].GetComponentInChildren<UILabel>());
				}
			}
			
			itemButton.selectOnUp = (i > 0) ? items[i-1].GetComponent<UIButtonKeys>() : items[items.Count-1].GetComponent<UIButtonKeys>();
			if (itemButton.selectOnUp == null) {
				itemButton.selectOnUp = physUp;
			}
			itemButton.selectOnDown = (i < items.Count - 1) ? items[i+1].GetComponent<UIButtonKeys>() : items[0].GetComponent<UIButtonKeys>();
			if (itemButton.selectOnDown == null) {
				itemButton.selectOnDown = physDown;
			}
			itemButton.enabled = true;
		}
		
		for (int i = 0; i < inventoryLabels.Length; i++) {
			CheckEquiped(amountLabels[i].transform.parent.GetComponent<ChildManager>(), pData.getGear(inventoryIDs[i]));
		}
		// Read before CancelItemUse clears gearConfirmation; a consumeSpecial of 0 closes the menu
		// after use.
		bool goBack = gearConfirmation.consumeSpecial == 0;
		CancelItemUse();
		if (goBack) {
			backButton.GoBack();
		}
	}
	
	/// <summary>
	/// When a tab button holds the hover, clears it and re-runs OnEnable on active startsSelected
	/// buttons so focus is placed again.
	/// </summary>
	public void ResetSelected() {
		foreach(UIButtonColor main in mainButtons) {
			if (UICamera.hoveredObject == main.gameObject) {
				UICamera.hoveredObject = null;
				UIButtonKeys[] allButtons = (UIButtonKeys[])FindObjectsOfType(typeof(UIButtonKeys));
				foreach (UIButtonKeys item in allButtons) {
					if (item.startsSelected && item.enabled && item.gameObject.activeInHierarchy) {
						item.OnEnable();
					}
				}
				break;
			}
		}
	}
	
	public void UICameraForceNext() {
		UICamera.autoSelectNext = true;
	}
	
	/// <summary>
	/// Switches the memories page. It closes open entries and refreshes every list, then shows only
	/// the page of pressedButton; null hides them all. A real press also clears lastOptionSelected
	/// so the page's first unlocked entry becomes the focus target.
	/// </summary>
	private void selectMemory(GameObject pressedButton) {
		CloseDiaryContent();
		allOptions();
		if (pressedButton != null) {
			lastOptionSelected = -1;
		}
		for (int i = 0; i < memoriesButtons.Length; i++) {
			if (memoriesButtons[i] != null) {
				UIButton m = memoriesButtons[i];
				bool active = m.gameObject == pressedButton;
				Color c = m.defaultColor;
				c.a = active ? 1f : 0f;
				m.defaultColor = c;
				m.UpdateColor(false);
				memoriesContent[i].SetActive(active);
			}
		}
	}
	
	/// <summary>
	/// Entry to refocus when returning to a memories list; -1 lets the next *Options pass pick the
	/// first unlocked entry. One value is shared by all lists.
	/// </summary>
	private int lastOptionSelected = -1;
	
	/// <summary>
	/// Builds the diary list. Switch value above 1 means unlocked (or cheats) and above 2 means
	/// read. Consecutive entries with the same title get Roman numerals. Example: titles A, A, B
	/// give "A I", "A II", "B I". The numeral array stops at ten.
	/// </summary>
	private void diaryOptions() {
		string des = string.Empty;
		string previousTitle = string.Empty;
		int num = 0;
		string[] numb = new string[] {"I","II","III","IV","V","VI","VII","VIII","IX","X"};
		for (int i = 0; i < diaryEntrySwitchs.Length; i++) {
			E_PSwitchs sw = diaryEntrySwitchs[i];
			bool activeDiary = pData.Switchs.GreaterThan(sw, 1) || pData.cheatsActive;
			if (activeDiary && lastOptionSelected == -1) {
				lastOptionSelected = i;
			}
			diaryButtons[i].SetActive(activeDiary);
			bool readed = pData.Switchs.GreaterThan(sw, 2);
			diaryButtons[i].transform.Find("Readed").gameObject.SetActive(readed);
			diaryButtons[i].transform.Find("NEW").gameObject.SetActive(!readed && activeDiary);
			
			string newDesc = GetDiaryTitle(i, true);
			
			if (newDesc != previousTitle) {
				num = 0;
			} else {
				num++;
			}
			
			des = des + (activeDiary ? "[000000]" : "[848484]") + TextManager.Translate(GetDiaryTitle(i, activeDiary)) + (activeDiary ? " " + numb[num] : string.Empty) + (i != diaryEntrySwitchs.Length - 1 ? string.Empty + '\n' : string.Empty);
			previousTitle = newDesc;
		}
		diaryTitles.text = des;
	}
	
	/// <summary>
	/// Gaia list with the same unlock and read rules as the diary, without numbering.
	/// </summary>
	private void gaiaOptions() {
		string des = string.Empty;
		for (int i = 0; i < gaiaEntrySwitchs.Length; i++) {
			E_PSwitchs sw = gaiaEntrySwitchs[i];
			bool activeGaia = pData.Switchs.GreaterThan(sw, 1) || pData.cheatsActive;
			if (activeGaia && lastOptionSelected == -1) {
				lastOptionSelected = i;
			}
			gaiaButtons[i].SetActive(activeGaia);
			bool readed = pData.Switchs.GreaterThan(sw, 2);
			gaiaButtons[i].transform.Find("Readed").gameObject.SetActive(readed);
			gaiaButtons[i].transform.Find("NEW").gameObject.SetActive(!readed && activeGaia);
			des = des + (activeGaia ? "[000000]" : "[848484]") + TextManager.Translate(GetGaiaTitle(i, activeGaia)) + (i != gaiaEntrySwitchs.Length - 1 ? string.Empty + '\n' : string.Empty);
		}
		gaiaTitles.text = des;
	}
	
	/// <summary>
	/// A messenger owns six switches starting at i*6, of which the first maxChapters are checked (3
	/// for the first DLC messenger, otherwise 5). Example: messenger 2 outside DLC checks switches
	/// 12 to 16. It is marked read when all are read and NEW when any unlocked one is unread.
	/// </summary>
	private void messengerOptions() {
		messengerNames.text = string.Empty;
		for (int i = 0; i < messengerButtons.Length; i++) {
			bool finishedMessenger = true;
			bool activeMessenger = pData.cheatsActive;
			bool chapterForFirstTime = false;
			int maxChapters = pData.IsDlc && i == 0 ? 3 : 5;
			for (int j = i*6; j < i*6 + maxChapters; j++) {
				E_PSwitchs sw = messengerSwitchs[j];
				bool readed = pData.Switchs.GreaterThan(sw, 2);
				bool activeChapter = pData.Switchs.GreaterThan(sw, 1);
				if (!readed) {
					finishedMessenger = false;
				}
				if (!readed && activeChapter) {
					chapterForFirstTime = true;
				}
				if (activeChapter) {
					activeMessenger = true;
				}
			}
			if (activeMessenger && lastOptionSelected == -1) {
				lastOptionSelected = i;
			}
			messengerButtons[i].SetActive(activeMessenger);
			messengerButtons[i].transform.Find("Readed").gameObject.SetActive(finishedMessenger);
			messengerButtons[i].transform.Find("NEW").gameObject.SetActive(chapterForFirstTime);
			messengerNames.text = messengerNames.text + (i != 0 ? string.Empty + '\n' : string.Empty) + (activeMessenger ? "[000000]" : "[848484]") + TextManager.Translate(GetMessengerName(i, activeMessenger));
		}
	}
	
	/// <summary>
	/// Replaces each "[TitleN]" placeholder, N starting at 1, in the enemy label. Once replaced the
	/// placeholder is gone, which is why InitializeMemories restores the original text first.
	/// </summary>
	private void enemyOptions() {
		for (int i = 0; i < enemyEntrySwitchs.Length; i++) {
			E_PSwitchs sw = enemyEntrySwitchs[i];
			bool activeEnemy = pData.Switchs.GreaterThan(sw, 1) || pData.cheatsActive;
			enemyButtons[i].SetActive(activeEnemy);
			bool readed = pData.Switchs.GreaterThan(sw, 2);
			enemyButtons[i].transform.Find("Readed").gameObject.SetActive(readed);
			enemyButtons[i].transform.Find("NEW").gameObject.SetActive(!readed && activeEnemy);
			enemyTitles.text = enemyTitles.text.Replace("[Title" + (i+1) + "]", TextManager.Translate(GetEnemyTitle(i, activeEnemy)));
		}
	}
	
	/// <summary>
	/// Tutorial entries unlock at a switch value above 0, not above 1 like the other lists.
	/// </summary>
	private void tutorialOptions() {
		for (int i = 0; i < tutorialEntrySwitchs.Length; i++) {
			E_PSwitchs sw = tutorialEntrySwitchs[i];
			bool activeTutorial = pData.Switchs.GreaterThan(sw, 0) || pData.cheatsActive;
			if (activeTutorial && lastOptionSelected == -1) {
				lastOptionSelected = i;
			}
			tutorialButtons[i].SetActive(activeTutorial);
			bool readed = pData.Switchs.GreaterThan(sw, 2);
			tutorialButtons[i].transform.Find("Readed").gameObject.SetActive(readed);
			tutorialButtons[i].transform.Find("NEW").gameObject.SetActive(!readed && activeTutorial);
		}
	}
	
	private void allOptions() {
		diaryOptions();
		gaiaOptions();
		messengerOptions();
		enemyOptions();
		tutorialOptions();
	}
	
	/// <summary>
	/// The title helpers return "Unknown" for locked entries and a fixed name per index otherwise;
	/// messenger names use a different order in DLC.
	/// </summary>
	private string GetDiaryTitle(int index, bool isActive) {
		if (!isActive) {
			return "Unknown";
		}
		return diaryTitleNames[index];
	}
	
	private string GetGaiaTitle(int index, bool isActive) {
		if (!isActive) {
			return "Unknown";
		}
		return gaiaTitleNames[index];
	}
	
	private string GetMessengerName(int index, bool isActive) {
		if (!isActive) {
			return "Unknown";
		}
		if (pData.IsDlc) {
			switch (index) {
			case 0: return "Rametek";
			case 1: return "Nascal";
			case 2: return "Nameless";
			default: break;
			}
		} else {
			switch (index) {
			case 0: return "Nascal";
			case 1: return "Rametek";
			case 2: return "Kappel";
			case 3: return "Malachi";
			case 4: return "Malekith";
			default: break;
			}
		}
		return "Messenger "+index+" doesn't have a name assigned";
	}
	
	private string GetEnemyTitle(int index, bool isActive) {
		if (!isActive) {
			return "Unknown";
		}
		switch (index) {
		case 0: return "Marionette";
		case 1: return "Big Marionette";
		case 2: return "Noth";
		case 3: return "Cherub";
		case 4: return "Protector";
		default: break;
		}
		return "Enemy "+index+" doesn't have a name assigned";
	}
	
	private string GetTutorialTitle(int index, bool isActive) {
		switch (index) {
		case 0: return "tutorial 0";
		case 1: return "tuto1";
		default: break;
		}
		return "Error, tutorial "+index+" has not been assigned";
	}
	
	/// <summary>
	/// Opens one diary entry in place of the list, marks its switch with 2, and remembers it for
	/// HoverLastDiary.
	/// </summary>
	private void ShowDiaryEntry(UnityEngine.Object obj) {
		memoriesContent[0].SetActive(false);
		for (int i = 0; i < diaryButtons.Length; i++) {
			if (diaryButtons[i] == (GameObject)obj) {
				diaryContent[i].SetActive(true);
				pData.Switchs.IncreaseUpTo(diaryEntrySwitchs[i], 2);
				lastOptionSelected = i;
			}
		}
	}
	
	private void ShowGaiaEntry(UnityEngine.Object obj) {
		memoriesContent[1].SetActive(false);
		for (int i = 0; i < gaiaButtons.Length; i++) {
			if (gaiaButtons[i] == (GameObject)obj) {
				gaiaContent[i].SetActive(true);
				pData.Switchs.IncreaseUpTo(gaiaEntrySwitchs[i], 2);
				lastOptionSelected = i;
			}
		}
	}
	
	/// <summary>
	/// Unlike the other entry handlers, this one does not record lastOptionSelected.
	/// </summary>
	private void ShowEnemyEntry(UnityEngine.Object obj) {
		memoriesContent[3].SetActive(false);
		for (int i = 0; i < enemyButtons.Length; i++) {
			if (enemyButtons[i] == (GameObject)obj) {
				enemyContent[i].SetActive(true);
				pData.Switchs.IncreaseUpTo(enemyEntrySwitchs[i], 2);
			}
		}
	}
	
	private void ShowTutorialEntry(UnityEngine.Object obj) {
		memoriesContent[4].SetActive(false);
		for (int i = 0; i < tutorialButtons.Length; i++) {
			if (tutorialButtons[i] == (GameObject)obj) {
				tutorialContent[i].SetActive(true);
				pData.Switchs.IncreaseUpTo(tutorialEntrySwitchs[i], 2);
				lastOptionSelected = i;
			}
		}
	}
	
	/// <summary>
	/// The HoverLast* helpers redraw a list and refocus the last entry opened, or the first
	/// unlocked one.
	/// </summary>
	private void HoverLastTutorial() {
		tutorialOptions();
		if (lastOptionSelected >= 0) {
			tutorialButtons[lastOptionSelected].GetComponent<UIButtonKeys>().SelectNow();
		}
	}
	
	private void HoverLastGaia() {
		gaiaOptions();
		if (lastOptionSelected >= 0) {
			gaiaButtons[lastOptionSelected].GetComponent<UIButtonKeys>().SelectNow();
		}
	}
	
	private void HoverLastDiary() {
		diaryOptions();
		if (lastOptionSelected >= 0) {
			diaryButtons[lastOptionSelected].GetComponent<UIButtonKeys>().SelectNow();
		}
	}
	
	/// <summary>
	/// Records which messenger was chosen, then shows its chapter list in place of the messenger
	/// list.
	/// </summary>
	private void ShowMessengerChapters(UnityEngine.Object messengerObj) {
		GameObject btn = messengerObj as GameObject;
		for (int i = 0; i < messengerButtons.Length; i++) {
			if (btn == messengerButtons[i]) {
				selectedMessenger = i;
				lastOptionSelected = i;
			}
		}
		messengerChaptersOptions();
		memoriesContent[2].SetActive(false);
	}
	
	private void HoverLastMessenger() {
		messengerOptions();
		if (lastOptionSelected >= 0) {
			messengerButtons[lastOptionSelected].GetComponent<UIButtonKeys>().SelectNow();
		}
	}
	
	/// <summary>
	/// The button's name is the chapter number starting at 1, read with int.Parse, so a non-numeric
	/// name throws. Example: messenger 1, chapter 3 gives id 1*6+3-1 = 8.
	/// </summary>
	private void ShowMessengerText(UnityEngine.Object num) {
		int key = int.Parse((num as GameObject).name);
		int id = selectedMessenger*6 + key - 1;
		messengerText.text = TextManager.Translate(messengerTextIds[id]);
		messengerTitle.text = TextManager.Translate(messengerTitleIds[id]);
		messengerContent.SetActive(true);
		NarrateTale(id);
		pData.Switchs.IncreaseUpTo(messengerSwitchs[id], 2);
		for (int i = 0; i < 6; i++) {
			Transform btn = genericChapters.transform.Find(string.Empty + i);
			if (btn != null) {
				UIButtonKeys item = btn.GetComponent<UIButtonKeys>();
				item.startsSelected = i == key;
				if (i == key) {
					btn.Find("Readed").gameObject.SetActive(true);
					btn.Find("NEW").gameObject.SetActive(false);
				}
			}
		}
		genericChapters.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Narration plays only outside DLC; narrated tells StopNarration that a clip must be removed.
	/// </summary>
	public void NarrateTale(int index) {
		if (index >= 0 && !pData.IsDlc) {
			narrated = true;
			lvlEnemies.PlayNarration(messengerSounds[index]);
		}
	}
	
	private void StopNarration() {
		lvlEnemies.StopNarration();
		if (narrated) {
			lvlEnemies.RemoveNarrationClip();
		}
	}
	
	/// <summary>
	/// Lists the chosen messenger's chapters; buttons are named "1" to "6". Only the first
	/// maxChapters are shown (5 for the third DLC messenger, otherwise 4), and the first unlocked
	/// one starts selected. The sixth chapter is never shown as read.
	/// </summary>
	private void messengerChaptersOptions() {
		StopNarration();
		string des = string.Empty;
		bool activeChapter = false;
		int maxChapters = pData.IsDlc && selectedMessenger == 2 ? 5 : 4;
		for (int i = 0; i < 6; i++) {
			E_PSwitchs sw = messengerSwitchs[selectedMessenger*6 + i];
			Transform btn = genericChapters.transform.Find(string.Empty + (i+1));
			if (btn != null) {
				bool activeOne = (pData.Switchs.GreaterThan(sw, 1) || pData.cheatsActive) && i < maxChapters;
				UIButtonKeys item = btn.GetComponent<UIButtonKeys>();
				item.startsSelected = !activeChapter && activeOne;
				if (!activeChapter && activeOne) {
					activeChapter = true;
				}
				btn.gameObject.SetActive(activeOne);
				bool readed = pData.Switchs.GreaterThan(sw, 2) && i != 5;
				btn.transform.Find("Readed").gameObject.SetActive(readed);
				btn.transform.Find("NEW").gameObject.SetActive(!readed && activeOne);
				if (i < maxChapters) {
					des = des + (activeOne ? "[000000]" : "[727272]") + TextManager.Translate("Chapter") + " " + (i+1) + string.Empty + '\n';
				}
			}
		}
		genericChapters.text = des;
		genericChapters.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Opens the memories tab with the enemy titles reset and no page open.
	/// </summary>
	private void InitializeMemories() {
		SelectMainButton(3);
		enemyTitles.text = origEnemyTitles;
		lastOptionSelected = -1;
		UnselectMemories();
	}
	
	private void SelectMap() {
		SelectMainButton(4);
		CheckVisitedAreas();
	}
	
	private string GetShortenedMapName(string mapName) {
		if (pData.IsDlc) {
			foreach (DoubleString d in shortenedMapNames) {
				if (d.name == mapName) {
					return TextManager.Translate(d.shortened);
				}
			}
		}
		return TextManager.Translate(mapName);
	}
	
	/// <summary>
	/// Shows only visited maps (unless cheats are active) and previews the current one. If the
	/// current scene has no map, the first visible map becomes the start and is previewed instead.
	/// </summary>
	private void CheckVisitedAreas() {
		currentMapName.text = string.Empty;
		bool inactive;
		int currID = GetCurrentMap(lvlEnemies.GetMapFloorName());
		activeMaps = 0;
		for (int i = 0; i < mapButtons.Length; i++) {
			inactive = mapButtons[i].GetComponent<DestroyBySwitch>().ValueTriggered() && !pData.cheatsActive;
			mapButtons[i].gameObject.SetActive(!inactive);
			mapButtons[i].transform.Find("Text").GetComponent<UILabel>().text = inactive ? "[949494]" + TextManager.Translate("Unknown") : GetShortenedMapName(mapNames[i]);
				
			mapButtons[i].GetComponent<BoxCollider>().enabled = !inactive;
			mapButtons[i].transform.Find("select").GetComponent<UISprite>().enabled = false;
			if (!inactive) {
				activeMaps++;
				mapButtons[i].startsSelected = currID == -1 || currID == i;
				if (currID == -1) {
					currID = i;
				}
			}
		}
		if (currID > -1) {
			HoverMap(currID, true);
			if (autoSelectMap) {
				MapSelected(currID);
			}
		}
	}
	
	/// <summary>
	/// Case-insensitive match of the loaded scene name, or of the given floor name, against
	/// mapNames; -1 when none match.
	/// </summary>
	private int GetCurrentMap(string alternativeName) {
		for (int i = 0; i < mapNames.Length; i++) {
			if (Application.loadedLevelName.ToLower() == mapNames[i].ToLower() || (!string.IsNullOrEmpty(alternativeName) && alternativeName.ToLower() == mapNames[i].ToLower())) {
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Enters or leaves map move mode. While moving, UI navigation, Esc and the map buttons are
	/// turned off, and Update pans and zooms the map.
	/// </summary>
	private void CanMoveMap(bool b) {
		canMoveMap = b;
		mapSelectedSprite.enabled = b;
		rlNavAvailable = !b;
		UICamera.blockControl = b;
		foreach (Collider col in onMapMoveDisable) {
			col.enabled = !b;
		}
		foreach (UIButtonKeys map in mapButtons) {
			map.GetComponent<Collider>().enabled = !b;
		}
		if (b) {
			backButton.DisableEsc();
		} else {
			backButton.EnableEsc();
		}
	}
	
	private void OnSelectMap(UnityEngine.Object mapButton) {
		GameObject btn = mapButton as GameObject;
		for (int i = 0; i < mapButtons.Length; i++) {
			if (btn == mapButtons[i].gameObject) {
				MapSelected(i);
				break;
			}
		}
	}
	
	/// <summary>
	/// Highlights map i and enters move mode on it.
	/// </summary>
	private void MapSelected(int i) {
		UICamera.hoveredObject = null;
		backButton.DisableEsc();
		if (hoveredMap > -1) {
			mapButtons[hoveredMap].transform.Find("select").GetComponent<UISprite>().enabled = false;
		}
		mapButtons[i].transform.Find("select").GetComponent<UISprite>().enabled = true;
		selectedMap = i;
		CanMoveMap(true);
	}
	
	/// <summary>
	/// Loads map i's prefab only when it differs from the shown map, and places the player marker
	/// on it when it is the current map. The marker is reparented to the panel before the old map
	/// is destroyed so it is not destroyed with it.
	/// </summary>
	private void HoverMap(int i, bool forceHover) {
		string newMapName = mapNames[i];
		if (currMap == null || currentMapName.text != TextManager.Translate(newMapName)) {
			CanMoveMap(false);
			if (currMap != null) {
				playerPos.transform.parent = mapPanel.transform;
				Destroy(currMap);
			}
			string currLvlName = lvlEnemies.GetMapFloorName();
			bool gotoThisMap = i == GetCurrentMap(currLvlName);
			int mapResNum = i;
			if (gotoThisMap && currLvlName != null) {
				for (int j = 0; j < mapNames.Length; j++) {
					if (mapNames[j] == currLvlName) {
						mapResNum = j;
						break;
					}
				}
			}
			GameObject mapRes = Resources.Load(pData.isDlc ? "fullmapdlc/" + mapNames[mapResNum] : "fullmap/mapsprefab/" + mapNames[mapResNum]) as GameObject;
			currMap = Instantiate(mapRes) as GameObject;
			currMap.transform.parent = mapPanel.transform;
			currMap.transform.localPosition = Vector3.zero;
			currMap.transform.localScale = Vector3.one;
			currMap.transform.localRotation = Quaternion.identity;
			playerPos.SetActive(i != -1 && gotoThisMap);
			// Marker position is the map origin plus the world x and z scaled by mapScale, plus an
			// offset from lvlEnemies. Example: player at x 10, z 20 with mapScale (2, 3) adds (20,
			// 60).
			playerPos.transform.localPosition = this.mapPos[mapResNum] + this.MapPlayerPos(mapResNum) + lvlEnemies.extraMapPos;
			playerPos.transform.localScale = Vector3.one * 0.25f;
			playerPos.transform.parent = currMap.transform;
			Quaternion playerRot = lvlEnemies.PlayerGObj.transform.rotation;
			// The marker turns about z by 360 minus the difference between the player's yaw and
			// the marker's yaw. Example: yaw 90 against 0 gives 270.
			float angleDiff = playerRot.eulerAngles.y - playerPos.transform.rotation.eulerAngles.y;
			if (angleDiff < -360) {
				angleDiff += 360;
			}
			playerRot.eulerAngles = Vector3.forward * (360 - angleDiff);
			playerPos.transform.localRotation = playerRot;
			currMap.transform.localRotation = mapRes.transform.rotation;
		}
		currentMapName.text = GetShortenedMapName(newMapName);
		if (hoveredMap > -1) {
			mapButtons[hoveredMap].transform.Find("select").GetComponent<UISprite>().enabled = false;
		}
		mapButtons[i].transform.Find("select").GetComponent<UISprite>().enabled = true;
		hoveredMap = i;
		if (forceHover) {
			mapButtons[i].SelectNow();
		}
		if (UICamera.keyboardHover || forceHover) {
			mapScroll.value = CalculateMapScroll(i);
		}
	}
	
	private Vector3 MapPlayerPos(int mapNum) {
		return new Vector3(lvlEnemies.PlayerGObj.transform.position.x * mapScale[mapNum].x, lvlEnemies.PlayerGObj.transform.position.z * mapScale[mapNum].y, 0);
	}
	
	/// <summary>
	/// Scroll value from the button's position among the active buttons, used only above 12 maps.
	/// Example: 24 maps and position 12 give (12+0.5)/24, about 0.52.
	/// </summary>
	private void CenterMapScroll(int i) {
		List<Transform> nodes = mapGrid.GetChildList();
		int pos = 0;
		if (activeMaps > 12) {
			for (int j = 0; j < nodes.Count; j++) {
				if (nodes[j] == mapButtons[i].transform) {
					break;
				}
				if (nodes[j].gameObject.activeSelf) {
					pos++;
				}
			}
		}
		mapScroll.value = activeMaps > 12 ? (pos + (float)pos/(float)activeMaps)/(float)activeMaps : 0;
	}
	
	private void OnHoverMap(UnityEngine.Object mapButton) {
		GameObject btn = mapButton as GameObject;
		for (int i = 0; i < mapButtons.Length; i++) {
			if (btn == mapButtons[i].gameObject) {
				HoverMap(i, false);
				break;
			}
		}
	}
	
	/// <summary>
	/// Hides every entry in the "Content" sibling and every memories page.
	/// </summary>
	private void CloseDiaryContent() {
		GameObject container = memoriesContent[0].transform.parent.Find("Content").gameObject;
		for (int i = 0; i < container.transform.childCount; i++) {
			container.transform.GetChild(i).gameObject.SetActive(false);
		}
		
		foreach (GameObject memory in memoriesContent) {
			memory.SetActive(false);
		}
	}
	
	private void UnselectMemories() {
		selectMemory(null);
		memoriesButtons[2].SendMessage("SelectNow");
	}
	
	/// <summary>
	/// Focuses the popup chosen by firstStatButton and resets it to the first weapon.
	/// </summary>
	private void SelectFirstStatButton() {
		if (firstStatButton == 1) {
			weapon1.GetComponent<UIButtonKeys>().SelectNow();
		} else if (firstStatButton == 2) {
			weapon2.GetComponent<UIButtonKeys>().SelectNow();
		} else if (firstStatButton == 3) {
			artifact1.GetComponent<UIButtonKeys>().SelectNow();
		} else if (firstStatButton == 4) {
			artifact2.GetComponent<UIButtonKeys>().SelectNow();
		} else if (firstStatButton == 5) {
			artifact3.GetComponent<UIButtonKeys>().SelectNow();
		}
		firstStatButton = 1;
	}
	
	/// <summary>
	/// Uses real time between frames for all movement. When lvlEnemies.PadConnected is false
	/// nothing below runs, keyboard and mouse handling included.
	/// </summary>
	private void Update() {
		float fixedDeltaTime = Time.realtimeSinceStartup - lastFrameRealTime;
		lastFrameRealTime = Time.realtimeSinceStartup;
		if (!lvlEnemies.PadConnected) {
			return;
		}
		// Map tab: E or Y (or a pending autoSelectMap) enters move mode on the current map. In
		// move mode, Cancel or Esc leaves and resets the map's position and zoom.
		if (mainButtonSelected == 4) {
			if (Input.GetKeyDown(KeyCode.E) || InputManager.PadYButtonPressed() || autoSelectMap) {
				int currID = GetCurrentMap(lvlEnemies.GetMapFloorName());
				if (currID > -1) {
					OnSelectMap(mapButtons[currID].gameObject);
					autoSelectMap = false;
				}
			}
			if (currMap != null && canMoveMap) {
				if (UICamera.hoveredObject != null) {
					UICamera.hoveredObject = null;
				}
				if (InputManager.CancelPadPressed() || Input.GetKeyDown(KeyCode.Escape)) {
					CanMoveMap(false);
					UICamera.hoveredObject = mapButtons[selectedMap].gameObject;
					currMap.transform.localPosition = Vector3.zero;
					currMap.transform.localScale = Vector3.one;
				} else {
					float currScale = currMap.transform.localScale.x;
					if (InputManager.PadRTriggerPressed(PressStyle.ANY) || Input.GetAxis("Mouse ScrollWheel") > 0) {
						// Zoom is clamped to [minZoom, maxZoom]. Example: a 0.1 s frame adds 7*0.1
						// = 0.7.
						currScale = Mathf.Min(Mathf.Max(currScale + zoomSpeed * fixedDeltaTime, minZoom), maxZoom);
						currMap.transform.localScale = Vector3.one * currScale;
					} else if(InputManager.PadLTriggerPressed(PressStyle.ANY) || Input.GetAxis("Mouse ScrollWheel") < 0) {
						currScale = Mathf.Min(Mathf.Max(currScale - zoomSpeed * fixedDeltaTime, minZoom), maxZoom);
						currMap.transform.localScale = Vector3.one * currScale;
					}
					
					// Pan is clamped to mapBounds scaled by zoom: x and y bound the horizontal
					// range and z and w the vertical. Example: bounds x -300 at zoom 2 gives a
					// left limit of -600.
					Vector3 newPos = currMap.transform.localPosition;
					if (pData.GetKey("left", PressStyle.ANY) || pData.GetPadKey("use1", PressStyle.ANY)) {
						newPos.x -= moveSpeed * fixedDeltaTime;
						newPos.x = Mathf.Max(mapBounds[selectedMap].x * currScale, newPos.x);
					} else if(pData.GetKey("right", PressStyle.ANY) || pData.GetPadKey("use3", PressStyle.ANY)) {
						newPos.x += moveSpeed * fixedDeltaTime;
						newPos.x = Mathf.Min(mapBounds[selectedMap].y * currScale, newPos.x);
					}
					
					if (pData.GetKey("up", PressStyle.ANY) || pData.GetPadKey("use2", PressStyle.ANY)) {
						newPos.y += moveSpeed * fixedDeltaTime;
						newPos.y = Mathf.Min(mapBounds[selectedMap].w * currScale, newPos.y);
					} else if(pData.GetKey("down", PressStyle.ANY) || pData.GetPadKey("map", PressStyle.ANY)) {
						newPos.y -= moveSpeed * fixedDeltaTime;
						newPos.y = Mathf.Max(mapBounds[selectedMap].z * currScale, newPos.y);
					}
					
					currMap.transform.localPosition = newPos;
				}
			}
		} else if (mainButtonSelected == 1) {
			if (lvlEnemies.tutorial == 3) {
				if (UICamera.eventHandler.SubmitKeyDown(pData.console > 0)) {
					if (pData.IsDlc || tutorialLvl != 8) {
						UICamera.lastInputAt = Time.realtimeSinceStartup;
						tutorialLvl++;
						// DLC steps: 4 points the cursor at the tutorial sphere, 6 ends the first
						// part, and 8 finds a free skill slot (fixed slot 9 or 3 for slot -1,
						// otherwise the first empty one from 8 for air or 0), enables only that
						// popup and opens the stats tab.
						if (pData.IsDlc) {
							if (tutorialLvl <= 10) {
								levelUpTutorial.text = TextManager.Translate("LevelUpTutorialDlc" + tutorialLvl);
								if (tutorialLvl == 4) {
									flechas[0].SetActive(true);
									spherePanels[0].StartCursorMove(inactiveSpheres[(int)tutorialSkillDlc-1].GetComponent<KeysDirection>());
									spherePanels[0].MoveFromStart();
								} else if (tutorialLvl == 5) {
									flechas[0].SetActive(false);
								} else if (tutorialLvl == 6) {
									CompleteTutorial();
								} else if (tutorialLvl == 8) {
									if (pData.Slot == -1) {
										freeSlot = lastSkillWasAir ? 9:3;
									} else {
										freeSlot = lastSkillWasAir ? 8:0;
										while (!string.IsNullOrEmpty(pData.getSkill(freeSlot, true))) {
											freeSlot++;
										}
									}
									if (lastSkillWasAir) {
										airPopup[freeSlot-8].GetComponent<Collider>().enabled = true;
									} else {
										neutralPopup[freeSlot].GetComponent<Collider>().enabled = true;
									}
									mainButtons[0].SendMessage("OnSelect", true);
									UICamera.blockControl = true;
									UICamera.hoveredObject = (lastSkillWasAir ? airPopup[freeSlot-8]:neutralPopup[freeSlot]).gameObject;
								}
							} else {
								CompleteTutorial();
							}
						} else if (tutorialLvl <= 11) {
							levelUpTutorial.text = TextManager.Translate("LevelUpTutorial" + tutorialLvl);
							// Outside DLC: step 4 points at a fixed sphere, 5 levels the tutorial
							// sphere and clears all skill slots so one can be assigned, and 8
							// opens the stats tab with only the second neutral popup enabled.
							if (tutorialLvl == 4) {
								flechas[0].SetActive(true);
								spherePanels[0].StartCursorMove(inactiveSpheres[8].GetComponent<KeysDirection>());
								spherePanels[0].MoveFromStart();
							} else if (tutorialLvl == 5) {
								flechas[0].SetActive(false);
								flechas[1].SetActive(true);
								
								lvlEnemies.PlaySound(confirmSound, GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes);
								LevelUpSphere(pData.FindSphere(pData.IsDlc ? tutorialSkillDlc : ImproveSkill.BMagicBeam));
								if (!pData.IsDlc) {
									pData.UnassignAllSkills();
								} else {
									LvlImprove sphere = pData.FindSphere(tutorialSkillDlc);
									if (!string.IsNullOrEmpty(sphere.unlockedSkill) && sphere.preferedSlot != -1) {
										pData.setSkill(sphere.unlockedSkill, sphere.preferedSlot, true);
										pData.setSkill(sphere.unlockedSkill, sphere.preferedSlot+4, true);
									}
								}
								lvlEnemies.GetBearer().GetComponent<PlayerAnimationController>().LoadSkills();
							} else if (tutorialLvl == 7) {
								flechas[1].SetActive(false);
							} else if (tutorialLvl == 8) {
								neutral2.GetComponent<Collider>().enabled = true;
								mainButtons[0].SendMessage("OnSelect", true);
								UICamera.hoveredObject = neutral2.gameObject;
								flechas[2].SetActive(true);
								tutorialInput.SetActive(false);
							}
						} else {
							CompleteTutorial();
						}
					}
				}
			} else if (rlNavAvailable && !pData.IsDlc) {
				if (pData.GetKeyWithoutPad("transformation", PressStyle.DOWN) || InputManager.PadRTriggerPressed() || InputManager.PadLTriggerPressed()) {
					checkingBearer = !checkingBearer;
					currLink = ImproveSkill.None;
					CheckSpheres();
				} else if (currLink != ImproveSkill.None) {
					if (Input.GetKeyDown(KeyCode.E) || InputManager.PadYButtonPressed()) {
						checkingBearer = !checkingBearer;
						CheckSpheres();
					}
				}
			}
		} else if (mainButtonSelected == 0) {
			// Stats tab during the non-DLC tutorial: it waits until skill slot 1 is filled, then
			// submit moves through steps 10 and 11 and returns to the sphere tab, where one more
			// step completes it.
			if (lvlEnemies.tutorial == 3) {
				if (!pData.IsDlc) {
					if (tutorialLvl < 9) {
						if (!string.IsNullOrEmpty(pData.getSkill(1, true))) {
							tutorialLvl = 9;
							levelUpTutorial.text = TextManager.Translate("LevelUpTutorial" + tutorialLvl);
							flechas[2].SetActive(false);
							neutral2.GetComponent<Collider>().enabled = false;
							UICamera.hoveredObject = null;
							tutorialInput.SetActive(true);
						}
					} else {
						if (UICamera.eventHandler.SubmitKeyDown(true) && tutorialLvl < 11) {
							UICamera.lastInputAt = Time.realtimeSinceStartup;
							tutorialLvl++;
							levelUpTutorial.text = TextManager.Translate("LevelUpTutorial" + tutorialLvl);
							if (tutorialLvl == 11) {
								spherePanels[0].selectOnStart = true;
								if (spherePanels.Length > 1) {
									spherePanels[1].selectOnStart = false;
								}
								mainButtons[1].SendMessage("OnSelect", true);
							}
						}
					}
				} else {
					// DLC step 9 waits for the chosen free slot to be filled; the arrow for that
					// slot is flechas[freeSlot+1].
					if (tutorialLvl == 9) {
						if (!string.IsNullOrEmpty(pData.getSkill(freeSlot, true))) {
							tutorialLvl = 10;
							levelUpTutorial.text = TextManager.Translate("LevelUpTutorialDlc" + tutorialLvl);
							flechas[freeSlot+1].SetActive(false);
							if (lastSkillWasAir) {
								airPopup[freeSlot-8].GetComponent<Collider>().enabled = false;
							} else {
								neutralPopup[freeSlot].GetComponent<Collider>().enabled = false;
							}
							UICamera.hoveredObject = null;
							tutorialInput.SetActive(true);
							levelUpTutorial.transform.parent.gameObject.SetActive(true);
						}
						UICamera.blockControl = false;
					} else {
						if (UICamera.eventHandler.SubmitKeyDown(true) && tutorialLvl < 11) {
							UICamera.lastInputAt = Time.realtimeSinceStartup;
							tutorialLvl++;
							levelUpTutorial.text = TextManager.Translate("LevelUpTutorialDlc" + tutorialLvl);
							if (tutorialLvl == 11) {
								CompleteTutorial();
								levelUpTutorial.transform.parent.gameObject.SetActive(false);
								spherePanels[0].selectOnStart = true;
								mainButtons[1].SendMessage("OnSelect", true);
							}
							if (tutorialLvl == 9) {
								levelUpTutorial.transform.parent.gameObject.SetActive(false);
								flechas[freeSlot+1].SetActive(true);
								tutorialInput.SetActive(false);
							}
						}
					}
				}
			} else if (rlNavAvailable) {
				// A trigger on the stats tab switches between the two characters.
				if (pData.GetKeyWithoutPad("transformation", PressStyle.DOWN) || InputManager.PadRTriggerPressed() || InputManager.PadLTriggerPressed()) {
					if (checkingBearer) {
						SelectErgo();
					} else {
						SelectBearer();
					}
				}
			}
		} else if (mainButtonSelected == 2) {
			// Consumable overlay: pressing use1, use2 or use3 previews that slot, and releasing
			// all of them confirms the previewed slot. Example: press use2, then release, calls
			// ConfirmConsumableEquip(1). A pending close waits for its time first.
			if (consumablesButtons.activeSelf) {
				bool consumableSlot = pData.GetKey("use1") || pData.GetKey("use2") || pData.GetKey("use3");
				if (closeConsumableEquipAt > 0) {
					if (Time.realtimeSinceStartup > closeConsumableEquipAt) {
						CloseConsumableEquip();
					}
				} else if (consumableSlot) {
					if (consumableSlotSelect != 0 && pData.GetKey("use1", PressStyle.ANY)) {
						consumableSlotSelect = 0;
						ShowConsumableTexts();
					} else if (consumableSlotSelect != 1 && pData.GetKey("use2", PressStyle.ANY)) {
						consumableSlotSelect = 1;
						ShowConsumableTexts();
					} else if (consumableSlotSelect != 2 && pData.GetKey("use3", PressStyle.ANY)) {
						consumableSlotSelect = 2;
						ShowConsumableTexts();
					}
				} else if (consumableSlotSelect > -1) {
					ConfirmConsumableEquip(consumableSlotSelect);
				}
			} else if (Input.GetKeyDown(KeyCode.E) || InputManager.PadYButtonPressed()) {
				EquipItem(UICamera.hoveredObject);
			}
		} else if (mainButtonSelected == 3) {
			// Reader scrolling is proportional to barSize, so longer pages move by a smaller part
			// of their length per frame.
			if (scrollReader != null && scrollReader.barSize < 1) {
				if (pData.GetKey("up") || pData.GetPadKey("use2", PressStyle.ANY)) {
					scrollReader.value -= fixedDeltaTime * scrollReaderSpeed * scrollReader.barSize;
				}
				if (pData.GetKey("down") || pData.GetPadKey("map", PressStyle.ANY)) {
					scrollReader.value += fixedDeltaTime * scrollReaderSpeed * scrollReader.barSize;
				}
			}
		}
		
		// Shoulder buttons cycle the tabs with wraparound: L1 from tab 0 goes to the last tab.
		if (rlNavAvailable) {
			if (InputManager.PadR1Pressed()) {
				int next = mainButtonSelected + 1;
				if (next >= mainButtons.Length) {
					next = 0;
				}
				mainButtons[next].gameObject.SendMessage("OnSelect", true);
			} else if (InputManager.PadL1Pressed()) {
				int next = mainButtonSelected - 1;
				if (next < 0) {
					next = mainButtons.Length - 1;
				}
				mainButtons[next].gameObject.SendMessage("OnSelect", true);
			}
		}
	}
	
	/// <summary>
	/// Draws the three quick slot labels during assignment. The chosen slot shows the item being
	/// assigned, a slot that already holds that item is blanked because the item would move, and
	/// the other slots keep their item. Existing assignments show their icon only while copies
	/// remain.
	/// </summary>
	private void ShowConsumableTexts() {
		UICamera.blockControl = true;
		for (int i = 0; i < consumableTexts.Length; i++) {
			if (consumableTexts[i] != null) {
				consumableTexts[i].text = i == consumableSlotSelect && assigningConsumable != pData.assignedConsumable[i] ? TextManager.Translate(pData.getGear(assigningConsumable).name) : 
					(consumableSlotSelect > -1 && assigningConsumable == pData.assignedConsumable[i]) ? string.Empty : 
						(pData.assignedConsumable[i] > -1) ? TextManager.Translate(pData.getGear(pData.assignedConsumable[i]).name) : string.Empty;
				consumablesAsigned[i].SetActive((i == consumableSlotSelect && assigningConsumable != pData.assignedConsumable[i])
				                                || (pData.assignedConsumable[i] > -1 && (assigningConsumable != pData.assignedConsumable[i] || consumableSlotSelect == -1) 
				                                    && pData.getGear(pData.assignedConsumable[i]).amount > 0));
			}
		}
	}
	
	private void GoToStats() {
		mainButtons[0].gameObject.SendMessage("OnSelect", true);
	}
	
	/// <summary>
	/// Sphere value k maps to inactiveSpheres[k-1]; None maps to null.
	/// </summary>
	private KeysDirection GetGobSphere(ImproveSkill sphere) {
		if (sphere == ImproveSkill.None) {
			return null;
		}
		return inactiveSpheres[(int)sphere-1].GetComponent<KeysDirection>();
	}
	
	private bool init = false;
	
	private void FirstCheckSpheres() {
		currLink = ImproveSkill.None;
		CheckSpheres();
	}
	
	/// <summary>
	/// Shows the current character's sphere tree. In the level-up tutorial it forces the bearer and
	/// the tutorial sphere. The link sphere becomes the panel's first button, both panels are
	/// activated before the reload and the other character's panel is hidden afterwards.
	/// </summary>
	private void CheckSpheres() {
		if (lvlEnemies.tutorial == 3) {
			checkingBearer = true;
			currLink = pData.IsDlc ? tutorialSkillDlc : ImproveSkill.BMagicBeam;
		}
		spherePanels[0].selectOnStart = checkingBearer;
		if (spherePanels.Length > 1) {
			spherePanels[1].selectOnStart = !checkingBearer;
			spherePanels[0].AlturaPrev(spherePanels[1].transform.localPosition.y);
			spherePanels[1].AlturaPrev(spherePanels[0].transform.localPosition.y);
		}
		spherePanels[checkingBearer ? 0:1].First = GetGobSphere(currLink);
		spherePanels[0].gameObject.SetActive(true);
		if (spherePanels.Length > 1) {
			spherePanels[1].gameObject.SetActive(true);
		}
		
		foreach (UILabel lb in playerLvlLabel) {
			lb.text = string.Empty + pData.GetPlayerLevel();
		}
		
		skillPoints.text = TextManager.Translate("SkillPoints") + ": " + (checkingBearer ? pData.spherePoints : pData.spherePointsErgo);
		
		sphereConfirmation = null;
		sphereConfirm.transform.parent.gameObject.SetActive(false);
		sphereConfirm.gameObject.SetActive(false);
		sphereCancel.gameObject.SetActive(false);
		
		ReloadSpheres();
		
		spheresPlayerName.text = TextManager.Translate(checkingBearer ? "Bearer" : "Ergo");
		
		if (spherePanels.Length > 1) {
			spherePanels[checkingBearer ? 1 : 0].gameObject.SetActive(false);
		}
		playerFaces[0].SetActive(checkingBearer);
		playerFaces[1].SetActive(!checkingBearer);
	}
	
	public GameObject nonePage;
	public UILabel spheresPlayerName;
	/// <summary>
	/// Index 0 shows the bearer's face and index 1 Ergo's.
	/// </summary>
	public GameObject[] playerFaces;
	
	/// <summary>
	/// Redraws the tree from pData. Level pips named "Grado1" onward are white up to the sphere's
	/// level and refColor beyond it; example: level 2 of 3 whitens Grado1 and Grado2. A symbol is
	/// white when any link of its sphere is active. Link i joins linkConexions[2i] and [2i+1] and
	/// shows only when both are active.
	/// </summary>
	private void ReloadSpheres() {
		for (int i = 0; i < activeSpheres.Length; i++) {
			LvlImprove sphere = pData.FindSphere((ImproveSkill)(i+1));
			bool active = sphere.IsActive();
			activeSpheres[i].SetActive(active);
			if (active && sphere.lvlReq.Length > 1) {
				Transform lvlParent = activeSpheres[i].transform.Find("Grados");
				if (lvlParent) {
					UISprite[] grados = lvlParent.GetComponentsInChildren<UISprite>();
					for (int j = 0; j < sphere.lvlReq.Length; j++) {
						foreach (UISprite gObj in grados) {
							if (gObj.name == "Grado" + (j + 1)) {
								gObj.color = (sphere.nivel > j) ? Color.white : refColor.color;
								break;
							}
						}				
					}
				}
			}
			
			Transform symbol = inactiveSpheres[i].transform.Find("simbolo");
			if (symbol != null) {
				symbol.GetComponent<UISprite>().color = pData.AnyLinkActive(sphere) ? Color.white : refColor.color;
			}
		}
		
		for (int i = 0; i < links.Length; i++) {
			bool active = pData.FindSphere(linkConexions[i*2]).IsActive() && pData.FindSphere(linkConexions[i*2 + 1]).IsActive();
			links[i].SetActive(active);
			lines[i].SetActive(active);
		}
	}
	
	/// <summary>
	/// The hover sound plays only when the hovered sphere differs from the panel's current button.
	/// </summary>
	private void SphereHovered(UnityEngine.Object sphereObj) {
		ShowSphereInfo(pData.FindSphere(GetSkill(sphereObj)));
		if (spherePanels[checkingBearer ? 0 : 1].GetCurrButton() != sphereObj) {
			lvlEnemies.PlaySound(hoverSound, GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes);
		}
		if (spherePanels[0].gameObject.activeSelf) {
			spherePanels[0].Hover(sphereObj);
		}
		if (spherePanels.Length > 1 && spherePanels[1].gameObject.activeSelf) {
			spherePanels[1].Hover(sphereObj);
		}
	}
	
	/// <summary>
	/// Fills the info page for a sphere and records its link for the E or Y jump. The cost is
	/// costsPerLevel[level-1] with the index clamped at 0, falling back to costValue when that
	/// entry is missing. Example: level 3 uses index 2. Level requirements show blue when the
	/// player meets them and red otherwise.
	/// </summary>
	private void ShowSphereInfo(LvlImprove sphere) {
		nonePage.SetActive(sphere.skill != ImproveSkill.None);
		skillLabels[0].text = TextManager.Translate("" + sphere.skill);
		skillLabels[1].text = TextManager.Translate("Type") + ": " + TextManager.Translate(sphere.type);
		skillLabels[2].enabled = !string.IsNullOrEmpty(sphere.damage);
		if (skillLabels[2].enabled) {
			skillLabels[2].text = TextManager.Translate("Damage") + ": " + sphere.damage;
		}
		skillLabels[3].text = TextManager.Translate("Link") + ": " + TextManager.Translate("" + pData.FindSphere(sphere.link).skill);
		currLink = sphere.link;
		skillLabels[4].enabled = !string.IsNullOrEmpty(sphere.cost);
		if (skillLabels[4].enabled) {
			string cost = sphere.costsPerLevel != null && sphere.costsPerLevel.Length > Mathf.Max(sphere.nivel-1, 0) ? sphere.costsPerLevel[Mathf.Max(sphere.nivel-1, 0)] : sphere.costValue;
			skillLabels[4].text = TextManager.Translate("Cost") + ": " + cost + " " + TextManager.Translate(sphere.cost);
		}
		skillLabels[5].enabled = sphere.desc.Length > 0;
		if (skillLabels[5].enabled) {
			if (sphere.skill != ImproveSkill.None) {
				skillLabels[5].text = (sphere.nivel > 0 ? "[000000]" : "[-]") + TextManager.Translate(sphere.desc[0]) + (sphere.LevelReq(0) > 0 ? (pData.GetPlayerLevel() >= sphere.LevelReq(0) ? "[0080FF] " : "[FF0000] ") + TextManager.Translate("LEVEL") + " " + sphere.LevelReq(0) : string.Empty);
			}
			skillLabels[5].color = refColor.color;
		}
		skillLabels[6].enabled = sphere.desc.Length > 1;
		if (skillLabels[6].enabled) {
			if (sphere.skill != ImproveSkill.None) {
				skillLabels[6].text = (sphere.nivel > 1 ? "[000000]" : "[-]") + TextManager.Translate(sphere.desc[1]) + (sphere.LevelReq(1) > 0 ? (pData.GetPlayerLevel() >= sphere.LevelReq(1) ? "[0080FF] " : "[FF0000] ") + TextManager.Translate("LEVEL") + " " + sphere.LevelReq(1) : string.Empty);
			}
			skillLabels[6].color = refColor.color;
		}
		skillLabels[7].enabled = sphere.desc.Length > 2;
		if (skillLabels[7].enabled) {
			if (sphere.skill != ImproveSkill.None) {
				skillLabels[7].text = (sphere.nivel > 2 ? "[000000]" : "[-]") + TextManager.Translate(sphere.desc[2]) + (sphere.LevelReq(2) > 0 ? (pData.GetPlayerLevel() >= sphere.LevelReq(2) ? "[0080FF] " : "[FF0000] ") + TextManager.Translate("LEVEL") + " " + sphere.LevelReq(2) : string.Empty);
			}
			skillLabels[7].color = refColor.color;
		}
		if (currVideo != null) {
			Destroy(currVideo);
		}
		video.parent.gameObject.SetActive(!string.IsNullOrEmpty(sphere.video));
		if (video.parent.gameObject.activeSelf) {
			// On consoles outside DLC, the "_xbox" variant of the preview is loaded unless the
			// name already ends with it.
			GameObject vidRes = Resources.Load("SkillScreens/" + (pData.IsDlc ? "DLC/" + sphere.video : sphere.video + (pData.console > 0 && !sphere.video.EndsWith("_xbox") ? "_xbox" : string.Empty))) as GameObject;
			if (vidRes != null) {
				currVideo = Instantiate(vidRes) as GameObject;
				currVideo.transform.parent = video;
				currVideo.transform.localPosition = Vector3.zero;
				currVideo.transform.localRotation = Quaternion.identity;
				currVideo.transform.localScale = vidRes.transform.localScale;
			}
		}
		// skillLevels holds three sprites per level: a frame shown up to MaxLevel, a fill for
		// levels reached, and a third sprite shown for reached levels when descriptions exist.
		// Example: MaxLevel 2 at level 1 shows both frames but only the first fill.
		for (int i = 0; i < skillLevels.Length; i+=3) {
			int j = i / 3;
			skillLevels[i].gameObject.SetActive(sphere.MaxLevel() > j);
			skillLevels[i+1].gameObject.SetActive(sphere.nivel > j);
			skillLevels[i+2].alpha = sphere.nivel > j && sphere.desc.Length > 0 ? 1f : 0f;
		}
		tableRefresh.repositionNow = true;
	}
	
	/// <summary>
	/// A sphere can be bought with a point left, its next level requirement met and an active link;
	/// slot -1 skips these checks. Buying locks the tree and opens the confirmation dialog.
	/// </summary>
	private void SphereSelected(UnityEngine.Object sphereObj) {
		if (lvlEnemies.tutorial != 3) {
			LvlImprove sphere = pData.FindSphere(GetSkill(sphereObj));
			if (((checkingBearer ? pData.spherePoints : pData.spherePointsErgo) > 0 && sphere.MeetsNextLvlReq() && pData.AnyLinkActive(sphere)) || pData.Slot == -1) {
				sphereConfirmation = sphere;
				LockSpheres(true);
				rlNavAvailable = false;
				lvlEnemies.PlaySound(confirmSound, GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes);
				
				sphereDescription.text = TextManager.Translate("Do you want to unlock [skill]?").Replace("[skill]", TextManager.Translate("" + sphere.skill));
				sphereConfirm.transform.parent.gameObject.SetActive(true);
				sphereConfirm.gameObject.SetActive(true);
				sphereCancel.gameObject.SetActive(true);
			} else {
				lvlEnemies.PlaySound(cancelSound, GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes);
			}
		}
	}
	
	/// <summary>
	/// Inverse of GetGobSphere: the index of the clicked inactive sphere plus 1, or None.
	/// </summary>
	private ImproveSkill GetSkill(UnityEngine.Object sphere) {
		for (int i = 0; i < inactiveSpheres.Length; i++) {
			if (inactiveSpheres[i] == sphere) {
				return (ImproveSkill)(i+1);
			}
		}
		return ImproveSkill.None;
	}
	
	/// <summary>
	/// CancelSphereHover and ConfirmSphereHover swap highlight colors between the two buttons of
	/// the sphere dialog.
	/// </summary>
	private void CancelSphereHover() {
		hoverSphereCancel.color = Color.white;
		hoverSphereConfirm.color = Color.black;
		sphereConfirm.color = Color.grey;
		sphereCancel.color = Color.white;
	}
	
	private void ConfirmSphereHover() {
		hoverSphereCancel.color = Color.black;
		hoverSphereConfirm.color = Color.white;
		sphereConfirm.color = Color.white;
		sphereCancel.color = Color.grey;
	}
	
	private void CancelSphereBuy() {
		lvlEnemies.PlaySound(cancelSound, GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes);
		CloseConfirmSphere();
	}
	
	/// <summary>
	/// Closes the sphere dialog and returns hover and focus to the panel's current sphere; a touch
	/// record is created when missing so its current object can be set.
	/// </summary>
	private void CloseConfirmSphere() {
		UICamera.returnOnNav = spherePanels[checkingBearer ? 0 : 1].GetCurrButton().gameObject;
		if (UICamera.currentTouch == null) { UICamera.currentTouch = new UICamera.MouseOrTouch(); }
		UICamera.SetHovered(spherePanels[checkingBearer ? 0 : 1].GetCurrButton().gameObject, true);
		if (UICamera.currentTouch == null) { UICamera.currentTouch = new UICamera.MouseOrTouch(); }
		UICamera.currentTouch.current = spherePanels[checkingBearer ? 0 : 1].GetCurrButton().gameObject;
		
		sphereConfirmation = null;
		sphereConfirm.transform.parent.gameObject.SetActive(false);
		sphereConfirm.gameObject.SetActive(false);
		sphereCancel.gameObject.SetActive(false);
		sphereDescription.text = string.Empty;
		rlNavAvailable = true;
		backButton.EnableEsc();
		
		LockSpheres(false);
	}
	
	/// <summary>
	/// LevelUpSphere runs before CloseConfirmSphere because it reads sphereConfirmation, which
	/// closing clears.
	/// </summary>
	private void ConfirmSphereBuy() {
		lvlEnemies.PlaySound(confirmSound, GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes);
		LevelUpSphere(sphereConfirmation);
		CloseConfirmSphere();
		if (lvlEnemies.tutorial == 3) {
			backButton.DisableEsc();
		}
	}
	
	/// <summary>
	/// The None sphere raises every sphere in a fixed range (1 to 58, or 59 to 76 in DLC) to its
	/// maximum by setting one below and leveling once. Example: MaxLevel 3 goes to 2, then 3. Each
	/// of those calls also spends a point.
	/// </summary>
	private void LevelUpSphere(LvlImprove sphere) {
		if (sphere.skill == ImproveSkill.None) {
			for (int i = pData.IsDlc ? 59: 1; i < (pData.IsDlc ? 77 : 59); i++) {
				LvlImprove improve = pData.FindSphere((ImproveSkill)i);
				improve.SetState(improve.MaxLevel()-1);
				LevelUpSphere(improve);
			}
			lvlEnemies.PlayerGObj.GetComponent<PlayerAnimationController>().UpdateSlashAmount();
			ReloadSpheres();
		} else {
			sphere.SetState(sphere.nivel + 1);
			// The first active skill bought in DLC, before TUTTEXT_2 is set, starts the level-up
			// tutorial at step 7 and activates the sphere through the false overload.
			if (pData.IsDlc && !pData.IsNewGamePlus && pData.Switchs.LesserThan(E_PSwitchs.TUTTEXT_2, 0) && sphereConfirmation != null && sphereConfirmation.type != "Passive"
				&& sphereConfirmation.type != "Dodge" && sphereConfirmation.nivel == 1) {
				lastSkillWasAir = sphereConfirmation.isAir;
				lvlEnemies.tutorial = 3;
				tutorialLvl = 7;
				ActivateTutorial();
				pData.ActiveImprove(sphere, false);
				pData.Switchs.IncreaseUpTo(E_PSwitchs.TUTTEXT_2, 1);
			} else {
				pData.ActiveImprove(sphere);
			}
			if (sphere.skill == ImproveSkill.NDoubleSlash && sphere.nivel > 2 && lvlEnemies.PlayerGObj != null) {
				lvlEnemies.PlayerGObj.GetComponent<PlayerAnimationController>().UpdateSlashAmount();
			}
			// The point comes from the character being shown; the unassigned-points notice hides
			// when both pools are empty, or only the bearer's in DLC.
			if (checkingBearer) {
				pData.spherePoints--;
			} else {
				pData.spherePointsErgo--;
			}
			skillPoints.text = TextManager.Translate("SkillPoints") + ": " + (checkingBearer ? pData.spherePoints : pData.spherePointsErgo);
			if (pData.spherePoints <= 0) {
				if (pData.spherePointsErgo <= 0 || pData.IsDlc) {
					TextManager.FindTextManager().unasignedPoints.SetActive(false);
				}
			}
			ReloadSpheres();
			ShowSphereInfo(sphere);
		}
		RecalculateMaxHealth();
	}
	
	/// <summary>
	/// Locks the current panel's navigation and every sphere collider while a dialog is open.
	/// </summary>
	private void LockSpheres(bool locked) {
		spherePanels[checkingBearer ? 0 : 1].locked = locked;
		foreach(GameObject sphere in inactiveSpheres) {
			sphere.GetComponent<Collider>().enabled = !locked;
		}
		foreach(GameObject sphere in noneSpheres) {
			sphere.GetComponent<Collider>().enabled = !locked;
		}
	}
	
	/// <summary>
	/// BearerSpheres and ErgoSpheres open a tree with no link start; Ergo is unavailable in DLC.
	/// </summary>
	private void BearerSpheres() {
		checkingBearer = true;
		currLink = ImproveSkill.None;
		CheckSpheres();
	}
	
	private void ErgoSpheres() {
		if (!pData.IsDlc) {
			checkingBearer = false;
			currLink = ImproveSkill.None;
			CheckSpheres();
		}
	}
	
	/// <summary>
	/// The reader starts at the top of each newly opened page.
	/// </summary>
	public void SetScroll(UIScrollBar newScroll) {
		scrollReader = newScroll;
		if (scrollReader != null) { 
			scrollReader.value = 0f; 
		}
	}
}
