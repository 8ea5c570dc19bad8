/*
 * Jobs of the title screen and of starting and leaving play: the title menu's new game, continue
 * and tutorial with the save slots and the base-game/expansion selector; the intro, logos, loading
 * and credits/ending screens; pausing, going back, quitting and returning to the main menu. Each
 * test builds what the scene would hold, wakes it as a scene load does and drives it through the
 * messages the engine and NGUI send.
 */
#pragma warning disable 612, 618
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Builds the objects of the title and level scenes the tests need.</summary>
public abstract class TitleTest : GameTest
{
	/// <summary>A scene object that wakes when Wake activates it, after its fields are set.</summary>
	protected static GameObject Root(string name)
	{
		// Starting inactive keeps the Awake and OnEnable of each component added later from
		// running until Wake activates the object, so a test can set every field first.
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// The child is created active, but it stays inactive in the hierarchy while its parent is
	/// inactive, so its components wake together with the root.
	/// </summary>
	protected static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>Whether Application.Quit was called: the frame loop then runs no more frames.</summary>
	protected static bool QuitReached()
	{
		int frame = Time.frameCount;
		// If play is still running, Run(1) advances frameCount by one and the method returns
		// false; otherwise the count stays the same. Either way, a caller that gets false has also
		// moved play on by one frame.
		EngineLoop.Run(1);
		return Time.frameCount == frame;
	}

	/// <summary>
	/// Roots are activated in argument order, and each one's components wake during its SetActive
	/// call. TitleScreen, for example, passes the level before the menu, so the level's Awake runs
	/// first.
	/// </summary>
	protected static void Wake(params GameObject[] roots)
	{
		foreach (GameObject root in roots)
			root.SetActive(true);
	}

	/// <summary>
	/// Gives each unset field of the component that holds a GameObject, a Transform or an engine
	/// or NGUI component a child object of its own (with that component), as its prefab would.
	/// </summary>
	protected static T Wired<T>(T c) where T : Component
	{
		// The walk starts at T, not at c's runtime type, and stops at MonoBehaviour, so T must
		// derive from MonoBehaviour. DeclaredOnly makes each class in the chain contribute only
		// its own public fields, once.
		for (Type t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
			{
				Type ft = f.FieldType;
				// A field is skipped when it already holds a live object (the UnityEngine.Object
				// comparison also treats destroyed objects as null). It is also skipped when it is
				// neither a GameObject nor a Component from the assembly that defines GameObject.
				// A Transform field is wired; a field whose component type comes from another
				// assembly is left alone.
				if (f.GetValue(c) as UnityEngine.Object != null || ft != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(ft) || ft.Assembly != typeof(GameObject).Assembly))
					continue;
				GameObject child = Child(c.gameObject, f.Name);
				// The child is named after the field. A GameObject always carries a Transform, so
				// a Transform field gets the child's existing one instead of an added component.
				f.SetValue(c, ft == typeof(GameObject) ? child : ft == typeof(Transform) ? child.transform : (object)child.AddComponent(ft));
			}
		return c;
	}

	protected static T Add<T>(GameObject parent, string name) where T : Component
	{
		return Child(parent, name).AddComponent<T>();
	}

	/// <summary>The PersistentData object, awake, with a sphere for every skill and a gear table.</summary>
	protected static PersistentData Data()
	{
		GameObject go = Root("PersistentData");
		PersistentData pData = go.AddComponent<PersistentData>();
		// One LvlImprove is made per ImproveSkill value with only its skill set, so FindSphere can
		// find any skill (see the NLauncher check in the expansion test).
		pData.SphereTable = Enum.GetValues(typeof(ImproveSkill)).Cast<ImproveSkill>().Select(s => new LvlImprove { skill = s }).ToArray();
		// The 160 entries have ids 0 to 159, so each id matches its index and tests can use
		// allGear[n] directly.
		pData.allGear = Enumerable.Range(0, 160).Select(i => new Gear { id = i }).ToArray();
		// Woken only after both tables are set, so PersistentData's Awake already sees them.
		Wake(go);
		return pData;
	}

	/// <summary>A menu scene's level object (isMenu), not yet awake, with its main-menu exit.</summary>
	protected static LevelEnemies MenuLevel()
	{
		GameObject go = Root("Level");
		LevelEnemies lvl = go.AddComponent<LevelEnemies>();
		lvl.isMenu = true;
		lvl.counterFps = Child(go, "Fps");
		lvl.pauseMenu = Child(go, "Pause Menu");
		// The pause menu starts hidden.
		lvl.pauseMenu.SetActive(false);
		lvl.inventory = "Inventory";
		lvl.dlcInventory = "Inventory DLC";
		lvl.goMainMenu = Add<ChangeScene>(go, "Main Menu");
		lvl.goMainMenu.nextLevel = "MENU";
		return lvl;
	}

	/// <summary>
	/// A playable level of the base game, not yet awake, with its HUD, texts and music, the two
	/// characters and the camera (whose movement scripts stay disabled: nothing here moves them).
	/// Its main-menu exit goes to "MENU" without a fade.
	/// </summary>
	protected static GameObject[] PlayLevel()
	{
		// The four roots are returned as camera, music, GUI and level. Tests use index 3 for the
		// level, and Wake activates them in this order.
		GameObject cam = Root("Main Camera");
		// The MainCamera tag lets Camera.main find this camera.
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<MouseCamera>().enabled = false;
		GameObject music = Root("Music");
		music.AddComponent<AudioSource>();
		music.AddComponent<MusicHandler>();
		GameObject gui = Root("GUI");
		// Wired gives every unset engine-typed field of BarManager its own child object.
		BarManager bars = Wired(Add<BarManager>(gui, "Bars"));
		bars.comboTiers = new[] { 0 };
		TextManager texts = Wired(Add<TextManager>(gui, "Texts"));
		GameObject models = Child(gui, "Models Camera");
		// The conversation model pools go under a separate "Models Camera" child of the GUI.
		texts.leftModels = Add<ConversationModelsPool>(models, "Left Models");
		texts.rightModels = Add<ConversationModelsPool>(models, "Right Models");
		GameObject go = Root("Level");
		LevelEnemies level = go.AddComponent<LevelEnemies>();
		level.counterFps = Child(gui, "Fps");
		level.playerBar = Child(gui, "Player Bar");
		level.bossBar = Child(gui, "Boss Bar");
		level.baseCamera = Child(gui, "GUI Camera").transform;
		level.hideLevelTitle = true;
		level.pauseMenu = Child(go, "Pause Menu");
		level.pauseMenu.SetActive(false);
		// Exit names the object "To MENU" and leaves its checkpoint empty. Turning off the fade
		// lets the pause test see the menu load after one frame.
		level.goMainMenu = Exit(go, "MENU");
		level.goMainMenu.fade = false;
		// Only the first character is marked as the bearer.
		level.specialBearerGob = Player(go, "Bearer", true);
		level.specialErgoGob = Player(go, "Ergo", false);
		return new[] { cam, music, gui, go };
	}

	static GameObject Player(GameObject parent, string name, bool bearer)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<PlayerAttributes>().isTheBearer = bearer;
		// The movement and animation scripts are disabled, so the characters stay where they are
		// created.
		go.AddComponent<PlayerBehaviour>().enabled = false;
		go.AddComponent<PlayerAnimationController>().enabled = false;
		Add<Light>(go, "ClosedZone Light");
		return go;
	}

	/// <summary>
	/// checkPoint defaults to the empty string for exits that do not name an entry point.
	/// </summary>
	protected static ChangeScene Exit(GameObject parent, string level, string checkPoint = "")
	{
		ChangeScene exit = Add<ChangeScene>(parent, "To " + level);
		exit.nextLevel = level;
		exit.checkPoint = checkPoint;
		return exit;
	}

	/// <summary>The title menu, not yet awake: UIIntergate with its controls and five slot labels,
	/// the menu buttons, and the new-game and continue fades ending on their StartGame.</summary>
	protected static UIIntergate Menu(GameObject root)
	{
		UIIntergate ui = root.AddComponent<UIIntergate>();
		ui.musicScroll = Add<UIScrollBar>(root, "Music");
		ui.musicPercent = Add<UILabel>(root, "Music %");
		ui.sfxScroll = Add<UIScrollBar>(root, "Sfx");
		ui.sfxPercent = Add<UILabel>(root, "Sfx %");
		ui.mouseScroll = Add<UIScrollBar>(root, "Mouse");
		ui.mousePercent = Add<UILabel>(root, "Mouse %");
		ui.resList = Add<UIPopupList>(root, "Resolution");
		ui.qualityList = Add<UIPopupList>(root, "Quality");
		ui.framerate = Popup(root, "Framerate", "Default", "60");
		ui.vSync = Popup(root, "VSync", "Off", "On");
		ui.antialiasing = Popup(root, "Antialiasing", "None", "Low", "High");
		ui.dificulty = Popup(root, "Difficulty", "Easy", "Normal", "Hard");
		// The difficulty popup gets a collider, with the UIButtonColor on the same object.
		ui.dificulty.gameObject.AddComponent<BoxCollider>();
		ui.dificultColor = ui.dificulty.gameObject.AddComponent<UIButtonColor>();
		ui.language = Popup(root, "Language", "English", "Spanish", "French");
		ui.invertY = Add<UIToggle>(root, "Invert Y");
		ui.invertX = Add<UIToggle>(root, "Invert X");
		ui.continueText = Add<UILabel>(root, "Continue Text");
		// Index 0 is slot 1, and so on up to index 4 for slot 5.
		ui.slotText = Enumerable.Range(1, 5).Select(i => Add<UILabel>(root, "Slot " + i)).ToArray();
		// The button order is fixed: index 0 is Continue and index 2 is Load Game, which the
		// collider checks in the tests depend on. Each button gets a collider so those checks can
		// read its enabled state.
		ui.menuBts = new[] { "Continue", "New Game", "Load Game" }.Select(b => Add<UIButtonKeys>(root, b)).ToArray();
		foreach (UIButtonKeys bt in ui.menuBts)
			bt.gameObject.AddComponent<BoxCollider>();
		// New game runs the fade, then a StartGame with isContinue false, then an exit to the
		// first level at checkpoint "INICIO". That checkpoint is the entryPoint the new-game test
		// expects.
		ui.newFade = Fade(root, "New Game Fade", Start(root, "New Game", Exit(root, "ciudad inicial prueba", "INICIO"), false));
		// The continue exit's nextLevel is left unset. The continue tests still expect the saved
		// slot's level to be entered.
		ui.continueFade = Fade(root, "Continue Fade", Start(root, "Continue", Add<ChangeScene>(root, "Continue Scene"), true));
		return ui;
	}

	protected static UIPopupList Popup(GameObject parent, string name, params string[] items)
	{
		UIPopupList popup = Add<UIPopupList>(parent, name);
		// Items are appended, so the popup lists exactly the given names in order.
		popup.items.AddRange(items);
		return popup;
	}

	protected static StartGame Start(GameObject parent, string name, ChangeScene scene, bool isContinue)
	{
		StartGame start = Add<StartGame>(parent, name);
		start.newGameScene = scene;
		start.isContinue = isContinue;
		return start;
	}

	static UIFade Fade(GameObject parent, string name, StartGame target)
	{
		UIFade fade = Add<UIFade>(parent, name);
		// The fade targets the StartGame's object. The expansion test follows this link back to
		// change which level a new game enters.
		fade.target = target.gameObject;
		return fade;
	}
}

public class TitleMenuTests : TitleTest
{
	UIIntergate TitleScreen()
	{
		LevelEnemies level = MenuLevel();
		GameObject menu = Root("UI Root");
		UIIntergate ui = Menu(menu);
		// The level wakes before the menu, and one frame then runs before the test drives the
		// menu.
		Wake(level.gameObject, menu);
		Frames(1);
		return ui;
	}

	[Fact]
	public void NewGameInAPickedSlotResetsTheDataAndEntersTheFirstLevel()
	{
		PersistentData pData = Data();
		// The experience is set before the menu exists, so the reset to 0 checked below comes from
		// starting the new game in slot 2.
		pData.totalExp = 5000;
		UIIntergate ui = TitleScreen();

		ui.NewGame();
		ui.SetSlot2();
		Seconds(2f);

		Assert.Equal("ciudad inicial prueba", Application.loadedLevelName);
		Assert.Equal(2, pData.Slot);
		Assert.Equal(0, pData.totalExp);
		Assert.Equal("INICIO", pData.entryPoint);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ContinueLoadsTheLastSavedSlotOfTheRunBeforeAndEntersItsLevel(bool expansion)
	{
		// The first instance saves slot 3 with 1234 experience at checkpoint "PUERTA". The
		// instance created after Restart must read that save back.
		PersistentData pData = Data();
		pData.IsDlc = expansion;
		pData.Slot = 3;
		pData.totalExp = 1234;
		pData.SetCheckPoint("cementerio", "PUERTA", false, false, true);
		Restart();
		pData = Data();
		// The fresh instance gets the same IsDlc, so the menu looks among the saves of the game
		// that was saved.
		pData.IsDlc = expansion;
		UIIntergate ui = TitleScreen();
		// With a save present, the Continue button's collider is enabled. Compare this with the
		// test that has no save.
		Assert.True(ui.menuBts[0].GetComponent<Collider>().enabled);

		ui.ContinueGame();
		Seconds(2f);

		Assert.Equal("cementerio", Application.loadedLevelName);
		Assert.Equal(3, pData.Slot);
		Assert.Equal(1234, pData.totalExp);
		Assert.Equal("PUERTA", pData.entryPoint);
	}

	[Fact]
	public void ContinueWithoutASaveOnlyListsTheEmptySlots()
	{
		PersistentData pData = Data();
		UIIntergate ui = TitleScreen();
		// With no save, both Continue (index 0) and Load Game (index 2) are disabled.
		Assert.False(ui.menuBts[0].GetComponent<Collider>().enabled);
		Assert.False(ui.menuBts[2].GetComponent<Collider>().enabled);

		ui.ContinueGame();
		Seconds(2f);

		// Nothing loads, and Slot keeps -1, so every listed slot shows as empty ("- ").
		Assert.Equal("", Application.loadedLevelName);
		Assert.Equal(-1, pData.Slot);
		Assert.All(ui.slotText, label => Assert.StartsWith("- ", label.text));
	}

	[Fact]
	public void TutorialLoadsTheTutorialLevel()
	{
		PersistentData pData = Data();
		pData.currLevel = "MENU";
		GameObject menu = Root("UI Root");
		// A tutorial StartGame needs no scene of its own. It is triggered by the NGUI OnSelect
		// message, and the load happens within one frame.
		StartGame tutorial = Start(menu, "Tutorial", null, false);
		tutorial.isTutorial = true;
		Wake(menu);
		Frames(1);

		tutorial.gameObject.SendMessage("OnSelect");
		Frames(1);

		Assert.Equal("TUTORIAL EN ELLO", Application.loadedLevelName);
	}

	[Fact]
	public void LoadGameListsTheSlotsOfTheChosenGameAndAnEmptyOneStartsANewGame()
	{
		PersistentData pData = Data();
		// The save is made in the expansion (IsDlc true), slot 1.
		pData.IsDlc = true;
		pData.Slot = 1;
		pData.SetCheckPoint("NAMELESS BOSQUE", "INICIO", false, false, true);
		Restart();
		pData = Data();
		UIIntergate ui = TitleScreen();

		// After Restart the new instance is not set to the expansion, so its slots all list as
		// empty. Once IsDlc is set, a second LoadGame shows slot 1 with the translated level name
		// and slot 2 still empty.
		ui.LoadGame();
		Assert.All(ui.slotText, label => Assert.StartsWith("- ", label.text));
		pData.IsDlc = true;
		ui.LoadGame();
		Assert.Contains(TextManager.Translate("nameless bosque"), ui.slotText[0].text);
		Assert.StartsWith("- ", ui.slotText[1].text);

		// Picking an empty slot starts a new game in it.
		ui.SetSlot2();
		Seconds(2f);
		Assert.Equal("ciudad inicial prueba", Application.loadedLevelName);
		Assert.Equal(2, pData.Slot);
	}

	[Fact]
	public void ALoginWithAnUnlistedNameIsRefusedAndTheTenthRefusalQuits()
	{
		Data();
		LevelEnemies level = MenuLevel();
		GameObject menu = Root("UI Root");
		UIIntergate ui = Menu(menu);
		ui.login = Child(menu, "Login");
		ui.selectMenu = Child(menu, "Select Menu");
		ui.username = Add<UIInput>(ui.login, "Name");
		Wake(level.gameObject, menu);
		// The name set below appears on no list, so each TryLogin (a method reached by name
		// through SendMessage) is refused.
		ui.NewGameLogin();
		ui.username.value = "nobody";

		// Nine refusals keep the login panel open and the select menu hidden, and play goes on.
		// The tenth refusal ends play.
		for (int i = 0; i < 9; i++)
			ui.SendMessage("TryLogin");
		Assert.True(ui.login.activeSelf);
		Assert.False(ui.selectMenu.activeSelf);
		Assert.False(QuitReached());
		ui.SendMessage("TryLogin");
		Assert.True(QuitReached());
	}

	[Fact]
	public void ANewGamePlusSavedAfterTheEndingIsContinuedPlusFromTheFirstLevel()
	{
		PersistentData pData = Data();
		pData.Slot = 1;
		// Item 64 is set up as a held key item. After the new-game-plus save, its amount is
		// expected to drop to 0.
		pData.allGear[64].keyItem = true;
		pData.allGear[64].amount = 1;
		pData.Switchs.Active(E_PSwitchs.ENDING_TRUE);
		GameObject go = Root("Save Menu");
		SaveGameMenu save = go.AddComponent<SaveGameMenu>();
		save.slotText = Enumerable.Range(1, 5).Select(i => Add<UILabel>(go, "Slot " + i)).ToArray();
		save.slotUsedMark = Enumerable.Range(1, 5).Select(i => Add<UISlicedSprite>(go, "Mark " + i)).ToArray();
		save.btColliders = save.slotText.Select(l => (Collider)l.gameObject.AddComponent<BoxCollider>()).ToArray();
		save.parentObj = go;
		save.newGamePlus = true;
		save.afterSave = Exit(go, "MENU");
		Wake(go);
		// Right after waking, the used-slot mark of slot 1 (index 0) shows, with pData.Slot at 1.
		Assert.True(save.slotUsedMark[0].enabled);

		// slotText[3] is slot 4. This is the Slot that Continue reports after Restart.
		save.SaveGame(save.slotText[3].gameObject);
		Seconds(1.1f);
		Assert.Equal("MENU", Application.loadedLevelName);
		Assert.Equal(0, pData.allGear[64].amount);
		// After the save, the slot buttons' colliders are disabled, and about one second later the
		// afterSave exit loads the menu.
		Assert.False(save.btColliders[0].enabled);

		Restart();
		pData = Data();
		UIIntergate ui = TitleScreen();
		// The Continue label ends with "+" for a new-game-plus save. Continuing then starts the
		// first level with IsNewGamePlus set and the ENDING_TRUE switch cleared.
		Assert.EndsWith("+", ui.continueText.text);
		ui.ContinueGame();
		Seconds(2f);
		Assert.Equal("ciudad inicial prueba", Application.loadedLevelName);
		Assert.Equal(4, pData.Slot);
		Assert.True(pData.IsNewGamePlus);
		Assert.False(pData.Switchs.IsActive(E_PSwitchs.ENDING_TRUE));
	}

	SwitchGameSelector Selector()
	{
		GameObject go = Root("Game Selector");
		SwitchGameSelector games = go.AddComponent<SwitchGameSelector>();
		games.baseMenu = Exit(go, "MENU");
		games.dlcMenu = Exit(go, "MENU_DLC");
		games.warning = Child(go, "Warning");
		games.warning.SetActive(false);
		games.namelessSelection = Add<UIButtonKeys>(go, "Expansion");
		// The two animations are listed with the base game first and the expansion second.
		games.anims = new[] { Add<UIPlayAnimation>(go, "Base Anim"), Add<UIPlayAnimation>(go, "Expansion Anim") };
		Wake(go);
		Frames(1);
		return games;
	}

	[Fact]
	public void TheExpansionWarnsUntilTheFirstGameIsCompletedThenStartsItsOwnNewGame()
	{
		PersistentData pData = Data();
		SwitchGameSelector games = Selector();
		// Before the first game is completed, choosing the expansion only shows the warning and
		// loads nothing. WarningConfirm then enters the expansion menu and sets IsDlc.
		games.SendMessage("NamelessSelected");
		Seconds(2f);
		Assert.True(games.warning.activeSelf);
		Assert.Equal("", Application.loadedLevelName);

		games.SendMessage("WarningConfirm");
		Seconds(2f);
		Assert.Equal("MENU_DLC", Application.loadedLevelName);
		Assert.True(pData.IsDlc);

		UIIntergate ui = TitleScreen();
		// The new-game exit is pointed at the expansion's first level through the fade's target
		// StartGame.
		ui.newFade.target.GetComponent<StartGame>().newGameScene.nextLevel = "NAMELESS BOSQUE";
		ui.NewGame();
		ui.SetSlot1();
		Seconds(2f);
		Assert.Equal("NAMELESS BOSQUE", Application.loadedLevelName);
		// A new expansion game is expected to begin with gear 154 first in its list and the
		// NLauncher sphere at level 1.
		Assert.Equal(154, pData.GetGear(true)[0]);
		Assert.Equal(1, pData.FindSphere(ImproveSkill.NLauncher).nivel);
	}

	[Theory]
	[InlineData("BaseSelected", false, "MENU", false)]
	[InlineData("NamelessSelected", true, "MENU_DLC", true)]
	public void TheSelectorEntersTheChosenGamesMenuOnce(string message, bool firstGameCompleted, string menu, bool isDlc)
	{
		PersistentData pData = Data();
		if (firstGameCompleted)
		{
			// The completion survives Restart, so the expansion opens without the warning.
			pData.GameFinished();
			Restart();
			pData = Data();
		}
		SwitchGameSelector games = Selector();
		games.SendMessage(message);
		// The other message is sent right after the first. Only the first choice takes effect: the
		// chosen menu loads, and IsDlc matches it.
		games.SendMessage(message == "BaseSelected" ? "NamelessSelected" : "BaseSelected");
		Seconds(2f);

		Assert.Equal(menu, Application.loadedLevelName);
		Assert.Equal(isDlc, pData.IsDlc);
		Assert.False(games.warning.activeSelf);
	}
}

public class TitleScreensTests : TitleTest
{
	IntroManager Intro()
	{
		GameObject go = Root("Intro");
		IntroManager intro = go.AddComponent<IntroManager>();
		// nextLevel is "DUAL MENU", but the tests expect the MENU or MENU_DLC exit to be taken,
		// depending on IsDlc.
		intro.nextLevel = Exit(go, "DUAL MENU");
		intro.switchNextLevel = Exit(go, "MENU_DLC");
		intro.nodlcSwitchNextLevel = Exit(go, "MENU");
		intro.logoStateNeeded = 2;
		Wake(go);
		return intro;
	}

	[Fact]
	public void TheIntroFadesItsSoundAndEntersTheMenuWhenItEnds()
	{
		PersistentData pData = Data();
		Intro();
		// At 83 seconds nothing has loaded and the volume is partway down. About 2.2 seconds later
		// the base menu loads, and LogoState has become 2.
		Seconds(83f);
		Assert.Equal("", Application.loadedLevelName);
		Assert.InRange(AudioListener.volume, 0.5f, 0.8f);

		Seconds(2.2f);
		Assert.Equal("MENU", Application.loadedLevelName);
		Assert.Equal(2, pData.LogoState);
	}

	[Fact]
	public void EscapeSkipsTheIntroMutedIntoTheExpansionMenu()
	{
		PersistentData pData = Data();
		pData.IsDlc = true;
		Intro();
		Seconds(1f);
		// Escape mutes at once. The expansion menu then loads about a second later.
		Press(KeyCode.Escape);
		Assert.Equal(0f, AudioListener.volume);

		Seconds(1.1f);
		Assert.Equal("MENU_DLC", Application.loadedLevelName);
		Assert.Equal(2, pData.LogoState);
	}

	void Logos()
	{
		GameObject go = Root("Logos");
		go.AddComponent<FirstTimeLogos>().nextLevel = Exit(go, "INTRO");
		Wake(go);
	}

	[Fact]
	public void TheLogosHoldTheFirstLaunchOnlyUntilALogoStateIsSaved()
	{
		PersistentData pData = Data();
		Logos();
		// On a first launch the logos hold for more than 17 seconds and hand over to the intro
		// before 18.6.
		Seconds(17f);
		Assert.Equal("", Application.loadedLevelName);
		Seconds(1.6f);
		Assert.Equal("INTRO", Application.loadedLevelName);

		// Once LogoState 2 is saved, a later launch reaches the intro within 1.1 seconds.
		pData.LogoState = 2;
		pData.SaveGameConfig();
		Restart();
		Data();
		Logos();
		Seconds(1.1f);
		Assert.Equal("INTRO", Application.loadedLevelName);
	}

	[Fact]
	public void LeavingAPlayingLevelDarkensShowsOneOfItsAvailableLoadingScreensAndThenLoads()
	{
		Data();
		GameObject[] scene = PlayLevel();
		LevelEnemies level = scene[3].GetComponent<LevelEnemies>();
		// There are two screens but only one switch condition, which is KAME_SWITCHER greater than
		// 1. The test expects the second screen, "Open", to spawn and "Locked" not to.
		level.loadingScreens = new[] { "Locked", "Open" };
		level.loadingSwitchs = new[] { E_PSwitchs.KAME_SWITCHER };
		level.loadingSwitchValues = new[] { 1 };
		level.loadingSwitchValueOperations = new[] { SwitchValue.GreaterThan };
		ChangeScene exit = Exit(scene[3], "cementerio");
		Wake(scene);
		Frames(2);
		exit.ForceEnter();
		Seconds(0.3f);
		// At 0.3 seconds the GUI colour is partly dark. At 0.6 seconds the loading screen is up
		// and the base camera is off, but the level is not loaded yet. It loads by 1 second.
		Assert.InRange(GUI.color.a, 0.4f, 0.8f);
		Seconds(0.3f);
		Assert.True(level.loadedScreen && GameObject.Find("Open(Clone)") != null && GameObject.Find("Locked(Clone)") == null);
		Assert.False(level.baseCamera.gameObject.activeSelf);
		Assert.Equal("", Application.loadedLevelName);
		Seconds(0.4f);
		Assert.Equal("cementerio", Application.loadedLevelName);
	}

	[Fact]
	public void LoadingBlackSpawnsThePoolsMutedThenLoadsItsLevel()
	{
		Data();
		GameObject go = Root("Loading");
		PathologicalGames.SpawnPool pool = Add<PathologicalGames.SpawnPool>(go, "EffectsPool");
		// The pool gets one prefab pool. After two frames, one child under the pool shows that it
		// was spawned.
		pool._perPrefabPoolOptions.Add(new PathologicalGames.PrefabPool(Resources.Load<GameObject>("Prefabs/Spark").transform));
		LoadingBlack loading = go.AddComponent<LoadingBlack>();
		loading.allPools = new[] { pool };
		loading.nextLevel = "ciudad inicial prueba";
		Wake(go);
		Frames(2);
		// Sound stays muted while the pools spawn, and the volume is back at 1 once the level has
		// loaded.
		Assert.Equal(0f, AudioListener.volume);
		Assert.Equal(1, pool.transform.childCount);

		Seconds(1.1f);
		Assert.Equal("ciudad inicial prueba", Application.loadedLevelName);
		Assert.Equal(1f, AudioListener.volume);
	}

	[Theory]
	[InlineData(false, false, "SAVE")]
	[InlineData(true, true, "FINAL")]
	public void TheCreditsLeaveWhenTheClipEndsOrOnCancel(bool trueEnding, bool cancel, string scene)
	{
		PersistentData pData = Data();
		pData.Switchs.Active(E_PSwitchs.ENDING_TRUE, trueEnding);
		GameObject go = Root("Credits");
		CreditsAnim credits = go.AddComponent<CreditsAnim>();
		credits.creditsAnim = go.AddComponent<Animation>();
		// The clip is 60 seconds long. Without cancel, at 59 seconds nothing has loaded. At 60
		// seconds the clip ends, and 1.1 seconds later the save scene loads.
		credits.creditsAnim.clip = new AnimationClip { name = "Credits", length = 60f };
		credits.saveAfterCredits = Exit(go, "SAVE");
		credits.lastScene = Exit(go, "FINAL");
		Wake(go);
		Seconds(5f);
		if (cancel)
		{
			// Holding button "1" for one frame cancels the credits. With the true ending, the
			// final scene loads instead of the save scene.
			Input.SetButton("1", true);
			Frames(1);
			Input.SetButton("1", false);
		}
		else
		{
			Seconds(54f);
			Assert.Equal("", Application.loadedLevelName);
			Seconds(1f);
		}
		Seconds(1.1f);
		Assert.Equal(scene, Application.loadedLevelName);
	}

	[Theory]
	[InlineData(E_PSwitchs.ENDING_BAD, "BadEnding", "ENDING_BAD", true)]
	[InlineData(E_PSwitchs.ENDING_TRUE, "TrueEnding", "ENDING_TRUE", true)]
	[InlineData(E_PSwitchs.ENDING_EARLY, "SecretEnding1", "ENDING_NAMELESS_START", false)]
	public void TheEndingNamesItsTitleAndRecordsTheCompletedGame(E_PSwitchs ending, string title, string achievement, bool newGamePlusAchievement)
	{
		PersistentData pData = Data();
		// New game plus is set to 1 for every ending. Only the bad and true endings link their
		// exit to the new-game-plus achievement.
		pData.setDificultyLevel(E_DLevel.NEWGAMEPLUS, 1);
		pData.Switchs.Active(ending);
		GameObject go = Root("Ending");
		EndingTexts texts = go.AddComponent<EndingTexts>();
		texts.endingTitle = Add<UILabel>(go, "Title");
		texts.endingSubtitle = Add<UILabel>(go, "Subtitle");
		texts.goals = Add<UILabel>(go, "Goals");
		texts.exit = Exit(go, "MENU");
		texts.gamePlusAchievement = Add<AchievementUnlocker>(go, "Game Plus");
		texts.gamePlusAchievement.achievement = Achievements.NEW_GAME_PLUS;
		Wake(go);

		Assert.Equal(TextManager.Translate(title), texts.endingTitle.text);
		// The ending's own Steam achievement must be both reported and unlocked.
		Assert.True(Steamworks.SteamUserStats.GetAchievement(achievement, out bool got) && got);
		Assert.Equal(newGamePlusAchievement, texts.exit.achievementTriggered == texts.gamePlusAchievement);
		texts.exit.ForceEnter();
		Seconds(1.1f);
		Assert.Equal("MENU", Application.loadedLevelName);

		Restart();
		// The completed game survives Restart.
		Assert.True(Data().FirstGameCompleted);
	}

	[Fact]
	public void FinishingTheExpansionAgainKeepsTheBaseGameCompleted()
	{
		PersistentData pData = Data();
		pData.GameFinished();
		pData.IsDlc = true;
		// The expansion is finished twice after the base game, and the base game's completion must
		// still be set afterwards.
		pData.GameFinished();
		pData.GameFinished();
		Restart();
		Assert.True(Data().FirstGameCompleted);
	}
}

public class TitlePauseTests : TitleTest
{
	[Fact]
	public void EscapePausesTheLevelResumeRestoresItsTimeScaleAndTheMenuButtonLeavesForTheMainMenu()
	{
		PersistentData pData = Data();
		GameObject[] scene = PlayLevel();
		LevelEnemies level = scene[3].GetComponent<LevelEnemies>();
		Add<Continue>(level.pauseMenu, "Resume");
		Add<GoMainMenu>(level.pauseMenu, "Main Menu");
		Wake(scene);
		Frames(2);
		// A non-default scale shows that resuming restores the value from before the pause rather
		// than 1.
		level.SetTimeScale(0.5f);

		Press(KeyCode.Escape);
		// The pause menu that is shown is read from the level's pauseMenuInstance field. The same
		// object is used again after the second Escape.
		GameObject pauseMenu = Get<GameObject>(level, "pauseMenuInstance");
		Assert.Equal(0f, Time.timeScale);
		Assert.True(level.IsPaused && pauseMenu.activeSelf);
		Assert.False(level.playerBar.activeInHierarchy);

		pauseMenu.GetComponentInChildren<Continue>().DestroyWindow();
		Assert.Equal(0.5f, Time.timeScale);
		Assert.False(level.IsPaused || pauseMenu.activeSelf);
		Assert.True(level.playerBar.activeInHierarchy);

		Press(KeyCode.Escape);
		pauseMenu.GetComponentInChildren<GoMainMenu>().SendMessage("OnClick");
		Frames(1);
		Assert.Equal("MENU", Application.loadedLevelName);
		// Leaving for the main menu sets the time scale back to 1 and records "MENU" as the
		// current level.
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal("MENU", pData.currLevel);
	}

	[Fact]
	public void EscapeClosesTheOpenPanelThenTheOpenListAndOnlyThenGoesBackToQuit()
	{
		Data();
		LevelEnemies level = MenuLevel();
		GameObject menu = Root("Main Menu");
		MenuBack back = menu.AddComponent<MenuBack>();
		back.backButton = Child(menu, "Quit");
		back.backButton.AddComponent<QuitGame>();
		back.disablePopups = new[] { Popup(menu, "Language", "English", "Spanish") };
		GameObject buttons = Child(menu, "Buttons");
		GameObject options = Child(menu, "Options");
		options.SetActive(false);
		ExitOnEsc exit = options.AddComponent<ExitOnEsc>();
		exit.back = back;
		exit.enableOnClose = buttons;
		Wake(level.gameObject, menu);
		// The options panel is opened after waking by hiding the buttons and showing the panel.
		// The test waits one second before each Escape.
		buttons.SetActive(false);
		options.SetActive(true);
		Seconds(1f);

		// The first Escape closes the options panel and shows the buttons again. The second closes
		// the open language list. Only the third reaches the back button's QuitGame.
		Press(KeyCode.Escape);
		Assert.True(buttons.activeSelf);
		Assert.False(options.activeSelf);
		Assert.False(QuitReached());

		back.disablePopups[0].SendMessage("OnClick");
		Seconds(1f);
		Press(KeyCode.Escape);
		Assert.False(UIPopupList.isOpen);
		Assert.False(QuitReached());

		Seconds(1f);
		Press(KeyCode.Escape);
		Assert.True(QuitReached());
	}

	[Theory]
	[InlineData(false, "torre", "JEFE", 500)]
	[InlineData(true, "cementerio", "PUERTA", 100)]
	public void TheDeathWindowsContinueReloadsTheLastCheckpointOrTheSavedSlot(bool ignoreBossSave, string scene, string entry, float exp)
	{
		PersistentData pData = Data();
		pData.Slot = 2;
		pData.totalExp = 100;
		// The checkpoint saved here (last argument true) holds cementerio with 100 experience. The
		// later torre checkpoint (last argument false) records 500. The final 900 is never kept.
		pData.SetCheckPoint("cementerio", "PUERTA", false, false, true);
		GameObject[] level = PlayLevel();
		Continue death = Add<Continue>(level[3], "Death Window");
		death.ignoreBossSave = ignoreBossSave;
		Wake(level);
		Frames(2);
		pData.totalExp = 500;
		pData.SetCheckPoint("torre", "JEFE", false, false, false);
		pData.totalExp = 900;

		// Without ignoreBossSave, play resumes at torre/JEFE with 500 experience. With it, play
		// resumes at the saved slot's cementerio/PUERTA with 100.
		death.RestartFromCheckPoint();
		Seconds(1.1f);
		Assert.Equal(scene, Application.loadedLevelName);
		Assert.Equal(entry, pData.entryPoint);
		Assert.Equal(exp, pData.totalExp);
	}
}
