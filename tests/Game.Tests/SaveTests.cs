/*
 * Tests of issue 14: saving at a checkpoint and loading it, Steam cloud and achievements, story
 * switches changing the world, and the area events of the level managers. SaveScene builds what the
 * scenes would hold: the PersistentData object with its inspector tables, the title's menu level,
 * and a level with camera, bars, level manager and the player prefabs it spawns.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public abstract class SaveScene : GameTest
{
	/// <summary>The scene being built: its objects wake together when Load activates it.</summary>
	protected GameObject root;

	/// <summary>A component on a new object of the scene, its inspector fields set before Awake.</summary>
	protected T In<T>(string name, Action<T> fields = null) where T : Component
	{
		if (root == null)
		{
			root = new GameObject("scene");
			root.SetActive(false);
		}
		GameObject go = new GameObject(name);
		go.transform.parent = root.transform;
		T c = go.AddComponent<T>();
		fields?.Invoke(c);
		return c;
	}

	/// <summary>Wakes the scene as the engine loads one: no serialised array left null, then Awake.</summary>
	protected void Load()
	{
		Serialized(root);
		root.SetActive(true);
		root = null;
		Frames(1);
	}

	static GameObject Serialized(GameObject go)
	{
		foreach (Component c in go.GetComponentsInChildren<Component>(true))
			for (Type t = c.GetType(); t.Assembly == typeof(PersistentData).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (f.FieldType.IsArray && f.GetValue(c) == null && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
						f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
		return go;
	}

	/// <summary>The PersistentData object of the first scene, with its sphere table and item list.</summary>
	protected static PersistentData Data(bool dlc = false)
	{
		GameObject go = new GameObject("PersistentData");
		go.SetActive(false);
		PersistentData pd = go.AddComponent<PersistentData>();
		pd.isDlc = dlc;
		pd.Switchs = new PersistentSwitchs();
		pd.SphereTable = Enum.GetValues(typeof(ImproveSkill)).Cast<ImproveSkill>().Select(s => { LvlImprove l = new LvlImprove { skill = s, lvlReq = new int[0], linkDependencia = new ImproveLink[0] }; l.Reset(); return l; }).ToArray();
		pd.allGear = Enumerable.Range(0, 160).Select(i => new Gear { id = i, buffs = new Buffs[0] }).ToArray();
		Serialized(go).SetActive(true);
		return pd;
	}

	/// <summary>A new game in that slot, as the title's new-game button starts it.</summary>
	protected PersistentData NewGame(int slot, bool dlc = false)
	{
		PersistentData pd = Data(dlc);
		Menu();
		pd.Slot = slot;
		pd.ResetAllData();
		pd.PresetSkills();
		pd.SaveWithFullHealth();
		return pd;
	}

	/// <summary>The title scene's level object, a menu.</summary>
	protected LevelEnemies Menu()
	{
		LevelEnemies menu = In<LevelEnemies>("Menu", l => { l.isMenu = true; l.counterFps = new GameObject("fps"); });
		Load();
		return menu;
	}

	static GameObject Player(string name, bool bearer)
	{
		GameObject go = Resources.Load<GameObject>("PrefabPlayers/" + name);
		foreach (Type t in new[] { typeof(CharacterController), typeof(AudioSource), typeof(PlayerAttributes), typeof(PlayerBehaviour), typeof(PlayerAnimationController) })
			go.AddComponent(t);
		go.tag = "Player";
		new GameObject("model", typeof(Animator)).transform.parent = go.transform;
		new GameObject("ClosedZone Light", typeof(Light)).transform.parent = go.transform;
		go.GetComponent<PlayerAttributes>().isTheBearer = bearer;
		return Serialized(go);
	}

	/// <summary>
	/// Loads the named level and adds its camera, bars and level object to the scene; the level
	/// object spawns the player prefabs when Load wakes the scene.
	/// </summary>
	protected LevelEnemies Level(string name)
	{
		Application.LoadLevel(name);
		Frames(1);
		In<Camera>("Main Camera").tag = "MainCamera";
		root.transform.Find("Main Camera").gameObject.AddComponent<MouseCamera>();
		In<BarManager>("Bars", b => {
			b.hpBar = Make<UIFilledSprite>("hp"); b.redHpBar = Make<UIFilledSprite>("redhp");
			b.ki = Make<UIFilledSprite>("ki"); b.redKi = Make<UIFilledSprite>("redki");
			b.zeon = Make<UIFilledSprite>("zeon"); b.redZeon = Make<UIFilledSprite>("redzeon");
			b.bearerFace = new GameObject("bearer face"); b.ergoFace = new GameObject("ergo face"); b.namelessFace = new GameObject("nameless face");
			b.zeonParticlesParent = new GameObject("zeon particles");
			b.comboParent = new GameObject("combo");
			b.comboTiers = new int[] { 0 };
		});
		In<MusicHandler>("Music").gameObject.AddComponent<AudioSource>();
		In<TextManager>("Texts", t => {
			t.title = Deep<UILabel>("title");
			t.talkBackground = Deep<UISprite>("talk background");
			t.souls = Make<UILabel>("souls");
			t.leftModels = In<ConversationModelsPool>("left models");
			t.rightModels = In<ConversationModelsPool>("right models");
			t.leftModels.transform.parent = t.rightModels.transform.parent = In<Camera>("models camera").transform;
			t.unasignedPoints = new GameObject("points");
			t.levelUp = new GameObject("level up");
		});
		Player("bearer prefab", true);
		Player("ergo prefab", false);
		Player("Nameless Player", true);
		GameObject gui = new GameObject("gui");
		return In<LevelEnemies>("Level", l => {
			l.counterFps = new GameObject("fps");
			l.pauseMenu = Resources.Load<GameObject>("pause");
			l.playerBar = new GameObject("player bar");
			l.playerBar.transform.parent = gui.transform;
			l.goMainMenu = In<ChangeScene>("reload");
			l.savingImage = new GameObject("saving");
			l.hideLevelTitle = true;
		});
	}

	/// <summary>A widget two levels down a panel, as the HUD holds its labels.</summary>
	static T Deep<T>(string name) where T : Component
	{
		T widget = Make<T>(name);
		widget.transform.parent = new GameObject(name + " frame").transform;
		widget.transform.parent.parent = new GameObject(name + " panel").transform;
		return widget;
	}

	/// <summary>A checkpoint of the scene: a trigger box with its spawn point.</summary>
	protected CheckPoint Checkpoint(string name, Vector3 at)
	{
		CheckPoint cp = In<CheckPoint>(name, c => {
			c.spawnPoint = new GameObject(name + " spawn");
			c.spawnPoint.transform.position = at + Vector3.forward;
			c.transform.position = at;
		});
		BoxCollider box = cp.gameObject.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(4, 4, 4);
		return cp;
	}

	protected static void Walk(GameObject player, Vector3 to)
	{
		player.transform.position = to;
		Frames(2);
	}
}

public class SaveCheckpointTests : SaveScene
{
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void EnteringACheckpointSavesTheRunAndContinueRestoresIt(bool dlc)
	{
		PersistentData pd = NewGame(2, dlc);
		LevelEnemies level = Level("Alcantarillas");
		CheckPoint cp = Checkpoint("CheckPoint Sewer", new Vector3(10, 0, 0));
		Load();
		pd.Exp(2300, true);
		pd.coins = 500;
		pd.AddToInventory(7);
		pd.AddToInventory(7);
		pd.AddToInventory(9);
		pd.setGear(12, 0, true);
		pd.Switchs.SetValue(E_PSwitchs.SEWER_BLACK, 5);
		Seconds(3);
		level.PlayerGObj.GetComponent<PlayerAttributes>().Health = 9000;
		if (!dlc)
			level.GetErgo().GetComponent<PlayerAttributes>().Health = 5000;
		Walk(level.PlayerGObj, cp.transform.position);

		Restart();
		pd = Data(dlc);
		Menu();
		pd.Slot = 2;
		pd.ResetAllData();
		pd.LoadGame(2, true);
		Assert.Equal(("Alcantarillas", "CheckPoint Sewer"), (pd.currLevel, pd.entryPoint));
		Assert.Equal((3, 2300f, 500), (pd.GetPlayerLevel(), pd.totalExp, pd.coins));
		Assert.Equal(dlc ? new[] { 154, 7, 9 } : new[] { 7, 9 }, pd.CheckInventory());
		Assert.Equal((2, 1), (pd.allGear[7].amount, pd.allGear[9].amount));
		Assert.Equal(dlc ? new[] { 12, -1, -1, -1, -1 } : new[] { 12, -1, -1, -1 }, pd.GetGear(true));
		Assert.Equal(5, pd.Switchs.GetValue(E_PSwitchs.SEWER_BLACK));
		Assert.InRange(pd.GetCurrHealth(true), 9000f, 9001f);
		if (!dlc)
			Assert.InRange(pd.GetCurrHealth(false), 5000f, 5002f);
		Assert.InRange(Get<int>(pd, "playedTime"), 3, 4);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void DyingOrContinuingReloadsTheCheckpoint(bool byPit)
	{
		PersistentData pd = NewGame(1);
		LevelEnemies level = Level("Catedral");
		CheckPoint cp = Checkpoint("CheckPoint Nave", new Vector3(10, 0, 0));
		KillToCheckpoint pit = In<KillToCheckpoint>("pit", k => k.transform.position = new Vector3(-10, 0, 0));
		pit.gameObject.AddComponent<BoxCollider>().isTrigger = true;
		Load();
		pd.coins = 100;
		Walk(level.PlayerGObj, cp.transform.position);
		pd.coins = 900;
		pd.Switchs.Active(E_PSwitchs.KAME_SWITCHER);
		if (byPit)
			Walk(level.PlayerGObj, pit.transform.position);
		else
			Make<Continue>("continue").RestartFromCheckPoint();
		Seconds(1.5f);
		Assert.True(level == null);
		Assert.Equal(("Catedral", "CheckPoint Nave"), (Application.loadedLevelName, pd.entryPoint));
		Assert.Equal(100, pd.coins);
		Assert.False(pd.Switchs.IsActive(E_PSwitchs.KAME_SWITCHER));
	}

	[Fact]
	public void TheCheatWindowsCheckpointButtonMovesThePlayerThere()
	{
		PersistentData pd = Data();
		LevelEnemies level = Level("Catedral");
		Checkpoint("CheckPoint Nave", new Vector3(10, 0, 0));
		Checkpoint("CheckPoint Torre", new Vector3(50, 0, 30));
		GameObject window = Resources.Load<GameObject>("cheats");
		UICheckpointCheats cheats = window.AddComponent<UICheckpointCheats>();
		cheats.buttonRef = new GameObject("button", typeof(UILabel), typeof(GoToCheckPointButton)).GetComponent<GoToCheckPointButton>();
		cheats.buttonRef.spawnName = cheats.buttonRef.GetComponent<UILabel>();
		cheats.buttonRef.transform.parent = window.transform;
		level.cheatsMenu = window;
		Load();
		Press(KeyCode.Delete);
		Assert.True(level.IsPaused);
		GameObject button = GameObject.FindObjectsOfType<GoToCheckPointButton>().Single(b => b.spawnName.text == "CheckPoint Torre").gameObject;
		button.SendMessage("OnClick");
		Frames(1);
		Assert.Equal("CheckPoint Torre", pd.entryPoint);
		Vector3 at = level.PlayerGObj.transform.position;
		Assert.Equal((50f, 31f), (at.x, at.z));
		Assert.False(level.IsPaused);
		Assert.False(button.activeInHierarchy);
	}

	[Theory]
	[InlineData("disabled", false)]
	[InlineData("dead", false)]
	[InlineData("forced", true)]
	public void ACheckpointSavesNothingWhileDisabledOrThePlayerDead(string state, bool saves)
	{
		PersistentData pd = NewGame(1);
		LevelEnemies level = Level("Catedral");
		CheckPoint cp = Checkpoint("CheckPoint Nave", new Vector3(10, 0, 0));
		Load();
		if (state == "dead")
			level.PlayerGObj.GetComponent<PlayerAttributes>().Health = 0;
		else
			cp.Disable();
		if (state == "forced")
			cp.ForceSave();
		Walk(level.PlayerGObj, cp.transform.position);
		Assert.Equal(saves, PlayerPrefs.GetString("currentPlace1", "") != "");
	}

	[Theory]
	[InlineData(false, 300, "CheckPoint Boss")]
	[InlineData(true, 100, "CheckPoint Nave")]
	public void ABossCheckpointKeepsItsSnapshotUnlessContinueIgnoresIt(bool ignoreBossSave, int coins, string entry)
	{
		PersistentData pd = NewGame(1);
		LevelEnemies level = Level("Catedral");
		CheckPoint cp = Checkpoint("CheckPoint Nave", new Vector3(10, 0, 0));
		CheckPoint boss = Checkpoint("CheckPoint Boss", new Vector3(40, 0, 0));
		boss.saveGame = false;
		Load();
		pd.coins = 100;
		Walk(level.PlayerGObj, cp.transform.position);
		pd.coins = 300;
		boss.SendMessage("SetCheckPoint");
		pd.coins = 900;
		Make<Continue>("continue").ignoreBossSave = ignoreBossSave;
		GameObject.FindObjectOfType<Continue>().RestartFromCheckPoint();
		Assert.Equal((coins, entry), (pd.coins, pd.entryPoint));
		Assert.StartsWith("Catedral;CheckPoint Nave;", PlayerPrefs.GetString("currentPlace1"));
	}
}

public class SaveSteamTests : SaveScene
{
	[Theory]
	[InlineData("10:00  01/01/2001", 777)]
	[InlineData("10:00  01/01/2999", 5)]
	public void SavesGoToTheCloudAndANewerCloudFileComesBackAtStart(string localDate, int coins)
	{
		PersistentData pd = NewGame(3);
		LevelEnemies level = Level("Catedral");
		CheckPoint cp = Checkpoint("CheckPoint Nave", new Vector3(10, 0, 0));
		Load();
		pd.coins = 777;
		Walk(level.PlayerGObj, cp.transform.position);
		string[] cloud = File.ReadAllText(Path.Combine(dataFolder, "steam-remote", "gomsave.dat")).Split('$');
		Assert.Equal(6, cloud.Length);
		Assert.StartsWith("3+", cloud[0]);
		Assert.Contains("+777+Catedral;CheckPoint Nave;", cloud[3]);

		PlayerPrefs.SetString("dateString3", localDate);
		PlayerPrefs.SetInt("coins3", 5);
		Restart();
		Data();
		Assert.Equal(coins, PlayerPrefs.GetInt("coins3", 0));
	}

	[Fact]
	public void AchievementProgressIsKeptAndUnlocksOnSteam()
	{
		PersistentSwitchs switchs = Data().Switchs;
		switchs.SetAchievement(Achievements.DLC_CONVERSATIONS, SwitchTriggerType.IncreaseUpTo, 3, 7);
		Assert.False(switchs.AchievementEarned(Achievements.DLC_CONVERSATIONS, SwitchValue.GreaterOrEqual, 7, 7));
		Assert.Equal(3, SteamStat("DLC_CONVERSATIONSSTAT"));
		switchs.SetAchievement(Achievements.DLC_CONVERSATIONS, SwitchTriggerType.IncreaseUpTo, 7, 7);
		switchs.SetAchievement(Achievements.DLC_GRANDMAISTER, SwitchTriggerType.IncreaseUpTo, 2, 4);
		Assert.True(switchs.AchievementEarned(Achievements.DLC_CONVERSATIONS, SwitchValue.GreaterOrEqual, 7, 7));
		Assert.False(switchs.AchievementEarned(Achievements.DLC_GRANDMAISTER, SwitchValue.GreaterOrEqual, 4, 4));
		Assert.Equal(6.0, switchs.getPercentage());
		PersistentData.pData.SaveGameConfig();

		Restart();
		switchs = Data().Switchs;
		Assert.Equal(6.0, switchs.getPercentage());
		Assert.True(switchs.AchievementEarned(Achievements.DLC_CONVERSATIONS, SwitchValue.GreaterOrEqual, 7, 7));
	}

	/// <summary>A stat as the Steam stand-in holds it for the user.</summary>
	static int SteamStat(string name)
	{
		var stats = (System.Collections.Generic.Dictionary<string, int>)typeof(Steamworks.SteamUserStats).GetField("stats", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		return stats[name];
	}
}
