/*
 * Tests of the options screen and of the key and pad bindings, on the title scene as it
 * holds them: the PersistentData object, the main camera, the music, the texts, the menu's
 * LevelEnemies, the UI camera and the options panel run by UIIntergate, whose controls call its
 * setters through their onChange lists, with the controls menu of key and pad rows.
 */
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

/// <summary>Builds the title scene for the options tests.</summary>
public abstract class OptionsScene : GameTest
{
	protected PersistentData pData;
	protected UIIntergate ui;
	protected LevelEnemies level;
	/// <summary>
	/// The controls menu and the difficulty confirmation panel, both built inactive; tests switch
	/// the controls menu on to wake its rows and check the confirmation panel's activeSelf.
	/// </summary>
	protected GameObject controls, confirmation;
	/// <summary>
	/// The order of these names sets the order of the key rows, the pad rows and the entries of
	/// keysInfo, and it lines up by index with origKeys and padWin: jump gets Space and "0", and
	/// map gets M and "-Axis7".
	/// </summary>
	static readonly string[] commands = { "jump", "attack", "inventory", "map" };

	/// <summary>A child object holding the given components; under an inactive parent they wait to wake.</summary>
	protected static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		// The parent is set before any component is added, so under an inactive parent the new
		// components wait to run Awake until the whole hierarchy is switched on.
		go.transform.parent = parent.transform;
		foreach (Type t in components)
			go.AddComponent(t);
		return go;
	}

	protected static T Child<T>(GameObject parent, string name) where T : Component
	{
		// GetComponent finds the component that Child has just added, because the new object holds
		// nothing else of type T.
		return Child(parent, name, typeof(T)).GetComponent<T>();
	}

	protected static UIPopupList Popup(GameObject parent, string name, params string[] items)
	{
		UIPopupList list = Child<UIPopupList>(parent, name);
		// The choices go in right after the list is made. Resolution and Quality are made with
		// none; the start fills them, as ResolutionAndQualityApplyFromTheirLists checks.
		list.items.AddRange(items);
		return list;
	}

	/// <summary>A row of the controls menu: the command's name and the key or pad input shown for it.</summary>
	static GameObject MakeRow(GameObject panel, string command, bool pad)
	{
		// Pad rows get a " pad" suffix so their names differ from the key rows. Both kinds carry
		// UISetKey with the command as keyName, which Row uses to find them.
		GameObject row = Child(panel, command + (pad ? " pad" : ""), typeof(UISetKey));
		row.GetComponent<UISetKey>().keyName = command;
		if (pad)
			row.AddComponent<TestPadKeys>().keyName = command;
		// Label reads a row through GetUILabel(row, false), and the tests expect that label to
		// show the bound input (for example "Space"), not the command name put here.
		Child<UILabel>(row, "KeyName").text = command;
		Child<UILabel>(row, "KeyCode");
		return row;
	}

	/// <summary>The player presses a key: the engine passes it to OnGUI as a key event and to Input.</summary>
	protected static void Type(KeyCode key)
	{
		// Event.current is set to a KeyDown so the next OnGUI sees the key. Input.SetKey holds the
		// same key for the readers that poll Input.
		Event.current = new Event(EventType.KeyDown) { keyCode = key };
		Input.SetKey(key, true);
		Frames(1);
		// Setting Event.current back to a Repaint stops later frames from seeing the key press
		// again, and the key is released for one more frame.
		Event.current = new Event(EventType.Repaint);
		Input.SetKey(key, false);
		Frames(1);
	}

	/// <summary>The player moves the focus to an object of the menu and presses the submit key on it.</summary>
	protected static void Click(GameObject go)
	{
		// Setting the hovered object first makes the submit key act on that row and not on
		// whatever had the focus before.
		UICamera.hoveredObject = go;
		Press(KeyCode.Return);
	}

	protected GameObject Row(string command, bool pad)
	{
		// Array.Find gives null when no row in the chosen array has that keyName.
		return Array.Find(pad ? ui.padKeys : ui.keys, r => r.GetComponent<UISetKey>().keyName == command);
	}

	protected string Label(string command, bool pad)
	{
		return ui.GetUILabel(Row(command, pad), false).text;
	}

	/// <summary>Starts the game: the objects of the title scene wake, PersistentData first; a build may offer only some languages.</summary>
	protected void StartGame(params string[] exclusiveLanguages)
	{
		// The player's splash screen shows before the scene loads.
		Seconds(1.5f);
		// Camera and music sit outside the inactive root, so they exist before the scene objects
		// wake. Camera.main finds the camera by the MainCamera tag.
		GameObject cam = Make("Main Camera", typeof(Camera), typeof(PostProcessingBehaviour));
		cam.tag = "MainCamera";
		// A fresh profile gives the antialiasing setting a model to write to, which the settings
		// test reads back.
		cam.GetComponent<PostProcessingBehaviour>().profile = new PostProcessingProfile();
		Make("Music", typeof(AudioSource), typeof(MusicHandler));

		GameObject root = new GameObject("Scene");
		// The root stays inactive while its fields are filled, so no component wakes with a field
		// unset. All of them wake together when the root is switched on.
		root.SetActive(false);
		pData = Child<PersistentData>(root, "PersistentData");
		pData.Switchs = new PersistentSwitchs();
		pData.languageExclusive = exclusiveLanguages;
		// keysInfo holds only the command names. The start fills in their keys and pad inputs from
		// origKeys and padWin by position, which is why the controls menu first shows "Space",
		// "L.Click", "I", "M".
		pData.keysInfo = Array.ConvertAll(commands, c => new KeyCommand { name = c });
		// SphereTable gets one entry for each value of ImproveSkill.
		pData.SphereTable = Array.ConvertAll((ImproveSkill[])Enum.GetValues(typeof(ImproveSkill)), s => new LvlImprove { skill = s });
		level = Child<LevelEnemies>(root, "LevelEnemies");
		level.isMenu = true;
		level.counterFps = Child(root, "Fps");
		level.pauseMenu = Child(root, "PauseMenu");
		level.floorMinimaps = new GameObject[0];
		// The map sits under a "Minimap" object, and the settings test checks that parent's
		// activeSelf after the minimap toggle is turned off.
		level.mapTexture = Child(Child(root, "Minimap"), "Map").transform;
		Child<UICamera>(root, "UI Camera");

		GameObject texts = Child(root, "Texts");
		TextManager tm = texts.AddComponent<TextManager>();
		tm.title = Child<UILabel>(Child(Child(texts, "Talk"), "Panel"), "Title");
		tm.talkBackground = Child<UISprite>(Child(Child(texts, "Background"), "Panel"), "Sprite");
		tm.souls = Child<UILabel>(texts, "Souls");

		GameObject options = Child(root, "Options");
		ui = options.AddComponent<UIIntergate>();
		ui.musicScroll = Child<UIScrollBar>(options, "Music");
		ui.musicPercent = Child<UILabel>(options, "MusicPercent");
		ui.sfxScroll = Child<UIScrollBar>(options, "Sfx");
		ui.sfxPercent = Child<UILabel>(options, "SfxPercent");
		ui.voicesScroll = Child<UIScrollBar>(options, "Voices");
		ui.voicesPercent = Child<UILabel>(options, "VoicesPercent");
		ui.mouseScroll = Child<UIScrollBar>(options, "Mouse");
		ui.mousePercent = Child<UILabel>(options, "MousePercent");
		ui.resList = Popup(options, "Resolution");
		ui.qualityList = Popup(options, "Quality");
		ui.framerate = Popup(options, "FrameRate", "Default", "60", "60 fixed");
		ui.vSync = Popup(options, "VSync", "Off", "On", "Half");
		ui.blur = Popup(options, "Blur", "Off", "Low", "High");
		ui.antialiasing = Popup(options, "Antialiasing", "None", "Low", "High");
		ui.language = Popup(options, "Language", "English", "Español", "Français", "Italiano", "中文", "繁體中文", "日本語", "한국어");
		ui.dificulty = Popup(options, "Difficulty", "Easy", "Medium", "Hard");
		// The difficulty test reads this collider and this button color: the collider becomes a
		// trigger while Easy is being confirmed, and after confirming both the collider and the
		// list are disabled and the color turns grey.
		ui.dificulty.gameObject.AddComponent<BoxCollider>();
		ui.dificultColor = ui.dificulty.gameObject.AddComponent<UIButtonColor>();
		// The confirmation panel starts hidden and shows only when Easy is chosen. Its Yes and No
		// sprites and labels are handed to UIIntergate next.
		confirmation = Child(options, "Confirmation");
		confirmation.SetActive(false);
		ui.confirmationDificulty = confirmation;
		ui.dificultyConfirmButtons = new[] { Child<UISprite>(confirmation, "Yes"), Child<UISprite>(confirmation, "No") };
		ui.dificultyConfirmLabels = new[] { Child<UILabel>(confirmation, "YesLabel"), Child<UILabel>(confirmation, "NoLabel") };
		ui.invertY = Child<UIToggle>(options, "InvertY");
		ui.invertX = Child<UIToggle>(options, "InvertX");
		ui.showEnemyDmg = Child<UIToggle>(options, "EnemyDamage");
		ui.showPlayerDmg = Child<UIToggle>(options, "PlayerDamage");
		ui.autoRotateCam = Child<UIToggle>(options, "AutoRotate");
		ui.showMinimap = Child<UIToggle>(options, "Minimap");
		ui.showEnemyLifebars = Child<UIToggle>(options, "Lifebars");
		ui.smoothCamera = Child<UIToggle>(options, "SmoothCamera");
		ui.blackBarText = Child<UILabel>(options, "BlackBar");
		ui.menuBts = new UIButtonKeys[0];

		// The controls menu stays off until a binding test opens it, so its rows and
		// SetKeysWithPData wake only then, with the scene already running.
		controls = Child(options, "Controls", typeof(MenuBack), typeof(SetKeysWithPData));
		controls.SetActive(false);
		// MenuBack gets empty popup and animation arrays and a back button, so the fields it reads
		// are set.
		controls.GetComponent<MenuBack>().disablePopups = new UIPopupList[0];
		controls.GetComponent<MenuBack>().animBlocker = new ActiveAnimation[0];
		controls.GetComponent<MenuBack>().backButton = Child(options, "Back");
		ui.keys = Array.ConvertAll(commands, c => MakeRow(controls, c, false));
		// Key rows and pad rows are kept in separate arrays, in command order; Row chooses between
		// them by the pad flag.
		ui.padKeys = Array.ConvertAll(commands, c => MakeRow(controls, c, true));
		ui.keyNames = commands;
		ui.origKeys = new[] { KeyCode.Space, KeyCode.Mouse0, KeyCode.I, KeyCode.M };
		ui.padWin = new[] { "0", "2", "6", "-Axis7" };
		// The lists tell their value whenever it is set, also while UIIntergate loads them (it silences
		// the difficulty list then); the scroll bars and toggles only tell the player's changes.
		EventDelegate.Add(ui.resList.onChange, ui.SetResolution);
		EventDelegate.Add(ui.qualityList.onChange, ui.SetQuality);
		EventDelegate.Add(ui.framerate.onChange, ui.SetFramerate);
		EventDelegate.Add(ui.vSync.onChange, ui.SetVSync);
		EventDelegate.Add(ui.blur.onChange, ui.SetBlur);
		EventDelegate.Add(ui.antialiasing.onChange, ui.SetAntialiasing);
		EventDelegate.Add(ui.language.onChange, ui.SetLanguage);
		EventDelegate.Add(ui.dificulty.onChange, ui.SelectDificult);
		// The list handlers are attached before this line, so the values loaded while the scene
		// wakes already run through the list setters. The scroll bars and toggles are attached
		// after the objects are awake.
		root.SetActive(true);

		EventDelegate.Add(ui.musicScroll.onChange, ui.StoreMusic);
		EventDelegate.Add(ui.sfxScroll.onChange, ui.StoreSfx);
		EventDelegate.Add(ui.voicesScroll.onChange, ui.StoreVoices);
		EventDelegate.Add(ui.mouseScroll.onChange, ui.SetSensibility);
		EventDelegate.Add(ui.invertY.onChange, ui.StorePadUse);
		EventDelegate.Add(ui.invertX.onChange, ui.StorePadUse);
		EventDelegate.Add(ui.showEnemyDmg.onChange, ui.ShowEnemyDamage);
		EventDelegate.Add(ui.showPlayerDmg.onChange, ui.ShowPlayerDamage);
		EventDelegate.Add(ui.autoRotateCam.onChange, ui.AutoRotateCamera);
		EventDelegate.Add(ui.showMinimap.onChange, ui.ShowMinimap);
		EventDelegate.Add(ui.showEnemyLifebars.onChange, ui.ShowEnemyLifebars);
		EventDelegate.Add(ui.smoothCamera.onChange, ui.SmoothCamera);
		// The title screen shows for a while before the player reaches the options.
		Seconds(1.5f);
	}
}

public class OptionsSettingsTests : OptionsScene
{
	/// <summary>
	/// Changes the options with the controls, checks that each reaches the engine, GameConfig or
	/// PersistentData, then starts the game again and checks both the applied values and the
	/// controls.
	/// </summary>
	[Fact]
	public void ChangedOptionsApplySaveAndComeBackAfterARestart()
	{
		StartGame();
		// Turning the minimap on first means the check below proves the toggle turned it off,
		// rather than finding it already off.
		level.ShowMinimap(true);
		// A PlaySound source made after the start still follows the sfx volume: after the scroll
		// moves to 0.3, its volume is checked to equal 0.3.
		AudioSource sound = Make("Sound", typeof(AudioSource), typeof(PlaySound)).GetComponent<AudioSource>();
		ui.musicScroll.value = 0.8f;
		ui.sfxScroll.value = 0.3f;
		ui.voicesScroll.value = 0.2f;
		ui.mouseScroll.value = 0.9f;
		Seconds(2f);
		ui.vSync.value = "Off";
		ui.framerate.value = "60";
		ui.blur.value = "High";
		ui.antialiasing.value = "Low";
		ui.invertX.value = true;
		ui.invertY.value = true;
		ui.showEnemyDmg.value = false;
		ui.showPlayerDmg.value = false;
		ui.autoRotateCam.value = false;
		ui.showEnemyLifebars.value = false;
		ui.smoothCamera.value = false;
		ui.showMinimap.value = false;
		ui.language.value = "Français";
		Seconds(2f);

		Assert.Equal(0.8f, GameConfig.Instance.MusicVolume);
		// The last argument compares to three decimal places, so 0.8 set as an AudioSource volume
		// still passes.
		Assert.Equal(0.8f, GameObject.Find("Music").GetComponent<AudioSource>().volume, 3);
		// The percent label shows the scroll value times a hundred: 0.8 gives "80%".
		Assert.Equal("80%", ui.musicPercent.text);
		Assert.Equal(0.3f, NGUITools.soundVolume);
		Assert.Equal(0.3f, sound.volume, 3);
		Assert.Equal(0.2f, GameConfig.Instance.VoiceVolume);
		Assert.Equal("40%", ui.mousePercent.text);
		Assert.Equal(0, QualitySettings.vSyncCount);
		Assert.Equal(60, Application.targetFrameRate);
		// Blur follows its list position: Off, Low, High give 0, 1, 2, so "High" gives 2.
		Assert.Equal(2, pData.GetBlur());
		AntialiasingModel aa = Camera.main.GetComponent<PostProcessingBehaviour>().profile.antialiasing;
		// The "Low" antialiasing setting turns the camera profile's antialiasing on with FXAA.
		Assert.True(aa.enabled && aa.settings.method == AntialiasingModel.Method.Fxaa);
		// An inverted X axis is stored as a factor of -1.
		Assert.Equal(-1f, pData.InvertX);
		Assert.False(GameConfig.Instance.showEnemyDamages || GameConfig.Instance.showPlayerDamages || GameConfig.Instance.autoRotateCam
			|| GameConfig.Instance.showEnemyLifebars || GameConfig.Instance.smoothCamMov || GameConfig.Instance.showMinimap);
		Assert.False(level.mapTexture.parent.gameObject.activeSelf);
		// Picking the "Français" label sets the language code "FRE".
		Assert.Equal("FRE", PersistentData.language);

		Restart();
		StartGame();
		Assert.Equal(0.8f, GameConfig.Instance.MusicVolume);
		Assert.Equal(60, Application.targetFrameRate);
		Assert.Equal(0, QualitySettings.vSyncCount);
		Assert.Equal("FRE", PersistentData.language);
		// After the restart every control shows the value chosen before it, not a default.
		Assert.Equal(new object[] { 0.8f, 0.3f, 0.2f, 0.9f, "80%", "Off", "60", "High", "Low", "Français" },
			new object[] { ui.musicScroll.value, ui.sfxScroll.value, ui.voicesScroll.value, ui.mouseScroll.value, ui.musicPercent.text,
				ui.vSync.value, ui.framerate.value, ui.blur.value, ui.antialiasing.value, ui.language.value });
		Assert.All(new[] { ui.invertX, ui.invertY }, t => Assert.True(t.value));
		Assert.All(new[] { ui.showEnemyDmg, ui.showPlayerDmg, ui.autoRotateCam, ui.showEnemyLifebars, ui.smoothCamera, ui.showMinimap }, t => Assert.False(t.value));
	}

	[Fact]
	public void AnExclusiveLanguageListKeepsEachLabelWithItsLanguage()
	{
		StartGame("FRE", "ENG");
		// With exclusive languages, the list holds only their labels, in the order the codes were
		// given: "FRE", "ENG" give Français, then English.
		Assert.Equal(new[] { "Français", "English" }, ui.language.items);
		ui.language.value = "English";
		// Choosing a label must give that same label's code, so "English" gives "ENG" even though
		// it is now the second entry.
		Assert.Equal("ENG", PersistentData.language);
	}

	[Fact]
	public void AStartWithoutChangesComesBackWithTheDefaults()
	{
		StartGame();
		// The config saved by the first start is compared with the one after a restart, so a start
		// that changes nothing also writes nothing different.
		string config = PlayerPrefs.GetString("config");
		Restart();
		StartGame();
		Assert.Equal(config, PlayerPrefs.GetString("config"));
		// The defaults are the first entry of each list.
		Assert.Equal(new[] { "None", "Off", "Default" }, new[] { ui.antialiasing.value, ui.vSync.value, ui.framerate.value });
	}

	[Fact]
	public void GraphicMenuShowsTheFrameRateAndVSyncInForce()
	{
		StartGame();
		GameObject graphics = Child(ui.gameObject, "Graphics");
		// The graphics menu is built inactive so it wakes only after the frame rate and vsync are
		// set. On waking it must show the values in force, "60" and "Off".
		graphics.SetActive(false);
		GraphicMenu menu = graphics.AddComponent<GraphicMenu>();
		// This menu's frame rate list differs from the options one, so the value it shows is "60"
		// from its own items.
		menu.frameRateList = Popup(graphics, "FrameRate", "30", "60");
		menu.vSyncList = Popup(graphics, "VSync", "Off", "On", "Half");
		ui.framerate.value = "60";
		ui.vSync.value = "Off";

		graphics.SetActive(true);
		Assert.Equal("60", menu.frameRateList.value);
		Assert.Equal("Off", menu.vSyncList.value);
	}

	[Fact]
	public void ResolutionAndQualityApplyFromTheirLists()
	{
		StartGame();
		Assert.Equal(new[] { "1280x720", "1366x768", "1600x900", "1920x1080" }, ui.resList.items);
		// On start the resolution list holds four sizes and selects the current screen size,
		// written as width "x" height.
		Assert.Equal(Screen.width + "x" + Screen.height, ui.resList.value);
		Assert.Equal(QualitySettings.names[QualitySettings.GetQualityLevel()], ui.qualityList.value);

		ui.resList.value = "1280x720";
		ui.qualityList.value = QualitySettings.names[0];
		Assert.Equal(1280, Screen.width);
		Assert.Equal(720, Screen.height);
		Assert.Equal(0, QualitySettings.GetQualityLevel());
		// The level's shadow distance goes with the quality: its own plus the quality's share.
		Assert.Equal(level.levelShadowDistance + level.shadowDistanceQualities[0], QualitySettings.shadowDistance);

		// Names that are no resolution or quality keep the ones in force.
		ui.SetResolutionValue("window");
		// Neither name is in its list, so the checks below find the earlier 1280 width and quality
		// level 0 unchanged.
		ui.SetQualitySetting("Ultra");
		Assert.Equal(1280, Screen.width);
		Assert.Equal(0, QualitySettings.GetQualityLevel());
	}

	[Theory]
	[InlineData("FrameRate", "144")]
	[InlineData("VSync", "Double")]
	[InlineData("Blur", "Ultra")]
	[InlineData("Antialiasing", "Ultra")]
	public void AValueOutOfTheListKeepsTheCurrentOne(string list, string value)
	{
		StartGame();
		ui.framerate.value = "60";
		ui.vSync.value = "Off";
		ui.blur.value = "Low";
		ui.antialiasing.value = "High";
		// The config is read after the valid values are set, so the checks compare against those
		// values.
		string config = PlayerPrefs.GetString("config");

		// Transform.Find looks the list up by its object name; the theory names match the names
		// Popup gave the lists.
		ui.transform.Find(list).GetComponent<UIPopupList>().value = value;
		Assert.Equal(config, PlayerPrefs.GetString("config"));
		// The expected values are those set above: "60" gives a target of 60, "Off" gives vsync 0,
		// blur "Low" gives 1, and antialiasing stays "High".
		Assert.Equal(new object[] { 60, 0, 1, "High" }, new object[] { Application.targetFrameRate, QualitySettings.vSyncCount, pData.GetBlur(), pData.GetAntialiasing() });
	}

	[Fact]
	public void EasyDifficultyIsAskedAndOnceConfirmedLocksTheList()
	{
		StartGame();
		// The difficulty starts at Medium.
		Assert.Equal("Medium", ui.dificulty.value);
		BoxCollider listCollider = ui.dificulty.GetComponent<BoxCollider>();

		ui.dificulty.value = "Easy";
		Assert.True(confirmation.activeSelf);
		Assert.True(listCollider.isTrigger);
		// SendMessage calls DifCancel, by name, on the components of the options object, as the No
		// button would.
		ui.SendMessage("DifCancel");
		Assert.False(confirmation.activeSelf);
		Assert.False(listCollider.isTrigger);
		// Cancelling puts the list back to Medium and keeps the stored level at MEDIUM.
		Assert.Equal("Medium", ui.dificulty.value);
		Assert.Equal(E_DLevel.MEDIUM, pData.getDificultyLevel());

		ui.dificulty.value = "Easy";
		// Confirming stores EASY and locks the choice: the list and its collider are disabled and
		// the default color turns grey.
		ui.SendMessage("DifConfirm");
		Assert.Equal(E_DLevel.EASY, pData.getDificultyLevel());
		Assert.False(confirmation.activeSelf);
		Assert.False(listCollider.enabled || ui.dificulty.enabled);
		Assert.Equal(Color.grey, ui.dificultColor.defaultColor);
	}

	[Fact]
	public void LanguageSelectionListsTheKnownLanguagesAndSwitches()
	{
		// Registers the two languages the selection list is expected to offer.
		Localization.Set("English", null);
		Localization.Set("Français", null);
		Localization.language = "English";
		GameObject go = new GameObject("Languages");
		// The object starts inactive so LanguageSelection wakes after the list already holds
		// "Old". The assert shows that entry replaced, not kept beside the new ones.
		go.SetActive(false);
		UIPopupList list = go.AddComponent<UIPopupList>();
		list.items.Add("Old");
		go.AddComponent<LanguageSelection>();
		go.SetActive(true);
		// One frame lets the started components run before the items are checked.
		Frames(1);
		Assert.Equal(new[] { "English", "Français" }, list.items);
		Assert.Equal("English", list.value);

		// Choosing an item switches Localization's language.
		list.value = "Français";
		Assert.Equal("Français", Localization.language);
	}
}

public class OptionsBindingTests : OptionsScene
{
	[Fact]
	public void AReboundKeyDrivesItsCommandAndSurvivesARestart()
	{
		StartGame();
		controls.SetActive(true);
		// Each label shows the name of the input bound to its command; Mouse0 is shown as
		// "L.Click".
		Assert.Equal(new[] { "Space", "L.Click", "I", "M" }, Array.ConvertAll(ui.keys, k => ui.GetUILabel(k, false).text));

		// Clicking a row starts listening for a new key and shows the prompt in the black bar.
		Click(Row("jump", false));
		Assert.Equal("Press the new button to assign, or Esc to cancel.", ui.blackBarText.text);
		// After the key is bound, its name shows in the row and the black bar is emptied.
		Type(KeyCode.F);
		Assert.Equal("F", Label("jump", false));
		Assert.Equal("", ui.blackBarText.text);
		Input.SetKey(KeyCode.F, true);
		// With F held, jump counts as pressed in the DOWN style; with Space held, jump no longer
		// counts.
		Assert.True(pData.GetKey("jump", PressStyle.DOWN));
		Input.SetKey(KeyCode.F, false);
		Input.SetKey(KeyCode.Space, true);
		Assert.False(pData.GetKey("jump"));
		Input.SetKey(KeyCode.Space, false);

		// A key bound elsewhere is taken off that other command.
		Frames(30);
		Click(Row("attack", false));
		Type(KeyCode.I);
		Assert.Equal("I", Label("attack", false));
		Assert.Equal("", Label("inventory", false));
		Assert.Equal(KeyCode.None, pData.GetKeyInfo("inventory").primaryKey);

		Restart();
		StartGame();
		Assert.Equal(KeyCode.F, pData.GetKeyInfo("jump").primaryKey);
		Assert.Equal(KeyCode.I, pData.GetKeyInfo("attack").primaryKey);
		Assert.Equal(KeyCode.None, pData.GetKeyInfo("inventory").primaryKey);
		controls.SetActive(true);
		// Unlike a pad input, a key left as None stays empty after the restart: the inventory row
		// shows "".
		Assert.Equal(new[] { "F", "I", "", "M" }, Array.ConvertAll(ui.keys, k => ui.GetUILabel(k, false).text));
	}

	[Fact]
	public void AReboundPadInputDrivesItsCommandAndSurvivesARestart()
	{
		StartGame();
		controls.SetActive(true);
		// The pad defaults from padWin show as names: "0" as pad_abutton and "-Axis7" as pad_down.
		Assert.Equal(new[] { "pad_abutton", "pad_xbutton", "pad_select", "pad_down" }, Array.ConvertAll(ui.padKeys, k => ui.GetUILabel(k, false).text));

		Click(Row("jump", true));
		// The button is held two frames and then released, and a few frames pass, so the binding
		// completes before the label is read.
		Input.SetButton("3", true);
		Frames(2);
		Input.SetButton("3", false);
		Frames(3);
		Assert.Equal("pad_ybutton", Label("jump", true));
		// TestPadKeys.started is false again once a pad input has been taken.
		Assert.False(TestPadKeys.started);
		Input.SetButton("3", true);
		Assert.True(pData.GetPadKey("jump", PressStyle.DOWN));
		Input.SetButton("3", false);
		Input.SetButton("0", true);
		// Button "0", the old default, no longer drives jump.
		Assert.False(pData.GetKey("jump"));
		Input.SetButton("0", false);

		// The pad's down direction, pushed part way and then fully, is taken off the map.
		Click(Row("attack", true));
		// The axis is pushed half way for a frame, then fully. The binding ends up on the negative
		// direction, shown as pad_down, as the asserts below check.
		Input.SetAxis("Axis7", -0.5f);
		Frames(1);
		Input.SetAxis("Axis7", -1f);
		Frames(3);
		Input.SetAxis("Axis7", 0f);
		Assert.Equal("pad_down", Label("attack", true));
		// map held "-Axis7" by default, so it loses it to attack and its row empties.
		Assert.Equal("", Label("map", true));

		Restart();
		StartGame();
		// The bindings come back as raw pad strings: "3" for jump and "-Axis7" for attack.
		Assert.Equal("3", pData.GetKeyInfo("jump").padKey);
		Assert.Equal("-Axis7", pData.GetKeyInfo("attack").padKey);
		// A command left without a pad input gets its defaults back at the start.
		Assert.Equal("-Axis7", pData.GetKeyInfo("map").padKey);
		// A bound axis acts like a button. At -1, the first DOWN query is true and a second one at
		// the same value is false. The plain query stays true while the axis is held, and at 0 the
		// UP query is true.
		Input.SetAxis("Axis7", -1f);
		Assert.True(pData.GetKey("attack", PressStyle.DOWN));
		Assert.False(pData.GetKey("attack", PressStyle.DOWN));
		Assert.True(pData.GetKey("attack"));
		Input.SetAxis("Axis7", 0f);
		Assert.True(pData.GetKey("attack", PressStyle.UP));
	}

	[Fact]
	public void APadDirectionPushedUpIsTakenAsWell()
	{
		StartGame();
		controls.SetActive(true);
		// Rebinding attack, whose default is "2", to the positive direction of the same axis.
		Click(Row("attack", true));
		Input.SetAxis("Axis7", 0.5f);
		Frames(1);
		Input.SetAxis("Axis7", 1f);
		Frames(3);
		Input.SetAxis("Axis7", 0f);
		Frames(3);
		Assert.Equal("pad_up", Label("attack", true));
		// The positive direction is stored as "+Axis7" and shown as pad_up.
		Assert.Equal("+Axis7", pData.GetKeyInfo("attack").padKey);
		Assert.False(TestPadKeys.started);
	}

	[Fact]
	public void EscapeOrStartCancelsARebind()
	{
		StartGame();
		controls.SetActive(true);
		Click(Row("jump", false));
		// Escape ends the key rebind with nothing changed: jump keeps Space, and
		// UICamera.blockControl is false again.
		Type(KeyCode.Escape);
		Assert.Equal("Space", Label("jump", false));
		Assert.Equal(KeyCode.Space, pData.GetKeyInfo("jump").primaryKey);
		Assert.False(UICamera.blockControl);
		Assert.True(UISetKey.started > 0f);

		Click(Row("jump", true));
		// Pad button "7", held and then released, also ends the pad rebind without a change: jump
		// keeps "0" and the black bar is emptied.
		Input.SetButton("7", true);
		Frames(2);
		Input.SetButton("7", false);
		Frames(3);
		Assert.Equal("pad_abutton", Label("jump", true));
		Assert.Equal("0", pData.GetKeyInfo("jump").padKey);
		Assert.False(TestPadKeys.started);
		Assert.Equal("", ui.blackBarText.text);
	}

	[Theory]
	[InlineData("LeftShift", "L.Shift")]
	[InlineData("RightControl", "R.Control")]
	[InlineData("UpArrow", "Up")]
	[InlineData("Mouse1", "R.Click")]
	[InlineData("None", "")]
	public void KeyNamesGoToTheMenuAndBack(string key, string shown)
	{
		// Key names go both ways. GetKeyName gives the menu text and convertToUnityKey gives the
		// same KeyCode name back: "LeftShift" gives "L.Shift" and back, and "None" matches the
		// empty string.
		Assert.Equal(shown, UIIntergate.GetKeyName(key));
		Assert.Equal(key, UIIntergate.convertToUnityKey(shown));
	}

	[Theory]
	[InlineData("0", "pad_abutton")]
	[InlineData("12", "Button 12")]
	[InlineData("+Axis3", "pad_ltrigger")]
	[InlineData("-Axis7", "pad_down")]
	[InlineData("+Axis4", "Positive Axis 4")]
	[InlineData("=Axis2", "Axis 2")]
	public void PadNamesGoToTheMenuAndBack(string pad, string shown)
	{
		// Known pad inputs get pad_ names, while others get plain text such as "Button 12" or
		// "Positive Axis 4". "=Axis2" is shown as "Axis 2", and each text converts back to the
		// same pad string.
		Assert.Equal(shown, UIIntergate.GetPadName(pad));
		Assert.Equal(pad, UIIntergate.convertToUnityPad(shown));
	}
}
