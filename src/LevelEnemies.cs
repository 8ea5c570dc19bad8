/*
 * Runs one combat level as a scene-wide hub. Awake registers the static Instance, spawns the
 * bearer (and the ergo outside the DLC), builds the pause menu, narration source and inventory,
 * then enemies, waves, cutscenes and UI call in through the public methods. Spawned enemies live
 * in lstCommon, and that one list feeds lock-on and cycling, minimap marks, mass pause, despawn
 * and kill calls, and the camera's secondary target. Update runs every frame: it refreshes the
 * minimap, applies health, ki and zeon regeneration and poison, fades the player lights, and opens
 * menus on hotkeys. Time scale changes go through SetTimeScale so unpausing can restore
 * currTimeScale. Each slow-motion coroutine gets an id from timeSlowCount, and only the coroutine
 * holding the newest id keeps acting.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;

public class LevelEnemies : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake. GetLevelEnemies searches the scene when it is still null, so callers that
	/// run before this object's Awake can still reach it.
	/// </summary>
	public static LevelEnemies Instance = null;

	/// <summary>
	/// Every spawned enemy whose MarkAsEnemy flag was set in AddEnemy. Its order is the cycling
	/// order for GetNextEnemy, and ShowMapItems pairs it with enemiesMarks by index.
	/// </summary>
	protected List<EnemyAttributes> lstCommon;
	/// <summary>
	/// Lockable objects that are not enemies. They are only considered when no enemy qualifies, and
	/// only while one of their renderers is visible.
	/// </summary>
	protected List<GameObject> targetableObj;
	/// <summary>
	/// Only read by listEnemies, which numbers each debug dump with it.
	/// </summary>
	private int dumpCount = 0;

	/// <summary>
	/// The character currently under control, exposed as PlayerGObj. SetBearer, SetErgo,
	/// UseCharacter and PreEnableChars swap it between bearer and ergo.
	/// </summary>
	protected GameObject player;

	public bool bEnemiesPaused = false;
	public GameObject pauseMenu;
	public GameObject deathMenu;
	public GameObject cheatsMenu;
	public GameObject padMenuPrefab;
	public GameObject screenFader;
	public Transform baseCamera;
	public GameObject playerBar;
	public GameObject bossBar;
	public GameObject textGui;
	public GameObject counterFps;
	public string inventory;
	public string dlcInventory;

	//Loading Screens
	public string[] loadingScreens;
	/// <summary>
	/// Parallel to loadingScreens by index. Entry i gates screen i on a switch, compared with
	/// loadingSwitchValues[i] using loadingSwitchValueOperations[i]. A missing or PS_NULL entry
	/// leaves that screen always available.
	/// </summary>
	public E_PSwitchs[] loadingSwitchs;
	public int[] loadingSwitchValues;
	public SwitchValue[] loadingSwitchValueOperations;

	public Transform forcedSecondaryCamTarget;
	public AudioClip[] endWaveSounds;
	public Transform spawnPos;
	public bool reloadFullHP = false;
	public bool isMenu = false;
	public Material alternativeBearerTrail;

	public bool chargeHasMassiveGravity = false;
	public LayerMask enemiesLayer;
	public LayerMask enemiesWithoutAlwaysLayer;

	//Map
	public Transform mapTexture;
	public Transform playerArrow;
	public GameObject enemyMark;
	/// <summary>
	/// Pool of minimap marks that grows by one per tracked enemy and shrinks by one per removal. A
	/// mark is not tied to any enemy: ShowMapItems reassigns the marks in lstCommon order every
	/// frame.
	/// </summary>
	private GameObject[] enemiesMarks;

	public AudioClip itemUsedSound;

	public AudioClip consumableOff;

	public string zoneName = "Arcane";
	public E_PSwitchs showTitleSwitch = E_PSwitchs.PS_NULL;
	public int switchStateNeeded = 1;

	public int startMenuIn = 0;

	//Guardar imagen
	public GameObject savingImage;

	//Minimapa
	public PlayerInsider[] floorColliders;
	public string[] floorNames;
	public GameObject[] floorMinimaps;

	//Level title
	public Animator levelTitle;
	public string levelName;
	public UILabel titleLabel;
	public UILabel subtitleLabel;
	public bool hideLevelTitle;

	//Conversation models
	public ConversationModelsPool[] conversationModels;
	private bool conversationModelsHidden = false;

	//DLC prefabs (override default bearer/ergo prefabs)
	public GameObject specialBearerGob;
	public GameObject specialErgoGob;

	//Alternative materials
	public MaterialType alternativeMaterials = MaterialType.DEFAULT;

	//Stickyable
	private Kame currSticky;

	public float extraCritMult;

	public float hpRecoverMult = 1f;

	/// <summary>
	/// Scene changer used both for the checkpoint reload in ReloadLevelAfterLoading and for
	/// GoToMainMenu.
	/// </summary>
	public ChangeScene goMainMenu;

	public Color enemiesTextColor = new Color(0.85f, 0.84f, 0.72f);

	public bool updateMap = true;
	/// <summary>
	/// zeroCoords is the map parent's position, and mapCoords is the texture's offset from that
	/// parent, both captured in Awake. The texture is then placed at zeroCoords + mapCoords minus
	/// the player's XZ position, so the map scrolls opposite to the player's movement.
	/// </summary>
	private Vector3 zeroCoords = Vector3.zero;
	private Vector3 mapCoords = Vector3.zero;

	/// <summary>
	/// Time.time of the last frame the consumable key was held, or -10 when idle. UseConsumable
	/// treats any value within the last 0.75 seconds as a key still held, and slotUsingItem
	/// remembers which slot was being filled.
	/// </summary>
	public float usingItem = -10f;
	private int slotUsingItem = -1;

	private FadeManager fadeMgr;

	private BarManager barMgr;
	private TextManager txtMgr;
	private MouseCamera cam;

	private AudioSource narrationSource;

	public Vector3 extraMapPos = Vector3.zero;

	protected bool bPaused;
	protected bool usingPad;
	protected bool forceCursor;

	//Sounds Pause
	private AudioSource[] pausedAudios;
	private bool minimapBlocked = false;

	private bool showingTitle = false;
	private bool deathMenuShown = false;

	/// <summary>
	/// currTimeScale is the game's intended time scale. Pause writes 0 to Time.timeScale and
	/// restores this value on resume. timeSlowActive holds the priority of the running slow effect
	/// (0 when none). timeSlowCount rises with every new effect, so older coroutines see a stale id
	/// and stop changing time.
	/// </summary>
	private float currTimeScale = 1f;
	private int timeSlowActive = 0;
	private int timeSlowCount = 0;
	/// <summary>
	/// Update drops any locked target farther away than the ranged distance. The melee distance
	/// also acts as a flag: a GetClosestEnemy call whose closestDistance equals it turns on the
	/// in-distance check.
	/// </summary>
	public float maxTargetRangedDistance = 50f;
	public float maxTargetMeleeDistance = 8f;

	private bool showMinimap = true;

	//Loading screen
	private GameObject loadingScreen;
	/// <summary>
	/// True only while a screen created by LoadingScreen exists and is active.
	/// </summary>
	public bool loadedScreen {
		get {
			return loadingScreen != null && loadingScreen.activeSelf;
		}
	}

	//Control Player
	private bool playerCanControl = true;
	public bool playerHasControl {
		get {
			return playerCanControl;
		}
	}

	//Cambio de personaje
	private GameObject bearer;
	private GameObject ergo;

	//Paused elements
	private GameObject pauseMenuInstance;
	private GameObject inventoryInstance;
	private GameObject cheatsMenuInstance;

	/// <summary>
	/// Names which character takes poisonInfo damage every frame in Update. Damage is only applied
	/// while that character is the one being controlled.
	/// </summary>
	public PlayerNames playerPoisoned = PlayerNames.None;
	public float poisonDamage = 20f;
	private PersistentData pData;

	//Checkpoints
	private CheckPoint[] currentCheckpoints;
	//Persistent poison
	private DamageInfo poisonInfo;

	/// <summary>
	/// AddWave appends to currentWaves and makes the new wave currentWave. RemoveWave moves the
	/// last entry into the freed slot, so the array order is not kept.
	/// </summary>
	[HideInInspector]
	public EnemiesWave[] currentWaves;
	[HideInInspector]
	public EnemiesWave currentWave;
	[HideInInspector]
	public int tutorial = 0;
	[HideInInspector]
	public E_PSwitchs tutorialSwitch = E_PSwitchs.PS_NULL;

	private float artFadeIntensity;
	private float artFadeThreshhold;

	/// <summary>
	/// lockedTarget is the current lock-on, either an enemy body, a WeakSpot or a targetable
	/// object. lockonInstance is the marker that SetTarget re-parents onto it and destroys when the
	/// target is cleared.
	/// </summary>
	private Transform lockedTarget;
	public GameObject lockonPrefab;
	private GameObject lockonInstance;
	public GameObject minibarPrefab;
	public BarInfo minibarInstance;

	//Camera Height
	private bool highCameraPoint;
	public float switchShadowDistance;
	[Header("Performance")]
	public float levelShadowDistance = 320f;
	[HideInInspector]
	public float alteredShadowDistance;

	/// <summary>
	/// Indexed by QualitySettings.GetQualityLevel(), so the array needs one entry per quality
	/// level. Example: quality index 1 with levelShadowDistance 320 gives 300. Console builds skip
	/// the offset.
	/// </summary>
	public float[] shadowDistanceQualities = new float[]{-40f, -20f, 0f, 20f, 40f};

	//Potions
	public float baseHPRegen = 20f;
	public float baseKiRegen = 20f;
	public float baseZeonRegen = 20f;
	/// <summary>
	/// Zeon regeneration in Update is suspended until Time.time passes this value.
	/// StopDeathRegenUntil sets it.
	/// </summary>
	private float deathRegenAt = 0;

	private bool CanPause = true;

	//Lights
	private Light[] playerLights;
	/// <summary>
	/// currIntensity approaches desiredIntensity in Update and is copied onto every entry of
	/// playerLights. maxIntensity is the value TurnOnPlayerLight aims for.
	/// </summary>
	private float currIntensity;
	private float desiredIntensity;
	private float maxIntensity = 3f;

	//Prefabs
	public static Transform bearerPrefab;
	public static Transform ergoPrefab;
	public static Transform namelessPrefab;
	public static GameObject InventoryGob;

	//Current cutscene
	private InteractArea[] currentCuts = new InteractArea[0];

	//Transformacion permitida
	private bool transformationAllowed = true;

	//Exp allowed
	[HideInInspector]
	public bool ExpAvailable = true;

	private bool padConnected = true;

	//Efectos
	private List<Transform> effects = new List<Transform>();
	/// <summary>
	/// Souls still in flight. DestroyAllEffects and RemoveSoul call SoulReached on each one so it
	/// finishes.
	/// </summary>
	private List<SoulScript> souls = new List<SoulScript>();
	/// <summary>
	/// Counts outstanding blocks on effects. Setting EffectsAllowed to false adds one and setting
	/// it to true removes one, so nested disables need the same number of enables before effects
	/// are allowed again.
	/// </summary>
	private int effectsState = 0;

	/// <summary>
	/// prevAmbientSky, newAmbientSky and ambientSkyStart describe the blend that AmbientSkyCoro is
	/// running. A newer SetAmbientSkyColor call overwrites them, which makes the older coroutine
	/// stop.
	/// </summary>
	private float ambientSkyStart;
	private Color prevAmbientSky = Color.white;
	private Color newAmbientSky = Color.white;

	[HideInInspector]
	public Color ambientSkyColor;

	/// <summary>
	/// Looked up again on every read and null when no player exists, so callers that can run before
	/// a character is spawned must check it.
	/// </summary>
	protected PlayerBehaviour pBehaviour {
		get {
			if (PlayerGObj==null) {
				return null;
			}
			return PlayerGObj.GetComponent<PlayerBehaviour>();
		}
	}

	public GameObject PlayerGObj {
		get {
			return player;
		}
	}

	public PlayerAnimationController playerInfo {
		get {
			return PlayerGObj.GetComponent<PlayerAnimationController>();
		}
	}

	public bool PadConnected {
		get {
			return padConnected;
		}
	}

	/// <summary>
	/// An explicit alteredShadowDistance above zero wins. Otherwise the value is
	/// levelShadowDistance plus a per-quality offset on PC. Example: 320 with quality index 4 gives
	/// 360, while a console build stays at 320.
	/// </summary>
	public float GetLevelShadowDistance {
		get {
			if (pData == null) {
				pData = PersistentData.FindPersistenData();
			}
			return alteredShadowDistance > 0f ? alteredShadowDistance : ShadowDistanceByVersion() + (pData.console > 0 ? 0f : shadowDistanceQualities[QualitySettings.GetQualityLevel()]);
		}
	}

	private float ShadowDistanceByVersion() {
		return levelShadowDistance;
	}

	/// <summary>
	/// kiPoison and zeonPoison are subtracted from the regen multiplier in Update. Setting either
	/// to 3 turns a neutral multiplier of 1 into -2, so with base 20 the bar drains 40 per second
	/// instead of filling.
	/// </summary>
	private int kiIterations = 100;
	private float kiWaitCoro = 0.1f;
	private float kiLostOnIteration = 0.016f;
	private int zeonIterations = 100;
	private float zeonWaitCoro = 0.1f;
	private float zeonLostOnIteration = 0.016f;
	private float kiPoison = 0f;
	private float zeonPoison = 0f;

	/// <summary>
	/// The order matters here. Instance and the lists come first, so enemies spawned during scene
	/// load can register. The camera is fetched before the characters are set because SetBearer and
	/// SetErgo hand the controlled character to it. Pause state is fixed last, after the menus
	/// exist.
	/// </summary>
	private void Awake() {
		LevelEnemies.Instance = this;

		lstCommon = new List<EnemyAttributes>();
		targetableObj = new List<GameObject>();
		pData = PersistentData.FindPersistenData();
		counterFps.SetActive(pData.showFps);

		UpdateZone();
		if (QualitySettings.shadowDistance!=GetLevelShadowDistance) {
			QualitySettings.shadowDistance = GetLevelShadowDistance;
		}

		barMgr = BarManager.FindBarManager();
		txtMgr = TextManager.FindTextManager();

		if (!isMenu) {
			cam = Camera.main.GetComponent<MouseCamera>();
			// The character prefabs are static, so they are loaded once and reused by later
			// levels. The DLC nameless prefab comes from the same GetBasePrefab(true) call as the
			// bearer.
			if (bearerPrefab==null) {
				bearerPrefab = pData.GetBasePrefab(true).transform;
			}
			if (namelessPrefab==null) {
				namelessPrefab = pData.GetBasePrefab(true).transform;
			}
			// SetBearer only takes control when pData.usingBearer is set. Otherwise the ergo
			// assigned right after becomes the controlled player.
			SetBearer(SpawnPlayer(true));
			if (!pData.IsDlc) {
				if (ergoPrefab==null) {
					ergoPrefab = pData.GetBasePrefab(false).transform;
				}
				SetErgo(SpawnPlayer(false));
			}
			// Runs on whichever character SetBearer or SetErgo made current, placing it at the
			// saved checkpoint.
			pBehaviour.RestartAtCheckPoint();

			if (!pData.IsDlc) {
				// Each character prefab needs a child named exactly "ClosedZone Light" with a
				// Light component. The DLC has only the bearer-slot character, so it gets one
				// light.
				playerLights = new Light[]{bearer.transform.Find("ClosedZone Light").GetComponent<Light>(), ergo.transform.Find("ClosedZone Light").GetComponent<Light>()};
			}else{
				playerLights = new Light[]{bearer.transform.Find("ClosedZone Light").GetComponent<Light>()};
			}
			TurnOffPlayerLight(true);
		}

		// Built once and sent every frame while poisoned. TRUE damage, with showsDamage off, so
		// the per-frame hits show no damage popups.
		poisonInfo = new DamageInfo(poisonDamage, AttackType.NONE, DamageType.TRUE, true);
		poisonInfo.showsDamage = false;

		pData.ReloadDeadMessengers();

		// The pause menu and the narration AudioSource are attached to the main camera. Pause,
		// StopNarration and PlayNarration use narrationSource without a null check, so they need a
		// camera to have existed here.
		if (Camera.main != null) {
			pauseMenuInstance = (GameObject) Instantiate(pauseMenu, Camera.main.transform.position, Camera.main.transform.rotation);
			GameObject source = new GameObject("Narration Source");
			source.transform.parent = Camera.main.transform;
			source.transform.localPosition = Vector3.zero;
			narrationSource = source.AddComponent<AudioSource>();
		}
		// InventoryGob is static, so the prefab chosen by DetermineInventory is reused by later
		// levels until something clears it.
		if (InventoryGob==null) {
			DetermineInventory();
		}
		if (InventoryGob!=null) {
			inventoryInstance = (GameObject) Instantiate(InventoryGob);
		}

		//Forzar el pausado si estamos en el menú
		if (isMenu) {
			CanPause = false;
			// SetPause only stores the flag and leaves time scale and sounds alone. The menu scene
			// is therefore marked paused without freezing, and with CanPause false the Update
			// hotkeys never open another menu.
			SetPause(bPaused = true);
		}else{
			SetPause(bPaused = false);
		}

		// Captures the map origin and texture offset that Update and GetPlayerMapPos use. Minimap
		// visibility then follows the game config.
		if (mapTexture != null) {
			zeroCoords = mapTexture.transform.parent.position;
			mapCoords = mapTexture.transform.position - zeroCoords;
			BlockMinimap(!GameConfig.Instance.showMinimap);			
		}

		ambientSkyColor = RenderSettings.ambientSkyColor;
	}

	public LevelEnemies() {
	}

	/// <summary>
	/// The level title appears when no switch gates it, or when the gating switch is greater than
	/// switchStateNeeded. The subtitle key is "title" plus the lowercased scene name, translated.
	/// </summary>
	private void Start () {
		pData.SetCurrAntialiasing();
		pData.SetCurrMotionBlur();
		if (!isMenu) {
			if (showTitleSwitch == E_PSwitchs.PS_NULL || pData.Switchs.GreaterThan(showTitleSwitch, switchStateNeeded)) {
				if (!hideLevelTitle) {
					ShowLevelTitle(levelName, "title" + Application.loadedLevelName.ToLower());
				}
			}
		}
		if (!isMenu) {
			// && binds tighter than ||, so bearer points always show the reminder, while ergo
			// points only show it outside the DLC.
			if (pData.spherePoints > 0 || pData.spherePointsErgo > 0 && !pData.IsDlc) {
				txtMgr.unasignedPoints.SetActive(true);
			}
		}
		// Starts the delayed floor selection so the correct floor minimap is lit at level start.
		UpdateMinimap();
	}

	public void BackCamOnce() {
		cam.BackCamOnce();
	}

	public Plane[] GetCamPlanes() {
		return cam.GetCamPlanes();
	}

	public void DetermineInventory() {
		InventoryGob = Resources.Load<GameObject>("Prefabs/" + ((pData.IsDlc) ? dlcInventory : inventory));
	}

	/// <summary>
	/// Empty or null strings stay empty rather than being passed to the translator.
	/// </summary>
	public void ShowLevelTitle(string title, string subtitle) {
		ShowTranslatedLevelTitle(string.IsNullOrEmpty(title) ? string.Empty : TextManager.Translate(title), string.IsNullOrEmpty(subtitle) ? string.Empty : TextManager.Translate(subtitle));
	}

	/// <summary>
	/// If the title coroutine is already running, only the label texts change and the running
	/// animation shows them.
	/// </summary>
	public void ShowTranslatedLevelTitle(string title, string subtitle) {
		titleLabel.text = title;
		subtitleLabel.text = subtitle;
		if (!showingTitle) {
			StartCoroutine(ShowLevelTitle());
		}
	}

	/// <summary>
	/// First waits for 0.25 seconds to accumulate, counting only frames in which the player has
	/// control and pausing is allowed, so the title never plays under a cutscene or fade. It then
	/// keeps the animator active until it leaves the named state.
	/// </summary>
	private IEnumerator ShowLevelTitle() {
		showingTitle = true;
		float totalTime = 0;
		do {
			yield return 0;
			if (playerHasControl && CanPause) {
				totalTime += Time.deltaTime;
			}
		}while (totalTime < 0.25f);
		levelTitle.gameObject.SetActive(true);
		do {
			yield return 0;
		}while (AnimationController.isInState(levelTitle, "Base Layer.Level Name Animation"));
		levelTitle.gameObject.SetActive(false);
		showingTitle = false;
	}

	/// <summary>
	/// Every spawned object gets its spawn health, but only objects marked as enemies are tracked.
	/// A tracked enemy gets a minimap mark, can grab the lock-on on spawn (its first weak spot if
	/// it has any), and is frozen straight away when enemies are currently paused, so late spawns
	/// match the others.
	/// </summary>
	public void AddEnemy(GameObject newEnemy, SpawnPointSubWave subwave = null) {
		EnemyAttributes enBase = (EnemyAttributes) newEnemy.GetComponent(typeof(EnemyAttributes));
		if (subwave != null) {
			enBase.SubWave = subwave;
		}
		enBase.SetSpawnHealth();
		if (enBase.MarkAsEnemy) {
			lstCommon.Add(enBase);

			if (enemyMark != null) {
				if (enemiesMarks == null) {
					enemiesMarks = new GameObject[0];
				}
				// Marks are parented beside the player arrow so SetMapItem can place them in the
				// arrow's coordinate space.
				Array.Resize(ref enemiesMarks, enemiesMarks.Length + 1);
				enemiesMarks[enemiesMarks.Length-1] = (GameObject) Instantiate(enemyMark);
				enemiesMarks[enemiesMarks.Length-1].transform.parent = playerArrow.transform.parent;
				enemiesMarks[enemiesMarks.Length-1].SetActive(true);
				enemiesMarks[enemiesMarks.Length-1].transform.rotation = enemyMark.transform.rotation;
				enemiesMarks[enemiesMarks.Length-1].transform.localScale = enemyMark.transform.localScale;
				SetMapItem(enemiesMarks[enemiesMarks.Length-1], enBase.transform);
			}

			if (enBase.targetOnSpawn) {
				if (enBase.weakSpots.Length > 0) {
					SetTarget(enBase.weakSpots[0].transform);
				}else{
					SetTarget(enBase.transform);
				}
			}

			if (bEnemiesPaused) {
				PauseEnemies();
			}
		}
	}
	
	/// <summary>
	/// Same formula Update uses to place mapTexture, so callers get the position the map would have
	/// this frame.
	/// </summary>
	public Vector3 GetPlayerMapPos() {
		return zeroCoords + mapCoords - new Vector3(PlayerGObj.transform.position.x, 0, PlayerGObj.transform.position.z);
	}

	public void ChangeLanguage() {
		foreach (EnemyAttributes enBase in lstCommon) {
			enBase.ChangeLanguage();
		}
	}

	/// <summary>
	/// RemoveEnemy untracks and destroys the object. RemoveFromList only untracks it, leaving
	/// destruction to the caller.
	/// </summary>
	public void RemoveEnemy(GameObject enemy) {
		RemoveFromList(enemy);
		Destroy(enemy);
	}

	public void HideBossBar() {
		barMgr.RemoveCurrentBoss();
	}

	public void RemoveFromList(GameObject enemy) {
		EnemyAttributes ea = enemy.GetComponent<EnemyAttributes>();
		lstCommon.Remove(ea);

		RemoveEnemyElements(ea);
	}

	/// <summary>
	/// Destroys the enemy's minibar. It then drops the last minimap mark rather than a mark owned
	/// by this enemy, since marks are pooled, and ShowMapItems reassigns the rest over the
	/// remaining enemies.
	/// </summary>
	public void RemoveEnemyElements(EnemyAttributes ea) {
		if (ea.minibarRef != null) {
			Destroy(ea.minibarRef.gameObject);
		}
		if (enemiesMarks != null && enemiesMarks.Length > 0) {
			Destroy(enemiesMarks[enemiesMarks.Length - 1].gameObject);
			Array.Resize(ref enemiesMarks, enemiesMarks.Length - 1);
			ShowMapItems();
		}
	}

	/// <summary>
	/// AddItem and RemoveItemFromList only change the targetable list, while RemoveItem also
	/// destroys the object.
	/// </summary>
	public void AddItem(GameObject targetableItem) {
		targetableObj.Add(targetableItem);
	}
	
	public void RemoveItem(GameObject targetableItem) {
		targetableObj.Remove(targetableItem);
		Destroy(targetableItem);
	}

	public void RemoveItemFromList(GameObject targetableItem) {
		targetableObj.Remove(targetableItem);
	}

	/// <summary>
	/// A null wave falls back to currentWave, and requiredValue -1 accepts any point. The loop
	/// keeps drawing random indices until a point's specialValue matches, so a caller passing a
	/// value needs at least one matching point in the wave.
	/// </summary>
	public Vector3 RandomTpPoint(EnemiesWave wave, int requiredValue) {
		TeleportPoint tpPoint = null;
		if (wave == null) {
			wave = currentWave;
		}
		if (wave != null) {
			TeleportPoint[] tpPointList = wave.GetComponentsInChildren<TeleportPoint>();
			if (tpPointList!=null && tpPointList.Length > 0) {
				int tpPointIndex = 0;
				do {
					tpPointIndex = UnityEngine.Random.Range(0, tpPointList.Length);
				}while (requiredValue!=-1 && tpPointList[tpPointIndex].specialValue!=requiredValue);
				tpPoint = tpPointList[tpPointIndex];
			}
		}
		return getRandomTpPos(tpPoint);
	}

	/// <summary>
	/// The first matching point is always taken, even inside minDist. Later points replace it only
	/// when they are both closer and beyond minDist. Example: points at 2 m, 6 m and 4 m with
	/// minDist 3 give 2 m, then 4 m. Returns Vector3.zero when nothing matches.
	/// </summary>
	public Vector3 NearestTpPoint(Transform fromHere, EnemiesWave wave, int requiredValue, float minDist) {
		TeleportPoint tpPoint = null;
		if (wave == null) {
			wave = currentWave;
		}
		if (wave != null) {
			TeleportPoint[] tpPointList = wave.GetComponentsInChildren<TeleportPoint>();
			float shorterDist = 0f;
			foreach (TeleportPoint tp in tpPointList) {
				if (requiredValue==-1 || tp.specialValue==requiredValue) {
					float currDist = Vector3.Distance(fromHere.position, tp.transform.position);
					if (tpPoint == null || (currDist < shorterDist && currDist > minDist)) {
						tpPoint = tp;
						shorterDist = currDist;
					}
				}
			}
		}
		return getRandomTpPos(tpPoint);
	}

	/// <summary>
	/// Returns an index, not a position, for use with GetAnotherPointPos. It re-rolls until the
	/// index differs from lastTpPoint and matches requiredValue. With one point or none,
	/// lastTpPoint comes back unchanged.
	/// </summary>
	public int AnotherTpPoint(int lastTpPoint, EnemiesWave wave, int requiredValue) {
		int newTpPoint = lastTpPoint;
		if (wave == null) {
			wave = currentWave;
		}
		if (wave != null) {
			TeleportPoint[] tpPointList = wave.GetComponentsInChildren<TeleportPoint>();
			if (tpPointList.Length > 1) {
				while (newTpPoint == lastTpPoint || (requiredValue!=-1 && tpPointList[newTpPoint].specialValue!=requiredValue)) {
					newTpPoint = UnityEngine.Random.Range(0, tpPointList.Length);
				}
			}
		}
		return newTpPoint;
	}

	/// <summary>
	/// The index must come from AnotherTpPoint on the same wave, because both walk the same
	/// GetComponentsInChildren order.
	/// </summary>
	public Vector3 GetAnotherPointPos(int newTpPoint, EnemiesWave wave) {
		if (wave == null) {
			wave = currentWave;
		}
		if (wave != null) {
			TeleportPoint[] tpPointList = wave.GetComponentsInChildren<TeleportPoint>();
			return getRandomTpPos(tpPointList[newTpPoint]);
		}
		return Vector3.zero;
	}

	/// <summary>
	/// shorterDist actually tracks the largest distance seen, so the farthest matching point wins.
	/// Returns Vector3.zero when nothing matches.
	/// </summary>
	public Vector3 FarestTpPoint(Transform fromHere, EnemiesWave wave, int requiredValue) {
		TeleportPoint tpPoint = null;
		if (wave == null) {
			wave = currentWave;
		}
		if (wave != null) {
			TeleportPoint[] tpPointList = wave.GetComponentsInChildren<TeleportPoint>();
			float shorterDist = 0;
			foreach (TeleportPoint tp in tpPointList) {
				if (requiredValue==-1 || tp.specialValue==requiredValue) {
					float currDist = Vector3.Distance(fromHere.position, tp.transform.position);
					if (tpPoint == null || currDist > shorterDist) {
						tpPoint = tp;
						shorterDist = currDist;
					}
				}
			}
		}
		return getRandomTpPos(tpPoint);
	}

	/// <summary>
	/// Adds a random 0 to allowedDistance offset on X and Z only, so positions fall in a square
	/// that extends toward positive X and Z from the point. A null point yields the world origin.
	/// </summary>
	private Vector3 getRandomTpPos(TeleportPoint tpPoint) {
		if (tpPoint==null) {
			return Vector3.zero;
		}
		return new Vector3(tpPoint.transform.position.x + UnityEngine.Random.Range(0, tpPoint.allowedDistance),
		                   tpPoint.transform.position.y,
		                   tpPoint.transform.position.z + UnityEngine.Random.Range(0, tpPoint.allowedDistance));
	}

	public void DestroyAllEnemies() {
		DestroyAllEnemies(null);
	}

	/// <summary>
	/// All three calls walk the same lstCommon, whatever list type they name.
	/// </summary>
	public void DestroyAllEnemies(EnemiesWave wave) {
		DestroyAllEnemies(EnemyListType.CommonList, wave);
		DestroyAllEnemies(EnemyListType.EyesList, wave);
		DestroyAllEnemies(EnemyListType.SwordList, wave);
	}

	public void KillAllEnemies(EnemiesWave wave) {
		KillAllEnemies(EnemyListType.CommonList, wave);
	}

	/// <summary>
	/// Sends InstantDespawn to each live enemy of the wave (every wave when wave is null). The
	/// enemies stay in lstCommon here; removing them is left to whatever handles the message.
	/// </summary>
	public void DestroyAllEnemies(EnemyListType listType,  EnemiesWave wave) {
		List<EnemyAttributes> srcList = lstCommon;
		foreach (EnemyAttributes ia in srcList) {
			if (!ia.IsDead) {
				if (wave == null || (ia.SubWave != null && ia.SubWave.GetWave == wave)) {
					ia.gameObject.SendMessage("InstantDespawn");
				}
			}
		}
	}

	/// <summary>
	/// Removes each enemy's map mark and minibar, grants its experience, then destroys it. The list
	/// is cleared once at the end because removing entries inside the foreach would break the
	/// enumeration.
	/// </summary>
	public void PurgeEnemiesInstantly() {
		foreach (EnemyAttributes ia in lstCommon) {
			RemoveEnemyElements(ia);
			ia.ObtainExp();
			Destroy(ia.gameObject);
		}
		lstCommon.Clear();
	}

	/// <summary>
	/// Kamikaze is sent while iterating, but removals are deferred to a second loop, since changing
	/// a List&lt;T&gt; during foreach throws InvalidOperationException.
	/// </summary>
	public void KillAllEnemies(EnemyListType listType,  EnemiesWave wave) {
		List<EnemyAttributes> killed = new List<EnemyAttributes>();
		foreach (EnemyAttributes ia in lstCommon) {
			if (!ia.IsDead) {
				if (wave == null || (ia.SubWave != null && ia.SubWave.GetWave == wave)) {
					ia.gameObject.SendMessage("Kamikaze");
					killed.Add(ia);
				}
			}
		}
		foreach (EnemyAttributes enBase in killed) {
			lstCommon.Remove(enBase);
		}
	}

	/// <summary>
	/// Live enemies must have a SubWave here, because it is dereferenced without a check, unlike
	/// the despawn and kill helpers.
	/// </summary>
	public bool AliveEnemies(EnemiesWave wave) {
		foreach (EnemyAttributes en in lstCommon) {
			if (en != null && !en.IsDead) {
				if (en.SubWave.GetWave == wave) {
					return true;
				}
			}
		}
		return false;
	}

	public int CountEnemies() {
		return lstCommon.Count;
	}

	/// <summary>
	/// Counts tracked enemies carrying a component of the given type. The component-to-bool
	/// conversion treats a missing component as false.
	/// </summary>
	public int CountEnemies(Type enemyType) {
		int count = 0;
		foreach (EnemyAttributes en in lstCommon) {
			if (en.GetComponent(enemyType)) {
				count++;
			}
		}
		return count;
	}

	public void IgnoreCollisionBetweenEnemies(GameObject srcGObj, bool bIgnore) {
		Collider srcCollider = srcGObj.GetComponent<Collider>();
		foreach (EnemyAttributes en in lstCommon) {
			if (en.GetComponent<Collider>() != srcCollider) {
				Physics.IgnoreCollision(en.GetComponent<Collider>(), srcCollider, bIgnore);
			}
		}
	}

	/// <summary>
	/// True when some other enemy is no farther from the player than searchEnemy and lies within
	/// that same distance of it. Example: searchEnemy at 5 m, another at 4 m and 3 m away from it,
	/// gives true.
	/// </summary>
	public bool CheckOtherClose(GameObject searchEnemy) {
		Vector3 playerPos = PlayerGObj.transform.position;
		float searchDist = Vector3.Distance(searchEnemy.transform.position, playerPos);
		foreach (EnemyAttributes en in lstCommon) {
			GameObject other = en.gameObject;
			if (other == searchEnemy) {
				continue;
			}
			float otherDist = Vector3.Distance(other.transform.position, playerPos);
			float betweenDist = Vector3.Distance(other.transform.position, searchEnemy.transform.position);
			if (searchDist >= otherDist && betweenDist <= searchDist) {
				return true;
			}
		}
		return false;
	}
	
	public bool UsingPad {
		get {
			return usingPad;
		}
	}

	public void UsePad() {
		usingPad = true;
	}

	public void UseMouse() {
		usingPad = false;
	}

	public void TogglePause() {
		Pause(!IsPaused);
	}

	public bool IsPaused {
		get {
			return bPaused;
		}
	}

	/// <summary>
	/// Only records the flag. Pause is the method that also freezes time, pauses sounds and hides
	/// the bars.
	/// </summary>
	private void SetPause(bool newState) {
		bPaused = newState;
	}

	public void ForcePause() {
		SetPause(true);
	}

	/// <summary>
	/// Does nothing when the state is unchanged, so repeated calls do not stack sound pauses.
	/// Resuming restores currTimeScale, not 1, so an active slow-motion survives the pause.
	/// </summary>
	public void Pause(bool b) {
		if (IsPaused != b) {
			SetPause(b);
			Time.timeScale = b ? 0f : currTimeScale;
			if (b) {
				// A clip that was loaded but is not playing is dropped, so it cannot resume with
				// the other paused sounds.
				if (!narrationSource.isPlaying) {
					RemoveNarrationClip();
				}
				// Started by name so RestoreSounds can stop it by the same name.
				StartCoroutine("FadeOutSounds");
			}else{
				RestoreSounds();
			}
			// Passing true hides the whole camera GUI parent, not just the bars.
			ShowBars(!b, true);
		}
	}

	/// <summary>
	/// With shutdownCameraGui the whole GUI root under the player bar toggles. Otherwise only the
	/// player bar toggles, and the boss bar shows only while a boss is active.
	/// </summary>
	public void ShowBars(bool newState, bool shutdownCameraGui = false) {
		if (shutdownCameraGui) {
			playerBar.transform.parent.gameObject.SetActive(newState);
		}else{
			playerBar.SetActive(newState);
			bossBar.SetActive(newState && barMgr.IsBossActive());
		}
	}

	/// <summary>
	/// Disables every child of the GUI camera and then the camera itself. LoadingScreen uses this
	/// so only the loading screen remains visible.
	/// </summary>
	public void ShutdownGui() {
		for (int i=0; i<baseCamera.childCount; i++) {
			baseCamera.GetChild(i).gameObject.SetActive(false);
		}
		baseCamera.gameObject.SetActive(false);
	}

	/**
	 * Pausa todos los sonidos exceptuando la música
	 */
	private IEnumerator FadeOutSounds() {
		// Collects every playing, enabled source on an active object except the music handler's,
		// pauses it and appends it to pausedAudios so RestoreSounds can resume exactly those.
		AudioSource[] allAudios = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
		AudioSource musicSrc = MusicHandler.GetMusicHandler().GetComponent<AudioSource>();
		foreach (AudioSource src in allAudios) {
			if (src != musicSrc && src.isPlaying && src.gameObject.activeSelf && src.enabled) {
				src.Pause();
				if (pausedAudios == null) {
					pausedAudios = new AudioSource[0];
				}
				Array.Resize(ref pausedAudios, pausedAudios.Length + 1);
				pausedAudios[pausedAudios.Length-1] = src;
			}
		}
		yield return null;
	}

	/**
	 * Restaura los sonidos despausando los que se pausaron con FadeOutSounds
	 */
	private void RestoreSounds() {
		// Stops a collection that may still be running, resumes the collected sources (skipping
		// destroyed ones) and resets the list to empty.
		StopCoroutine("FadeOutSounds");
		if (pausedAudios!=null) {
			foreach (AudioSource aud in pausedAudios) {
				if (aud != null) {
					aud.Play();
				}
			}
		}
		pausedAudios = new AudioSource[0];
	}

	/// <summary>
	/// A request is ignored while a higher-priority slow is active. Example: with priority 2
	/// running, a priority 1 request is dropped, and a priority 2 or 3 request takes over. The new
	/// coroutine gets the next id, which makes any older one go idle.
	/// </summary>
	public void BulletTime(float timeScale, float startLerp, float duration, float endLerp, int priority, bool startLerpAtFullSpeed = false) {
		if (priority >= timeSlowActive) {
			timeSlowActive = priority;
			StartCoroutine(bulletTime(timeScale, startLerp, duration, endLerp, ++timeSlowCount, startLerpAtFullSpeed));
		}
	}

	/// <summary>
	/// Both lerps use real time because the time scale they set would otherwise slow their own
	/// progress. The middle hold uses WaitForSeconds, which runs on scaled time, so at scale 0.2 a
	/// duration of 1 lasts about 5 real seconds.
	/// </summary>
	private IEnumerator bulletTime(float timeScale, float startLerp, float duration, float endLerp, int slowId, bool startLerpAtFullSpeed) {
		float lerpScale = 1f;
		float startedAt = Time.realtimeSinceStartup;
		// startLerpAtFullSpeed starts the ramp from 1 rather than from whatever slow is currently
		// applied.
		float initialScale = startLerpAtFullSpeed ? 1f : GetTimeScale();
		if (timeSlowCount == slowId) {
			if (startLerp > 0) {
				// Mathf.Lerp clamps its factor, so lerpScale lands exactly on timeScale once the
				// elapsed time reaches startLerp and the loop exits. A newer slow changes
				// timeSlowCount and ends the loop early.
				while (lerpScale != timeScale && timeSlowCount==slowId) {
					lerpScale = Mathf.Lerp(initialScale, timeScale, (Time.realtimeSinceStartup - startedAt)/startLerp);
					SetTimeScale(lerpScale);
					yield return 0;
				}
			}else{
				lerpScale = timeScale;
				SetTimeScale(timeScale);
			}
		}
		if (timeSlowCount == slowId) {
			yield return new WaitForSeconds(duration);
		}
		startedAt = Time.realtimeSinceStartup;
		if (timeSlowCount == slowId) {
			if (endLerp > 0) {
				while (lerpScale != 1 && timeSlowCount==slowId) {
					lerpScale = Mathf.Lerp(timeScale, 1f, (Time.realtimeSinceStartup - startedAt)/endLerp);
					SetTimeScale(lerpScale);
					yield return 0;
				}
			}else{
				SetTimeScale(1f);
			}
		}
		// Only the newest slow clears the priority. An overridden coroutine leaves the newer
		// slow's priority in place.
		if (slowId == timeSlowCount) {
			timeSlowActive = 0;
		}
	}

	/// <summary>
	/// Every time change should come through here so Pause can restore currTimeScale after
	/// unpausing.
	/// </summary>
	public void SetTimeScale(float newScale) {
		currTimeScale = newScale;
		Time.timeScale = newScale;
	}

	public float GetTimeScale() {
		return currTimeScale;
	}

	/// <summary>
	/// The fader is created on first use. A positive duration fades out and blocks pausing. A
	/// negative duration fades back in, then re-enables pausing and hides the fader. The sign
	/// convention is presumably shared with FadeManager.
	/// </summary>
	public IEnumerator Fade(float duration, float previousWait, Color fadeColor) {
		if (fadeMgr==null) {
			GameObject fader = (GameObject) Instantiate(screenFader);
			fadeMgr = fader.GetComponentInChildren<FadeManager>();
		}
		fadeMgr.SetColor(fadeColor);
		if (!fadeMgr.transform.parent.gameObject.activeSelf) {
			fadeMgr.transform.parent.gameObject.SetActive(true);
		}
		if (duration > 0) {
			CanPause = false;
		}
		fadeMgr.Duration = duration;
		fadeMgr.previousWait = previousWait;
		yield return StartCoroutine(fadeMgr.Fade());
		if (duration < 0) {
			CanPause = true;
			fadeMgr.transform.parent.gameObject.SetActive(false);
		}
	}

	public bool IsFadingScreen() {
		return fadeMgr!=null && fadeMgr.IsFading();
	}

	/// <summary>
	/// The artistic fades use the camera's sign convention: -1 fades in and 1 fades out. The
	/// DontRestorePause variant leaves CanPause untouched.
	/// </summary>
	public void ArtisticFadeIn() {
		StartCoroutine(ArtisticFade(-1f, 0f, true));
	}

	public void ArtisticFadeInDontRestorePause() {
		StartCoroutine(ArtisticFade(-1f, 0f, false));
	}

	public void ArtisticFadeOut() {
		StartCoroutine(ArtisticFade(1f, 0f, true));
	}

	public void ArtisticFadeOutRomeo() {
		cam.gameObject.SendMessage("ArtisticFade", 1f);
	}

	public void ArtisticFadeInRomeo() {
		cam.gameObject.SendMessage("ArtisticFade", -1f);
	}

	/// <summary>
	/// Both waits run on scaled time, so slow motion stretches them. Pausing is blocked during a
	/// fade out and released only after a fade in has finished.
	/// </summary>
	public IEnumerator ArtisticFade(float duration, float previousWait, bool modifyPause) {
		yield return new WaitForSeconds(previousWait);
		if (modifyPause && duration>0) {
			CanPause = false;
		}
		cam.gameObject.SendMessage("ArtisticFade", duration);
		yield return new WaitForSeconds(Mathf.Abs(duration));
		if (modifyPause && duration<0) {
			CanPause = true;
		}
	}

	/// <summary>
	/// Same pause rules as ArtisticFade, but it messages one of two camera effects depending on
	/// isTerrenal.
	/// </summary>
	public IEnumerator MalachiArtisticFade(float duration, bool isTerrenal) {
		if (duration>0) {
			CanPause = false;
		}
		if (isTerrenal) {
			cam.gameObject.SendMessage("MalachiArtisticFadeTerrenal", duration);
		}else{
			cam.gameObject.SendMessage("MalachiArtisticFadeSpiritual", duration);
		}
		yield return new WaitForSeconds(Mathf.Abs(duration));
		if (duration<0) {
			CanPause = true;
		}
	}

	/// <summary>
	/// Guarded by deathMenuShown, which nothing shown here resets, so the death sequence runs once
	/// per level load. It freezes enemies, fades music, removes player control and hides the HUD
	/// and lock-on before the menu appears.
	/// </summary>
	public void DeathSlow(float fadeWait = 0f) {
		if (!deathMenuShown) {
			deathMenuShown = true;
			CanPause = false;
			FadeOutLevel();
			ShowBars(false, true);
			HideLockOn();
			StartCoroutine(ShowMenuIn(fadeWait, 0.3f));
		}
	}

	private IEnumerator ShowMenuIn(float fadeWait, float wait) {
		// Waits in real time because the level may be slowed or frozen when the player dies.
		float startAt = Time.realtimeSinceStartup;
		do {
			yield return 0;
		}while (Time.realtimeSinceStartup < startAt + wait);
		GameObject menu = (GameObject) Instantiate(deathMenu);
		menu.GetComponentInChildren<UIDeathIntergate>().fadeWait = fadeWait;
	}

	/// <summary>
	/// PauseList's flag is written straight into IA.CanControl, so false freezes enemies and true
	/// releases them. bEnemiesPaused makes AddEnemy freeze late spawns too.
	/// </summary>
	public void PauseEnemies() {
		bEnemiesPaused = true;
		PauseList(lstCommon, false);
	}

	public void FadeOutLevel() {
		PauseEnemies();
		MusicHandler mh = MusicHandler.GetMusicHandler();
		if ((bool)mh) {
			mh.FadeOutLevel();
		}
		StopControl();
	}

	public void ReanimeEnemies() {
		bEnemiesPaused = false;
		PauseList(lstCommon, true);
	}

	/// <summary>
	/// Each entry must carry an IA component, and StopMovement runs whether control is being taken
	/// or given back.
	/// </summary>
	protected void PauseList(List<EnemyAttributes> list, bool bPause) {
		foreach (EnemyAttributes ea in list) {
			if (ea!=null) {
				IA ia = ea.GetComponent<IA>();
				ia.CanControl = bPause;
				ia.StopMovement();
			}
		}
	}

	/// <summary>
	/// Hidden enemies are also made temporarily invulnerable, and RestoreMeshEnemies undoes both.
	/// </summary>
	public void HideMeshEnemies() {
		foreach (EnemyAttributes ea in lstCommon) {
			ea.temporalInvulnerability = true;
			ea.GetComponent<IA>().HideMesh();
		}
	}

	public void RestoreMeshEnemies() {
		foreach (EnemyAttributes ea in lstCommon) {
			ea.temporalInvulnerability = false;
			ea.GetComponent<IA>().RestoreMesh();
		}
	}

	public bool playerHardHurt() {
		return playerInfo.inHardHurt();
	}

	/// <summary>
	/// Debug dump of the tracked enemies and their waves, numbered by the field dumpCount so consecutive
	/// dumps can be told apart.
	/// </summary>
	private void listEnemies() {
		int show = dumpCount++;
		foreach (EnemyAttributes ia in lstCommon) {
			Debug.Log("Enemigo en lista: " + ia.name + "; Show: " + show + "; in Wave: " +
			          (ia.SubWave!=null ? ia.SubWave.GetWave.name : "null"));
		}
	}

	public Transform GetClosestEnemy(Transform fromHere) {
		return GetClosestEnemy(fromHere, true);
	}
	
	public Transform GetClosestVulnerableEnemy(Transform fromHere) {
		return GetClosestEnemy(fromHere, false);
	}

	public Transform GetClosestEnemy(Transform fromHere, bool alsoInvulnerable) {
		return GetClosestEnemy(fromHere, alsoInvulnerable, Mathf.Infinity);
	}

	public Transform GetClosestEnemy(Transform fromHere, bool alsoInvulnerable, float closestDistance) {
		return GetClosestEnemy(fromHere, alsoInvulnerable, closestDistance, false);
	}
	
	public Transform GetClosestEnemy(Transform fromHere, bool alsoInvulnerable, float closestDistance, bool onlyIfVisible) {
		return GetClosestEnemy(fromHere, alsoInvulnerable, closestDistance, onlyIfVisible, false);
	}

	public Transform GetClosestEnemy(Transform fromHere, bool alsoInvulnerable, float closestDistance, bool onlyIfVisible, bool onlyIfLockable) {
		// Turns on the in-distance check exactly when the caller passes maxTargetMeleeDistance as
		// the search radius.
		return GetClosestEnemy(fromHere, alsoInvulnerable, closestDistance, onlyIfVisible, onlyIfLockable, closestDistance == maxTargetMeleeDistance);
	}

	public Transform GetClosestEnemy(Transform fromHere, bool alsoInvulnerable, float closestDistance, bool onlyIfVisible, bool onlyIfLockable, bool onlyIfInDistance) {
		return GetClosestEnemy(fromHere, alsoInvulnerable, closestDistance, onlyIfVisible, onlyIfLockable, onlyIfInDistance, false);
	}

	/// <summary>
	/// Decides whether enemy replaces closestEnemy. closestIsVisible holds the candidate's
	/// visibility and potentialIsVisible the current best's. The candidate must be alive,
	/// vulnerable unless allowed, and lockable when required. It must also either match or beat the
	/// best's priority without trading a visible best for a hidden one, or be visible where the
	/// best is not. A winner lowers closestDistance so later candidates must be nearer still.
	/// </summary>
	private EnemyAttributes GetClosest(EnemyAttributes closestEnemy, EnemyAttributes enemy, Transform fromHere, bool alsoInvulnerable, ref float closestDistance, float maxDistance, bool onlyIfVisible, bool onlyIfLockable, bool onlyIfInDistance, ref int closestPriority, int newPriority) {
		// The distance filter is applied to every candidate, whatever value the caller passed.
		onlyIfInDistance = true;
		if (enemy != null) {
			bool closestIsVisible = enemy.isVisible;
			bool potentialIsVisible = closestEnemy!=null ? closestEnemy.isVisible : false;
			bool isCandidateVisible = !onlyIfVisible || closestIsVisible || !potentialIsVisible;
			if (!enemy.IsDead && (!enemy.bIsInvulnerable || alsoInvulnerable) && isCandidateVisible
			    && (!onlyIfLockable || enemy.Lockable())
			    && ((newPriority >= closestPriority && (closestIsVisible==potentialIsVisible || closestIsVisible))
			    || (!potentialIsVisible && closestIsVisible))) {
				// For enemies with weak spots, each usable spot is measured separately, and the
				// enemy is recorded at the distance of the last spot that passed.
				WeakSpot[] ws = enemy.GetIA.weakSpots;
				if (ws.Length > 0) {
					foreach (WeakSpot spot in ws) {
						if (spot != null) {
							if (!onlyIfLockable || !spot.blockedSpot) {
								// Passes when nearer than the best so far. It also passes when
								// within maxDistance and either nothing is chosen yet or the
								// candidate is visible while the current best is not.
								if (!onlyIfInDistance || Vector3.Distance(spot.transform.position,fromHere.position) < closestDistance
								    || (Vector3.Distance(spot.transform.position,fromHere.position) < maxDistance &&
									(closestEnemy==null || (!potentialIsVisible && closestIsVisible)))) {
									closestEnemy = enemy;
									closestPriority = newPriority;
									closestDistance = Vector3.Distance(spot.transform.position,fromHere.position);
								}
							}
						}
					}
				}else if(!onlyIfInDistance || Vector3.Distance(enemy.transform.position,fromHere.position) < closestDistance
				         || (Vector3.Distance(enemy.transform.position,fromHere.position) < maxDistance
				    && (closestEnemy==null || (!potentialIsVisible && closestIsVisible)))) {
					closestEnemy = enemy;
					closestPriority = newPriority;
					closestDistance = Vector3.Distance(enemy.transform.position,fromHere.position);
				}
			}
		}
		return closestEnemy;
	}

	public Transform GetClosestEnemy(Transform fromHere, bool alsoInvulnerable, float closestDistance, bool onlyIfVisible, bool onlyIfLockable, bool onlyIfInDistance, bool batmanPreference) {
		//La mayor distancia a la que se puede pillar un enemigo
		float maxDistance = closestDistance;
		// priority starts at -1 so the first eligible candidate always wins the priority
		// comparison.
		EnemyAttributes closestEnemy = null;
		int priority = -1;
		Plane[] camPlanes = GetCamPlanes();
		// With batmanPreference, the player's three detection volumes are searched in order with
		// priorities 3, 2 and 1. A nearer volume is only abandoned when its best enemy is missing
		// or outside the camera frustum. Example: a cube-1 enemy at 6 m keeps priority 3, so a
		// visible cube-2 enemy at 3 m cannot replace it.
		if (batmanPreference && closestEnemy == null) {
			foreach (EnemyAttributes closestCube in playerInfo.EnemiesInCube1()) {
				closestEnemy = GetClosest(closestEnemy, closestCube, fromHere, alsoInvulnerable, ref closestDistance, maxDistance, onlyIfVisible, onlyIfLockable, onlyIfInDistance, ref priority, 3);
			}
			if (closestEnemy == null || !closestEnemy.IsVisibleInPlains(camPlanes)) {
				foreach (EnemyAttributes closest2Cube in playerInfo.EnemiesInCube2()) {
					closestEnemy = GetClosest(closestEnemy, closest2Cube, fromHere, alsoInvulnerable, ref closestDistance, maxDistance, onlyIfVisible, onlyIfLockable, onlyIfInDistance, ref priority, 2);
				}
				if (closestEnemy == null || !closestEnemy.IsVisibleInPlains(camPlanes)) {
					foreach (EnemyAttributes closest3Cube in playerInfo.EnemiesInCube3()) {
						closestEnemy = GetClosest(closestEnemy, closest3Cube, fromHere, alsoInvulnerable, ref closestDistance, maxDistance, onlyIfVisible, onlyIfLockable, onlyIfInDistance, ref priority, 1);
					}
				}
			}
		}
		
		// The full enemy list at priority 0 is the fallback when the volumes give nothing visible.
		// Its lower priority means it cannot override a visible volume pick.
		if (closestEnemy == null || !closestEnemy.IsVisibleInPlains(camPlanes)) {
			foreach (EnemyAttributes enemy in lstCommon) {
				closestEnemy = GetClosest(closestEnemy, enemy, fromHere, alsoInvulnerable, ref closestDistance, maxDistance, onlyIfVisible, onlyIfLockable, onlyIfInDistance, ref priority, 0);
			}
		}
		// Enemies with weak spots return their best spot rather than the body transform, so the
		// lock-on marker sits on the spot.
		if (closestEnemy != null) {
			IA ia = closestEnemy.GetIA;
			if (ia.weakSpots.Length > 0) {
				return GetClosestWeakSpot(fromHere, ia.weakSpots, maxDistance, onlyIfLockable);
			}else{
				return closestEnemy.transform;
			}
		}else{
			// Targetable objects are only scanned when no enemy qualified, and they use the
			// distance already shrunk by the enemy pass.
			Transform closestTarget = null;
			foreach (GameObject target in targetableObj) {
				if (IsVisible(target) && Vector3.Distance(target.transform.position,fromHere.position) < closestDistance) {
					closestTarget = target.transform;
					closestDistance = Vector3.Distance(target.transform.position,fromHere.position);
				}
			}
			return closestTarget;
		}
	}

	/// <summary>
	/// The first usable spot seeds the choice. A later spot wins when it has higher priority and
	/// lies within maxDistance, when it has equal or higher priority and is closer, or when it is
	/// simply closer while the current choice lies beyond maxDistance.
	/// </summary>
	private Transform GetClosestWeakSpot(Transform fromHere, WeakSpot[] weakSpots, float maxDistance, bool onlyIfLockable) {
		WeakSpot closestSpot = null;
		float closestDistance = 0;
		foreach (WeakSpot actual in weakSpots) {
			if (actual != null) {
				if (!onlyIfLockable || !actual.blockedSpot) {
					float actualDistance = Vector3.Distance(actual.transform.position, fromHere.position);
					if (closestSpot == null) {
						closestSpot = actual;
						closestDistance = actualDistance;
					}
					if ((actual.priority > closestSpot.priority && actualDistance < maxDistance)
					    ||  (actual.priority >= closestSpot.priority && actualDistance < closestDistance)
					    ||  (actualDistance < closestDistance && closestDistance >= maxDistance)) {
						closestSpot = actual;
						closestDistance = actualDistance;
					}
				}
			}
		}
		return closestSpot.transform;
	}

    public Transform GetNextEnemy(Transform currTarget) {
		return GetNextEnemy(currTarget, null, Mathf.Infinity);
	}

	public Transform GetNextEnemy(Transform currTarget, Transform fromHereDistance, float maxDistance) {
		return GetNextEnemy(currTarget, fromHereDistance, maxDistance, false);
	}

	/// <summary>
	/// Cycling has up to four steps. First the next usable weak spot on the same body. Then the
	/// next lockable enemy after that body in lstCommon. Then the next visible targetable object.
	/// Finally, if the current target was last, a wrap to the first lockable enemy in range. When
	/// nothing else qualifies, currTarget itself comes back.
	/// </summary>
	public Transform GetNextEnemy(Transform currTarget, Transform fromHereDistance, float maxDistance, bool onlyIfLockable) {
		GameObject baseTrg = currTarget.gameObject;
		bool readyToSearchForNext = false;

		bool found = false;

		// A weak-spot target is cycled through its body, so the enemy-list step searches after the
		// body's entry.
		WeakSpot baseSpot = currTarget.GetComponent<WeakSpot>();
		if (baseSpot != null) {
			baseTrg = baseSpot.bodyGob;
			IA trgIa = baseSpot.bodyGob.GetComponent<IA>();
			if (!onlyIfLockable || trgIa.enemyAttributes.Lockable()) {
				foreach (WeakSpot spot in trgIa.weakSpots) {
					if (spot != null) {
						if (readyToSearchForNext) {
							if (!onlyIfLockable || !spot.blockedSpot) {
								return spot.transform;
							}
						}
						if (spot == baseSpot) {
							readyToSearchForNext = true;
						}
					}
				}
			}
		}

		Transform nextTarget = currTarget;
		readyToSearchForNext = false;
		foreach (EnemyAttributes en in lstCommon) {
			if (en != null) {
				if (readyToSearchForNext) {
					if (!onlyIfLockable || en.Lockable()) {
						if (fromHereDistance == null || Vector3.Distance(fromHereDistance.position, en.transform.position) <= maxDistance) {
							nextTarget = GetTargetTransform(en);
							readyToSearchForNext = false;
							found = true;
							break;
						}
					}
				}
				if (en.gameObject == baseTrg) {
					readyToSearchForNext = true;
				}
			}
		}
		// readyToSearchForNext carries over from the enemy step, so after the last enemy the
		// search moves on to the first visible targetable object.
		if (!found) {
			foreach (GameObject onlyTarget in targetableObj) {
				if (readyToSearchForNext && IsVisible(onlyTarget)) {
					if (fromHereDistance == null || Vector3.Distance(fromHereDistance.position, onlyTarget.transform.position) <= maxDistance) {
						nextTarget = onlyTarget.transform;
						readyToSearchForNext = false;
						found = true;
						break;
					}
				}
				if (onlyTarget == baseTrg) {
					readyToSearchForNext = true;
				}
			}
		}
		if (readyToSearchForNext && !found) {
			foreach (EnemyAttributes en in lstCommon) {
				if (!onlyIfLockable || en.Lockable()) {
					if (fromHereDistance == null || Vector3.Distance(fromHereDistance.position, en.transform.position) <= maxDistance) {
						nextTarget = GetTargetTransform(en);
						break;
					}
				}
			}
		}
		
		return nextTarget;
	}

	/// <summary>
	/// Orders candidates around the current target by screen position relative to the stick
	/// direction. Targets on the pushed side go after current, sorted by ascending score. Targets
	/// on the other side go before it with negative scores. The entry after current is returned,
	/// wrapping to index 0, which is the target farthest behind.
	/// </summary>
	public Transform PadNextEnemy(Transform currTarget, Transform fromHereDistance, float xInput, float yInput) {
		WeakSpot baseSpot = currTarget.GetComponent<WeakSpot>();
		Camera cam = this.cam.GetCamera();
		List<Transform> enemyTargetOrder = new List<Transform>();
		List<float> order = new List<float>();
		float highest = Mathf.Infinity;
		EnemyAttributes ea = currTarget.GetComponent<EnemyAttributes>();
		// Reference point in viewport space: a weak spot's targetPos (or the spot itself),
		// otherwise the body position plus its centre, or one unit up when there are no
		// attributes.
		Vector3 viewportPoint = cam.WorldToViewportPoint(baseSpot!=null ? (baseSpot.targetPos!=null ? baseSpot.targetPos.position : baseSpot.transform.position) : currTarget.position + (ea!=null ? ea.GetCenter() : Vector3.up));
		enemyTargetOrder.Add(currTarget);
		order.Add(0f);
		foreach (EnemyAttributes en in lstCommon) {
			if (en != null && en.transform != currTarget && en.Lockable()) {
				//=== Range Targeting
				if (en.weakSpots.Length > 0) {
					// A candidate qualifies when it lies within ranged distance, inside the
					// viewport along each pushed axis and in front of the camera. Anything within
					// melee distance qualifies regardless of screen position.
					foreach (WeakSpot wk in en.weakSpots) {
						Vector3 trgPos = wk.targetPos!=null ? wk.targetPos.position : wk.transform.position;
						Vector3 trgPoint = cam.WorldToViewportPoint(trgPos);
						float dist = Vector3.Distance(fromHereDistance.position, trgPos);
						if (wk.transform != currTarget && !wk.blockedSpot && dist <= maxTargetRangedDistance
						    && (((xInput!=0 && trgPoint.x>0 && trgPoint.x<1) || xInput==0)
						        && ((yInput!=0 && trgPoint.y>0 && trgPoint.y<1) || yInput==0) && trgPoint.z>=0
						    || dist <= maxTargetMeleeDistance)) {
							// An axis without input contributes zero, so pushing only right scores
							// a candidate purely on its horizontal offset.
							float axisDifX = xInput!=0 ? trgPoint.x-viewportPoint.x : 0;
							float axisDifY = yInput!=0 ? trgPoint.y-viewportPoint.y : 0;
							float stickDifference;
							bool inFront = true;
							// When neither pushed axis points toward the candidate, it is behind
							// and scores minus the summed offsets. When both agree, the score is
							// the gap between the axis offsets, which favours a diagonal matching
							// a diagonal push. Mixed cases score the plain sum.
							if ((Mathf.Sign(axisDifX) != Mathf.Sign(xInput) || xInput == 0)
						    	&& (Mathf.Sign(axisDifY) != Mathf.Sign(yInput) || yInput == 0)) {
								stickDifference = (Mathf.Abs(axisDifX) + Mathf.Abs(axisDifY)) * -1;
								inFront = false;
							}else{
								if ((Mathf.Sign(axisDifX) == Mathf.Sign(xInput) || xInput == 0)
								    && (Mathf.Sign(axisDifY) == Mathf.Sign(yInput) || yInput == 0)) {
									stickDifference = Mathf.Abs(axisDifX)>=Mathf.Abs(axisDifY) ? Mathf.Abs(axisDifX) - Mathf.Abs(axisDifY) : Mathf.Abs(axisDifY) - Mathf.Abs(axisDifX);
								}else{
									stickDifference = Mathf.Abs(axisDifX) + Mathf.Abs(axisDifY);
								}
							}
								// Example with xInput 1 and current at x 0.5. A at 0.7 scores 0.2
								// and goes after current, and B at 0.3 scores -0.2 and goes before
								// it. The list becomes [B, current, A], so A is returned, and
								// without A the wrap returns B.
								bool done = false;
								int index = inFront ? enemyTargetOrder.IndexOf(currTarget) : 0;
								// In-front candidates are inserted between current and the end,
								// behind candidates between index 0 and current, each kept in
								// ascending score order.
								while (index < (inFront ? enemyTargetOrder.Count : enemyTargetOrder.IndexOf(currTarget)+1)) {
									if (stickDifference < order[index]) {
										enemyTargetOrder.Insert(index, wk.transform);
										order.Insert(index, stickDifference);
										done = true;
										break;
									}
									if (index == (inFront ? enemyTargetOrder.Count-1 : enemyTargetOrder.IndexOf(currTarget))) {
										enemyTargetOrder.Insert(index+1, wk.transform);
										order.Insert(index+1, stickDifference);
										done = true;
										break;
									}
									index++;
								}
								if (!done) {
									enemyTargetOrder.Add(en.transform);
									order.Add(stickDifference);
								}
						}
					}
				}else{
					// Enemies without weak spots aim at position plus centre, and a point behind
					// the camera (z below 0) is always scored as behind.
					Vector3 trgPos = en.transform.position + en.GetCenter();
					Vector3 trgPoint = cam.WorldToViewportPoint(trgPos);
					float dist = Vector3.Distance(fromHereDistance.position, trgPos);
					if (dist <= maxTargetRangedDistance
						&& (((xInput!=0 && trgPoint.x>0 && trgPoint.x<1) || xInput==0)
						    && ((yInput!=0 && trgPoint.y>0 && trgPoint.y<1) || yInput==0) && trgPoint.z>=0
						    || dist <= maxTargetMeleeDistance)) {
						float axisDifX = xInput!=0 ? trgPoint.x-viewportPoint.x : 0;
						float axisDifY = yInput!=0 ? trgPoint.y-viewportPoint.y : 0;
						float stickDifference;
						bool inFront = true;
						if ((Mathf.Sign(axisDifX) != Mathf.Sign(xInput) || xInput == 0)
							&& (Mathf.Sign(axisDifY) != Mathf.Sign(yInput) || yInput == 0)
							|| trgPoint.z < 0) {
							stickDifference = (Mathf.Abs(axisDifX) + Mathf.Abs(axisDifY)) * -1;
							inFront = false;
						}else{
							if ((Mathf.Sign(axisDifX) == Mathf.Sign(xInput) || xInput == 0)
						    && (Mathf.Sign(axisDifY) == Mathf.Sign(yInput) || yInput == 0) && trgPoint.z > 0) {
								stickDifference = Mathf.Abs(axisDifX)>=Mathf.Abs(axisDifY) ? Mathf.Abs(axisDifX) - Mathf.Abs(axisDifY) : Mathf.Abs(axisDifY) - Mathf.Abs(axisDifX);
							}else{
								stickDifference = Mathf.Abs(axisDifX) + Mathf.Abs(axisDifY);
							}
						}
						bool done = false;
						int index = inFront ? enemyTargetOrder.IndexOf(currTarget) : 0;
						while (index < (inFront ? enemyTargetOrder.Count : enemyTargetOrder.IndexOf(currTarget)+1)) {
							if (stickDifference < order[index]) {
								enemyTargetOrder.Insert(index, en.transform);
								order.Insert(index, stickDifference);
								done = true;
								break;
							}
							if (index == (inFront ? enemyTargetOrder.Count-1 : enemyTargetOrder.IndexOf(currTarget))) {
								enemyTargetOrder.Insert(index+1, en.transform);
								order.Insert(index+1, stickDifference);
								done = true;
								break;
							}
							index++;
						}
						if (!done) {
							enemyTargetOrder.Add(en.transform);
							order.Add(stickDifference);
						}
					}
				}
			}
		}
		// A nextIndex equal to Count falls back to index 0, closing the cycle.
		int nextIndex = enemyTargetOrder.IndexOf(currTarget)+1;
		if (nextIndex > enemyTargetOrder.Count) {
			nextIndex -= enemyTargetOrder.Count;
		}
		return enemyTargetOrder[nextIndex<enemyTargetOrder.Count?nextIndex:0];
	}

	/// <summary>
	/// Enemies with weak spots are always represented by their first spot when cycling.
	/// </summary>
	private Transform GetTargetTransform(EnemyAttributes ea) {
		if (ea.weakSpots != null && ea.weakSpots.Length > 0) {
			return ea.weakSpots[0].transform;
		}
		return ea.transform;
	}

	public EnemyAttributes[] GetAllEnemies() {
		return lstCommon.ToArray();
	}

	/// <summary>
	/// Builds an ascending-distance list with GetIndex as an insertion sort. Multi-hit enemies list
	/// every unblocked spot. Other enemies with spots list one spot, the highest priority with ties
	/// broken by distance. Plain enemies list their body.
	/// </summary>
	private GameObject[] GetEnemiesOrderedByDistance(bool targetedFirst) {
		List<GameObject> orderedEnemies = new List<GameObject>();
		List<float> distances = new List<float>();
		foreach (EnemyAttributes enemy in lstCommon) {
			if (enemy != null && enemy.Lockable()) {
				if (enemy.weakSpots.Length > 0) {
					if (enemy.GetIA.weakSpotsMultiHit) {
						foreach (WeakSpot spot in enemy.weakSpots) {
							if (!spot.blockedSpot) {
								float dist = Vector3.Distance(PlayerGObj.transform.position, spot.transform.position);
								int index = GetIndex(distances, dist);
								distances.Insert(index, dist);
								orderedEnemies.Insert(index, spot.gameObject);
							}
						}
					}else{
						WeakSpot closestSpot = null;
						float closestDist = 0f;
						for (int i=0; i<enemy.weakSpots.Length; i++) {
							if (closestSpot == null) {
								closestSpot = enemy.weakSpots[i];
								closestDist = Vector3.Distance(closestSpot.transform.position, PlayerGObj.transform.position);
							}else{
								float actualDist = Vector3.Distance(enemy.weakSpots[i].transform.position, PlayerGObj.transform.position);
								if (enemy.weakSpots[i].priority > closestSpot.priority || (enemy.weakSpots[i].priority == closestSpot.priority && actualDist < closestDist)) {
									closestSpot = enemy.weakSpots[i];
									closestDist = actualDist;
								}
							}
						}
						if (closestSpot != null) {
							int index = GetIndex(distances, closestDist);
							distances.Insert(index, closestDist);
							orderedEnemies.Insert(index, closestSpot.gameObject);
						}
					}
				}else{
					float dist = Vector3.Distance(PlayerGObj.transform.position, enemy.transform.position);
					int index = GetIndex(distances, dist);
					distances.Insert(index, dist);
					orderedEnemies.Insert(index, enemy.gameObject);
				}
			}
		}
		// targetedFirst moves the current target to the front, and adds it even when it was not in
		// the distance list.
		if (targetedFirst && GetTarget()!=null) {
			orderedEnemies.Remove(GetTarget().gameObject);
			orderedEnemies.Insert(0, GetTarget().gameObject);
		}
		return orderedEnemies.ToArray();
	}

	/// <summary>
	/// Returns the first slot holding a strictly greater distance, so equal distances keep their
	/// insertion order.
	/// </summary>
	private int GetIndex(List<float> distances, float newDistance) {
		for (int i=0; i<distances.Count; i++) {
			if (distances[i] > newDistance) {
				return i;
			}
		}
		return distances.Count;
	}

	/// <summary>
	/// An amount of zero or less never equals the counter, so every ordered enemy is returned.
	/// </summary>
	public GameObject[] GetEnemies(int amount, bool targetedFirst) {
		GameObject[] gos = new GameObject[0];
		int i=0;
		foreach (GameObject en in GetEnemiesOrderedByDistance(targetedFirst)) {
			Array.Resize<GameObject>(ref gos, gos.Length + 1);
			gos[i] = en;
			i++;
			if (i==amount) {
				return gos;
			}
		}
		return gos;
	}

	public bool EnemyInDistance(GameObject baseEnemy, float distance) {
		foreach (EnemyAttributes en in lstCommon) {
			if (en != null && !en.IsDead && en.gameObject != baseEnemy && Vector3.Distance(en.transform.position, baseEnemy.transform.position) <= distance) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Places a mark at the arrow plus the enemy's raw world offset from the player, so one world
	/// unit maps to one map unit and the offset is not rotated.
	/// </summary>
	private void SetMapItem(GameObject item, Transform pos) {
		item.transform.position = playerArrow.transform.position + (pos.position - PlayerGObj.transform.position);
	}

	/// <summary>
	/// Marks are assigned to enemies in list order. A mark is hidden for enemies that cannot be
	/// locked, and enemies beyond the pool size get no mark.
	/// </summary>
	private void ShowMapItems() {
		int insertIdx = 0;
		foreach (EnemyAttributes en in lstCommon) {
			if (enemiesMarks.Length > insertIdx && en != null) {
				enemiesMarks[insertIdx].SetActive(en.canBeLocked);
				SetMapItem(enemiesMarks[insertIdx], en.transform);
				insertIdx++;
			}
		}
	}

	public void ShowMinimap(bool active) {
		showMinimap = active;
		SetMinimapVisibility();
	}

	public void BlockMinimap(bool state) {
		minimapBlocked = state;
		SetMinimapVisibility();
	}

	/// <summary>
	/// The minimap is visible only when it is requested and not blocked. Work happens only on a
	/// real change: showing schedules a floor refresh, hiding turns off every floor map.
	/// </summary>
	private void SetMinimapVisibility() {
		if (mapTexture != null) {
			if (mapTexture.parent.gameObject.activeSelf != (!minimapBlocked && showMinimap)) {
				mapTexture.parent.gameObject.SetActive(!minimapBlocked && showMinimap);
				if (!minimapBlocked && showMinimap) {
					UpdateMinimap();
				}else{
					foreach (GameObject go in floorMinimaps) {
						go.SetActive(false);
					}
				}
			}
		}
	}

	/// <summary>
	/// In the DLC the single character is fully restored. Otherwise both characters regain full
	/// health, but only the controlled one has its ki and zeon refilled.
	/// </summary>
	public void Rest() {
		if (pData.IsDlc && PlayerGObj!=null) {
			PlayerAttributes player = PlayerGObj.GetComponent<PlayerAttributes>();
			player.AddHealth(Mathf.Infinity);
			player.AddKi(Mathf.Infinity);
			player.AddZeon(Mathf.Infinity);
		}else if (ergo!=null && bearer!=null) {
			ergo.GetComponent<PlayerAttributes>().AddHealth(Mathf.Infinity);
			bearer.GetComponent<PlayerAttributes>().AddHealth(Mathf.Infinity);
			PlayerAttributes actual = PlayerGObj.GetComponent<PlayerAttributes>();
			actual.AddKi(Mathf.Infinity);
			actual.AddZeon(Mathf.Infinity);
		}
	}

	public void GainDeathBar(float valueGained) {
		PlayerGObj.GetComponent<PlayerAttributes>().AddDeathOnAttack(valueGained, true);
	}

	public void StopDeathRegenUntil(float restoreTime) {
		deathRegenAt = restoreTime;
	}

	/// <summary>
	/// Only runs in playable levels. It keeps the lock-on and camera secondary target current,
	/// moves the minimap, applies regeneration and poison, fades the lights, handles menu hotkeys
	/// and updates combo bars and cursor visibility.
	/// </summary>
	private void Update() {
		if (isMenu) {
			return;
		}
		// Runs on the first frame only, hiding every model the conversation pools have instanced
		// so far.
		if (!conversationModelsHidden) {
			conversationModelsHidden = true;
			foreach (ConversationModelsPool pool in conversationModels) {
				GameObject[] models = pool.GetInstancedModels();
				foreach (GameObject model in models) {
					model.SetActive(false);
				}
			}
		}
		// A locked target that drifts beyond ranged distance is cleared, which also destroys the
		// marker.
		if (GetTarget()!=null
		    && Vector3.Distance(PlayerGObj.transform.position, GetTarget().position) > maxTargetRangedDistance) {
			SetTarget(null);
		}
		cam.secondaryTarget = GetSecondaryTarget();
		if (showMinimap && !minimapBlocked) {
			if (updateMap && mapTexture!=null) {
				//=== Rotar mapa respecto al jugador
				Quaternion newRot = PlayerGObj.transform.rotation;
				// The arrow is rotated about its forward axis by 360 minus the yaw difference
				// between player and map root. Example: player yaw 90 and root yaw 0 give a
				// rotation of 270.
				float difAngle = newRot.eulerAngles.y - playerArrow.transform.parent.parent.parent.rotation.eulerAngles.y;
				if (difAngle < -360) {
					difAngle += 360;
				}
				newRot.eulerAngles = Vector3.forward * 360 - Vector3.forward * difAngle;
				playerArrow.localRotation = newRot;
				
				// Picks up a moved map parent, ignoring drift under one unit.
				if (Vector3.Distance(zeroCoords, mapTexture.transform.parent.position) > 1f) { 
					zeroCoords = mapTexture.transform.parent.position;
				}
				mapTexture.position = zeroCoords + mapCoords - new Vector3(PlayerGObj.transform.position.x, 0, PlayerGObj.transform.position.z);
				ShowMapItems();
			}else if (!updateMap) {
				//=== Esto es para poder colocar los valores de mapTexture en el inspector
				GameObject extraNode = new GameObject();
				// Authoring aid. With updateMap off it logs, every frame, the local position the
				// texture should have to match the player's spot, using a temporary node that is
				// then destroyed.
				extraNode.transform.parent = mapTexture.transform.parent;
				extraNode.transform.position = mapTexture.transform.position + new Vector3(PlayerGObj.transform.position.x, 0, PlayerGObj.transform.position.z);
				Debug.Log("To match current location, mTexture should be placed in " + extraNode.transform.localPosition);
				Destroy(extraNode);
			}
		}

		//=== Potions ===
		float dtime = Time.deltaTime;
		// Regeneration always applies to the controlled character. The reserve character is
		// handled below.
		PlayerAttributes curAttr = PlayerGObj.GetComponent<PlayerAttributes>();

		// The potion effect for this frame, with x feeding health, y ki and z zeon.
		Vector3 mult = pData.GetPotion(dtime);
		// Health subtracts 1 from the multiplier, so neutral gear gives no health regen. Example:
		// gear 1.2 with no buff gives 20 × 0.2 = 4 HP per second. Ki and zeon subtract their
		// poison (0 or 3) instead, so they regenerate at base 20 per second with neutral gear.
		float currHPRegen = baseHPRegen * ( pData.getGearsMult(MultType.HealthRegen, curAttr.isTheBearer) + pData.GetHealthRegenBuff - 1f) * dtime + mult.x;
		float currKiRegen = baseKiRegen * ( pData.getGearsMult(MultType.KiRegen, curAttr.isTheBearer) + pData.GetKiRegenBuff - kiPoison) * dtime + mult.y;
		float currZeonRegen = baseZeonRegen * ( pData.getGearsMult(MultType.ZeonRegen, curAttr.isTheBearer) + pData.GetZeonRegenBuff - zeonPoison) * dtime + mult.z;
		
		float zeonMult = 1;
		float kiMult = 1;
		// The DLC scales ki up and zeon down. Example: 20 zeon per second becomes 2.5.
		if (pData.IsDlc) {
			zeonMult = 0.125f;
			kiMult = 1.1f;
		}
		
		//HP regen
		curAttr.AddHealth(currHPRegen);
		
		// KI regen
		curAttr.AddKi(currKiRegen * kiMult);
		// Zeon only regenerates after the time set by StopDeathRegenUntil.
		if (Time.time > deathRegenAt) {
			curAttr.AddZeon(currZeonRegen * zeonMult);
		}
				
		//E-Reg up
		if (!pData.IsDlc) {
			// The reserve character heals off-screen: the ergo at 25 × (1 + sphere level) per
			// second, the bearer at a flat 25. Poison damage applies only when the poisoned
			// character is the one on screen.
			if (pData.usingBearer) {
				GetErgo().GetComponent<PlayerAttributes>().AddHealth(25 * dtime * (1 + pData.FindSphere(ImproveSkill.ERegenOut).nivel), false);
				if (playerPoisoned == PlayerNames.Bearer) {
					PlayerGObj.SendMessage("ApplyDamage", poisonInfo);
				}
			}else{
				GetBearer().GetComponent<PlayerAttributes>().AddHealth(25 * dtime, false);
				if (playerPoisoned == PlayerNames.Ergo) {
					PlayerGObj.SendMessage("ApplyDamage", poisonInfo);
				}
			}
		}
		
		//Light
		if (currIntensity != desiredIntensity) {
			currIntensity = Mathf.Lerp(currIntensity, desiredIntensity, Time.deltaTime * 3);
			foreach (Light playerLight in playerLights) {
				playerLight.intensity = currIntensity;
				if (playerLight.intensity <= 0) {
					playerLight.gameObject.SetActive(false);
				}
			}
		}
		
		//Menús portables
		if (padConnected && CanPause && !IsPaused
		    && (Input.GetKeyDown(KeyCode.Escape) || InputManager.PadStartPressed())) {
			// The else-if chain lets at most one menu open per frame. Pause menu, inventory, map
			// and cheats are each allowed only while pausing is allowed and the game is not
			// already paused.
			OpenMenu();
		}else if (padConnected && CanPause && !IsPaused
		    && pData.GetKey("inventory", PressStyle.DOWN)) {
			if (inventoryInstance != null) {
				Pause(true);
				UICamera.selectedObject = null;
				UICamera.autoSelectNext = true;
				txtMgr.DisableAllModels();
				inventoryInstance.SetActive(true);
			}
		}else if (padConnected && CanPause && !IsPaused
		          && tutorial==TutorialType.NO_TUTORIAL
		          && startMenuIn==0
		          && pData.GetKey("map", PressStyle.DOWN)) {
			// The map shortcut opens the inventory with startMenuIn set to 4. It is ignored during
			// a tutorial or when a start menu is already pending.
			if (inventoryInstance != null) {
				Pause(true);
				UICamera.selectedObject = null;
				UICamera.autoSelectNext = false;
				txtMgr.DisableAllModels();
				startMenuIn = 4;
				inventoryInstance.SetActive(true);
			}
		}else if (CanPause && !IsPaused && Input.GetKeyDown(KeyCode.Delete) && pData.Cheats) {
			// Cheats are reachable only when pData enables them, and the cheats menu is created on
			// first use and reused afterwards.
			Pause(true);
			UICamera.selectedObject = null;
			UICamera.autoSelectNext = false;
			txtMgr.DisableAllModels();
			if (cheatsMenuInstance==null) {
				cheatsMenuInstance = (GameObject) Instantiate(cheatsMenu);
			}
			cheatsMenuInstance.SetActive(true);
		}
		
		barMgr.UpdateComboBars(Time.time, Time.deltaTime);
		// The cursor shows while paused with mouse input, or whenever ShowCursor forces it.
		pData.SetCursorVisibility((IsPaused && !usingPad) || forceCursor);
	}

	public bool PauseAvailable {
		get {
			return !isMenu && CanPause && !IsPaused;
		}
	}

	public void ShowCursor(bool newState) {
		forceCursor = newState;
	}

	/// <summary>
	/// Pauses first so time and sounds freeze before the menu appears, and clears UI selection so
	/// no button starts focused.
	/// </summary>
	public void OpenMenu() {
		Pause(true);
		UICamera.selectedObject = null;
		UICamera.autoSelectNext = false;
		txtMgr.DisableAllModels();
		pauseMenuInstance.SetActive(true);
	}

	/// <summary>
	/// Null falls back to currentWave, and having no wave at all counts as finished.
	/// </summary>
	public bool CheckFinishedWaves(EnemiesWave wave) {
		if (wave == null) {
			wave = currentWave;
		}
		if (wave == null) {
			return true;
		}
		return wave.CheckFinished();
	}

	public bool SlowAtWaveEnd(EnemiesWave wave) {
		if (wave == null) {
			wave = currentWave;
		}
		if (wave == null) {
			return false;
		}
		return wave.slowAlFinal;
	}

	public bool PlayWaveSound(EnemiesWave wave) {
		if (wave == null) {
			wave = currentWave;
		}
		if (wave == null) {
			return false;
		}
		return wave.fraseAlFinal;
	}

	public void AddWave(EnemiesWave newWave) {
		Array.Resize<EnemiesWave>(ref currentWaves, currentWaves.Length + 1);
		currentWaves[currentWaves.Length-1] = newWave;
		currentWave = newWave;
	}

	/// <summary>
	/// Clears the static pausingWave when it points at the removed wave. Removal swaps the last
	/// wave into the freed slot and unsets currentWave when it was the removed one.
	/// </summary>
	public void RemoveWave(EnemiesWave toRemoveWave) {
		if (toRemoveWave == EnemiesWave.pausingWave) {
			EnemiesWave.pausingWave = null;
		}
		for (int i=0; i<currentWaves.Length; i++) {
			if (currentWaves[i] == toRemoveWave) {
				currentWaves[i] = currentWaves[currentWaves.Length-1];
				Array.Resize<EnemiesWave>(ref currentWaves, currentWaves.Length - 1);
				if (currentWave == toRemoveWave) {
					currentWave = null;
				}
				break;
			}
		}
	}

	public void PauseWaves() {
		foreach (EnemiesWave wave in currentWaves) {
			wave.PauseWave();
		}
	}

	public void RestoreWaves() {
		foreach (EnemiesWave wave in currentWaves) {
			wave.RestoreWave();
		}
	}

	/// <summary>
	/// Runs as priority 2 whenever pausing is allowed or the active slow is at most priority 2, and
	/// takes the next slow id.
	/// </summary>
	public void PauseAndRestore() {
		if (CanPause || timeSlowActive <= 2) {
			timeSlowActive = 2;
			StartCoroutine(PauseAndRestoreTime(++timeSlowCount));
		}
	}

	/// <summary>
	/// A forced or flagged secondary target takes precedence over the player's own target.
	/// </summary>
	public Transform GetSecondaryTarget() {
		Transform forcedSecondaryTarget = GetClosestSecondaryTarget();
		if (forcedSecondaryTarget!=null) {
			return forcedSecondaryTarget;
		}
		return playerInfo.GetTarget();
	}
	
	/// <summary>
	/// The inspector's forcedSecondaryCamTarget wins outright. Otherwise the flagged enemy nearest
	/// the player is chosen.
	/// </summary>
	public Transform GetClosestSecondaryTarget() {
		Transform forcedSecondaryTarget = forcedSecondaryCamTarget;
		if (forcedSecondaryTarget==null) {
			foreach (EnemyAttributes actual in lstCommon) {
				if (actual.secondaryCameraTarget) {
					if (forcedSecondaryTarget == null) {
						forcedSecondaryTarget = actual.transform;
					}else if (Vector3.Distance(forcedSecondaryTarget.position,PlayerGObj.transform.position) > Vector3.Distance(actual.transform.position,PlayerGObj.transform.position)) {
						forcedSecondaryTarget = actual.transform;
					}
				}
			}
		}
		return forcedSecondaryTarget;
	}

	/// <summary>
	/// Locks pausing, then in real time drops the scale from 0.25 toward 0.1 over 2.5 seconds and
	/// ramps from 0.1 back to 1 over 0.5 seconds. A newer slow id ends either phase early, and only
	/// the newest one re-enables pausing.
	/// </summary>
	private IEnumerator PauseAndRestoreTime(int slowId) {
		CanPause = false;
		float previousTimeScale = 1;
		float startTime = Time.realtimeSinceStartup;
		float duration = 2.5f;
		if (slowId == timeSlowCount) {
			do {
				// previousTimeScale is fixed at 1, so the first ramp starts at 1/4 = 0.25.
				float newTimeScale = Mathf.Lerp(previousTimeScale/4f, 0.1f, (Time.realtimeSinceStartup - startTime) / duration);
				SetTimeScale(newTimeScale);
				yield return 0;
			}while (currTimeScale > 0.1f && slowId == timeSlowCount);
		}
		
		duration = 0.5f;
		startTime = Time.realtimeSinceStartup;
		if (slowId == timeSlowCount) {
			do {
				float newTimeScale = Mathf.Lerp(0.1f, previousTimeScale, (Time.realtimeSinceStartup - startTime) / duration);
				SetTimeScale(newTimeScale);
				yield return 0;
			}while (currTimeScale < previousTimeScale && slowId == timeSlowCount);
		}
		if (slowId == timeSlowCount) {
			CanPause = true;
			timeSlowActive = 0;
		}
	}

	/// <summary>
	/// TurnLight fades the lights through Update, while the parameterless methods switch them
	/// instantly.
	/// </summary>
	public void TurnLight(bool turnItOn) {
		if (turnItOn) {
			TurnOnPlayerLight(false);
		}else{
			TurnOffPlayerLight(false);
		}
	}

	public void TurnOnPlayerLight() {
		TurnOnPlayerLight(true);
	}

	public void TurnOffPlayerLight() {
		TurnOffPlayerLight(true);
	}

	/// <summary>
	/// A fade-in starts inactive lights at 0 and leaves Update to raise them. The instant path
	/// records currIntensity at the maximum but sets each light to 1, so Update's fade loop leaves
	/// them at 1 until the target changes again.
	/// </summary>
	private void TurnOnPlayerLight(bool instant) {
		desiredIntensity = maxIntensity;
		if (!instant) {
			foreach (Light playerLight in playerLights) {
				if (!playerLight.gameObject.activeSelf) {
					playerLight.intensity = 0;
					playerLight.gameObject.SetActive(true);
				}
			}
		}else{
			currIntensity = desiredIntensity;
			foreach (Light playerLight in playerLights) {
				playerLight.intensity = 1;
				if (!playerLight.gameObject.activeSelf) {
					playerLight.gameObject.SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// The non-instant path only lowers the target. Update fades the lights and disables them when
	/// they reach zero.
	/// </summary>
	public void TurnOffPlayerLight(bool instant) {
		desiredIntensity = 0;
		if (instant) {
			currIntensity = desiredIntensity;
			foreach (Light playerLight in playerLights) {
				playerLight.intensity = currIntensity;
				if (playerLight.gameObject.activeSelf) {
					playerLight.gameObject.SetActive(false);
				}
			}
		}
	}

	/**
	 * Determina si estamos en una cutscene o algo similar en la que el jugador no debe controlar
	 */
	public void StopControl() {
		// Losing control also makes the player invulnerable. RestoreControl reverses both, setting
		// control before removing invulnerability.
		playerCanControl = false;
		if (PlayerGObj != null) {
			pBehaviour.SetInvulnerable(true);
			pBehaviour.CanControl = false;
		}
	}

	/**
	 * Determina si estamos en una cutscene o algo similar en la que el jugador no debe controlar
	 */
	public void RestoreControl() {
		playerCanControl = true;
		if (PlayerGObj != null) {
			pBehaviour.CanControl = true;
			pBehaviour.SetInvulnerable(false);
		}
	}

	/// <summary>
	/// Picks a random end-of-wave clip, or null when none are configured.
	/// </summary>
	public AudioClip GetEndWaveSound() {
		if (endWaveSounds == null || endWaveSounds.Length < 1) {
			return null;
		}
		return endWaveSounds[UnityEngine.Random.Range(0,endWaveSounds.Length)];
	}

	/**
	 * Permite pausar el juego e ir al menú. Método implementado de cara a las cutscenes y derivados.
	 */
	public void EnablePause() {
		CanPause = true;
	}

	/**
	 * Evita que se pueda pausar el juego e ir al menú. Método implementado de cara a las cutscenes y derivados.
	 */
	public void DisablePause() {
		CanPause = false;
	}

	public void TurnOffMenus() {
		if (inventoryInstance != null) {
			inventoryInstance.SetActive(false);
		}
		if (pauseMenuInstance != null) {
			pauseMenuInstance.SetActive(false);
		}
	}

	/// <summary>
	/// Skips when the player has no control or when the same refGob already owns the forced camera
	/// pose, so repeated triggers do not stack coroutines.
	/// </summary>
	public void ForceCurrCamPos(float duration, GameObject refGob) {
		if (pBehaviour != null && pBehaviour.CanControl && refGob!=forcedCamPosOrigen) {
			StartCoroutine(ForcePosCoro(cam.transform.position, cam.transform.rotation, duration, refGob));
		}
	}

	GameObject forcedCamPosOrigen = null;
	/// <summary>
	/// Gives both characters a fixed camera frame at the current camera pose, so movement input
	/// stays relative to it until duration elapses in scaled time or the player moves.
	/// </summary>
	private IEnumerator ForcePosCoro(Vector3 forcedPos, Quaternion forcedRot, float duration, GameObject refGob) {
		forcedCamPosOrigen = refGob;
		GameObject newForcedCamPos = new GameObject("ForcedCamPos");
		newForcedCamPos.transform.position = forcedPos;
		newForcedCamPos.transform.rotation = forcedRot;
		bearer.GetComponent<PlayerAnimationController>().SetInputCamPos(newForcedCamPos);
		if (ergo!=null) ergo.GetComponent<PlayerAnimationController>().SetInputCamPos(newForcedCamPos);
		//For a maximun of <duration> seconds, or until a movement key is pressed
		float timeStart = Time.time;
		float origHor = InputManager.GetAxisRaw("Horizontal");
		float origVer = InputManager.GetAxisRaw("Vertical");
		// If an axis was already deflected at the start, the pad is assumed and the hold breaks
		// when an axis moves more than 0.2 from its starting value. Otherwise any press or release
		// of a direction key breaks it.
		bool usingPad = origHor != 0 || origVer != 0;
		while (Time.time < timeStart + duration) {
			if ((!usingPad && (GetKey("up", PressStyle.DOWN) || GetKey("up", PressStyle.UP) ||
			                   GetKey("down", PressStyle.DOWN) || GetKey("down", PressStyle.UP) ||
			                   GetKey("right", PressStyle.DOWN) || GetKey("right", PressStyle.UP) ||
			                   GetKey("left", PressStyle.DOWN) || GetKey("left", PressStyle.UP))) ||
			    (usingPad && (Mathf.Abs(InputManager.GetAxisRaw("Horizontal") - origHor) > 0.2f ||
			                 Mathf.Abs(InputManager.GetAxisRaw("Vertical") - origVer) > 0.2f))) {
			    break;
			}
			yield return 0;
		}
		Destroy(newForcedCamPos);
		// Clears the owner only if no newer call has replaced it.
		if (refGob==forcedCamPosOrigen) {
			forcedCamPosOrigen = null;
		}
	}

	/// <summary>
	/// Keys are read from the controlled character's CommandController, so these calls follow
	/// character swaps.
	/// </summary>
	public bool IsKey(string keyName) {
		return PlayerGObj.GetComponent<CommandController>().IsKey(keyName);
	}

	public bool GetKey(string keyName, PressStyle pressType) {
		return GetKey(keyName, pressType, false);
	}

	public bool GetKey(string keyName, PressStyle pressType, bool ignoreIfControlable) {
		return PlayerGObj.GetComponent<CommandController>().GetKey(keyName, pressType, ignoreIfControlable);
	}

	public GameObject GetErgo() {
		return ergo;
	}

	public GameObject GetBearer() {
		return bearer;
	}

	/// <summary>
	/// While the bearer is active the ergo is only untagged. Otherwise it becomes the player.
	/// Unlike SetBearer, this path uses cam without a null check.
	/// </summary>
	public void SetErgo(GameObject ergoGob) {
		ergo = ergoGob;
		
		if (pData.usingBearer) {
			ergo.tag = "Untagged";
		}else{
			player = ergo;
			playerInfo.SetActive(true);
			cam.SetCharacter(ergo.transform);
			ergo.SendMessage("SetFace");
		}
	}

	public void SetBearer(GameObject bearerGob) {
		bearer = bearerGob;
		
		if (!pData.usingBearer) {
			bearer.tag = "Untagged";
		}else{
			player = bearer;
			playerInfo.SetActive(true);
			if (cam != null) {
				cam.SetCharacter(bearer.transform);
			}
			bearer.SendMessage("SetFace");
		}
	}

	public void HideLockOn() {
		if (lockonInstance != null) {
			lockonInstance.GetComponent<Renderer>().enabled = false;
		}
	}

	public void RestoreLockOn() {
		if (lockonInstance != null) {
			lockonInstance.GetComponent<Renderer>().enabled = true;
		}
	}

	/// <summary>
	/// Does nothing when the target is unchanged. The old target's minibar is forced off, with a
	/// weak spot resolving to its body's attributes. A null target destroys the marker. Otherwise
	/// the marker is created if needed and shown again.
	/// </summary>
	public void SetTarget(Transform newTarget = null) {
		if (newTarget!=lockedTarget) {
			if (lockedTarget != null) {
				EnemyAttributes updateMini = lockedTarget.GetComponent<EnemyAttributes>();
				WeakSpot wsMini = lockedTarget.GetComponent<WeakSpot>();
				lockedTarget = newTarget;
				if (updateMini == null && wsMini != null) {
					updateMini = wsMini.bodyGob.GetComponent<EnemyAttributes>();
				}
				if (updateMini != null && updateMini.minibarRef != null) {
					updateMini.minibarRef.ForceOff();
				}
			}
		
			lockedTarget = newTarget;

			if (newTarget==null) {
				Destroy(lockonInstance);
				return;
			}

			WeakSpot ws = newTarget.GetComponent<WeakSpot>();
			EnemyAttributes en = newTarget.GetComponent<EnemyAttributes>();
			if (lockonInstance == null) {
				lockonInstance = (GameObject) Instantiate(lockonPrefab);
			}

			if (en == null && ws != null) {
				en = ws.bodyGob.GetComponent<EnemyAttributes>();
			}

			// Non-boss minibars appear only when the config shows enemy lifebars, while bosses
			// refresh their boss bar instead.
			if (GameConfig.Instance.showEnemyLifebars && en!=null && !en.isBoss && en.minibarRef!=null) {
				en.minibarRef.SetLocked();
				if (!en.minibarRef.gameObject.activeSelf) {
					en.minibarRef.gameObject.SetActive(true);
				}
			}else if (en!=null && en.isBoss) {
				en.UpdateBarValue();
			}
			// Marker placement order: the weak spot's targetPos, then the enemy's targetPos, then
			// the collider's bounds centre, then the target's origin.
			if (ws != null && ws.targetPos != null) {
				lockonInstance.transform.parent = ws.targetPos;
				lockonInstance.transform.localPosition = Vector3.zero;
			}else if (en != null && en.targetPos != null) {
				lockonInstance.transform.parent = en.targetPos;
				lockonInstance.transform.localPosition = Vector3.zero;
			}else{
				lockonInstance.transform.parent = newTarget;
				if (newTarget.GetComponent<Collider>() != null) {
					lockonInstance.transform.position = newTarget.GetComponent<Collider>().bounds.center;
				}else{
					lockonInstance.transform.localPosition = Vector3.zero;
				}
			}
			lockonInstance.transform.localScale = Vector3.one;
			RestoreLockOn();
		}
	}

	public Transform GetTarget() {
		return lockedTarget;
	}

	/// <summary>
	/// When the destroyed transform is the locked target or one of its ancestors, lock-on moves to
	/// the closest lockable enemy within ranged distance, which may be null.
	/// </summary>
	public void Untarget(Transform destroyedEnemy) {
		if (lockedTarget!=null && IsParent(destroyedEnemy, lockedTarget)) {
			SetTarget(GetClosestEnemy(PlayerGObj.transform, true, maxTargetRangedDistance, false, true));
		}
	}

	/// <summary>
	/// Walks up from son through each parent, so a destroyed enemy body also matches a weak spot
	/// locked beneath it.
	/// </summary>
	private bool IsParent(Transform parent, Transform son) {
		if (parent == son) {
			return true;
		}
		if (son==null) {
			return false;
		}
		if (son.parent!=null) {
			return IsParent(parent, son.parent);
		}
		return false;
	}

	public bool PlayerImmuneToAlteredStates {
		get {
			// Logs on every read, so frequent polling fills the console.
			Debug.Log("PlayerImmune? " + (PlayerGObj!=null && PlayerGObj.GetComponent<PlayerAttributes>().ImmuneToAlteredStates));
			return PlayerGObj!=null && PlayerGObj.GetComponent<PlayerAttributes>().ImmuneToAlteredStates;
		}
	}

	/// <summary>
	/// Applies numVeces ticks, the first at once and the rest every 0.5 scaled seconds. Example: 4
	/// ticks land at 0, 0.5, 1 and 1.5 seconds.
	/// </summary>
	private IEnumerator PotionCoroutine (Potion p) {
		int hots = 0;
		while (hots < p.numVeces) {
			PlayerAttributes pAttr = PlayerGObj.GetComponent<PlayerAttributes>();
			pAttr.AddHealth(p.vida);
			pAttr.AddKi(p.ki);
			hots++;
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Confusion lasts 10 scaled seconds, with the bar icon timer matching the flag's lifetime.
	/// </summary>
	private IEnumerator ConfusionCoroutine () {
		Debug.Log("COnfusion!");
		PlayerGObj.GetComponent<PlayerAttributes>().Confused = true;
		barMgr.SetIconTimer(BarManager.IconTypes.Confusion, 10f);
		barMgr.ShowIcon(BarManager.IconTypes.Confusion, false, true);
		yield return new WaitForSeconds(10);
		barMgr.ShowIcon(BarManager.IconTypes.Confusion, false, false);
		PlayerGObj.GetComponent<PlayerAttributes>().Confused = false;
	}

	private IEnumerator SealedCoroutine () {
		PlayerGObj.GetComponent<PlayerAttributes>().Sealed = true;
		barMgr.SetIconTimer(BarManager.IconTypes.Seal, 10f);
		barMgr.ShowIcon(BarManager.IconTypes.Seal, false, true);
		yield return new WaitForSeconds(10);
		barMgr.ShowIcon(BarManager.IconTypes.Seal, false, false);
		PlayerGObj.GetComponent<PlayerAttributes>().Sealed = false;
	}

	/// <summary>
	/// Toggles the poison icon and the open-ended drain, started and stopped by name so the toggle
	/// reaches the running coroutine.
	/// </summary>
	public void HpPoison(bool state) {
		barMgr.SetIconTimer(BarManager.IconTypes.Poison, Mathf.Infinity);
		barMgr.ShowIcon(BarManager.IconTypes.Poison, false, state);
		if (state) {
			StartCoroutine("PoisonCoro");
		}else{
			StopCoroutine("PoisonCoro");
		}
	}

	private IEnumerator PoisonCoro () {
		float hpPause = 0.25f;
		float percentLostOnIteration = 0.0025f;
		while (true) {
			PlayerAttributes pAttr = PlayerGObj.GetComponent<PlayerAttributes>();
			// Drains 0.25% of full health every 0.25 seconds, which is 1% per second. The int cast
			// truncates, so at 300 full health each tick deals 0.75 rounded down to 0.
			pAttr.DamageOverTime((int)(pAttr.FullHealth * percentLostOnIteration), DamageType.TRUE);
			yield return new WaitForSeconds(hpPause);
		}
	}

	public void HpPoisonOn() {
		HpPoison(true);
	}

	public void HpPoisonOff() {
		HpPoison(false);
	}

	/// <summary>
	/// A fixed poison of 40 ticks every 0.25 seconds, 10 seconds in all, with the icon timer set to
	/// match. Example: 1000 full health loses 3.75, truncated to 3, per tick, so 120 in total.
	/// </summary>
	private IEnumerator HPPoisonCoro () {
		PlayerGObj.GetComponent<PlayerAttributes>().Poisoned = true;
		int totalIterations = 40;
		float hpPause = 0.25f;
		barMgr.SetIconTimer(BarManager.IconTypes.Poison, totalIterations*hpPause);
		barMgr.ShowIcon(BarManager.IconTypes.Poison, false, true);
		float percentLostOnIteration = 0.00375f;
		for (int i=0; i<totalIterations; i++) {
			PlayerAttributes pAttr = PlayerGObj.GetComponent<PlayerAttributes>();
			pAttr.DamageOverTime((int)(pAttr.FullHealth * percentLostOnIteration), DamageType.TRUE);
			yield return new WaitForSeconds(hpPause);
		}
		barMgr.ShowIcon(BarManager.IconTypes.Poison, false, false);
		PlayerGObj.GetComponent<PlayerAttributes>().Poisoned = false;
	}

	/// <summary>
	/// Only sets the value that Update subtracts from the ki multiplier, so the drain continues
	/// until KiPoison(false).
	/// </summary>
	public void KiPoison(bool state) {
		kiPoison = state ? 3f : 0;
		barMgr.SetIconTimer(BarManager.IconTypes.PoisonKi, Mathf.Infinity);
		barMgr.ShowIcon(BarManager.IconTypes.PoisonKi, false, state);
	}

	public void KiPoisonOn() {
		KiPoison(true);
	}
 
	public void KiPoisonOff() {
		KiPoison(false);
	}

	/// <summary>
	/// Timed version of KiPoison: the drain lasts kiIterations × kiWaitCoro, which is 100 × 0.1 =
	/// 10 scaled seconds.
	/// </summary>
	private IEnumerator KiPoisonCoro () {
		PlayerGObj.GetComponent<PlayerAttributes>().KiDrain = true;
		int totalIterations = kiIterations;
		barMgr.SetIconTimer(BarManager.IconTypes.PoisonKi, totalIterations*kiWaitCoro);
		barMgr.ShowIcon(BarManager.IconTypes.PoisonKi, false, true);
		float percentLostOnIteration = kiLostOnIteration;
		kiPoison = 3f;
			yield return new WaitForSeconds(kiWaitCoro * totalIterations);
		kiPoison = 0;
		barMgr.ShowIcon(BarManager.IconTypes.PoisonKi, false, false);
		PlayerGObj.GetComponent<PlayerAttributes>().KiDrain = false;
	}

	public void ZeonPoison(bool state) {
		zeonPoison = state ? 3f : 0;
		barMgr.SetIconTimer(BarManager.IconTypes.PoisonZeon, Mathf.Infinity);
		barMgr.ShowIcon(BarManager.IconTypes.PoisonZeon, false, state);
	}

	public void ZeonPoisonOn() {
		ZeonPoison(true);
	}
	
	public void ZeonPoisonOff() {
		ZeonPoison(false);
	}

	private IEnumerator ZeonPoisonCoro () {
		PlayerGObj.GetComponent<PlayerAttributes>().ZeonDrain = true;
		int totalIterations = zeonIterations;
		barMgr.SetIconTimer(BarManager.IconTypes.PoisonZeon, totalIterations*zeonWaitCoro);
		barMgr.ShowIcon(BarManager.IconTypes.PoisonZeon, false, true);
		float percentLostOnIteration = zeonLostOnIteration;
		zeonPoison = 3f;
			yield return new WaitForSeconds(zeonWaitCoro * totalIterations);
		zeonPoison = 0;
		barMgr.ShowIcon(BarManager.IconTypes.PoisonZeon, false, false);
		PlayerGObj.GetComponent<PlayerAttributes>().ZeonDrain = false;
	}

    public void usePotion(Potion p) {
		StartCoroutine(PotionCoroutine(p));
	}

	/// <summary>
	/// The order matters. The old controller is deactivated before player changes, tags and active
	/// states follow, then the new character takes the old one's parent and the old one is parented
	/// beneath it, so the pair moves together.
	/// </summary>
	public void UseCharacter(bool isBearer) {
		Transform pTransform = player.transform;
		playerInfo.SetActive(false);
		pData.usingBearer = isBearer;
		player = (isBearer) ? bearer : ergo;
		playerInfo.updateLayer = true;
		bearer.SetActive(isBearer);
		bearer.tag = isBearer ? "Player" : "Untagged";
		ergo.SetActive(!isBearer);
		ergo.tag = isBearer ? "Untagged" : "Player";
		player.transform.parent = pTransform.parent;
		pTransform.parent = player.transform;
		playerInfo.SetActive(true);
	}

	/// <summary>
	/// Prepares a swap. The incoming character is moved to the current pose and untagged, and both
	/// characters are activated while player already points to the new one. UseCharacter is
	/// expected to finish the swap.
	/// </summary>
	public void PreEnableChars(bool isBearer) {
		Transform pTransform = player.transform;
		pData.usingBearer = isBearer;
		player = (isBearer) ? bearer : ergo;
		player.tag = "Untagged";
		playerInfo.updateLayer = false;
		player.transform.position = pTransform.position;
		player.transform.rotation = pTransform.rotation;
		bearer.SetActive(true);
		ergo.SetActive(true);
	}

	public void AddSoul(SoulScript soul) {
		souls.Add(soul);
	}

	public void RemoveSoul(SoulScript soul) {
		souls.Remove(soul);
		soul.SoulReached();
	}

	public void RegisterEffect(Transform effect) {
		effects.Add(effect);
	}

	/// <summary>
	/// Destroys every registered effect that still exists and completes every pending soul, then
	/// empties both lists.
	/// </summary>
	public void DestroyAllEffects() {
		foreach (Transform effect in effects) {
			if (effect != null) {
				Destroy(effect.gameObject);
			}
		}
		effects.Clear();
		foreach (SoulScript soul in souls) {
			if (soul != null) {
				soul.SoulReached();
			}
		}
		souls.Clear();
	}

	public void RemoveEffect(Transform effect) {
		effects.Remove(effect);
	}

	public bool EffectsAllowed {
		get {
			return effectsState <= 0;
		}
		set {
			// Setter counts rather than assigns: each false adds a block and each true removes
			// one.
			effectsState += value ? -1 : 1;
		}
	}

	/// <summary>
	/// A special prefab for the slot is returned as is, not instantiated. The DLC spawns the
	/// nameless prefab for either slot, and without spawnPos the character appears at the world
	/// origin.
	/// </summary>
	private GameObject SpawnPlayer(bool spawnBearer) {
		GameObject pj;
		GameObject specialPrefab = spawnBearer ? specialBearerGob : specialErgoGob;
		if (specialPrefab == null) {
			if (pData.IsDlc) {
				pj = (GameObject) Instantiate(namelessPrefab.gameObject,
				                              (spawnPos != null) ? spawnPos.position : Vector3.zero,
				                              (spawnPos != null) ? spawnPos.rotation : Quaternion.identity);
				
			}else{
				pj = (GameObject) Instantiate((spawnBearer) ? bearerPrefab.gameObject : ergoPrefab.gameObject,
				                              (spawnPos != null) ? spawnPos.position : Vector3.zero,
				                              (spawnPos != null) ? spawnPos.rotation : Quaternion.identity);
			}
		}else{
			pj = specialPrefab;
		}
		// The alternative trail applies only to the bearer slot and requires an XWeaponTrail in
		// its children.
		if (spawnBearer && alternativeBearerTrail!=null) {
			pj.GetComponentInChildren<Xft.XWeaponTrail>().SetMaterial(alternativeBearerTrail);
		}
		return pj;
	}

	/// <summary>
	/// Resets persistent state for a death or reload, then reloads the scene through goMainMenu.
	/// </summary>
	public void LoadCheckpointState(bool reloadSlot) {
		pData.OnDeathReset(reloadSlot);
		StartCoroutine(ReloadLevelAfterLoading(reloadSlot));
	}

	private IEnumerator ReloadLevelAfterLoading(bool doFade) {
		goMainMenu.SetFade(doFade);
		goMainMenu.WaitForMe();
		goMainMenu.ForceEnter();
		// Holds the scene change until persistent data stops loading and saving. The current scene
		// is reused when no level is stored.
		do {
			yield return 0;
		}while (pData.Loading || pData.Saving);
		goMainMenu.checkPoint = pData.entryPoint;
		goMainMenu.nextLevel = string.IsNullOrEmpty(pData.currLevel) ? Application.loadedLevelName : pData.currLevel;
		goMainMenu.WaitDone();
	}

	public bool StartsCleared(string waveCode) {
		return pData.StartsCleared(waveCode);
	}

	public void ClearedWave(string waveCode) {
		pData.ClearedWave(waveCode);
	}

	public void HidePlayerMesh() {
		pBehaviour.FadeState(false);
		pBehaviour.HideMesh();
	}

	public void RestorePlayerMesh() {
		pBehaviour.FadeState(true);
		pBehaviour.RestoreMesh();
	}

	public void AllowTransformation() {
		playerInfo.CanTransform();
	}

	public void ResetTrails() {
		pBehaviour.ResetTrails();
	}

	/// <summary>
	/// ForceErgo and ForceBearer trigger a transformation only when the other character is active,
	/// relying on Transformation to swap.
	/// </summary>
	public void ForceErgo() {
		if (PlayerGObj!=ergo) {
			playerInfo.Transformation("IdleRun", 0, 0);
		}
	}

	public void ForceBearer() {
		if (PlayerGObj!=bearer) {
			playerInfo.Transformation("IdleRun", 0, 0);
		}
	}

	public void RestartAtCheckPoint() {
		pBehaviour.RestartAtCheckPoint();
	}

	public void RestartAtPoint(Transform point) {
		pBehaviour.RestartAtPoint(point);
	}

	/// <summary>
	/// True when any child renderer is seen by some camera, so an object fully behind walls but
	/// inside the frustum can still count.
	/// </summary>
	private bool IsVisible(GameObject visibleObj) {
		Renderer[] renderers = visibleObj.GetComponentsInChildren<Renderer>();
		foreach (Renderer sr in renderers) {
			if (sr.isVisible) {
				return true;
			}
		}
		return false;
	}

	public void Skill0State(bool turnOn) {
		if (bearer!=null) {
			bearer.GetComponent<PlayerAnimationController>().Skill0State(turnOn);
		}
		if (ergo!=null) {
			ergo.GetComponent<PlayerAnimationController>().Skill0State(turnOn);
		}
	}

    public bool HighCameraPoint {
		get { 
			return highCameraPoint;
		}
		
		set {
			highCameraPoint = value;
		}
	}

	public void DeleteTalkModels(bool left, string[] excluded) {
		GetComponent<TextManager>().DeleteTalkModels(left, excluded);
	}

	public void LoadPrefabModels() {
		GetComponent<TextManager>().RestorePrefabModels();
	}

	/// <summary>
	/// Adds a new DodgeAlerter on every call rather than reusing one.
	/// </summary>
	public void DodgeAlert() {
		DodgeAlerter dodgeAlerter = gameObject.AddComponent<DodgeAlerter>();
		dodgeAlerter.ShowDodge();
	}

	public void TransformationAlert() {
		DodgeAlerter dodgeAlerter = gameObject.AddComponent<DodgeAlerter>();
		dodgeAlerter.ShowTransformation();
	}

	public void SetTutorial(int tutNum, E_PSwitchs tutSwitch) {
		tutorial = tutNum;
		tutorialSwitch = tutSwitch;
	}

	public void PlaySound(AudioClip sound) {
		playerInfo.PlaySound(sound, 1f, 1f);
	}

	/// <summary>
	/// Stops any current narration first, then loads the clip from Resources by name at the
	/// configured voice volume.
	/// </summary>
	public void PlayNarration(string clipName) {
		if (!string.IsNullOrEmpty(clipName)) {
			StopNarration();
			narrationSource.volume = GameConfig.Instance.VoiceVolume;
			narrationSource.clip = (AudioClip) Resources.Load("Sounds/MessengerTales/" + clipName);
			narrationSource.Play();
		}
	}

	/// <summary>
	/// Only acts while the clip is playing, and also cancels a fade in progress.
	/// </summary>
	public void StopNarration() {
		if (narrationSource.isPlaying) {
			StopCoroutine("FadeNarration");
			narrationSource.Stop();				
			RemoveNarrationClip();
		}
	}

	public void FadeOutNarration() {
		StartCoroutine("FadeNarration");
	}

	/// <summary>
	/// Fades over 0.5 real seconds so it still works while paused, then stops and unloads the clip.
	/// </summary>
	private IEnumerator FadeNarration() {
		float initVolume = narrationSource.volume;
		float initTime = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < initTime + 0.5f) {
			yield return 0;
			narrationSource.volume = Mathf.Lerp(initVolume, 0, (Time.realtimeSinceStartup - initTime)/0.5f);
		}
		StopNarration();
	}

	public void RemoveNarrationClip() {
		narrationSource.clip = null;
	}

	/// <summary>
	/// Plays through a temporary child of the camera. Volume is clamped to 1, for example 1 × 0.8 ×
	/// 0.5 gives 0.4. The object is destroyed after the clip length in scaled time.
	/// </summary>
	public void PlaySound (AudioClip sound, float volume, float pitch = 1f) {
		GameObject sounder = new GameObject("Snd:" + sound.name);
		sounder.transform.parent = cam.transform;
		sounder.transform.localPosition = Vector3.zero;
		sounder.AddComponent<AudioSource>();
		sounder.GetComponent<AudioSource>().pitch = pitch;
		sounder.GetComponent<AudioSource>().rolloffMode = AudioRolloffMode.Linear;
		sounder.GetComponent<AudioSource>().PlayOneShot(sound, Mathf.Min(volume * GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes, 1));
		StartCoroutine(DestroyIn(sounder, sound.length));
	}

	private IEnumerator DestroyIn(GameObject toDestroy, float waitTime) {
		yield return new WaitForSeconds(waitTime);
		Destroy(toDestroy);
	}

	/// <summary>
	/// A negative slot reuses the slot being filled. activateIt stamps the time, and the fill
	/// continues for 0.75 seconds after the last stamp. Example: stamped at 10.0, it is still
	/// filling at 10.5 but stops at 10.8.
	/// </summary>
	public void UseConsumable(bool activateIt, int slot = -1, bool canFill = false, bool downKey = false) {
		if (slot < 0) {
			slot = slotUsingItem;
		}
		usingItem = (activateIt) ? Time.time : usingItem;
		bool stillUsing = Time.time - 0.75f < usingItem;
		slotUsingItem = slot;
		if (!canFill && downKey) {
			PlaySound(consumableOff);
		}
		barMgr.FillConsumable(activateIt && canFill, stillUsing, slot);
		if (!stillUsing) {
			usingItem = -10f;
		}
		// A full bar consumes the assigned gear, then resets the bar and the usage state.
		if (barMgr.consumableFiller[slot].fillAmount == 1) {
			barMgr.consumableFiller[slot].fillAmount = 0;
			barMgr.FillConsumable(false, false, slot);
			pData.UseConsumable(pData.getGear(pData.assignedConsumable[slot]));
			usingItem = -10f;
			slotUsingItem = -1;
		}
	}

	public void RepositionIconGrid() {
		barMgr.RepositionIconGrid();
	}

	public void PlayItemUsedSound() {
		PlaySound(itemUsedSound);
	}

	/// <summary>
	/// Found once and cached, so checkpoints created later are not included.
	/// </summary>
	public CheckPoint[] GetCheckpoints() {
		if (currentCheckpoints==null) {
			currentCheckpoints = (CheckPoint[]) FindObjectsOfType(typeof(CheckPoint));
		}
		return currentCheckpoints;
	}

	/// <summary>
	/// Only priority cutscenes are queued, and duplicates are ignored. The head of the array is the
	/// running cutscene. A newcomer with priority at or below the head's is queued behind it; a
	/// higher one stops every queued cutscene and becomes the only entry.
	/// </summary>
	public void AddCutscene(InteractArea newCut) {
		if (!newCut.cutscene.usesPriority) {
			return;
		}
		bool exists = false;
		foreach (InteractArea actual in currentCuts) {
			if (actual == newCut) {
				exists = true;
				break;
			}
		}
		if (!exists) {
			if ((currentCuts.Length > 0 && newCut.GetPriority() <= currentCuts[0].GetPriority()) || currentCuts.Length == 0 ) {
				Array.Resize<InteractArea>(ref currentCuts, currentCuts.Length + 1);
				currentCuts[currentCuts.Length-1] = newCut;
			}else{
				foreach (InteractArea cut in currentCuts) {
					cut.ForceStop();
				}
				Array.Resize<InteractArea>(ref currentCuts, 1);
				currentCuts[0] = newCut;
			}
		}
	}

	/// <summary>
	/// Shifts later entries down, keeping queue order, so the next cutscene becomes the head.
	/// </summary>
	public void RemoveCutscene(InteractArea rmvCut) {
		for (int i=0; i<currentCuts.Length; i++) {
			if (currentCuts[i] == rmvCut) {
				for (int j=i; j<currentCuts.Length-1; j++) {
					currentCuts[j] = currentCuts[j+1];
				}
				Array.Resize<InteractArea>(ref currentCuts, currentCuts.Length - 1);
				break;
			}
		}
	}

	public InteractArea GetCurrentCutscene() {
		if (currentCuts.Length > 0) {
			return currentCuts[0];
		}
		return null;
	}

	/// <summary>
	/// After 4 scaled seconds the last item is forgotten, except during tutorials other than 0 and
	/// 3.
	/// </summary>
	private IEnumerator Shortcut2Item () {
		yield return new WaitForSeconds(4f);
		if (tutorial==TutorialType.NO_TUTORIAL || tutorial==3) {
			lastItemAdded = - 1;
		}
	}
	
	private int lastItemAdded = -1;
	public int LastItem {
		get {
			return lastItemAdded;
		}
		// Each assignment restarts the 4-second reset timer.
		set {
			StopCoroutine("Shortcut2Item");
			lastItemAdded = value;
			StartCoroutine("Shortcut2Item");
		}
	}

	public void ShowSaveImage() {
		if (savingImage != null) {
			StartCoroutine(ShowSaveCoro());
		}else{
			Debug.LogWarning("El icono de guardado no esta en el levelattributes de este nivel");
		}
	}

	private IEnumerator ShowSaveCoro() {
		savingImage.SetActive(true);
		yield return new WaitForSeconds(2f);
		savingImage.SetActive(false);
	}
	
	/// <summary>
	/// Falls back to a scene search and caches the result.
	/// </summary>
	public static LevelEnemies GetLevelEnemies() {
		if (Instance == null) {
			Instance = FindObjectOfType(typeof(LevelEnemies)) as LevelEnemies;
		}
		return Instance;
	}

	/// <summary>
	/// Checks colliders from last to first, so later entries win where floors overlap. floorNames
	/// runs parallel to floorColliders.
	/// </summary>
	public string GetMapFloorName() {
		for (int i=floorColliders.Length-1; i>=0; i--) {
			if (floorColliders[i].IsInside()) {
				return floorNames[i];
			}
		}
		return null;
	}

	public void UpdateMinimap() {
		StopCoroutine("UpdateMinimapSoon");
		StartCoroutine("UpdateMinimapSoon");
	}

	/// <summary>
	/// Waits 0.5 scaled seconds. floorMinimaps is offset by one against floorColliders: index 0 is
	/// used when the player is inside no floor, and index i+1 for collider i.
	/// </summary>
	private IEnumerator UpdateMinimapSoon() {
		yield return new WaitForSeconds(0.5f);
		if (floorMinimaps.Length > 0) {
			bool foundFloor = false;
			for (int i=floorColliders.Length-1; i>=0; i--) {
				if (floorColliders[i].IsInside() && !foundFloor) {
					foundFloor = true;
					floorMinimaps[i+1].SetActive(true);
					break;
				}
			}
			if (!foundFloor) {
				floorMinimaps[0].SetActive(true);
			}
		}
	}

	public void LoadRandomScreen() {
		LoadScreenFromList(GetAvailableScreens());
	}

	/// <summary>
	/// An empty list, or an empty chosen name, loads the screen named "black".
	/// </summary>
	public void LoadScreenFromList (List<string> availableScreens) {
		string seleScreen = (availableScreens.Count > 0) ? availableScreens[UnityEngine.Random.Range(0, availableScreens.Count)] : string.Empty;
		LoadingScreen(string.IsNullOrEmpty(seleScreen) ? "black" : seleScreen);
	}

	public List<string> GetAvailableScreens() {
		List<string> availableScreens = new List<string>();
	    for (int i=0; i<loadingScreens.Length; i++) {
			if (isLoadingSwitch(i)) {
				availableScreens.Add(loadingScreens[i]);
			}
		}
		return availableScreens;
	}

	/// <summary>
	/// Loads the screen from Resources, parents it beside the GUI camera, then shuts down the rest
	/// of the GUI.
	/// </summary>
	public void LoadingScreen(string screenName) {
		loadingScreen = (GameObject) Instantiate(Resources.Load("LoadingScreens/"+screenName));
		loadingScreen.transform.parent = baseCamera.parent;
		loadingScreen.transform.localPosition = Vector3.zero;
		loadingScreen.SetActive(true);
		ShutdownGui();
	}

	/// <summary>
	/// A duration of zero or less applies the colour at once. Otherwise it starts a blend from the
	/// current sky colour.
	/// </summary>
	public void SetAmbientSkyColor (Color newColor, float duration) {
		ambientSkyStart = Time.time;
		newAmbientSky = newColor;
		prevAmbientSky = RenderSettings.ambientSkyColor;
		if (duration > 0) {		
			StartCoroutine(AmbientSkyCoro (duration));
		}else{
			RenderSettings.ambientSkyColor = newColor;
		}
	}

	private IEnumerator AmbientSkyCoro (float duration) {
		Color initColor = prevAmbientSky;
		do {
			yield return 0;
			// A newer call that stores a different start colour makes this coroutine stop touching
			// the sky and exit.
			if (initColor == prevAmbientSky) {
				RenderSettings.ambientSkyColor = Color.Lerp (prevAmbientSky, newAmbientSky, (Time.time-ambientSkyStart)/duration);
			}
		}while (Time.time < ambientSkyStart + duration && initColor == prevAmbientSky);
	}

	/// <summary>
	/// An index beyond loadingSwitchs, or a PS_NULL entry, allows the screen.
	/// </summary>
	private bool isLoadingSwitch(int index) {
		if (loadingSwitchs.Length <= index || loadingSwitchs[index] == E_PSwitchs.PS_NULL) {
			return true;
		}
		//Si la operación está a GREATER_THAN
		if (loadingSwitchValueOperations[index] == SwitchValue.GreaterThan) {
			return pData.Switchs.GreaterThan(loadingSwitchs[index], loadingSwitchValues[index]);
		} else if (loadingSwitchValueOperations[index] == SwitchValue.LesserOrEqual) {
			// LesserOrEqual is evaluated with the LesserThan check as written.
			return pData.Switchs.LesserThan(loadingSwitchs[index], loadingSwitchValues[index]);
		} else if (loadingSwitchValueOperations[index] == SwitchValue.Equal) {
			return pData.Switchs.EqualValue(loadingSwitchs[index], loadingSwitchValues[index]);
		} else {
			// Any other operation passes when the switch value differs from the stored one.
			return !pData.Switchs.EqualValue(loadingSwitchs[index], loadingSwitchValues[index]);
		}
	}

	/// <summary>
	/// Removing only clears the stored object when it is the one passed, so a stale removal cannot
	/// drop a newer sticky.
	/// </summary>
	public void SetSticky(Kame newSticky, bool add) {
		if (add && newSticky != currSticky) {
			currSticky = newSticky;
		}else if (!add && currSticky != null && currSticky == newSticky) {
			currSticky = null;
		}
	}

	public Kame GetSticky() {
		return currSticky;
	}

	public bool InvertedCam {
		get {
			return cam.InvertedCamera;
		}
	}

	/// <summary>
	/// Experience popups appear only after the named switch is active, in new game plus, or when
	/// the slot is -1.
	/// </summary>
	public void ShowExp(float exp) {
		if (pData.Switchs.IsActive(E_PSwitchs.ENTER_THE_ARCANE) || pData.IsNewGamePlus || pData.Slot==-1) {
			txtMgr.GetExperience(exp);
		}
	}

	public void UpdateZone() {
	}

	public void LevelUp() {
		txtMgr.unasignedPoints.SetActive(true);
		txtMgr.levelUp.SetActive(true);
		StartCoroutine(TurnOffLvlUp());
	}

	private IEnumerator TurnOffLvlUp() {
		yield return new WaitForSeconds(3f);
		txtMgr.levelUp.SetActive(false);
	}

	/// <summary>
	/// Characters receive CanTransform after the flag changes. The ergo is skipped in the DLC,
	/// where it is not spawned.
	/// </summary>
	public void BlockTransformation() {
		transformationAllowed = false;
		if (!pData.IsDlc) {
			GetErgo().SendMessage("CanTransform", SendMessageOptions.DontRequireReceiver);
		}
		GetBearer().SendMessage("CanTransform", SendMessageOptions.DontRequireReceiver);
	}

	public void RestoreTransformation() {
		transformationAllowed = true;
		if (!pData.IsDlc) {
			GetErgo().SendMessage("CanTransform", SendMessageOptions.DontRequireReceiver);
		}
		GetBearer().SendMessage("CanTransform", SendMessageOptions.DontRequireReceiver);
	}

	public bool CanTransform() {
		return transformationAllowed;
	}

	/// <summary>
	/// The DLC redirects to its own menu scene; otherwise goMainMenu's configured nextLevel is
	/// used.
	/// </summary>
	public void GoToMainMenu() {
		if (pData.IsDlc) {
			goMainMenu.nextLevel = "MENU_DLC";
		}
		goMainMenu.ForceEnter();
	}

	public float GetComboMult() {
		return barMgr.GetComboMult();
	}

	/// <summary>
	/// Debug output of each enemy's viewport position, using the same centre point as pad
	/// targeting.
	/// </summary>
	public void GetEnemyPos() {
		foreach (EnemyAttributes en in lstCommon) {
			Debug.Log(en.gameObject +" in "+cam.GetCamera().WorldToViewportPoint(en.transform.position+en.GetCenter()));
		}
	}

	public void ReloadDeadMessengers() {
		pData.ReloadDeadMessengers();
	}
}
