/*
 * Builds a small game scene before each test and checks enemy brains, enemy waves and enemy health
 * by activating objects and stepping frames. EnemyTest's constructor creates the persistent data,
 * the minibar and two player prefabs, then calls LoadLevel. LoadLevel builds the HUD, text
 * manager, camera, LevelEnemies and music, wakes them together through Load, and runs one frame.
 * Tests create their own objects inactive with Held, Enemy, Area or Wave, fill in the fields,
 * activate them, and advance time with Frames, Seconds or GameSeconds before asserting on Animator
 * bools, positions, health and persistent data. Some tests write static values, such as
 * PersistentData.dificultyLevel and DifficultyIndexes.EnemiesHpModifier, that every reader shares.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>A level as its scene holds it: the persistent data, the HUD managers, the camera, the level's LevelEnemies, and the two player characters it spawns from their prefabs.</summary>
public abstract class EnemyTest : GameTest
{
	/// <summary>
	/// Holds the LevelEnemies of the latest LoadLevel call; a reload replaces it, so tests reach
	/// the new level's player and enemy count through it.
	/// </summary>
	protected LevelEnemies level;
	/// <summary>
	/// Set only in the constructor; LoadLevel creates no new persistent data and does not replace
	/// it.
	/// </summary>
	protected PersistentData pData;

	/// <summary>An inactive object holding these components, for the test to set their inspector fields before it wakes.</summary>
	protected static GameObject Held(string name, params Type[] comps)
	{
		GameObject go = new GameObject(name);
		// The object is deactivated before the components are added, so none of them wakes until
		// the caller activates it (directly or through Load) after filling their fields.
		go.SetActive(false);
		foreach (Type t in comps)
			go.AddComponent(t);
		return go;
	}

	/// <summary>Gives each named field of the script a widget of the field's type, two levels down under the script's object, as a HUD holds its widgets.</summary>
	protected static void Widgets(Component owner, params string[] fields)
	{
		foreach (string name in fields)
		{
			// GetField with no binding flags finds only public fields; a name that is not one
			// gives null, and the SetValue below then throws.
			FieldInfo f = owner.GetType().GetField(name);
			GameObject panel = new GameObject(name + " panel");
			// Builds owner → "<name> root" → "<name> panel" → widget. The panel is hung on the
			// root before the root is hung on the owner, so the widget sits three levels below the
			// owner and its transform.parent.parent is the root.
			panel.transform.parent = new GameObject(name + " root").transform;
			panel.transform.parent.parent = owner.transform;
			GameObject w = new GameObject(name);
			w.transform.parent = panel.transform;
			// A GameObject field gets the widget object itself; any other field type gets a new
			// component of that type on the widget, so every listed field must be a GameObject or
			// a Component type.
			f.SetValue(owner, f.FieldType == typeof(GameObject) ? (object)w : w.AddComponent(f.FieldType));
		}
	}

	/// <summary>Loads the level: every object of the scene is present and active before the first Awake, as Unity loads a scene.</summary>
	protected void Load(params GameObject[] objects)
	{
		GameObject scene = new GameObject("Scene");
		// The holder stays inactive while the objects are parented and switched on, so none of
		// them is active in the hierarchy yet and no Awake runs early.
		scene.SetActive(false);
		foreach (GameObject go in objects)
		{
			go.transform.parent = scene.transform;
			go.SetActive(true);
		}
		// Activating the holder wakes all the objects in one step, so each Awake can already find
		// every other object of the level.
		scene.SetActive(true);
		// The objects are unparented before the holder is destroyed, because destroying a parent
		// also destroys its children; skipping this would remove the whole level.
		foreach (GameObject go in objects)
			go.transform.parent = null;
		UnityEngine.Object.Destroy(scene);
	}

	/// <summary>A prefab the game loads or a scene points at, holding these components.</summary>
	protected static GameObject Prefab(string path, params Type[] comps)
	{
		// Components go straight onto the object that Resources.Load returns; nothing is
		// instantiated here.
		GameObject p = Resources.Load<GameObject>(path);
		foreach (Type t in comps)
			p.AddComponent(t);
		return p;
	}

	static void PlayerPrefab(string path)
	{
		// Both player prefabs get the same setup: the player components, the Player tag, a child
		// Light named "ClosedZone Light", a hand bone child for PlayerAttributes, and a hit effect
		// prefab.
		GameObject p = Prefab(path, typeof(CharacterController), typeof(Animator), typeof(AudioSource), typeof(PlayerAttributes), typeof(PlayerAnimationController), typeof(PlayerBehaviour));
		p.tag = "Player";
		new GameObject("ClosedZone Light", typeof(Light)).transform.parent = p.transform;
		p.GetComponent<PlayerAttributes>().handBone = new GameObject("hand").transform;
		p.GetComponent<PlayerAttributes>().handBone.parent = p.transform;
		p.GetComponent<PlayerBehaviour>().damageParticle = Prefab("Effects/hit");
	}

	/// <summary>
	/// Kept from the constructor so that each LoadLevel hands the same minibar prefab to its
	/// LevelEnemies.
	/// </summary>
	GameObject minibar;

	/// <summary>
	/// xUnit creates a new test class instance for each test, so this whole setup runs again before
	/// every test. The prefabs are prepared before LoadLevel runs the level's first frame.
	/// </summary>
	protected EnemyTest()
	{
		GameObject pd = Held("PersistentData", typeof(PersistentData));
		pData = pd.GetComponent<PersistentData>();
		// One LvlImprove per ImproveSkill value, in enum order. Each is reset before the object is
		// activated, so PersistentData wakes with a full table.
		pData.SphereTable = Enum.GetValues(typeof(ImproveSkill)).Cast<ImproveSkill>().Select(s => new LvlImprove { skill = s }).ToArray();
		foreach (LvlImprove sphere in pData.SphereTable)
			sphere.Reset();
		pd.SetActive(true);
		minibar = Prefab("minibar", typeof(BarInfo));
		// The minibar's widget fields are filled on the prefab itself, before the level receives
		// it as minibarPrefab.
		Widgets(minibar.GetComponent<BarInfo>(), "name", "level", "normalBar", "redBar", "backBar", "panelBars");
		PlayerPrefab("PrefabPlayers/bearer prefab");
		PlayerPrefab("PrefabPlayers/ergo prefab");
		LoadLevel();
	}

	/// <summary>Loads the level's scene (HUD, camera, LevelEnemies, music) with these objects of its own, and runs its first frame.</summary>
	protected void LoadLevel(params GameObject[] own)
	{
		GameObject bars = Held("Bars", typeof(BarManager));
		BarManager hud = bars.GetComponent<BarManager>();
		// Seventeen HUD fields get widgets; each name must match a public BarManager field
		// exactly.
		Widgets(hud, "hpBar", "redHpBar", "ki", "redKi", "zeon", "redZeon", "bearerFace", "ergoFace", "bossHP", "bossRedHP", "bossGUI", "bossLabel", "bossPanel", "comboParent", "trueComboParent", "comboBar", "dizzy");
		// comboTiers, comboDecreaseSpeed, comboLevels and comboMults are set index for index, with
		// two entries each.
		hud.comboTiers = new[] { 0, 100 };
		hud.comboDecreaseSpeed = new[] { 0f, 10f };
		hud.comboLevels = new[] { "", "Combo" };
		hud.comboMults = new[] { 1f, 1.5f };
		hud.comboLabels = new[] { new GameObject().AddComponent<UILabel>(), new GameObject().AddComponent<UILabel>(), new GameObject().AddComponent<UILabel>() };
		GameObject texts = Held("Texts", typeof(TextManager));
		TextManager tm = texts.GetComponent<TextManager>();
		Widgets(tm, "title", "talkBackground", "souls", "dmgNum", "guiCam", "exp");
		// Hides the title and talk background by deactivating their root objects. The widgets
		// themselves stay active but are inactive in the hierarchy when the scene wakes.
		tm.title.transform.parent.parent.gameObject.SetActive(false);
		tm.talkBackground.transform.parent.parent.gameObject.SetActive(false);
		// The damage number widget gets a UIFloatingNumber and is left inactive.
		tm.dmgNum.gameObject.AddComponent<UIFloatingNumber>();
		tm.dmgNum.gameObject.SetActive(false);
		GameObject cam = Held("Camera", typeof(Camera), typeof(MouseCamera));
		// Tagged MainCamera so that Camera.main lookups find it.
		cam.tag = "MainCamera";
		GameObject lvl = Held("Level", typeof(LevelEnemies));
		level = lvl.GetComponent<LevelEnemies>();
		level.counterFps = new GameObject("fps");
		level.pauseMenu = new GameObject("pause");
		level.minibarPrefab = minibar;
		Widgets(level, "titleLabel", "subtitleLabel", "levelTitle", "playerBar", "bossBar");
		// The objects the caller passes join the same Load, so they wake in the same step as the
		// HUD and LevelEnemies; the wave test uses this to place a wave in a reloaded level.
		Load(new[] { bars, texts, cam, lvl, Held("Music", typeof(AudioSource), typeof(MusicHandler)) }.Concat(own).ToArray());
		// Runs the level's first frame before the caller continues.
		Frames(1);
	}

	/// <summary>An enemy as a level or wave holds it, with its brain reading this tree; set its fields, then activate it.</summary>
	protected static GameObject Enemy(Type brain, string tree, Vector3 position)
	{
		// The enemy is returned inactive; callers set more fields and activate it themselves, so
		// the brain reads its tree and values when it wakes.
		GameObject e = Held(brain.Name, typeof(CharacterController), typeof(Animator), typeof(AudioSource), typeof(EnemyAttributes), typeof(EnemyAnimationController), brain);
		e.tag = "Enemy";
		e.transform.position = position;
		// A base health of 100 lets the health tests read remaining health as a percentage, for
		// example 40 true damage leaving 60.
		e.GetComponent<EnemyAttributes>().iHealth = 100;
		((IA)e.GetComponent(brain)).treeAsset = new TextAsset(tree);
		((IA)e.GetComponent(brain)).damageParticle = Prefab("Effects/hit");
		// The Animator starts in the idle state.
		e.GetComponent<Animator>().Play("idle");
		return e;
	}

	/// <summary>Runs the frame loop until that much game time has passed, however slow time runs.</summary>
	protected static void GameSeconds(float seconds)
	{
		// The end time is taken from Time.time once, and the loop steps the engine until game time
		// reaches it; zero or a negative value runs no step. Example: at Time.time 4 with 1.6
		// seconds, steps run until Time.time is at least 5.6.
		float end = Time.time + seconds;
		while (Time.time < end)
			EngineLoop.Step();
	}

	/// <summary>A brain's action or condition number, by its name in the brain's own enum.</summary>
	protected static int Num(Type brain, string kind, string name)
	{
		// GetNestedType with BindingFlags.NonPublic finds the nested enum only if it is not
		// public. A missing type gives null and Enum.Parse then throws, as it also does for a name
		// that is not in the enum; the match is case-sensitive.
		return (int)Enum.Parse(brain.GetNestedType(kind, BindingFlags.NonPublic), name);
	}

	/// <summary>A tree whose root tries, in order: when the condition holds, the action; otherwise the fallback action.</summary>
	protected static string Tree(int condition, int action, int fallback)
	{
		// Example: Tree(3, 5, -1) gives "#-1\n-1\n$\n#3\n5\n&\n$\n#-1\n-1\n&\n&\n", with the
		// condition and both actions written as plain decimal numbers.
		return "#-1\n-1\n$\n#" + condition + "\n" + action + "\n&\n$\n#-1\n" + fallback + "\n&\n&\n";
	}
}

public class EnemyBrainTests : EnemyTest
{
	/// <summary>
	/// Act and Cond give RomeoIA's numbers for action and condition names, through its nested
	/// ActionTypes and ConditionTypes enums.
	/// </summary>
	static readonly Type romeo = typeof(RomeoIA);
	static int Act(string name) { return Num(romeo, "ActionTypes", name); }
	static int Cond(string name) { return Num(romeo, "ConditionTypes", name); }

	[Fact]
	public void ATreeParsedFromTextRunsTheActionItsConditionsPickAtTheDifficultysInterval()
	{
		// PersistentData.dificultyLevel is static, so every object that reads it sees this
		// setting, not only this enemy.
		PersistentData.dificultyLevel = E_DLevel.HARD;
		GameObject e = Enemy(romeo, Tree(Cond("Distancia0"), Act("Combo"), Act("Acercarse")), new Vector3(0, 0, 10));
		RomeoIA ia = e.GetComponent<RomeoIA>();
		// With 3 in the slot read for HARD, the test expects a new decision only every 3 seconds:
		// after the enemy moves close there is still no combo at 2.5 s, but there is one by 3 s.
		ia.EvaluateByDifficulty = new[] { 0f, 0f, 3f, 0f };
		Animator anim = e.GetComponent<Animator>();
		e.SetActive(true);
		Frames(3);
		// The enemy starts 10 units out, so the test expects the fallback Acercarse rather than
		// Combo.
		Assert.True(anim.GetBool("run"));
		Assert.False(anim.GetBool("combo"));
		// The parsed tree is expected to be stored in persistent data as tree 0 and to match the
		// brain's root node.
		Assert.True(pData.GetIA(0).CompareTo(ia.RootNode));

		// Moving to within 1 unit makes Distancia0 the expected pick at the next evaluation.
		e.transform.position = new Vector3(0, 0, 1);
		anim.Play("run");
		Seconds(2.5f);
		Assert.False(anim.GetBool("combo"));
		Seconds(0.5f);
		Assert.True(anim.GetBool("combo"));
		Assert.False(anim.GetBool("run"));
	}

	[Fact]
	public void RandomLinksFireByTheirShareOfTheDraw()
	{
		// The test expects the link marked %100 (Spell) to fire, and the one marked %0 (Combo)
		// never to.
		GameObject e = Enemy(romeo, "#-1\n-1\n%0\n#-1\n" + Act("Combo") + "\n&\n%100\n#-1\n" + Act("Spell") + "\n&\n&\n", Vector3.zero);
		Animator anim = e.GetComponent<Animator>();
		e.SetActive(true);
		Frames(3);
		Assert.True(anim.GetBool("spell"));
		Assert.False(anim.GetBool("combo"));
	}

	[Theory]
	[InlineData("-1\n-1\n&\n", "NotSupportedException")]
	[InlineData("#x\n-1\n&\n", "FormatException")]
	public void AMalformedTreeIsReportedAndTheEnemyStaysIdle(string tree, string report)
	{
		// The first tree is expected to raise NotSupportedException, and the second, with a
		// non-number after #, FormatException. In either case the error text must reach
		// Console.Error, and the brain must keep a root with no children.
		GameObject e = Enemy(romeo, tree, Vector3.zero);
		Animator anim = e.GetComponent<Animator>();
		System.IO.StringWriter log = new System.IO.StringWriter();
		System.IO.TextWriter err = Console.Error;
		// Console.Error is captured into the StringWriter only around the activation and the 2
		// seconds. The finally block restores the old writer even if a step throws, so later tests
		// write to the real error stream.
		Console.SetError(log);
		try
		{
			e.SetActive(true);
			Seconds(2f);
		}
		finally { Console.SetError(err); }
		Assert.Contains(report, log.ToString());
		Assert.Null(e.GetComponent<RomeoIA>().RootNode.childs);
	}

	[Fact]
	public void TheSecondaryTreeTakesOverWhenHealthFallsPastItsThreshold()
	{
		GameObject e = Enemy(romeo, Tree(Cond("Distancia0"), Act("Combo"), -1), new Vector3(0, 0, 1));
		RomeoIA ia = e.GetComponent<RomeoIA>();
		ia.secondaryTrees = new[] { new TextAsset(Tree(Cond("Distancia0"), Act("Spell"), -1)) };
		// SetSecondaryIA0 is paired with 0.5: the test expects the switch to secondary tree 0 once
		// health falls below half.
		ia.hpPercentAction = new[] { "SetSecondaryIA0" };
		ia.hpPercentToAction = new[] { 0.5f };
		e.SetActive(true);
		Animator anim = e.GetComponent<Animator>();
		Frames(3);
		Assert.True(anim.GetBool("combo"));
		for (int hit = 0; hit < 2; hit++)
		{
			Assert.False(anim.GetBool("spell"));
			// Each hit is 30% of FullHealth as true damage, so health goes 100% → 70% → 40%. Only
			// the second hit crosses 0.5, which is why spell is off before each hit and on after
			// the loop. Using FullHealth keeps the numbers independent of difficulty scaling.
			e.SendMessage("ApplyDamage", new DamageInfo(e.GetComponent<EnemyAttributes>().FullHealth * 0.3f, AttackType.NONE, DamageType.TRUE, true));
			Seconds(1.5f);
		}
		Assert.True(anim.GetBool("spell"));
	}

	[Fact]
	public void WhenTheRedLadyFallsTheStageTurnsRomeoToHisSecondTree()
	{
		GameObject r = Enemy(romeo, Tree(Cond("Distancia0"), Act("Combo"), -1), new Vector3(0, 0, 1));
		// Romeo has a secondary tree but no health threshold, so only the stage manager can switch
		// him; the lady's tree holds -1 only.
		r.GetComponent<RomeoIA>().secondaryTrees = new[] { new TextAsset(Tree(Cond("Distancia0"), Act("Spell"), -1)) };
		GameObject lady = Enemy(typeof(RedLadyIA), "#-1\n-1\n&\n", new Vector3(0, 0, 3));
		GameObject stage = Held("Stage", typeof(RomeoStageManager));
		stage.GetComponent<RomeoStageManager>().romeo = r.GetComponent<RomeoIA>();
		stage.GetComponent<RomeoStageManager>().lady = lady.GetComponent<RedLadyIA>();
		// The lady is given the stage object as targetMsg, which is where the test expects her
		// death to be reported.
		lady.GetComponent<RedLadyIA>().targetMsg = stage;
		foreach (GameObject go in new[] { r, lady, stage })
			go.SetActive(true);
		Frames(3);
		Assert.True(r.GetComponent<Animator>().GetBool("combo"));

		// KillMe, two frames, then the death state. After 1 s the lady must be destroyed, which
		// UnityEngine.Object's bool conversion shows as false. After a further 1.5 s, Romeo must
		// be running the Spell tree.
		lady.GetComponent<RedLadyIA>().KillMe();
		Frames(2);
		lady.GetComponent<Animator>().Play("death");
		Seconds(1);
		Assert.False(lady);
		Seconds(1.5f);
		Assert.True(r.GetComponent<Animator>().GetBool("spell"));
	}

	[Fact]
	public void TheBaalGateAttacksOnlyWhileThePlayerHoldsItsChainsUp()
	{
		Type gate = typeof(BaalGateIA);
		// The tree has no condition other than -1 and carries the action ChainAttack, so the test
		// expects the chain area alone to decide when the gate attacks.
		GameObject e = Enemy(gate, "#-1\n" + Num(gate, "ActionTypes", "ChainAttack") + "\n&\n", new Vector3(0, 0, 50));
		GameObject chain = new GameObject("chain");
		e.GetComponent<BaalGateIA>().chains = new[] { chain };
		GameObject area = Held("chain area", typeof(BoxCollider), typeof(ChainActivator));
		area.transform.position = e.transform.position;
		area.GetComponent<BoxCollider>().isTrigger = true;
		// The trigger box is 10 wide and 10 deep around (0, 0, 50) and 1000 high, so a player at x
		// 2, z 50 is inside at any height and one at the origin is well outside.
		area.GetComponent<BoxCollider>().size = new Vector3(10, 1000, 10);
		area.GetComponent<ChainActivator>().baal = e.GetComponent<BaalGateIA>();
		Animator anim = e.GetComponent<Animator>();
		e.SetActive(true);
		area.SetActive(true);
		Seconds(1.5f);
		Assert.False(chain.activeSelf);
		Assert.False(anim.GetBool("chainattack"));

		// Entering the box should raise the chain and set both chains and chainattack.
		level.PlayerGObj.transform.position = new Vector3(2, 0, 50);
		Seconds(1.5f);
		Assert.True(chain.activeSelf);
		Assert.True(anim.GetBool("chains"));
		Assert.True(anim.GetBool("chainattack"));

		level.PlayerGObj.transform.position = Vector3.zero;
		Frames(3);
		Assert.False(chain.activeSelf);
		Assert.False(anim.GetBool("chains"));
	}

	static GameObject Area(string name, Vector3 at, params Type[] comps)
	{
		// Same trigger box as the chain area: 10 × 1000 × 10, centred on the given point, returned
		// inactive.
		GameObject area = Held(name, new[] { typeof(BoxCollider) }.Concat(comps).ToArray());
		area.transform.position = at;
		area.GetComponent<BoxCollider>().isTrigger = true;
		area.GetComponent<BoxCollider>().size = new Vector3(10, 1000, 10);
		return area;
	}

	[Fact]
	public void MalekithSearchesTheZoneThePlayerEntersAndKillsThePlayerFoundOutsideEveryHidingPlace()
	{
		GameObject e = Enemy(typeof(MalekithIA), "#-1\n-1\n&\n", new Vector3(0, 0, 60));
		MalekithIA malekith = e.GetComponent<MalekithIA>();
		// killWait 0.5 is the gap the test measures between the kill pose and the player's death.
		malekith.killWait = 0.5f;
		GameObject searcher = Held("Searcher", typeof(MalekithSearcher));
		searcher.GetComponent<MalekithSearcher>().malekith = malekith;
		GameObject zone = Area("Zone", new Vector3(0, 0, 30), typeof(MalekithSearchNewZone));
		MalekithSearchNewZone newZone = zone.GetComponent<MalekithSearchNewZone>();
		newZone.malekith = malekith;
		newZone.closePoint = new GameObject("close", typeof(TeleportPoint)).GetComponent<TeleportPoint>();
		newZone.closePoint.transform.position = new Vector3(4, 0, 30);
		newZone.farPoint = new GameObject("far", typeof(TeleportPoint)).GetComponent<TeleportPoint>();
		newZone.farPoint.transform.position = new Vector3(-4, 0, 20);
		newZone.closeWaitRange = newZone.farWaitRange = new Vector2(1, 1);
		// startsClose is on, so the first teleport is expected at the close point (4, 0, 30), not
		// the far one (-4, 0, 20).
		newZone.startsClose = true;
		// The hiding place overlaps the search zone exactly, so entering the zone also puts the
		// player inside it.
		GameObject hiding = Area("Hiding place", new Vector3(0, 0, 30), typeof(MalekithSearchSafeZone));
		hiding.GetComponent<MalekithSearchSafeZone>().malekithSearch = searcher.GetComponent<MalekithSearcher>();
		foreach (GameObject go in new[] { e, searcher, zone, hiding })
			go.SetActive(true);
		PlayerAttributes player = level.PlayerGObj.GetComponent<PlayerAttributes>();

		// Entering the zone starts the search; the position checks drop y so that only the XZ
		// placement is compared.
		level.PlayerGObj.transform.position = new Vector3(0, 0, 30);
		Seconds(0.5f);
		Assert.True(malekith.searching);
		Assert.Equal(new Vector3(4, 0, 30), new Vector3(e.transform.position.x, 0, e.transform.position.z));
		Assert.True(e.GetComponent<Animator>().GetBool("search"));

		// Moving the hiding place to z 100 leaves the player outside every hiding place. The test
		// then expects the kill pose within 0.2 s, Malekith 2 units from the player (to 2
		// decimals), and the death only after the 0.5 s killWait.
		hiding.transform.position = new Vector3(0, 0, 100);
		Seconds(0.2f);
		Assert.True(e.GetComponent<Animator>().GetBool("kill"));
		Assert.Equal(2f, Vector3.Distance(new Vector3(e.transform.position.x, 0, e.transform.position.z), new Vector3(0, 0, 30)), 2);
		Assert.False(player.IsDead);
		Seconds(0.5f);
		Assert.True(player.IsDead);
	}

	[Theory]
	[InlineData("AngelGolemIA", "idle", "SwordAttack", "sword")]
	[InlineData("BaalHumanIA", "idle", "Combo1", "combo1")]
	[InlineData("BaalSummonedIA", "idle", "Beam1", "beam")]
	[InlineData("BearerIA", "IdleRun", "Combo1", "rayo")]
	[InlineData("CherubIA", "idle", "Combo", "combo")]
	[InlineData("DarkSoulIA", "chase", "SideVar0", "sidevar0")]
	[InlineData("DarkstarIA", "idle", "MagicBeam", "magicbeam")]
	[InlineData("DjinIA", "idle", "Combo1", "attack1")]
	[InlineData("ErgoIA", "IdleRun", "Combo1", "combo1")]
	[InlineData("HumanothIA", "idle", "TailAttack", "tail")]
	[InlineData("IgnotoIA", "idle", "Taunt", "taunt")]
	[InlineData("InquisitorIA", "idle", "Combo", "combo")]
	[InlineData("MalachiIA", "idle", "OneTwo", "onetwo")]
	[InlineData("MarionetteIA", "idle", "Combo1", "combo1")]
	[InlineData("MehirimIA", "idle", "Scythe", "scythe")]
	[InlineData("NamelessIA", "idle", "Combo1", "combo1")]
	[InlineData("RametekIA", "idle", "Combo", "combo")]
	[InlineData("RedHoodIA", "idle", "Charge", "charge")]
	[InlineData("UniverseIA", "idle", "HardPush", "hardpush")]
	[InlineData("WandererIA", "idle", "FullFadeOut", "fadeout")]
	[InlineData("RedLadyIA", "idle", "Combo", "combo")]
	[InlineData("RomeoIA", "idle", "Combo", "combo")]
	[InlineData("MalekithIA", "idle", "Search", "search")]
	public void EveryBrainRunsTheActionItsTreePicksForAPlayerInReach(string brainName, string idle, string action, string condition)
	{
		// GetType looks the brain up by name in the assembly that holds IA; a name that is not
		// found gives null, and the test then throws.
		Type brain = typeof(IA).Assembly.GetType(brainName);
		// Each brain gets the same tree, Distancia0 → the listed action with no fallback, and
		// starts 1 unit away so that the condition should hold.
		GameObject e = Enemy(brain, Tree(Num(brain, "ConditionTypes", "Distancia0"), Num(brain, "ActionTypes", action), -1), new Vector3(0, 0, 1));
		// BearerIA and MehirimIA need these references set before they wake; WandererIA also needs
		// the Aparece message after activation.
		if (brain == typeof(BearerIA))
			((BearerIA)e.GetComponent(brain)).trailLibro = new GameObject("trail").AddComponent<Xft.XWeaponTrail>();
		if (brain == typeof(MehirimIA))
		{
			((MehirimIA)e.GetComponent(brain)).sparkRScythe = new GameObject("spark").AddComponent<ParticleSystem>();
			((MehirimIA)e.GetComponent(brain)).sparkLScythe = new GameObject("spark").AddComponent<ParticleSystem>();
		}
		e.SetActive(true);
		if (brain == typeof(WandererIA))
			e.SendMessage("Aparece");
		Animator anim = e.GetComponent<Animator>();
		// The sequence is two frames, the spawn state, two frames, then the brain's idle state
		// (IdleRun for BearerIA and ErgoIA, chase for DarkSoulIA), followed by 1.5 s of play. The
		// expected bool is listed per brain and is not always the action's name: Combo1 gives rayo
		// for BearerIA and attack1 for DjinIA.
		Frames(2);
		anim.Play("spawn");
		Frames(2);
		anim.Play(idle);
		Seconds(1.5f);
		Assert.True(anim.GetBool(condition));
	}

	[Fact]
	public void TheBearerReturnsFromATeleportWithNoEffectSet()
	{
		GameObject e = Enemy(typeof(BearerIA), Tree(Num(typeof(BearerIA), "ConditionTypes", "Distancia0"), Num(typeof(BearerIA), "ActionTypes", "ReturnToCenter"), -1), new Vector3(0, 0, 1));
		BearerIA bearer = e.GetComponent<BearerIA>();
		bearer.trailLibro = new GameObject("trail").AddComponent<Xft.XWeaponTrail>();
		// The nested initializer sets position on the new object's existing transform; it does not
		// assign a transform.
		bearer.mapCenter = new GameObject("center") { transform = { position = new Vector3(0, 0, 20) } }.transform;
		e.SetActive(true);
		Animator anim = e.GetComponent<Animator>();
		Frames(2);
		anim.Play("spawn");
		Frames(2);
		anim.Play("IdleRun");
		Seconds(1.5f);
		// After ReturnToCenter the bearer should sit at the center's z of 20 (to 3 decimals), be
		// controllable again, and no longer be temporarily invulnerable.
		Assert.Equal(20, e.transform.position.z, 3);
		Assert.True(bearer.CanControl);
		Assert.False(e.GetComponent<EnemyAttributes>().temporalInvulnerability);
		// The partner asks for the bearer's last action by name when it hands over.
		Assert.Equal(Num(typeof(BearerIA), "ActionTypes", "TeleportAway"), bearer.TransformationAction("TeleportAway"));
	}

	[Fact]
	public void MehirimComesBackFromADizzyAfterItsAlternativesAreUsedUp()
	{
		GameObject e = Enemy(typeof(MehirimIA), "#-1\n-1\n&\n", new Vector3(0, 0, 10));
		MehirimIA boss = e.GetComponent<MehirimIA>();
		boss.sparkRScythe = new GameObject("spark").AddComponent<ParticleSystem>();
		boss.sparkLScythe = new GameObject("spark").AddComponent<ParticleSystem>();
		GameObject wall = new GameObject("wall");
		wall.SetActive(false);
		// alternativaAOleadas holds one inactive wall; the first DizzyUsed is expected to switch
		// it on within 1.6 s of game time.
		boss.alternativaAOleadas = new[] { wall };
		boss.collidersAgachado = new[] { new GameObject("crouch") };
		e.SetActive(true);
		Frames(2);
		e.SendMessage("DizzyUsed");
		GameSeconds(1.6f);
		Assert.True(wall.activeSelf);
		// Destroying that wall uses up the alternatives. The boss must be lockable again two
		// frames later and stay lockable after a second DizzyUsed.
		UnityEngine.Object.Destroy(wall);
		Frames(2);
		Assert.True(e.GetComponent<EnemyAttributes>().canBeLocked);
		e.SendMessage("DizzyUsed");
		GameSeconds(2f);
		Assert.True(e.GetComponent<EnemyAttributes>().canBeLocked);
	}
}

public class EnemyWaveTests : EnemyTest
{
	/// <summary>
	/// Runs after the base constructor, so the level is already loaded when the enemy pool appears;
	/// the pool is filled while inactive and activated last.
	/// </summary>
	public EnemyWaveTests()
	{
		// The cherub prefab gets the same components, tag and health that Enemy gives, plus a tree
		// that holds -1 only.
		GameObject prefab = Prefab("Enemies/cherub", typeof(CharacterController), typeof(Animator), typeof(AudioSource), typeof(EnemyAttributes), typeof(EnemyAnimationController), typeof(CherubIA));
		prefab.tag = "Enemy";
		prefab.GetComponent<EnemyAttributes>().iHealth = 100;
		prefab.GetComponent<CherubIA>().treeAsset = new TextAsset("#-1\n-1\n&\n");
		prefab.GetComponent<CherubIA>().damageParticle = Prefab("Effects/hit");
		GameObject pool = Held("EnemyPool", typeof(PathologicalGames.SpawnPool));
		pool.GetComponent<PathologicalGames.SpawnPool>().poolName = "Enemy";
		pool.GetComponent<PathologicalGames.SpawnPool>()._perPrefabPoolOptions.Add(new PathologicalGames.PrefabPool(prefab.transform));
		pool.SetActive(true);
	}

	/// <summary>A wave's trigger area with one spawn point whose sub-waves spawn these counts of enemies in turn.</summary>
	static GameObject Wave(params int[] subWaves)
	{
		// Example: Wave(2, 1) gives a trigger at (0, 0, 30) with one spawn point at local (3, 0,
		// 0), world (3, 0, 30). It has two sub-waves: first two entries of time 0 and index 0,
		// then one such entry.
		GameObject wave = Held("Wave", typeof(BoxCollider), typeof(EnemiesWave));
		wave.transform.position = new Vector3(0, 0, 30);
		wave.GetComponent<BoxCollider>().isTrigger = true;
		wave.GetComponent<BoxCollider>().size = new Vector3(10, 1000, 10);
		GameObject point = Held("Spawn point", typeof(SpawnPointEnemy));
		point.transform.parent = wave.transform;
		point.transform.localPosition = new Vector3(3, 0, 0);
		// The point is switched on here but stays inactive in the hierarchy until its wave is
		// activated.
		point.SetActive(true);
		point.GetComponent<SpawnPointEnemy>().arrSubWaves = subWaves.Select(n => new SpawnPointSubWave { arrTimeEnemies = new float[n], arrIndexEnemies = new int[n] }).ToArray();
		return wave;
	}

	EnemyAttributes[] Alive()
	{
		// Leaves out any enemy marked dead, even while its object still exists.
		return UnityEngine.Object.FindObjectsOfType<EnemyAttributes>().Where(e => !e.IsDead).ToArray();
	}

	void KillAll()
	{
		foreach (EnemyAttributes e in Alive())
			e.GetComponent<IA>().KillMe();
		Frames(2);
	}

	[Fact]
	public void EnteringAWaveRunsItsSubWavesInTurnBehindClosedWallsAndItsClearIsKeptForTheNextLoad()
	{
		GameObject wave = Wave(2, 1);
		GameObject wall = new GameObject("wall");
		wall.SetActive(false);
		GameObject zone = Held("Zone", typeof(ClosedZone));
		zone.GetComponent<ClosedZone>().walls = new[] { wall };
		zone.SetActive(true);
		wave.GetComponent<EnemiesWave>().GObjClosedZone = zone;
		wave.SetActive(true);
		// Nothing spawns before the player enters the trigger.
		Frames(2);
		Assert.Empty(Alive());

		// Entering spawns the first sub-wave of two, marks the wave current, raises the wall, and
		// flags the player as being in a closed area.
		level.PlayerGObj.transform.position = new Vector3(0, 0, 30);
		Frames(3);
		Assert.Equal(2, Alive().Length);
		Assert.Equal(2, level.CountEnemies());
		Assert.All(Alive(), e => Assert.Equal(wave.GetComponent<EnemiesWave>(), e.SubWave.GetWave));
		Assert.Same(wave.GetComponent<EnemiesWave>(), level.currentWave);
		Assert.True(wall.activeSelf);
		Assert.True(level.PlayerGObj.GetComponent<PlayerAttributes>().bIsInClosedArea);

		// Killing the first two brings the single enemy of the second sub-wave while the wall
		// stays up. Killing that one clears the wave, lowers the wall, and clears both flags.
		KillAll();
		Assert.Single(Alive());
		Assert.True(wall.activeSelf);

		KillAll();
		Assert.Empty(Alive());
		Assert.False(wall.activeSelf);
		Assert.False(level.PlayerGObj.GetComponent<PlayerAttributes>().bIsInClosedArea);
		Assert.Null(level.currentWave);

		// After the reload, an identical wave at the same place is loaded with the level. The test
		// expects it to spawn nothing and refuse its trigger because the first one was cleared.
		Application.LoadLevel("Level");
		Frames(1);
		GameObject again = Wave(2, 1);
		LoadLevel(again);
		level.PlayerGObj.transform.position = new Vector3(0, 0, 30);
		Frames(3);
		Assert.Empty(Alive());
		Assert.False(again.GetComponent<EnemiesWave>().triggerAllowed);
	}

	[Fact]
	public void TheBloodyPalaceRunsItsRoundsOneWaveAfterAnother()
	{
		// waves[0] spawns one enemy and waves[1] two. The second is moved to x 20 so that its
		// 10-wide box (15 to 25) does not overlap the first (-5 to 5).
		EnemiesWave[] waves = { Wave(1).GetComponent<EnemiesWave>(), Wave(2).GetComponent<EnemiesWave>() };
		waves[1].transform.position = new Vector3(20, 0, 30);
		GameObject palace = Held("Palace", typeof(BloodyPalace));
		BloodyPalace bp = palace.GetComponent<BloodyPalace>();
		bp.setDefaultWave = true;
		bp.waves = waves;
		foreach (EnemiesWave w in bp.waves)
		{
			// Each wave is given the palace and the message WaveFinished, and the waves are
			// activated before the palace.
			w.msgTarget = palace;
			w.msgOnFinish = "WaveFinished";
			w.gameObject.SetActive(true);
		}
		palace.SetActive(true);
		// Round 0 starts without the player entering any box, with experience off and one enemy.
		Frames(3);
		Assert.Equal(0, BloodyPalace.currWave);
		Assert.False(level.ExpAvailable);
		Assert.Single(Alive());

		// Clearing round 0 moves currWave to 1 at once. The second wave's two enemies are expected
		// only after about 2 s of game time, and the title ends in " 2", one more than currWave.
		KillAll();
		Assert.Equal(1, BloodyPalace.currWave);
		Assert.Empty(Alive());
		GameSeconds(2.1f);
		Assert.Equal(2, Alive().Length);
		Assert.All(Alive(), e => Assert.Same(bp.waves[1], e.SubWave.GetWave));
		Assert.EndsWith(" 2", level.titleLabel.text);
	}
}

public class EnemyHealthTests : EnemyTest
{
	static GameObject Romeo()
	{
		// A Romeo whose tree holds -1 only, 5 units out, still inactive.
		return Enemy(typeof(RomeoIA), "#-1\n-1\n&\n", new Vector3(0, 0, 5));
	}

	[Theory]
	[InlineData(E_DLevel.MEDIUM, 0, true, 200f)]
	[InlineData(E_DLevel.HARD, 0, true, 300f)]
	[InlineData(E_DLevel.HARD, 2, true, 400f)]
	[InlineData(E_DLevel.HARD, 2, false, 300f)]
	public void SpawnHealthIsScaledByDifficultyAndDeadMessengers(E_DLevel difficulty, int deadMessengers, bool byMessengers, float health)
	{
		// Writes the static HARD entry of EnemiesHpModifier, which every later reader shares.
		DifficultyIndexes.EnemiesHpModifier[(int)E_DLevel.HARD] = 1.5f;
		PersistentData.dificultyLevel = difficulty;
		// Take(n) activates the first n of the two messenger switches.
		foreach (E_PSwitchs s in new[] { E_PSwitchs.ERIOL_DEFEATED, E_PSwitchs.JONATHAN_DEFEATED }.Take(deadMessengers))
			pData.Switchs.Active(s);
		// The level is reloaded after the difficulty and switches are set, and before the enemy is
		// made.
		Application.LoadLevel("Level");
		Frames(1);
		LoadLevel();
		GameObject e = Romeo();
		EnemyAttributes attr = e.GetComponent<EnemyAttributes>();
		attr.iHealth = 200;
		attr.messengersDefense = new[] { 0f, 0.25f, 0.5f };
		// Expected full health for iHealth 200: 200 on MEDIUM, 300 on HARD (200 × 1.5), 400 on
		// HARD with two dead messengers when hpChangedByKilledMessengers is on, and 300 again when
		// it is off. Health must already equal it at activation, before any frame.
		attr.hpChangedByKilledMessengers = byMessengers;
		e.SetActive(true);
		Assert.Equal(health, attr.FullHealth);
		Assert.Equal(health, attr.Health);
	}

	[Theory]
	[InlineData(DamageType.PHYSICAL, 70f)]
	[InlineData(DamageType.MAGICAL, 80f)]
	[InlineData(DamageType.TRUEPHYSICAL, 60f)]
	[InlineData(DamageType.TRUE, 60f)]
	public void DamageGoesThroughArmourAndTheMinibarShowsWhatIsLeft(DamageType type, float left)
	{
		GameObject e = Romeo();
		EnemyAttributes attr = e.GetComponent<EnemyAttributes>();
		// Worked numbers for 40 damage on 100 health: physical takes 40 × (1 − 0.25) = 30 and
		// leaves 70; magical takes 40 × (1 − 0.5) = 20 and leaves 80; true physical and true take
		// the full 40 and leave 60. The minibar fill is health / 100.
		attr.fArmor = 0.25f;
		attr.mArmor = 0.5f;
		e.SetActive(true);
		Frames(2);
		e.SendMessage("ApplyDamage", new DamageInfo(40, AttackType.SOFT, type));
		Frames(1);
		Assert.Equal(left, attr.Health);
		Assert.Equal(left / 100f, attr.minibarRef.normalBar.fillAmount, 3);
		Assert.False(attr.IsDead);
	}

	[Fact]
	public void ABossShowsItsHealthOnTheBossBar()
	{
		GameObject e = Romeo();
		EnemyAttributes attr = e.GetComponent<EnemyAttributes>();
		// A boss is expected to use the boss bar instead of a minibar: 25 true damage shows 0.75
		// on bossHP, and minibarRef stays null.
		attr.isBoss = true;
		attr.name = "Romeo";
		e.SetActive(true);
		Frames(2);
		e.SendMessage("ApplyDamage", new DamageInfo(25, AttackType.SOFT, DamageType.TRUE));
		Frames(1);
		BarManager hud = BarManager.FindBarManager();
		Assert.Null(attr.minibarRef);
		Assert.True(hud.bossPanel.activeSelf);
		Assert.Equal(0.75f, hud.bossHP.fillAmount, 3);
	}

	static SoulScript Soul(string kind)
	{
		// Each soul kind is the prefab Souls/<kind> with a ParticleSystem and a SoulScript added.
		GameObject p = Prefab("Souls/" + kind, typeof(ParticleSystem), typeof(SoulScript));
		return p.GetComponent<SoulScript>();
	}

	[Fact]
	public void ADeadEnemyGivesItsExperienceOnceAndItsSoulsRestoreHealthKiAndZeon()
	{
		// Regeneration is zeroed and ki and zeon are drained by their maxima, so only the souls
		// can raise them.
		level.baseKiRegen = level.baseZeonRegen = 0;
		PlayerAttributes player = level.PlayerGObj.GetComponent<PlayerAttributes>();
		player.Health = 10;
		player.AddKi(-player.MaxKi);
		player.AddZeon(-player.MaxZeon);
		GameObject e = Romeo();
		EnemyAttributes attr = e.GetComponent<EnemyAttributes>();
		attr.experiencia = 50;
		attr.healthPrefab = Soul("health");
		attr.healthPrefab.healthRecover = 30;
		// With factors (2, 2), (1, 1) and (1, 1), the test expects 2 health souls, 1 ki soul and 1
		// zeon soul, the four souls counted below. Health then ends at 10 + 2 × 30 = 70, ki at 15
		// and zeon at 5.
		attr.fHealthFactor = new Vector2(2, 2);
		attr.kiPrefab = Soul("ki");
		attr.kiPrefab.kiRecover = 15;
		attr.fKiFactor = new Vector2(1, 1);
		attr.zeonPrefab = Soul("zeon");
		attr.zeonPrefab.zeonRecover = 5;
		attr.fZeonFactor = new Vector2(1, 1);
		RomeoIA ia = e.GetComponent<RomeoIA>();
		ia.afterEffectDeathIn = 10;
		e.SetActive(true);
		Frames(2);
		float exp = pData.totalExp;

		ia.KillMe();
		Frames(2);
		Assert.True(attr.IsDead);
		e.GetComponent<Animator>().Play("death");
		Seconds(1);
		Assert.Equal(exp + 50, pData.totalExp);
		Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<SoulScript>().Length);
		// Purging the level's enemies must not grant the 50 experience a second time.
		level.PurgeEnemiesInstantly();
		Assert.Equal(exp + 50, pData.totalExp);

		Seconds(4);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<SoulScript>());
		Assert.Equal(70, player.Health);
		Assert.Equal(15, player.KiPower);
		Assert.Equal(5, player.Zeon);
	}

	[Fact]
	public void AFractureTriggerBreaksInStagesAndDropsItsSoulsWhenTheLastPieceFalls()
	{
		GameObject rock = Held("Rock", typeof(BoxCollider), typeof(AudioSource), typeof(FractureTrigger));
		FractureTrigger fracture = rock.GetComponent<FractureTrigger>();
		// Two pieces, each with a renderer and a collider, are hung under the rock.
		fracture.trozos = new GameObject[2];
		for (int i = 0; i < 2; i++)
		{
			fracture.trozos[i] = new GameObject("piece", typeof(MeshRenderer), typeof(BoxCollider));
			fracture.trozos[i].transform.parent = rock.transform;
		}
		fracture.blockCollider = new GameObject("block", typeof(BoxCollider));
		fracture.matBlend = new Material();
		fracture.experiencia = 30;
		fracture.healthPrefab = Soul("health");
		fracture.fHealthFactor = new Vector2(2, 2);
		fracture.persistentSwitch = E_PSwitchs.ERIOL_DEFEATED;
		rock.SetActive(true);
		Frames(1);
		float exp = pData.totalExp;

		// SendMessage runs ApplyDamage at once, so the pieces are checked with no frame in
		// between. Cumulative totals: 30 breaks nothing; 110 drops the first piece; 130 drops the
		// second, opens the block, switches off the rock's collider, sets the switch, and gives
		// the 30 experience.
		rock.SendMessage("ApplyDamage", new DamageInfo(30, AttackType.SOFT));
		Assert.Null(fracture.trozos[0].GetComponent<Rigidbody>());
		rock.SendMessage("ApplyDamage", new DamageInfo(80, AttackType.SOFT));
		Assert.NotNull(fracture.trozos[0].GetComponent<Rigidbody>());
		Assert.Null(fracture.trozos[1].GetComponent<Rigidbody>());
		Assert.True(fracture.blockCollider.activeSelf);

		rock.SendMessage("ApplyDamage", new DamageInfo(20, AttackType.SOFT));
		Assert.NotNull(fracture.trozos[1].GetComponent<Rigidbody>());
		Assert.False(fracture.blockCollider.activeSelf);
		Assert.False(rock.GetComponent<BoxCollider>().enabled);
		Assert.True(pData.Switchs.IsActive(E_PSwitchs.ERIOL_DEFEATED));
		Assert.Equal(exp + 30, pData.totalExp);
		Frames(3);
		// Two health souls follow the (2, 2) factor, and the rock must be gone after 5 s.
		Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<SoulScript>().Length);
		Seconds(5);
		Assert.False(rock);
	}
}
