/*
 * Keeps player progress in a single MonoBehaviour that survives scene loads; other code reaches it
 * through the static pData. Awake keeps one instance and starts Steam. It copies a newer cloud
 * save into PlayerPrefs before reading the settings string, so cloud data is in place before
 * anything is applied. During play, experience, sphere-table links, gear, inventory and timed
 * buffs feed the stat getters that combat code reads. Saving writes each slot as positional
 * delimited strings in PlayerPrefs, then bundles all slots into '$'-joined blobs for Steam remote
 * storage; loading parses the same layouts back.
 */
using UnityEngine;
using System.Text;
using System.IO;
using System;
using System.Linq;
using System.Collections;
using UnityEngine.PostProcessing;
using Steamworks;

public class PersistentData : MonoBehaviour {
	
	
	/// <summary>
	/// Spawn point and scene of the last checkpoint. SetCheckPoint writes both, the save routines
	/// store them, and LoadGame restores them only when asked to load the level.
	/// </summary>
	[HideInInspector]public string entryPoint;
	[HideInInspector]public string currLevel;
	/// <summary>
	/// Starts empty and is not read anywhere in this class.
	/// </summary>
	protected string currZone = string.Empty;

	/// <summary>
	/// Game switches plus achievement progress. ResetSwitchs swaps in a new object but copies the
	/// achievement string across, so achievements outlive a new game.
	/// </summary>
	[HideInInspector] public PersistentSwitchs Switchs;
    /// <summary>
    /// Counters raised by ActiveImprove once for each newly linked sphere pair and zeroed by
    /// ResetSphereTable. The stat getters scale them: 500 health each for the two base characters,
    /// 1500 for Nameless, 1000 ki or zeon, 5% damage, and 1% crit chance plus 10% crit damage per
    /// point.
    /// </summary>
    protected int bearerExtraHealth;
    protected int ergoExtraHealth;
    protected int extraKi;
    protected int extraZeon;
    protected int bearerExtraPhDmg;
    protected int ergoExtraPhDmg;
    protected int bearerExtraMagDmg;
    protected int ergoExtraMagDmg;
    protected int bearerCrit;
    protected int ergoCrit;
    /// <summary>
    /// Skill-tree entries looked up by FindSphere. Save strings hold one character per entry's
    /// nivel, so a nivel above 9 would shift every later entry when parsed back.
    /// </summary>
    public LvlImprove[] SphereTable;
	/// <summary>
	/// Unspent sphere points for each character. Each gained level adds 2 to both, and a
	/// skill-reset consumable sets both to level × 2.
	/// </summary>
	public int spherePoints;
	public int spherePointsErgo;

	/// <summary>
	/// Cumulative experience. The player level is never stored; checkLvl always derives it from
	/// this value, both on gain and on load.
	/// </summary>
	public float totalExp;
	/// <summary>
	/// Written to PlayerPrefs whenever the stored version differs, and carried in the cloud bundle
	/// header.
	/// </summary>
	public float currentVersion;

	/// <summary>
	/// Non-zero on console builds. It forces a hidden, locked cursor, High antialiasing by default,
	/// and blocks SetCursorVisibility.
	/// </summary>
	public int console;
	public bool cheatsActive;
	public bool showFps;
	public bool asianInput;
	public bool isDemo;
	public bool dualVersion;
	[HideInInspector] public bool savedKeys;

	public Color[] namelessTrails;

	/// <summary>
	/// Current pools saved at checkpoints from the live PlayerAttributes and written into the slot.
	/// They are not the maximums; GetHealth, GetKi and GetZeon compute those.
	/// </summary>
	protected float bearerHealth = 20000;
	protected float ergoHealth = 20000;
	protected float currKi = 10000;
	protected float currZeon = 10000;

	/// <summary>
	/// Skills unlocked by active spheres. ActiveImprove adds a name only once; PresetSkills'
	/// UnlockSkill appends without checking for duplicates.
	/// </summary>
	protected string[] bearerUnlockedSkills = new string[0];
	protected string[] ergoUnlockedSkills = new string[0];

	/// <summary>
	/// Kept equal to checkLvl(totalExp) by Exp, LoadGame and LoadGameFromString.
	/// </summary>
	protected int playerLvl = 1;

	/// <summary>
	/// Level caps: checkLvl stops at maxLevel in the base game and dlcMaxLevel in the DLC.
	/// MaxLevelReached and the level achievements use the same caps.
	/// </summary>
	private int maxLevel = 20;
	private int dlcMaxLevel = 16;

	/// <summary>
	/// Static, so it is shared across scenes and any instance; set only through the static setters
	/// below.
	/// </summary>
	public static float initialGameTime; 
	public static int gameTime; 

	/// <summary>
	/// Chooses which character's sphere entries feed the limit, regen and alchemist bonuses.
	/// ResetAllData returns it to true.
	/// </summary>
	[HideInInspector]public bool usingBearer = true;

	/// <summary>
	/// Three-letter language code from SysLang, the saved config, or the exclusive list; it is
	/// static, so UI code can read it without an instance.
	/// </summary>
	public static string language = "ENG";
	public static E_DLevel dificultyLevel = E_DLevel.MEDIUM;

	/// <summary>
	/// -1 means no slot is loaded. In that state Cheats is true, SaveGame does nothing,
	/// ReloadSwitchs skips loading, and OnDeathReset does not reload from disk.
	/// </summary>
	public int currentSlot = -1;

	public int Slot{
		get{
			return currentSlot;
		}
		set{
			currentSlot = value;
		}
	}

	public bool switch30FPSMode = true;

	/// <summary>
	/// Completion flags: 1 = base game finished, 2 = DLC finished, 3 = both. It is written into
	/// config field 11 and only ever raised when config is read, through Mathf.Max.
	/// </summary>
	private int gameCompleted;

	public Vector2 dockedResolution = new Vector2(1536,864);
	public Vector2 undockedResolution = new Vector2(1280,720);

	public string obtainedTitle;

	public string[] languageExclusive = new string[0];

	public Texture2D visibleCursor;

	public Texture2D invisibleCursor;

	/// <summary>
	/// Indices 0–4 mark base slots 1–5 and indices 5–9 mark DLC slots 1–5. LoadGameConfig fills
	/// them from the stored date and dlc keys, and SaveGame sets them.
	/// </summary>
	private bool[] anySave = new bool[10];

	private int currBearerSkin;
	private int currErgoSkin;
	private int currNamelessSkin;

	private int deadMessengers;

	/// <summary>
	/// Twelve action slots. Slots 0–3 and 4–7 are two ground sets that ActiveImprove fills in pairs
	/// (slot and slot + 4), and slots 8–11 are air slots. An empty string means the slot is
	/// unassigned.
	/// </summary>
	private string[] skillsBearer = new string[]{
		"assaultbegin", 
		"beam3", 
		"launcher", 
		"strongattack", 

		"assaultbegin", 
		"beam3", 
		"launcher", 
		"strongattack", 

		"airmulticombo", 
		"airbeam",
		"diveattackbegin",
		""
	};

	private string[] skillsErgo = new string[]{
		"assaultbegin", 
		"beam", 
		"launcher", 
		"chargeup", 

		"assaultbegin", 
		"beam", 
		"launcher", 
		"chargeup", 

		"relauncher", 
		"airbeam",
		"diveattackbegin",
		""
	};

	/// <summary>
	/// Equipped item ids per slot, with -1 meaning empty. Awake, ResetAllData and
	/// LoadGameFromString size them to 4 slots, or 5 in the DLC.
	/// </summary>
	private int[] gearBearer = new int[0];
	private int[] gearErgo = new int[0];
	/// <summary>
	/// Seconds of play stored in saves. UpdatePlayedTime adds the realtime elapsed since
	/// lastSavedTime and then moves that mark forward.
	/// </summary>
	protected int playedTime;
	protected float lastSavedTime;

	/// <summary>
	/// A skin index from config selects the Resources prefab name under PrefabPlayers; index 0 is
	/// the base prefab that GetBasePrefab loads.
	/// </summary>
	private string[] skinsBearer = new string[] {
		"bearer prefab",
		"bearer skinned",
		"bearer inquisitor",
		"bearer xmas"
	};

	private string[] skinsErgo = new string[] {
		"ergo prefab",
		"ergo trueform",
		"ergo brucelee",
		"ergo bunny"
	};

	private string[] skinsNameless = new string[] {
		"Nameless Player",
		"Nameless Calavera"
	};

	/// <summary>
	/// Rebindable commands. Their order is the order SaveKeySettings writes and LoadKeySettings
	/// reads, so reordering the array breaks saved bindings.
	/// </summary>
	public KeyCommand[] keysInfo = new KeyCommand[0];

	/// <summary>
	/// Cached display settings. antialiasingValue, vSyncValue and frameRateValue mirror what the
	/// setters last applied and feed SaveGameConfig; a frame rate of -1 means the platform default.
	/// </summary>
	private string antialiasingValue = "None";
	private int vSyncValue = 1;
	private int frameRateValue = -1;
	private int defaultFrameRate = -1;
	private float sensibility = 0.5f;
	/// <summary>
	/// Realtime deadline for the debounced PlayerPrefs flush run by SaveConfigSoon.
	/// </summary>
	private float saveConfigAt = 1.0f;
	private string overwrittenSave = string.Empty;
	/// <summary>
	/// Seconds over which a potion's total spreads in GetPotion; HealEffect replaces it with each
	/// new heal's duration.
	/// </summary>
	private float potDuration = 9.0f;

	/// <summary>
	/// Timed buff multipliers, where 1 means no buff. Each buff call keeps the larger of the
	/// current and new value, and ResetBuffs sets them back through the property setters.
	/// </summary>
	protected float FArmorBuff = 1.0f,
					MArmorBuff = 1.0f,
					FDamageBuff = 1.0f,
					MDamageBuff = 1.0f;

	/// <summary>
	/// Each distinct item code appears once and indexes allGear directly; the stack size lives in
	/// allGear[code].amount, not in this array.
	/// </summary>
	protected int[] inventory = new int[0];

	/// <summary>
	/// Wave codes cleared since the last checkpoint. savedCompletedWaves is the checkpoint copy
	/// that OnDeathReset restores.
	/// </summary>
	protected string[] completedWaves = new string[0];

	protected string[] savedCompletedWaves = new string[0];

	/// <summary>
	/// Either 1 or -1, used as an axis multiplier. Config stores "1" when the value is -1.
	/// </summary>
	protected float invertY = 1.0f;
	protected float invertX = 1.0f;

	//Bosses
	private IANode[] ias = new IANode[0];

	private bool visibleMouse = true;

	/// <summary>
	/// Picks the gear array of whichever character the live PlayerAttributes marks as active, so it
	/// needs a player object in the scene.
	/// </summary>
	int[] gear{
		get{
			return GetPlayerAttr.isTheBearer ? gearBearer : gearErgo;
		}
	}

	public int[] GetGear(bool fromBearer){
		return fromBearer ? gearBearer : gearErgo;
	}

	/// <summary>
	/// Takes the trail color from the gear in the first bearer slot when that item defines enough
	/// colors; otherwise it uses namelessTrails at the same index.
	/// </summary>
	public Color GetTrailColor(int colorIndex){
		int gear = GetGear(true).Length > 0 ? GetGear(true)[0] : -1;
		if(gear >= 0 && allGear[gear].trailColors.Length > colorIndex){
			return allGear[gear].trailColors[colorIndex];
		}
		return namelessTrails[colorIndex];
	}

	#region Steam
	// Placeholder: set to the game's Steam app id
	private const uint SteamAppId = 0u;
	/// <summary>
	/// Set only when SteamAPI.Init succeeds. Update, OnEnable, SteamQuit, SteamSave and SteamLoad
	/// all return early without it.
	/// </summary>
	private bool steamInitialized;
	/// <summary>
	/// Raised by StoreSteamStats and cleared by Update once SteamUserStats.StoreStats reports
	/// success.
	/// </summary>
	private bool storeSteamStats;
	SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

	/// <summary>
	/// Forwards Steam's debug text to the Unity log as a warning.
	/// </summary>
	private static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText) {
		Debug.LogWarning(pchDebugText);
	}

	/// <summary>
	/// Kept in a field so the overlay callback registration stays referenced while the object
	/// lives.
	/// </summary>
	protected Callback<GameOverlayActivated_t> steamOverlayActivated;
	#endregion

	public bool isDlc;

	public Gear[] allGear;

	public bool IsDlc{
		get{ return isDlc; }
		set{ isDlc = value; }
	}

	/// <summary>
	/// Any assignment resets the buff to 1 and ignores the assigned value; ResetBuffs relies on
	/// this to clear every buff.
	/// </summary>
	public float GetFArmorBuff{
		get{ 
			return FArmorBuff;
		}
		set{ 
			FArmorBuff = 1f;
		}
	}
	public float GetMArmorBuff{
		get{ 
			return MArmorBuff;
		}
		set{ 
			MArmorBuff = 1f;
		}
	}
	/// <summary>
	/// Adds the low-health limit bonus on top of the timed damage buff.
	/// </summary>
	public float GetFDamageBuff{
		get{ 
			return FDamageBuff + AlLimite; 
		}
		set{ 
			FDamageBuff = 1f;
		}
	}

	/// <summary>
	/// Adds 0.2 only when the active character is at or below 20% health and has at least one level
	/// in its limit sphere. For example, at 15% health with BAlLimite level 1, GetFDamageBuff returns
	/// FDamageBuff + 0.2.
	/// </summary>
	private float AlLimite{
		get{ 
			return GetPlayerAttr.Clamped01Health <= 0.2f && pData.FindSphere(usingBearer ? ImproveSkill.BAlLimite : ImproveSkill.EAlLimite).nivel > 0 ? 0.2f : 0f; 
		}
	}
	public float GetMDamageBuff{
		get{ 
			return MDamageBuff + AlLimite;
		}
		set{ 
			MDamageBuff = 1f;
		}
	}
	/// <summary>
	/// Crit and regen buffs are additive bonuses that rest at 0; their setters reset to 0 whatever
	/// value is assigned.
	/// </summary>
	public float GetCritDmgBuff{
		get{ 
			return critDmgBuff;
		}
		set{ 
			critDmgBuff = 0f;
		}
	}
	public float GetCritChanceBuff{
		get{ 
			return critChanceBuff;
		}
		set{ 
			critChanceBuff = 0f;
		}
	}
	public float GetHealthRegenBuff{
		get{ 
			return healthRegenBuff;
		}
		set{ 
			healthRegenBuff = 0f;
		}
	}
	public float GetKiRegenBuff{
		get{ 
			// Each level of the character's ki-regen sphere adds 0.2; in the DLC, NKIRegen is used
			// for either flag. Example: kiRegenBuff 0.5 with sphere level 2 gives 0.9.
			return kiRegenBuff + pData.FindSphere(IsDlc ? ImproveSkill.NKiRegen : usingBearer ? ImproveSkill.BKiRegen : ImproveSkill.EKiRegen).nivel * 0.2f;
		}
		set{ 
			kiRegenBuff = 0f;
		}
	}
	/// <summary>
	/// Same sum as GetKiRegenBuff, but for an explicitly chosen character instead of usingBearer.
	/// </summary>
	public float GetKiRegenBuffFrom(bool checkingBearer){
		return kiRegenBuff + pData.FindSphere(IsDlc ? ImproveSkill.NKiRegen : checkingBearer ? ImproveSkill.BKiRegen : ImproveSkill.EKiRegen).nivel * 0.2f;
	}
	public float GetZeonRegenBuff{
		get {
			return GetZeonRegenBuffFrom(usingBearer);
		}
		set{ 
			zeonRegenBuff = 0f;
		}
	}
	public float GetZeonRegenBuffFrom(bool checkingBearer){
		// The DLC grants a flat 0.2 only once NZeonRegen is above level 2. The base game adds 0.2
		// per level of the character's zeon sphere, so level 3 gives zeonRegenBuff + 0.6.
		return IsDlc ? (zeonRegenBuff + (pData.FindSphere(ImproveSkill.NZeonRegen).nivel > 2 ? 0.2f : 0f)) : (zeonRegenBuff + pData.FindSphere(checkingBearer ? ImproveSkill.BZeonRegen : ImproveSkill.EZeonRegen).nivel * 0.2f);
	}
	public float GetLifeStealBuff{
		get{ 
			return lifeStealBuff;
		}
		set{ 
			lifeStealBuff = 0f;
		}
	}
	public float InvertY{
		get{ 
			return invertY;
		}
		set{ 
			invertY = value;
		}
	}
	public float InvertX{
		get{ 
			return invertX;
		}
		set{ 
			invertX = value;
		}
	}

	/// <summary>
	/// Returns null when no LevelEnemies or player object exists, for example in menus. Members
	/// that dereference it need a loaded level.
	/// </summary>
	protected PlayerAttributes GetPlayerAttr{
		get{
			LevelEnemies levelEnemies = LevelEnemies.GetLevelEnemies();
			return levelEnemies != null && levelEnemies.PlayerGObj != null ? levelEnemies.PlayerGObj.GetComponent<PlayerAttributes>() : null;
		}
	}

	/// <summary>
	/// True for any positive newGamePlus. In the base game that counter is 0 or 1; in the DLC it is
	/// the run number passed to setDificultyLevel.
	/// </summary>
	public bool IsNewGamePlus{
		get{
			return newGamePlus > 0;
		}
	}

	/// <summary>
	/// Reports whether the last slot saved for the current mode was a New Game+ run, as cached by
	/// LoadGameConfig and SaveGame.
	/// </summary>
	public bool LastSaveGamePlus{
		get{
			return IsDlc ? lastDlcWasPlus : lastWasPlus;
		}
	}

	/// <summary>
	/// Starting from 0, finishing the base game gives 1 and finishing the DLC gives 2. Finishing
	/// the base game when the value is 2 gives 3, as does finishing the DLC when it is 1. The new
	/// value is written straight to config.
	/// </summary>
	public void GameFinished(){
		if(IsDlc){
			gameCompleted = (gameCompleted == 1 || gameCompleted == 3) ? 3 : 2;
		}else{
			gameCompleted = (gameCompleted == 2 || gameCompleted == 3) ? 3 : 1;
		}
		SaveGameConfig();
	}

	/// <summary>
	/// True when the current mode's completion bit is set or both are set. For example, 2 counts
	/// only in the DLC, and 3 counts in either mode.
	/// </summary>
	public bool GameCompleted{
		get{
			return gameCompleted > 2 || (IsDlc ? gameCompleted == 2 : gameCompleted == 1);
		}
	}

	public bool FirstGameCompleted{
		get{
			return gameCompleted > 2 || gameCompleted == 1;
		}
	}

	/// <summary>
	/// Finds the scene instance once and then returns the cached static.
	/// </summary>
	public static PersistentData FindPersistenData(){
		if(pData != null){
			return pData;
		}
		pData = FindObjectOfType(typeof(PersistentData)) as PersistentData;
		return pData;
	}

	public void Awake(){
		// Only the first instance survives. A later copy destroys its own GameObject, leaving the
		// existing pData and its state untouched.
		UnityEngine.Object[] objects = FindSceneObjectsOfType(typeof(PersistentData));
		if ( objects.Length > 1 ){
			
			DestroyObject(this.gameObject);
		}else{
			// Assigned before anything else because PresetSkills and other helpers below read
			// pData.
			pData = this;

			#region Steam
			try{
				// With this local false, the outer check always passes and the restart-and-init
				// branch below is the one that runs.
				bool runInEditor = false;
				if (SteamAPI.IsSteamRunning() || !runInEditor) {
					if (!Packsize.Test())
					{
						Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
					}
					if (!DllCheck.Test())
					{
						Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
					}
					if (runInEditor)
					{
						byte[] ticket = new byte[1024];
						uint pcbTicket;
						HAuthTicket hTicket = SteamUser.GetAuthSessionTicket(ticket, 1024, out pcbTicket);
						
						if(hTicket != HAuthTicket.Invalid && pcbTicket != 0){
							EBeginAuthSessionResult res = SteamUser.BeginAuthSession(ticket, (int)pcbTicket, SteamUser.GetSteamID());
							if (SteamUser.UserHasLicenseForApp(SteamUser.GetSteamID(), (AppId_t)SteamAppId) == EUserHasLicenseForAppResult.k_EUserHasLicenseResultHasLicense)
							{
								steamInitialized = SteamAPI.Init();
								if (steamInitialized) {
									SteamLoad();
									SteamUserStats.RequestCurrentStats();
								}else{
									Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
								}
							}
						}
					}else{
						// When the game was not started through Steam, Steam relaunches it and
						// this process quits before touching any settings.
						if (SteamAPI.RestartAppIfNecessary( (AppId_t)SteamAppId)){
							Application.Quit();
							return;
						}			
						// SteamLoad copies newer cloud saves into PlayerPrefs here, before
						// LoadGameConfig below reads them, so cloud config takes effect on this
						// launch.
						steamInitialized = SteamAPI.Init();
						if (steamInitialized) {
							SteamLoad();
							SteamUserStats.RequestCurrentStats();
						}else{
							Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
						}
					}
				}
			}catch(Exception e){
				Debug.Log(e);
			}
			#endregion
			GetSystemLang();

			// Captured before the saved config changes the target frame rate, so DefaultConfig can
			// restore it.
			defaultFrameRate = Application.targetFrameRate;

			// Console builds start with a hidden, locked software cursor; SetCursorVisibility
			// later refuses to change it.
			if(console > 0){
				InvertY = 1;
				Cursor.SetCursor(invisibleCursor, Vector2.zero, CursorMode.ForceSoftware);
				Cursor.visible = false;
				Cursor.lockState = CursorLockMode.Locked;
			}
			LoadGameConfig();

			// Keeps this object, and the state it holds, across scene loads.
			DontDestroyOnLoad(this);
			// Without a loaded slot, default skills are unlocked. The DLC also gets its own ground
			// and dive layout in place of the base bearer defaults.
			if (Slot == -1) {
				PresetSkills ();
				if (IsDlc) {
					skillsBearer = new string[]{
						"carga", 
						"doubleslash", 
						"launcher", 
						"",

						"carga", 
						"doubleslash", 
						"launcher", 
						"",

						"dive", 
						"", 
						"dive", 
						""
					};
				}
			}
			// Gear slots start empty (-1), with one more slot in the DLC; the inventory and
			// consumable shortcuts start empty too.
			gearBearer = new int[IsDlc ? 5 : 4];
			gearErgo = new int[IsDlc ? 5 : 4];
			inventory = new int[0];

			for(int i = 0; i < gearBearer.Length; i++){
				gearBearer[i] = -1;
				gearErgo[i] = -1;
			}

			assignedConsumable = new int[3];
			for(int i = 0; i < assignedConsumable.Length; i++){
				assignedConsumable[i] = -1;
			}

			if(ias == null){
				ias = new IANode[0];
			}

			// Pushes the language chosen by GetSystemLang and LoadGameConfig to the UI, if the UI
			// exists yet.
			UIIntergate intergate = UIIntergate.GetIntergate();
			if(intergate != null){
				intergate.ReloadLanguage(language);
			}
		}
	}

	/// <summary>
	/// Exact, case-sensitive match against the exclusive language codes.
	/// </summary>
	bool LangIsExclusive(string checkLang){
		foreach(string exclusive in languageExclusive){
			if(exclusive == checkLang) return true;
		}
		return false;
	}

	/// <summary>
	/// Awake runs before OnEnable, so steamInitialized is already known here. Without Steam, no
	/// overlay callback is registered.
	/// </summary>
	void OnEnable() {
		if (!steamInitialized) {
			return;
		}
		steamOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnSteamOverlayActivated);
	}

	/// <summary>
	/// Opening the Steam overlay opens the pause menu, but only where the level allows pausing.
	/// </summary>
	void OnSteamOverlayActivated(GameOverlayActivated_t pCallback) {
		if (pCallback.m_bActive != 0) {
			LevelEnemies levelEnemies = LevelEnemies.GetLevelEnemies();
			if(levelEnemies != null && levelEnemies.PauseAvailable){
				levelEnemies.OpenMenu();
			}
		}
	}

	/// <summary>
	/// Duplicates destroyed in Awake also get OnDisable. Only the instance held in pData shuts
	/// Steam down.
	/// </summary>
	void OnDisable() {
		if(pData != this){
			return;
		}
		SteamQuit ();
	}

	public void SteamQuit(){
		if (!steamInitialized) {
			return;
		}
		try{
			SteamAPI.Shutdown();
		}catch(Exception e){
			Debug.LogError(e);
		}
	}

	public void StoreSteamStats(){
		storeSteamStats = true;
	}

	public bool SteamInitialized(){
		return steamInitialized;
	}


	/// <summary>
	/// Steam callbacks, such as the overlay event, fire only while this pump runs each frame.
	/// </summary>
	void Update() {
		if (!steamInitialized) {
			return;
		}
		// Run Steam client callbacks
		SteamAPI.RunCallbacks();
		if(storeSteamStats){
			// The flag stays set while StoreStats fails, so the upload is retried every frame
			// until it succeeds.
			storeSteamStats = !SteamUserStats.StoreStats();
		}
	}

	/// <summary>
	/// When an exclusive list exists, the system language is used only if it is on the list;
	/// otherwise the first listed code is used.
	/// </summary>
	void GetSystemLang(){
		if(languageExclusive.Length > 0){
			if(LangIsExclusive(SysLang())){
				language = SysLang();
			}else{
				language = languageExclusive[0];
			}
		}else{
			language = SysLang();
		}
	}

	/// <summary>
	/// Languages without a case here fall back to "ENG".
	/// </summary>
	string SysLang(){
		switch(Application.systemLanguage){
		case SystemLanguage.Korean :
			return "KOR";
		case SystemLanguage.Spanish :
			return "ESP";
		case SystemLanguage.French :
			return "FRE";
		case SystemLanguage.Japanese :
			return "JAP";
		case SystemLanguage.ChineseSimplified :
			return "CHI";
		case SystemLanguage.ChineseTraditional :
			return "TCH";
		case SystemLanguage.Italian :
			return "ITA";
		default :
			return "ENG";
		}
	}

	/// <summary>
	/// Restores factory settings: base skins, system language, platform antialiasing, vsync on, the
	/// captured default frame rate, and cleared completion flags. It also resets the achievement
	/// switches.
	/// </summary>
	void DefaultConfig(){
		LevelEnemies.bearerPrefab = null;
		LevelEnemies.ergoPrefab = null;
		currBearerSkin = 0;
		currErgoSkin = 0;
		currNamelessSkin = 0;
		GetSystemLang();
		GameConfig.DeleteInstance();
		SetAntialiasing(DefaultAntialiasing);
		SetVSync(1);
		SetFrameRate(defaultFrameRate);
		InvertY = console > 0 ? -1 : 1;
		InvertX = 1;
		gameCompleted = 0;
        Switchs.ResetAchievements(IsDlc, false);
	}

	private int logoState;

	/// <summary>
	/// The setter only raises the value. For example, setting 1 while it is 2 keeps 2.
	/// </summary>
	public int LogoState{
		get{
			return logoState;
		}
		set{
			logoState = Mathf.Max(logoState, value);
		}
	}

	private string DefaultAntialiasing{
		get{
			return console > 0 ? "High" : "None";
		}
	}

    public int[] assignedConsumable;

	/// <summary>
	/// Writes a positional, semicolon-joined string. LoadGameConfig reads index 7 as Y inversion,
	/// 11 as completion, 12–13 and 18 as skins, 15 as achievements, 16 as blur and 17 as X
	/// inversion, so new fields must only be appended at the end. The string is then flushed and
	/// pushed to Steam soon, since Awake copies the cloud's config over the local one.
	/// </summary>
	public void SaveGameConfig(){
		PlayerPrefsWrapper.SetString("config", antialiasingValue + ";"
								   + vSyncValue + ";"
								   + frameRateValue + ";"
								   + (GameConfig.Instance.showEnemyDamages ? 1 : 0) + ";"
								   + (GameConfig.Instance.showPlayerDamages ? 1 : 0) + ";"
								   + (GameConfig.Instance.autoRotateCam ? 1 : 0) + ";"
								   + (GameConfig.Instance.showMinimap ? 1 : 0) + ";"
								   + (InvertY == -1f ? 1 : 0) + ";"
								   + (GameConfig.Instance.showEnemyLifebars ? 1 : 0) + ";"
								   + (GameConfig.Instance.smoothCamMov ? 1 : 0) + ";"
								   + language + ";"
								   + gameCompleted + ";"
								   + GetBearerIndexSkin + ";"
								   + GetErgoIndexSkin + ";"
								   + logoState + ";" 
								   + Switchs.AchievementsForSave() + ";" 
								   + blurValue + ";" + (InvertX == -1 ? 1 : 0)
								   + ";" + GetNamelessIndexSkin);
		SaveConfigAsap();
	}

	/// <summary>
	/// Slot numbers of 0 or less count as not New Game+. Otherwise the slot's stored difficulty of
	/// 3 or more (NEWGAMEPLUS) decides.
	/// </summary>
	private bool DlcIsGamePlus(int dlcSlot){
		return dlcSlot > 0 ? GetDlcDificulty(PlayerPrefsWrapper.GetString("dlc" + dlcSlot, "")) >= (int)E_DLevel.NEWGAMEPLUS : false;
	}

	/// <summary>
	/// Prefers field 17 of a DLC save string. Older strings without it fall back to 1 when the
	/// difficulty in field 1 is 3 or more, else 0.
	/// </summary>
	private int GetDlcGamePlus(string savedInfo){
		if(!string.IsNullOrEmpty(savedInfo) && savedInfo != "null"){
			string[] infos = savedInfo.Split(new char[] {'+'});
			return infos.Length > 17 ? int.Parse(infos[17]) : (int.Parse(infos[1]) >= (int)E_DLevel.NEWGAMEPLUS ? 1 : 0);
		}
		return 0;
	}

	/// <summary>
	/// An empty or "null" string counts as HARD; otherwise field 1 of the '+'-separated save is
	/// parsed.
	/// </summary>
	private int GetDlcDificulty(string savedInfo){
		if(!string.IsNullOrEmpty(savedInfo) && savedInfo != "null"){
			string[] infos = savedInfo.Split(new char[] {'+'});
			return int.Parse(infos[1]);
		}
		return (int)E_DLevel.HARD;
	}

	void LoadGameConfig(){
		// Caches the last used slots and whether they were New Game+ runs, for LastSaveGamePlus.
		lastSlot = PlayerPrefsWrapper.GetInt("lastSlot", 0);
		if(lastSlot > 0){
			lastWasPlus = PlayerPrefsWrapper.GetInt("dificultyLevel" + lastSlot, 0) >= (int)E_DLevel.NEWGAMEPLUS;
		}
		lastDlcSlot = PlayerPrefsWrapper.GetInt("lastDlcSlot", 0);
		if(lastDlcSlot > 0){
			lastDlcWasPlus = DlcIsGamePlus(lastDlcSlot);
		}

		// Slots 1–5 count as saved when their date string exists, and DLC slots 1–5 when their dlc
		// string exists; the results fill anySave[0..9].
		for (int i = 1; i <= 10; i++) {
			if (i <= 5) {
				if (!string.IsNullOrEmpty (PlayerPrefsWrapper.GetString ("dateString" + i, null))) {
					anySave[i-1] = true;
				}
			} else {
				if (!string.IsNullOrEmpty (PlayerPrefsWrapper.GetString ("dlc" + (i-5), null))) {
					anySave[i-1] = true;
				}
			}
		}
		if (PlayerPrefsWrapper.GetFloat ("version", currentVersion) != currentVersion) {
			PlayerPrefsWrapper.SetFloat ("version", currentVersion);
			PlayerPrefsWrapper.Save ();
		}

		// The default string built when no config is stored mirrors SaveGameConfig's first 15
		// fields. Fields 11–14 are zero.
		string config = PlayerPrefsWrapper.GetString("config", DefaultAntialiasing + ";" + (console > 0 ? 1 : 0) + ";" + Application.targetFrameRate + ";"
								   + (GameConfig.Instance.showEnemyDamages ? 1 : 0) + ";"
								   + (GameConfig.Instance.showPlayerDamages ? 1 : 0) + ";"
								   + (GameConfig.Instance.autoRotateCam ? 1 : 0) + ";"
								   + (GameConfig.Instance.showMinimap ? 1 : 0) + ";"
								   + (console > 0 ? 1 : 0) + ";"
								   + (GameConfig.Instance.showEnemyLifebars ? 1 : 0) + ";"
								   + (GameConfig.Instance.smoothCamMov ? 1 : 0) + ";"
								   + language+ ";0;0;0;0");
		// Every field is guarded by a length check, so shorter config strings from older saves
		// still load and leave the rest unchanged.
		string[] configVars = config.Split (new char[] {';'});
		if(configVars.Length > 0){
			SetAntialiasing(configVars[0]);			
		}
		if(configVars.Length > 1){
			SetVSync(int.Parse(configVars[1]));
		}
		if(configVars.Length > 2){
			SetFrameRate(int.Parse(configVars[2]));
		}
		if(configVars.Length > 3){
			GameConfig.Instance.showEnemyDamages = configVars[3] == "1";
		}
		if(configVars.Length > 4){
			GameConfig.Instance.showPlayerDamages = configVars[4] == "1";
		}
		if(configVars.Length > 5){
			GameConfig.Instance.autoRotateCam = configVars[5] == "1";
		}
		if(configVars.Length > 6){
			GameConfig.Instance.showMinimap = configVars[6] == "1";
		}
		if(configVars.Length > 7){
			InvertY = configVars[7] == "1" ? -1 : 1;
		}
		if(configVars.Length > 8){
			GameConfig.Instance.showEnemyLifebars = configVars[8] == "1";
		}
		if(configVars.Length > 9){
			GameConfig.Instance.smoothCamMov = configVars[9] == "1";
		}
		// A stored language is accepted only if it is allowed by the exclusive list, when one
		// exists.
		if(configVars.Length > 10){
			if(languageExclusive.Length > 0){
				if(LangIsExclusive(configVars[10])){
					language = configVars[10];
				}
			}else{
				language = configVars[10];
			}
		}
		// Completion can only rise here, so a config string with a lower value never clears it.
		if(configVars.Length > 11){
			gameCompleted = Mathf.Max(gameCompleted, int.Parse(configVars[11]));
		}
		// Skins are applied through the UI, so without an UIIntergate the saved skin indices are
		// not applied.
		if(configVars.Length > 12){
			if(UIIntergate.GetIntergate() != null){
				UIIntergate.GetIntergate().SetSkin(PlayerNames.Bearer, int.Parse(configVars[12]));
			}
		}
		if(configVars.Length > 13){
			if(UIIntergate.GetIntergate() != null){
				UIIntergate.GetIntergate().SetSkin(PlayerNames.Ergo, int.Parse(configVars[13]));
			}
		}
		if(configVars.Length > 14){
			logoState = int.Parse(configVars[14]);
		}
		if(configVars.Length > 15){
			Switchs.SetAchievements(configVars[15]);
		}
		if(configVars.Length > 16){
			SetMotionBlur(int.Parse(configVars[16]));
		}
		if(configVars.Length > 17){
			InvertX = configVars[17] == "1" ? -1 : 1;
		}
		if(configVars.Length > 18){
			if(UIIntergate.GetIntergate() != null){
				UIIntergate.GetIntergate().SetSkin(PlayerNames.Nameless, int.Parse(configVars[18]));
			}
		}
		// Falls back to the system or first exclusive language if the result is still not allowed.
		if(languageExclusive.Length > 0 && !LangIsExclusive(language)){
			GetSystemLang();
		}
		// SetAntialiasing records a value only when a main camera exists; this call re-applies
		// whatever value is current.
		SetAntialiasing(antialiasingValue);			
		LoadKeySettings();
		SetVSync(vSyncValue);
		// Sensitivity and volumes live in separate PlayerPrefs keys, not in the config string; the
		// setters below update them.
		sensibility = PlayerPrefsWrapper.GetFloat("sensibility", 0.5f);
		GameConfig.Instance.SfxVolume = PlayerPrefsWrapper.GetFloat("sfx", 0.5f);
		GameConfig.Instance.SetMusic(PlayerPrefsWrapper.GetFloat("music", 0.5f));
		GameConfig.Instance.VoiceVolume = PlayerPrefsWrapper.GetFloat("voices", 0.5f);
	}

	/// <summary>
	/// Scans anySave[5..9] for DLC slots or anySave[0..4] for base slots.
	/// </summary>
	public bool AnySave(bool dlcSave){
		for(int i = dlcSave ? 5 : 0; i < (dlcSave ? 10 : 5); i++){
			if(anySave[i]) return true;
		}
		return false;
	}

	/// <summary>
	/// Slot numbers start at 1, so slot 1 reads anySave[0].
	/// </summary>
	public bool SlotSaved(int slot){
		return anySave [slot-1];
	}

	/// <summary>
	/// Cheats are always on when no save slot is loaded.
	/// </summary>
	public bool Cheats{
		get{
			return currentSlot == -1 || cheatsActive;
		}
	}

	public void SetCheckPoint(string levelName, string spawnPoint, bool resetCompletedWaves, bool fullyRecovered, bool saveGame){
		// Wave progress is kept only within the same level, unless a reset is requested.
		if(currLevel != levelName || resetCompletedWaves){
			completedWaves = new string[0];
		}
		// A copy, not a shared reference, so waves cleared after this checkpoint are lost on
		// death.
		savedCompletedWaves = new string[completedWaves.Length];
		for(int i = 0; i < completedWaves.Length; i++){
			savedCompletedWaves[i] = completedWaves[i];
		}
		// Player attributes must be captured before currLevel changes, and before SaveGame
		// serializes them.
		if(saveGame)SavePlayerAttributes(GetPlayerAttr, fullyRecovered);
		currLevel = levelName;
		entryPoint = spawnPoint;
		// Without a disk save, BossSave keeps a full snapshot string in memory; LoadGame prefers
		// that snapshot until SaveGame or SavesFromMenu clears it.
		if(saveGame){
			SaveGame();
		}else{
			BossSave();
		}
	}

	public void ResetSwitchs(){
		// The achievement string is read before the switches are replaced and then reapplied, so
		// achievements survive a switch reset.
		string before = Switchs != null ? Switchs.AchievementsForSave() : string.Empty;
		Switchs = new PersistentSwitchs();
		Switchs.SetAchievements(before);
		if (IsDlc) {
			pData.Switchs.Active (E_PSwitchs.GAIA_NAMELESS06);
			pData.Switchs.Active (E_PSwitchs.GAIA_ENTRY01);
			pData.Switchs.Active (E_PSwitchs.GAIA_ENTRY02);
		} else {
			// In the base game, every switch from ENTERDOOR_4 through LIGHTDIALOG starts active;
			// the DLC starts with three specific switches on.
			for(int i = (int)E_PSwitchs.ENTERDOOR_4; i <= (int)E_PSwitchs.LIGHTDIALOG; i++){
				Switchs.Active((E_PSwitchs)i);
			}
		}
	}

	/// <summary>
	/// Re-reads this slot's switches from PlayerPrefs and discards in-memory changes.
	/// </summary>
	public void ReloadSwitchs(){
		if (currentSlot != -1) {
			Switchs.LoadData (PlayerPrefsWrapper.GetString ("switchs" + Slot));
		}
	}

	/// <summary>
	/// Reloads the slot, or the in-memory boss snapshot, then restores the checkpoint wave list and
	/// clears potions and buffs.
	/// </summary>
	public void OnDeathReset(bool reloadSlot){
		if (Slot != -1) {
			LoadGame (Slot, reloadSlot);
		}
		completedWaves = new string[savedCompletedWaves.Length];
		for(int i = 0; i < savedCompletedWaves.Length; i++){
			completedWaves[i] = savedCompletedWaves[i];
		}
		ResetBuffs();
	}

	public bool StartsCleared(string waveCode){
		foreach(string word in completedWaves){
			if(word == waveCode){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Appends without checking for duplicates; StartsCleared only needs one match.
	/// </summary>
	public void ClearedWave(string waveCode){
		Array.Resize<string>(ref completedWaves, completedWaves.Length + 1);
		completedWaves[completedWaves.Length-1] = waveCode;
	}

	void DebugWaves(){
		foreach(string word in completedWaves){
			Debug.Log("Completed Wave: " + word);
		}
		foreach(string word in savedCompletedWaves){
			Debug.Log("Saved CompletedWave: " + word);
		}
	}

	#region Lvl and Exp Related

	public bool Exp(float exp)
	{
		LevelEnemies levelEnemies = LevelEnemies.GetLevelEnemies ();
		// Experience counts when the level allows it and at least one of these holds: the
		// ENTER_THE_ARCANE switch is on, the run is New Game+, no slot is loaded, or the DLC is
		// active.
		return Exp (exp, (levelEnemies == null || levelEnemies.ExpAvailable) && (pData.Switchs.IsActive (E_PSwitchs.ENTER_THE_ARCANE) || IsNewGamePlus || pData.currentSlot == -1 || pData.IsDlc));
	}

	/// <summary>
	/// Returns true only when the level rises. Each level gained gives 2 sphere points to both
	/// characters. For example, a jump from level 3 to 5 adds 4 to each.
	/// </summary>
	public bool Exp(float exp, bool canGainExp){
		if (!canGainExp) {
			return false;
		}
		totalExp += exp;
		int newLvl = checkLvl ();
		
		if (newLvl > playerLvl) {
			spherePoints += (newLvl - playerLvl) * 2;
			spherePointsErgo += (newLvl - playerLvl) * 2;
			playerLvl = newLvl;	
			// Progress toward the level achievement is the new level out of the mode's cap.
			Switchs.SetAchievement(IsDlc ? Achievements.DLC_MAXLEVEL : Achievements.MAX_LEVEL, SwitchTriggerType.IncreaseUpTo, newLvl, IsDlc ? dlcMaxLevel : maxLevel);
			return true;
		}
		return false;
	}

	public int GetPlayerLevel(){ 
		return playerLvl;
	}

	private int checkLvl() {
		return checkLvl (totalExp);
	}

	public bool MaxLevelReached(){
		return GetPlayerLevel () == (IsDlc ? dlcMaxLevel : maxLevel);
	}

	/// <summary>
	/// Walks cumulative thresholds and stops at the cap. For example, with 2300 exp, 1000 is
	/// passed, then 2250 (1000 + 1250) is passed, then 3750 is not, so the level is 3.
	/// </summary>
	public int checkLvl(float currExp) {
		int i = 1;
		float expReq = ThisLevelExpReq (i);
		while (currExp >= expReq) {
			if (i == (IsDlc ? dlcMaxLevel : maxLevel)) {
				break;
			}
			i++;
			expReq += ThisLevelExpReq (i);
		}
		return i;
	}

	/// <summary>
	/// Each level costs 250 more than the previous one. Level 1 needs 1000 and level 3 needs 1500.
	/// </summary>
	public float ThisLevelExpReq(int level)
	{
		int expMin = 1000;
		int expRate = 250;

		return expMin + expRate * (level - 1);
	}

	/// <summary>
	/// Sums the costs of all lower levels, so TotalLevelExpReq(3) = 1000 + 1250 = 2250, and level 1
	/// needs 0.
	/// </summary>
	public float TotalLevelExpReq(int level)
	{
		float exp = 0;

		for (int i = 1;i<level;i++) {
			exp += ThisLevelExpReq(i);
		}
		return exp;
	}

	#endregion

	/// <summary>
	/// Reads the active character's gear, so it depends on a live player. Slots past the array
	/// length return -1.
	/// </summary>
	public int getCurrentGear(int slot)
	{
		if (gear != null && slot < gear.Length) {
			return gear [slot];
		} else {
			return -1;
		}
	}

	/// <summary>
	/// Linear search by Gear.id. Unknown ids, including -1, return null.
	/// </summary>
	public Gear getGear(int id){
		foreach (Gear gear in allGear) {
			if (gear.id == id){
				return gear;
			}
		}
		return null;
	}

	public float getGearsMult(MultType type, bool isTheBearer){
		return getMult(type, GetGear(isTheBearer));
	}

	/// <summary>
	/// Bonuses stack additively, each contributing its multiplier minus 1. For example, gear at 1.1
	/// and 1.2 gives 1 + 0.1 + 0.2 = 1.3; empty slots (-1) are skipped.
	/// </summary>
	public float getMult(MultType type, int[] gearsUsed){
		float mult = 1f;
		for(int i = 0; i < gearsUsed.Length; i++){
			if(gearsUsed[i] != -1){
				mult += allGear[gearsUsed[i]].getMult(type) - 1;
			}
		}
		return mult;
	}

	public float GetHealth(PlayerNames player){

		switch (player) 
		{
		case PlayerNames.Bearer :
			return 20000 + 500 * bearerExtraHealth;
		case PlayerNames.Ergo:
			return 20000 + 500 * ergoExtraHealth;
		case PlayerNames.Nameless:
			// Nameless health scales by 1 plus each equipped item's MaxHealth value. For example,
			// 2 extra-health points and one item with 0.1 gives (15500 + 3000) × 1.1 = 20350.
			float mult = 1f;
			for(int i = 0; i < gearBearer.Length; i++){
				Gear gear = getGear(gearBearer[i]);
				if(gear != null){
					mult += gear.getMult(MultType.MaxHealth);
				}
			}
			return (15500 + 1500 * bearerExtraHealth) * mult;
		default:
			return 20000;
		}
	}

	public float GetCurrHealth(bool isTheBearer)
	{
		return isTheBearer ? bearerHealth : ergoHealth;
	}

	/// <summary>
	/// Both characters share one ki maximum, so the flag does not change the result; the same holds
	/// for GetZeon.
	/// </summary>
	public float GetKi(bool isTheBearer){
		return 10000 + 1000 * extraKi;
	}

	public float GetCurrKi()
	{
		return currKi;
	}

	public float GetZeon(bool isTheBearer){
		return 10000 + 1000 * extraZeon;
	}

	public float GetCurrZeon()
	{
		return currZeon;
	}

	/// <summary>
	/// slot must be 0–11 for the 12-slot arrays; there is no bounds check.
	/// </summary>
	public void setSkill(string newSkill, int slot, bool isBearer){
		if (isBearer) {
			skillsBearer [slot] = newSkill;
		} else {
			skillsErgo [slot] = newSkill;
		}
	}

	public string getSkill(int slot, bool isBearer)
	{
		if (isBearer) {
			return skillsBearer [slot];
		} 
		return skillsErgo [slot];		
	}

	/// <summary>
	/// Checks only the active character's gear.
	/// </summary>
	public bool usingGear(int gearID){
		for (int i = 0; i < gear.Length; i ++) {
			if (gear [i] == gearID) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Uses the live player to choose the character, so it needs a loaded level.
	/// </summary>
	public void setGear (int newGear, int slot) {
		setGear (newGear, slot, GetPlayerAttr.isTheBearer);
	}

	public void setGear (int newGear, int slot, bool isBearer) {

		if (isBearer) {
			// For the bearer, nothing happens when the item does not change. In the DLC, a change
			// reloads the player's weapon model straight away.
			if(newGear != gearBearer [slot]){
				gearBearer [slot] = newGear;
				if(IsDlc){
					LevelEnemies levelEnemies = LevelEnemies.GetLevelEnemies();
					if(levelEnemies != null && levelEnemies.PlayerGObj != null){
						levelEnemies.PlayerGObj.GetComponent<PlayerBehaviour>().LoadWeapon();
					}
				}
			}
		} else {
			gearErgo [slot] = newGear;
		}
	}

	/// <summary>
	/// Soul currency. Saved per slot, and raised by consumables and by duplicate pickups that are
	/// already at their cap.
	/// </summary>
	public int coins;

	/// <summary>
	/// Shared instance set in Awake. Many members call through it rather than this, so it must be
	/// assigned first.
	/// </summary>
	public static PersistentData pData;

	private int loading;
	private int saving;

    /// <returns><c>true</c>, if to inventory was addeded, <c>false</c> otherwise.</returns>
    /// <param name="itemCode">Item code.</param>
    public bool AddToInventory(int itemCode){
		// An item already held gains one in its stack. When the stack is full, the pickup is
		// converted into its coste in coins and the method returns false.
		foreach(int item in inventory){
			if(item == itemCode){
				Gear gear = allGear[item];
				if(gear.CanHaveMore()){
					gear.amount ++;
                    LevelEnemies.GetLevelEnemies().LastItem = itemCode;
					return true;
				}else{
					TextManager txtManager = TextManager.FindTextManager();
					if(txtManager != null){
						txtManager.PickUpSouls();
					}
					coins += gear.coste;
					return false;
				}
			}
		}
		// A new code appends one inventory entry with amount 1. Both paths record LastItem, so
		// they need a live LevelEnemies.
		Array.Resize<int>(ref inventory, inventory.Length+1);
		inventory [inventory.Length - 1] = itemCode;
		allGear [itemCode].amount++;
        LevelEnemies.GetLevelEnemies().LastItem = itemCode;
        return true;
	}

	/// <summary>
	/// Potion pools. remaining* drains over time while total* keeps the size of the last potion,
	/// which sets the drain rate.
	/// </summary>
	protected float 	remainingHpPot,
						remainingKiPot,
						remainingZeonPot,
						totalHpPot,
						totalKiPot,
						totalZeonPot,
						critDmgBuff,
						critChanceBuff,
						healthRegenBuff,
						kiRegenBuff,
						zeonRegenBuff,
						lifeStealBuff;


	/// <summary>
	/// Each call releases total × deltaTime / potDuration, capped by what remains. For example,
	/// 3000 hp over 9 s at 0.5 s steps gives about 166.7 per call for 18 calls.
	/// </summary>
	public Vector3 GetPotion(float deltaTime){
		float hpResult = Mathf.Min(remainingHpPot, totalHpPot * (deltaTime / potDuration));
		remainingHpPot -= hpResult;
		float kiResult = Mathf.Min(remainingKiPot, totalKiPot * (deltaTime / potDuration));
		remainingKiPot -= kiResult;
		float zeonResult = Mathf.Min(remainingZeonPot, totalZeonPot * (deltaTime / potDuration));
		remainingZeonPot -= zeonResult;

		// The potion icon hides only once all three pools are fully drained.
		if(remainingHpPot == 0 && remainingKiPot == 0 && remainingZeonPot == 0){
			BarManager.FindBarManager().ShowIcon(BarManager.IconTypes.Potion, false, false);
		}
		return new Vector3(hpResult, kiResult, zeonResult);
	}

	/// <summary>
	/// Each level of the character's alchemist sphere adds 50% to potency and duration. Level 2
	/// gives 2×.
	/// </summary>
	private float GetAlchemistMult{
		get{
			return 1f + FindSphere(usingBearer ? ImproveSkill.BAlchemist : ImproveSkill.EAlchemist).nivel * 0.5f;
		}
	}

	/// <summary>
	/// A new heal replaces the running one only when its amount is larger than what remains. A
	/// weaker potion is ignored and does not restart the timer.
	/// </summary>
	public bool HealEffect(float duration, float healAmount){
		if(healAmount > remainingHpPot){
			BarManager barManager = BarManager.FindBarManager();
			barManager.ShowIcon(BarManager.IconTypes.Potion, false, true);
			barManager.SetIconTimer(BarManager.IconTypes.Potion, duration);
			remainingHpPot = totalHpPot = healAmount;
			potDuration = duration;
			return true;
		}
		return false;
	}

	public void UseConsumable(Gear consumable){
		if (consumable != null && consumable.id != -1 && consumable.amount > 0){
			// In the DLC, equipped items' PotionUp values add to the alchemist multiplier, but
			// only while a level is loaded.
			float doubleAlchemist = GetAlchemistMult;
			LevelEnemies levelenemies = LevelEnemies.GetLevelEnemies();
			if(levelenemies != null){
				levelenemies.PlayItemUsedSound();
				if(pData.IsDlc){
					for(int i = 0; i < gearBearer.Length; i ++){
						Gear gear = getGear(gearBearer[i]);
						if(gear != null){
							doubleAlchemist += gear.getMult(MultType.PotionUp);
						}
					}
				}
			}
			// Heal duration scales with potency. For example, a multiplier of 1.5 gives a 13.5 s
			// heal.
			if(HealEffect(9 * doubleAlchemist, consumable.onConsumeHP * doubleAlchemist)){
			}
			// Ki and zeon follow the same rule as health: only a larger new amount replaces the
			// remaining pool.
			if(consumable.onConsumeKi * doubleAlchemist > remainingKiPot){
				remainingKiPot = totalKiPot = consumable.onConsumeKi * doubleAlchemist;
			}
			if(consumable.onConsumeZeon * doubleAlchemist > remainingZeonPot){
				remainingZeonPot = totalZeonPot = consumable.onConsumeZeon * doubleAlchemist;
			}
			// Experience items use the gated Exp overload and show level-up and exp UI through
			// LevelEnemies.
			if(consumable.onConsumeExp > 0){
				if(Exp(consumable.onConsumeExp)){
					levelenemies.LevelUp();
				}
				levelenemies.ShowExp(consumable.onConsumeExp);
			}
			if(consumable.onConsumeSouls > 0){
				TextManager.FindTextManager().PickUpSouls();
				coins += consumable.onConsumeSouls;
			}
			foreach(Buffs buff in consumable.buffs){
				UseBuff(buff, doubleAlchemist);
			}
			// Resetting skills refunds level × 2 points, plus 2 for the bearer in the DLC. It then
			// clears slots and the sphere table and reloads skills on the live characters.
			if(consumable.resetSkills){
				spherePoints = spherePointsErgo = GetPlayerLevel() * 2;
				if(pData.IsDlc){
					spherePoints += 2;
				}
				UnassignAllSkills();
				ResetSphereTable();
				levelenemies.GetBearer().GetComponent<PlayerAnimationController>().LoadSkills();
				if(!pData.IsDlc){
					levelenemies.GetErgo().GetComponent<PlayerAnimationController>().LoadSkills();
				}
			}
			// consumeSpecial 0 triggers a SearchOrb in the scene, or shows a tutorial hint when
			// none exists.
			if(consumable.consumeSpecial == 0){
				SearchOrb searchOrb = FindObjectOfType<SearchOrb>();
				if(searchOrb != null){
					searchOrb.Search();		
				}else{
					TextManager.FindTextManager().ShowTutorialText("searchorb0", 6);
				}
			}
			// Only items marked destroyedOnConsume lose a unit.
			if(consumable.destroyedOnConsume){
				DecreaseFromInventory(consumable.id);
			}
		}
	}

	/// <summary>
	/// Decrements the first matching stack. When it reaches 0, every later entry shifts left and
	/// the last one is cut. For example, [3,7,9] with item 7 at amount 1 becomes [3,9].
	/// </summary>
	public void DecreaseFromInventory(int itemCode){
		Gear gear = getGear(itemCode);
		int count = 1;
		for(int i = 0; i < inventory.Length; i++){
			Gear item = allGear[inventory[i]];
			if(count == 1 && item.CompareTo(gear)){
				item.amount--;
				count--;
				if(item.amount <= 0){
					count--;
				}
			}
			if(count < 0){
				if(i + 1 < inventory.Length){
					inventory[i] = inventory[i+1];
				}else{
					Array.Resize<int>(ref inventory, inventory.Length-1);
				}
			}
		}
	}

	public int[] CheckInventory(){
		return inventory;
	}

	/// <summary>
	/// Only the DLC scales loot healing: NVidaRegen levels 0, 1 and 2 give ×1, ×1.25 and ×1.5, and
	/// any other level gives ×1.
	/// </summary>
	public float LootHealthMultiplier(){
		if(!IsDlc){
			return 1f;
		}
		switch(FindSphere(ImproveSkill.NVidaRegen).nivel){
		case 0:
			return 1f;
		case 1:
			return 1.25f;
		case 2:
			return 1.5f;
		}
		return 1f;
	}

	public float PDamage(bool isTheBearer){
		return PDamage(isTheBearer, GetGear(isTheBearer));
	}

	public float PDamage(bool isTheBearer, int[] gearUsed){
		// Sums the gear multiplier, 5% per extra-damage point and mastery level, the timed buff
		// above 1, and the DLC death bonus. DLC mastery counts double. Example: gear 1.2, 2 extra
		// points and mastery 1 with no buff give 1.2 + 0.15 = 1.35.
		return CalculatePDamage(gearUsed) + (isTheBearer ? bearerExtraPhDmg + (IsDlc ? FindSphere(ImproveSkill.NMastery).nivel * 2 : FindSphere(ImproveSkill.BPhysMastery).nivel) : (ergoExtraPhDmg + FindSphere(ImproveSkill.EPhysMastery).nivel))*0.05f + GetFDamageBuff - 1 + PlayerDeathExtraDamage(gearUsed);
	}

	/// <summary>
	/// Only in the DLC, while the player is in its death state, each equipped item's DeathDamage
	/// value is added to damage.
	/// </summary>
	private float PlayerDeathExtraDamage(int[] gearUsed){
		if(IsDlc){
			PlayerAttributes attr = GetPlayerAttr;
			if(attr.InDeathState()){
				float mult = 0f;
				foreach(int id in gearUsed){
					Gear gear = getGear(id);					
					if(gear != null){
						mult += gear.getMult(MultType.DeathDamage);
					}
				}
				return mult;
			}
		}
		return 0;
	}
	
	public float CalculatePDamage(int[] gearsUsed){
		float mult = 1f;
		for(int i = 0; i < gearsUsed.Length; i ++){
			if(gearsUsed[i] != -1){
				mult += allGear[gearsUsed[i]].getMult(MultType.PhysicalDamage) - 1;
			}
		}
		return mult;
	}

	public float MDamage(bool isTheBearer){
		return MDamage(isTheBearer, GetGear(isTheBearer));
	}
	
	public float MDamage(bool isTheBearer, int[] gearUsed){
		// Same formula as physical damage, except that DLC mastery counts once here.
		return CalculateMDamage(gearUsed) + (isTheBearer ? bearerExtraMagDmg + (IsDlc ? FindSphere(ImproveSkill.NMastery) : FindSphere(ImproveSkill.BMagMastery)).nivel 
		        : (ergoExtraMagDmg + FindSphere(ImproveSkill.EMagMastery).nivel))*0.05f + GetMDamageBuff - 1 + PlayerDeathExtraDamage(gearUsed);
	}
	
	public float CalculateMDamage(int[] gearsUsed){
		float mult = 1f;
		for(int i = 0; i < gearsUsed.Length; i ++){
			if(gearsUsed[i] != -1){
				mult += allGear[gearsUsed[i]].getMult(MultType.MagicalDamage) - 1;
			}
		}
		return mult;
	}	

	public float CriticalChance (bool isTheBearer){
		return CriticalChance(isTheBearer, GetGear(isTheBearer));
	}

	public float CriticalDamage (bool isTheBearer){
		return CriticalDamage(isTheBearer, GetGear(isTheBearer));
	}
	
	/// <summary>
	/// Crit chance gets 1% per crit point and crit damage gets 10% per point, on top of the gear
	/// bonus minus 1 and the timed buff.
	/// </summary>
	public float CriticalChance (bool isTheBearer, int[] gearUsed){
		return getMult(MultType.Critical, gearUsed) - 1f + GetCritChanceBuff + (isTheBearer ? bearerCrit : ergoCrit) * 0.01f;
	}
	
	public float CriticalDamage (bool isTheBearer, int[] gearUsed){
		return getMult(MultType.CriticalDamage, gearUsed) - 1f + GetCritDmgBuff + (isTheBearer ? bearerCrit : ergoCrit) * 0.1f;
	}
	
	/// <summary>
	/// Armor starts at 0 and returns only the gear bonus; the timed armor buff is read separately
	/// through GetFArmorBuff.
	/// </summary>
	public float FArmor(bool isTheBearer){
		float mult = 0f;
		
		int[] gear = GetGear(isTheBearer);
		for(int i = 0; i < gear.Length; i ++){
			if(gear[i] != -1){
				mult += allGear[gear[i]].getMult(MultType.PhysicalArmor) - 1;
			}
		}
		return mult;
	}
	
	public float MArmor(bool isTheBearer){
		float mult = 0f;
		int[] gear = GetGear(isTheBearer);
		for(int i = 0; i < gear.Length; i ++){
			if(gear[i] != -1){
				mult += allGear[gear[i]].getMult(MultType.MagicalArmor) - 1;
			}
		}
		return mult;
	}

	/// <summary>
	/// Every buff's duration is stretched by the same alchemist multiplier as the potion that
	/// carried it.
	/// </summary>
	public void UseBuff(Buffs buff, float alchemistMult){
		switch(buff.buffType){
			case BuffType.PhysicalArmor: 
				PhysicalArmorBuff(buff.multValue, buff.duration * alchemistMult, buff.isPlus);
				break;
			case BuffType.MagicalArmor: 
				MagicalArmorBuff(buff.multValue, buff.duration * alchemistMult, buff.isPlus);
				break;
			case BuffType.PhysicalDamage: 
				PhysicalDamageBuff(buff.multValue, buff.duration * alchemistMult, buff.isPlus);
				break;
			case BuffType.MagicalDamage: 
				MagicalDamageBuff(buff.multValue, buff.duration * alchemistMult, buff.isPlus);
				break;
			case BuffType.CriticalChance: 
				CriticalChanceBuff(buff.multValue, buff.duration * alchemistMult, buff.isPlus);
				break;
			case BuffType.CriticalDamage: 
				CriticalDamageBuff(buff.multValue, buff.duration * alchemistMult, buff.isPlus);
				break;
			case BuffType.HealthRegeneration: 
				HealthRegenerationBuff(buff.multValue, buff.duration * alchemistMult, buff.isPlus);
				break;
			case BuffType.KiRegeneration: 
				KiRegenerationBuff(buff.multValue, buff.duration * alchemistMult, buff.isPlus);
				break;
			case BuffType.ZeonRegeneration: 
				ZeonRegenerationBuff(buff.multValue, buff.duration * alchemistMult, buff.isPlus);
				break;
			case BuffType.LifeSteal: 
				LifeStealBuff(buff.multValue, buff.duration * alchemistMult, buff.isPlus);
				break;
		}
	}
	public void PhysicalArmorBuff(float multValue, float duration, bool showPlusIcon){
		BarManager barManager = BarManager.FindBarManager();
		// The icon timer is updated only when the new buff would end later than the current one,
		// so a shorter buff never cuts a running timer.
		if(Time.time + duration > barManager.GetIconTimer(BarManager.IconTypes.PDef)){
			barManager.SetIconTimer(BarManager.IconTypes.PDef, duration);
		}
		barManager.ShowIcon(BarManager.IconTypes.PDef, showPlusIcon, true);
		// A weaker buff cannot lower an active stronger one. The multiplier stays until ResetBuffs
		// runs, regardless of the icon timer.
		FArmorBuff = Mathf.Max(multValue, FArmorBuff);
	}

	public void MagicalArmorBuff(float multValue, float duration, bool showPlusIcon){
		BarManager barManager = BarManager.FindBarManager();
		if(Time.time + duration > barManager.GetIconTimer(BarManager.IconTypes.MDef)){
			barManager.SetIconTimer(BarManager.IconTypes.MDef, duration);
		}
		barManager.ShowIcon(BarManager.IconTypes.MDef, showPlusIcon, true);
		MArmorBuff = Mathf.Max(multValue, MArmorBuff);
	}

	public void PhysicalDamageBuff(float multValue, float duration, bool showPlusIcon = false){
		BarManager barManager = BarManager.FindBarManager();
		if(Time.time + duration > barManager.GetIconTimer(BarManager.IconTypes.PDmg)){
			barManager.SetIconTimer(BarManager.IconTypes.PDmg, duration);
		}
		barManager.ShowIcon(BarManager.IconTypes.PDmg, showPlusIcon, true);
		FDamageBuff = Mathf.Max(multValue, FDamageBuff);
	}

	public void MagicalDamageBuff(float multValue, float duration, bool showPlusIcon){
		BarManager barManager = BarManager.FindBarManager();
		if(Time.time + duration > barManager.GetIconTimer(BarManager.IconTypes.MDmg)){
			barManager.SetIconTimer(BarManager.IconTypes.MDmg, duration);
		}
		barManager.ShowIcon(BarManager.IconTypes.MDmg, showPlusIcon, true);
		MDamageBuff = Mathf.Max(multValue, MDamageBuff);
	}

	public void CriticalDamageBuff(float multValue, float duration, bool showPlusIcon = false){
		BarManager barManager = BarManager.FindBarManager();
		if(Time.time + duration > barManager.GetIconTimer(BarManager.IconTypes.CritDmg)){
			barManager.SetIconTimer(BarManager.IconTypes.CritDmg, duration);
		}
		barManager.ShowIcon(BarManager.IconTypes.CritDmg, showPlusIcon, true);
		critDmgBuff = Mathf.Max(multValue, critDmgBuff);
	}

	public void CriticalChanceBuff(float multValue, float duration, bool showPlusIcon){
		BarManager barManager = BarManager.FindBarManager();
		if(Time.time + duration > barManager.GetIconTimer(BarManager.IconTypes.CritChance)){
			barManager.SetIconTimer(BarManager.IconTypes.CritChance, duration);
		}
		barManager.ShowIcon(BarManager.IconTypes.CritChance, showPlusIcon, true);
		critChanceBuff = Mathf.Max(multValue, critChanceBuff);
	}

	public void HealthRegenerationBuff(float multValue, float duration, bool showPlusIcon){
		BarManager barManager = BarManager.FindBarManager();
		if(Time.time + duration > barManager.GetIconTimer(BarManager.IconTypes.LifeRegen)){
			barManager.SetIconTimer(BarManager.IconTypes.LifeRegen, duration);
		}
		barManager.ShowIcon(BarManager.IconTypes.LifeRegen, showPlusIcon, true);
		healthRegenBuff = Mathf.Max(healthRegenBuff, multValue);
	}

	public void KiRegenerationBuff(float multValue, float duration, bool showPlusIcon = false){
		BarManager barManager = BarManager.FindBarManager();
		if(Time.time + duration > barManager.GetIconTimer(BarManager.IconTypes.KiRegen)){
			barManager.SetIconTimer(BarManager.IconTypes.KiRegen, duration);
		}
		barManager.ShowIcon(BarManager.IconTypes.KiRegen, showPlusIcon, true);
		kiRegenBuff = Mathf.Max(kiRegenBuff, multValue);
	}

	public void ZeonRegenerationBuff(float multValue, float duration, bool showPlusIcon){
		BarManager barManager = BarManager.FindBarManager();
		if(Time.time + duration > barManager.GetIconTimer(BarManager.IconTypes.ZeonRegen)){
			barManager.SetIconTimer(BarManager.IconTypes.ZeonRegen, duration);
		}
		barManager.ShowIcon(BarManager.IconTypes.ZeonRegen, showPlusIcon, true);
		zeonRegenBuff = Mathf.Max(zeonRegenBuff, multValue);
	}

	public void LifeStealBuff(float multValue, float duration, bool showPlusIcon){
		BarManager barManager = BarManager.FindBarManager();
		if(Time.time + duration > barManager.GetIconTimer(BarManager.IconTypes.LifeSteal)){
			barManager.SetIconTimer(BarManager.IconTypes.LifeSteal, duration);
		}
		barManager.ShowIcon(BarManager.IconTypes.LifeSteal, showPlusIcon, true);
		lifeStealBuff = Mathf.Max(lifeStealBuff, multValue);
	}

	/// <summary>
	/// Empties potion pools and restores every buff to its rest value through the resetting
	/// setters.
	/// </summary>
	public void ResetBuffs(){
		remainingHpPot = 0;
		remainingKiPot = 0;
		remainingZeonPot = 0;
		GetFArmorBuff = 1;
		GetMArmorBuff = 1;
		GetFDamageBuff = 1;
		GetMDamageBuff = 1;
		GetCritDmgBuff = 0;
		GetCritChanceBuff = 0;
		GetHealthRegenBuff = 0;
		GetKiRegenBuff = 0;
		GetZeonRegenBuff = 0;
		GetLifeStealBuff = 0;
	}

	/// <summary>
	/// Returns progress to a fresh run while keeping achievements through ResetSwitchs. It also
	/// clears exp, spheres, gear, skills, inventory and stack counts, New Game+ and play time.
	/// </summary>
	public void ResetAllData(){
		ResetSwitchs();
		playerLvl = 1;
		completedWaves = new string[0];
		usingBearer = true;
		ResetSphereTable();
		spherePoints = 0;
		spherePointsErgo = 0;
		gearBearer = new int[IsDlc ? 5 : 4];
		gearErgo = new int[IsDlc ? 5 : 4];
		for(int i = 0; i < gearBearer.Length; i++){
			gearBearer[i] = -1;
			gearErgo[i] = -1;
		}
		assignedConsumable = new int[3];
		for(int i = 0; i < assignedConsumable.Length; i++){
			assignedConsumable[i] = -1;
		}
		if(IsDlc){
			skillsBearer = new string[] {
        		"",
        		"",
        		"",
        		"",
        		
        		"",
        		"",
        		"",
        		"",

        		"",
        		"",
        		"",
        		""
   			};
		}else{
	    	skillsBearer = new string[] {
	        	"assaultbegin",
	        	"beam3",
	        	"launcher",
	        	"strongattack",
	        	
	        	"assaultbegin",
	        	"beam3",
	        	"launcher",
	        	"strongattack",

	        	"airmulticombo",
	        	"airbeam",
	        	"diveattackbegin",
	        	""
	   		};
		}
	    
	    skillsErgo = new string[] {
	        "assaultbegin",
	        "beam",
	        "launcher",
	        "chargeup",
	        
	        "assaultbegin",
	        "beam",
	        "launcher",
	        "chargeup",

	        "relauncher",
	        "airbeam",
	        "diveattackbegin",
	        ""
	    };
		// Pools are refilled after ResetSphereTable, so the maximums use zero extra points.
		currKi = GetKi(true);
		ergoHealth = GetHealth(PlayerNames.Ergo);
		bearerHealth = GetHealth(IsDlc ? PlayerNames.Nameless : PlayerNames.Bearer);
		currZeon = GetZeon(true);
		totalExp = 0;
		inventory = new int[0];
		coins = 0;
		foreach(Gear gear in allGear){
			gear.amount = 0;
		}
		// DLC runs begin with item 154 in the inventory and equipped in the first bearer slot.
		if(IsDlc){
			AddToInventory(154);
			gearBearer[0] = 154;
		}
		ResetBuffs();		
		deadMessengers = 0;
		newGamePlus = 0;
		// Restarts the play-time clock from now.
		lastSavedTime = Time.realtimeSinceStartup;
		playedTime = 0;
		overwrittenSave = string.Empty;
	}

	/// <summary>
	/// Adds the sphere's skill to the owner's unlocked list without a duplicate check. Nameless
	/// shares the bearer list.
	/// </summary>
	private void UnlockSkill(LvlImprove sphere){
		if(sphere.player == PlayerNames.Bearer || sphere.player == PlayerNames.Nameless){
			if(!string.IsNullOrEmpty(sphere.unlockedSkill)){
				Array.Resize<string>(ref bearerUnlockedSkills, bearerUnlockedSkills.Length+1);
				bearerUnlockedSkills [bearerUnlockedSkills.Length - 1] = sphere.unlockedSkill;
			}
		}else if(sphere.player == PlayerNames.Ergo && !string.IsNullOrEmpty(sphere.unlockedSkill)){
			Array.Resize<string>(ref ergoUnlockedSkills, ergoUnlockedSkills.Length+1);
			ergoUnlockedSkills [ergoUnlockedSkills.Length - 1] = sphere.unlockedSkill;
		}
	}

	/// <summary>
	/// The base game only marks starter skills as unlocked. The DLC sets four starter spheres to
	/// level 1 and runs ActiveImprove, which unlocks, auto-assigns and links them.
	/// </summary>
	public void PresetSkills(){
		if(!pData.IsDlc){
			LvlImprove sphere = FindSphere(ImproveSkill.BAirBeam); 
			UnlockSkill(sphere);
			sphere = FindSphere(ImproveSkill.BAssault);
			UnlockSkill(sphere);
			sphere = FindSphere(ImproveSkill.BCrescentMoon);
			UnlockSkill(sphere);
			sphere = FindSphere(ImproveSkill.BDiveAttack);
			UnlockSkill(sphere);
			sphere = FindSphere(ImproveSkill.BEnergyCutter);
			UnlockSkill(sphere);
			sphere = FindSphere(ImproveSkill.BHeavensWrath);
			UnlockSkill(sphere);
			sphere = FindSphere(ImproveSkill.BMagicBeam);
			UnlockSkill(sphere);
			sphere = FindSphere(ImproveSkill.EAirBeam);
			UnlockSkill(sphere);
			sphere = FindSphere(ImproveSkill.EAssault);
			UnlockSkill(sphere);
			sphere = FindSphere(ImproveSkill.ELauncher);
			UnlockSkill(sphere);
			sphere = FindSphere(ImproveSkill.EDiveAttack);
			UnlockSkill(sphere);
			sphere = FindSphere(ImproveSkill.EDarkDome);
			UnlockSkill(sphere);
			sphere = FindSphere(ImproveSkill.ERelauncher);
			UnlockSkill(sphere);
			sphere = FindSphere(ImproveSkill.EMagicBeam);
			UnlockSkill(sphere);
		}else{
			LvlImprove sphere = FindSphere(ImproveSkill.NLauncher);
			sphere.SetState(1);
			pData.ActiveImprove(sphere);
			sphere = FindSphere(ImproveSkill.NAssault);
			sphere.SetState(1);
			pData.ActiveImprove(sphere);
			sphere = FindSphere(ImproveSkill.NDoubleSlash); 
			sphere.SetState(1);
			pData.ActiveImprove(sphere);
			sphere = FindSphere(ImproveSkill.NDive);
			sphere.SetState(1);
			pData.ActiveImprove(sphere);
			// Updates the live player's slash count, if a player exists, after the DLC starter
			// spheres change.
			if(LevelEnemies.GetLevelEnemies() != null && LevelEnemies.GetLevelEnemies().PlayerGObj != null){
				LevelEnemies.GetLevelEnemies().PlayerGObj.GetComponent<PlayerAnimationController>().UpdateSlashAmount();
			}
		}
	}

	/// <summary>
	/// Out-of-range or negative indices return null.
	/// </summary>
	public IANode GetIA(int iaNum){
		if(ias != null && iaNum < ias.Length && iaNum >= 0){
			return ias[iaNum];
		}else{
			return null;
		}
	}

	/// <summary>
	/// Adds a tree only when no stored tree matches by CompareTo, and returns its index either way,
	/// so repeated calls give the same index.
	/// </summary>
	public int SetIA(IANode bTree){
		if(ias == null){
			ias = new IANode[0];
		}
		for(int i = 0; i < ias.Length; i++){
			if(ias[i].CompareTo(bTree)){
				return i;
			}
		}
		Array.Resize<IANode>(ref ias, ias.Length+1);
		int index = ias.Length-1;
		ias[index] = bTree;
		return index;
        }

    public static void setInitialGameTime()
	{
		initialGameTime = Time.realtimeSinceStartup;
	}

	public static void setGameTime(int time)
	{
		gameTime = time;
	}

	private int newGamePlus;

	public int GetNewGamePlus{
		get{
			return newGamePlus;
		}
	}

	/// <summary>
	/// Base-game New Game+ follows the difficulty (1 only for NEWGAMEPLUS); the DLC stores the run
	/// number passed in.
	/// </summary>
	public void setDificultyLevel(E_DLevel level, int gameNum){
		dificultyLevel = level;
		if(!pData.IsDlc){
			newGamePlus = level == E_DLevel.NEWGAMEPLUS ? 1 : 0;
		}else{
			newGamePlus = gameNum;
		}
	}

	public E_DLevel getDificultyLevel()
	{
		return dificultyLevel;
	}
	
	/// <summary>
	/// Clears unlocked skills, every link-derived bonus counter and every sphere's state. Callers
	/// that restore saved levels must call ActiveImprove again afterwards.
	/// </summary>
	public void ResetSphereTable()
	{
		bearerUnlockedSkills = new string[] {};
		ergoUnlockedSkills = new string[] {};
		bearerExtraHealth = 0;
		ergoExtraHealth = 0;
		extraKi = 0;
		extraZeon = 0;
		bearerExtraPhDmg = 0;
		ergoExtraPhDmg = 0;
		bearerExtraMagDmg = 0;
		ergoExtraMagDmg = 0;
		bearerCrit = 0;
		ergoCrit = 0;
		foreach (LvlImprove item in SphereTable)
		{
			item.Reset();
		}
	}

	public void ResetExp()
	{
		totalExp = 0;
	}

	public void UnassignAllSkills()
	{
		// Twelve empty strings match the slot layout.
		skillsBearer = new string[] {"", "", "", "", "", "", "", "", "", "", "", ""};
		skillsErgo = new string[] {"", "", "", "", "", "", "", "", "", "", "", ""};
	}
	
	/// <summary>
	/// Logs and returns null when no entry exists. Most callers read .nivel straight away, so every
	/// ImproveSkill they use needs a table entry.
	/// </summary>
	public LvlImprove FindSphere(ImproveSkill skill) 
	{
		for (int i = 0; i < SphereTable.Length; i++)
		{
			if (SphereTable[i].skill == skill)
			{
				return SphereTable[i];
			}
		}

		Debug.Log("Error: Esfera no encontrado en pData.SphereTable[] (" + skill + ")");
		return null;
	}

	public LvlImprove FindSphere(string skill)
	{
		for (int i = 0; i < SphereTable.Length; i++)
		{
			// Matches by the enum value's name, which is how dependency lists name their spheres.
			if (String.Empty + SphereTable[i].skill == skill)
			{
				return SphereTable[i];
			}
		}
		
		Debug.Log("Error: Esfera no encontrado en pData.SphereTable[] (" + skill + ")");
		return null;
	}
	
	/// <summary>
	/// True if any sphere this one depends on is active; each dependency must exist in the table.
	/// </summary>
	public bool AnyLinkActive(LvlImprove sphere)
	{
		for (int i = 0; i < sphere.dependeDe.Length; i++)
		{
			if (FindSphere(sphere.dependeDe[i]).IsActive())
			{
				return true;
			}
		}
		return false;
	}

	public void SavePlayerAttributes(PlayerAttributes playerAttributes){
		SavePlayerAttributes(playerAttributes, false);
	}

	/// <summary>
	/// Takes either the full maxima or the current values. In the base game, the inactive
	/// character's health is saved too, from the live objects.
	/// </summary>
	public void SavePlayerAttributes (PlayerAttributes playerAttributes, bool saveFullValues) {
		if (playerAttributes != null) {
			currKi = saveFullValues ? playerAttributes.MaxKi : playerAttributes.KiPower;
			if(playerAttributes.isTheBearer){
				bearerHealth = saveFullValues ? playerAttributes.FullHealth : playerAttributes.Health;
			}else{
				ergoHealth = saveFullValues ? playerAttributes.FullHealth : playerAttributes.Health;
			}
			currZeon = saveFullValues ? playerAttributes.MaxZeon : playerAttributes.Zeon;
			LevelEnemies levelEnemies = LevelEnemies.GetLevelEnemies();
			if(levelEnemies != null && !pData.IsDlc){
				PlayerAttributes attri = playerAttributes.isTheBearer ? levelEnemies.GetErgo().GetComponent<PlayerAttributes>() : levelEnemies.GetBearer().GetComponent<PlayerAttributes>();
				if(attri.isTheBearer){
					bearerHealth = saveFullValues ? attri.FullHealth : attri.Health;
				}else{
					ergoHealth = saveFullValues ? attri.FullHealth : attri.Health;
				}
			}
		}
	}

	/// <summary>
	/// Refills the stored pools to their maxima without touching the live characters.
	/// </summary>
	public void SaveWithFullHealth(){
		ergoHealth = GetHealth(PlayerNames.Ergo);
		bearerHealth = GetHealth(IsDlc ? PlayerNames.Nameless : PlayerNames.Bearer);
		currKi = Mathf.Max(GetKi(true), GetKi(false));
		currZeon = Mathf.Max(GetZeon(true), GetZeon(false));
	}

	/// <summary>
	/// Stores each command as "keycode,padKey,", with a trailing comma. The command is then flushed
	/// and pushed to Steam.
	/// </summary>
	public void SaveKeySettings(){
		string saveInfo = string.Empty;
		for(int i = 0; i < keysInfo.Length; i ++){
			saveInfo += ((int)keysInfo[i].primaryKey) + "," + keysInfo[i].padKey + ",";
		}
		PlayerPrefsWrapper.SetString("Keys", saveInfo);
		PlayerPrefsWrapper.Save();
		SteamSave();
		savedKeys = true;
	}

	public void LoadKeySettings(){
		string savedInfo = PlayerPrefsWrapper.GetString("Keys", null);
		UIIntergate intergate = UIIntergate.GetIntergate();
		if(!string.IsNullOrEmpty(savedInfo)){
			savedKeys = true;
			string[] keys = savedInfo.Split(new char[] {','});
			// Reads pairs at indices 2i and 2i+1. A command with no stored pair gets its default
			// back from the UI and marks the keys as not fully saved.
			for(int i = 0; i < keysInfo.Length; i ++){
				if(keys.Length > i * 2 + 1){
					keysInfo[i].primaryKey = (KeyCode)int.Parse(keys[i*2]);
					keysInfo[i].padKey = keys[i*2 + 1];
				}else if(intergate != null){
					intergate.RestoreKey(i);
					savedKeys = false;
				}
			}
		}else if(intergate != null){
			intergate.ResetKeys();
			savedKeys = true;
		}
	}

	/// <summary>
	/// Yields one frame and ends; it reads and changes nothing.
	/// </summary>
	public IEnumerator loadFileSettings(){
		yield return null;
	}

	/// <summary>
	/// The cloud base-game file is the '$'-joined bundle built from PlayerPrefs, not from in-memory
	/// state, so PlayerPrefs must be written first.
	/// </summary>
	private byte[] GetSaveBytes(){
		return StringToByte(GetBaseGameSaveInfo());		
	}

	private void SteamSave(){
		if(!steamInitialized){
			return;
		}
		byte[] saveBytes = GetSaveBytes();
		// The base bundle is always uploaded; the DLC bundle is uploaded only in DLC mode.
		if(saveBytes != null && saveBytes.Length > 0){
			int intTotalBytes = 0;
			int intTotalBytesSteamCloud = 0;
			SteamRemoteStorage.GetQuota(out intTotalBytes, out intTotalBytesSteamCloud);
			SteamRemoteStorage.FileWrite("gomsave.dat", saveBytes, saveBytes.Length);
		}
		if(IsDlc){
			saveBytes = GetSteamDlcSave();
			int intTotalBytes = 0;
			int intTotalBytesSteamCloud = 0;
			SteamRemoteStorage.GetQuota(out intTotalBytesSteamCloud, out intTotalBytes);
			Debug.Log("SteamSave?" + SteamRemoteStorage.FileWrite("gomdlcsave.dat", saveBytes, saveBytes.Length));
		}
	}

	void SteamLoad(){
		if(steamInitialized && SteamRemoteStorage.FileExists("gomsave.dat")){
			byte[] loadBytes = new byte[SteamRemoteStorage.GetFileSize("gomsave.dat")];
			int intBytesRead = SteamRemoteStorage.FileRead("gomsave.dat", loadBytes, loadBytes.Length);
			
			string info = ByteToString(loadBytes, string.Empty);
			if(!string.IsNullOrEmpty(info)){
				// The bundle's section 0 is "lastSlot+version+config", and sections 1–5 are slots.
				// The cloud's last-used slot is compared with the local last-used slot's date.
				string[] allInfo = info.Split(new char[] {'$'});
				if(allInfo.Length > 0){
					string[] gomInfo = allInfo[0].Split(new char[] {'+'});
					bool save = true;
					gomInfo = allInfo[int.Parse(gomInfo[0])].Split(new char[] {'+'});
					string lastSaved = PlayerPrefsWrapper.GetString("dateString" + PlayerPrefsWrapper.GetInt("lastSlot", 0), string.Empty);
					// Dates are "HH:MM  DD/MM/YYYY". The comparison reads year (13–16), month
					// (10–11), day (7–8), hour (0–1), then minute (3–4). For example, 09:05
					// 01/02/2024 beats 23:59 31/01/2024 at the month step.
					if(!string.IsNullOrEmpty(lastSaved) && lastSaved != gomInfo[1]){
						save = false;
						if(int.Parse(gomInfo[1].Substring(13, 4)) > int.Parse(lastSaved.Substring(13, 4))){
							save = true;
						}else if(int.Parse(gomInfo[1].Substring(13, 4)) == int.Parse(lastSaved.Substring(13, 4))){
							if(int.Parse(gomInfo[1].Substring(10, 2)) > int.Parse(lastSaved.Substring(10, 2))){
								save = true;
							}else if(int.Parse(gomInfo[1].Substring(10, 2)) == int.Parse(lastSaved.Substring(10, 2))){
								if(int.Parse(gomInfo[1].Substring(7, 2)) > int.Parse(lastSaved.Substring(7, 2))){
									save = true;
								}else if(int.Parse(gomInfo[1].Substring(7, 2)) == int.Parse(lastSaved.Substring(7, 2))){
									if(int.Parse(gomInfo[1].Substring(0, 2)) > int.Parse(lastSaved.Substring(0, 2))){
										save = true;
									}else if(int.Parse(gomInfo[1].Substring(0, 2)) == int.Parse(lastSaved.Substring(0, 2)) && int.Parse(gomInfo[1].Substring(3, 2)) > int.Parse(lastSaved.Substring(3, 2))){
											save = true;
									}
								}
							}
						}
					}
					// Cloud data overwrites every local slot key only when local is empty,
					// identical or older.
					gomInfo = allInfo[0].Split(new char[] {'+'});
					if(save){
						if(gomInfo.Length > 0){
							PlayerPrefsWrapper.SetInt("lastSlot" , int.Parse(gomInfo[0]));
						}
						if(gomInfo.Length > 1){
							PlayerPrefsWrapper.SetFloat("version", float.Parse(gomInfo[1]));
						}
						if(gomInfo.Length > 2){
							PlayerPrefsWrapper.SetString("config", gomInfo[2]);
						}
						// Each slot's '+' fields go back to the separate PlayerPrefs keys in the
						// order GetBaseGameSaveInfo wrote them.
						for(int i = 1; i < allInfo.Length; i ++){
							gomInfo = allInfo[i].Split(new char[] {'+'});
							if(gomInfo.Length > 0){
								PlayerPrefsWrapper.SetInt("dificultyLevel" + i, int.Parse(gomInfo[0]));
							}
							if(gomInfo.Length > 1){
								PlayerPrefsWrapper.SetString("dateString" + i, gomInfo[1]);
							}
							if(gomInfo.Length > 2){
								PlayerPrefsWrapper.SetString("gear" + i, gomInfo[2]);
							}
							if(gomInfo.Length > 3){
								PlayerPrefsWrapper.SetString("skills" + i, gomInfo[3]);
							}
							if(gomInfo.Length > 4){
								PlayerPrefsWrapper.SetString("playerAttr" + i, gomInfo[4]);
							}
							if(gomInfo.Length > 5){
								PlayerPrefsWrapper.SetInt("coins" + i, int.Parse(gomInfo[5]));
							}
							if(gomInfo.Length > 6){
								PlayerPrefsWrapper.SetString("currentPlace" + i, gomInfo[6]);
							}
							if(gomInfo.Length > 7){
								PlayerPrefsWrapper.SetString("level" + i, gomInfo[7]);
							}
							if(gomInfo.Length > 8){
								PlayerPrefsWrapper.SetString("sphereTable" + i, gomInfo[8]);
							}
							if(gomInfo.Length > 9){
								PlayerPrefsWrapper.SetString("inventory" + i, gomInfo[9]);
							}
							if(gomInfo.Length > 10){
								PlayerPrefsWrapper.SetString("switchs" + i, gomInfo[10]);
							}
						}
					}
				}
			}
		}
		if(steamInitialized && SteamRemoteStorage.FileExists("gomdlcsave.dat")){
			byte[] loadBytes = new byte[SteamRemoteStorage.GetFileSize("gomdlcsave.dat")];
			int intBytesRead = SteamRemoteStorage.FileRead("gomdlcsave.dat", loadBytes, loadBytes.Length);
			
			string info = ByteToString(loadBytes, string.Empty);
			if(!string.IsNullOrEmpty(info)){
				string[] allInfo = info.Split(new char[] {'$'});
				if(allInfo.Length > 0){
					// In the DLC bundle, section 0 is only the last slot number, and each slot
					// string starts with its date at field 0.
					string[] gomInfo = allInfo[int.Parse(allInfo[0])].Split(new char[] {'+'});
					bool save = true;
					string lastSaved = PlayerPrefs.GetString("dlc" + PlayerPrefsWrapper.GetInt("lastDlcSlot", 0), string.Empty);
					if(!string.IsNullOrEmpty(lastSaved) && lastSaved != gomInfo[0]){
						save = false;
						if(int.Parse(gomInfo[0].Substring(13, 4)) > int.Parse(lastSaved.Substring(13, 4))){
							save = true;
						}else if(int.Parse(gomInfo[0].Substring(13, 4)) == int.Parse(lastSaved.Substring(13, 4))){
							if(int.Parse(gomInfo[0].Substring(10, 2)) > int.Parse(lastSaved.Substring(10, 2))){
								save = true;
							}else if(int.Parse(gomInfo[0].Substring(10, 2)) == int.Parse(lastSaved.Substring(10, 2))){
								if(int.Parse(gomInfo[0].Substring(7, 2)) > int.Parse(lastSaved.Substring(7, 2))){
									save = true;
								}else if(int.Parse(gomInfo[0].Substring(7, 2)) == int.Parse(lastSaved.Substring(7, 2))){
									if(int.Parse(gomInfo[0].Substring(0, 2)) > int.Parse(lastSaved.Substring(0, 2))){
										save = true;
									}else if(int.Parse(gomInfo[0].Substring(0, 2)) == int.Parse(lastSaved.Substring(0, 2)) && int.Parse(gomInfo[0].Substring(3, 2)) > int.Parse(lastSaved.Substring(3, 2))){
										save = true;
									}
								}
							}
						}
					}
					// Each DLC slot's full string is restored to its dlc key unchanged.
					if(save){
						if(allInfo.Length > 0){
							PlayerPrefsWrapper.SetInt("lastDlcSlot" , int.Parse(allInfo[0]));
						}
						for(int i = 1; i < allInfo.Length; i ++){
							PlayerPrefsWrapper.SetString("dlc" + i, allInfo[i]);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Same unpacking as SteamLoad, but with no date comparison: the given bundle always overwrites
	/// the local slot keys.
	/// </summary>
	void LoadAllSaveInfo(string loadedString, bool isDlcInfo){
		if(!isDlcInfo){
			string[] allInfo = loadedString.Split(new char[] {'$'});
			if(allInfo.Length > 0){
				string[] gomInfo = allInfo[0].Split(new char[] {'+'});
				gomInfo = allInfo[0].Split(new char[] {'+'});
				if(gomInfo.Length > 0){
					PlayerPrefsWrapper.SetInt("lastSlot" , int.Parse(gomInfo[0]));
				}
				if(gomInfo.Length > 1){
					PlayerPrefsWrapper.SetFloat("version", float.Parse(gomInfo[1]));
				}
				if(gomInfo.Length > 2){
					PlayerPrefsWrapper.SetString("config", gomInfo[2]);
				}
				for(int i = 1; i < allInfo.Length; i ++){
					gomInfo = allInfo[i].Split(new char[] {'+'});
					if(gomInfo.Length > 0){
						PlayerPrefsWrapper.SetInt("dificultyLevel" + i, int.Parse(gomInfo[0]));
					}
					if(gomInfo.Length > 1){
						PlayerPrefsWrapper.SetString("dateString" + i, gomInfo[1]);
					}
					if(gomInfo.Length > 2){
						PlayerPrefsWrapper.SetString("gear" + i, gomInfo[2]);
					}
					if(gomInfo.Length > 3){
						PlayerPrefsWrapper.SetString("skills" + i, gomInfo[3]);
					}
					if(gomInfo.Length > 4){
						PlayerPrefsWrapper.SetString("playerAttr" + i, gomInfo[4]);
					}
					if(gomInfo.Length > 5){
						PlayerPrefsWrapper.SetInt("coins" + i, int.Parse(gomInfo[5]));
					}
					if(gomInfo.Length > 6){
						PlayerPrefsWrapper.SetString("currentPlace" + i, gomInfo[6]);
					}
					if(gomInfo.Length > 7){
						PlayerPrefsWrapper.SetString("level" + i, gomInfo[7]);
					}
					if(gomInfo.Length > 8){
						PlayerPrefsWrapper.SetString("sphereTable" + i, gomInfo[8]);
					}
					if(gomInfo.Length > 9){
						PlayerPrefsWrapper.SetString("inventory" + i, gomInfo[9]);
					}
					if(gomInfo.Length > 10){
						PlayerPrefsWrapper.SetString("switchs" + i, gomInfo[10]);
					}
				}
			}
		}else{
			string[] allInfo = loadedString.Split(new char[] {'$'});
			if(allInfo.Length > 0){
				if(allInfo.Length > 0){
					PlayerPrefsWrapper.SetInt("lastDlcSlot" , int.Parse(allInfo[0]));
				}
				for(int i = 1; i < allInfo.Length; i ++){
					PlayerPrefsWrapper.SetString("dlc" + i, allInfo[i]);
				}
			}
		}
	}

	[HideInInspector] public int lastSlot;
	[HideInInspector] public int lastDlcSlot;
	private bool lastWasPlus;
	private bool lastDlcWasPlus;

	/// <summary>
	/// Keeps a full in-memory snapshot string for the current mode instead of writing to disk.
	/// </summary>
	void BossSave(){
		overwrittenSave = GetCurrentGameSaveInfo(IsDlc);
	}

	/// <summary>
	/// A real save discards any pending in-memory snapshot.
	/// </summary>
	public void SaveGame(){
		overwrittenSave = string.Empty;
		if (currentSlot != -1) {
			SaveGame (currentSlot);
		}
	}

	/// <summary>
	/// Debounces flushes. Each call pushes the deadline 1 s later, and a coroutine starts only when
	/// no deadline is pending. For example, calls at t = 10 and t = 10.5 cause a single save at or
	/// after 11.5.
	/// </summary>
	public void SaveConfigAsap(){
		if (Time.realtimeSinceStartup < saveConfigAt) {
			saveConfigAt = Time.realtimeSinceStartup + 1.0f;
		}else{
			saveConfigAt = Time.realtimeSinceStartup + 1.0f;
			StartCoroutine(SaveConfigSoon());
		}
	}

	/// <summary>
	/// Waits until the deadline stops moving, then flushes PlayerPrefs and uploads to Steam.
	/// </summary>
	private IEnumerator SaveConfigSoon(){
		while(Time.realtimeSinceStartup < saveConfigAt){
			yield return 0;;
		}
		PlayerPrefsWrapper.Save();
		SteamSave();
	}
	public void SetSFX(float newVolume){
		PlayerPrefsWrapper.SetFloat("sfx", newVolume);
		SaveConfigAsap();
	}
	public float GetSFX(){
		return PlayerPrefsWrapper.GetFloat("sfx", 0.5f);
	}
	public void SetMusic(float newVolume){
		PlayerPrefsWrapper.SetFloat("music", newVolume);
		SaveConfigAsap();
	}
	public float GetMusic(){
		// The music fallback here is 0.25, but LoadGameConfig applies 0.5 when no value is stored.
		return PlayerPrefsWrapper.GetFloat("music", 0.25f);
	}
	public void SetVoices(float newVolume){
		PlayerPrefsWrapper.SetFloat("voices", newVolume);
		SaveConfigAsap();
	}
	public float GetVoices(){
		return PlayerPrefsWrapper.GetFloat("voices", 0.5f);
	}
	public void SetSensibility(float newValue){
		sensibility = newValue;
		PlayerPrefsWrapper.SetFloat("sensibility", newValue);
		SaveConfigAsap();
	}

	public float GetSensibility(){
		return sensibility;
	}
	/// <summary>
	/// Any positive value becomes 1, so the stored setting is 0 or 1 for normal input.
	/// </summary>
	public void SetVSync(int newValue){
		if(newValue > 0){
			newValue = 1;
		}
		switch(newValue){
		case 0:
			if(QualitySettings.vSyncCount != 0){
				QualitySettings.vSyncCount = 0;
			}
			break;
		case 1:
			if(QualitySettings.vSyncCount != 1){
				QualitySettings.vSyncCount = 1;
			}
			break;
		case 2:
			if(QualitySettings.vSyncCount != 2){
				QualitySettings.vSyncCount = 2;
			}
			break;
		}
		vSyncValue = newValue;
	}

	public int GetVSync(){
		return vSyncValue;
	}

	/// <summary>
	/// Any positive value becomes 60. Zero or negative values pass through unchanged, which lets -1
	/// keep the platform default.
	/// </summary>
	public void SetFrameRate(int newValue){
		if(newValue > 0){
			newValue = 60;
		}
		frameRateValue = Application.targetFrameRate = newValue;
	}

	public int GetFrameRate(){
		return frameRateValue;
	}

	public void SetCurrAntialiasing(){
		SetAntialiasing(antialiasingValue);
	}

	/// <summary>
	/// "None" disables antialiasing, "Low" selects FXAA, and any other value selects TAA. Without a
	/// main camera, nothing is applied or recorded.
	/// </summary>
	public void SetAntialiasing(string newValue){
		if(Camera.main != null){
			Camera cam = Camera.main;
			if(cam != null){
				PostProcessingBehaviour pPB = cam.GetComponent<PostProcessingBehaviour>();
				if(pPB != null && pPB.profile != null){
					pPB.profile.antialiasing.enabled = newValue != "None";
					AntialiasingModel.Settings settings = pPB.profile.antialiasing.settings;
					settings.method = newValue == "Low" ? AntialiasingModel.Method.Fxaa : AntialiasingModel.Method.Taa;				
					pPB.profile.antialiasing.settings = settings;
				}
			}
			antialiasingValue = newValue;
		}
	}

	public string GetAntialiasing(){
		return antialiasingValue;
	}
	
	private int blurValue;

	public void SetCurrMotionBlur(){
		SetMotionBlur(blurValue);
	}

	public int GetBlur(){
		return blurValue;
	}

	/// <summary>
	/// Stored even without a MouseCamera; SetCurrMotionBlur applies it again later.
	/// </summary>
	public void SetMotionBlur(int newValue){
		blurValue = newValue;
		MouseCamera mCam = MouseCamera.GetMouseCamera();
		if(mCam != null){
			mCam.SetBlur(newValue);
		}
	}

	string GetCurrentGameSaveInfo(bool isDlcSave){
		// Field 0 is the date in the same fixed-width format that SteamLoad compares by character
		// positions; field 1 is the difficulty as an int.
		string saveInfo = System.DateTime.Now.Hour.ToString("D2") + ":"
			+ System.DateTime.Now.Minute.ToString("D2") + "  "
				+ System.DateTime.Now.Date.Day.ToString("D2") + "/"
				+ System.DateTime.Now.Date.Month.ToString("D2") + "/"
				+ System.DateTime.Now.Date.Year.ToString("D4")
				+ "+" + (int)getDificultyLevel();
		string info = string.Empty;
		for(int i = 0; i < gearBearer.Length; i++){
			if(i != 0){
				info += ",";
			}
			info += gearBearer[i];
		}
		// Gear lists bearer first and then, outside the DLC, ergo; LoadGameFromString reads them
		// in that order.
		if(!isDlcSave){
			for(int i = 0; i < gearErgo.Length; i++){
				info += ",";
				info += gearErgo[i];
			}
		}
		saveInfo += "+" + info;
		info = string.Empty;
		for(int i = 0; i < skillsBearer.Length; i++){
			if(i != 0){
				info += ",";
			}
			info += skillsBearer[i];
		}
		if(!isDlcSave){
			for(int i = 0; i < skillsErgo.Length; i++){
				info += ",";
				info += skillsErgo[i];
			}
		}
		saveInfo += "+" + info;
		// Fields 4–13 are health, three consumable shortcuts, coins, level, entry point, play
		// time, exp and sphere points. DLC saves drop the ergo parts.
		saveInfo += "+" + bearerHealth + (isDlcSave ? string.Empty : "," + ergoHealth) + "+"
					+ assignedConsumable[0] + "+"
					+ assignedConsumable[1] + "+"
					+ assignedConsumable[2] + "+"
					+ coins + "+"
					+ currLevel + "+"
					+ entryPoint + "+"
					+ playedTime + "+"
					+ totalExp + "+"
					+ spherePoints + (isDlcSave ? string.Empty : "," + spherePointsErgo);
		;
		info = string.Empty;
		if(isDlcSave){
			// Sphere levels are one character each: indices 59 and up in the DLC, and 1–58
			// otherwise. The load must walk the same ranges.
			for(int i = 59; i < SphereTable.Length; i++){
				info += string.Empty + SphereTable[i].nivel;
			}
		}else{
			for(int i = 1; i < 59; i++){
				info += string.Empty + SphereTable[i].nivel;
			}
		}
		saveInfo += "+" + info;
		info = string.Empty;
		for(int i = 0; i < inventory.Length; i++){			
			// Inventory is "code#amount" entries joined by ';'.
			info += (i != 0 ? ";" : string.Empty) + inventory[i] + "#" + allGear[inventory[i]].amount;
		}
		saveInfo += "+" + info;
		saveInfo += "+" + Switchs.GetSaveData();
		// Field 17 is the New Game+ count; older strings without it fall back to the difficulty
		// when loaded.
		saveInfo += "+" + newGamePlus;
		return saveInfo;
	}

	/// <summary>
	/// Bundles the last slot, version and config, then all five base slots as '+'-joined key values
	/// after '$'. SteamLoad and LoadAllSaveInfo unpack this exact order.
	/// </summary>
	string GetBaseGameSaveInfo(){
		string saveInfo = PlayerPrefsWrapper.GetInt("lastSlot", 0) + "+"
						+ PlayerPrefsWrapper.GetFloat("version", currentVersion) + "+" + PlayerPrefsWrapper.GetString("config");
		for (int i = 1; i <= 5; i ++){
			saveInfo += "$" + PlayerPrefsWrapper.GetInt("dificultyLevel" + i, (int)E_DLevel.HARD) + "+" + PlayerPrefsWrapper.GetString("dateString" + i, string.Empty) + "+" + PlayerPrefsWrapper.GetString("gear" + i, string.Empty)
			+ "+" + PlayerPrefsWrapper.GetString("skills" + i, string.Empty) + "+" + PlayerPrefsWrapper.GetString("playerAttr" + i, string.Empty) + "+"
			+ PlayerPrefsWrapper.GetInt("coins" + i, 0) + "+" + PlayerPrefsWrapper.GetString("currentPlace" + i, string.Empty) + "+" + PlayerPrefsWrapper.GetString("level" + i, string.Empty)
			+ "+" + PlayerPrefsWrapper.GetString("sphereTable" + i, string.Empty) + "+" + PlayerPrefsWrapper.GetString("inventory" + i, string.Empty) + "+"
				+ PlayerPrefsWrapper.GetString("switchs" + i, string.Empty);
		}
		return saveInfo;
	}

	/// <summary>
	/// The DLC bundle is the last slot number followed by the five stored DLC strings.
	/// </summary>
	string GetDlcSaveInfo(){
		string saveInfo = string.Empty + PlayerPrefsWrapper.GetInt("lastDlcSlot", 0);
		for (int i = 1; i <= 5; i ++){
			saveInfo += "$" + PlayerPrefsWrapper.GetString("dlc" + i, string.Empty);
		}
		return saveInfo;
	}

	private byte[] GetSteamDlcSave(){
		return StringToByte(GetDlcSaveInfo());		
	}

	public void SaveGame (int numSlot) {
		
		bool isDlc = IsDlc;
		// Marks the slot in anySave: base slot n uses index n−1 and DLC slot n uses index n+4.
		anySave [numSlot+(IsDlc ? 4 : -1)] = true;

		SaveGameConfig();
		// Play time is updated before serializing, so the saved value includes the session so far.
		UpdatePlayedTime ();
		if(isDlc){
			lastDlcSlot = numSlot;
			PlayerPrefsWrapper.SetInt("lastDlcSlot", lastDlcSlot);
			lastDlcWasPlus = GetNewGamePlus > 0; 
			// The DLC stores its whole slot as one string built by GetCurrentGameSaveInfo.
			PlayerPrefsWrapper.SetString("dlc" + lastDlcSlot, GetCurrentGameSaveInfo(true));
		}else{
			string date = System.DateTime.Now.Hour.ToString("D2") + ":"
				+ System.DateTime.Now.Minute.ToString("D2") + "  "
					+ System.DateTime.Now.Date.Day.ToString("D2") + "/"
					+ System.DateTime.Now.Date.Month.ToString("D2") + "/"
					+ System.DateTime.Now.Date.Year.ToString("D4");
			PlayerPrefsWrapper.SetInt("lastSlot", numSlot);
			lastSlot = numSlot;
			// Cached for LastSaveGamePlus without re-reading PlayerPrefs.
			lastWasPlus = getDificultyLevel() == E_DLevel.NEWGAMEPLUS;
			PlayerPrefsWrapper.SetInt("dificultyLevel" + numSlot, (int)getDificultyLevel());
			PlayerPrefsWrapper.SetString("dateString" + numSlot, date);
			string data = string.Empty;
			// Base gear is written ergo first and then bearer; LoadGame treats the first half as
			// ergo and the second half as bearer.
			for(int i = 0; i < gearErgo.Length; i++){
				if(i != 0){
					data += ",";
				}
				data += gearErgo[i];
			}
			data += ",";
			for(int i = 0; i < gearBearer.Length; i++){
				if(i != 0){
					data += ",";
				}
				data += gearBearer[i];
			}
			PlayerPrefsWrapper.SetString("gear" + numSlot, data);
			data = string.Empty;
			for(int i = 0; i < skillsBearer.Length; i++){
				if(i != 0){
					data += ",";
				}
				data += skillsBearer[i];
			}
			// Bearer and ergo skill lists are separated by ':'; LoadGame splits on it.
			data += ":";
			for(int i = 0; i < skillsErgo.Length; i++){
				if(i != 0){
					data += ",";
				}
				data += skillsErgo[i];
			}
			PlayerPrefsWrapper.SetString("skills" + numSlot, data);
			// Newer fields are appended after the original three, so LoadGame reads everything
			// past index 2 only when present.
			PlayerPrefsWrapper.SetString("playerAttr" + numSlot, bearerHealth + ";" + currKi + ";" + currZeon + ";" + assignedConsumable [0] + ";" 
							+ ergoHealth + ";" + newGamePlus + ";" + assignedConsumable [1] + ";" + assignedConsumable [2]);
			PlayerPrefsWrapper.SetInt("coins" + numSlot, coins);
			PlayerPrefsWrapper.SetString("currentPlace" + numSlot, currLevel + ";" + entryPoint + ";" + playedTime);
			// Exp is truncated to an integer here.
			PlayerPrefsWrapper.SetString("level" + numSlot, (int)totalExp + ";" + spherePoints + ";" + spherePointsErgo);
			data = string.Empty;
			for(int i = 0; i < SphereTable.Length; i++){
				data += string.Empty + SphereTable[i].nivel;
			}
			PlayerPrefsWrapper.SetString("sphereTable" + numSlot, data);
			Switchs.StoreData(numSlot);
			data = string.Empty;
			for(int i = 0; i < inventory.Length; i++){			
				data += (i != 0 ? ";" : string.Empty) + inventory[i] + "#" + allGear[inventory[i]].amount;
			}
			PlayerPrefsWrapper.SetString("inventory" + numSlot, data);
			PlayerPrefsWrapper.SetFloat("version", currentVersion);
		}
		// Flushed to disk before the Steam upload, because SteamSave reads PlayerPrefs.
		PlayerPrefsWrapper.Save ();

		SteamSave();
	}

	/// <summary>
	/// Counts active switches in the inclusive enum range, so it relies on related switches being
	/// consecutive in E_PSwitchs.
	/// </summary>
	int SwitchRangeCount(E_PSwitchs start, E_PSwitchs end){
		int count = 0;
		for(int i = (int)start; i <= (int)end; i ++){
			if(Switchs.IsActive((E_PSwitchs)i)){
				count ++;
			}
		}
		return count;
	}

	public void CheckForUnearnedAchievements(){
		if(!IsDlc){
			// Base game only: 25 memory switches across five messengers are counted toward the
			// memories achievement.
			int memories = SwitchRangeCount(E_PSwitchs.MESSENGER_MALEKITH1, E_PSwitchs.MESSENGER_MALEKITH5) 
						+ SwitchRangeCount(E_PSwitchs.MESSENGER_NAMELESS1, E_PSwitchs.MESSENGER_NAMELESS5) 
						+ SwitchRangeCount(E_PSwitchs.MESSENGER_NASCAL1, E_PSwitchs.MESSENGER_NASCAL5) 
						+ SwitchRangeCount(E_PSwitchs.MESSENGER_ERIOL1, E_PSwitchs.MESSENGER_ERIOL5) 
						+ SwitchRangeCount(E_PSwitchs.MESSENGER_JONATHAN1, E_PSwitchs.MESSENGER_JONATHAN5);
			
			Switchs.SetAchievement(Achievements.ALL_MEMORIES, SwitchTriggerType.IncreaseUpTo, memories, 25);
			int itemTotal = 128;
			// Item pickup switches across the listed ranges are counted against a target of 128.
			int itemsFound = SwitchRangeCount(E_PSwitchs.ITEM000, E_PSwitchs.ITEM024) 
							+ SwitchRangeCount(E_PSwitchs.ITEM025, E_PSwitchs.ITEM034) 
							+ SwitchRangeCount(E_PSwitchs.ITEM035, E_PSwitchs.ITEM054) 
							+ SwitchRangeCount(E_PSwitchs.ITEM055, E_PSwitchs.ITEM074) 
							+ SwitchRangeCount(E_PSwitchs.ITEM075, E_PSwitchs.ITEM106) 
							+ SwitchRangeCount(E_PSwitchs.ITEM107, E_PSwitchs.ITEM108) 
							+ SwitchRangeCount(E_PSwitchs.ITEM109, E_PSwitchs.ITEM109) 
							+ SwitchRangeCount(E_PSwitchs.ITEM110, E_PSwitchs.ITEM127);
			Switchs.SetAchievement(Achievements.ALL_ITEMS_FOUND, SwitchTriggerType.IncreaseUpTo, itemsFound, itemTotal);

			Switchs.SetAchievement(Achievements.MAX_LEVEL, SwitchTriggerType.IncreaseUpTo, playerLvl, IsDlc ? dlcMaxLevel : maxLevel);
		}
	}

	/// <summary>
	/// Forgets any boss snapshot, so the next LoadGame reads disk.
	/// </summary>
	public void SavesFromMenu(){
		overwrittenSave = string.Empty;
	}

	/// <summary>
	/// Parses the '+' layout written by GetCurrentGameSaveInfo. Indices are fixed, so every field
	/// up to 16 must be present.
	/// </summary>
	void LoadGameFromString(string info, bool loadLevel){
		string[] gameInfo = info.Split (new char[]{'+'});
		dificultyLevel = (E_DLevel)int.Parse (gameInfo [1]);
		// Missing gear slots in the string become -1; an empty gear field keeps the current
		// arrays.
		if(!string.IsNullOrEmpty(gameInfo[2])){
			string[] gears = gameInfo[2].Split(new char[] {','});
			gearBearer = new int[IsDlc ? 5 : 4];
			for(int i = 0; i < gearBearer.Length; i ++){
				gearBearer[i] = i < gears.Length ? int.Parse(gears[i]) : -1;
			}
			if(!IsDlc){
				gearErgo = new int[4];
				for(int i = gearBearer.Length; i < gearBearer.Length + gearErgo.Length; i ++){
					gearErgo[i - gearBearer.Length] = i < gears.Length ? int.Parse(gears[i]) : -1;
				}
			}
		}
		string[] attributes;

		if(IsDlc){
			bearerHealth = float.Parse(gameInfo[4]);
		}else{
			attributes = gameInfo[4].Split (new char[] {','});
			bearerHealth = float.Parse(attributes[0]);
			ergoHealth = float.Parse(attributes[1]);
		}
		for(int i = 0; i < 3; i ++){
			assignedConsumable[i] = int.Parse(gameInfo[5 + i]);
		}
		coins = int.Parse (gameInfo [8]);
		if (loadLevel) {
			currLevel = gameInfo [9];
			entryPoint = gameInfo [10];
		}
		playedTime = int.Parse (gameInfo [11]);
		lastSavedTime = Time.realtimeSinceStartup;
		totalExp = float.Parse (gameInfo [12]);
		// Level is recomputed from exp rather than stored.
		playerLvl = checkLvl();
		if(IsDlc){
			spherePoints = int.Parse (gameInfo [13]);
		}else{
			attributes = gameInfo[13].Split(new char[] {','});
			spherePoints = int.Parse (attributes [0]);
			spherePointsErgo = int.Parse (attributes [1]);
		}
		// Sphere state is cleared first so that ActiveImprove rebuilds the unlocked skills and
		// link bonuses from scratch.
		ResetSphereTable ();
		if(IsDlc){
			// Sphere i reads the character at i − 59. For example, "210" sets entry 59 to 2, entry
			// 60 to 1 and entry 61 to 0; entries past the string's end get 0.
			for (int i = 59; i < SphereTable.Length; i++) {
				int rate = 0;
				if(i - 59 < gameInfo [14].Length){
					string data = gameInfo [14].Substring(i-59, 1);
					rate = int.Parse(data);
				}
				SphereTable[i].SetState(rate);
				ActiveImprove(SphereTable[i]);
			}
		}else{
			for (int i = 1; i < 59; i++) {
				int rate = 0;
				if(i - 1 < gameInfo [14].Length){
					string data = gameInfo [14].Substring(i-1, 1);
					rate = int.Parse(data);
				}
				SphereTable[i].SetState(rate);
				ActiveImprove(SphereTable[i]);
			}
		}
		// The DLC takes its skill list as-is. The base game fills the existing 12-slot arrays,
		// bearer first and then ergo.
		if(IsDlc){
			skillsBearer = gameInfo[3].Split(new char[] {','});
		}else{
			attributes = gameInfo[3].Split (new char[] {','});
			for(int i = 0; i < skillsBearer.Length; i++){
				skillsBearer[i] = attributes[i];
			}
			for(int i = 0; i < skillsErgo.Length; i++){
				skillsErgo[i] = attributes[i+skillsBearer.Length];
			}
		}
		// Stacks are zeroed and rebuilt through AddToInventory, one call per unit.
		inventory = new int[] {};
		foreach (Gear gear in allGear) {
			gear.amount = 0;
		}
		if (!string.IsNullOrEmpty (gameInfo [15])) {
			attributes = gameInfo[15].Split(new char[] {';'});
			foreach (string itemInfo in attributes) {
				string[] singleItem = itemInfo.Split(new char[] {'#'});
				for (int i = 0; i < int.Parse(singleItem[1]); i ++)
					AddToInventory(int.Parse(singleItem[0]));
			}
		}
		Switchs.LoadData (gameInfo[16]);
		if (gameInfo.Length > 17) {
			newGamePlus = int.Parse (gameInfo [17]);
		} else {
			newGamePlus = dificultyLevel == E_DLevel.NEWGAMEPLUS ? 1 : 0;
		}
	}

	public void FullZeonAndKi(){
		currZeon = GetZeon(usingBearer);
		currKi = GetKi(usingBearer);
	}

	/// <summary>
	/// A boss snapshot, if present, takes priority over disk, and the remaining steps, including
	/// the config re-read, are skipped.
	/// </summary>
	public void LoadGame(int numSlot, bool loadLevel)
	{
		bool isDlc = IsDlc;
		Slot = numSlot;
		if(!string.IsNullOrEmpty(overwrittenSave)){
			LoadGameFromString(overwrittenSave, loadLevel);
			return;
		}
		string[] wholeData;
		string data = string.Empty;
		if(isDlc){
			LoadGameFromString(PlayerPrefsWrapper.GetString("dlc" + numSlot), loadLevel);
		}else{
			// Base slots are spread over several keys and parsed field by field, mostly with
			// fallbacks for shorter older strings.
			dificultyLevel = (E_DLevel)PlayerPrefsWrapper.GetInt("dificultyLevel"+numSlot);
			data = PlayerPrefsWrapper.GetString("gear"+numSlot);
			wholeData = data.Split(new char[] {','});
			if (!string.IsNullOrEmpty(data)) { 
				// Both arrays get half the stored count. For example, 8 values give 4 ergo items
				// followed by 4 bearer items.
				gearBearer = new int[wholeData.Length/2]; 
				gearErgo = new int[wholeData.Length/2]; 
				for (int i = 0; i < wholeData.Length; i++) { 
					if (i >= wholeData.Length/2){
						gearBearer [i - wholeData.Length/2] = int.Parse(wholeData [i]); 
					}else{
						gearErgo [i] = int.Parse(wholeData [i]); 
					}
				} 
			} 
			data = PlayerPrefsWrapper.GetString ("currentPlace" + numSlot);
			wholeData = data.Split(new char[] {';'});
			if(loadLevel){
				currLevel = wholeData.Length >= 2 ? wholeData[0] : string.Empty;
				entryPoint = wholeData.Length >=2 ? wholeData[1] : string.Empty;
			}
			// "level;entry;seconds". The level and entry point apply only when loadLevel is set.
			playedTime = wholeData.Length > 2 ? int.Parse(wholeData[2]) : 0;
			lastSavedTime = Time.realtimeSinceStartup;
			coins = PlayerPrefsWrapper.GetInt("coins" + numSlot);
			data = PlayerPrefsWrapper.GetString("level" + numSlot, string.Empty);
			wholeData = data.Split(new char[] {';'});
			totalExp = wholeData.Length > 0 && !string.IsNullOrEmpty(wholeData[0]) ? int.Parse(wholeData[0]) : 0;
			spherePoints = wholeData.Length > 1 ? int.Parse(wholeData[1]) : 0;
			spherePointsErgo = wholeData.Length > 2 ? int.Parse(wholeData[2]) : 0;
			playerLvl = checkLvl();
			// The whole table is reset, then each sphere reads the character at its own index and
			// is re-activated in table order.
			ResetSphereTable ();
			data = PlayerPrefsWrapper.GetString("sphereTable"+numSlot);
			for(int i = 0;i<SphereTable.Length;i++){
				int rate = 0;
				if(i < data.Length){
					string rateS = data.Substring(i, 1);
					rate = int.Parse(rateS);
				}
				SphereTable[i].SetState(rate);
				ActiveImprove(SphereTable[i]);
			}
			// Fields 0–2 are always expected. The consumable shortcuts start at -1 and are
			// overwritten only when present.
			data = PlayerPrefsWrapper.GetString("playerAttr"+numSlot);
			wholeData = data.Split(new char[]{';'});
			bearerHealth = float.Parse(wholeData[0]);
			currKi = float.Parse(wholeData[1]);
			currZeon = float.Parse(wholeData[2]);
			assignedConsumable = new int[3];
			for(int j = 0; j < assignedConsumable.Length; j ++){
				assignedConsumable[j] = -1;
			}
			if(wholeData.Length > 3){
				assignedConsumable[0] = int.Parse(wholeData[3]);
			}
			if(wholeData.Length > 4){
				ergoHealth = float.Parse(wholeData[4]);
			}
			if(wholeData.Length > 5){
				newGamePlus = int.Parse(wholeData[5]);
			}
			if(wholeData.Length > 6){
				assignedConsumable[1] = int.Parse(wholeData[6]);
			}
			if(wholeData.Length > 7){
				assignedConsumable[2] = int.Parse(wholeData[7]);
			}
			inventory = new int[] {};
			foreach (Gear gear in allGear) {
				gear.amount = 0;
			}
			data = PlayerPrefsWrapper.GetString("inventory"+numSlot);
			if (!string.IsNullOrEmpty(data)) {
				wholeData = data.Split(new char[] {';'});
				foreach (string itemInfo in wholeData) {
					string[] singleItem = itemInfo.Split(new char[] {'#'});
					for (int i = 0; i < int.Parse(singleItem[1]); i ++)
						AddToInventory(int.Parse(singleItem[0]));
				}
			}
			data = PlayerPrefsWrapper.GetString("skills"+numSlot);
			// The skill string must contain the ':' separator, because index 1 is read without a
			// check.
			string[] skillsData = data.Split(new char[] {':'});
			skillsBearer = skillsData[0].Split(new char[] {','});
			skillsErgo = skillsData[1].Split(new char[] {','});
			// A level-1 save gets the starter skills unlocked again, since no sphere activation
			// provides them.
			if(playerLvl == 1){
				PresetSkills();
			}
			Switchs.LoadData(PlayerPrefsWrapper.GetString("switchs" + numSlot));
		}
		// Re-applies the stored config after any slot load, but unlike LoadGameConfig it takes the
		// language without the exclusive check and skips the skin fields.
		data = PlayerPrefsWrapper.GetString("config");
		if(!string.IsNullOrEmpty(data)){
			wholeData = data.Split(new char[] {';'});
			if(wholeData.Length > 0){
				SetAntialiasing(wholeData[0]);			
			}
			if(wholeData.Length > 1){
				SetVSync(int.Parse(wholeData[1]));
			}
			if(wholeData.Length > 2){
				SetFrameRate(int.Parse(wholeData[2]));
			}
			if(wholeData.Length > 3){
				GameConfig.Instance.showEnemyDamages = wholeData[3] == "1";
			}
			if(wholeData.Length > 4){
				GameConfig.Instance.showPlayerDamages = wholeData[4] == "1";
			}
			if(wholeData.Length > 5){
				GameConfig.Instance.autoRotateCam = wholeData[5] == "1";
			}
			if(wholeData.Length > 6){
				GameConfig.Instance.showMinimap = wholeData[6] == "1";
			}
			if(wholeData.Length > 7){
				InvertY = wholeData[7] == "1" ? -1 : 1;
			}
			if(wholeData.Length > 8){
				GameConfig.Instance.showEnemyLifebars = wholeData[8] == "1";
			}
			if(wholeData.Length > 9){
				GameConfig.Instance.smoothCamMov = wholeData[9] == "1";
			}
			if(wholeData.Length > 10){
				language = wholeData[10];
			}
			if(wholeData.Length > 11){
				gameCompleted = Mathf.Max(gameCompleted, int.Parse(wholeData[11]));
			}
			if(wholeData.Length > 14){
				logoState = int.Parse(wholeData[14]);
			}
			if(wholeData.Length > 15){
				Switchs.SetAchievements(wholeData[15]);
			}
			if(wholeData.Length > 16){
				SetMotionBlur(int.Parse(wholeData[16]));
			}
			if(wholeData.Length > 17){
				InvertX = wholeData[17] == "1" ? -1 : 1;
			}
		}
	}

	/// <summary>
	/// Adds the rounded whole seconds since the last mark and moves the mark, so a second call
	/// right away adds about 0.
	/// </summary>
	void UpdatePlayedTime(){
		int playedHours = playedTime / 3600;
		playedTime += Mathf.RoundToInt(Time.realtimeSinceStartup - lastSavedTime);
		int actualPlayedHours = playedTime / 3600;
		lastSavedTime = Time.realtimeSinceStartup;
	}

	public string[] GetUnlockedSkills(bool isTheBearer){
		return isTheBearer ? bearerUnlockedSkills : ergoUnlockedSkills;
	}

	bool NameInList(string[] allStrings, string str){
		foreach(string singleString in allStrings){
			if(singleString == str){
				return true;
			}
		}
		return false;
	}

	public void ActiveImprove(LvlImprove li){
		ActiveImprove (li, true);
	}

	/// <summary>
	/// Spheres at level 0 are ignored. Otherwise the skill is unlocked once, optionally assigned to
	/// a slot, and new links to active dependencies are counted.
	/// </summary>
	public void ActiveImprove (LvlImprove li, bool autoasign) {
		if (li.nivel <= 0) {
			return;
		}
		if (!string.IsNullOrEmpty(li.unlockedSkill)) {
			if (li.player == PlayerNames.Bearer || li.player == PlayerNames.Nameless) {
				if (!NameInList(bearerUnlockedSkills, li.unlockedSkill)) {  
					Array.Resize<string>(ref bearerUnlockedSkills, bearerUnlockedSkills.Length+1);
					bearerUnlockedSkills [bearerUnlockedSkills.Length - 1] = li.unlockedSkill;
					if(autoasign){
						// The preferred slot is used only if it is empty. Ground skills also fill
						// the matching slot + 4 when it is empty, and air skills go to slot + 8.
						if(li.preferedSlot >= 0 && string.IsNullOrEmpty(skillsBearer[li.isAir ? li.preferedSlot + 8 : li.preferedSlot])){
							if(li.isAir){
								setSkill(li.unlockedSkill, li.preferedSlot + 8, true);
							}else{
								setSkill(li.unlockedSkill, li.preferedSlot, true);
								if(string.IsNullOrEmpty(skillsBearer[li.preferedSlot + 4])){
									setSkill(li.unlockedSkill, li.preferedSlot + 4, true);
								}
							}
							LevelEnemies levelEnemies = LevelEnemies.GetLevelEnemies();
							if(levelEnemies != null && levelEnemies.GetBearer() != null){
								PlayerAnimationController playerAnimController = levelEnemies.GetBearer().GetComponent<PlayerAnimationController>();
								playerAnimController.LoadSkills();
							}
						}else{
							// Without a usable preferred slot, the skill goes into the first empty
							// of four slots, and the live character reloads its skills.
							for(int i = 0; i < 4; i++){
								if(string.IsNullOrEmpty(skillsBearer[li.isAir ? i + 8 : i])){
									if(li.isAir){
										setSkill(li.unlockedSkill, i + 8, true);
									}else{
										setSkill(li.unlockedSkill, i, true);
										if(string.IsNullOrEmpty(skillsBearer[i+4])){
											setSkill(li.unlockedSkill, i + 4, true);
										}
									}
									LevelEnemies levelEnemies = LevelEnemies.GetLevelEnemies();
									if(levelEnemies != null && levelEnemies.GetBearer() != null){
										PlayerAnimationController playerAnimController = levelEnemies.GetBearer().GetComponent<PlayerAnimationController>();
										playerAnimController.LoadSkills();
									}
									break;
								}
							}
						}
						// An extra slot, when set, gets the same skill as well, under the same
						// emptiness checks.
						if(li.extraSlot >= 0){
							if(string.IsNullOrEmpty(skillsBearer[li.isAir ? li.extraSlot + 8 : li.extraSlot])){
								if(li.isAir){
									setSkill(li.unlockedSkill, li.extraSlot + 8, true);
								}else{
									setSkill(li.unlockedSkill, li.extraSlot, true);
									if(string.IsNullOrEmpty(skillsBearer[li.extraSlot + 4])){
										setSkill(li.unlockedSkill, li.extraSlot + 4, true);
									}
								}
								LevelEnemies levelEnemies = LevelEnemies.GetLevelEnemies();
								if(levelEnemies != null && levelEnemies.GetBearer() != null){
									PlayerAnimationController playerAnimController = levelEnemies.GetBearer().GetComponent<PlayerAnimationController>();
									playerAnimController.LoadSkills();
								}
							}
						}
					}
				}
			}else if (li.player == PlayerNames.Ergo) {
				if (!NameInList(ergoUnlockedSkills, li.unlockedSkill)) {
					Array.Resize<string>(ref ergoUnlockedSkills, ergoUnlockedSkills.Length+1);
					ergoUnlockedSkills [ergoUnlockedSkills.Length - 1] = li.unlockedSkill;
					if(autoasign){
						if(li.preferedSlot >= 0 && string.IsNullOrEmpty(skillsErgo[li.isAir ? li.preferedSlot + 8 : li.preferedSlot])){
							if(li.isAir){
								skillsErgo[li.preferedSlot + 8] = li.unlockedSkill;
							}else{
								skillsErgo[li.preferedSlot] = li.unlockedSkill;
								if(string.IsNullOrEmpty(skillsErgo[li.preferedSlot + 4])){
									skillsErgo[li.preferedSlot + 4] = li.unlockedSkill;
								}
							}
							LevelEnemies levelEnemies = LevelEnemies.GetLevelEnemies();
							if(levelEnemies != null && levelEnemies.GetErgo() != null){
								PlayerAnimationController playerAnimController = levelEnemies.GetErgo().GetComponent<PlayerAnimationController>();
								playerAnimController.LoadSkills();
							}
						}else{
							for(int i = 0; i < 4; i++){
								if(string.IsNullOrEmpty(skillsErgo[li.isAir ? i + 8 : i])){
									if(li.isAir){
										skillsErgo[i + 8] = li.unlockedSkill;
									}else{
										skillsErgo[i] = li.unlockedSkill;
										if(string.IsNullOrEmpty(skillsErgo[i + 4])){
											skillsErgo[i + 4] = li.unlockedSkill;
										}
									}
									LevelEnemies levelEnemies = LevelEnemies.GetLevelEnemies();
									if(levelEnemies != null && levelEnemies.GetErgo() != null){
										PlayerAnimationController playerAnimController = levelEnemies.GetErgo().GetComponent<PlayerAnimationController>();
										playerAnimController.LoadSkills();
									}
									break;
								}
							}
						}
						if(li.extraSlot >= 0){
							if(string.IsNullOrEmpty(skillsErgo[li.isAir ? li.extraSlot + 8 : li.extraSlot])){
								if(li.isAir){
									setSkill(li.unlockedSkill, li.extraSlot + 8, false);
								}else{
									setSkill(li.unlockedSkill, li.extraSlot, false);
									if(string.IsNullOrEmpty(skillsErgo[li.extraSlot + 4])){
										setSkill(li.unlockedSkill, li.extraSlot + 4, false);
									}
								}
								LevelEnemies levelEnemies = LevelEnemies.GetLevelEnemies();
								if(levelEnemies != null && levelEnemies.GetErgo() != null){
									PlayerAnimationController playerAnimController = levelEnemies.GetErgo().GetComponent<PlayerAnimationController>();
									playerAnimController.LoadSkills();
								}
							}
						}
					}
				}
			}
		}

		// Each dependency link is counted once. It is marked on both spheres the first time both
		// are active, and the matching stat counter rises by 1.
		for (int k = 0; k < li.dependeDe.Length; k++) {	
			LvlImprove aux = FindSphere(li.dependeDe [k]);
			if (!li.ActiveLink (k)) { 
				if (aux.IsActive()) {
					li.ActivateLink(k);
					aux.ActivateLink(li.skill);
					// Health, crit and damage links go to the bearer counters for Bearer or
					// Nameless spheres and to ergo counters otherwise; ki and zeon are shared.
					if (li.linkDependencia [k] == ImproveLink.VIDA) {	
						if (li.player == PlayerNames.Bearer || li.player == PlayerNames.Nameless){
							bearerExtraHealth ++;
						}else {
							ergoExtraHealth ++;
						}
					}else if (li.linkDependencia [k] == ImproveLink.KI) {	
						extraKi ++;
					}else if (li.linkDependencia [k] == ImproveLink.ZEON) {	
						extraZeon ++;
					}else if (li.linkDependencia [k] == ImproveLink.CRITICAL) {	
						if (li.player == PlayerNames.Bearer || li.player == PlayerNames.Nameless){
							bearerCrit ++;
						}else {
							ergoCrit ++;
						}
					}else if (li.linkDependencia [k] == ImproveLink.PHYSIC_DMG) {	
						if (li.player == PlayerNames.Bearer || li.player == PlayerNames.Nameless){
							bearerExtraPhDmg ++;
						}else {
							ergoExtraPhDmg ++;
						}
					}else if (li.linkDependencia [k] == ImproveLink.MAGIC_DMG) {	
						if (li.player == PlayerNames.Bearer || li.player == PlayerNames.Nameless){
							bearerExtraMagDmg ++;
						}else {
							ergoExtraMagDmg ++;
						}
					}
				}
			}
		} 
	}

	/// <summary>
	/// Rounds up to a multiple of 32 for l of 1 or more. For example, 33 gives (32 | 31) + 1 = 64,
	/// and 32 stays 32.
	/// </summary>
	uint roundLength(uint l) {
		return (l-1u|31u)+1u;
	}
		
	public IEnumerator getSlotInfo(int numSlot){
		yield return null;
	}

	/// <summary>
	/// Lookups scan keysInfo by exact name; an unknown name returns false, 0 or null.
	/// </summary>
	public bool GetKey(string name, PressStyle pressStyle){
		foreach(KeyCommand key in keysInfo){
			if(key.name == name){
				return key.GetKey(pressStyle);
			}
		}
		return false;
	}

	public float PadAxis(string keyName){
		foreach(KeyCommand key in keysInfo){
			if(key.name == keyName){
				return key.PadAxis(key.padKey);
			}
		}
		return 0;
	}

	public bool GetKeyWithoutPad(string name, PressStyle pressStyle){
		foreach(KeyCommand key in keysInfo){
			if(key.name == name){
				return key.GetKeyWithoutPad(pressStyle);
			}
		}
		return false;
	}

	public bool GetPadKey(string name, PressStyle pressStyle){
		foreach(KeyCommand key in keysInfo){
			if(key.name == name){
				return key.GetPadKey(pressStyle);
			}
		}
		return false;
	}

	/// <summary>
	/// Ignores a command bound to the left mouse button, as well as pad input.
	/// </summary>
	public bool GetKeyIgnoringMouseAndPad(string name, PressStyle pressStyle){
		foreach(KeyCommand key in keysInfo){
			if(key.name == name){
				return key.primaryKey != KeyCode.Mouse0 && key.GetKeyWithoutPad(pressStyle);
			}
		}
		return false;
	}

	public bool GetKey(string name){
		return GetKey(name, PressStyle.ANY);
	}

	public KeyCommand GetKeyInfo(string name){
		foreach(KeyCommand key in keysInfo){
			if(key.name == name){
				return key;
			}
		}
		return null;
	}

	public GameObject GetBasePrefab(bool isBearer){
		return GetSkinPrefab(0, isBearer);
	}

	/// <summary>
	/// Loads from Resources/PrefabPlayers. The DLC always uses the Nameless list whatever isBearer
	/// says, and index must be within the chosen list.
	/// </summary>
	public GameObject GetSkinPrefab(int index, bool isBearer){
		return (GameObject) Resources.Load("PrefabPlayers/" + (isDlc ? skinsNameless[index] : isBearer ? skinsBearer[index] : skinsErgo[index]));
	}

	/// <summary>
	/// Changes the skin only when the index differs and a prefab is given, then stores the prefab
	/// on LevelEnemies for the next spawn.
	/// </summary>
	public void UseSkin(int newSkin, PlayerNames player, Transform skinPrefab){
		switch(player){
		case PlayerNames.Bearer:
			if(currBearerSkin != newSkin && skinPrefab != null){
				currBearerSkin = newSkin;
				LevelEnemies.bearerPrefab = skinPrefab;
			}
			break;
		case PlayerNames.Ergo:
			if(currErgoSkin != newSkin && skinPrefab != null){
				currErgoSkin = newSkin;
				LevelEnemies.ergoPrefab = skinPrefab;
			}
			break;
		case PlayerNames.Nameless:
			if(currNamelessSkin != newSkin && skinPrefab != null){
				currNamelessSkin = newSkin;
				LevelEnemies.namelessPrefab = skinPrefab;
			}
			break;
		}
	}

	public int GetBearerIndexSkin{
		get{
			return currBearerSkin;
		}
	}

	public int GetErgoIndexSkin{
		get{
			return currErgoSkin;
		}
	}

	public int GetNamelessIndexSkin{
		get{
			return currNamelessSkin;
		}
	}

	public int DeadMessengers(){
		return deadMessengers;
	}

	public int CountMemories(){
		return Switchs.Count(new E_PSwitchs[] {
			E_PSwitchs.MESSENGER_NASCAL1, E_PSwitchs.MESSENGER_NASCAL2, E_PSwitchs.MESSENGER_NASCAL3, E_PSwitchs.MESSENGER_NASCAL4, E_PSwitchs.MESSENGER_NASCAL5,
			E_PSwitchs.MESSENGER_ERIOL1, E_PSwitchs.MESSENGER_ERIOL2, E_PSwitchs.MESSENGER_ERIOL3, E_PSwitchs.MESSENGER_ERIOL4, E_PSwitchs.MESSENGER_ERIOL5,
			E_PSwitchs.MESSENGER_JONATHAN1, E_PSwitchs.MESSENGER_JONATHAN2, E_PSwitchs.MESSENGER_JONATHAN3, E_PSwitchs.MESSENGER_JONATHAN4, E_PSwitchs.MESSENGER_JONATHAN5,
			E_PSwitchs.MESSENGER_NAMELESS1, E_PSwitchs.MESSENGER_NAMELESS2, E_PSwitchs.MESSENGER_NAMELESS3, E_PSwitchs.MESSENGER_NAMELESS4, E_PSwitchs.MESSENGER_NAMELESS5,
			E_PSwitchs.MESSENGER_MALEKITH1, E_PSwitchs.MESSENGER_MALEKITH2, E_PSwitchs.MESSENGER_MALEKITH3, E_PSwitchs.MESSENGER_MALEKITH4, E_PSwitchs.MESSENGER_MALEKITH5
		});
	}

	/// <summary>
	/// Counts defeated messengers and ending switches, then adds one each when NAMELESS_FINALFIGHT
	/// passes 3 and PRISONERMONSTER passes 6.
	/// </summary>
	public int CountMessengers(){ 
		return Switchs.Count(new E_PSwitchs[]{E_PSwitchs.MEHIRIM_DEFEATED, E_PSwitchs.JONATHAN_DEFEATED, E_PSwitchs.ERIOL_DEFEATED, E_PSwitchs.MALEKITH_DEFEATED, E_PSwitchs.NAMELESS_DEFEATED, E_PSwitchs.ENDING_TRUE, E_PSwitchs.ENDING_FUNNY, E_PSwitchs.ENDING_FUNNY})
			+ (Switchs.GreaterThan(E_PSwitchs.NAMELESS_FINALFIGHT, 3) ? 1 : 0) + (Switchs.GreaterThan(E_PSwitchs.PRISONERMONSTER, 6) ? 1 : 0);
	}

	public int CountWanderers(){
		return Switchs.Count(new E_PSwitchs[] { 
			E_PSwitchs.PRISONERBIRD,
			E_PSwitchs.PRISONERCAT,
			E_PSwitchs.PRISONERDEMON,
			E_PSwitchs.PRISONERGHOST,
			E_PSwitchs.PRISONERHELM,
			E_PSwitchs.PRISONERMONSTER,
			E_PSwitchs.PRISONERSTRANGE,
			E_PSwitchs.PRISONERTRIBAL
		});
	}

	/// <summary>
	/// Adds four DLC boss switches to four progress switches past their thresholds.
	/// </summary>
	public int CountDeadBossesDlc(){
		return pData.Switchs.Count(new E_PSwitchs[] { E_PSwitchs.PRISONERMONSTER, E_PSwitchs.MESSENGER_JONATHAN3, E_PSwitchs.CATEDRAL3_HYDRA, E_PSwitchs.MANSION_MAGITECH }) 
			+ (Switchs.GreaterThan(E_PSwitchs.PS_DUNGEON5UP, 5) ? 1 : 0)
			+ (Switchs.GreaterThan(E_PSwitchs.PS_BOSQUENOCHEA2, 5) ? 1 : 0)
			+ (Switchs.GreaterThan(E_PSwitchs.MESSENGER_JONATHAN2, 3) ? 1 : 0)
			+ (Switchs.GreaterThan(E_PSwitchs.ZERO_SHOWS, 6) ? 1 : 0);
	}

	public void ReloadDeadMessengers(){
		E_PSwitchs[] messengers = new E_PSwitchs[] { 
			E_PSwitchs.ERIOL_DEFEATED,
			E_PSwitchs.JONATHAN_DEFEATED,
			E_PSwitchs.MEHIRIM_DEFEATED,
			E_PSwitchs.MALEKITH_DEFEATED,
			E_PSwitchs.NAMELESS_DEFEATED
		};
		E_PSwitchs[] messengersDlc = new E_PSwitchs[] { 
			E_PSwitchs.PRISONERMONSTER,
			E_PSwitchs.MESSENGER_JONATHAN3,
			E_PSwitchs.CATEDRAL3_HYDRA
		};
		// Caches the defeated-messenger count for the current mode; DeadMessengers returns it.
		deadMessengers = pData.IsDlc ? pData.Switchs.Count(messengersDlc) : pData.Switchs.Count(messengers);
	}

	/// <summary>
	/// Console builds never change the cursor. On PC, hiding locks the cursor, and showing confines
	/// it to the window.
	/// </summary>
	public void SetCursorVisibility(bool b){
		if(b != visibleMouse && console == 0){
			visibleMouse = b;
			Cursor.SetCursor(b ? visibleCursor : invisibleCursor, Vector2.zero, b ? CursorMode.Auto : CursorMode.ForceSoftware);
			Cursor.visible = b;
			Cursor.lockState = !b ? CursorLockMode.Locked : CursorLockMode.Confined;
		}
	}

	public bool IsMouseVisible{
		get{
			return visibleMouse;
		}
	}

	/// <summary>
	/// Counters rather than flags, so overlapping operations would each need to raise and later
	/// lower them.
	/// </summary>
	public bool Loading{
		get{
			return loading > 0;
		}
	}

	public bool Saving{
		get{
			return saving > 0;
		}
	}

	#region Serialization
	/// <summary>
	/// Encodes with StreamWriter's default UTF-8, so an empty string gives an empty array, which
	/// SteamSave skips for the base bundle.
	/// </summary>
	private byte[] StringToByte(string value){
		MemoryStream memoryStream = new MemoryStream();
		StreamWriter writer = new StreamWriter(memoryStream);
		writer.Write(value);
		writer.Flush();
		memoryStream.Position = 0;
		return memoryStream.ToArray();
	}

	/// <summary>
	/// Any read failure returns defaultValue instead of throwing.
	/// </summary>
	private string ByteToString(byte[] value, string defaultValue){
		string info = string.Empty;
		try{
			StreamReader reader = new StreamReader(new MemoryStream(value));
			info = reader.ReadToEnd();
		}catch(Exception){
			return defaultValue;
		}
		return info;
	}

	string getContainerName{
		get{
			return IsDlc ? "GoMNC" : "GoM";
		}
	}
	#endregion

}

/// <summary>
/// Stored in saves as its int value (EASY 0 to NEWGAMEPLUS 3), and "3 or more" checks mean New
/// Game+, so the order must not change.
/// </summary>
public enum E_DLevel
{
	EASY,
	MEDIUM,
	HARD,
	NEWGAMEPLUS
}
