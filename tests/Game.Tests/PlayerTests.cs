/*
 * Jobs of the player: the player moves, jumps and the camera follows; fights through commands,
 * animation windows, hits and damage rules, beams; is hurt, dies, respawns at the checkpoint and
 * swaps character. Each test builds the level the jobs run in (the data object from the title
 * screen, then the HUD, texts, main camera, floor, LevelEnemies and both characters), loads it as
 * Unity loads a scene and drives it with keys. The Animator stand-in runs no state machine, so a
 * test plays the state the controller asset would enter once the scripts raise its condition.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// PlayerScene is the shared fixture: each test calls BuildLevel, adds its own enemies, volumes or
/// windows, then calls Begin and drives keys and time with the GameTest helpers (Press, Frames,
/// Seconds). Every scene object is made through Obj under one inactive root, so each component is
/// fully configured before Load activates the root and runs Awake. Load then detaches the objects
/// and destroys the root. BuildLevel fills the fields pData, level, cam, bearer and ergo, which the
/// derived fixtures read and change. Setup done on scene objects after Begin happens after Awake
/// has already run.
/// </summary>
public abstract class PlayerScene : GameTest
{
	/// <summary>
	/// Layer indices rather than masks: Ground gives the mask 1 &lt;&lt; 9 = 512 and EnemyLayer
	/// gives 1 &lt;&lt; 10 = 1024, the values used for groundLayer and enemiesLayer.
	/// </summary>
	protected const int Ground = 9, EnemyLayer = 10;
	protected PersistentData pData;
	protected LevelEnemies level;
	protected MouseCamera cam;
	protected GameObject bearer, ergo;
	/// <summary>
	/// Made lazily by the first Obj. Once Load has destroyed it, Unity's null comparison lets a
	/// later Obj start a fresh root, which the second Level1 in PlayerHurt relies on.
	/// </summary>
	GameObject sceneRoot;

	/// <summary>A scene object; all of them wait under an inactive root until Load, so they exist before the first Awake.</summary>
	protected GameObject Obj(string name, params Type[] comps)
	{
		if (sceneRoot == null)
		{
			// The root is deactivated at once, so children added later inherit the inactive state
			// and their Awake waits for Load.
			sceneRoot = new GameObject("Scene");
			sceneRoot.SetActive(false);
		}
		return Child(sceneRoot, name, comps);
	}

	protected static GameObject Child(GameObject parent, string name, params Type[] comps)
	{
		GameObject go = new GameObject(name);
		// The object is parented before components are added, so the components join an inactive
		// hierarchy and do not wake early.
		go.transform.parent = parent.transform;
		// Every child starts at its parent's origin; callers that need another position set
		// transform.position afterwards.
		go.transform.localPosition = Vector3.zero;
		foreach (Type t in comps)
			go.AddComponent(t);
		return go;
	}

	/// <summary>A prefab: one object kept out of the scene, holding the given components.</summary>
	protected static GameObject Prefab(string name, params Type[] comps)
	{
		GameObject go = Resources.Load<GameObject>("Prefabs/" + name);
		// A component is added only when it is missing, so fetching the same prefab again (Blood
		// is fetched for each character and enemy) does not stack duplicates.
		foreach (Type t in comps)
			if (go.GetComponent(t) == null)
				go.AddComponent(t);
		return go;
	}

	/// <summary>What Unity's serialiser gives the data a scene holds: no null array, list, string or serializable object in its fields (the stand-in's own Fill).</summary>
	protected static T Serialized<T>(T target)
	{
		// Fills the object in place and returns the same instance, so construction, filling and
		// field setup fit in one expression.
		Cloner.Fill(target, 0);
		return target;
	}

	/// <summary>Loads the scene: Awake of every object in order, then its objects stand at the root.</summary>
	protected void Load()
	{
		// Activating the root wakes every child while the whole scene is still in one hierarchy,
		// so an Awake that searches for the others can find them.
		sceneRoot.SetActive(true);
		// Child 0 is taken each time because detaching a child shrinks childCount and shifts the
		// remaining indices.
		while (sceneRoot.transform.childCount > 0)
			sceneRoot.transform.GetChild(0).parent = null;
		// Only the empty root is destroyed; its former children now stand at the scene root and
		// survive.
		UnityEngine.Object.Destroy(sceneRoot);
	}

	/// <summary>Loads the level, plays idle and waits the two seconds after which the player has control.</summary>
	protected void Begin()
	{
		Load();
		Play(bearer, "idle");
		Play(ergo, "idle");
		// The extra tenth of a second makes sure the two-second lock-out has passed before the
		// test presses any key.
		Seconds(2.1f);
	}

	/// <summary>The level: the data object (made once, as the title screen leaves it), HUD, texts, step sounds, main camera, floor, LevelEnemies and both characters.</summary>
	protected void BuildLevel()
	{
		// The data object is built only when none exists, so later calls in the same test (for
		// example after a level reload) reuse it with its state, such as entryPoint and currLevel.
		if (PersistentData.FindPersistenData() == null)
		{
			GameObject data = new GameObject("PersistentData");
			// It is kept inactive while its tables are filled, so its Awake sees SphereTable and
			// keysInfo already set when it is activated below.
			data.SetActive(false);
			PersistentData d = data.AddComponent<PersistentData>();
			List<LvlImprove> spheres = new List<LvlImprove>();
			// One improvement sphere per ImproveSkill value, filled first and then Reset, in that
			// order, so Reset works on fully populated fields.
			foreach (ImproveSkill s in Enum.GetValues(typeof(ImproveSkill)))
			{
				LvlImprove sphere = Serialized(new LvlImprove { skill = s });
				sphere.Reset();
				spheres.Add(sphere);
			}
			d.SphereTable = spheres.ToArray();
			// The binding names must match the command names given to the characters: Space is
			// jump, J is attack, K is skill1 (the beam), Q is transformation, and W/A/S/D move.
			d.keysInfo = new[] { Key("up", KeyCode.W), Key("down", KeyCode.S), Key("left", KeyCode.A), Key("right", KeyCode.D),
				Key("jump", KeyCode.Space), Key("attack", KeyCode.J), Key("skill1", KeyCode.K), Key("transformation", KeyCode.Q) };
			data.SetActive(true);
		}
		pData = PersistentData.FindPersistenData();

		GameObject hud = Obj("HUD", typeof(BarManager));
		BarManager bars = hud.GetComponent<BarManager>();
		// Set assigns each of the six named bar fields, each a filled sprite under the HUD.
		foreach (string f in new[] { "hpBar", "redHpBar", "ki", "redKi", "zeon", "redZeon" })
			Set(bars, f, Child(hud, f, typeof(UIFilledSprite)).GetComponent<UIFilledSprite>());
		bars.bearerFace = Child(hud, "BearerFace");
		bars.ergoFace = Child(hud, "ErgoFace");
		bars.comboParent = Child(hud, "Combo");
		bars.dizzy = Child(hud, "Dizzy");
		bars.trueComboParent = Child(hud, "ComboBar");
		bars.comboBar = Child(bars.trueComboParent, "Fill", typeof(UISprite)).GetComponent<UISprite>();
		bars.comboLabels = Array.ConvertAll(new[] { "Tier", "Points", "Mult" }, n => Child(hud, n, typeof(UILabel)).GetComponent<UILabel>());
		// The three tiers are read index by index across thresholds, decay speeds, level names and
		// multipliers, so these four arrays keep the same length.
		bars.comboTiers = new[] { 0, 100, 300 };
		bars.comboDecreaseSpeed = new[] { 0f, 20f, 0f };
		bars.comboLevels = new[] { "", "Good", "Great" };
		bars.comboMults = new[] { 1f, 1.1f, 1.2f };
		bars.iconGrid = Child(hud, "Icons", typeof(UIGrid)).GetComponent<UIGrid>();
		// Two icon slots for each IconTypes value, each slot holding one sprite child.
		bars.icons = new UISprite[2 * Enum.GetValues(typeof(BarManager.IconTypes)).Length];
		for (int i = 0; i < bars.icons.Length; i++)
			bars.icons[i] = Child(Child(bars.iconGrid.gameObject, "Slot" + i), "Icon", typeof(UISprite)).GetComponent<UISprite>();

		GameObject texts = Obj("Texts", typeof(TextManager));
		TextManager txt = texts.GetComponent<TextManager>();
		txt.title = Child(Child(Child(texts, "TitlePanel"), "TitleBack"), "Title", typeof(UILabel)).GetComponent<UILabel>();
		txt.talkBackground = Child(Child(Child(texts, "TalkPanel"), "TalkBack"), "Talk", typeof(UISprite)).GetComponent<UISprite>();
		txt.souls = Child(texts, "Souls", typeof(UILabel)).GetComponent<UILabel>();
		GameObject number = Child(Child(texts, "Numbers"), "DamageNumber", typeof(UILabel), typeof(UIFloatingNumber));
		// The damage number acts as an inactive template, so it shows nothing until used.
		number.SetActive(false);
		txt.dmgNum = number.GetComponent<UILabel>();

		Obj("StepSounds", typeof(StepSoundManager));

		GameObject camGo = Obj("Main Camera", typeof(Camera), typeof(MouseCamera));
		// The MainCamera tag lets Camera.main and tag lookups find this camera.
		camGo.tag = "MainCamera";
		cam = camGo.GetComponent<MouseCamera>();
		// With the player at the origin, these settings put the camera at its resting point (0, 2,
		// -6), which PlayerMoves and PlayerCameras assert.
		cam.normalDirection = new Vector3(-1, 0, 0);
		cam.normalDistance = 6;
		cam.normalHeight = 2;
		cam.minDistance = 1;
		cam.minHeight = 0.5f;

		GameObject floor = Obj("Floor", typeof(BoxCollider));
		floor.layer = Ground;
		// A 200 x 1 x 200 box centred at y -0.5 has its top face at y 0, the height the jump test
		// expects the player to land on.
		floor.transform.position = new Vector3(0, -0.5f, 0);
		floor.GetComponent<BoxCollider>().size = new Vector3(200, 1, 200);

		GameObject lvl = Obj("LevelEnemies", typeof(LevelEnemies));
		level = lvl.GetComponent<LevelEnemies>();
		level.counterFps = Child(lvl, "Fps");
		level.pauseMenu = Prefab("PauseMenu");
		level.deathMenu = Prefab("DeathMenu", typeof(UIDeathIntergate), typeof(Continue));
		level.hideLevelTitle = true;
		level.playerBar = Child(Child(lvl, "GUI"), "PlayerBar");
		level.bossBar = Child(level.playerBar.transform.parent.gameObject, "BossBar");
		level.baseCamera = Child(level.playerBar.transform.parent.gameObject, "GUI Camera").transform;
		level.goMainMenu = Child(lvl, "Reload", typeof(ChangeScene)).GetComponent<ChangeScene>();
		level.savingImage = Child(lvl, "Saving");
		// Both masks select only layer 10 (value 1024), the layer every Enemy is put on.
		level.enemiesLayer = level.enemiesWithoutAlwaysLayer = 1 << EnemyLayer;

		// The chained assignments give LevelEnemies and the fixture the same two objects; Bearer
		// is the one marked isTheBearer.
		bearer = level.specialBearerGob = Character("Bearer", true);
		ergo = level.specialErgoGob = Character("Ergo", false);
	}

	static KeyCommand Key(string name, KeyCode key)
	{
		return Serialized(new KeyCommand { name = name, primaryKey = key });
	}

	/// <summary>A character with its sword and moves: idle (turning, jump, attack, beam skill and transformation windows), jump, a one-hit combo and a beam that costs ki.</summary>
	GameObject Character(string name, bool isBearer)
	{
		GameObject go = Obj(name, typeof(CharacterController), typeof(AudioSource), typeof(Animator), typeof(PlayerAttributes), typeof(PlayerBehaviour), typeof(PlayerAnimationController));
		go.tag = "Player";
		// Raising the controller centre by 1 keeps the capsule's base level with the transform, so
		// a character at y 0 stands on the floor.
		go.GetComponent<CharacterController>().center = new Vector3(0, 1, 0);
		go.GetComponent<PlayerAttributes>().isTheBearer = isBearer;
		Child(go, "ClosedZone Light", typeof(Light));
		PlayerBehaviour behaviour = go.GetComponent<PlayerBehaviour>();
		behaviour.damageParticle = Prefab("Blood");
		// Each command fires on key-down, and its name must equal a keysInfo name so the key is
		// found.
		behaviour.commands = new[] { Command("jump", PressStyle.DOWN), Command("attack", PressStyle.DOWN), Command("skill1", PressStyle.DOWN), Command("transformation", PressStyle.DOWN) };
		PlayerAnimationController anim = go.GetComponent<PlayerAnimationController>();
		// The ground check uses the mask 512, which matches the floor's layer.
		anim.groundLayer = 1 << Ground;
		anim.jumpSpeed = 15;
		// The swing deals 1000 soft damage while its frame range is open; against the 0.2 physical
		// armour set in Arena, 10000 health drops to 9200.
		HitWindow swing = Serialized(new HitWindow(Weapon(go, "Enemy"), new DamageInfo(1000, AttackType.SOFT)));
		// The range 0.1 to 0.5 is measured against the one-second clip length that Play sets.
		swing.frameRange = new[] { new FrameRange(0.1f, 0.5f) };
		// The skill window raises the condition beam3 and moves to the animation of the same name;
		// its range of 0 to 10 covers the whole idle clip.
		SkillWindow beam = Serialized(new SkillWindow { condition = "beam3", nextAnim = "beam3" });
		beam.frameRange = new FrameRange(0, 10);
		anim.arrAnimInfo = new[] {
			Anim("idle", a => {
				a.isLoop = true;
				a.bRootMotion = true;
				a.allowsRotation = new[] { new FrameRange(0, 10) };
				a.rotationSpeed = new[] { 1f };
				// From idle, jump goes to the jump animation and attack goes to combo1, both for
				// the whole clip.
				a.arrComboWnds = new[] { Cancel("jump", "jump"), Cancel("attack", "combo1") };
				a.allowedSkills = new[] { beam };
				// The transformWindow object is not created here: Serialized in Anim has already
				// filled it.
				a.transformWindow.frameRange = new FrameRange(0, 10);
				a.transformWindow.forcedState = "idle";
				// A swap costs 2000 ki: from the starting 10000 the next character holds 8000,
				// which PlayerSwaps asserts.
				a.transformWindow.kiCost = 2000;
			}),
			Anim("jump", a => {
				a.allowsInputMovement = true;
				a.bRootMotion = true;
				// MakeJump is sent at frame 0 with ForceAlways, which starts the actual jump once
				// the jump animation plays.
				a.arrMsgWnds = new[] { new MessageAnimWindow(0, "MakeJump", MsgStyle.ForceAlways) };
			}),
			Anim("combo1", a => a.arrHitWnds = new[] { swing }),
			Anim("beam3", a => { a.ki = 3000; a.zeon = 200; a.cd = 5; })
		};
		return go;
	}

	/// <summary>A chained gate: a rooted enemy with its attributes, brain and animation controller.</summary>
	protected GameObject Enemy(string name, Vector3 at, float health)
	{
		// BaalGateIA is added last but is read below through its IA base type to set
		// damageParticle.
		GameObject go = Obj(name, typeof(CharacterController), typeof(AudioSource), typeof(EnemyAttributes), typeof(EnemyAnimationController), typeof(BaalGateIA));
		go.tag = "Enemy";
		// Tag and layer are what the swing's AttackInfo Tag and the level's enemy masks look for.
		go.layer = EnemyLayer;
		go.transform.position = at;
		go.GetComponent<CharacterController>().center = new Vector3(0, 1, 0);
		go.GetComponent<IA>().damageParticle = Prefab("Blood");
		EnemyAttributes attr = go.GetComponent<EnemyAttributes>();
		attr.iHealth = health;
		attr.hpChangedByDifficulty = attr.hpChangedByKilledMessengers = attr.hasSelfBar = false;
		// The enemy's Animator sits on a Model child, which is why Play searches children.
		Child(go, "Model", typeof(Animator));
		go.GetComponent<EnemyAnimationController>().arrAnimInfo = new[] { Anim("idle", a => a.isLoop = true) };
		return go;
	}

	/// <summary>A weapon cube: a trigger box in front of its owner with its AttackInfo, off until a hit window turns it on.</summary>
	protected static GameObject Weapon(GameObject owner, string tag)
	{
		GameObject w = Child(owner, "Weapon", typeof(BoxCollider), typeof(AttackInfo));
		w.GetComponent<BoxCollider>().isTrigger = true;
		// A 1 x 1 x 2 box centred at (0, 1, 1) spans local z 0 to 2 in front of its owner, so it
		// reaches an enemy placed two units ahead.
		w.GetComponent<BoxCollider>().center = new Vector3(0, 1, 1);
		w.GetComponent<BoxCollider>().size = new Vector3(1, 1, 2);
		w.GetComponent<AttackInfo>().Tag = tag;
		// The cube starts inactive; a hit window switches it on only while its frame range is
		// open.
		w.SetActive(false);
		return w;
	}

	/// <summary>A hit window with no weapon cube of its own, on for the whole animation.</summary>
	protected static HitWindow Unarmed()
	{
		// With no weapon and 0 damage it adds a hit window that cannot hurt anything, so a test
		// can check the other windows still work beside it.
		HitWindow wnd = Serialized(new HitWindow(null, new DamageInfo(0, AttackType.SOFT)));
		// The range 0 to 10 spans all of the one-second clip.
		wnd.frameRange = new[] { new FrameRange(0, 10) };
		return wnd;
	}

	/// <summary>A beam prefab: a trigger flying forward 20 units a second that hits an enemy once for 500 magical damage.</summary>
	protected static GameObject KamePrefab()
	{
		GameObject kame = Prefab("Kame", typeof(BoxCollider), typeof(AttackInfo), typeof(Kame));
		kame.GetComponent<BoxCollider>().isTrigger = true;
		AttackInfo hit = kame.GetComponent<AttackInfo>();
		hit.Tag = "Enemy";
		hit.Damage = 500;
		hit.damageType = DamageType.MAGICAL;
		// The beam is removed after its first hit, so each beam damages one enemy once.
		hit.removeAfterDamage = true;
		Kame beam = kame.GetComponent<Kame>();
		// With no vertical speed and 20 units a second forward, and no wait before seeking, the
		// beam travels straight ahead at once.
		beam.translationSpeedY = 0;
		beam.translationSpeedZ = 20;
		beam.waitBeforeSeek = 0;
		return kame;
	}

	protected static ActionCommand Command(string key, PressStyle press)
	{
		// One condition with one key and one press style; the command name and the key name are
		// the same string.
		return Serialized(new ActionCommand { name = key, condition = new[] { new CmdCondition { keyNames = new[] { key }, pressStyle = new[] { press } } } });
	}

	static CancelComboWindow Cancel(string command, string next)
	{
		// The cancel opens on frame 0 and closes on frame 10, which spans the whole one-second
		// clip.
		return Serialized(new CancelComboWindow { command = command, sCancelCondition = command, nextAnim = next, iOnFrame = 0, iOffFrame = 10 });
	}

	protected static AnimInfo Anim(string name, Action<AnimInfo> setup)
	{
		// Filling comes before setup, so setup overrides the filled defaults rather than the
		// reverse.
		AnimInfo a = Serialized(new AnimInfo(name));
		setup(a);
		return a;
	}

	protected static AnimInfo Anim(GameObject character, string name)
	{
		// Returns the character's live AnimInfo by name, so tests can change its windows after
		// BuildLevel; changes made before Begin are in place when Awake runs.
		return character.GetComponent<AnimationController>().FindListItem(name);
	}

	/// <summary>Puts a character's Animator in a state with a one-second clip, as its controller would.</summary>
	protected static void Play(GameObject character, string state)
	{
		// Including inactive children finds the enemy's Animator on its Model child as well as the
		// character's own Animator.
		Animator animator = character.GetComponentInChildren<Animator>(true);
		animator.Play(state);
		// A one-second clip is what the frame ranges of the hit, skill and cancel windows are
		// measured against.
		animator.GetCurrentAnimatorClipInfo(0)[0].clip.length = 1f;
	}

	protected static bool Condition(GameObject character, string name)
	{
		// Tells whether the scripts have raised the named condition, i.e. whether the input or hit
		// was accepted.
		return character.GetComponent<AnimationController>().IsAnimCondition(name);
	}

	protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
	{
		// The tolerance is a straight-line distance, 0.01 by default; the message shows both
		// vectors on failure.
		Assert.True(Vector3.Distance(expected, actual) <= tolerance, "expected " + expected + ", got " + actual);
	}

	protected static float Health(GameObject character)
	{
		// Reads through the shared base type, so the same helper works for players and enemies.
		return character.GetComponent<CharacterAttributes>().Health;
	}

	/// <summary>A trigger volume of the scene at a point, with the given components.</summary>
	protected GameObject Volume(string name, Vector3 at, Vector3 size, params Type[] comps)
	{
		GameObject go = Obj(name, typeof(BoxCollider));
		go.transform.position = at;
		go.GetComponent<BoxCollider>().isTrigger = true;
		go.GetComponent<BoxCollider>().size = size;
		foreach (Type t in comps)
			go.AddComponent(t);
		return go;
	}

	/// <summary>Moves the player to a point, as a checkpoint or teleport does.</summary>
	protected void MovePlayer(Vector3 at)
	{
		// A throwaway transform is enough because RestartAtPoint only needs a position to move the
		// current player to.
		GameObject point = new GameObject("Point");
		point.transform.position = at;
		level.RestartAtPoint(point.transform);
	}

	/// <summary>A trap cube appearing on the player: it hits what is tagged Player with its AttackInfo.</summary>
	protected AttackInfo Trap(float damage, Action<AttackInfo> setup = null)
	{
		GameObject go = new GameObject("Trap");
		// The trap stays inactive while configured, so its AttackInfo already holds damage and
		// flags when it appears and touches the player.
		go.SetActive(false);
		// One unit above the player's feet, the default one-unit box sits inside the raised
		// capsule.
		go.transform.position = level.PlayerGObj.transform.position + Vector3.up;
		go.AddComponent<BoxCollider>().isTrigger = true;
		AttackInfo hit = go.AddComponent<AttackInfo>();
		hit.Tag = "Player";
		hit.Damage = damage;
		if (setup != null)
			setup(hit);
		go.SetActive(true);
		return hit;
	}
}

public class PlayerMoves : PlayerScene
{
	[Fact]
	public void InputTurnsAndJumpsThePlayerAndTheCameraFollows()
	{
		BuildLevel();
		Begin();
		// Before any input the camera rests at six units behind and two units above the player.
		Near(new Vector3(0, 2, -6), cam.transform.position);
		Input.SetKey(KeyCode.D, true);
		// Thirty frames with D held let the turn finish before the facing is checked.
		Frames(30);
		Assert.True(Vector3.Dot(bearer.transform.forward, Vector3.right) > 0.99f, "faces the camera's right");
		Assert.True(bearer.GetComponent<PlayerAnimationController>().GetFloatState("Speed") > 0.5f);

		// It jumps from standing and steers right in the air.
		Press(KeyCode.Space);
		// The key only raises the condition; the jump state is then played by hand.
		Assert.True(Condition(bearer, "jump"));
		Play(bearer, "jump");
		float start = bearer.transform.position.y, peak = start;
		PlayerAnimationController anim = bearer.GetComponent<PlayerAnimationController>();
		// At least five frames run so the grounded state at take-off does not end the loop; 200
		// frames cap a jump that never lands.
		for (int i = 0; i < 200 && (i < 5 || anim.getJumpState() != JumpState.Grounded); i++)
		{
			Frames(1);
			peak = Math.Max(peak, bearer.transform.position.y);
		}
		// With jumpSpeed 15 the body must climb more than 8 units above where it started.
		Assert.True(peak > start + 8, "rises to the jump ceiling: " + peak);
		// The landing height is the floor's top face, y 0, to two decimal places.
		Assert.Equal(0, bearer.transform.position.y, 2);
		Assert.True(bearer.transform.position.x > 5, "moves right: " + bearer.transform.position);
		Input.SetKey(KeyCode.D, false);
		Play(bearer, "idle");
		Frames(50);
		Vector3 offset = bearer.transform.position - cam.transform.position;
		// Only the horizontal gap is checked, around the normal distance of 6, since the camera's
		// height differs from the player's.
		Assert.InRange(new Vector3(offset.x, 0, offset.z).magnitude, 5.5f, 6.5f);
		Assert.True(Vector3.Dot(cam.transform.forward, offset.normalized) > 0.95f, "looks at the player");
	}
}

public class PlayerCameras : PlayerScene
{
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ZoneHoldsTheCameraWhileThePlayerIsInsideAndHandsItBack(bool fixedPoint)
	{
		BuildLevel();
		// The zone spans x 25 to 35, so the player moved to x 30 is inside it, and x 0 is outside.
		GameObject zone = Volume("Zone", new Vector3(30, 1, 0), new Vector3(10, 4, 10), fixedPoint ? typeof(PointCamera) : typeof(FollowCamera));
		// The son trigger has the same size as the zone, so it detects the same entries and exits.
		GameObject son = Child(zone, "Son", typeof(BoxCollider), typeof(CameraZoneSon));
		son.GetComponent<BoxCollider>().isTrigger = true;
		son.GetComponent<BoxCollider>().size = new Vector3(10, 4, 10);
		GameObject[] shots = { Child(zone, "ShotA"), Child(zone, "ShotB") };
		shots[0].transform.position = new Vector3(25, 8, -10);
		shots[1].transform.position = new Vector3(35, 8, -10);
		if (fixedPoint)
		{
			// In fixed-point mode the camera should sit exactly on this shot, (30, 8, -10).
			shots[0].transform.position = new Vector3(30, 8, -10);
			zone.GetComponent<PointCamera>().camPosition = shots[0];
		}
		else
		{
			FollowCamera follow = zone.GetComponent<FollowCamera>();
			follow.pathLines = new[] { Child(zone, "A"), Child(zone, "B") };
			// The path runs from x 25 to x 35 and the shots stand above its ends, so at x 30 the
			// camera is expected halfway between them, at (30, 8, -10).
			follow.pathLines[0].transform.position = new Vector3(25, 0, 0);
			follow.pathLines[1].transform.position = new Vector3(35, 0, 0);
			follow.camPos = shots;
			follow.lerpSpeed = 0.5f;
			follow.salidaSpeed = 50;
		}
		Begin();
		MovePlayer(new Vector3(30, 0, 0));
		Frames(20);
		Assert.True(cam.otherMovingCamera);
		// The 0.1 tolerance allows for the camera still easing toward its shot after 20 frames.
		Near(new Vector3(30, 8, -10), cam.transform.position, 0.1f);

		MovePlayer(Vector3.zero);
		// Two seconds after leaving, the main camera has taken control back and returned within
		// 0.5 of its rest point.
		Seconds(2);
		Assert.False(cam.otherMovingCamera);
		Near(new Vector3(0, 2, -6), cam.transform.position, 0.5f);
	}

	[Fact]
	public void AutoCameraTrailsThePlayerAndARailCameraTakesOverInsideItsBox()
	{
		BuildLevel();
		// MouseCamera is switched off so that only AutoCamera moves the main camera.
		cam.enabled = false;
		AutoCamera auto = cam.gameObject.AddComponent<AutoCamera>();
		auto.target = bearer;
		auto.distance = new Vector3(0, 3, -4);
		GameObject rail = Obj("Rail", typeof(LineCamera));
		rail.transform.position = new Vector3(40, 0, 0);
		// The rail's box is scaled to 10 x 5 x 10 around x 40, so the player at x 40 is inside it
		// and the player at the origin is outside.
		rail.transform.localScale = new Vector3(10, 5, 10);
		LineCamera line = rail.GetComponent<LineCamera>();
		line.startPos = new Vector3(-10, 4, -8);
		line.finalPos = new Vector3(10, 4, -8);
		line.cameraPrefab = Prefab("RailCamera");
		Begin();
		// With the player at the origin, the camera starts at the target offset (0, 3, -4).
		Near(new Vector3(0, 3, -4), cam.transform.position);

		MovePlayer(new Vector3(0, 0, 10));
		Frames(1);
		// One frame after a jump to z 10 the camera reaches z 5.11, still short of the target z 6
		// (10 - 4), so it trails rather than snaps.
		Near(new Vector3(0, 3, 5.11f), cam.transform.position);

		MovePlayer(new Vector3(40, 0, 0));
		Frames(1);
		// With the main camera's object inactive, the camera found here is the one spawned from
		// the rail's prefab.
		Camera railCam = UnityEngine.Object.FindObjectOfType<Camera>();
		Assert.False(cam.gameObject.activeSelf);
		Assert.NotSame(cam.GetComponent<Camera>(), railCam);
		Assert.InRange(railCam.transform.position.x, 30, 50);
		// The rail camera aims at a point 1.5 units above the player's feet.
		Assert.True(Vector3.Dot(railCam.transform.forward, (bearer.transform.position + Vector3.up * 1.5f - railCam.transform.position).normalized) > 0.99f);

		// Leaving the box turns the main camera back on and deactivates the rail camera.
		MovePlayer(Vector3.zero);
		Frames(1);
		Assert.True(cam.gameObject.activeSelf);
		Assert.False(railCam.gameObject.activeSelf);
	}
}

public class PlayerFights : PlayerScene
{
	GameObject gate;

	void Arena(Vector3 gateAt)
	{
		BuildLevel();
		gate = Enemy("Gate", gateAt, 10000);
		// The gate takes 20% off physical damage and 50% off magical damage.
		gate.GetComponent<EnemyAttributes>().fArmor = 0.2f;
		gate.GetComponent<EnemyAttributes>().mArmor = 0.5f;
	}

	[Fact]
	public void SwingHitsTheEnemyOnceAndTheBeamSkillPaysItsKiAndHits()
	{
		Arena(new Vector3(0, 0, 2));
		// The beam animation spawns one Kame one unit up and one ahead of the bearer, at frame 0.
		Anim(bearer, "beam3").arrEffWnds = new[] { Serialized(new EffectWindow(0, KamePrefab(), null, new Vector3(0, 1, 1), Quaternion.identity, MsgStyle.None, null)) };
		// The harmless Unarmed window is put in front of the swing, and the gate must still lose
		// exactly one swing.
		Anim(bearer, "combo1").arrHitWnds = new[] { Unarmed(), Anim(bearer, "combo1").arrHitWnds[0] };
		Begin();
		Press(KeyCode.J);
		Assert.True(Condition(bearer, "attack"));
		Play(bearer, "combo1");
		Frames(30);
		// 10000 - 1000 x (1 - 0.2) = 9200.
		Assert.Equal(9200, Health(gate));

		Play(bearer, "idle");
		Frames(1);
		PlayerAttributes attr = bearer.GetComponent<PlayerAttributes>();
		Press(KeyCode.K);
		Assert.True(Condition(bearer, "beam3"));
		Play(bearer, "beam3");
		float zeon = attr.Zeon;
		Frames(1);
		// 10000 - 3000 = 7000; the upper bound of 7001 allows for one frame of ki coming back.
		Assert.InRange(attr.KiPower, 7000, 7001);
		Assert.Equal(zeon - 200, attr.Zeon);
		Frames(20);
		// The beam's 500 magical damage is halved by mArmor 0.5: 9200 - 250 = 8950.
		Assert.Equal(8950, Health(gate));

		Play(bearer, "idle");
		Frames(1);
		Press(KeyCode.K);
		// The 5-second cooldown from the first beam has not run out, so the second press is
		// refused.
		Assert.False(Condition(bearer, "beam3"));
	}

	[Fact]
	public void InTheExpansionASkillWithAMandatoryCostPaysItsKi()
	{
		BuildLevel();
		Begin();
		// These settings are made after Begin and apply to the live data and animation.
		pData.IsDlc = true;
		Anim(bearer, "beam3").mandatoryDeathCost = true;
		PlayerAttributes attr = bearer.GetComponent<PlayerAttributes>();
		float ki = attr.KiPower;
		Press(KeyCode.K);
		Assert.True(Condition(bearer, "beam3"));
		Play(bearer, "beam3");
		Frames(1);
		// The full 3000 ki is taken, within one point either way.
		Assert.InRange(attr.KiPower, ki - 3001, ki - 2999);
	}

	[Fact]
	public void TheConsumeAllKiEventEmptiesKiAndLeavesZeon()
	{
		BuildLevel();
		Begin();
		PlayerAttributes attr = bearer.GetComponent<PlayerAttributes>();
		float zeon = attr.Zeon;
		// SendMessage reaches the ConsumeAllKi handler on the character's components.
		bearer.SendMessage("ConsumeAllKi");
		Assert.Equal(0, attr.KiPower);
		Assert.Equal(zeon, attr.Zeon);
	}

	[Theory]
	[InlineData("ready", true)]
	[InlineData("short of ki", false)]
	[InlineData("short of zeon", false)]
	[InlineData("sealed", false)]
	[InlineData("cooling down", false)]
	public void BeamSkillNeedsItsKiNoSealAndItsCooldownOver(string state, bool accepted)
	{
		BuildLevel();
		Begin();
		PlayerAttributes attr = bearer.GetComponent<PlayerAttributes>();
		if (state == "short of ki")
			attr.ConsumeKi(8000);
		if (state == "short of zeon")
			attr.ConsumeZeon(attr.Zeon - 100);
		if (state == "sealed")
			attr.Sealed = true;
		if (state == "cooling down")
			Anim(bearer, "beam3").ApplyCooldown();
		Press(KeyCode.K);
		Assert.Equal(accepted, Condition(bearer, "beam3"));
	}

	[Theory]
	[InlineData(DamageType.PHYSICAL, false, 800)]
	[InlineData(DamageType.MAGICAL, false, 500)]
	[InlineData(DamageType.PHYSICAL, true, 1200)]
	[InlineData(DamageType.TRUE, true, 1000)]
	public void DamageToAnEnemyFollowsArmourAndCriticalRules(DamageType type, bool sureCritical, float loss)
	{
		Arena(new Vector3(0, 0, 2));
		Begin();
		if (sureCritical)
		{
			// A critical chance of 1 makes every hit critical for the 30-second buff.
			pData.CriticalChanceBuff(1f, 30, false);
			pData.CriticalDamageBuff(0.5f, 30);
		}
		gate.SendMessage("ApplyDamage", new DamageInfo(1000, AttackType.SOFT, type));
		Frames(1);
		Assert.Equal(10000 - loss, Health(gate));
	}

	[Fact]
	public void RepeatedHitsOfOneKindRaiseTheComboLessAndLess()
	{
		Arena(new Vector3(0, 0, 2));
		Begin();
		DamageType[] kinds = { DamageType.PHYSICAL, DamageType.PHYSICAL, DamageType.PHYSICAL, DamageType.PHYSICAL, DamageType.MAGICAL };
		float[] scores = new float[kinds.Length];
		for (int i = 0; i < kinds.Length; i++)
		{
			// Each hit offers 100 combo points and only its damage type changes; the score is read
			// before the frame is stepped.
			gate.SendMessage("ApplyDamage", new DamageInfo(10, AttackType.SOFT, kinds[i]) { comboScore = 100 });
			scores[i] = Get<float>(BarManager.Instance, "comboScore");
			Frames(1);
		}
		Assert.Equal(100, scores[0]);
		// Gains for the four physical hits run 100, 50, 50 and 25, and the magical hit that
		// follows gains the full 100 again; the lower bounds allow for one frame of decay.
		Assert.InRange(scores[1] - scores[0], 49, 50);
		Assert.InRange(scores[2] - scores[1], 49, 50);
		Assert.InRange(scores[3] - scores[2], 24, 25);
		Assert.InRange(scores[4] - scores[3], 99, 100);
	}

	[Fact]
	public void VolleySendsOneFlyingBeamAtEachEnemy()
	{
		BuildLevel();
		GameObject left = Enemy("Left", new Vector3(-4, 0, 10), 10000), right = Enemy("Right", new Vector3(4, 0, 10), 10000);
		MultipleBeam volley = Prefab("Volley", typeof(MultipleBeam)).GetComponent<MultipleBeam>();
		// Two beams, 0.1 s apart, each facing the closest enemy when fired, from (0, 1, 1)
		// relative to the caster.
		volley.totalBeams = 2;
		volley.shotPrefabs = new[] { KamePrefab() };
		volley.target = Kame.StartFaceTarget.ClosestEnemy;
		volley.delayBetweenShots = new[] { 0.1f };
		volley.shotsPos = new[] { new Vector3(0, 1, 1) };
		EffectWindow cast = Serialized(new EffectWindow(0, volley.gameObject, null, Vector3.zero, Quaternion.identity, MsgStyle.None, null));
		cast.setOrigen = true;
		Anim(bearer, "beam3").arrEffWnds = new[] { cast };
		Begin();
		Press(KeyCode.K);
		Play(bearer, "beam3");
		Frames(10);
		// Ten frames in, no beam has reached either enemy, which stand ten units ahead.
		Assert.Equal(10000, Health(left));
		Seconds(1);
		Assert.Equal(9500, Health(left));
		// Each enemy loses exactly one beam's 500, so each is struck once by a different beam.
		Assert.Equal(9500, Health(right));
	}
}

public class PlayerHurt : PlayerScene
{
	GameObject Level1()
	{
		BuildLevel();
		// The 4 x 4 x 4 checkpoint surrounds the origin, so the player starting there passes
		// through it at load.
		GameObject checkpoint = Volume("CP1", Vector3.zero, new Vector3(4, 4, 4), typeof(CheckPoint));
		checkpoint.GetComponent<CheckPoint>().spawnPoint = Child(checkpoint, "Spawn");
		// Respawns are placed at (8, 0, 3), away from the checkpoint itself.
		checkpoint.GetComponent<CheckPoint>().spawnPoint.transform.position = new Vector3(8, 0, 3);
		return checkpoint;
	}

	[Fact]
	public void EnemyBlowsHurtThenKillAndContinueReloadsTheLevelAtTheCheckpoint()
	{
		// Loading Level1 first makes it the level name that the level code stores as currLevel.
		Application.LoadLevel("Level1");
		Frames(1);
		Level1();
		GameObject gate = Enemy("Gate", new Vector3(0, 0, 2), 10000);
		// Each blow deals 8000: 20000 health falls to 12000, then 4000, and the third blow kills.
		HitWindow blow = Serialized(new HitWindow(Weapon(gate, "Player"), new DamageInfo(8000, AttackType.SOFT)));
		blow.frameRange = new[] { new FrameRange(0.1f, 0.5f) };
		gate.GetComponent<EnemyAnimationController>().arrAnimInfo = new[] { Anim("idle", a => a.isLoop = true), Anim("chainattack", a => a.arrHitWnds = new[] { blow }) };
		Begin();
		Assert.Equal("CP1", pData.entryPoint);
		Assert.Equal("Level1", pData.currLevel);

		PlayerAttributes attr = bearer.GetComponent<PlayerAttributes>();
		for (int i = 0; i < 3; i++)
		{
			Play(gate, "chainattack");
			Frames(30);
			Play(gate, "idle");
			Frames(1);
			if (i == 0)
			{
				Assert.Equal(12000, attr.Health);
				Assert.True(Condition(bearer, "minorhurt"));
				// Playing the hard-hurt state clears the minor-hurt condition on the next frame.
				Play(bearer, "hardhurt");
				Frames(1);
				Assert.False(Condition(bearer, "minorhurt"));
			}
		}
		Assert.True(attr.IsDead);
		Assert.False(bearer.GetComponent<PlayerBehaviour>().CanControl);
		// Half a second after death the death menu has been spawned from its prefab, hence the
		// (Clone) name.
		Seconds(0.5f);
		GameObject menu = GameObject.Find("DeathMenu(Clone)");
		Assert.NotNull(menu);

		// Continuing reloads Level1, which destroys the old characters and resets the time scale
		// to 1.
		menu.GetComponent<Continue>().RestartFromCheckPoint();
		Seconds(0.5f);
		Assert.Equal("Level1", Application.loadedLevelName);
		Assert.True(bearer == null);
		Assert.Equal(1f, Time.timeScale);

		// The scene is rebuilt as the reloaded level would be, and the player must appear at the
		// checkpoint's spawn point with full health, 20000.
		Level1();
		Begin();
		Near(new Vector3(8, 0, 3), bearer.transform.position);
		Assert.Equal(20000, bearer.GetComponent<PlayerAttributes>().Health);
	}

	[Theory]
	[InlineData("plain", 3000)]
	[InlineData("armoured", 2100)]
	[InlineData("dodging", 0)]
	[InlineData("dodging, ignored", 3000)]
	[InlineData("invulnerable", 0)]
	[InlineData("just hit", 1000)]
	public void TrapHitFollowsTheHurtRules(string state, float loss)
	{
		BuildLevel();
		Begin();
		PlayerAttributes attr = bearer.GetComponent<PlayerAttributes>();
		if (state == "armoured")
			attr.HardHurtArmors();
		if (state.StartsWith("dodging"))
			bearer.SendMessage("StartDodge");
		if (state == "invulnerable")
			attr.temporalInvulnerability = true;
		if (state == "just hit")
			bearer.SendMessage("ApplyDamage", new DamageInfo(1000, AttackType.SOFT));
		Frames(1);
		// For just hit, the earlier 1000 is added back, so the expected loss of 1000 leaves health
		// unchanged by the trap.
		float before = attr.Health + (state == "just hit" ? 1000 : 0);
		// Each trap deals 3000 and ignores dodging only in the case named so.
		Trap(3000, hit => hit.ignoresDodging = state.EndsWith("ignored"));
		Frames(2);
		Assert.Equal(before - loss, attr.Health);
	}

	[Theory]
	[InlineData("confuses")]
	[InlineData("seals")]
	[InlineData("poisons")]
	[InlineData("dizzies")]
	public void HitsCarryTheirStatusEffects(string effect)
	{
		BuildLevel();
		Begin();
		Trap(10, hit => {
			hit.forceConfuses = effect == "confuses";
			hit.forceSeals = effect == "seals";
			hit.forceHpPoison = effect == "poisons";
			// A dizzy value of 3 is used; the other effects are plain flags.
			hit.forceDizzy = effect == "dizzies" ? 3 : 0;
		});
		Frames(2);
		PlayerAttributes attr = bearer.GetComponent<PlayerAttributes>();
		Assert.Equal(effect == "confuses", attr.Confused);
		Assert.Equal(effect == "seals", attr.Sealed);
		Assert.Equal(effect == "poisons", attr.Poisoned);
		Assert.Equal(effect == "dizzies", Condition(bearer, "dizzy"));
		if (effect == "confuses")
		{
			Input.SetKey(KeyCode.D, true);
			Frames(30);
			// While confused, holding right turns the player to face left.
			Assert.True(Vector3.Dot(bearer.transform.forward, Vector3.left) > 0.99f, "right turns left");
		}
	}

	[Fact]
	public void PoisonWearsHealthDownToTheDeathThresholdButNeverKills()
	{
		BuildLevel();
		Begin();
		PlayerAttributes attr = bearer.GetComponent<PlayerAttributes>();
		// Death comes at 10% health and the player starts at 20%, so poison has room to drain.
		attr.deadAt = 0.1f;
		attr.Health = attr.FullHealth * 0.2f;
		Trap(10, hit => hit.forceHpPoison = true);
		// After 11 seconds the poison has worn off and the player is still alive.
		Seconds(11);
		Assert.False(attr.Poisoned);
		Assert.False(attr.IsDead);
	}

	[Theory]
	[InlineData(2000)]
	[InlineData(50000)]
	public void FallIntoThePitHurtsAndRespawnsOrKills(int fallDamage)
	{
		BuildLevel();
		// The pit spans y -22 to -18, so a player put at y -10 falls into it.
		FallTrigger pit = Volume("Pit", new Vector3(0, -20, 0), new Vector3(20, 4, 20), typeof(FallTrigger)).GetComponent<FallTrigger>();
		pit.fallDamage = fallDamage;
		pit.reloadsLevel = false;
		pit.usesFade = pit.deadUsesFade = false;
		pit.respawnPoint = Child(pit.gameObject, "Respawn").transform;
		pit.respawnPoint.position = new Vector3(10, 0, 0);
		Begin();
		MovePlayer(new Vector3(0, -10, 0));
		Seconds(2);
		PlayerAttributes attr = bearer.GetComponent<PlayerAttributes>();
		// 50000 damage exceeds the full 20000 health and kills; 2000 leaves 18000.
		bool dies = fallDamage >= 20000;
		Assert.Equal(dies, attr.IsDead);
		Assert.Equal(dies, GameObject.Find("DeathMenu(Clone)") != null);
		Assert.Equal(!dies, bearer.GetComponent<PlayerBehaviour>().CanControl);
		if (!dies)
		{
			Assert.Equal(18000, attr.Health);
			// A survivor is placed at the respawn point, (10, 0, 0), and is no longer
			// invulnerable.
			Near(new Vector3(10, 0, 0), bearer.transform.position);
			Assert.False(attr.temporalInvulnerability);
		}
	}

	[Fact]
	public void KillVolumeReloadsTheLevelAtTheCheckpoint()
	{
		Application.LoadLevel("Level1");
		Frames(1);
		Level1();
		Volume("Lava", new Vector3(0, -20, 0), new Vector3(20, 4, 20), typeof(KillToCheckpoint));
		Begin();
		MovePlayer(new Vector3(0, -10, 0));
		Seconds(2);
		// The lava reloads the level and destroys the old bearer, and the entry point stays the
		// checkpoint CP1.
		Assert.Equal("Level1", Application.loadedLevelName);
		Assert.True(bearer == null);
		Assert.Equal("CP1", pData.entryPoint);
	}
}

public class PlayerSwaps : PlayerScene
{
	[Fact]
	public void TransformationHandsControlToTheOtherCharacterWithTheKiLessItsCost()
	{
		BuildLevel();
		// Idle gets a harmless hit window, and the swap on Q must still take place.
		Anim(bearer, "idle").arrHitWnds = new[] { Unarmed() };
		Begin();
		Press(KeyCode.Q);
		Assert.Same(ergo, level.PlayerGObj);
		Assert.True(ergo.activeSelf);
		Assert.False(bearer.activeSelf);
		Assert.False(pData.usingBearer);
		Assert.Same(ergo.transform, cam.soldier);
		Assert.True(BarManager.Instance.ergoFace.activeSelf);
		// The swap costs 2000 ki, and the other character takes over with 10000 - 2000 = 8000.
		Assert.InRange(ergo.GetComponent<PlayerAttributes>().KiPower, 8000, 8001);

		Frames(5);
		Press(KeyCode.Q);
		Assert.Same(bearer, level.PlayerGObj);
		Assert.True(pData.usingBearer);
		// Swapping back costs another 2000: 8000 - 2000 = 6000; the range allows for ki coming
		// back over the five frames.
		Assert.InRange(bearer.GetComponent<PlayerAttributes>().KiPower, 6000, 6005);
	}

	[Fact]
	public void SpecialTransformationSwapsAfterTheFadeAndWaitsForItsCooldown()
	{
		BuildLevel();
		GameObject malachi = Obj("Malachi", typeof(SpecialTransformation));
		SpecialTransformation swap = malachi.GetComponent<SpecialTransformation>();
		// The swap has a 5-second cooldown, counted from when it took place.
		swap.cooldown = 5;
		swap.cooldownVisual = Child(malachi, "Cooldown", typeof(Animation)).GetComponent<Animation>();
		swap.sobelEdge = cam.gameObject.AddComponent<PP_SobelEdge>();
		swap.vignette = cam.gameObject.AddComponent<PP_Vignette>();
		swap.sobelEdge.enabled = swap.vignette.enabled = false;
		swap.beamFinisher = Child(malachi, "Finisher");
		swap.bearerPos = new[] { Child(malachi, "BearerSpot").transform };
		swap.ergoPos = new[] { Child(malachi, "ErgoSpot").transform };
		swap.bearerPos[0].position = new Vector3(-5, 0, 5);
		swap.ergoPos[0].position = new Vector3(5, 0, 5);
		Begin();
		Press(KeyCode.Q);
		// During the fade the player has no control and the bearer is still the player.
		Assert.False(level.playerHasControl);
		Assert.Same(bearer, level.PlayerGObj);
		// After 2.2 seconds the swap has finished: Ergo is the player at its spot, and the edge
		// effect is on.
		Seconds(2.2f);
		Assert.Same(ergo, level.PlayerGObj);
		Near(new Vector3(5, 0, 5), ergo.transform.position);
		Assert.True(swap.sobelEdge.enabled);
		Assert.True(level.playerHasControl);

		Press(KeyCode.Q);
		Seconds(2.2f);
		// A second press only 2.2 s after the swap falls inside the 5-second cooldown and is
		// ignored.
		Assert.Same(ergo, level.PlayerGObj);

		Seconds(1);
		// By now 2.2 + 1 = 3.2 s have passed since the first swap ended, yet this press works; the
		// bearer returns to its spot and the vignette is off.
		Press(KeyCode.Q);
		Seconds(2.2f);
		Assert.Same(bearer, level.PlayerGObj);
		Near(new Vector3(-5, 0, 5), bearer.transform.position);
		Assert.False(swap.vignette.enabled);
	}
}
