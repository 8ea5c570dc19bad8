/*
 * Tests of issue 18: texts through the text tables, dialogue and cutscenes, the HUD bars and floating
 * numbers, music and sound volumes. TextLevel builds what a level scene holds for these jobs (the
 * persistent data, the main camera, the HUD with its text manager and bar manager, the player and the
 * level) under one inactive root, so that, as when a scene loads, every object exists before any Awake.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public abstract class TextLevel : GameTest, IDisposable
{
	protected PersistentData pData;
	readonly System.IO.StringWriter errors = new System.IO.StringWriter();

	protected TextLevel()
	{
		Console.SetError(errors);
	}

	public new void Dispose()
	{
		System.IO.File.AppendAllText("/tmp/text-errors.txt", GetType().Name + ":\n" + errors);
		base.Dispose();
	}
	protected GameObject root, player, guiRoot;
	protected TextManager txt;
	protected BarManager bars;
	protected LevelEnemies level;
	protected MouseCamera cam;

	/// <summary>The persistent data object of the title scene, kept across levels, with its inspector data.</summary>
	protected PersistentData MakePersistentData(bool dlc = true)
	{
		GameObject go = new GameObject("PersistentData");
		go.SetActive(false);
		pData = Add<PersistentData>(go);
		pData.isDlc = dlc;
		List<LvlImprove> spheres = new List<LvlImprove>();
		foreach (ImproveSkill s in Enum.GetValues(typeof(ImproveSkill)))
			spheres.Add(Fill(new LvlImprove { skill = s, link = s }));
		pData.SphereTable = spheres.ToArray();
		pData.keysInfo = new KeyCommand[] { Key("attack", KeyCode.J), Key("jump", KeyCode.Space), Key("dodge", KeyCode.K),
			Key("transformation", KeyCode.LeftShift), Key("inventory", KeyCode.I), Key("nexttarget", KeyCode.Tab) };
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
		if (pData == null)
			MakePersistentData();
		root = new GameObject("Scene");
		root.SetActive(false);

		GameObject camGo = Under(root, "Main Camera");
		camGo.tag = "MainCamera";
		camGo.AddComponent<Camera>();
		camGo.AddComponent<Animation>();
		cam = Add<MouseCamera>(camGo);

		guiRoot = Under(root, "GUI");
		GameObject guiCam = Under(guiRoot, "GUI Camera");
		txt = Add<TextManager>(guiRoot);
		txt.guiCam = guiCam.AddComponent<Camera>();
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
		txt.nextText = Under(guiRoot, "nextText");
		txt.interactText = Widget<UILabel>("interactText");
		txt.skip = Under(guiRoot, "skip");
		txt.souls = Widget<UILabel>("souls");
		txt.exp = Widget<UILabel>("exp");
		txt.unasignedPoints = Under(guiRoot, "unasignedPoints");
		txt.levelUp = Under(guiRoot, "levelUp");
		txt.optionParent = Under(guiRoot, "options");
		txt.optionBack = Add<MenuBack>(txt.optionParent);
		txt.questionTitle = Widget<UILabel>("questionTitle");
		txt.questionLabels = new UILabel[] { Widget<UILabel>("question0"), Widget<UILabel>("question1"), Widget<UILabel>("question2") };
		txt.decisionParent = Under(guiRoot, "decisions");
		txt.decisionBack = Add<MenuBack>(txt.decisionParent);
		txt.decisionLabels = new UILabel[] { Widget<UILabel>("decision0"), Widget<UILabel>("decision1") };
		txt.leftModels = Add<ConversationModelsPool>(Under(Under(Under(guiRoot, "models"), "left"), "pool"));
		txt.rightModels = Add<ConversationModelsPool>(Under(guiRoot, "right models"));
		txt.dmgNum = Widget<UILabel>("dmgNum");
		Add<UIFloatingNumber>(txt.dmgNum.gameObject);
		txt.dmgNum.gameObject.SetActive(false);

		bars = Add<BarManager>(guiRoot);
		bars.hpBar = Widget<UIFilledSprite>("hp");
		bars.redHpBar = Widget<UIFilledSprite>("redHp");
		bars.ki = Widget<UIFilledSprite>("ki");
		bars.redKi = Widget<UIFilledSprite>("redKi");
		bars.zeon = Widget<UIFilledSprite>("zeon");
		bars.redZeon = Widget<UIFilledSprite>("redZeon");
		bars.bearerFace = Under(guiRoot, "bearerFace");
		bars.ergoFace = Under(guiRoot, "ergoFace");
		bars.namelessFace = Under(guiRoot, "namelessFace");
		bars.kiParticlesParent = Under(guiRoot, "kiParticles");
		bars.zeonParticlesParent = Under(guiRoot, "zeonParticles");
		bars.bossPanel = Under(guiRoot, "bossPanel");
		bars.bossHP = Widget<UIFilledSprite>("bossHp");
		bars.bossRedHP = Widget<UIFilledSprite>("bossRedHp");
		bars.bossGUI = Widget<UISprite>("bossGui");
		bars.bossLabel = Widget<UILabel>("bossLabel");
		bars.iconGrid = Add<UIGrid>(Under(guiRoot, "icons"));
		bars.dizzy = Under(guiRoot, "dizzy");
		bars.comboParent = Under(guiRoot, "combo");
		bars.trueComboParent = Under(guiRoot, "trueCombo");
		bars.comboLabels = new UILabel[] { Widget<UILabel>("comboTier"), Widget<UILabel>("comboScore"), Widget<UILabel>("comboMult") };
		bars.comboBar = Widget<UISprite>("comboBar");
		bars.comboTiers = new int[] { 0, 100, 250 };
		bars.comboDecreaseSpeed = new float[] { 0f, 20f, 40f };
		bars.comboLevels = new string[] { "", "dlc_TombEncount_5", "dlc_InquFight_4" };
		bars.comboMults = new float[] { 1f, 1.5f, 2f };

		player = Under(root, "Player");
		player.tag = "Player";
		player.transform.position = new Vector3(0f, 0.01f, 0f);
		CharacterController cc = player.AddComponent<CharacterController>();
		cc.center = new Vector3(0f, 1f, 0f);
		player.AddComponent<Animator>();
		player.AddComponent<AudioSource>();
		Add<PlayerAttributes>(player);
		Add<PlayerBehaviour>(player);
		PlayerAnimationController anims = Add<PlayerAnimationController>(player);
		anims.groundLayer = ~0;
		anims.jumpSpeed = -10f;
		Under(player, "ClosedZone Light").AddComponent<Light>();
		GameObject floor = Under(root, "Floor");
		floor.transform.position = new Vector3(0f, -0.5f, 0f);
		floor.transform.localScale = new Vector3(100f, 1f, 100f);
		floor.AddComponent<BoxCollider>();

		GameObject lvl = Under(root, "Level");
		level = Add<LevelEnemies>(lvl);
		level.specialBearerGob = player;
		level.counterFps = Under(lvl, "fps");
		level.pauseMenu = new GameObject("Pause Menu");
		level.playerBar = Under(guiRoot, "playerBar");
		level.bossBar = Under(guiRoot, "bossBar");
		level.titleLabel = Widget<UILabel>("levelTitle");
		level.subtitleLabel = Widget<UILabel>("levelSubtitle");
		level.levelTitle = level.titleLabel.transform.parent.gameObject.AddComponent<Animator>();
		level.hideLevelTitle = true;
	}

	protected MusicHandler MakeMusic()
	{
		GameObject go = Under(root, "Music");
		go.AddComponent<AudioSource>();
		MusicHandler music = Add<MusicHandler>(go);
		music.mainTheme = new AudioClip { name = "Main", length = 60f };
		music.battleTheme = new AudioClip { name = "Battle", length = 60f };
		return music;
	}

	/// <summary>Loads the scene built by MakeLevel and lets the player land and get control.</summary>
	protected void Play()
	{
		root.SetActive(true);
		Seconds(2.5f);
	}

	protected static GameObject Under(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>A widget in its own panel: the text manager shows and hides a widget through its grandparent.</summary>
	protected T Widget<T>(string name) where T : Component
	{
		return Under(Under(Under(guiRoot, name + " panel"), name + " box"), name).AddComponent<T>();
	}

	Animation CutsceneBar(string side)
	{
		Animation bar = Widget<Animation>(side + " bar");
		foreach (string clip in new string[] { "barras cutscene " + side, "barras cutscene " + side + " reverse" })
			bar.AddClip(new AnimationClip { name = clip, length = 0.5f }, clip);
		return bar;
	}

	/// <summary>Adds a component as a scene would hold it: serialised arrays, lists and strings empty, serialisable classes made.</summary>
	protected static T Add<T>(GameObject go) where T : Component
	{
		return Fill(go.AddComponent<T>());
	}

	protected static T Fill<T>(T obj)
	{
		for (Type t = obj.GetType(); t != null && t.Assembly == typeof(PersistentData).Assembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Type ft = f.FieldType;
				if (f.GetValue(obj) != null || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
					continue;
				if (ft == typeof(string))
					f.SetValue(obj, "");
				else if (ft.IsArray)
					f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
					f.SetValue(obj, Activator.CreateInstance(ft));
				else if (ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null)
					f.SetValue(obj, Activator.CreateInstance(ft));
			}
		return obj;
	}

	protected static bool Shown(Component widget)
	{
		return widget.transform.parent.parent.gameObject.activeSelf;
	}
}

public class TextDialogueTests : TextLevel
{
	static CutsceneAction Act(ActionType type, string name, string info = "", bool needsInput = false)
	{
		CutsceneAction a = Fill(new CutsceneAction(name, type));
		a.info = info;
		a.needsInputToContinue = needsInput;
		a.minDuration = 0f;
		return a;
	}

	InteractArea TalkBox(params CutsceneAction[] actions)
	{
		GameObject box = Under(root, "Talk box");
		box.transform.localScale = new Vector3(4f, 4f, 4f);
		box.AddComponent<BoxCollider>().isTrigger = true;
		box.AddComponent<AudioSource>();
		InteractArea area = Add<InteractArea>(box);
		area.interactTextId = "InteractOpen";
		area.cutscene = Add<CutscenePlayer>(Under(box, "Cutscene"));
		area.cutscene.actions = actions;
		return area;
	}

	[Fact]
	public void TalkBoxRunsItsActionsInOrderAndRestoresWhatItHid()
	{
		MakeLevel();
		MusicHandler music = MakeMusic();
		Resources.Load<AudioClip>("Music/Boss").length = 60f;
		cam.GetComponent<Animation>().AddClip(new AnimationClip { name = "pan", length = 1f }, "pan");
		GameObject door = Under(root, "Door");
		InteractArea area = TalkBox(
			Act(ActionType.SetText, "dlc_TombEncount_5", "dlc_Malakiel", true),
			Act(ActionType.PlayCameraOnce, "pan"),
			Act(ActionType.SetMusic, "Boss"),
			Act(ActionType.DeactivateGameObject, "Door"),
			Act(ActionType.TyppingText, "dlc_helprametek5", "", true));
		area.cutscene.actions[3].target = door;
		area.cutscene.blockPlayerControl = true;
		area.cutscene.showInferiorBar = true;
		area.triggerSwitch = E_PSwitchs.PS_DUNGEON2A1;
		area.destroyOnSwitch = false;
		PersistentData.language = "ESP";
		Play();
		Assert.True(Shown(txt.interactText));
		Assert.Equal("L.Shift / pad_rbump: Abrir", txt.interactText.text);

		Press(KeyCode.LeftShift);
		Frames(3);
		Assert.True(txt.ShowingGui);
		Assert.Equal("Como desees.", txt.text.text);
		Assert.Equal("Inquisidor Malakiel", txt.title.text);
		Assert.True(Shown(txt.inferiorCutsceneBar));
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
		Assert.Equal("Boss", music.GetComponent<AudioSource>().clip.name);
		Press(KeyCode.J);
		Seconds(1f);
		Assert.False(txt.ShowingGui);
		Assert.False(Shown(txt.inferiorCutsceneBar));
		Assert.False(cam.otherMovingCamera);
		Assert.True(level.playerHasControl);
		Assert.Equal(1, pData.Switchs.GetValue(E_PSwitchs.PS_DUNGEON2A1));
	}
}
