/*
 * Tests of saving at a checkpoint and loading it, Steam cloud and achievements, story
 * switches changing the world, and the area events of the level managers. SaveScene builds what the
 * scenes would hold: the PersistentData object with its inspector tables, the title's menu level,
 * and a level with camera, bars, level manager and the player prefabs it spawns.
 */
#pragma warning disable 612, 618
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Base for the save tests: it builds a scene from code and wakes it in one step. Each scene object
/// is made under one inactive root, so the tests set inspector fields before any Awake runs. Load
/// then activates the root, and the next Go starts a new root. PersistentData is built apart from
/// any root, so it is not part of the scene that Load wakes.
/// </summary>
public abstract class SaveScene : GameTest
{
	/// <summary>The scene being built: its objects wake together when Load activates it.</summary>
	protected GameObject root;

	/// <summary>A new object of the scene holding the given components.</summary>
	protected GameObject Go(string name, params Type[] components)
	{
		// The root is made inactive, so every child added under it is inactive in the hierarchy.
		// AddComponent on those children therefore runs no Awake or OnEnable until Load activates
		// the root.
		if (root == null)
		{
			root = new GameObject("scene");
			root.SetActive(false);
		}
		// Components are added only after the object is parented under the inactive root. Added
		// before that, they would wake at once on a top-level active object.
		GameObject go = new GameObject(name);
		go.transform.parent = root.transform;
		foreach (Type t in components)
			go.AddComponent(t);
		return go;
	}

	/// <summary>A component on a new object of the scene, its inspector fields set before Awake.</summary>
	protected T In<T>(string name, Action<T> fields = null) where T : Component
	{
		// The object is under the inactive root before the component is added. So the fields
		// callback below runs while the component has not yet had Awake, as inspector values would
		// be.
		GameObject go = Go(name);
		T c = go.AddComponent<T>();
		fields?.Invoke(c);
		return c;
	}

	/// <summary>Wakes the scene as the engine loads one: every object is there before the first Awake.</summary>
	protected void Load()
	{
		// Activating the root wakes every child in one pass, so each manager can find the others
		// in its Awake. Clearing root means the next Go or In starts a fresh scene. Load therefore
		// needs at least one Go or In since the last Load, or root is null here.
		root.SetActive(true);
		root = null;
		Frames(1);
	}

	/// <summary>The PersistentData object of the first scene, with its sphere table and item list.</summary>
	protected static PersistentData Data(bool dlc = false)
	{
		// The object stays inactive while isDlc and the two tables are set, so its Awake already
		// sees them.
		GameObject go = new GameObject("PersistentData");
		go.SetActive(false);
		PersistentData pd = go.AddComponent<PersistentData>();
		pd.isDlc = dlc;
		// The table holds one LvlImprove for each ImproveSkill value, and each is Reset before
		// use. FindSphere in the checkpoint test looks up its entry by skill.
		pd.SphereTable = Enum.GetValues(typeof(ImproveSkill)).Cast<ImproveSkill>().Select(s => { LvlImprove l = new LvlImprove { skill = s }; l.Reset(); return l; }).ToArray();
		// Each gear entry's id equals its index, which is why tests can reach a gear id directly
		// as allGear[id], for example allGear[64].
		pd.allGear = Enumerable.Range(0, 160).Select(i => new Gear { id = i }).ToArray();
		go.SetActive(true);
		return pd;
	}

	/// <summary>A new game in that slot, as the title's new-game button starts it.</summary>
	protected PersistentData NewGame(int slot, bool dlc = false)
	{
		// PersistentData is built before the menu level, as in the title scene, so the menu finds
		// it when Load wakes it.
		PersistentData pd = Data(dlc);
		Menu();
		// Slot is set before ResetAllData and SaveWithFullHealth, so both act on that slot. Tests
		// later read the same slot back, through LoadGame or the PlayerPrefs keys ending in the
		// slot number.
		pd.Slot = slot;
		pd.ResetAllData();
		pd.PresetSkills();
		pd.SaveWithFullHealth();
		return pd;
	}

	/// <summary>The title scene's level object, a menu.</summary>
	protected LevelEnemies Menu()
	{
		// counterFps is a plain top-level object outside the scene root, so it exists and is
		// active before the menu wakes.
		LevelEnemies menu = In<LevelEnemies>("Menu", l => { l.isMenu = true; l.counterFps = new GameObject("fps"); });
		Load();
		return menu;
	}

	/// <summary>
	/// The components, tag and children go on the object that Resources.Load returns, before Load
	/// wakes the level object that spawns it. Bearer and Nameless are both built with isTheBearer
	/// true, and ergo with false.
	/// </summary>
	static GameObject Player(string name, bool bearer)
	{
		GameObject go = Resources.Load<GameObject>("PrefabPlayers/" + name);
		foreach (Type t in new[] { typeof(CharacterController), typeof(AudioSource), typeof(PlayerAttributes), typeof(PlayerBehaviour), typeof(PlayerAnimationController) })
			go.AddComponent(t);
		go.tag = "Player";
		new GameObject("model", typeof(Animator)).transform.parent = go.transform;
		new GameObject("ClosedZone Light", typeof(Light)).transform.parent = go.transform;
		go.GetComponent<PlayerAttributes>().isTheBearer = bearer;
		return go;
	}

	/// <summary>
	/// Loads the named level and adds its camera, bars and level object to the scene; the level
	/// object spawns the player prefabs when Load wakes the scene.
	/// </summary>
	protected LevelEnemies Level(string name)
	{
		// The level load finishes only on a later frame, so one frame passes before anything is
		// built. Objects made before the load would be destroyed with the old scene.
		Application.LoadLevel(name);
		Frames(1);
		// The MainCamera tag is what lets Camera.main find this camera.
		Go("Main Camera", typeof(Camera), typeof(MouseCamera)).tag = "MainCamera";
		// Each HUD bar, face and combo parent gets its own object. comboTiers holds a single tier
		// at zero.
		In<BarManager>("Bars", b => {
			b.hpBar = Make<UIFilledSprite>("hp"); b.redHpBar = Make<UIFilledSprite>("redhp");
			b.ki = Make<UIFilledSprite>("ki"); b.redKi = Make<UIFilledSprite>("redki");
			b.zeon = Make<UIFilledSprite>("zeon"); b.redZeon = Make<UIFilledSprite>("redzeon");
			b.bearerFace = new GameObject("bearer face"); b.ergoFace = new GameObject("ergo face"); b.namelessFace = new GameObject("nameless face");
			b.zeonParticlesParent = new GameObject("zeon particles");
			b.comboParent = new GameObject("combo");
			b.trueComboParent = new GameObject("combo bar");
			b.comboTiers = new int[] { 0 };
		});
		In<MusicHandler>("Music").gameObject.AddComponent<AudioSource>();
		// title and talkBackground are built with Deep, so each has a frame and a panel above it.
		// The other labels come straight from Make. fullText starts hidden.
		In<TextManager>("Texts", t => {
			t.title = Deep<UILabel>("title");
			t.talkBackground = Deep<UISprite>("talk background");
			t.souls = Make<UILabel>("souls");
			t.text = Make<UILabel>("text");
			t.biggerText = Make<UILabel>("bigger text");
			t.titleRight = Make<UILabel>("title right");
			t.fullText = Make<UILabel>("full text");
			t.fullText.gameObject.SetActive(false);
			t.optionParent = new GameObject("options");
			t.leftModels = In<ConversationModelsPool>("left models");
			t.rightModels = In<ConversationModelsPool>("right models");
			// The chained assignment puts both model pools under one camera object. In creates
			// that camera inside the scene root.
			t.leftModels.transform.parent = t.rightModels.transform.parent = In<Camera>("models camera").transform;
			t.unasignedPoints = new GameObject("points");
			t.levelUp = new GameObject("level up");
		});
		Player("bearer prefab", true);
		Player("ergo prefab", false);
		Player("Nameless Player", true);
		// gui is a top-level object outside the scene root. playerBar and the gui camera hang
		// under it.
		GameObject gui = new GameObject("gui");
		return In<LevelEnemies>("Level", l => {
			l.counterFps = new GameObject("fps");
			l.pauseMenu = Resources.Load<GameObject>("pause");
			l.playerBar = new GameObject("player bar");
			l.playerBar.transform.parent = gui.transform;
			// The nested initializer sets parent on the new object's existing transform. It does
			// not replace the transform.
			l.baseCamera = new GameObject("gui camera") { transform = { parent = gui.transform } }.transform;
			// goMainMenu is a ChangeScene inside the scene, so it wakes together with the level
			// object.
			l.goMainMenu = In<ChangeScene>("reload");
			l.savingImage = new GameObject("saving");
			l.hideLevelTitle = true;
		});
	}

	/// <summary>A widget two levels down a panel, as the HUD holds its labels.</summary>
	static T Deep<T>(string name) where T : Component
	{
		// The frame and panel are new top-level objects. Parenting the widget to the frame moves
		// it out of wherever Make put it, so it is not under the scene root.
		T widget = Make<T>(name);
		widget.transform.parent = new GameObject(name + " frame").transform;
		widget.transform.parent.parent = new GameObject(name + " panel").transform;
		return widget;
	}

	/// <summary>A checkpoint of the scene: a trigger box with its spawn point.</summary>
	protected CheckPoint Checkpoint(string name, Vector3 at)
	{
		// Area places the checkpoint's 4-unit trigger box at the given point. The spawn point sits
		// one unit further along +z: a checkpoint at (50, 0, 30) spawns the player at (50, 0, 31).
		// The cheat test checks exactly that position.
		CheckPoint cp = Area(In<CheckPoint>(name), at);
		cp.spawnPoint = new GameObject(name + " spawn");
		cp.spawnPoint.transform.position = at + Vector3.forward;
		return cp;
	}

	/// <summary>Legacy animation clips of one second on the object, as its Animation holds them.</summary>
	protected static Animation Clips(GameObject go, params string[] names)
	{
		// An existing Animation is reused, so calling Clips twice on one object adds to the same
		// clip list. Each clip is added under its own name, so IsPlaying and GetClip can find it
		// by that name.
		Animation anim = go.GetComponent<Animation>() ?? go.AddComponent<Animation>();
		foreach (string name in names)
			anim.AddClip(new AnimationClip { name = name, length = 1f }, name);
		return anim;
	}

	/// <summary>A trigger box on the component's object, placed where the player will walk.</summary>
	protected static T Area<T>(T c, Vector3 at) where T : Component
	{
		// The box is centred on the object and is 4 units on each side, so it covers 2 units each
		// way. Walk moves the player to the exact centre, which is well inside.
		c.transform.position = at;
		BoxCollider box = c.gameObject.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(4, 4, 4);
		return c;
	}

	/// <summary>The player moves there; the physics steps send the trigger messages.</summary>
	protected static void Walk(GameObject player, Vector3 to)
	{
		// The transform is moved directly, not through the CharacterController. The trigger enter
		// and exit then come from the physics steps of the following frames.
		player.transform.position = to;
		Frames(2);
	}
}

/// <summary>
/// Checkpoint behaviour: saving on entry, reloading after death or a fall, the cheat window jump,
/// and the cases where no save is made.
/// </summary>
public class SaveCheckpointTests : SaveScene
{
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void EnteringACheckpointSavesTheRunAndContinueRestoresIt(bool dlc)
	{
		// Slot 2 is used so the reload below must find the run in that slot, not the default one.
		// The DLC run checks a DLC sphere and the base run a base sphere.
		PersistentData pd = NewGame(2, dlc);
		ImproveSkill sphere = dlc ? ImproveSkill.NKiRegen : ImproveSkill.BZeonRegen;
		LevelEnemies level = Level("Alcantarillas");
		CheckPoint cp = Checkpoint("CheckPoint Sewer", new Vector3(10, 0, 0));
		Load();
		// All progress is made after Load, so only the checkpoint save below can carry it over the
		// Restart.
		pd.Exp(2300, true);
		pd.coins = 500;
		// Item 7 is added twice and item 9 once. The reload expects the amounts 2 and 1, while
		// CheckInventory lists each id only once.
		pd.AddToInventory(7);
		pd.AddToInventory(7);
		pd.AddToInventory(9);
		pd.setGear(12, 0, true);
		pd.setSkill("airbeam", 3, true);
		pd.FindSphere(sphere).SetState(2);
		pd.Switchs.SetValue(E_PSwitchs.SEWER_BLACK, 5);
		// Three seconds pass, so the saved playedTime is expected between 3 and 4.
		Seconds(3);
		// Health is set just before the checkpoint, so the saved values must come from that save
		// and not from the full-health new-game save.
		level.PlayerGObj.GetComponent<PlayerAttributes>().Health = 9000;
		// Only the base game has an ergo to check.
		if (!dlc)
			level.GetErgo().GetComponent<PlayerAttributes>().Health = 5000;
		Walk(level.PlayerGObj, cp.transform.position);

		// The fresh PersistentData, the menu and the slot are set up as the title does before
		// Continue. LoadGame then reads slot 2 back.
		Restart();
		pd = Data(dlc);
		Menu();
		pd.Slot = 2;
		pd.ResetAllData();
		pd.LoadGame(2, true);
		Assert.Equal(("Alcantarillas", "CheckPoint Sewer"), (pd.currLevel, pd.entryPoint));
		Assert.Equal((3, 2300f, 500, 4), (pd.GetPlayerLevel(), pd.totalExp, pd.coins, pd.spherePoints));
		Assert.Equal(("airbeam", 2), (pd.getSkill(3, true), pd.FindSphere(sphere).nivel));
		// The DLC run's inventory also lists id 154 ahead of the items added here.
		Assert.Equal(dlc ? new[] { 154, 7, 9 } : new[] { 7, 9 }, pd.CheckInventory());
		Assert.Equal((2, 1), (pd.allGear[7].amount, pd.allGear[9].amount));
		// Gear 12 was equipped in the first slot, and the empty slots read -1. The DLC run has
		// five slots and the base run four.
		Assert.Equal(dlc ? new[] { 12, -1, -1, -1, -1 } : new[] { 12, -1, -1, -1 }, pd.GetGear(true));
		Assert.Equal(5, pd.Switchs.GetValue(E_PSwitchs.SEWER_BLACK));
		// The health checks allow a small margin above the values set before the checkpoint.
		Assert.InRange(pd.GetCurrHealth(true), 9000f, 9001f);
		if (!dlc)
			Assert.InRange(pd.GetCurrHealth(false), 5000f, 5002f);
		Assert.InRange(Get<int>(pd, "playedTime"), 3, 4);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void FallingOrContinuingAfterDeathReloadsTheCheckpoint(bool byPit)
	{
		// byPit true falls into a kill trigger. byPit false dies and picks Continue from the death
		// menu. Both must end at the same reloaded checkpoint.
		PersistentData pd = NewGame(1);
		LevelEnemies level = Level("Catedral");
		CheckPoint cp = Checkpoint("CheckPoint Nave", new Vector3(10, 0, 0));
		KillToCheckpoint pit = Area(In<KillToCheckpoint>("pit"), new Vector3(-10, 0, 0));
		// The death menu prefab gets its components and a Continue child before the level can open
		// it.
		level.deathMenu = Resources.Load<GameObject>("death menu");
		level.deathMenu.AddComponent<UIDeathIntergate>();
		new GameObject("continue", typeof(Continue)).transform.parent = level.deathMenu.transform;
		Load();
		// Coins are 100 when the checkpoint saves. The later 900 and KAME_SWITCHER must both be
		// undone by the reload, so the check proves the saved state is reloaded and not the state
		// in memory.
		pd.coins = 100;
		Walk(level.PlayerGObj, cp.transform.position);
		pd.coins = 900;
		pd.Switchs.Active(E_PSwitchs.KAME_SWITCHER);
		if (byPit)
			Walk(level.PlayerGObj, pit.transform.position);
		else
		{
			level.DeathSlow();
			Seconds(0.5f);
			// FindObjectOfType returns only active scene objects, so this finds the death menu
			// that the level opened, not the prefab asset.
			GameObject.FindObjectOfType<Continue>().SendMessage("RestartFromCheckPoint");
		}
		Seconds(1.5f);
		// Unity's == treats a destroyed object as null, so this shows the old level object went
		// away with the reloaded scene.
		Assert.True(level == null);
		Assert.Equal(("Catedral", "CheckPoint Nave"), (Application.loadedLevelName, pd.entryPoint));
		Assert.Equal(100, pd.coins);
		Assert.False(pd.Switchs.IsActive(E_PSwitchs.KAME_SWITCHER));
	}

	[Fact]
	public void TheCheatWindowsCheckpointButtonMovesThePlayerThere()
	{
		// No new game is started here: the cheat jump needs only PersistentData and the level.
		PersistentData pd = Data();
		LevelEnemies level = Level("Catedral");
		Checkpoint("CheckPoint Nave", new Vector3(10, 0, 0));
		Checkpoint("CheckPoint Torre", new Vector3(50, 0, 30));
		GameObject window = Resources.Load<GameObject>("cheats");
		UICheckpointCheats cheats = window.AddComponent<UICheckpointCheats>();
		// buttonRef is the template button under the window, with its UILabel as spawnName. The
		// test later picks a button by that label's text.
		cheats.buttonRef = new GameObject("button", typeof(UILabel), typeof(GoToCheckPointButton)).GetComponent<GoToCheckPointButton>();
		cheats.buttonRef.spawnName = cheats.buttonRef.GetComponent<UILabel>();
		cheats.buttonRef.transform.parent = window.transform;
		level.cheatsMenu = window;
		Load();
		// The Delete key opens the cheat window, and the level is expected to pause while it is
		// open.
		Press(KeyCode.Delete);
		Assert.True(level.IsPaused);
		// Single throws unless exactly one active button is labelled with that checkpoint's name.
		GameObject button = GameObject.FindObjectsOfType<GoToCheckPointButton>().Single(b => b.spawnName.text == "CheckPoint Torre").gameObject;
		button.SendMessage("OnClick");
		Frames(1);
		Assert.Equal("CheckPoint Torre", pd.entryPoint);
		Vector3 at = level.PlayerGObj.transform.position;
		// (50, 31) is the spawn point of the checkpoint at (50, 0, 30), one unit along +z.
		Assert.Equal((50f, 31f), (at.x, at.z));
		Assert.False(level.IsPaused);
		// The click also closes the window, so the button is no longer active in the hierarchy.
		Assert.False(button.activeInHierarchy);
	}

	[Theory]
	[InlineData("disabled", false)]
	[InlineData("dead", false)]
	[InlineData("forced", true)]
	public void ACheckpointSavesNothingWhileDisabledOrThePlayerDead(string state, bool saves)
	{
		// Slot 1 is used. The check below reads currentPlace1, which the new-game save must leave
		// empty for the check to mean anything.
		NewGame(1);
		LevelEnemies level = Level("Catedral");
		CheckPoint cp = Checkpoint("CheckPoint Nave", new Vector3(10, 0, 0));
		Load();
		// The dead case does not disable the checkpoint, and the forced case disables it and then
		// calls ForceSave. Only the forced case is expected to write a place.
		if (state == "dead")
			level.PlayerGObj.GetComponent<PlayerAttributes>().Health = 0;
		else
			cp.Disable();
		if (state == "forced")
			cp.ForceSave();
		Walk(level.PlayerGObj, cp.transform.position);
		Assert.Equal(saves, PlayerPrefs.GetString("currentPlace1", "") != "");
	}
}

/// <summary>
/// Cloud saves and achievement progress as kept by the Steam classes the game calls.
/// </summary>
public class SaveSteamTests : SaveScene
{
	[Theory]
	[InlineData(false, "10:00  01/01/2001", true)]
	[InlineData(false, "10:00  01/01/2999", false)]
	[InlineData(true, "23:59  31/12/2001", true)]
	[InlineData(true, "00:00  01/01/2999", false)]
	public void SavesGoToTheCloudAndANewerCloudFileComesBackAtStart(bool dlc, string localDate, bool restored)
	{
		// Slot 3 is used, and the cloud file's first field must start with that slot number.
		PersistentData pd = NewGame(3, dlc);
		LevelEnemies level = Level("Catedral");
		CheckPoint cp = Checkpoint("CheckPoint Nave", new Vector3(10, 0, 0));
		Load();
		pd.coins = 777;
		Walk(level.PlayerGObj, cp.transform.position);
		// The cloud file splits on '$' into six fields. Field 3 holds the coins, level and
		// checkpoint. The DLC format joins them all with '+', while the base format puts ';' after
		// the level.
		string[] cloud = File.ReadAllText(Path.Combine(dataFolder, "steam-remote", dlc ? "gomdlcsave.dat" : "gomsave.dat")).Split('$');
		Assert.Equal(6, cloud.Length);
		Assert.StartsWith("3", cloud[0]);
		Assert.Contains(dlc ? "+777+Catedral+CheckPoint Nave+" : "+777+Catedral;CheckPoint Nave;", cloud[3]);

		// The local record is stamped with a date either long past or far ahead of the run. Only
		// the past one is expected to let the cloud file replace it. The base record also gets
		// coins 5, so a restore shows up as 777.
		if (dlc)
			PlayerPrefs.SetString("dlc3", localDate + "+1");
		else
		{
			PlayerPrefs.SetString("dateString3", localDate);
			PlayerPrefs.SetInt("coins3", 5);
		}
		// Only PersistentData is rebuilt. Comparing the cloud file with the local record happens
		// when that object wakes.
		Restart();
		Data(dlc);
		// The DLC record counts as restored when it equals field 3 of the cloud file. The base
		// record counts as restored when coins3 is back at 777.
		Assert.Equal(restored, dlc ? PlayerPrefs.GetString("dlc3") == cloud[3] : PlayerPrefs.GetInt("coins3", 0) == 777);
	}

	[Fact]
	public void AchievementProgressIsKeptAndUnlocksOnSteam()
	{
		// DLC_CONVERSATIONS is raised to 3 of 7, which is not yet earned, and the Steam stat
		// records 3. Raising it to 7 earns it, while DLC_GRANDMAISTER at 2 of 4 stays unearned.
		PersistentSwitchs switchs = Data().Switchs;
		switchs.SetAchievement(Achievements.DLC_CONVERSATIONS, SwitchTriggerType.IncreaseUpTo, 3, 7);
		Assert.False(switchs.AchievementEarned(Achievements.DLC_CONVERSATIONS, SwitchValue.GreaterOrEqual, 7, 7));
		Assert.Equal(3, SteamStat("DLC_CONVERSATIONSSTAT"));
		switchs.SetAchievement(Achievements.DLC_CONVERSATIONS, SwitchTriggerType.IncreaseUpTo, 7, 7);
		switchs.SetAchievement(Achievements.DLC_GRANDMAISTER, SwitchTriggerType.IncreaseUpTo, 2, 4);
		Assert.True(switchs.AchievementEarned(Achievements.DLC_CONVERSATIONS, SwitchValue.GreaterOrEqual, 7, 7));
		Assert.False(switchs.AchievementEarned(Achievements.DLC_GRANDMAISTER, SwitchValue.GreaterOrEqual, 4, 4));
		Assert.Equal(6.0, switchs.getPercentage());
		// The game config is saved before Restart, so the rebuilt PersistentData can read the same
		// percentage and earned state back.
		PersistentData.pData.SaveGameConfig();

		Restart();
		switchs = Data().Switchs;
		Assert.Equal(6.0, switchs.getPercentage());
		Assert.True(switchs.AchievementEarned(Achievements.DLC_CONVERSATIONS, SwitchValue.GreaterOrEqual, 7, 7));
	}

	/// <summary>A stat as the Steam stand-in holds it for the user.</summary>
	static int SteamStat(string name)
	{
		// Reflection reads the private static stats dictionary of SteamUserStats. The indexer
		// throws KeyNotFoundException if that stat was never set.
		var stats = (System.Collections.Generic.Dictionary<string, int>)typeof(Steamworks.SteamUserStats).GetField("stats", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		return stats[name];
	}
}

/// <summary>
/// Story switches: how hits, areas and messages change them, and how objects follow them on load.
/// </summary>
public class SaveSwitchTests : SaveScene
{
	[Fact]
	public void AHitSwitchChangesItsSwitchesByStyleAndTheWorldFollows()
	{
		// SEWER_BLACK starts at 3, so the lever's Deactivate step has something to clear.
		PersistentData pd = Data();
		pd.Switchs.SetValue(E_PSwitchs.SEWER_BLACK, 3);
		In<Camera>("Main Camera").tag = "MainCamera";
		// The lift follows KAME_SWITCHER, which is off at load, so DownAnim is expected to play
		// first.
		DualAnimPlatformTrigger lift = In<DualAnimPlatformTrigger>("lift", p => p.trigger = E_PSwitchs.KAME_SWITCHER);
		lift.gameObject.AddComponent<AudioSource>();
		Clips(lift.gameObject, "UpAnim", "DownAnim");
		NextAnimPlatformTrigger bridge = In<NextAnimPlatformTrigger>("bridge", p => {
			p.trigger = E_PSwitchs.CITY_FIRSTREDLADY;
			p.triggerBySwitch = true;
			p.animNames = new[] { "down", "up" };
		});
		bridge.gameObject.AddComponent<AudioSource>();
		Clips(bridge.gameObject, "down", "up", "state On");
		// The door waits for a message and goes once CITY_FIRSTREDLADY reaches 2 or more.
		DestroyBySwitch door = In<DestroyBySwitch>("door", d => {
			d.triggerMode = TriggerMode.Message;
			d.refSwitch = E_PSwitchs.CITY_FIRSTREDLADY;
			d.switchValue = 2;
			d.switchValueStateToDestroy = SwitchValue.GreaterOrEqual;
		});
		// The lever's three entries trace as follows. CITY_FIRSTREDLADY is activated to 2,
		// KAME_SWITCHER is toggled from 0 to 1, and SEWER_BLACK is deactivated from 3 to 0. That
		// gives the expected (2, 1, 0).
		ActivateSwitchOnHit lever = In<ActivateSwitchOnHit>("lever", a => {
			a.onDestroyTrigger = new[] {
				new Switch { switchCode = E_PSwitchs.CITY_FIRSTREDLADY, triggerValue = 2, triggerStyle = SwitchTriggerStyle.Activate },
				new Switch { switchCode = E_PSwitchs.KAME_SWITCHER, triggerStyle = SwitchTriggerStyle.Toggle },
				new Switch { switchCode = E_PSwitchs.SEWER_BLACK, triggerStyle = SwitchTriggerStyle.Deactivate } };
			// After the change, the lift, bridge and door each get the trigger info, and each
			// rechecks its switch.
			a.sendTriggerInfoOnChange = new[] { lift.gameObject, bridge.gameObject, door.gameObject };
		});
		Load();
		Assert.True(lift.GetComponent<Animation>().IsPlaying("DownAnim"));
		Assert.True(door != null);
		// The damage message carries a cubeHit object, as an attack hit delivers it.
		lever.SendMessage("ApplyDamage", new DamageInfo { cubeHit = new GameObject("AttackCone") });
		Frames(1);
		Assert.Equal((2, 1, 0), (pd.Switchs.GetValue(E_PSwitchs.CITY_FIRSTREDLADY), pd.Switchs.GetValue(E_PSwitchs.KAME_SWITCHER), pd.Switchs.GetValue(E_PSwitchs.SEWER_BLACK)));
		Assert.True(lift.GetComponent<Animation>().IsPlaying("UpAnim"));
		Assert.True(bridge.GetComponent<Animation>().IsPlaying("state On"));
		// Unity's == shows both the door and the lever destroyed after the hit.
		Assert.True(door == null && lever == null);
	}

	[Fact]
	public void OnLoadObjectsAreRemovedShownOrPlacedToMatchTheSwitches()
	{
		// KAME_SWITCHER and SEWER_BLACK are active, and CITY_FIRSTREDLADY is 4. Each object below
		// is checked against these values when Load wakes the scene.
		PersistentData pd = Data();
		PersistentSwitchs sw = pd.Switchs;
		sw.Active(E_PSwitchs.KAME_SWITCHER);
		sw.Active(E_PSwitchs.SEWER_BLACK);
		sw.SetValue(E_PSwitchs.CITY_FIRSTREDLADY, 4);
		In<Camera>("Main Camera").tag = "MainCamera";
		DestroyBySwitch byState = In<DestroyBySwitch>("by state", d => d.refSwitch = E_PSwitchs.KAME_SWITCHER);
		GameObject hidden = new GameObject("hidden");
		// 4 <= 3 is false, and with destroyIfTrue false that false result acts. Because destroyGob
		// is false, it hides the hidden target instead of destroying it.
		In<DestroyBySwitch>("by value", d => {
			d.targetGob = hidden;
			d.refSwitch = E_PSwitchs.CITY_FIRSTREDLADY;
			d.switchValue = 3;
			d.switchValueStateToDestroy = SwitchValue.LesserOrEqual;
			d.destroyIfTrue = false;
			d.destroyGob = false;
		});
		// Two of the three listed switches are active, so Equal to 2 holds. With destroyIfTrue
		// false this object survives.
		DestroyBySwitch byCount = In<DestroyBySwitch>("by count", d => {
			d.byActiveCount = new[] { E_PSwitchs.KAME_SWITCHER, E_PSwitchs.SEWER_BLACK, E_PSwitchs.ERGOSEALS };
			d.switchValue = 2;
			d.switchValueStateToDestroy = SwitchValue.Equal;
			d.destroyIfTrue = false;
		});
		// The two multi-option objects share the same destroyers and neededToSurvive. Only
		// levelNeeded differs, and the test expects kept to survive and gone to be removed.
		DestroyMultiOption kept = In<DestroyMultiOption>("kept by level", m => { m.allDestroyers = new[] { byState, byCount }; m.neededToSurvive = 2; m.levelNeeded = 1; });
		DestroyMultiOption gone = In<DestroyMultiOption>("gone", m => { m.allDestroyers = new[] { byState, byCount }; m.neededToSurvive = 2; });
		// hard uses LesserOrEqual with destroyIfTrue false, and notEasy uses Different. The test
		// expects hard kept and notEasy removed.
		DestroyByDificulty hard = In<DestroyByDificulty>("hard only", d => { d.dificulty = E_DLevel.HARD; d.stateToDestroy = SwitchValue.LesserOrEqual; d.destroyIfTrue = false; });
		DestroyByDificulty notEasy = In<DestroyByDificulty>("not on easy", d => { d.dificulty = E_DLevel.EASY; d.stateToDestroy = SwitchValue.Different; });
		GameObject baseOnly = new GameObject("base game only"), dlcOnly = new GameObject("dlc only");
		baseOnly.SetActive(false);
		dlcOnly.SetActive(false);
		// Data() is built without DLC, so the base-game object is shown and the DLC object stays
		// hidden.
		In<DestroyByDlc>("by dlc", d => { d.noDlcGobs = new[] { baseOnly }; d.dlcGobs = new[] { dlcOnly }; });
		// good and best differ only in quality and comparison. The test expects good removed and
		// best kept.
		DestroyByQuality good = In<DestroyByQuality>("good", q => { q.quality = QualityLevel.Good; q.stateToDestroy = SwitchValue.Equal; });
		DestroyByQuality best = In<DestroyByQuality>("best", q => { q.quality = QualityLevel.Beautiful; q.stateToDestroy = SwitchValue.GreaterOrEqual; });
		DestroyByPlatform pc = In<DestroyByPlatform>("pc", d => d.platform = DestroyByPlatform.ConsolePlatforms.PC);
		DestroyByPlatform ps4 = In<DestroyByPlatform>("ps4", d => d.platform = DestroyByPlatform.ConsolePlatforms.PS4);
		GameObject lamp = new GameObject("lamp"), torch = new GameObject("torch");
		In<GameObjectActivator>("lamp area", a => a.activableItems = new[] { lamp });
		// The torch's activator shares its object with a KAME_SWITCHER destroyer. The lamp ends
		// hidden while the torch is left active as built.
		GameObjectActivator blocked = In<GameObjectActivator>("torch area", a => a.activableItems = new[] { torch });
		blocked.gameObject.AddComponent<DestroyBySwitch>().refSwitch = E_PSwitchs.KAME_SWITCHER;
		TestingTrigger test = In<TestingTrigger>("test", t => t.trigger = E_PSwitchs.SEWER_BLACK);
		GameObject map = new GameObject("map"), fog = new GameObject("fog");
		map.SetActive(false);
		// CITY_FIRSTREDLADY is 4 against mapState 3, and this unlocker is expected to be gone at
		// load.
		MapUnlocker done = In<MapUnlocker>("unlocked", m => { m.mapSwitch = E_PSwitchs.CITY_FIRSTREDLADY; m.mapState = 3; });
		// This unlocker runs at Start. It is expected to set ERGOSEALS to 2, show the map part and
		// hide the fog.
		In<MapUnlocker>("unlock at start", m => {
			m.triggerMode = TriggerMode.Start;
			m.mapSwitch = E_PSwitchs.ERGOSEALS;
			m.mapState = 2;
			m.activateMinimapPart = map;
			m.deactivateMinimapPart = new[] { fog };
		});
		// The bridge follows SEWER_BLACK, which is active, so it is expected in its "state On"
		// clip. MESSENGER_ERIOL1 is expected to read 1 after load.
		NextAnimPlatformTrigger bridge = In<NextAnimPlatformTrigger>("bridge", p => {
			p.trigger = E_PSwitchs.SEWER_BLACK;
			p.firstPosBlocker = E_PSwitchs.MESSENGER_ERIOL1;
			p.animNames = new[] { "down", "up" };
		});
		Clips(bridge.gameObject, "down", "up", "state On");
		DualAnimPlatformTrigger lift = In<DualAnimPlatformTrigger>("lift", p => p.trigger = E_PSwitchs.KAME_SWITCHER);
		Clips(lift.gameObject, "UpAnim", "DownAnim");
		Load();

		Assert.True(byState == null && gone == null && notEasy == null && good == null && pc == null && done == null);
		Assert.True(byCount != null && kept != null && hard != null && best != null && ps4 != null);
		Assert.False(hidden.activeSelf);
		Assert.True(baseOnly.activeSelf && !dlcOnly.activeSelf);
		Assert.False(lamp.activeSelf);
		Assert.True(torch.activeSelf);
		Assert.True(test.isActive);
		Assert.True(map.activeSelf && !fog.activeSelf);
		Assert.Equal(2, sw.GetValue(E_PSwitchs.ERGOSEALS));
		Assert.True(bridge.GetComponent<Animation>().IsPlaying("state On"));
		Assert.Equal(1, sw.GetValue(E_PSwitchs.MESSENGER_ERIOL1));
		Assert.True(lift.GetComponent<Animation>().IsPlaying("UpAnim"));
	}

	[Fact]
	public void SwitchStatesAndAreasFireOnTheirEventsWhenTheirComparisonsHold()
	{
		// MESSENGER_ERIOL2, 3 and 4 are preset to 1, 5 and 1, so each comparison in the story area
		// is tested from a known value.
		PersistentData pd = Data();
		PersistentSwitchs sw = pd.Switchs;
		sw.SetValue(E_PSwitchs.MESSENGER_ERIOL2, 1);
		sw.SetValue(E_PSwitchs.MESSENGER_ERIOL3, 5);
		sw.SetValue(E_PSwitchs.MESSENGER_ERIOL4, 1);
		LevelEnemies level = Level("Bosque");
		GameObject door = new GameObject("door");
		// The gate hides its door, without destroying it, once MESSENGER_ERIOL2 reaches 3. It only
		// checks when it gets a message.
		DestroyBySwitch gate = In<DestroyBySwitch>("gate", d => {
			d.targetGob = door;
			d.destroyGob = false;
			d.triggerMode = TriggerMode.Message;
			d.refSwitch = E_PSwitchs.MESSENGER_ERIOL2;
			d.switchValue = 3;
			d.switchValueStateToDestroy = SwitchValue.GreaterOrEqual;
		});
		// The six arrays are read by index, and entry i applies to switch i. The Start entry
		// forces MESSENGER_ERIOL1 from 0 to 4. The Message entry raises MESSENGER_ERIOL2 to 3 once
		// it is at least 2. The TriggerEnter entry lowers MESSENGER_ERIOL3 from 5 to 1. The Hit
		// entry raises MESSENGER_ERIOL4 from 1 to 2.
		SwitchState story = Area(In<SwitchState>("story", s => {
			s.switchNames = new[] { E_PSwitchs.MESSENGER_ERIOL1, E_PSwitchs.MESSENGER_ERIOL2, E_PSwitchs.MESSENGER_ERIOL3, E_PSwitchs.MESSENGER_ERIOL4 };
			s.triggerMode = new[] { TriggerMode.Start, TriggerMode.Message, TriggerMode.TriggerEnter, TriggerMode.Hit };
			s.neededReq = new[] { SwitchValue.Equal, SwitchValue.GreaterOrEqual, SwitchValue.LesserOrEqual, SwitchValue.Different };
			s.stateNeeded = new[] { 0, 2, 5, 0 };
			s.triggeredAction = new[] { SwitchTriggerType.ForceValue, SwitchTriggerType.IncreaseUpTo, SwitchTriggerType.DecreaseUpTo, SwitchTriggerType.IncreaseUpTo };
			s.stateTriggered = new[] { 4, 3, 1, 2 };
			// After a trigger, CheckSwitchs is sent to the gate, which is how the door follows the
			// raised switch.
			s.onTriggerMsg = new[] { "CheckSwitchs" };
			s.msgTarget = new[] { gate.gameObject };
		}), new Vector3(20, 0, 0));
		GameObject lamp = new GameObject("lamp"), map = new GameObject("map");
		// The areas sit 20 units apart with 4-unit boxes, so walking between them leaves one area
		// before entering the next.
		Area(In<GameObjectActivator>("lamp area", a => a.activableItems = new[] { lamp }), new Vector3(40, 0, 0));
		Area(In<MapUnlocker>("map area", m => { m.mapSwitch = E_PSwitchs.MESSENGER_ERIOL5; m.activateMinimapPart = map; }), new Vector3(60, 0, 0));
		// The map is hidden after Area is set up but before Load, so showing it later is the
		// unlocker's work.
		map.SetActive(false);
		Load();
		Assert.Equal(4, sw.GetValue(E_PSwitchs.MESSENGER_ERIOL1));
		// MESSENGER_ERIOL2 is 1, below the needed 2, so this direct call changes nothing.
		story.ActivateTriggers();
		Assert.Equal(1, sw.GetValue(E_PSwitchs.MESSENGER_ERIOL2));
		sw.SetValue(E_PSwitchs.MESSENGER_ERIOL2, 2);
		// With MESSENGER_ERIOL2 at 2, the message raises it to 3, and the gate's CheckSwitchs then
		// hides the door.
		story.SendMessage("ActivateTriggers");
		Frames(1);
		Assert.Equal(3, sw.GetValue(E_PSwitchs.MESSENGER_ERIOL2));
		Assert.False(door.activeSelf);
		Walk(level.PlayerGObj, story.transform.position);
		Assert.Equal(1, sw.GetValue(E_PSwitchs.MESSENGER_ERIOL3));
		Assert.True(story != null);
		// The hit entry needs MESSENGER_ERIOL4 to differ from 0, which its value of 1 does. After
		// the hit, the story area is expected to be destroyed.
		story.SendMessage("ApplyDamage", new DamageInfo());
		Frames(1);
		Assert.Equal(2, sw.GetValue(E_PSwitchs.MESSENGER_ERIOL4));
		Assert.True(story == null);

		Assert.False(lamp.activeSelf);
		// Entering the lamp area shows the lamp. Walking on to the map area leaves it, and the
		// lamp is hidden again.
		Walk(level.PlayerGObj, new Vector3(40, 0, 0));
		Assert.True(lamp.activeSelf);
		Walk(level.PlayerGObj, new Vector3(60, 0, 0));
		Assert.False(lamp.activeSelf);
		Assert.True(map.activeSelf);
		Assert.Equal(1, sw.GetValue(E_PSwitchs.MESSENGER_ERIOL5));
	}
}

/// <summary>
/// The level managers: what they skip on load according to the switches, and what their messages
/// start.
/// </summary>
public class SaveAreaTests : SaveScene
{
	/// <summary>
	/// A cutscene area started by message; its cutscene, when it starts, wakes and plays a shot that
	/// waits hidden until then.
	/// </summary>
	InteractArea Cutscene(string name)
	{
		// The area answers only to messages. Its unskippable cutscene sends PlayAnim to a door
		// shot that starts hidden, so the shot being active shows the cutscene started.
		InteractArea area = Go(name, typeof(AudioSource)).AddComponent<InteractArea>();
		area.triggerMode = TriggerMode.Message;
		area.cutscene = area.gameObject.AddComponent<CutscenePlayer>();
		area.cutscene.canSkipSequence = false;
		area.cutscene.msgOnStart = "PlayAnim";
		area.cutscene.startMsgTarget = Door(name + " shot").gameObject;
		area.cutscene.startMsgTarget.SetActive(false);
		return area;
	}

	static bool Started(InteractArea cutscene)
	{
		// True once the cutscene's start target has been activated.
		return cutscene.cutscene.startMsgTarget.activeSelf;
	}

	/// <summary>A door that plays its one-second "open" clip when told to.</summary>
	AnimationPlayer Door(string name)
	{
		GameObject door = Go(name, typeof(AudioSource));
		Clips(door, "open");
		AnimationPlayer player = door.AddComponent<AnimationPlayer>();
		// The door plays only when told: PlayAnim and StopAnim are called directly, or sent by
		// message.
		player.triggerMode = TriggerMode.Message;
		player.animName = "open";
		return player;
	}

	[Fact]
	public void ADoorStoppedMidwayPlaysAgainWhenToldTo()
	{
		AnimationPlayer door = Door("door");
		Load();
		door.PlayAnim();
		// The door is stopped five frames into its one-second clip, so the second PlayAnim starts
		// a clip that had not ended.
		Frames(5);
		door.StopAnim();
		door.PlayAnim();
		Assert.True(door.GetComponent<Animation>().isPlaying);
	}

	[Fact]
	public void OnLoadTheLevelManagersSkipWhatTheSwitchesSayIsDone()
	{
		PersistentData pd = Data();
		PersistentSwitchs sw = pd.Switchs;
		// These switches mark story steps as done before the level wakes. Each manager below is
		// checked against them.
		foreach (E_PSwitchs s in new[] { E_PSwitchs.PS_DUNGEON2A1, E_PSwitchs.SEWER2_A1, E_PSwitchs.SEWER2_A2, E_PSwitchs.CITY_FIRSTREDLADY,
			E_PSwitchs.CUTSCENE_ERGOAPPEARS, E_PSwitchs.CUTSCENE_REDLADYFIGHT, E_PSwitchs.PRISONERCAT, E_PSwitchs.COLUMN_MANSION2, E_PSwitchs.MANSION_TRAPS })
			sw.Active(s);
		sw.SetValue(E_PSwitchs.SEWER_BLACK, 5);
		sw.SetValue(E_PSwitchs.FOLKLORE_ENTRANCESTATUES, 1);
		sw.SetValue(E_PSwitchs.FOLKLORE_RUINSPUZZLE, 2);
		sw.SetValue(E_PSwitchs.ERGOSEALS, 3);
		Level("Alcantarillas");

		// PS_DUNGEON2A1 is active, so the sewer manager is expected to destroy the gates and
		// disable the gate trigger.
		Animation gates = Go("gates", typeof(Animation)).GetComponent<Animation>();
		Collider gateTrigger = Go("gate trigger", typeof(BoxCollider)).GetComponent<Collider>();
		In<AlcantarillasCosaNegra>("sewer", m => {
			m.gates = gates;
			m.triggerPuerta = gateTrigger;
			m.switchGate = In<SwitchState>("gate switch", s => {
				s.switchNames = new[] { E_PSwitchs.PS_DUNGEON2A1 };
				s.triggerMode = new[] { TriggerMode.Message };
				s.triggeredAction = new[] { SwitchTriggerType.IncreaseUpTo };
				s.stateTriggered = new[] { 1 };
			});
		});
		AnimationPlayer[] doors = Enumerable.Range(0, 3).Select(i => Door("door " + i)).ToArray();
		GameObject examine = Go("examine doors"), darkness = Go("darkness", typeof(Animation));
		MeshRenderer beam = Go("beam", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		SafeZone safe = Go("safe", typeof(BoxCollider), typeof(SafeZone)).GetComponent<SafeZone>();
		Light lamp = Go("lamp", typeof(Light)).GetComponent<Light>();
		// The chained assignment turns the beam, the safe zone collider and the lamp off before
		// load. Finding them enabled afterwards shows the manager turned them on.
		beam.enabled = safe.GetComponent<Collider>().enabled = lamp.enabled = false;
		In<Alcantarillas2CosaNegra>("sewer 2", m => {
			// SEWER2_A1 and SEWER2_A2 are active and SEWER2_A3 is not, so doors 0 and 1 are
			// expected gone and door 2 kept.
			m.doorSwitchs = new[] { E_PSwitchs.SEWER2_A1, E_PSwitchs.SEWER2_A2, E_PSwitchs.SEWER2_A3 };
			m.doors = doors;
			m.examineDoors = examine;
			m.negroInicial = darkness.GetComponent<Animation>();
			m.hazLuz = new[] { beam };
			m.zonaSegura = new[] { safe };
			m.luz = new[] { lamp };
		});
		AnimatorSetBool redLady = Go("red lady", typeof(Animator), typeof(AnimatorSetBool)).GetComponent<AnimatorSetBool>();
		In<CiudadInicialManager>("city", m => m.redLady = redLady);
		GameObject ergoAppears = Go("ergo appears"), foam = Go("foam"), preFight = Go("pre fight"), dies = Go("red lady dies");
		AnimatorSetBool goAway = Go("go away", typeof(Animator), typeof(AnimatorSetBool)).GetComponent<AnimatorSetBool>();
		// The pre-fight and death cutscenes start hidden. With both red lady switches active, only
		// the death cutscene is expected to be shown.
		preFight.SetActive(false);
		dies.SetActive(false);
		In<ExteriorArcaneManager>("exterior", m => {
			m.ergoAppearsCutscene = ergoAppears;
			m.redLadyGoAway = goAway;
			m.espumaCascada = foam;
			m.preRedLadyFightCutscene = preFight;
			m.redLadyDiesCutscene = dies;
			m.redLadyClosedZone = Go("red lady zone");
			m.namelessClosedZone = Go("nameless zone");
		});
		GameObject statue = Go("statue"), seal = Go("seal", typeof(MeshRenderer), typeof(MaterialFader));
		// FOLKLORE_ENTRANCESTATUES is 1, equal to this level's statue value, and the statue is
		// expected gone with its seal hidden.
		In<EstatuasFolkloreManager>("statues", m => { m.statue = statue; m.thisLevelStatueValue = 1; m.sealsFade = new[] { seal.GetComponent<MaterialFader>() }; });
		GameObject cat = Go("cat"), bird = Go("bird");
		// PRISONERCAT is active and PRISONERBIRD is not, so only the cat is expected gone.
		In<Mansion4Manager>("mansion", m => { m.wandererSwitchs = new[] { E_PSwitchs.PRISONERCAT, E_PSwitchs.PRISONERBIRD }; m.wanderers = new[] { cat, bird }; });
		Animation[] columns = Enumerable.Range(0, 3).Select(i => Clips(Go("column " + i), "rise")).ToArray();
		InteractArea[] memories = Enumerable.Range(0, 3).Select(i => Go("memory " + i, typeof(BoxCollider)).AddComponent<InteractArea>()).ToArray();
		Animation building = Clips(Go("building"), "rise");
		// Each animation's default clip is set to "rise", so a plain Play starts it. Append comes
		// from System.Linq and adds the building to the columns.
		foreach (Animation a in columns.Append(building))
			a.clip = a.GetClip("rise");
		In<PreBossRoomManager>("preboss", m => {
			// Only COLUMN_MANSION2 is active. Column 1 is expected to play, with memory 1's
			// collider off, and column 0 is expected to stay still.
			m.columnSwitchs = new[] { E_PSwitchs.COLUMN_MANSION1, E_PSwitchs.COLUMN_MANSION2, E_PSwitchs.COLUMN_MANSION3 };
			m.columnAnimations = columns;
			m.columnInteracts = memories;
			m.buildingAnims = building;
		});
		InteractArea puzzleTalk = Go("puzzle talk").AddComponent<InteractArea>();
		In<RuinasFolkloreManager>("ruins", m => m.completePuzzleTurnOff = new[] { puzzleTalk });
		// MANSION_TRAPS is active, and the tiles are expected to be removed between load and 0.6
		// seconds later.
		BaldosasManager tiles = In<BaldosasManager>("tiles", m => m.candado = E_PSwitchs.MANSION_TRAPS);
		In<ErgoPrebossManager>("preboss seals");
		Load();

		Assert.True(gates == null && !gateTrigger.enabled);
		Assert.True(doors[0] == null && doors[1] == null && doors[2] != null && examine == null);
		Assert.True(beam.enabled && safe.GetComponent<Collider>().enabled && lamp.enabled && darkness == null);
		Assert.True(redLady == null);
		Assert.True(ergoAppears == null && goAway == null && !foam.activeSelf && !preFight.activeSelf && dies.activeSelf);
		Assert.True(statue == null && !seal.activeSelf);
		Assert.True(cat == null && bird != null);
		Assert.True(columns[1].isPlaying && !columns[0].isPlaying && !memories[1].GetComponent<Collider>().enabled && building.isPlaying);
		Assert.False(puzzleTalk.canPlayCutscene);
		// ERGOSEALS was 3 before load, and the seal manager is expected to reset it to 0.
		Assert.Equal(0, sw.GetValue(E_PSwitchs.ERGOSEALS));
		Seconds(0.6f);
		Assert.True(tiles == null);
	}

	[Fact]
	public void TheLevelManagersMessagesAdvanceSwitchesDoorsWavesAndCutscenes()
	{
		PersistentData pd = NewGame(1);
		PersistentSwitchs sw = pd.Switchs;
		sw.Active(E_PSwitchs.ERIOL_DEFEATED);
		sw.Active(E_PSwitchs.JONATHAN_DEFEATED);
		// The amounts of gear ids 64 and 65 are what the wanderer and the memories use up.
		pd.allGear[64].amount = 1;
		pd.allGear[65].amount = 3;
		LevelEnemies level = Level("Alcantarillas");
		AnimationPlayer sewerDoor = Door("sewer door");
		GameObject wave = Go("A2 wave");
		wave.SetActive(false);
		Alcantarillas2CosaNegra sewer = In<Alcantarillas2CosaNegra>("sewer 2", m => {
			m.doorSwitchs = new[] { E_PSwitchs.SEWER2_A1, E_PSwitchs.SEWER2_A2 };
			m.doors = new[] { sewerDoor, Door("second door") };
			// The A2 checkpoint lies far from the others, so it saves only when the manager calls
			// it.
			m.checkPointA2 = Checkpoint("CheckPoint A2", new Vector3(100, 0, 0));
			m.oleadaSwitchA2 = wave;
			m.tripleDoorCam = m.thirdDoorCam = Go("door cam").transform;
		});
		GameObject bird = Go("bird", typeof(BoxCollider));
		InteractArea freed = Cutscene("wanderer freed");
		Mansion4Manager mansion = In<Mansion4Manager>("mansion", m => {
			m.wandererSwitchs = new[] { E_PSwitchs.PRISONERCAT, E_PSwitchs.PRISONERBIRD };
			m.wanderers = new[] { Go("cat"), bird };
			m.freeWanderersCut = freed;
		});
		InteractArea rises = Cutscene("building rises");
		Animation[] columns = Enumerable.Range(0, 3).Select(i => Clips(Go("column " + i, typeof(PlaySound)), "rise")).ToArray();
		foreach (Animation a in columns)
			a.clip = a.GetClip("rise");
		PreBossRoomManager preboss = In<PreBossRoomManager>("preboss", m => {
			m.columnSwitchs = new[] { E_PSwitchs.COLUMN_MANSION1, E_PSwitchs.COLUMN_MANSION2, E_PSwitchs.COLUMN_MANSION3 };
			m.columnAnimations = columns;
			m.columnInteracts = Enumerable.Range(0, 3).Select(i => Go("memory " + i, typeof(BoxCollider)).AddComponent<InteractArea>()).ToArray();
			m.buildingAnims = Clips(Go("building"), "rise");
			m.buildingSwitch = E_PSwitchs.MANSION_PREBOSS;
			m.buildingRises = rises;
		});
		InteractArea showDoor = Cutscene("show door");
		GameObject statueDoor = Go("statue door");
		FolkloreBossEntrance entrance = In<FolkloreBossEntrance>("entrance", m => {
			m.checkPoints = new[] { Checkpoint("CheckPoint Statue 1", new Vector3(200, 0, 0)), Checkpoint("CheckPoint Statue 2", new Vector3(300, 0, 0)) };
			m.showDoor = showDoor;
			m.door = statueDoor;
		});
		ParticleSystem fire = Go("fire wall", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		InteractArea shootIt = Go("shoot it").AddComponent<InteractArea>();
		shootIt.canPlayCutscene = false;
		CatedralBeamSwitch beam = In<CatedralBeamSwitch>("beam switch", m => {
			m.fireWall = fire;
			m.blockWall = Go("block wall", typeof(BoxCollider)).GetComponent<Collider>();
			m.activatorObj = Go("kame target", typeof(Animator), typeof(ActivateSwitchOnKame)).GetComponent<ActivateSwitchOnKame>();
			m.activatorObj.animator = m.activatorObj.GetComponent<Animator>();
			m.shotItTalk = shootIt;
		});
		ChangeScene finalFight = In<ChangeScene>("final fight", c => c.nextLevel = "Ergosum");
		ErgoPrebossManager seals = In<ErgoPrebossManager>("seals", m => m.finalFight = finalFight);
		Load();

		// SEWER2_A1 is set before the message, and the message shows the wave and saves at the A2
		// checkpoint. One second later the door is opening and the player has no control. After
		// another 1.5 seconds the door is gone and control is back.
		sw.Active(E_PSwitchs.SEWER2_A1);
		sewer.SendMessage("SwitchA2");
		Assert.True(wave.activeSelf);
		Assert.StartsWith("Alcantarillas;CheckPoint A2;", PlayerPrefs.GetString("currentPlace1"));
		Seconds(1f);
		Assert.True(sewerDoor.GetComponent<Animation>().IsPlaying("open"));
		Assert.False(level.PlayerGObj.GetComponent<PlayerBehaviour>().CanControl);
		Seconds(1.5f);
		Assert.True(sewerDoor == null);
		Assert.True(level.PlayerGObj.GetComponent<PlayerBehaviour>().CanControl);

		// Freeing the second wanderer is expected to use up the one id 64 item, set PRISONERBIRD,
		// disable the bird's collider and start the freed cutscene.
		mansion.SendMessage("FreeWanderer2");
		Frames(2);
		Assert.Equal(0, pd.allGear[64].amount);
		Assert.True(sw.IsActive(E_PSwitchs.PRISONERBIRD));
		Assert.False(bird.GetComponent<Collider>().enabled);
		Assert.True(Started(freed));

		// Memory 1 is sent twice, yet id 65 only drops from 3 to 1. The repeated memory takes
		// nothing more, and column 1 stays still until memory 2.
		foreach (string msg in new[] { "ActivateMemory1", "ActivateMemory1", "ActivateMemory3" })
			preboss.SendMessage(msg);
		Frames(2);
		Assert.Equal((true, false, true), (columns[0].isPlaying, columns[1].isPlaying, columns[2].isPlaying));
		Assert.Equal(1, pd.allGear[65].amount);
		Assert.False(Started(rises));
		// The third distinct memory is expected to start the building cutscene.
		preboss.SendMessage("ActivateMemory2");
		Frames(2);
		Assert.True(Started(rises));

		// The first statue is expected to raise FOLKLORE_ENTRANCESTATUES to 5 and save at Statue
		// 1. The second raises it to 7 and saves at Statue 2, and the door cutscene hides the
		// statue door.
		entrance.SendMessage("DestroyStatue1");
		Assert.Equal(5, sw.GetValue(E_PSwitchs.FOLKLORE_ENTRANCESTATUES));
		Assert.StartsWith("Alcantarillas;CheckPoint Statue 1;", PlayerPrefs.GetString("currentPlace1"));
		Assert.False(Started(showDoor));
		entrance.SendMessage("DestroyStatue2");
		entrance.SendMessage("CutsceneOpenDoor");
		Frames(2);
		Assert.Equal(7, sw.GetValue(E_PSwitchs.FOLKLORE_ENTRANCESTATUES));
		Assert.StartsWith("Alcantarillas;CheckPoint Statue 2;", PlayerPrefs.GetString("currentPlace1"));
		Assert.True(Started(showDoor));
		Assert.False(statueDoor.activeSelf);

		// The first CheckSwitchs after EnableKames is expected to turn on KAME_SWITCHER, the fire,
		// the block wall and the talk area. The second call turns all three objects off again.
		beam.EnableKames();
		beam.CheckSwitchs();
		Assert.True(sw.IsActive(E_PSwitchs.KAME_SWITCHER) && shootIt.canPlayCutscene);
		Assert.True(fire.enableEmission && beam.blockWall.enabled);
		beam.CheckSwitchs();
		Assert.False(fire.enableEmission || beam.blockWall.enabled || shootIt.canPlayCutscene);

		// One seal leaves the scene as it is. The second seal is expected to load the final
		// fight's Ergosum scene within two seconds.
		seals.SendMessage("ActivateSeal");
		Seconds(2f);
		Assert.Equal("Alcantarillas", Application.loadedLevelName);
		seals.SendMessage("ActivateSeal");
		Seconds(2f);
		Assert.Equal("Ergosum", Application.loadedLevelName);
	}

	[Fact]
	public void TheStoryManagersMessagesSaveSetSwitchesAndStartWhatFollows()
	{
		PersistentData pd = NewGame(1);
		PersistentSwitchs sw = pd.Switchs;
		LevelEnemies level = Level("Catedral");
		// The red lady zone starts shown and her death cutscene hidden. Defeating her hides the
		// zone, and the death cutscene appears between one and two seconds later.
		GameObject ladyZone = Go("red lady zone"), dies = Go("red lady dies");
		dies.SetActive(false);
		InteractArea ending = Cutscene("ending");
		ExteriorArcaneManager exterior = In<ExteriorArcaneManager>("exterior", m => {
			m.checkPoint = Checkpoint("CheckPoint Exterior", new Vector3(100, 0, 0));
			m.redLadyClosedZone = ladyZone;
			m.namelessClosedZone = Go("nameless zone");
			m.redLadyDiesCutscene = dies;
			m.endingCutscene = ending;
		});
		ParticleSystem smoke = Go("smoke", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		InteractArea showDoor = Cutscene("show door");
		GameObject statueWave = Go("statue wave", typeof(EnemiesWave)), withWave = Go("with wave");
		statueWave.SetActive(false);
		withWave.SetActive(false);
		EstatuasFolkloreManager statues = In<EstatuasFolkloreManager>("statues", m => {
			m.smokeStatue = smoke;
			m.showDoor = showDoor;
			m.oleadas = new[] { statueWave.GetComponent<EnemiesWave>() };
			m.activateWithWaves = new[] { withWave };
		});
		EnemiesWave firstWave = Go("first wave", typeof(EnemiesWave)).GetComponent<EnemiesWave>();
		AnimatorSetBool redLady = Go("red lady", typeof(Animator), typeof(AnimatorSetBool)).GetComponent<AnimatorSetBool>();
		redLady.condition = "talked";
		GameObject[] hints = { Go("hint 1"), Go("hint 2") };
		GameObject talkBox = Go("talk box");
		foreach (GameObject go in hints.Append(talkBox))
			go.SetActive(false);
		CiudadInicialManager city = In<CiudadInicialManager>("city", m => {
			m.firstWave = firstWave;
			m.redLady = redLady;
			m.fightWaits = new[] { 1f, 1f };
			m.fightTutorials = hints;
			m.talkBoxPostCombat = talkBox;
		});
		InteractArea memory = Cutscene("memory");
		ColorChargeSeal seal = Go("seal").AddComponent<ColorChargeSeal>();
		GameObject sealTrigger = Go("seal trigger"), reward = Go("talisman"), wanderer = Go("wanderer");
		sealTrigger.SetActive(false);
		reward.SetActive(false);
		EnemiesWave prePuzzle = Go("pre puzzle wave", typeof(EnemiesWave)).GetComponent<EnemiesWave>();
		RuinasFolkloreManager ruins = In<RuinasFolkloreManager>("ruins", m => {
			m.allSeals = new[] { seal };
			m.neededValues = new[] { 1 };
			m.sealTriggers = new[] { sealTrigger };
			m.wavesPrePuzzle = new[] { prePuzzle };
			m.reward = reward;
			m.wanderer = wanderer;
			m.wandererMap = Go("wanderer map");
			m.camMemory = memory;
		});
		Animation gates = Clips(Go("gates", typeof(AudioSource)), "Puerta Alcantarilla 1");
		gates.clip = gates.GetClip("Puerta Alcantarilla 1");
		Collider gateTrigger = Go("gate trigger", typeof(BoxCollider)).GetComponent<Collider>();
		AlcantarillasCosaNegra sewer = In<AlcantarillasCosaNegra>("sewer", m => {
			m.gates = gates;
			m.triggerPuerta = gateTrigger;
			m.gatesCam = Go("gates cam").transform;
			m.switchGate = In<SwitchState>("gate switch", s => {
				s.switchNames = new[] { E_PSwitchs.PS_DUNGEON2A1 };
				s.triggerMode = new[] { TriggerMode.Message };
				s.triggeredAction = new[] { SwitchTriggerType.IncreaseUpTo };
				s.stateTriggered = new[] { 1 };
			});
		});
		Load();

		// Defeat is expected to set CUTSCENE_REDLADYFIGHT, hide her zone and save at the exterior
		// checkpoint at once.
		exterior.SendMessage("RedLadyDerrotada");
		Assert.True(sw.IsActive(E_PSwitchs.CUTSCENE_REDLADYFIGHT) && !ladyZone.activeSelf);
		Assert.StartsWith("Catedral;CheckPoint Exterior;", PlayerPrefs.GetString("currentPlace1"));
		Seconds(1f);
		Assert.False(dies.activeSelf);
		Seconds(1f);
		Assert.True(dies.activeSelf);
		exterior.SendMessage("NamelessDerrotado");
		Frames(2);
		Assert.True(sw.IsActive(E_PSwitchs.CUTSCENE_REDLADYDIES) && Started(ending));

		// A destroyed statue is expected to set FOLKLORE_ENTRANCESTATUES to 2, stop the smoke and
		// start the door cutscene. WaitEvents then shows the statue waves and their linked
		// objects.
		statues.SendMessage("EstatuaDestruida");
		Frames(2);
		Assert.Equal(2, sw.GetValue(E_PSwitchs.FOLKLORE_ENTRANCESTATUES));
		Assert.True(!smoke.enableEmission && Started(showDoor));
		statues.SendMessage("WaitEvents");
		Frames(2);
		Assert.True(statueWave.activeSelf && withWave.activeSelf && statues.gameObject.activeSelf);

		// The talk starts the first wave and sets the talked bool. fightWaits of one second each
		// show hint 1 and the talk box after about a second, and hint 2 after one more.
		city.SendMessage("RedLadyFirstTalk");
		city.SendMessage("TutorialWaveFinished");
		Assert.True(firstWave.bStarted && redLady.animator.GetBool("talked"));
		Seconds(1.1f);
		Assert.Equal((true, false, true), (hints[0].activeSelf, hints[1].activeSelf, talkBox.activeSelf));
		Seconds(1f);
		Assert.True(hints[1].activeSelf);

		// The seal's state is 0 against a needed 1. The first check removes the pre-puzzle wave
		// and shows the seal trigger, with no reward yet.
		ruins.SendMessage("ActivateSeals");
		ruins.CheckColumns();
		Frames(2);
		Assert.True(prePuzzle == null && sealTrigger.activeSelf && !reward.activeSelf);
		// Setting the seal's private state to 1 meets the needed value. The next check is expected
		// to set FOLKLORE_RUINSPUZZLE to 2, show the reward, remove the wanderer and start the
		// memory cutscene.
		Set(seal, "state", 1);
		ruins.CheckColumns();
		Frames(2);
		Assert.Equal(2, sw.GetValue(E_PSwitchs.FOLKLORE_RUINSPUZZLE));
		Assert.True(reward.activeSelf && wanderer == null && Started(memory));

		// After 1.5 seconds the gates are playing and the player has no control. By 3 seconds the
		// gates are gone, the trigger is off and control is back.
		sewer.SendMessage("OpenGates");
		Seconds(1.5f);
		Assert.True(gates.isPlaying && !level.playerHasControl);
		Seconds(1.5f);
		Assert.True(gates == null && !gateTrigger.enabled && level.playerHasControl);
	}

	/// <summary>The forest seal scene: three guarded seal pieces, the red lady's waves and checkpoint.</summary>
	BosqueInicialNocheSello Forest(out CheckPoint checkpoint)
	{
		// The three piece switches drive the seal waves, texts and sparks, in the same order for
		// each.
		E_PSwitchs[] pieces = { E_PSwitchs.PS_BOSQUENOCHEA1, E_PSwitchs.PS_BOSQUENOCHEA2, E_PSwitchs.PS_BOSQUENOCHEA3 };
		// cp copies the out parameter because a lambda cannot capture an out parameter.
		CheckPoint cp = checkpoint = Checkpoint("CheckPoint Sello", new Vector3(100, 0, 0));
		return In<BosqueInicialNocheSello>("forest", m => {
			m.sealTriggers = pieces;
			m.oleadasSeal = pieces.Select(p => Go(p + " wave", typeof(BoxCollider), typeof(EnemiesWave)).GetComponent<EnemiesWave>()).ToArray();
			// Each wave is moved under its own group object, outside the scene root.
			foreach (EnemiesWave w in m.oleadasSeal)
				w.transform.parent = Go(w.name + " group").transform;
			m.preRedLadyWaves = new[] { Go("pre wave", typeof(EnemiesWave)).GetComponent<EnemiesWave>() };
			m.postRedLadyWaves = new[] { Go("post wave", typeof(BoxCollider), typeof(EnemiesWave)).GetComponent<EnemiesWave>() };
			m.sealTexts = pieces.Select(p => Cutscene(p + " text")).ToArray();
			m.waterActivator = Go("water area").AddComponent<GameObjectActivator>();
			m.waterActivator.activableItems = new[] { Go("water") };
			// This switch state raises PS_BOSQUENOCHE_WATCHSEAL to 3 on message, from any value of
			// 0 or more.
			m.switchCutscene = In<SwitchState>("seal cutscene", s => {
				s.switchNames = new[] { E_PSwitchs.PS_BOSQUENOCHE_WATCHSEAL };
				s.triggerMode = new[] { TriggerMode.Message };
				s.neededReq = new[] { SwitchValue.GreaterOrEqual };
				s.stateNeeded = new[] { 0 };
				s.triggeredAction = new[] { SwitchTriggerType.IncreaseUpTo };
				s.stateTriggered = new[] { 3 };
			});
			m.particles = pieces.Select(p => Go(p + " sparks", typeof(ParticleEmitter)).GetComponent<ParticleEmitter>()).ToArray();
			m.wallParticle = Go("wall sparks", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
			m.selloFade = Go("seal", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
			m.wallCollider = Go("wall", typeof(BoxCollider)).GetComponent<Collider>();
			m.interactAreasPreSeal = new[] { Go("pre seal talk") };
			m.redLadySequence = Cutscene("red lady sequence");
			m.runawaySequence = Go("runaway", typeof(BoxCollider)).AddComponent<InteractArea>();
			m.redLadyEnemy = Go("red lady");
			m.redLadyActivator = Go("red lady activator");
			m.redLadyCheckpoint = cp;
		});
	}

	[Fact]
	public void TheForestSealFollowsItsSwitchesOnLoadAndThroughTheStory()
	{
		// Slot 4 is used, so the save is checked under currentPlace4 and read back with
		// LoadGame(4, true).
		PersistentData pd = NewGame(4);
		Level("Bosque");
		BosqueInicialNocheSello forest = Forest(out CheckPoint checkpoint);
		Load();
		// With no forest switches set, the seal, its sparks, the first seal wave, the checkpoint
		// and the post-fight wave are all expected to be off at load.
		Assert.False(forest.selloFade.enabled || forest.wallParticle.enableEmission || forest.particles[0].emit);
		Assert.False(forest.oleadasSeal[0].GetComponent<Collider>().enabled || checkpoint.GetComponent<Collider>().enabled || forest.postRedLadyWaves[0].GetComponent<Collider>().enabled);

		// About three seconds after the runaway, the seal and the third spark are expected on, and
		// the checkpoint and post-fight wave colliders enabled.
		forest.SendMessage("RedLadyRunaway");
		Seconds(3.1f);
		Assert.True(forest.selloFade.enabled && forest.particles[2].emit);
		Assert.True(checkpoint.GetComponent<Collider>().enabled && forest.postRedLadyWaves[0].GetComponent<Collider>().enabled);
		// The seal cutscene messages are expected to raise PS_BOSQUENOCHE_WATCHSEAL to 3, enable
		// the first seal wave and remove the pre-seal talk.
		forest.SendMessage("RedLadyDerrotada");
		forest.SendMessage("StartSealCutscene");
		forest.SendMessage("EndSealCutscene");
		Frames(1);
		Assert.Equal(3, pd.Switchs.GetValue(E_PSwitchs.PS_BOSQUENOCHE_WATCHSEAL));
		Assert.True(forest.oleadasSeal[0].GetComponent<Collider>().enabled && forest.interactAreasPreSeal[0] == null);
		// The first piece is expected to set PS_BOSQUENOCHEA1, remove its wave, move the sparks
		// from piece one to piece two, show its text and save at the seal checkpoint.
		forest.SendMessage("ActivateSealOne");
		Seconds(0.2f);
		Assert.True(pd.Switchs.IsActive(E_PSwitchs.PS_BOSQUENOCHEA1) && forest.oleadasSeal[0] == null && !forest.particles[0].emit && forest.particles[1].emit);
		Assert.True(Started(forest.sealTexts[0]));
		Assert.Contains(";CheckPoint Sello;", PlayerPrefs.GetString("currentPlace4"));

		// The forest is rebuilt after LoadGame, so everything below is settled only from the saved
		// switches.
		Restart();
		pd = Data();
		Menu();
		pd.LoadGame(4, true);
		Level("Bosque");
		forest = Forest(out checkpoint);
		Load();
		Assert.True(forest.oleadasSeal[0] == null && forest.oleadasSeal[1] != null && forest.redLadyActivator == null && forest.preRedLadyWaves[0] == null);
		Assert.True(!forest.particles[0].emit && forest.particles[1].emit);
		// With one of the three pieces done, the seal tint's alpha is expected at 2/3, checked to
		// three decimal places.
		Assert.Equal(2f / 3f, forest.selloFade.material.GetColor("_TintColor").a, 3);
	}
}
