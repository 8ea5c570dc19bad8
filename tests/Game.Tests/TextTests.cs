/*
 * Tests of texts through the text tables, dialogue and cutscenes, the HUD bars and floating
 * numbers, music and sound volumes. TextLevel builds what a level scene holds for these jobs (the
 * persistent data, the main camera, the HUD with its text manager and bar manager, the player and the
 * level) under one inactive root, so that, as when a scene loads, every object exists before any Awake.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Gives the test classes one scene builder for their text, HUD and sound checks.
/// MakePersistentData fills the data object that outlives levels, MakeLevel hangs the camera, the
/// GUI with its TextManager and BarManager, the player, a floor, the music and the level under one
/// inactive root, and Play activates that root and waits 2.5 seconds. The protected fields keep
/// each built piece so a test can change or read it later. Helpers that add objects under root,
/// such as TalkBox, need MakeLevel first and must run before Play for their objects to wake with
/// the rest. Widget puts every widget two levels below its own panel, and Shown reads that panel,
/// so both helpers rely on the same depth.
/// </summary>
public abstract class TextLevel : GameTest
{
	/// <summary>
	/// Set by MakePersistentData; MakeLevel builds it only when it is still null, so a test may
	/// make it first and MakeLevel will reuse it.
	/// </summary>
	protected PersistentData pData;
	/// <summary>
	/// root is the inactive scene parent that Play switches on; guiRoot carries the text and bar
	/// managers and every widget panel.
	/// </summary>
	protected GameObject root, player, guiRoot;
	protected TextManager txt;
	protected BarManager bars;
	protected LevelEnemies level;
	protected MouseCamera cam;
	protected MusicHandler music;

	/// <summary>The persistent data object of the title scene, kept across levels, with its inspector data.</summary>
	protected PersistentData MakePersistentData()
	{
		GameObject go = new GameObject("PersistentData");
		// A component added to an inactive object gets no Awake until the object is activated, so
		// the fields below are in place before PersistentData starts.
		go.SetActive(false);
		pData = go.AddComponent<PersistentData>();
		pData.isDlc = true;
		List<LvlImprove> spheres = new List<LvlImprove>();
		// Adds one entry for every ImproveSkill value, each with link set to its own skill; Fill
		// gives the remaining fields their serialised defaults.
		foreach (ImproveSkill s in Enum.GetValues(typeof(ImproveSkill)))
			spheres.Add(Fill(new LvlImprove { skill = s, link = s }));
		pData.SphereTable = spheres.ToArray();
		pData.keysInfo = new KeyCommand[] { Key("attack", KeyCode.J), Key("jump", KeyCode.Space), Key("dodge", KeyCode.K),
			Key("transformation", KeyCode.LeftShift), Key("inventory", KeyCode.I), Key("nexttarget", KeyCode.Tab), Key("use1", KeyCode.Alpha1) };
		// Activating here runs PersistentData's Awake with the sphere table and key bindings
		// already set.
		go.SetActive(true);
		return pData;
	}

	static KeyCommand Key(string name, KeyCode key)
	{
		return new KeyCommand { name = name, primaryKey = key };
	}

	/// <summary>A level scene: main camera, HUD, player standing on a floor, and the level object. Call Play to load it.</summary>
	protected void MakeLevel()
	{
		// A test that set bindings or gear on an earlier pData keeps them, because it is only
		// created when missing.
		if (pData == null)
			MakePersistentData();
		root = new GameObject("Scene");
		// Everything below is built while root is inactive, so no component wakes before the whole
		// scene exists; Play flips this flag.
		root.SetActive(false);

		GameObject camGo = Under(root, "Main Camera");
		// The MainCamera tag is what lets Camera.main find this object.
		camGo.tag = "MainCamera";
		camGo.AddComponent<Camera>();
		// The dialogue tests add a "pan" clip to this Animation and check it is playing during a
		// PlayCameraOnce action.
		camGo.AddComponent<Animation>();
		cam = camGo.AddComponent<MouseCamera>();

		guiRoot = Under(root, "GUI");
		GameObject guiCam = Under(guiRoot, "GUI Camera");
		txt = guiRoot.AddComponent<TextManager>();
		txt.guiCam = guiCam.AddComponent<Camera>();
		// Each Widget call makes its own panel, inactive unless shown is passed true, so every
		// text starts hidden.
		txt.title = Widget<UILabel>("title");
		txt.titleRight = Widget<UILabel>("titleRight");
		txt.text = Widget<UILabel>("text");
		txt.biggerText = Widget<UILabel>("biggerText");
		txt.fullText = Widget<UILabel>("fullText");
		txt.newFondo = Widget<UITexture>("newFondo");
		txt.fondoText = Widget<UITexture>("fondoText");
		txt.backgroundTexture = Widget<UITexture>("backgroundTexture");
		txt.inferiorCutsceneBar = CutsceneBar("inferior");
		txt.superiorCutsceneBar = CutsceneBar("superior");
		txt.cutsceneFade = Widget<UITexture>("cutsceneFade");
		txt.talkBackground = Widget<UISprite>("talkBackground");
		txt.tutorialText = Widget<UILabel>("tutorialText");
		// nextText, skip and the other plain GameObjects are not wrapped in a panel; tests check
		// them through activeSelf, not Shown.
		txt.nextText = Under(guiRoot, "nextText");
		txt.interactText = Widget<UILabel>("interactText");
		txt.skip = Under(guiRoot, "skip");
		txt.souls = Widget<UILabel>("souls");
		txt.exp = Widget<UILabel>("exp");
		txt.unasignedPoints = Under(guiRoot, "unasignedPoints");
		txt.levelUp = Under(guiRoot, "levelUp");
		txt.optionParent = Under(guiRoot, "options");
		// The option menu gets a MenuBack with a back button and starts inactive; it appears only
		// when a cutscene offers a choice.
		txt.optionBack = txt.optionParent.AddComponent<MenuBack>();
		txt.optionBack.backButton = Under(txt.optionParent, "back");
		txt.optionParent.SetActive(false);
		txt.questionTitle = Widget<UILabel>("questionTitle");
		// Each label sits under its own "Option i" object; the choice test reads that parent's
		// activeSelf to tell whether an option is offered.
		txt.questionLabels = new UILabel[] { Option(txt.optionParent, 0), Option(txt.optionParent, 1), Option(txt.optionParent, 2) };
		txt.decisionParent = Under(guiRoot, "decisions");
		txt.decisionBack = txt.decisionParent.AddComponent<MenuBack>();
		txt.decisionBack.backButton = Under(txt.decisionParent, "back");
		txt.decisionParent.SetActive(false);
		txt.decisionLabels = new UILabel[] { Option(txt.decisionParent, 0), Option(txt.decisionParent, 1) };
		// The left pool hangs three levels under guiRoot and the right pool one level under it.
		txt.leftModels = Under(Under(Under(guiRoot, "models"), "left"), "pool").AddComponent<ConversationModelsPool>();
		txt.rightModels = Under(guiRoot, "right models").AddComponent<ConversationModelsPool>();
		// Built with its panel active, then its own object switched off below; the damage test
		// expects each floating number to share this label's parent.
		txt.dmgNum = Widget<UILabel>("dmgNum", true);
		txt.dmgNum.gameObject.AddComponent<UIFloatingNumber>();
		txt.dmgNum.gameObject.SetActive(false);

		bars = guiRoot.AddComponent<BarManager>();
		// The bars pass shown true, so their panels are active from the first frame.
		bars.hpBar = Widget<UIFilledSprite>("hp", true);
		bars.redHpBar = Widget<UIFilledSprite>("redHp", true);
		bars.ki = Widget<UIFilledSprite>("ki", true);
		bars.redKi = Widget<UIFilledSprite>("redKi", true);
		bars.zeon = Widget<UIFilledSprite>("zeon", true);
		bars.redZeon = Widget<UIFilledSprite>("redZeon", true);
		bars.bearerFace = Under(guiRoot, "bearerFace");
		bars.ergoFace = Under(guiRoot, "ergoFace");
		bars.namelessFace = Under(guiRoot, "namelessFace");
		bars.kiParticlesParent = Under(guiRoot, "kiParticles");
		bars.zeonParticlesParent = Under(guiRoot, "zeonParticles");
		bars.bossPanel = Under(guiRoot, "bossPanel");
		bars.bossHP = Widget<UIFilledSprite>("bossHp", true);
		bars.bossRedHP = Widget<UIFilledSprite>("bossRedHp", true);
		bars.bossGUI = Widget<UISprite>("bossGui", true);
		bars.bossLabel = Widget<UILabel>("bossLabel", true);
		bars.iconGrid = Under(guiRoot, "icons").AddComponent<UIGrid>();
		bars.dizzy = Under(guiRoot, "dizzy");
		bars.comboParent = Under(guiRoot, "combo");
		bars.trueComboParent = Under(guiRoot, "trueCombo");
		bars.comboLabels = new UILabel[] { Widget<UILabel>("comboTier", true), Widget<UILabel>("comboScore", true), Widget<UILabel>("comboMult", true) };
		bars.comboBar = Widget<UISprite>("comboBar", true);
		// These four arrays are read by tier: tier 0 from score 0, tier 1 from 100, tier 2 from
		// 250. In the combo test 80 plus 80 gives 160, tier 1, so the tier label is the
		// translation of comboLevels[1] and the multiplier reads x1.5.
		bars.comboTiers = new int[] { 0, 100, 250 };
		bars.comboDecreaseSpeed = new float[] { 0f, 20f, 40f };
		// Tier names are text codes; tier 0's empty code translates to an empty string, as a
		// Theory row shows.
		bars.comboLevels = new string[] { "", "dlc_TombEncount_5", "dlc_InquFight_4" };
		bars.comboMults = new float[] { 1f, 1.5f, 2f };
		// The zeon test expects redZeon to take this colour right after zeon is consumed.
		bars.dlcConsumeZeonColor = new Color(0.5f, 0f, 1f);

		player = Under(root, "Player");
		player.tag = "Player";
		// The floor's top face is at y 0 (centre -0.5, height 1), so the player starts 0.01 above
		// it and lands during Play's wait.
		player.transform.position = new Vector3(0f, 0.01f, 0f);
		CharacterController cc = player.AddComponent<CharacterController>();
		cc.center = new Vector3(0f, 1.2f, 0f);
		player.AddComponent<Animator>();
		player.AddComponent<AudioSource>();
		player.AddComponent<PlayerAttributes>();
		player.AddComponent<PlayerBehaviour>();
		PlayerAnimationController anims = player.AddComponent<PlayerAnimationController>();
		// ~0 sets every bit of the mask, so the ground check hits the floor on whatever layer it
		// is.
		anims.groundLayer = ~0;
		Under(player, "ClosedZone Light").AddComponent<Light>();
		GameObject floor = Under(root, "Floor");
		floor.transform.position = new Vector3(0f, -0.5f, 0f);
		// 100 by 100 centred at the origin, so the floor covers x and z from -50 to 50; the step
		// test places other ground at x 80 and -80, off this floor.
		floor.transform.localScale = new Vector3(100f, 1f, 100f);
		floor.AddComponent<BoxCollider>();

		GameObject musicGo = Under(root, "Music");
		musicGo.AddComponent<AudioSource>();
		music = musicGo.AddComponent<MusicHandler>();
		// Both themes are 60 s long, far longer than any music test runs, so neither ends during a
		// test.
		music.mainTheme = new AudioClip { name = "Main", length = 60f };
		music.battleTheme = new AudioClip { name = "Battle", length = 60f };

		GameObject lvl = Under(root, "Level");
		level = lvl.AddComponent<LevelEnemies>();
		level.specialBearerGob = player;
		level.counterFps = Under(lvl, "fps");
		// Made with new GameObject rather than Under, so it is not under root and exists active
		// from the start.
		level.pauseMenu = new GameObject("Pause Menu");
		// playerBar sits under a "HUD" object and bossBar is created beside it under the same
		// parent.
		level.playerBar = Under(Under(guiRoot, "HUD"), "playerBar");
		level.bossBar = Under(level.playerBar.transform.parent.gameObject, "bossBar");
		level.titleLabel = Widget<UILabel>("levelTitle");
		level.subtitleLabel = Widget<UILabel>("levelSubtitle");
		// The Animator goes on the title label's box, the label's direct parent.
		level.levelTitle = level.titleLabel.transform.parent.gameObject.AddComponent<Animator>();
		level.hideLevelTitle = true;
		level.reloadFullHP = true;
	}

	protected static CutsceneAction Act(ActionType type, string name, string info = "", bool needsInput = false)
	{
		// Fill runs first so the constructor's result gets serialised defaults before the test's
		// values overwrite them.
		CutsceneAction a = Fill(new CutsceneAction(name, type));
		a.info = info;
		a.needsInputToContinue = needsInput;
		// minDuration is zeroed; tests that need an action to last give it a value afterwards,
		// such as 0.5 s or 1 s.
		a.minDuration = 0f;
		return a;
	}

	protected InteractArea TalkBox(params CutsceneAction[] actions)
	{
		GameObject box = Under(root, "Talk box");
		// A 4 by 4 by 4 trigger centred at the origin contains the player's start point, so the
		// interact prompt is up as soon as Play returns.
		box.transform.localScale = new Vector3(4f, 4f, 4f);
		box.AddComponent<BoxCollider>().isTrigger = true;
		box.AddComponent<AudioSource>();
		InteractArea area = box.AddComponent<InteractArea>();
		// This text code is what the button-token test translates to "L.Shift / pad_rbump: Abrir".
		area.interactTextId = "InteractOpen";
		area.cutscene = Under(box, "Cutscene").AddComponent<CutscenePlayer>();
		// The actions run in array order; tests set per-action fields such as target through this
		// array after the call.
		area.cutscene.actions = actions;
		return area;
	}

	/// <summary>Loads the scene built by MakeLevel and lets the player land and get control.</summary>
	protected void Play()
	{
		// Every component under root wakes together here, as when a scene loads; the 2.5 s wait
		// lets the player settle on the floor.
		root.SetActive(true);
		Seconds(2.5f);
	}

	protected static GameObject Under(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		// Assigning transform.parent keeps world position; new objects sit at the origin, so tests
		// move them afterwards where needed.
		go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>A widget in its own panel: the text manager shows and hides a widget through its grandparent.</summary>
	protected T Widget<T>(string name, bool shown = false) where T : Component
	{
		// Panel, then box, then widget: Shown climbs two parents from the widget to reach this
		// panel.
		GameObject panel = Under(guiRoot, name + " panel");
		panel.SetActive(shown);
		return Under(Under(panel, name + " box"), name).AddComponent<T>();
	}

	static UILabel Option(GameObject menu, int index)
	{
		// The label's parent, "Option i", is the object shown or hidden to offer or withhold that
		// option.
		return Under(Under(menu, "Option " + index), "Label").AddComponent<UILabel>();
	}

	Animation CutsceneBar(string side)
	{
		// Through Widget the bar has its own panel, starting hidden, which is what Shown checks
		// for the inferior bar during a cutscene.
		Animation bar = Widget<Animation>(side + " bar");
		foreach (string clip in new string[] { "barras cutscene " + side, "barras cutscene " + side + " reverse" })
			bar.AddClip(new AnimationClip { name = clip, length = 0.5f }, clip);
		return bar;
	}

	/// <summary>A plain serialisable object as a scene holds it: what the engine's serialiser fills, filled.</summary>
	protected static T Fill<T>(T obj)
	{
		Cloner.Fill(obj, 0);
		return obj;
	}

	protected static bool Shown(Component widget)
	{
		// Uses activeSelf, not activeInHierarchy, so a widget reads as shown by its panel's own
		// flag even while root is still inactive.
		return widget.transform.parent.parent.gameObject.activeSelf;
	}
}

public class TextTranslateTests : TextLevel
{
	// The expansion's ENG table (DlcTextsEng) holds these texts.
	[Theory]
	[InlineData("ENG", "dlc_TombEncount_5", "如你所愿。")]
	[InlineData("ESP", "dlc_TombEncount_5", "Como desees.")]
	[InlineData("FRE", "dlc_TombEncount_5", "Comme tu voudras.")]
	[InlineData("ESP", "dlc_Rametek", "Rametek")]
	[InlineData("FRE", "dlc_Nowhere", "Text with code dlc_Nowhere not found!")]
	[InlineData("ESP", "", "")]
	public void TranslateFindsTheCodeInTheTableOfTheCurrentLanguage(string language, string code, string text)
	{
		// language is static, so each test sets it; Translate is called statically and needs no
		// scene here. A missing code yields the "not found" text and an empty code yields an empty
		// string.
		PersistentData.language = language;
		Assert.Equal(text, TextManager.Translate(code));
	}

	[Fact]
	public void ButtonTokensShowTheCurrentBindings()
	{
		MakePersistentData();
		PersistentData.language = "ESP";
		// Button tokens are filled at translation time from the current bindings, keyboard key
		// first and pad button after.
		Assert.Equal("L.Shift / pad_rbump: Abrir", TextManager.Translate("InteractOpen"));
		Assert.Equal("Presiona Tab / pad_rstick para fijar enemigos", TextManager.Translate("dlc_Fijar"));
		// Rebinding through GetKeyInfo changes the next Translate at once, LeftShift giving
		// "L.Shift" and RightControl giving "R.Control".
		pData.GetKeyInfo("transformation").primaryKey = KeyCode.RightControl;
		Assert.Equal("R.Control / pad_rbump: Abrir", TextManager.Translate("InteractOpen"));
		// With console set to 1 the keyboard part and its separator are left out, leaving only the
		// pad button.
		pData.console = 1;
		Assert.Equal("pad_rbump: Abrir", TextManager.Translate("InteractOpen"));
	}

	[Fact]
	public void PickedItemPromptNamesTheItemAndGoesAwayAfterItsTime()
	{
		MakeLevel();
		// Gear id 0 is the id PickupItem receives below; its name code translates to "Llave
		// Antigua".
		pData.allGear = new Gear[] { new Gear { name = "dlc_LlaveAntigua", id = 0, gearType = GearType.Other, amount = 1 } };
		PersistentData.language = "ESP";
		Play();
		GameObject pickup = Under(root, "Pickup");
		// The prompt is expected gone 1.1 s later, just past the 1 s passed here.
		txt.PickupItem(0, pickup, true, 1f, false);
		Assert.True(Shown(txt.interactText));
		// The expected text wraps the translated item name in NGUI colour markup, with the [-]
		// closing the colour.
		Assert.Equal("[007F11][key] Llave Antigua[-] Max", txt.interactText.text);
		Seconds(1.1f);
		Assert.False(Shown(txt.interactText));
	}

	[Fact]
	public void LabelTextByLanguageNeedsTheAsianTexts()
	{
		MakePersistentData();
		PersistentData.language = "CHI";
		GameObject go = new GameObject("Sign");
		go.SetActive(false);
		UILabel label = go.AddComponent<UILabel>();
		// This is the label's own text, which is shown whenever no text for the current language
		// applies.
		label.text = "Luz";
		TextByLanguage sign = go.AddComponent<TextByLanguage>();
		sign.chinesseText = "光";
		go.SetActive(true);
		// Even in CHI the label keeps its own text until TextsChin.chineseAvailable is set.
		Assert.Equal("Luz", label.text);
		TextsChin.chineseAvailable = true;
		// Reload applies the text again for the current language, now that Chinese counts as
		// available.
		sign.Reload();
		Assert.Equal("光", label.text);
		// SetLanguage stores a text for KOR; switching the language and re-enabling the object is
		// enough to show it, without a Reload.
		sign.SetLanguage("KOR", "빛");
		PersistentData.language = "KOR";
		go.SetActive(false);
		go.SetActive(true);
		Assert.Equal("빛", label.text);
		PersistentData.language = "JAP";
		// JAP has no text of its own here, so the label falls back to "Luz".
		sign.Reload();
		Assert.Equal("Luz", label.text);
	}

	[Fact]
	public void LevelTitleShowsWhenThePlayerEntersOncePerCooldown()
	{
		MakeLevel();
		GameObject zone = Under(root, "Title zone");
		// The zone spans y -1 to 3 and x 18 to 22, so a player standing at (20, 0, 0) is inside
		// it.
		zone.transform.position = new Vector3(20f, 1f, 0f);
		zone.transform.localScale = new Vector3(4f, 4f, 4f);
		zone.AddComponent<BoxCollider>().isTrigger = true;
		TitleShow title = zone.AddComponent<TitleShow>();
		title.title = "dlc_Rametek";
		title.subtitle = "Rest_2ndWorld";
		title.cooldown = 5f;
		PersistentData.language = "ESP";
		Play();
		Assert.Equal("", level.titleLabel.text);
		player.transform.position = new Vector3(20f, 0f, 0f);
		Frames(2);
		Assert.Equal("Rametek", level.titleLabel.text);
		Assert.Equal("La nueva puerta", level.subtitleLabel.text);
		// The label is cleared by hand so a later show can be told apart from the text left from
		// the first one.
		level.titleLabel.text = "";
		player.transform.position = Vector3.zero;
		// Leaving and re-entering after 1 s is within the 5 s cooldown, so nothing is written.
		Seconds(1f);
		player.transform.position = new Vector3(20f, 0f, 0f);
		Frames(2);
		Assert.Equal("", level.titleLabel.text);
		player.transform.position = Vector3.zero;
		// After a further 5 s, past the cooldown counted from the first show, entering shows the
		// title again.
		Seconds(5f);
		player.transform.position = new Vector3(20f, 0f, 0f);
		Frames(2);
		Assert.Equal("Rametek", level.titleLabel.text);
	}

	[Fact]
	public void ItemTutorialHoldsThePlayerUntilTheInventoryKey()
	{
		MakeLevel();
		GameObject tutorial = Under(root, "Item tutorial");
		// Kept inactive through Play so the Start trigger fires only when the test enables it,
		// after the player has control.
		tutorial.SetActive(false);
		TutorialText text = tutorial.AddComponent<TutorialText>();
		text.triggerMode = TriggerMode.Start;
		text.textCode = "dlc_Tut_Objetos_Content";
		// With this off the text stays up past the 10 s wait below and only the inventory key
		// removes it.
		text.isCanceledByTime = false;
		tutorial.AddComponent<TutorialInventory>().goToItems = true;
		PersistentData.language = "ESP";
		Play();
		tutorial.SetActive(true);
		Frames(2);
		Assert.True(Shown(txt.tutorialText));
		Assert.StartsWith("Puedes usar o equipar objetos consumibles en el menú de objetos. Pulsa I / pad_select para abrir", txt.tutorialText.text);
		// The start and end of the text carry the inventory and use1 bindings set in
		// MakePersistentData.
		Assert.EndsWith("pulsa y mantén Alpha1 / pad_up.", txt.tutorialText.text);
		Assert.False(level.playerHasControl);
		Assert.Equal(2, level.startMenuIn);
		Seconds(10f);
		Assert.True(Shown(txt.tutorialText));
		Press(KeyCode.I);
		Frames(2);
		Assert.False(Shown(txt.tutorialText));
		Assert.True(level.playerHasControl);
		// Unity's == on a destroyed object is true, so this checks that the tutorial object was
		// destroyed after the key.
		Assert.True(tutorial == null);
	}

	[Fact]
	public void TutorialTextShowsOnceAfterItsWaitAndForItsTime()
	{
		MakeLevel();
		// The first action waits for input; the second sends ShowDoubleJump to the tutorial object
		// set as its target below.
		InteractArea talk = TalkBox(Act(ActionType.SetText, "dlc_TombEncount_5", "", true), Act(ActionType.SendMessage, "ShowDoubleJump"));
		talk.triggerMode = TriggerMode.Message;
		GameObject tutorial = Under(root, "Double jump tutorial");
		TutorialDoubleJump doubleJump = tutorial.AddComponent<TutorialDoubleJump>();
		doubleJump.refTalkbox = talk;
		// The tutorial appears previousWait 0.5 s plus prevWait 1 s, 1.5 s, after the talk ends:
		// not yet at 1.2 s after the key, shown at 1.7 s.
		doubleJump.previousWait = 0.5f;
		doubleJump.tutorial = tutorial.AddComponent<TutorialText>();
		doubleJump.tutorial.textCode = "dlc_Fijar";
		doubleJump.tutorial.prevWait = 1f;
		// Shown for 2 s, so it is expected hidden after the following 2 s wait.
		doubleJump.tutorial.duration = 2f;
		doubleJump.tutorial.switchText = E_PSwitchs.PS_DUNGEON2A3;
		talk.cutscene.actions[1].target = tutorial;
		PersistentData.language = "ESP";
		Play();
		talk.ActivateCutscene();
		Seconds(2f);
		Assert.True(txt.ShowingGui);
		Press(KeyCode.J);
		Seconds(1.2f);
		Assert.False(txt.ShowingGui);
		Assert.False(Shown(txt.tutorialText));
		Seconds(0.5f);
		Assert.True(Shown(txt.tutorialText));
		Assert.Equal("Presiona Tab / pad_rstick para fijar enemigos", txt.tutorialText.text);
		// Showing the tutorial sets its switch; the second TutorialText below, with the same
		// switch, destroys itself once enabled, so the text is shown only once.
		Assert.True(pData.Switchs.IsActive(E_PSwitchs.PS_DUNGEON2A3));
		Seconds(2f);
		Assert.False(Shown(txt.tutorialText));

		GameObject again = Under(root, "Same tutorial elsewhere");
		again.SetActive(false);
		TutorialText later = again.AddComponent<TutorialText>();
		later.switchText = E_PSwitchs.PS_DUNGEON2A3;
		again.SetActive(true);
		Frames(1);
		Assert.True(later == null);
	}
}

public class TextDialogueTests : TextLevel
{
	[Fact]
	public void TalkBoxRunsItsActionsInOrderAndRestoresWhatItHid()
	{
		MakeLevel();
		// A 1 s clip: the door is still active while it plays and goes inactive only after it, so
		// the actions wait for the camera.
		cam.GetComponent<Animation>().AddClip(new AnimationClip { name = "pan", length = 1f }, "pan");
		GameObject door = Under(root, "Door");
		InteractArea area = TalkBox(
			Act(ActionType.SetText, "dlc_TombEncount_5", "dlc_Malakiel", true),
			Act(ActionType.PlayCameraOnce, "pan"),
			Act(ActionType.SetMusic, "Boss"),
			Act(ActionType.DeactivateGameObject, "Door"),
			Act(ActionType.TyppingText, "dlc_helprametek5", "", true));
		area.cutscene.actions[3].target = door;
		// These three flags make the run take control away, show the lower cutscene bar and hide
		// the player bar, all of which are checked during the talk and restored after it.
		area.cutscene.blockPlayerControl = true;
		area.cutscene.showInferiorBar = true;
		area.cutscene.hideGameGui = true;
		area.triggerSwitch = E_PSwitchs.PS_DUNGEON2A1;
		// The switch is expected at 1 after the talk, and with destroyOnSwitch off the box stays
		// in the scene.
		area.destroyOnSwitch = false;
		PersistentData.language = "ESP";
		Play();
		Assert.True(Shown(txt.interactText));
		Assert.Equal("L.Shift / pad_rbump: Abrir", txt.interactText.text);

		// LeftShift is the transformation binding, the key named in the InteractOpen prompt
		// checked above.
		Press(KeyCode.LeftShift);
		Frames(3);
		Assert.True(txt.ShowingGui);
		Assert.Equal("Como desees.", txt.text.text);
		Assert.Equal("Inquisidor Malakiel", txt.title.text);
		Assert.True(Shown(txt.inferiorCutsceneBar));
		Assert.False(level.playerBar.activeSelf);
		Assert.False(level.playerHasControl);
		Seconds(1f);
		Assert.True(txt.ShowingGui);

		Press(KeyCode.J);
		Frames(3);
		Assert.True(cam.otherMovingCamera);
		Assert.True(cam.GetComponent<Animation>().IsPlaying("pan"));
		Assert.True(door.activeSelf);
		Seconds(1f);
		Assert.False(door.activeSelf);
		Assert.True(txt.fullText.gameObject.activeSelf);
		Seconds(1f);
		Assert.Equal("Ayudarle.", txt.fullText.text);
		// The SetMusic action's name becomes the music source's clip name.
		Assert.Equal("Boss", music.GetComponent<AudioSource>().clip.name);
		Press(KeyCode.J);
		Seconds(1f);
		Assert.False(txt.ShowingGui);
		Assert.False(Shown(txt.inferiorCutsceneBar));
		Assert.False(cam.otherMovingCamera);
		Assert.True(level.playerBar.activeSelf);
		Assert.True(level.playerHasControl);
		Assert.Equal(1, pData.Switchs.GetValue(E_PSwitchs.PS_DUNGEON2A1));

		// A pool slot left empty is passed over when the talk's models are let go.
		txt.leftModels.allModels = new[] { new ConversationModel(), new ConversationModel { model = new GameObject("Romeo") } };
		txt.DeleteTalkModels(true, new string[0]);
		Assert.Null(txt.leftModels.allModels[1].model);
	}

	[Fact]
	public void EscapeSkipsTheRestOfACutsceneButNotItsUnskippableActions()
	{
		MakeLevel();
		// The 5 s pan is still playing when Escape is pressed at 1 s, so the skip has to stop it
		// and free the camera.
		cam.GetComponent<Animation>().AddClip(new AnimationClip { name = "pan", length = 5f }, "pan");
		GameObject door = Under(root, "Door");
		InteractArea area = TalkBox(
			Act(ActionType.SetText, "dlc_TombEncount_5", "", true),
			Act(ActionType.PlayCameraOnce, "pan"),
			Act(ActionType.DeactivateGameObject, "Door"),
			Act(ActionType.SetText, "dlc_TombEncount_4", "", true));
		area.cutscene.actions[2].target = door;
		// ignoreSkip keeps this action when the cutscene is skipped: after Escape the door is off,
		// while the last SetText never shows.
		area.cutscene.actions[2].ignoreSkip = true;
		area.cutscene.blockPlayerControl = true;
		// With the Start trigger the cutscene begins during Play, so the skip prompt is up and
		// control is blocked when Play returns.
		area.triggerMode = TriggerMode.Start;
		PersistentData.language = "ESP";
		Play();
		Assert.True(txt.skip.activeSelf);
		Assert.False(level.playerHasControl);
		Seconds(1f);
		Assert.True(door.activeSelf);
		Press(KeyCode.Escape);
		Frames(3);
		Assert.False(door.activeSelf);
		Assert.False(txt.ShowingGui);
		Assert.False(txt.skip.activeSelf);
		Assert.False(cam.otherMovingCamera);
		Assert.True(level.playerHasControl);
	}

	[Fact]
	public void ChoiceInACutscenePlaysTheChosenAnswer()
	{
		MakeLevel();
		CutsceneAction choice = Act(ActionType.SetOptionText, "");
		// Three option texts are offered; the third answer's condition needs PS_DUNGEON2A2 at 1 or
		// more, which is unset, so only two options show.
		choice.infoOneTimeOption = true;
		choice.options = new TalkOption { optionText = new string[] { "Gaud_OpenIt", "Gaud_Ignore", "Gaud_Materia_Create" } };
		InteractArea area = TalkBox(choice, Act(ActionType.SetText, "dlc_Whitebye"));
		area.triggerMode = TriggerMode.Message;
		string[] answers = { "dlc_helprametek5", "dlc_helprametek6", "dlc_ZeroTalk2-Die" };
		choice.options.options = new CutscenePlayer[3];
		for (int i = 0; i < 3; i++)
		{
			choice.options.options[i] = Under(area.gameObject, "Answer " + i).AddComponent<CutscenePlayer>();
			choice.options.options[i].actions = new CutsceneAction[] { Act(ActionType.SetText, answers[i], "", true) };
		}
		choice.options.options[2].optionCondition = new TalkCondition[] { SwitchAtLeast(E_PSwitchs.PS_DUNGEON2A2, 1) };
		area.cutscene.actions[1].minDuration = 1f;
		PersistentData.language = "ESP";
		Play();
		area.ActivateCutscene();
		Frames(3);
		Assert.True(txt.optionParent.activeSelf);
		// Each option label starts with the NGUI [-] markup before its translated text.
		Assert.Equal("[-]Usar la llave", txt.questionLabels[0].text);
		Assert.Equal("[-]Ignorarlo", txt.questionLabels[1].text);
		Assert.False(txt.questionLabels[2].transform.parent.gameObject.activeSelf);
		Seconds(1f);
		// After 1 s the menu is still open: the choice waits for a selection.
		Assert.True(txt.optionParent.activeSelf);

		// SelectQuestion1 picks index 1, whose answer cutscene shows "Ignorarle."; the test then
		// hides the menu itself.
		txt.SendMessage("SelectQuestion1");
		txt.optionParent.SetActive(false);
		Frames(3);
		Assert.Equal("Ignorarle.", txt.biggerText.text);
		Press(KeyCode.J);
		Frames(3);
		// After the answer, the box's next action runs; its text holds a line break, written here
		// as / and replaced.
		Assert.Equal(".../Adiós.".Replace("/", Environment.NewLine), txt.biggerText.text);
		Seconds(1f);
		Assert.False(txt.ShowingGui);
	}

	[Fact]
	public void TalkBoxPlaysItsHighestPriorityCutsceneWhoseConditionsHold()
	{
		MakeLevel();
		InteractArea area = TalkBox();
		// With cutscene null the box picks from posibleCutscenes instead.
		area.cutscene = null;
		area.triggerMode = TriggerMode.Message;
		area.posibleCutscenes = new CutscenePlayer[3];
		string[] texts = { "dlc_helprametek5", "dlc_helprametek6", "dlc_Whitebye" };
		for (int i = 0; i < 3; i++)
		{
			area.posibleCutscenes[i] = Under(area.gameObject, "Cutscene " + i).AddComponent<CutscenePlayer>();
			area.posibleCutscenes[i].actions = new CutsceneAction[] { Act(ActionType.SetText, texts[i]) };
			area.posibleCutscenes[i].actions[0].minDuration = 0.5f;
		}
		// Cutscene 2 has the highest priority but is blocked, so it is never chosen; cutscene 1
		// wins over cutscene 0 only once its switch condition holds.
		area.posibleCutscenes[1].priority = 5;
		area.posibleCutscenes[1].optionCondition = new TalkCondition[] { SwitchAtLeast(E_PSwitchs.PS_DUNGEON2A2, 1) };
		area.posibleCutscenes[2].priority = 9;
		area.posibleCutscenes[2].blocked = true;
		PersistentData.language = "ESP";
		Play();
		area.ActivateCutscene();
		Frames(3);
		// First run: the switch is unset, so cutscene 0's "Ayudarle." shows. The 1 s wait lets
		// that 0.5 s action end before the second run.
		Assert.Equal("Ayudarle.", txt.biggerText.text);
		Seconds(1f);
		pData.Switchs.SetValue(E_PSwitchs.PS_DUNGEON2A2, 1);
		area.ActivateCutscene();
		Frames(3);
		Assert.Equal("Ignorarle.", txt.biggerText.text);
	}

	static TalkCondition SwitchAtLeast(E_PSwitchs sw, int value)
	{
		// Each parallel array holds one entry, the condition at index 0, which lets a test turn it
		// into another kind by overwriting index 0.
		return new TalkCondition { conditionType = new[] { ConditionType.Switch }, conditionValue = new[] { SwitchValue.GreaterOrEqual },
			switchCondition = new[] { sw }, itemId = new[] { 0 }, value = new[] { value } };
	}

	[Fact]
	public void TalkMenuListsTheAnswersWhoseConditionsHoldAndPlaysTheChosenOne()
	{
		MakeLevel();
		// amount 2 meets the item condition set below on answer 2, which asks for item 0 at 2 or
		// more.
		pData.allGear = new Gear[] { new Gear { name = "dlc_LlaveAntigua", id = 0, gearType = GearType.Other, amount = 2 } };
		InteractArea launcher = TalkBox();
		launcher.triggerMode = TriggerMode.Message;
		GameObject menu = Under(guiRoot, "Talk menu");
		menu.SetActive(false);
		TalkManager talk = menu.AddComponent<TalkManager>();
		talk.textLauncher = launcher;
		// The objects in apagarDuranteTexto are hidden while an answer plays and shown again when
		// it ends.
		talk.apagarDuranteTexto = new GameObject[] { Under(guiRoot, "Talk menu buttons") };
		talk.questionTextIds = new string[] { "dlc_askvelez3", "Rest_Baal", "Gaud_Materia_Ask" };
		talk.questionLabels = new UILabel[3];
		talk.questionKeys = new UIButtonKeys[3];
		talk.cutsceneAnswers = new CutscenePlayer[3];
		string[] answers = { "dlc_WandererFound2", "dlc_Stopplz3", "dlc_ignoto_plans10" };
		for (int i = 0; i < 3; i++)
		{
			GameObject button = Under(talk.apagarDuranteTexto[0], "Question " + i);
			talk.questionKeys[i] = button.AddComponent<UIButtonKeys>();
			talk.questionLabels[i] = Under(button, "Label").AddComponent<UILabel>();
			talk.cutsceneAnswers[i] = Under(menu, "Answer " + i).AddComponent<CutscenePlayer>();
			talk.cutsceneAnswers[i].actions = new CutsceneAction[] { Act(ActionType.SetText, answers[i]) };
			talk.cutsceneAnswers[i].actions[0].minDuration = 1f;
		}
		talk.cutsceneAnswers[1].optionCondition = new TalkCondition[] { SwitchAtLeast(E_PSwitchs.PS_DUNGEON2A2, 1) };
		// The switch helper serves as a template; the next two lines make it an Item condition on
		// id 0 with value 2.
		talk.cutsceneAnswers[2].optionCondition = new TalkCondition[] { SwitchAtLeast(E_PSwitchs.PS_NULL, 0) };
		talk.cutsceneAnswers[2].optionCondition[0].conditionType[0] = ConditionType.Item;
		talk.cutsceneAnswers[2].optionCondition[0].value[0] = 2;
		PersistentData.language = "ESP";
		Play();

		menu.SetActive(true);
		// Questions whose answers pass their conditions fill the first slots in order: with
		// question 1 failing, slot 0 holds question 0, slot 1 holds question 2 and slot 2 is
		// hidden.
		Assert.Equal("¿Puedes ayudarme?", talk.questionLabels[0].text);
		Assert.Equal("¿Qué debo hacer?", talk.questionLabels[1].text);
		Assert.False(talk.questionLabels[2].transform.parent.gameObject.activeSelf);
		Assert.Equal(talk.questionKeys[0].gameObject, UICamera.hoveredObject);

		// Slot 1 holds question 2 at this point, so its answer "Aquí puedes morir." plays.
		menu.SendMessage("SelectQuestion1");
		Frames(3);
		Assert.False(talk.apagarDuranteTexto[0].activeSelf);
		Assert.Equal("Aquí puedes morir.", txt.biggerText.text);
		Seconds(1.5f);
		Assert.False(txt.ShowingGui);
		Assert.True(talk.apagarDuranteTexto[0].activeSelf);

		menu.SetActive(false);
		pData.Switchs.SetValue(E_PSwitchs.PS_DUNGEON2A2, 1);
		menu.SetActive(true);
		// With the switch set, all three questions pass, so slot 1 now holds question 1 and slot 2
		// is shown; focus opens on slot 1, the slot last chosen.
		Assert.Equal("Sobre Baal", talk.questionLabels[1].text);
		Assert.True(talk.questionLabels[2].transform.parent.gameObject.activeSelf);
		Assert.Equal(talk.questionKeys[1].gameObject, UICamera.hoveredObject);
	}
}

public class TextHudTests : TextLevel
{
	[Fact]
	public void PlayerBarsKeepTheLostPartBrieflyThenFollow()
	{
		MakeLevel();
		Play();
		PlayerAttributes attr = player.GetComponent<PlayerAttributes>();
		Assert.Equal(1f, bars.hpBar.fillAmount);
		// Damage of 20 percent of full health: the main bar drops to 0.8 at once while the red bar
		// stays at 1.
		player.SendMessage("ApplyDamage", new DamageInfo(attr.FullHealth * 0.2f, AttackType.NONE, DamageType.TRUE, true));
		Frames(1);
		Assert.Equal(0.8f, bars.hpBar.fillAmount, 3);
		Assert.Equal(1f, bars.redHpBar.fillAmount);
		Seconds(0.5f);
		Assert.Equal(1f, bars.redHpBar.fillAmount);
		// At 0.5 s the red bar is still full and its alpha between 0.3 and 0.7; by 1.1 s it has
		// reached 0.8 with alpha back at 1.
		Assert.InRange(bars.redHpBar.alpha, 0.3f, 0.7f);
		Seconds(0.6f);
		Assert.Equal(0.8f, bars.redHpBar.fillAmount, 3);
		Assert.Equal(1f, bars.redHpBar.alpha);
		// Healing moves both bars up at once, from 0.8 to 0.9, with no delay on the red bar.
		attr.AddHealth(attr.FullHealth * 0.1f);
		Assert.Equal(0.9f, bars.hpBar.fillAmount, 3);
		Assert.Equal(0.9f, bars.redHpBar.fillAmount, 3);

		Assert.True(attr.TryConsumeKi(attr.MaxKi * 0.5f));
		Assert.Equal(0.5f, bars.ki.fillAmount, 2);
		Assert.Equal(1f, bars.redKi.fillAmount);
		// Spending ki leaves the red bar full in this orange colour until it catches up, within
		// 1.1 s.
		Assert.Equal(new Color(1, .75f, 0), bars.redKi.color);
		Seconds(1.1f);
		Assert.Equal(bars.ki.fillAmount, bars.redKi.fillAmount);
		// With only half the ki left, consuming the full amount fails; NotEnoughKi then shows the
		// red bar full in dark red, back to ki level within 0.8 s.
		Assert.False(attr.TryConsumeKi(attr.MaxKi));
		bars.NotEnoughKi();
		Assert.Equal(1f, bars.redKi.fillAmount);
		Assert.Equal(new Color(.815f, 0, 0), bars.redKi.color);
		Seconds(0.8f);
		Assert.Equal(bars.ki.fillAmount, bars.redKi.fillAmount);

		// Zeon is filled first so a quarter can be consumed, leaving 0.75.
		attr.AddZeon(attr.MaxZeon);
		Assert.True(attr.TryConsumeZeon(attr.MaxZeon * 0.25f));
		Assert.Equal(0.75f, bars.zeon.fillAmount, 2);
		Assert.Equal(1f, bars.redZeon.fillAmount);
		Assert.Equal(bars.dlcConsumeZeonColor, bars.redZeon.color);
		Seconds(1.1f);
		Assert.Equal(bars.zeon.fillAmount, bars.redZeon.fillAmount);
	}

	EnemyAttributes Enemy(string name, Vector3 position)
	{
		GameObject go = Under(root, name);
		go.tag = "Enemy";
		go.transform.position = position;
		go.AddComponent<CharacterController>().center = Vector3.up;
		go.AddComponent<Animator>();
		EnemyAttributes enemy = go.AddComponent<EnemyAttributes>();
		// With both health adjustments off, health stays at 1000, so a bar's fill is Health
		// divided by 1000: 600 gives 0.6, 700 gives 0.7.
		enemy.iHealth = 1000f;
		// Setting a component's name renames its GameObject; the bars show this name translated as
		// a text code, "dlc_Rametek" as "Rametek".
		enemy.name = name;
		enemy.hpChangedByDifficulty = enemy.hpChangedByKilledMessengers = false;
		go.AddComponent<EnemyAnimationController>();
		// One zero for each of five entries.
		go.AddComponent<BaalGateIA>().EvaluateByDifficulty = new float[] { 0, 0, 0, 0, 0 };
		return enemy;
	}

	[Fact]
	public void BossBarFollowsTheBossAndFadesWhenItDies()
	{
		MakeLevel();
		EnemyAttributes boss = Enemy("dlc_Rametek", new Vector3(0f, 0f, 8f));
		boss.isBoss = true;
		PersistentData.language = "FRE";
		Play();
		Assert.True(bars.bossPanel.activeSelf);
		Assert.Equal("Rametek", bars.bossLabel.text);
		boss.Health = 600f;
		// The main boss bar follows at once; the red one is still at 1 and reaches 0.6 within 0.8
		// s.
		Assert.Equal(0.6f, bars.bossHP.fillAmount, 3);
		Assert.Equal(1f, bars.bossRedHP.fillAmount);
		Seconds(0.8f);
		Assert.Equal(0.6f, bars.bossRedHP.fillAmount, 3);

		// Showing the dialogue GUI hides the boss panel and HideGui brings it back.
		txt.ShowGui(false, false);
		Assert.False(bars.bossPanel.activeSelf);
		txt.HideGui(false);
		Assert.True(bars.bossPanel.activeSelf);

		boss.Health = 0f;
		// After the boss dies the panel stays 1.7 s while its bar fades, then is gone by 2.3 s.
		Seconds(1.7f);
		Assert.True(bars.bossPanel.activeSelf);
		Assert.InRange(bars.bossHP.alpha, 0.3f, 0.9f);
		Seconds(0.6f);
		Assert.False(bars.bossPanel.activeSelf);
		Assert.False(bars.IsBossActive());
	}

	[Fact]
	public void EnemyBarFollowsItsEnemyAndGoesAwayAfterAHit()
	{
		MakeLevel();
		GameObject prefabs = Under(root, "Prefabs");
		// The template sits under an inactive parent so its own components never wake; the level
		// makes the enemy's bar from it.
		prefabs.SetActive(false);
		GameObject bar = Under(prefabs, "Minibar");
		BarInfo info = bar.AddComponent<BarInfo>();
		info.name = Under(bar, "Name").AddComponent<UILabel>();
		info.level = Under(bar, "Level").AddComponent<UILabel>();
		info.normalBar = Under(bar, "Bar").AddComponent<UISprite>();
		info.redBar = Under(bar, "Red").AddComponent<UISprite>();
		info.backBar = Under(bar, "Back").AddComponent<UISprite>();
		level.minibarPrefab = bar;
		EnemyAttributes enemy = Enemy("dlc_Sacerdote", new Vector3(0f, 0f, 10f));
		enemy.nivel = 3;
		PersistentData.language = "ESP";
		Play();
		// With otherMovingCamera set, the camera is placed by hand at (0, 2, -5) facing +z, toward
		// the enemy.
		cam.otherMovingCamera = true;
		cam.transform.position = new Vector3(0f, 2f, -5f);
		cam.transform.rotation = Quaternion.identity;
		// Reads the enemy's minibarRef field by name through Get.
		BarInfo minibar = Get<BarInfo>(enemy, "minibarRef");
		Assert.Equal("Sacerdote", minibar.name.text);
		Assert.Equal("3", minibar.level.text);
		Assert.False(minibar.name.gameObject.activeSelf);

		// Losing 300 of 1000 health shows the bar and the name at 0.7, with the red bar still at
		// 1.
		enemy.Health = 700f;
		Frames(1);
		Assert.True(minibar.gameObject.activeSelf);
		Assert.True(minibar.name.gameObject.activeSelf);
		Assert.Equal(0.7f, minibar.normalBar.fillAmount, 3);
		Assert.Equal(1f, minibar.redBar.fillAmount);
		Vector3 near = minibar.transform.localScale;
		// Moving the enemy from z 10 to z 30, farther from the camera, makes the bar smaller.
		enemy.transform.position = new Vector3(0f, 0f, 30f);
		Frames(1);
		Assert.True(minibar.transform.localScale.x < near.x);
		Seconds(1f);
		Assert.Equal(0.7f, minibar.redBar.fillAmount, 3);
		// No further hits: by 3.2 s after the hit the bar is hidden.
		Seconds(2.2f);
		Assert.False(minibar.gameObject.activeSelf);
	}

	[Fact]
	public void HitsShowRisingDamageNumbersThatFadeAway()
	{
		MakeLevel();
		EnemyAttributes enemy = Enemy("dlc_Sacerdote", new Vector3(0f, 0f, 10f));
		enemy.hasSelfBar = false;
		Play();
		enemy.ApplyDamage2(new DamageInfo(50f, AttackType.SOFT, DamageType.TRUE, true));
		UIFloatingNumber number = enemy.currDmgNumber;
		Assert.NotNull(number);
		UILabel label = number.GetComponent<UILabel>();
		// The expected text is worked out from the health actually lost, not from the 50 passed
		// in.
		Assert.Equal((1000f - enemy.Health).ToString(), label.text);
		Assert.Equal(txt.dmgNum.transform.parent, number.transform.parent);
		Frames(1);
		float y = number.transform.localPosition.y;
		Seconds(0.7f);
		// At 0.7 s the number has risen and its alpha is between 0.3 and 0.7; by 1.1 s it is
		// destroyed and the enemy's reference cleared.
		Assert.True(number.transform.localPosition.y > y);
		Assert.InRange(label.alpha, 0.3f, 0.7f);
		Seconds(0.4f);
		Assert.True(number == null);
		Assert.Null(enemy.currDmgNumber);
	}

	[Fact]
	public void ComboBarClimbsTiersAndDecaysBackDown()
	{
		MakeLevel();
		EnemyAttributes enemy = Enemy("dlc_Sacerdote", new Vector3(0f, 0f, 10f));
		enemy.hasSelfBar = false;
		// Health high enough that no hit in the combo test kills the enemy.
		enemy.iHealth = 100000f;
		PersistentData.language = "ESP";
		Play();
		DamageInfo hit = new DamageInfo(1f, AttackType.SOFT, DamageType.TRUE, true);
		hit.comboScore = 80;
		enemy.ApplyDamage2(hit);
		// After one 80-point hit the score is still in tier 0 and the combo panel stays hidden.
		Assert.False(bars.comboParent.activeSelf);
		hit.damageType = DamageType.PHYSICAL;
		enemy.ApplyDamage2(hit);
		Assert.True(bars.comboParent.activeSelf);
		Assert.Equal("Como desees.", bars.comboLabels[0].text);
		Assert.Equal("x1.5", bars.comboLabels[2].text);
		// The expectation is written as 1 - 60/150, where 60 is 160 minus tier 1's start of 100
		// and 150 is tier 1's width, 250 - 100.
		Assert.Equal(1f - 60f / 150f, bars.comboBar.fillAmount, 3);
		hit.damageType = DamageType.MAGICAL;
		hit.comboScore = 100;
		enemy.ApplyDamage2(hit);
		Assert.Equal("... Necio.", bars.comboLabels[0].text);
		// 160 plus 100 gives 260, past 250, so the tier 2 name and the 2x multiplier apply.
		Assert.StartsWith("260 ", bars.comboLabels[1].text);
		Assert.Equal(2f, bars.GetComboMult());
		Seconds(4f);
		Assert.True(bars.comboParent.activeSelf);
		Seconds(1.2f);
		// Once the score has decayed, after 5.2 s, the panel hides and the multiplier is back to
		// 1.
		Assert.False(bars.comboParent.activeSelf);
		Assert.Equal(1f, bars.GetComboMult());

		hit.comboScore = 160;
		enemy.ApplyDamage2(hit);
		Assert.True(bars.comboParent.activeSelf);
		Seconds(1f);
		// 160 drops to 140 in the first second, the 20 per second given for tier 1.
		Assert.StartsWith("140 ", bars.comboLabels[1].text);
		Seconds(3f);
		Assert.StartsWith("100 ", bars.comboLabels[1].text);
		Assert.Equal(1.5f, bars.GetComboMult());
		Seconds(5f);
		Assert.False(bars.comboParent.activeSelf);
	}
}

public class TextSoundTests : TextLevel
{
	[Fact]
	public void MusicCrossFadesBetweenThemesAtTheConfiguredVolume()
	{
		// Set before MakeLevel so the music volume of 0.8 is already stored when the handler
		// wakes.
		PlayerPrefs.SetFloat("music", 0.8f);
		MakeLevel();
		music.battleThemeVolume = 0.5f;
		AudioSource source = music.GetComponent<AudioSource>();
		Play();
		Assert.Equal("Main", source.clip.name);
		Assert.True(source.isPlaying);
		Assert.Equal(0.8f, source.volume, 3);

		// The switch fades: after 0.1 s the main theme is still on with lower volume, by 1.1 s the
		// battle theme loops, and by 2.2 s it is at 0.8 times 0.5, 0.4.
		music.SetBattleTheme();
		Seconds(0.1f);
		Assert.Equal("Main", source.clip.name);
		Assert.InRange(source.volume, 0.1f, 0.79f);
		Seconds(1f);
		Assert.Equal("Battle", source.clip.name);
		Assert.True(source.loop);
		Seconds(1.1f);
		Assert.Equal(0.4f, source.volume, 3);
		// A second request for the theme already playing leaves the volume unchanged.
		music.SetBattleTheme();
		Frames(2);
		Assert.Equal(0.4f, source.volume, 3);

		// Reducing ambient sounds halves the volume, 0.4 to 0.2, and undoing it restores 0.4.
		music.ReduceAmbientSounds(true);
		Seconds(0.6f);
		Assert.Equal(0.2f, source.volume, 3);
		music.ReduceAmbientSounds(false);
		Seconds(0.6f);
		Assert.Equal(0.4f, source.volume, 3);

		AudioClip theme = new AudioClip { name = "Ending", length = 30f };
		// A 0.25 volume gives 0.8 times 0.25, 0.2; with zero fade times the clip changes within
		// two frames.
		music.ChangeTheme(AllThemes.Alternative, theme, 0.25f, 0f, 0f, false);
		Frames(2);
		Assert.Equal("Ending", source.clip.name);
		Assert.Equal(0.2f, source.volume, 3);
		music.SetMainTheme();
		Seconds(2.1f);
		Assert.Equal("Main", source.clip.name);
		Assert.Equal(0.8f, source.volume, 3);
	}

	[Fact]
	public void SoundsPlayAtTheirKindOfVolume()
	{
		// Volume settings stored before MakeLevel so the sounds read them when they wake.
		PlayerPrefs.SetFloat("sfx", 0.6f);
		PlayerPrefs.SetFloat("music", 0.8f);
		PlayerPrefs.SetFloat("voices", 0.4f);
		MakeLevel();
		AudioClip clip = new AudioClip { name = "Clip", length = 1f };
		PlaySound sfx = Sound("Sfx", clip);
		// 0.5 times the sfx setting 0.6 is the 0.3 checked below.
		sfx.volume = 0.5f;
		sfx.destroyAfterSound = true;
		PlaySound tune = Sound("Tune", clip);
		tune.isSfx = false;
		tune.isMusic = true;
		// The music-kind sound waits 0.5 s: silent after two frames, playing at 0.8 by 0.6 s.
		tune.previousWait = 0.5f;
		PlaySound voice = Sound("Voice", clip);
		voice.isSfx = false;
		voice.isVoice = true;
		PlaySound fading = Sound("Fading", new AudioClip { name = "Long", length = 4f });
		// Volume points given as time and level pairs; at 0.6 s the check expects 0.6 times a
		// factor between 0.6 and 0.8.
		fading.volumeAtTime = new Vector2[] { new Vector2(1f, 0.5f), new Vector2(3f, 0f) };
		// root is activated directly rather than through Play, so there is no 2.5 s wait and
		// timings count from activation.
		root.SetActive(true);
		Frames(2);
		Assert.True(sfx.GetComponent<AudioSource>().isPlaying);
		Assert.Equal(0.3f, sfx.GetComponent<AudioSource>().volume, 3);
		Assert.Equal(0.4f, voice.GetComponent<AudioSource>().volume, 3);
		Assert.False(tune.GetComponent<AudioSource>().isPlaying);
		Seconds(0.6f);
		Assert.InRange(fading.GetComponent<AudioSource>().volume, 0.6f * 0.6f, 0.6f * 0.8f);
		Assert.True(tune.GetComponent<AudioSource>().isPlaying);
		Assert.Equal(0.8f, tune.GetComponent<AudioSource>().volume, 3);
		music.ReduceAmbientSounds(true);
		Seconds(0.6f);
		Assert.Equal(0.4f, tune.GetComponent<AudioSource>().volume, 3);
		// The 1 s sfx clip with destroyAfterSound is gone 1.2 s after activation.
		Assert.True(sfx == null);
		Seconds(0.8f);
		Assert.InRange(fading.GetComponent<AudioSource>().volume, 0.07f, 0.08f);
		Seconds(2.1f);
		// About 4.1 s after activation, past the 4 s clip, the fading sound's object is gone.
		Assert.True(fading == null);
	}

	PlaySound Sound(string name, AudioClip clip)
	{
		GameObject go = Under(root, name);
		go.AddComponent<AudioSource>();
		PlaySound sound = go.AddComponent<PlaySound>();
		sound.playAudio = clip;
		return sound;
	}

	[Fact]
	public void APausedSoundIsKeptUntilItHasPlayedToItsEnd()
	{
		MakeLevel();
		PlaySound sound = Sound("Paused", new AudioClip { name = "Clip", length = 1f });
		sound.destroyAfterSound = true;
		root.SetActive(true);
		Frames(2);
		// While paused for 2 s the 1 s clip does not count as finished, so the object stays; after
		// resuming, 1.1 s is enough.
		sound.Pause(true, 0);
		Seconds(2f);
		Assert.False(sound == null);
		sound.Pause(false, 0);
		Seconds(1.1f);
		Assert.True(sound == null);
	}

	[Fact]
	public void StepSoundComesFromTheGroundUnderThePlayer()
	{
		MakeLevel();
		AudioClip grass = new AudioClip { name = "Grass" }, stone = new AudioClip { name = "Stone" }, fallback = new AudioClip { name = "Default" };
		StepSoundManager steps = Under(root, "Step sounds").AddComponent<StepSoundManager>();
		// soundTags and soundClips are parallel: a ground tagged "Stone" selects stone, and
		// dodgeClips follows the same index.
		steps.soundTags = new string[] { "Grass", "Stone" };
		steps.soundClips = new AudioClip[] { grass, stone };
		steps.dodgeClips = new AudioClip[] { new AudioClip { name = "Grass dodge" }, new AudioClip { name = "Stone dodge" } };
		steps.defaultClip = fallback;
		Texture2D meadow = new Texture2D();
		// A terrain painted with this texture selects sound index 0, grass.
		steps.soundByTexture = new TextureIndexer[] { new TextureIndexer { texture = meadow, soundIndex = 0 } };
		// Tagging the floor "Stone" sets the sound heard at the start position.
		root.transform.Find("Floor").tag = "Stone";
		GameObject ground = Under(root, "Terrain");
		// The terrain covers x 75 to 85 and the plain x -85 to -75, so standing at 80 or -80 the
		// player touches only that ground.
		ground.transform.position = new Vector3(80f, -0.5f, 0f);
		ground.transform.localScale = new Vector3(10f, 1f, 10f);
		ground.AddComponent<BoxCollider>();
		ground.AddComponent<Terrain>().terrainData = new TerrainData { splatPrototypes = new SplatPrototype[] { new SplatPrototype { texture = meadow } } };
		GameObject plain = Under(root, "Plain");
		plain.transform.position = new Vector3(-80f, -0.5f, 0f);
		plain.transform.localScale = new Vector3(10f, 1f, 10f);
		plain.AddComponent<BoxCollider>();
		// "Wood" is not in soundTags, so this ground gives defaultClip.
		plain.tag = "Wood";
		PlayerAnimationController anims = player.GetComponent<PlayerAnimationController>();
		anims.arrAnimInfo = new AnimInfo[] { Fill(new AnimInfo("run")), Fill(new AnimInfo("land")), Fill(new AnimInfo("dodge")) };
		foreach (AnimInfo info in anims.arrAnimInfo)
			info.arrSoundWnds = new SoundAnimWindow[] { Fill(new SoundAnimWindow(new AudioClip { name = "Step" })) };
		Play();
		Assert.Equal(stone, anims.arrAnimInfo[0].arrSoundWnds[0].acSound);
		Assert.Equal("Stone dodge", anims.arrAnimInfo[2].arrSoundWnds[0].acSound.name);
		player.transform.position = new Vector3(80f, 0f, 0f);
		Frames(3);
		Assert.Equal(grass, anims.arrAnimInfo[0].arrSoundWnds[0].acSound);
		player.transform.position = new Vector3(-80f, 0f, 0f);
		Frames(3);
		Assert.Equal(fallback, anims.arrAnimInfo[1].arrSoundWnds[0].acSound);
		AudioClip water = new AudioClip { name = "Water" };
		// A forced clip replaces the ground's clip, even while standing on tagged ground.
		steps.ForceSound(water);
		Frames(3);
		Assert.Equal(water, anims.arrAnimInfo[0].arrSoundWnds[0].acSound);
	}
}
