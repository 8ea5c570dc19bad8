/*
 * Stand-in of the Unity player's start. The player loads the game's first scene, the title screen,
 * and drives its objects' messages; this program does that part and no more. It builds what that
 * scene holds (the PersistentData object, the main camera, the menu's level object and the title
 * menu: UIIntergate with its NGUI controls, the StartGame buttons for new game, continue and
 * tutorial, and the SwitchGameSelector), the inspector fields set as the scene would, then runs the
 * stand-in engine's frame loop until Application.Quit or the number of frames given on the command
 * line (300 by default). Debug output goes to the console. Settings and save slots are kept by
 * PlayerPrefs under the folder GAME_DATA names (./data when unset), so a later run reads them.
 */
using System;
using System.Linq;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 300;

		GameObject data = Root("PersistentData");
		PersistentData pData = data.AddComponent<PersistentData>();
		pData.SphereTable = Enum.GetValues(typeof(ImproveSkill)).Cast<ImproveSkill>().Select(s => new LvlImprove { skill = s }).ToArray();
		pData.allGear = Enumerable.Range(0, 160).Select(i => new Gear { id = i }).ToArray();

		GameObject cam = Root("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<AudioListener>();

		GameObject level = Root("Level");
		LevelEnemies lvl = level.AddComponent<LevelEnemies>();
		lvl.isMenu = true;
		lvl.counterFps = Child(level, "Fps");
		lvl.pauseMenu = Child(level, "Pause Menu");
		lvl.pauseMenu.SetActive(false);
		lvl.inventory = "Inventory";
		lvl.dlcInventory = "Inventory DLC";
		ChangeScene mainMenu = level.AddComponent<ChangeScene>();
		mainMenu.nextLevel = "MENU";
		lvl.goMainMenu = mainMenu;

		GameObject menu = Root("UI Root");
		menu.AddComponent<UICamera>();
		UIIntergate ui = menu.AddComponent<UIIntergate>();
		ui.musicScroll = Child(menu, "Music").AddComponent<UIScrollBar>();
		ui.musicPercent = Label(menu, "Music %");
		ui.sfxScroll = Child(menu, "Sfx").AddComponent<UIScrollBar>();
		ui.sfxPercent = Label(menu, "Sfx %");
		ui.voicesScroll = Child(menu, "Voices").AddComponent<UIScrollBar>();
		ui.voicesPercent = Label(menu, "Voices %");
		ui.mouseScroll = Child(menu, "Mouse").AddComponent<UIScrollBar>();
		ui.mousePercent = Label(menu, "Mouse %");
		ui.resList = Popup(menu, "Resolution");
		ui.qualityList = Popup(menu, "Quality");
		ui.framerate = Popup(menu, "Framerate", "Default", "60");
		ui.vSync = Popup(menu, "VSync", "Off", "On");
		ui.blur = Popup(menu, "Blur", "Off", "Low", "High");
		ui.antialiasing = Popup(menu, "Antialiasing", "None", "Low", "High");
		ui.dificulty = Popup(menu, "Difficulty", "Easy", "Normal", "Hard");
		ui.dificulty.gameObject.AddComponent<BoxCollider>();
		ui.dificultColor = ui.dificulty.gameObject.AddComponent<UIButtonColor>();
		ui.language = Popup(menu, "Language", "English", "Español", "Français", "Italiano", "简体中文", "繁體中文", "日本語", "한국어");
		ui.invertY = Child(menu, "Invert Y").AddComponent<UIToggle>();
		ui.invertX = Child(menu, "Invert X").AddComponent<UIToggle>();
		ui.continueText = Label(menu, "Continue");
		ui.slotText = Enumerable.Range(1, 5).Select(i => Label(menu, "Slot " + i)).ToArray();
		ui.mainMenu = Child(menu, "Main Menu");
		ui.bearerSkins = new[] { "bearer prefab" };
		ui.bearerReq = new[] { 0 };
		ui.bearerSkinName = Label(ui.mainMenu, "Bearer Skin");
		ui.bearerImgs = new[] { Child(ui.mainMenu, "Bearer Image").AddComponent<UITexture>().gameObject };
		ui.ergoSkins = new[] { "ergo prefab" };
		ui.ergoReq = new[] { 0 };
		ui.ergoSkinName = Label(ui.mainMenu, "Ergo Skin");
		ui.ergoImgs = new[] { Child(ui.mainMenu, "Ergo Image").AddComponent<UITexture>().gameObject };
		ui.namelessSkins = new[] { "Nameless Player" };
		ui.namelessReq = new[] { 0 };
		ui.namelessSkinName = Label(ui.mainMenu, "Nameless Skin");
		ui.namelessImgs = new[] { Child(ui.mainMenu, "Nameless Image").AddComponent<UITexture>().gameObject };
		string[] buttons = { "Continue", "New Game", "Load Game", "Tutorial", "Options", "Quit" };
		ui.menuBts = buttons.Select(b => Child(ui.mainMenu, b + " Button").AddComponent<UIButtonKeys>()).ToArray();
		foreach (UIButtonKeys bt in ui.menuBts)
			bt.gameObject.AddComponent<BoxCollider>();
		ui.menuBts[5].gameObject.AddComponent<QuitGame>();

		ChangeScene newGame = Child(menu, "New Game Scene").AddComponent<ChangeScene>();
		newGame.nextLevel = "ciudad inicial prueba";
		newGame.checkPoint = "INICIO";
		ui.newFade = Fade(menu, "New Game Fade", Start(menu, "New Game", newGame, false, false));
		ui.continueFade = Fade(menu, "Continue Fade", Start(menu, "Continue", Child(menu, "Continue Scene").AddComponent<ChangeScene>(), true, false));
		Start(menu, "Tutorial", null, false, true);

		GameObject selector = Child(menu, "Game Selector");
		SwitchGameSelector games = selector.AddComponent<SwitchGameSelector>();
		games.baseMenu = Child(selector, "Base Menu").AddComponent<ChangeScene>();
		games.baseMenu.nextLevel = "MENU";
		games.dlcMenu = Child(selector, "Expansion Menu").AddComponent<ChangeScene>();
		games.dlcMenu.nextLevel = "MENU_DLC";
		games.warning = Child(selector, "Warning");
		games.warning.SetActive(false);
		games.baseSelection = Child(selector, "Base Game").AddComponent<UIButtonKeys>();
		games.namelessSelection = Child(selector, "Expansion").AddComponent<UIButtonKeys>();
		games.anims = new[] { games.baseSelection.gameObject.AddComponent<UIPlayAnimation>(), games.namelessSelection.gameObject.AddComponent<UIPlayAnimation>() };
		games.confirm = Label(games.warning, "Confirm");
		games.cancel = Label(games.warning, "Cancel");
		games.hoverConfirm = Child(games.warning, "Confirm Hover").AddComponent<UISprite>();
		games.hoverCancel = Child(games.warning, "Cancel Hover").AddComponent<UISprite>();

		// The scene is loaded: its objects wake, the main camera first, as it is in place when Unity wakes a
		// scene's scripts (PersistentData's Awake restores the antialiasing on it), then PersistentData.
		foreach (GameObject root in new[] { cam, data, level, menu })
			root.SetActive(true);

		Debug.Log("Title screen loaded; running " + frames + " frames.");
		EngineLoop.Run(frames);
		Debug.Log("Ran " + Time.frameCount + " frames" + (Application.loadedLevelName != "" ? ", level \"" + Application.loadedLevelName + "\" loaded." : "."));
		if (ui != null)
			Debug.Log("Title menu: continue " + (ui.menuBts[0].GetComponent<Collider>().enabled ? "available (last slot " + pData.lastSlot + ")" : "unavailable (no save)")
				+ ", music " + ui.musicPercent.text + ", effects " + ui.sfxPercent.text + ", mouse " + ui.mousePercent.text + ", language " + PersistentData.language + ", antialiasing " + ui.antialiasing.value + ".");
		return 0;
	}

	static GameObject Root(string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	static UILabel Label(GameObject parent, string name)
	{
		return Child(parent, name).AddComponent<UILabel>();
	}

	static UIPopupList Popup(GameObject parent, string name, params string[] items)
	{
		UIPopupList popup = Child(parent, name).AddComponent<UIPopupList>();
		popup.items.AddRange(items);
		return popup;
	}

	static StartGame Start(GameObject parent, string name, ChangeScene scene, bool isContinue, bool isTutorial)
	{
		StartGame start = Child(parent, name).AddComponent<StartGame>();
		start.newGameScene = scene;
		start.isContinue = isContinue;
		start.isTutorial = isTutorial;
		return start;
	}

	static UIFade Fade(GameObject parent, string name, StartGame target)
	{
		UIFade fade = Child(parent, name).AddComponent<UIFade>();
		fade.target = target.gameObject;
		return fade;
	}
}
