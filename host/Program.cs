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
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 300;

		GameObject data = Root("PersistentData");
		PersistentData pData = Add<PersistentData>(data);
		pData.SphereTable = Enum.GetValues(typeof(ImproveSkill)).Cast<ImproveSkill>().Select(s => new LvlImprove { skill = s }).ToArray();
		pData.allGear = Enumerable.Range(0, 160).Select(i => new Gear { id = i }).ToArray();

		GameObject cam = Root("Main Camera");
		cam.tag = "MainCamera";
		Add<Camera>(cam);
		Add<AudioListener>(cam);

		GameObject level = Root("Level");
		LevelEnemies lvl = Add<LevelEnemies>(level);
		lvl.isMenu = true;
		lvl.counterFps = Child(level, "Fps");
		lvl.pauseMenu = Child(level, "Pause Menu");
		lvl.pauseMenu.SetActive(false);
		lvl.inventory = "Inventory";
		lvl.dlcInventory = "Inventory DLC";
		ChangeScene mainMenu = Add<ChangeScene>(level);
		mainMenu.nextLevel = "MENU";
		lvl.goMainMenu = mainMenu;

		GameObject menu = Root("UI Root");
		Add<UICamera>(menu);
		UIIntergate ui = Add<UIIntergate>(menu);
		ui.musicScroll = Add<UIScrollBar>(Child(menu, "Music"));
		ui.musicPercent = Label(menu, "Music %");
		ui.sfxScroll = Add<UIScrollBar>(Child(menu, "Sfx"));
		ui.sfxPercent = Label(menu, "Sfx %");
		ui.voicesScroll = Add<UIScrollBar>(Child(menu, "Voices"));
		ui.voicesPercent = Label(menu, "Voices %");
		ui.mouseScroll = Add<UIScrollBar>(Child(menu, "Mouse"));
		ui.mousePercent = Label(menu, "Mouse %");
		ui.resList = Popup(menu, "Resolution");
		ui.qualityList = Popup(menu, "Quality");
		ui.framerate = Popup(menu, "Framerate", "Default", "60");
		ui.vSync = Popup(menu, "VSync", "Off", "On");
		ui.blur = Popup(menu, "Blur", "Off", "Low", "High");
		ui.antialiasing = Popup(menu, "Antialiasing", "None", "Low", "High");
		ui.dificulty = Popup(menu, "Difficulty", "Easy", "Normal", "Hard");
		Add<BoxCollider>(ui.dificulty.gameObject);
		ui.dificultColor = Add<UIButtonColor>(ui.dificulty.gameObject);
		ui.language = Popup(menu, "Language", "English", "Español", "Français", "Italiano", "简体中文", "繁體中文", "日本語", "한국어");
		ui.invertY = Add<UIToggle>(Child(menu, "Invert Y"));
		ui.invertX = Add<UIToggle>(Child(menu, "Invert X"));
		ui.continueText = Label(menu, "Continue");
		ui.slotText = Enumerable.Range(1, 5).Select(i => Label(menu, "Slot " + i)).ToArray();
		ui.mainMenu = Child(menu, "Main Menu");
		ui.bearerSkins = new[] { "bearer prefab" };
		ui.bearerReq = new[] { 0 };
		ui.bearerSkinName = Label(ui.mainMenu, "Bearer Skin");
		ui.bearerImgs = new[] { Add<UITexture>(Child(ui.mainMenu, "Bearer Image")).gameObject };
		ui.ergoSkins = new[] { "ergo prefab" };
		ui.ergoReq = new[] { 0 };
		ui.ergoSkinName = Label(ui.mainMenu, "Ergo Skin");
		ui.ergoImgs = new[] { Add<UITexture>(Child(ui.mainMenu, "Ergo Image")).gameObject };
		ui.namelessSkins = new[] { "Nameless Player" };
		ui.namelessReq = new[] { 0 };
		ui.namelessSkinName = Label(ui.mainMenu, "Nameless Skin");
		ui.namelessImgs = new[] { Add<UITexture>(Child(ui.mainMenu, "Nameless Image")).gameObject };
		string[] buttons = { "Continue", "New Game", "Load Game", "Tutorial", "Options", "Quit" };
		ui.menuBts = buttons.Select(b => Add<UIButtonKeys>(Child(ui.mainMenu, b + " Button"))).ToArray();
		foreach (UIButtonKeys bt in ui.menuBts)
			Add<BoxCollider>(bt.gameObject);
		Add<QuitGame>(ui.menuBts[5].gameObject);

		ChangeScene newGame = Add<ChangeScene>(Child(menu, "New Game Scene"));
		newGame.nextLevel = "ciudad inicial prueba";
		newGame.checkPoint = "INICIO";
		ui.newFade = Fade(menu, "New Game Fade", Start(menu, "New Game", newGame, false, false));
		ui.continueFade = Fade(menu, "Continue Fade", Start(menu, "Continue", Add<ChangeScene>(Child(menu, "Continue Scene")), true, false));
		Start(menu, "Tutorial", null, false, true);

		GameObject selector = Child(menu, "Game Selector");
		SwitchGameSelector games = Add<SwitchGameSelector>(selector);
		games.baseMenu = Add<ChangeScene>(Child(selector, "Base Menu"));
		games.baseMenu.nextLevel = "MENU";
		games.dlcMenu = Add<ChangeScene>(Child(selector, "Expansion Menu"));
		games.dlcMenu.nextLevel = "MENU_DLC";
		games.warning = Child(selector, "Warning");
		games.warning.SetActive(false);
		games.baseSelection = Add<UIButtonKeys>(Child(selector, "Base Game"));
		games.namelessSelection = Add<UIButtonKeys>(Child(selector, "Expansion"));
		games.anims = new[] { Add<UIPlayAnimation>(games.baseSelection.gameObject), Add<UIPlayAnimation>(games.namelessSelection.gameObject) };
		games.confirm = Label(games.warning, "Confirm");
		games.cancel = Label(games.warning, "Cancel");
		games.hoverConfirm = Add<UISprite>(Child(games.warning, "Confirm Hover"));
		games.hoverCancel = Add<UISprite>(Child(games.warning, "Cancel Hover"));

		// The scene is loaded: its objects wake, PersistentData first.
		foreach (GameObject root in new[] { data, cam, level, menu })
			root.SetActive(true);

		Debug.Log("Title screen loaded; running " + frames + " frames.");
		EngineLoop.Run(frames);
		Debug.Log("Ran " + Time.frameCount + " frames" + (Application.loadedLevelName != "" ? ", level \"" + Application.loadedLevelName + "\" loaded." : "."));
		if (ui != null)
			Debug.Log("Title menu: continue " + (ui.menuBts[0].GetComponent<Collider>().enabled ? "available (last slot " + pData.lastSlot + ")" : "unavailable (no save)")
				+ ", music " + ui.musicPercent.text + ", effects " + ui.sfxPercent.text + ", mouse " + ui.mousePercent.text + ", language " + PersistentData.language + ".");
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
		return Add<UILabel>(Child(parent, name));
	}

	static UIPopupList Popup(GameObject parent, string name, params string[] items)
	{
		UIPopupList popup = Add<UIPopupList>(Child(parent, name));
		popup.items.AddRange(items);
		return popup;
	}

	static StartGame Start(GameObject parent, string name, ChangeScene scene, bool isContinue, bool isTutorial)
	{
		StartGame start = Add<StartGame>(Child(parent, name));
		start.newGameScene = scene;
		start.isContinue = isContinue;
		start.isTutorial = isTutorial;
		return start;
	}

	static UIFade Fade(GameObject parent, string name, StartGame target)
	{
		UIFade fade = Add<UIFade>(Child(parent, name));
		fade.target = target.gameObject;
		return fade;
	}

	// Adds a component with the values the engine's serializer gives the fields it keeps when the
	// scene does not set them: empty strings, arrays and lists, and new [Serializable] objects.
	static T Add<T>(GameObject go) where T : Component
	{
		T c = go.AddComponent<T>();
		for (Type t = typeof(T); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.GetValue(c) != null || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
					continue;
				Type ft = f.FieldType;
				if (ft == typeof(string))
					f.SetValue(c, "");
				else if (ft.IsArray)
					f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
				else if (typeof(IList).IsAssignableFrom(ft) || ft.IsDefined(typeof(SerializableAttribute), false) && !ft.IsAbstract && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
					f.SetValue(c, Activator.CreateInstance(ft));
			}
		return c;
	}
}
