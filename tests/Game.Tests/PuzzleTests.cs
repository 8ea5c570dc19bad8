/*
 * Tests of the puzzles, the traps and hazards and the level effects. Each runs in a level built as a
 * scene holds it (PuzzleScene): the saved data, the main camera, the HUD, the level manager with its two
 * characters, a floor and a checkpoint, plus the objects of the job under test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Base of the puzzle test classes. Level() fills the shared fields below, the helpers add the
/// objects of one job, and Play() wakes them together, so every field is set before any Awake reads
/// it. The expected health values imply a start of 20000: 19500, 19700 and 19000 are that amount
/// less a trap's 500, 300 or 1000 damage.
/// </summary>
public abstract class PuzzleScene : GameTest
{
	/// <summary>
	/// The saved data. Level() detaches it from the scene root, so the root's activation does not
	/// wake it and Play() can wake it first.
	/// </summary>
	protected PersistentData pd;
	protected LevelEnemies level;
	/// <summary>
	/// The two characters Level() builds. Only the bearer has isTheBearer set, and the fall and
	/// trap tests read the bearer's position and control.
	/// </summary>
	protected GameObject bearer, ergo;
	protected MouseCamera cam;
	/// <summary>
	/// Parent of every held object. It is created switched off on the first Held() call and is
	/// switched on only by Play().
	/// </summary>
	protected GameObject root;
	/// <summary>
	/// Spawn point of the entrance checkpoint. Falls, wrong steps and a reloading hazard are
	/// expected to bring the player back to (0, 0, -10) when nothing else names a respawn place.
	/// </summary>
	protected static readonly Vector3 Spawn = new Vector3(0, 0, -10);

	/// <summary>An object holding the components as a scene holds them. Until Play() it waits, inactive, under
	/// the scene root, so that every Awake finds the others (made after Play(), it waits inactive until the test
	/// activates it); wired fills its null GameObject, Transform and widget fields with objects of their own, as
	/// a HUD holds them.</summary>
	protected GameObject Held(string name, params Type[] types) { return Held(name, false, types); }

	/// <summary>
	/// The object is parented before any component is added, so each AddComponent happens while the
	/// object is already inactive in the hierarchy and no Awake runs before the test has set its
	/// fields. While the root is still off, its inactivity is enough.
	/// </summary>
	protected GameObject Held(string name, bool wired, params Type[] types)
	{
		if (root == null)
		{
			root = new GameObject("Scene");
			root.SetActive(false);
		}
		GameObject go = new GameObject(name);
		// After Play() the root is active, and a new GameObject starts active and outside it.
		// Switching it off here, before the components are added, makes it wait until the test
		// calls SetActive(true), as the pressure plate and the blast do.
		if (root.activeSelf)
			go.SetActive(false);
		go.transform.parent = root.transform;
		foreach (Type t in types)
		{
			Component c = go.AddComponent(t);
			if (wired)
				Wire(c);
		}
		return go;
	}

	/// <summary>
	/// Fills, by reflection, each public instance field of the component that is still null and is
	/// a GameObject, a Transform or a component type from the assembly that defines Component.
	/// Fields typed as the game's own scripts are skipped. Because &amp;&amp; binds tighter than
	/// ||, the assembly check applies only to the component case. Each filled field gets a chain of
	/// three objects under the component: "name panel", then "name back", then the object named
	/// after the field.
	/// </summary>
	static void Wire(Component c)
	{
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			Type t = f.FieldType;
			if (f.GetValue(c) != null || !(t == typeof(GameObject) || t == typeof(Transform) || typeof(Component).IsAssignableFrom(t) && t.Assembly == typeof(Component).Assembly))
				continue;
			GameObject panel = new GameObject(f.Name + " panel");
			panel.transform.parent = c.transform;
			GameObject go = new GameObject(f.Name);
			go.transform.parent = new GameObject(f.Name + " back") { transform = { parent = panel.transform } }.transform;
			// A component field receives a new component of exactly the field's type on its own
			// object. So TextManager's dmgNum, for one, ends up on an object named "dmgNum" two
			// levels below "dmgNum panel".
			f.SetValue(c, t == typeof(GameObject) ? go : t == typeof(Transform) ? go.transform : (object)go.AddComponent(t));
		}
	}

	/// <summary>
	/// Builds one character under the root, with its particle prefabs loaded from Resources. The
	/// bearer flag is the only difference between the two characters Level() makes.
	/// </summary>
	protected GameObject Character(string name, bool isBearer)
	{
		GameObject p = Held(name, typeof(CharacterController), typeof(Animator), typeof(AudioSource), typeof(PlayerAttributes), typeof(PlayerAnimationController), typeof(PlayerBehaviour));
		p.tag = "Player";
		p.GetComponent<PlayerAttributes>().isTheBearer = isBearer;
		p.GetComponent<PlayerBehaviour>().pagesParticles = Prefab("Pages");
		p.GetComponent<PlayerBehaviour>().damageParticle = Prefab("Blood");
		// A centre one unit up puts the bottom of the controller's default two-unit capsule at the
		// object's origin. A character placed at y = 0 then rests on the ground's top face.
		p.GetComponent<CharacterController>().center = Vector3.up;
		p.GetComponent<PlayerAnimationController>().groundLayer = 1;
		new GameObject("ClosedZone Light", typeof(Light)).transform.parent = p.transform;
		return p;
	}

	/// <summary>A playable level: saved data, the main camera, the HUD, the level manager and its two characters.</summary>
	protected void Level()
	{
		// The saved data comes from the title screen and outlives the level's objects.
		pd = Held("PersistentData", typeof(PersistentData)).GetComponent<PersistentData>();
		// Switched off and unparented, the saved data does not wake with the root. Play()
		// activates it first, so its Awake has run before that of any level object.
		pd.gameObject.SetActive(false);
		pd.transform.parent = null;
		// One LvlImprove per value of ImproveSkill, in the enum's order, each with only its skill
		// set.
		pd.SphereTable = ((ImproveSkill[])Enum.GetValues(typeof(ImproveSkill))).Select(s => new LvlImprove { skill = s }).ToArray();
		GameObject c = Held("Main Camera", typeof(Camera), typeof(MouseCamera));
		// The MainCamera tag is what Camera.main looks up.
		c.tag = "MainCamera";
		cam = c.GetComponent<MouseCamera>();
		// Wired, so the bar manager's still-null object and engine-component fields get objects of
		// their own. The four combo arrays below are filled with two entries each.
		BarManager bars = Held("Bars", true, typeof(BarManager)).GetComponent<BarManager>();
		bars.comboTiers = new[] { 0, 100 };
		bars.comboDecreaseSpeed = new[] { 0f, 1f };
		bars.comboMults = new[] { 1f, 1.5f };
		bars.comboLevels = new[] { "", "Combo" };
		TextManager texts = Held("Texts", true, typeof(TextManager)).GetComponent<TextManager>();
		// dmgNum is not null only because Wire filled it. The floating-number script goes on its
		// object, which is then switched off.
		texts.dmgNum.gameObject.AddComponent<UIFloatingNumber>();
		texts.dmgNum.gameObject.SetActive(false);
		bearer = Character("Bearer", true);
		ergo = Character("Ergo", false);
		// The level manager is handed both characters directly, not found by search.
		level = Held("Level", typeof(LevelEnemies)).GetComponent<LevelEnemies>();
		level.specialBearerGob = bearer;
		level.specialErgoGob = ergo;
		level.counterFps = new GameObject("fps");
		level.pauseMenu = new GameObject("pause");
		level.hideLevelTitle = true;
		level.goMainMenu = Held("Reload", typeof(ChangeScene)).GetComponent<ChangeScene>();
		// Level name that the reloading fall and the safe zone tests expect
		// Application.loadedLevelName to take after a reload.
		pd.currLevel = "Catacombs";
		// The fader is the prefab asset loaded from Resources. A "Fade" child with a sprite and a
		// FadeManager is added to it before the level manager takes it.
		GameObject fader = Prefab("Screen Fader");
		new GameObject("Fade", typeof(UISprite), typeof(FadeManager)).transform.parent = fader.transform;
		level.screenFader = fader;
		// A 200 by 1 by 200 box centred at y = -0.5 has its top face at y = 0 and reaches 100
		// units each way. So every place the tests walk to at y = 0 lies over ground, and the pit
		// at y = -10 lies below it.
		GameObject ground = Held("Ground", typeof(BoxCollider));
		ground.GetComponent<BoxCollider>().size = new Vector3(200, 1, 200);
		ground.transform.position = new Vector3(0, -0.5f, 0);
		// The checkpoint's object name matches pd.entryPoint, and its spawn point sits at Spawn.
		// The reload tests expect entryPoint to stay "Entrance".
		GameObject entrance = Held("Entrance", typeof(CheckPoint));
		entrance.GetComponent<CheckPoint>().spawnPoint = new GameObject("Entrance spawn") { transform = { position = Spawn } };
		pd.entryPoint = "Entrance";
		// The player bar and the gui camera share the one "gui" parent. The boss bar stands alone.
		level.playerBar = new GameObject("player bar") { transform = { parent = new GameObject("gui").transform } };
		level.bossBar = new GameObject("boss bar");
		level.baseCamera = new GameObject("gui camera") { transform = { parent = level.playerBar.transform.parent } }.transform;
		// Six commands with only primary keys set. The board test drives the puzzle with the arrow
		// keys and Z.
		pd.keysInfo = new[] { Key("left", KeyCode.LeftArrow), Key("right", KeyCode.RightArrow), Key("up", KeyCode.UpArrow), Key("down", KeyCode.DownArrow), Key("attack", KeyCode.Z), Key("jump", KeyCode.Space) };
	}

	static KeyCommand Key(string name, KeyCode key) { return new KeyCommand { name = name, primaryKey = key }; }

	/// <summary>A trigger box of that size at that place.</summary>
	protected GameObject Trigger(string name, Vector3 position, Vector3 size, params Type[] types)
	{
		// The collider is sized and made a trigger before the other components are added, so they
		// find a ready trigger box. Like any held object made after Play(), it waits switched off.
		GameObject go = Held(name);
		go.transform.position = position;
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = size;
		box.isTrigger = true;
		foreach (Type t in types)
			go.AddComponent(t);
		return go;
	}

	/// <summary>The player walks to that place and stays a moment.</summary>
	protected void Walk(Vector3 to)
	{
		// Sets the player object's position outright, with no path between, then waits three
		// frames so that triggers entered or left by the jump can react. The player object is
		// whichever one the level manager holds.
		level.PlayerGObj.transform.position = to;
		Frames(3);
	}

	/// <summary>A prefab, as the game loads it from its resources.</summary>
	protected static GameObject Prefab(string name) { return Resources.Load<GameObject>("Prefabs/" + name); }

	/// <summary>
	/// Compares with Color's == operator and puts both colours in the failure message.
	/// </summary>
	protected static void Same(Color expected, Color actual) { Assert.True(expected == actual, expected + " != " + actual); }

	/// <summary>An Animation holding clips of those names, each a second long; the first is its default clip.</summary>
	protected static Animation Clips(GameObject go, params string[] names)
	{
		// Reuses an Animation already on the object, so a second call adds to it. A clip becomes
		// the default only when none is set yet.
		Animation a = go.GetComponent<Animation>() ?? go.AddComponent<Animation>();
		foreach (string n in names)
		{
			AnimationClip c = new AnimationClip { name = n, length = 1f };
			a.AddClip(c, n);
			if (a.clip == null)
				a.clip = c;
		}
		return a;
	}

	/// <summary>A hit as the player's attack collider of that name sends it.</summary>
	protected static void Hit(GameObject target, string collider, string tag = "Untagged")
	{
		// Hits differ only by the collider object's name and tag. Each deals 10 SOFT damage, and
		// the object naming the collider stays in the scene afterwards.
		GameObject cube = new GameObject(collider) { tag = tag };
		target.SendMessage("ApplyDamage", new DamageInfo(10, AttackType.SOFT) { cubeHit = cube });
	}

	/// <summary>A magic platform: hidden until its cycle shows it.</summary>
	protected MagicPlatform Platform(string name)
	{
		// The body gets two clips under those names. startTriggered off and playOnlyOnce on are
		// defaults that callers may change, as the crystal test does with playOnlyOnce.
		MagicPlatform p = Held(name, typeof(MagicPlatform), typeof(AudioSource)).GetComponent<MagicPlatform>();
		p.platform = new GameObject(name + " body");
		p.platform.transform.parent = p.transform;
		Clips(p.platform, "plataforma aparece", "plataforma desaparece");
		p.particles = new GameObject(name + " particles", typeof(ParticleSystem));
		p.startTriggered = false;
		p.playOnlyOnce = true;
		return p;
	}

	/// <summary>
	/// Read from whichever object the level manager holds as the player at that moment.
	/// </summary>
	protected float Health { get { return level.PlayerGObj.GetComponent<PlayerAttributes>().Health; } }

	protected static AudioClip Clip(string name) { return Resources.Load<AudioClip>("Sounds/" + name); }

	/// <summary>
	/// pd is woken before the root, and it is null only if Level() was not called. Everything held
	/// so far wakes with the root. Objects held later stay off until a test switches them on.
	/// </summary>
	protected void Play()
	{
		if (pd != null)
			pd.gameObject.SetActive(true);
		root.SetActive(true);
	}
}

/// <summary>
/// A 3 by 3 board of squares, five movable tiles and a fixed anchor. The tests expect tiles chained
/// by open sides to the anchor to show their maps and glow green, and expect closing the board to
/// save each tile's square.
/// </summary>
public class PuzzleConstruct : PuzzleScene
{
	ConstructPuzzle board;
	/// <summary>
	/// One hidden map per tile, of which only maps 2 and 3 are handed to the board.
	/// </summary>
	GameObject[] maps = new GameObject[5];
	InteractArea reveal;

	void Board()
	{
		Level();
		cam.gameObject.AddComponent<cakeslice.OutlineEffect>();
		GameObject b = Held("Board", typeof(ConstructPuzzle), typeof(AudioSource));
		board = b.GetComponent<ConstructPuzzle>();
		// The board's arrays are filled in place, so they must already exist with at least 14, 9
		// and 5 entries.
		for (int i = 0; i < 14; i++)
			board.planchas[i] = new GameObject("Plate " + i, typeof(cakeslice.Outline)).GetComponent<cakeslice.Outline>();
		for (int i = 0; i < 9; i++)
			board.colocablesPositions[i] = new GameObject("Square " + i) { transform = { position = new Vector3(i % 3, 0, -(i / 3)) } }.transform;
		for (int i = 0; i < 5; i++)
		{
			// Each tile's mesh hangs under a tile object placed in a column at x = -2. The
			// position checks of the second test read that parent.
			GameObject tile = new GameObject("Tile " + i) { transform = { position = new Vector3(-2, 0, -i) } };
			board.colocables[i] = new GameObject("Tile mesh", typeof(MeshRenderer), typeof(cakeslice.Outline)) { transform = { parent = tile.transform } }.GetComponent<Renderer>();
			board.planchaColocables[i] = new GameObject("Tile plate " + i, typeof(cakeslice.Outline)).GetComponent<cakeslice.Outline>();
			// Tile i saves to switch ITEM110 + i, so tile 2 saves to ITEM112 and tile 3 to
			// ITEM113. Only five tiles fit the ITEM110 to ITEM114 span.
			board.positionSave[i] = E_PSwitchs.ITEM110 + i;
			board.switchsColocables[i] = E_PSwitchs.PS_NULL;
			// Six flags per side, one for each of tiles 0 to 4 and one for the anchor at index 5.
			board.conections[i] = new ColocableConections { north = new bool[6], east = new bool[6], south = new bool[6], west = new bool[6] };
			maps[i] = new GameObject("Map " + i);
			maps[i].SetActive(false);
		}
		// The anchor block on square 7 is the sixth renderer: HighlightPath colours it as tile 5.
		board.colocables = board.colocables.Concat(new[] { new GameObject("Anchor", typeof(MeshRenderer)).GetComponent<Renderer>() }).ToArray();
		// Tile 2 opens south onto the anchor; tile 3 opens east onto tile 2.
		board.conections[2].south[5] = true;
		board.conections[3].east[2] = true;
		// Only entries 2 and 3 are set, so only tiles 2 and 3 have maps to show. Every other entry
		// is null.
		board.mapsAtSquare5 = new[] { null, null, maps[2], null, null };
		board.mapsAtSquare4 = new[] { null, null, null, maps[3], null };
		// Four colours. The tests expect black on an unlinked tile and green on a linked one.
		board.colors = new[] { Color.black, Color.white, Color.red, Color.green };
		board.cameraZone = Held("Board camera", typeof(FollowCamera)).GetComponent<FollowCamera>();
		board.gui = new GameObject("Board gui");
		board.accionInyectada = 0;
		// The reveal area plays a one-step cutscene that waits for no input. It serves as the
		// camera point of all nine squares.
		reveal = Held("Reveal", typeof(InteractArea), typeof(CutscenePlayer), typeof(AudioSource)).GetComponent<InteractArea>();
		reveal.triggerMode = TriggerMode.Message;
		reveal.cutscene = reveal.GetComponent<CutscenePlayer>();
		reveal.cutscene.actions = new[] { new CutsceneAction { action = ActionType.ActivateGameObject, needsInputToContinue = false } };
		for (int i = 0; i < 9; i++)
			board.camPoints[i] = reveal;
		// The board waits switched off under the active root. The tests open it by switching it
		// on.
		b.SetActive(false);
		Held("Board manager", typeof(ConstructPuzzleManager)).GetComponent<ConstructPuzzleManager>().puzzle = board;
	}

	/// <summary>
	/// Presses each key in turn and waits one second after each press.
	/// </summary>
	void Keys(params KeyCode[] keys)
	{
		foreach (KeyCode k in keys)
		{
			Press(k);
			Seconds(1);
		}
	}

	/// <summary>
	/// Reads the emission colour from the tile renderer's material.
	/// </summary>
	Color Glow(int tile) { return board.colocables[tile].material.GetColor("_EmissionColor"); }

	[Fact]
	public void TilesLinkedToTheAnchorShowTheirMapsAndAreSavedOnExit()
	{
		Board();
		Play();
		Frames(2);
		board.gameObject.SetActive(true);
		Frames(1);
		// Tile 3 (tray slot 3) onto square 3: nothing links it to the anchor yet.
		Keys(KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.DownArrow, KeyCode.Z, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.Z);
		Assert.False(maps[3].activeSelf);
		Same(Color.black, Glow(3));
		// Tile 2 (tray slot 2) onto square 4, south of the anchor: it links, and tile 3 through it.
		Keys(KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.Z, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.Z);
		Assert.True(maps[2].activeSelf);
		Assert.True(maps[3].activeSelf);
		Same(Color.green, Glow(2));
		Same(Color.green, Glow(3));
		// The pad's cancel button (B) closes the board.
		Input.SetButton("1", true);
		Frames(1);
		Input.SetButton("1", false);
		Assert.False(board.gameObject.activeSelf);
		// Saved values are the square index plus one, with 0 meaning off the board. Tile 2 on
		// square 4 gives 5, tile 3 on square 3 gives 4, and tile 0, never placed, gives 0.
		Assert.Equal(5, pd.Switchs.GetValue(E_PSwitchs.ITEM112));
		Assert.Equal(4, pd.Switchs.GetValue(E_PSwitchs.ITEM113));
		Assert.Equal(0, pd.Switchs.GetValue(E_PSwitchs.ITEM110));
	}

	[Fact]
	public void SavedPlacementsComeBackAndLiftingTheLinkHidesTheChain()
	{
		Board();
		// Same encoding as the first test: tile 2 on square 4 and tile 3 on square 3, plus tile 1
		// (ITEM111 = 1) on square 0, which nothing links to the anchor.
		pd.Switchs.SetValue(E_PSwitchs.ITEM112, 5);
		pd.Switchs.SetValue(E_PSwitchs.ITEM113, 4);
		pd.Switchs.SetValue(E_PSwitchs.ITEM111, 1);
		Play();
		Frames(2);
		// The placements are expected back, and the linked maps shown, two frames after Play and
		// before the board is ever opened.
		Assert.Equal(board.colocablesPositions[4].position, board.colocables[2].transform.parent.position);
		Assert.Equal(board.colocablesPositions[3].position, board.colocables[3].transform.parent.position);
		Assert.Equal(board.colocablesPositions[0].position, board.colocables[1].transform.parent.position);
		Assert.True(maps[2].activeSelf);
		Assert.True(maps[3].activeSelf);
		Same(Color.black, Glow(1));
		board.gameObject.SetActive(true);
		Frames(1);
		// The cursor opens on square 4: lifting tile 2 cuts tile 3 off from the anchor.
		Keys(KeyCode.Z);
		Assert.False(maps[2].activeSelf);
		Assert.False(maps[3].activeSelf);
		Same(Color.black, Glow(3));
		// The first cancel puts the lifted tile back in the tray, the second closes the board: tile 2
		// is saved off the board, and tile 3, cut off from the anchor, keeps its map hidden.
		for (int i = 0; i < 2; i++)
		{
			Input.SetButton("1", true);
			Frames(1);
			Input.SetButton("1", false);
			Frames(1);
		}
		Assert.False(board.gameObject.activeSelf);
		Assert.Equal(0, pd.Switchs.GetValue(E_PSwitchs.ITEM112));
		Assert.Equal(4, pd.Switchs.GetValue(E_PSwitchs.ITEM113));
		Assert.False(maps[3].activeSelf);
	}
}

public class PuzzleRueca : PuzzleScene
{
	PuzleRueca puzzle;
	GameObject door;

	/// <summary>
	/// Builds the puzzle switched off under an interact area, with one wheel per value given. Each
	/// wheel's ring sits two levels under its own root. The door is a DestroyBySwitch on the same
	/// switch, listed in toDeleteDoors.
	/// </summary>
	void Wheels(params int[] correct)
	{
		Level();
		GameObject talk = Held("Rueca talk", typeof(InteractArea), typeof(AudioSource));
		GameObject p = new GameObject("Rueca");
		p.SetActive(false);
		p.transform.parent = talk.transform;
		puzzle = p.AddComponent<PuzleRueca>();
		// Each entry takes its correctValue from the argument at its index.
		puzzle.puzzleCreator = correct.Select((v, i) => new RuecaInfo {
			rueca = new GameObject("Ring " + i) { transform = { parent = new GameObject("Axis " + i) { transform = { parent = new GameObject("Wheel " + i).transform } }.transform } }.transform,
			flechas = new GameObject("Arrows " + i), correctValue = v }).ToArray();
		// Empty lists, so no other wheels or puzzles take part.
		puzzle.allRuecas = new GameObject[0];
		puzzle.allPuzzles = new E_PSwitchs[0];
		puzzle.giraSound = Clip("gira");
		puzzle.otraRuecaSound = Clip("otra");
		puzzle.completedSound = Clip("completed");
		door = Held("Door", typeof(DestroyBySwitch));
		door.GetComponent<DestroyBySwitch>().refSwitch = E_PSwitchs.PUZZLE_MANSION1;
		door.GetComponent<DestroyBySwitch>().triggerMode = TriggerMode.Message;
		puzzle.toDeleteDoors = new[] { door.GetComponent<DestroyBySwitch>() };
	}

	/// <summary>
	/// Sends each message in turn and waits half a second after each.
	/// </summary>
	void Send(params string[] messages)
	{
		foreach (string m in messages)
		{
			puzzle.SendMessage(m);
			Seconds(0.5f);
		}
	}

	[Fact]
	public void TurningEveryWheelToItsValueSolvesAndSaves()
	{
		Wheels(2, 9, 0);
		Play();
		Frames(1);
		puzzle.gameObject.SetActive(true);
		Frames(1);
		Send("MoveDown", "MoveDown", "NextRueca", "MoveDown");
		Assert.False(pd.Switchs.IsActive(E_PSwitchs.PUZZLE_MANSION1));
		Assert.True(puzzle.gameObject.activeSelf);
		Send("MoveUp", "MoveUp");
		Assert.True(pd.Switchs.IsActive(E_PSwitchs.PUZZLE_MANSION1));
		Assert.False(puzzle.gameObject.activeSelf);
		Assert.True(door == null);
		// Once solved, the puzzle has closed itself, the door object is gone and the wheels stand
		// on 2, 9 and 0.
		Assert.Equal(new[] { 2, 9, 0 }, puzzle.puzzleCreator.Select(r => r.currPos));
		// Ring 0 at position 2 is expected to be turned 72 degrees about z, which is 36 degrees a
		// step.
		Assert.Equal(72f, puzzle.puzzleCreator[0].rueca.localEulerAngles.z, 2);
	}

	[Fact]
	public void ASolvedPuzzleOpensLockedOnItsValues()
	{
		Wheels(2, 9, 0);
		// With the switch already raised before Play, the puzzle opens on the solved values. Its
		// arrows are hidden, a MoveDown changes nothing and the puzzle stays open.
		pd.Switchs.Active(E_PSwitchs.PUZZLE_MANSION1);
		Play();
		puzzle.gameObject.SetActive(true);
		Frames(1);
		Send("MoveDown");
		Assert.Equal(new[] { 2, 9, 0 }, puzzle.puzzleCreator.Select(r => r.currPos));
		Assert.All(puzzle.puzzleCreator, r => Assert.False(r.flechas.activeSelf));
		Assert.True(puzzle.gameObject.activeSelf);
	}
}

public class PuzzleBaldosas : PuzzleScene
{
	BaldosasTrap[] tiles;
	BaldosasManager manager;

	/// <summary>
	/// Four thin trigger tiles at x = 0, 2, 4 and 6, with pressNum 0 to 3, all grey and all
	/// children of the manager. An exit trigger at (0, 0, 5) sends FinishPuzzle to the manager when
	/// entered.
	/// </summary>
	void Floor()
	{
		Level();
		manager = Held("Baldosas", typeof(BaldosasManager)).GetComponent<BaldosasManager>();
		manager.candado = E_PSwitchs.PUZZLE_MANSION2;
		tiles = new BaldosasTrap[4];
		for (int i = 0; i < 4; i++)
		{
			tiles[i] = Trigger("Tile " + i, new Vector3(2 * i, 0, 0), new Vector3(1, 0.2f, 1), typeof(BaldosasTrap), typeof(MeshRenderer)).GetComponent<BaldosasTrap>();
			tiles[i].pressNum = i;
			tiles[i].render = tiles[i].GetComponent<Renderer>();
			tiles[i].render.material.SetColor("_Color", Color.gray);
			tiles[i].transform.parent = manager.transform;
		}
		GameObject exit = Trigger("Exit", new Vector3(0, 0, 5), Vector3.one, typeof(SendMessageOnEnter));
		exit.GetComponent<SendMessageOnEnter>().target = manager.gameObject;
		exit.GetComponent<SendMessageOnEnter>().message = "FinishPuzzle";
	}

	Color Colour(int tile) { return tiles[tile].render.material.GetColor("_Color"); }

	[Fact]
	public void TilesSteppedInOrderSolveThePuzzle()
	{
		Floor();
		Play();
		Frames(2);
		// Tiles 1, 2 and 3 are stepped on in that order. Tile 0 is never touched.
		foreach (int i in new[] { 1, 2, 3 })
			Walk(tiles[i].transform.position);
		Seconds(1);
		// The colours then tell the steps apart: the last tile shows currentColor, the one before
		// it previousColor, and the earlier one alternativeColor.
		Same(tiles[3].currentColor, Colour(3));
		Same(tiles[2].previousColor, Colour(2));
		Same(tiles[1].alternativeColor, Colour(1));
		// Reaching the exit is expected to raise PUZZLE_MANSION2, recolour the last tile to
		// alternativeColor too, and remove the manager.
		Walk(new Vector3(0, 0, 5));
		Seconds(1);
		Assert.True(pd.Switchs.IsActive(E_PSwitchs.PUZZLE_MANSION2));
		Same(tiles[3].alternativeColor, Colour(3));
		Assert.True(manager == null);
	}

	[Fact]
	public void ASolvedFloorLoadsRecolouredAndItsManagerGoes()
	{
		Floor();
		// Raised before Play, the switch makes the floor load with every tile in alternativeColor
		// and its manager removed.
		pd.Switchs.Active(E_PSwitchs.PUZZLE_MANSION2);
		Play();
		Seconds(1);
		Assert.All(tiles, t => Same(t.alternativeColor, t.render.material.GetColor("_Color")));
		Assert.True(manager == null);
	}

	[Fact]
	public void AWrongStepDropsThePlayerBackToTheCheckpoint()
	{
		Floor();
		Play();
		Frames(2);
		// Going from tile 1 straight to tile 3 skips tile 2. The test expects that wrong step to
		// set the shared fall flag and take control away.
		Walk(tiles[1].transform.position);
		Walk(tiles[3].transform.position);
		Assert.True(FallTrigger.fallTriggered.triggered);
		Assert.False(bearer.GetComponent<PlayerBehaviour>().CanControl);
		// Four seconds later the player is expected at Spawn with control back. The static fall
		// flag and BaldosasTrap.currStep are expected to be cleared, and tile 1 grey again. Being
		// static, both would outlive the level unless cleared.
		Seconds(4);
		Assert.Equal(Spawn, bearer.transform.position);
		Assert.False(FallTrigger.fallTriggered.triggered);
		Assert.True(bearer.GetComponent<PlayerBehaviour>().CanControl);
		Assert.Null(BaldosasTrap.currStep);
		Same(Color.gray, Colour(1));
		Assert.False(pd.Switchs.IsActive(E_PSwitchs.PUZZLE_MANSION2));
	}
}

public class PuzzleSpringGates : PuzzleScene
{
	[Fact]
	public void DoorsOpenedInOrderRaiseTheSwitchAfterAMistake()
	{
		// The right order is 2, 4, 1, 3. The first run goes wrong at its third door, sending Door3
		// where Door1 belongs. The test expects the first plain door light on, the first
		// right-door light off and no switch. The second run gives 2, 4, 1 and lights right-door
		// effect 2, for the third good step. Door3 then completes it with switch, reward and
		// effect 3, and a later door leaves effect 3 on.
		Level();
		SpringGates gates = Held("Spring gates", typeof(SpringGates)).GetComponent<SpringGates>();
		gates.puzzleCompleted = E_PSwitchs.SPRING;
		gates.correctDoors = new[] { 2, 4, 1, 3 };
		gates.doorEffects = Enumerable.Range(0, 4).Select(i => new GameObject("Light " + i)).ToArray();
		gates.correctDoorEffects = Enumerable.Range(0, 4).Select(i => new GameObject("Right light " + i)).ToArray();
		gates.alterEntrance = new[] { new GameObject("Entrance"), new GameObject("Altered entrance") };
		gates.memoryReward = new GameObject("Memory");
		gates.memoryReward.SetActive(false);
		Play();
		Frames(1);
		foreach (string door in new[] { "Door2", "Door4", "Door3" })
			gates.SendMessage(door);
		Assert.True(gates.doorEffects[0].activeSelf);
		Assert.False(gates.correctDoorEffects[0].activeSelf);
		Assert.False(pd.Switchs.IsActive(E_PSwitchs.SPRING));
		foreach (string door in new[] { "Door2", "Door4", "Door1" })
			gates.SendMessage(door);
		Assert.True(gates.correctDoorEffects[2].activeSelf);
		Assert.False(gates.memoryReward.activeSelf);
		gates.SendMessage("Door3");
		Assert.True(pd.Switchs.IsActive(E_PSwitchs.SPRING));
		Assert.True(gates.memoryReward.activeSelf);
		Assert.True(gates.correctDoorEffects[3].activeSelf);
		gates.SendMessage("Door2");
		Assert.True(gates.correctDoorEffects[3].activeSelf);
	}
}

public class PuzzleCatedral : PuzzleScene
{
	PuertaCatedral door;

	/// <summary>
	/// Builds the door and calls Play() itself. So anything set afterwards, such as lockOnOpen, is
	/// set on a door that is already awake.
	/// </summary>
	void Door(int options, params int[] symbols)
	{
		Level();
		door = Held("Cathedral door", typeof(PuertaCatedral), typeof(AudioSource)).GetComponent<PuertaCatedral>();
		door.openDoor = new GameObject("Open");
		door.closedDoor = new GameObject("Closed");
		door.puerta = new GameObject("Door", typeof(Animator)).GetComponent<Animator>();
		door.camera = Held("Door camera", typeof(InteractArea)).GetComponent<InteractArea>();
		door.correctSymbols = symbols;
		door.posibleOptions = options;
		door.doorSwitch = E_PSwitchs.HALL_CATEDRAL4;
		door.closeDoorSound = Clip("close");
		Play();
		Frames(1);
	}

	bool Open { get { return door.openDoor.activeSelf && !door.closedDoor.activeSelf; } }

	void Symbols(params string[] messages)
	{
		foreach (string m in messages)
			door.SendMessage(m);
	}

	[Fact]
	public void TheLastSymbolsInOrderOpenTheDoor()
	{
		// With options 0 the order counts: 4, 7, 1 keeps the door shut, and 4, 1, 7 opens it. A
		// further Symbol2 shuts it again, since the last three are then 1, 7, 2.
		Door(0, 4, 1, 7);
		Assert.False(Open);
		Symbols("Symbol4", "Symbol7", "Symbol1");
		Assert.False(Open);
		Symbols("Symbol4", "Symbol1", "Symbol7");
		Assert.True(Open);
		Symbols("Symbol2");
		Assert.False(Open);
		// Without lockOnOpen, the door that opened and closed again has neither set the animator's
		// "activated" flag nor raised HALL_CATEDRAL4.
		Assert.False(door.puerta.GetBool("activated"));
		Assert.False(pd.Switchs.IsActive(E_PSwitchs.HALL_CATEDRAL4));
	}

	[Fact]
	public void InSetModeExactlyTheRightSymbolsOpenAndALockingDoorStaysOpen()
	{
		// With options 10 the door is expected to open on exactly the symbols 2, 5 and 9. Sending
		// 2, 9, 3, 5 includes an extra 3, so the door stays shut until RemoveSymbol3. With
		// lockOnOpen, opening raises HALL_CATEDRAL4, and removing 2 no longer closes it.
		Door(10, 2, 5, 9);
		door.lockOnOpen = true;
		Symbols("Symbol2", "Symbol9", "Symbol3", "Symbol5");
		Assert.False(Open);
		Symbols("RemoveSymbol3");
		Assert.True(Open);
		Assert.True(pd.Switchs.IsActive(E_PSwitchs.HALL_CATEDRAL4));
		Symbols("RemoveSymbol2");
		Assert.True(Open);
	}
}

public class PuzzleDungeon3B : PuzzleScene
{
	Dungeon3BPuerta door;
	PushObject[] pillars;

	/// <summary>
	/// Two push lanes run along z from 0 to 8, at x = 0 and x = 6, and a pillar starts at z = 2 in
	/// each. The door wants pillar 0 at z = 4 and pillar 1 at z = 2. Each push messages the door.
	/// With saved true, the door's switch is raised before Play.
	/// </summary>
	void Room(bool saved = false)
	{
		Level();
		if (saved)
			pd.Switchs.Active(E_PSwitchs.PS_DUNGEON3BDOOR);
		PushMap map = Held("Push map", typeof(PushMap)).GetComponent<PushMap>();
		map.allowedPaths = new[] { new PushDirection { fromPosition = new Vector3(0, 0, 0), toPosition = new Vector3(0, 0, 8) }, new PushDirection { fromPosition = new Vector3(6, 0, 0), toPosition = new Vector3(6, 0, 8) } };
		door = Held("Dungeon door", typeof(Dungeon3BPuerta), typeof(AudioSource)).GetComponent<Dungeon3BPuerta>();
		Clips(door.gameObject, door.animName);
		door.doorSwitch = E_PSwitchs.PS_DUNGEON3BDOOR;
		door.camPos = new GameObject("Door view").transform;
		door.correctCoords = new[] { new Vector3(0, 0, 4), new Vector3(6, 0, 2) };
		pillars = new[] { new Vector3(0, 0, 2), new Vector3(6, 0, 2) }.Select((p, i) => {
			GameObject g = Held("Pillar " + i, typeof(PushObject), typeof(AudioSource), typeof(BoxCollider));
			g.transform.position = p;
			PushObject o = g.GetComponent<PushObject>();
			o.movementMap = map;
			o.blockedByScenario = false;
			o.sendMessageOnPush = new[] { door.gameObject };
			return o;
		}).ToArray();
		door.allPillars = pillars;
		Play();
		Frames(2);
	}

	/// <summary>The player stands behind the pillar, takes hold of it and pushes once.</summary>
	void PushFrom(PushObject pillar, Vector3 from)
	{
		// The bearer is placed rather than walked, then takes hold of the pillar and pushes once.
		// The two-second wait lets the push complete before the next check.
		bearer.transform.position = from;
		level.playerInfo.StartPush(pillar);
		pillar.Push();
		Seconds(2);
	}

	[Fact]
	public void PillarsPushedToTheirPlacesOpenTheDoor()
	{
		Room();
		// Pushed from its south end at z = 0, pillar 1 moves one step of 2, from z = 2 to z = 4,
		// and carries the bearer with it.
		PushFrom(pillars[1], new Vector3(6, 0, 0));
		Assert.Equal(new Vector3(6, 0, 4), pillars[1].transform.position);
		Assert.True(bearer.transform.position.z > 2f, "the pillar carries the player holding it");
		Assert.False(pd.Switchs.IsActive(E_PSwitchs.PS_DUNGEON3BDOOR));
		// Pushed from z = 6, north of it, pillar 1 returns to z = 2, its place. Pillar 0, pushed
		// from z = 0, reaches z = 4, its place. The door then opens: switch raised, animation
		// playing, pillar 0 disabled, camera at the door view, and control back after 1.5 seconds.
		PushFrom(pillars[1], new Vector3(6, 0, 6));
		PushFrom(pillars[0], new Vector3(0, 0, 0));
		Assert.True(pd.Switchs.IsActive(E_PSwitchs.PS_DUNGEON3BDOOR));
		Assert.True(door.GetComponent<Animation>().isPlaying);
		Assert.False(pillars[0].enabled);
		Assert.Equal(door.camPos.position, cam.transform.position);
		Assert.False(bearer.GetComponent<PlayerBehaviour>().CanControl);
		Seconds(1.5f);
		Assert.True(bearer.GetComponent<PlayerBehaviour>().CanControl);
	}

	[Fact]
	public void APushOffThePathsStaysPut()
	{
		Room();
		// A push from x = -2 would run along x, across both lanes, so the pillar is expected to
		// stay at (0, 0, 2).
		PushFrom(pillars[0], new Vector3(-2, 0, 2));
		Assert.Equal(new Vector3(0, 0, 2), pillars[0].transform.position);
	}

	[Fact]
	public void ASavedDoorOpensWithThePillarsInPlace()
	{
		// With the saved switch, the pillars are expected to load already at correctCoords, with
		// the door animating and the pillars disabled.
		Room(true);
		Assert.Equal(door.correctCoords, pillars.Select(p => p.transform.position));
		Assert.True(door.GetComponent<Animation>().isPlaying);
		Assert.False(pillars[1].enabled);
	}
}

public class PuzzleRuinas : PuzzleScene
{
	[Theory]
	[InlineData(1, true)]
	[InlineData(2, false)]
	public void SealsChargedInTheNeededColoursSolveThePuzzle(int secondNeeded, bool solves)
	{
		// Two seals, each charged once to state 1. So only neededValues {1, 1} solve. {1, 2}
		// leaves FOLKLORE_RUINSPUZZLE at 2 or below, the talisman hidden and the wanderer in
		// place.
		Level();
		RuinasFolkloreManager manager = Held("Ruins", typeof(RuinasFolkloreManager)).GetComponent<RuinasFolkloreManager>();
		manager.neededValues = new[] { 1, secondNeeded };
		manager.reward = new GameObject("Talisman");
		manager.reward.SetActive(false);
		manager.wanderer = new GameObject("Wanderer");
		manager.camMemory = Held("Memory", typeof(InteractArea)).GetComponent<InteractArea>();
		manager.sealTriggers = new GameObject[2];
		ColorChargeSeal[] seals = new ColorChargeSeal[2];
		for (int i = 0; i < 2; i++)
		{
			seals[i] = Held("Seal " + i, typeof(ColorChargeSeal), typeof(AudioSource)).GetComponent<ColorChargeSeal>();
			seals[i].manager = manager;
			seals[i].rotator = new GameObject("Column " + i, typeof(MeshRenderer), typeof(rotateThis)).GetComponent<rotateThis>();
			seals[i].rotator.enabled = false;
			manager.sealTriggers[i] = seals[i].gameObject;
		}
		manager.allSeals = seals;
		Play();
		Frames(1);
		// The seal triggers are switched off first, so the test can check that ActivateSeals
		// switches each of them back on.
		foreach (GameObject seal in manager.sealTriggers)
			seal.SetActive(false);
		manager.SendMessage("ActivateSeals");
		foreach (ColorChargeSeal seal in seals)
		{
			Assert.True(seal.gameObject.activeSelf);
			seal.SendMessage("ActivateSeal");
			Frames(2);
			// The player's animator enters the activate state that the condition asks for.
			bearer.GetComponent<Animator>().Play("activate");
			Seconds(2);
			Assert.Equal(1, seal.GetState());
			Assert.True(seal.rotator.enabled);
			// The blend stops a frame short of its end, a hair off the bearer's colour.
			Color c = seal.rotator.GetComponent<Renderer>().material.GetColor("_Color");
			// Red and green together must lie within 0.05 of the bearer's colour, and blue must be
			// exactly 1.
			Assert.True(Mathf.Abs(seal.bearerColor.r - c.r) + Mathf.Abs(seal.bearerColor.g - c.g) < 0.05f && c.b == 1f, c.ToString());
		}
		Assert.Equal(solves, pd.Switchs.GreaterThan(E_PSwitchs.FOLKLORE_RUINSPUZZLE, 2));
		Assert.Equal(solves, manager.reward.activeSelf);
		Assert.Equal(solves, manager.wanderer == null);
	}
}

public class PuzzleSwitchOnHit : PuzzleScene
{
	[Theory]
	[InlineData("AttackCone", false, true)]
	[InlineData("Box002", false, true)]
	[InlineData("AttackCone", true, false)]
	[InlineData("Sword", false, false)]
	public void AnAttackHitThrowsTheSwitch(string collider, bool confuses, bool throws)
	{
		// The test expects hits from AttackCone or Box002 to throw the lever unless the hit
		// confuses, and a Sword hit not to throw it. A throw raises PUZZLE_MANSION3, and then both
		// the gate, told through sendTriggerInfoOnChange, and the lever are expected to be
		// destroyed.
		Level();
		ActivateSwitchOnHit sw = Held("Lever", typeof(ActivateSwitchOnHit)).GetComponent<ActivateSwitchOnHit>();
		sw.onDestroyTrigger = new[] { new Switch { switchCode = E_PSwitchs.PUZZLE_MANSION3, triggerStyle = SwitchTriggerStyle.Activate } };
		GameObject gate = Held("Gate", typeof(DestroyBySwitch));
		gate.GetComponent<DestroyBySwitch>().refSwitch = E_PSwitchs.PUZZLE_MANSION3;
		gate.GetComponent<DestroyBySwitch>().triggerMode = TriggerMode.Message;
		sw.sendTriggerInfoOnChange = new[] { gate };
		Play();
		Frames(1);
		sw.SendMessage("ApplyDamage", new DamageInfo(10, AttackType.SOFT) { cubeHit = new GameObject(collider), confuses = confuses });
		Frames(2);
		Assert.Equal(throws, pd.Switchs.IsActive(E_PSwitchs.PUZZLE_MANSION3));
		Assert.Equal(throws, gate == null);
		Assert.Equal(throws, sw == null);
	}
}

public class PuzzleKame : PuzzleScene
{
	[Fact]
	public void AMissileTogglesTheSwitchAndRunsItsPlatforms()
	{
		// destroyOnTrigger off keeps the switch for later hits. The Toggle style flips
		// PUZZLE_MANSION4 on each accepted missile, so the third accepted hit turns it off again.
		Level();
		ActivateSwitchOnKame sw = Held("Kame switch", typeof(ActivateSwitchOnKame), typeof(BoxCollider)).GetComponent<ActivateSwitchOnKame>();
		sw.animator = sw.gameObject.AddComponent<Animator>();
		sw.destroyOnTrigger = false;
		sw.onDestroyTrigger = new[] { new Switch { switchCode = E_PSwitchs.PUZZLE_MANSION4, triggerStyle = SwitchTriggerStyle.Toggle } };
		sw.invalidHitEffect = Prefab("Invalid hit");
		MagicPlatform plat = Platform("Platform");
		plat.firstTimeDelay = 0.5f;
		sw.activablePlatforms = new[] { plat };
		Play();
		Frames(1);
		Assert.False(sw.animator.GetBool("on"));
		// An untagged hit named Fireball is not accepted. No switch changes, and an "Invalid hit"
		// effect is instantiated.
		Hit(sw.gameObject, "Fireball");
		Frames(1);
		Assert.False(pd.Switchs.IsActive(E_PSwitchs.PUZZLE_MANSION4));
		Assert.NotNull(GameObject.Find("Invalid hit(Clone)"));
		// A Kame hit tagged "missile" is accepted: the switch goes on, the animator's "on" flag is
		// set and the platform starts. Past its 0.5-second first delay, the body shows at 0.6 s.
		Hit(sw.gameObject, "Kame", "missile");
		Assert.True(pd.Switchs.IsActive(E_PSwitchs.PUZZLE_MANSION4));
		Assert.True(sw.animator.GetBool("on"));
		Assert.True(plat.isActive);
		Seconds(0.6f);
		Assert.True(plat.platform.activeSelf);
		// A second missile is ignored until the switch has played its state and the platform has ended its cycle.
		Hit(sw.gameObject, "Kame", "missile");
		Assert.True(pd.Switchs.IsActive(E_PSwitchs.PUZZLE_MANSION4));
		sw.animator.Play("on");
		Seconds(4);
		Assert.False(plat.isActive);
		Assert.False(plat.platform.activeSelf);
		Hit(sw.gameObject, "Kame", "missile");
		Assert.False(pd.Switchs.IsActive(E_PSwitchs.PUZZLE_MANSION4));
		Assert.False(sw.animator.GetBool("on"));
	}
}

public class PuzzleMagicPlatforms : PuzzleScene
{
	[Fact]
	public void AHitStartsThePlatformsAndTheNextStopsThem()
	{
		// The crystal's clips are one second each, so "inicio" plays at 0.5 s and "loop" at 1.1 s.
		// Box003 starts nothing, Box001 starts both platforms and AttackCone stops them. With
		// playOnlyOnce off, the platforms stay active five seconds on.
		Level();
		MagicPlatformActivator act = Held("Crystal", typeof(MagicPlatformActivator)).GetComponent<MagicPlatformActivator>();
		Clips(act.gameObject, "inicio", "loop", "final");
		MagicPlatform[] plats = { Platform("Platform 1"), Platform("Platform 2") };
		foreach (MagicPlatform p in plats)
		{
			p.playOnlyOnce = false;
			p.firstTimeDelay = 0.2f;
		}
		act.activablePlatforms = plats;
		Play();
		Frames(1);
		Hit(act.gameObject, "Box003");
		Seconds(0.5f);
		Assert.All(plats, p => Assert.False(p.isActive || p.platform.activeSelf));
		Hit(act.gameObject, "Box001");
		Seconds(0.5f);
		Assert.All(plats, p => Assert.True(p.isActive && p.platform.activeSelf));
		Assert.True(act.GetComponent<Animation>().IsPlaying("inicio"));
		Seconds(0.6f);
		Assert.True(act.GetComponent<Animation>().IsPlaying("loop"));
		Seconds(5);
		Assert.All(plats, p => Assert.True(p.isActive));
		Hit(act.gameObject, "AttackCone");
		Seconds(2);
		Assert.All(plats, p => Assert.False(p.isActive || p.platform.activeSelf));
		Assert.True(act.GetComponent<Animation>().IsPlaying("final"));
	}
}

public class PuzzleBlades : PuzzleScene
{
	CuchillaTrap blade;
	AttackInfo edge;

	/// <summary>
	/// The area trigger spans z from -5 to 15 and x from -5 to 5, so Spawn at z = -10 lies outside
	/// it. The entry trigger, a child of the area, spans z 2 to 4. The edge, a child of the blade
	/// at z = 8, deals 500 to the Player tag.
	/// </summary>
	void Blades()
	{
		Level();
		GameObject area = Trigger("Blades area", new Vector3(0, 0, 5), new Vector3(10, 4, 20), typeof(TrapActivator));
		Trigger("Blades entry", new Vector3(0, 0, 3), new Vector3(4, 4, 2), typeof(CameraZoneSon)).transform.parent = area.transform;
		blade = Held("Blade", typeof(CuchillaTrap), typeof(AudioSource)).GetComponent<CuchillaTrap>();
		Clips(blade.gameObject, blade.smallAnim, blade.bigAnim);
		blade.alternateSmallBig = true;
		blade.pinchos = new[] { new GameObject("Spikes") };
		blade.pinchos[0].SetActive(false);
		edge = Trigger("Edge", new Vector3(0, 0, 8), new Vector3(2, 4, 2), typeof(AttackInfo)).GetComponent<AttackInfo>();
		edge.transform.parent = blade.transform;
		edge.Tag = "Player";
		edge.Damage = 500;
		area.GetComponent<TrapActivator>().allTraps = new[] { blade.gameObject };
		Play();
		Seconds(2.5f);
	}

	[Fact]
	public void BladesSwingWhileThePlayerIsInsideAndHurtHimOncePerSwing()
	{
		Blades();
		Assert.False(blade.IsTrapActive());
		Walk(new Vector3(0, 0, 3));
		Assert.True(blade.IsTrapActive());
		Assert.True(blade.pinchos[0].activeSelf);
		Assert.True(blade.GetComponent<Animation>().IsPlaying(blade.smallAnim));
		Walk(new Vector3(0, 0, 8));
		// 20000 less the edge's 500 gives 19500.
		Assert.Equal(19500, Health);
		// A second visit during the same swing is expected to do no further harm.
		Walk(new Vector3(0, 0, 3));
		Walk(new Vector3(0, 0, 8));
		Assert.Equal(19500, Health);
		// The swing ends and clears its hits: the edge can hurt him again.
		Seconds(1.2f);
		Walk(new Vector3(0, 0, 3));
		Walk(new Vector3(0, 0, 8));
		Assert.Equal(19000, Health);
		Seconds(2);
		// With alternateSmallBig, the swing after a small one is the big one.
		Assert.True(blade.GetComponent<Animation>().IsPlaying(blade.bigAnim));
		// Leaving the area stops the trap and hides the spikes within 1.5 seconds.
		Walk(Spawn);
		Seconds(1.5f);
		Assert.False(blade.IsTrapActive());
		Assert.False(blade.pinchos[0].activeSelf);
	}

	[Fact]
	public void APressurePlateSwingsTheBladesOnceAndRearms()
	{
		Blades();
		// The plate at z = -20 lies outside the blade area. It is held after Play, so it has to be
		// switched on explicitly.
		GameObject plate = Trigger("Plate", new Vector3(0, 0, -20), new Vector3(2, 1, 2), typeof(PulsadorTrap), typeof(PlaySound), typeof(AudioSource));
		PulsadorTrap pulsador = plate.GetComponent<PulsadorTrap>();
		pulsador.anim = Clips(plate, pulsador.animBajada, pulsador.animSubida);
		pulsador.trapsActivated = new[] { blade };
		plate.SetActive(true);
		// Stepping on the plate disables its collider and plays the press-down clip, with the
		// blade not yet swinging. One second after leaving, the blade swings. 1.5 s later the
		// plate plays its rise, and a second after that it re-arms with the blade stopped.
		Walk(plate.transform.position);
		Assert.False(plate.GetComponent<Collider>().enabled);
		Assert.True(pulsador.anim.IsPlaying(pulsador.animBajada));
		Assert.False(blade.IsTrapActive());
		Walk(Spawn);
		Seconds(1);
		Assert.True(blade.IsTrapActive());
		Seconds(1.5f);
		Assert.True(pulsador.anim.IsPlaying(pulsador.animSubida));
		Seconds(1);
		Assert.True(plate.GetComponent<Collider>().enabled);
		Assert.False(blade.IsTrapActive());
	}
}

public class PuzzleLauncher : PuzzleScene
{
	[Fact]
	public void AnActiveLauncherSpawnsOnItsPhaseUntilDeactivated()
	{
		Level();
		// With interval 1 and phase 0.5, the test expects nothing by 0.45 s after Activate, the
		// first arrow by 0.55 s and the second by 1.55 s. Each arrow is a child of the launcher,
		// made at its position. Two seconds before Activate and two after Deactivate produce none.
		TrapLauncher launcher = Held("Launcher", typeof(TrapLauncher)).GetComponent<TrapLauncher>();
		launcher.prefab = Prefab("Arrow");
		launcher.fInterval = 1f;
		launcher.fPhase = 0.5f;
		Play();
		Seconds(2);
		Assert.Equal(0, launcher.transform.childCount);
		launcher.Activate();
		Seconds(0.45f);
		Assert.Equal(0, launcher.transform.childCount);
		Seconds(0.1f);
		Assert.Equal(1, launcher.transform.childCount);
		Seconds(1);
		Assert.Equal(2, launcher.transform.childCount);
		Assert.Equal(launcher.transform.position, launcher.transform.GetChild(1).position);
		launcher.Deactivate();
		Seconds(2);
		Assert.Equal(2, launcher.transform.childCount);
	}
}

public class PuzzleTrapTrigger : PuzzleScene
{
	[Theory]
	[InlineData(0.2f, 19700)]
	[InlineData(0.8f, 20000)]
	public void AnExplosionHurtsThePlayerOnlyWhileItsColliderLasts(float enterAfter, float health)
	{
		// 15 collide frames at 30 per second keep the blast's collider for 0.5 seconds. Entering
		// after 0.2 s costs 300 (20000 to 19700), and entering after 0.8 s costs nothing. The
		// blast is held after Play and switched on just before the wait.
		Level();
		Play();
		Seconds(2.5f);
		GameObject blast = Trigger("Blast", new Vector3(0, 0, 10), new Vector3(4, 4, 4), typeof(TrapTrigger), typeof(AudioSource));
		TrapTrigger trap = blast.GetComponent<TrapTrigger>();
		trap.iDamage = 300;
		trap.sTag = "Player";
		trap.iCollideFrames = 15;
		trap.iFramesPerSecond = 30;
		trap.soundExplosion = Clip("boom");
		blast.SetActive(true);
		Seconds(enterAfter);
		Walk(blast.transform.position);
		Assert.Equal(health, Health);
	}
}

public class PuzzleFall : PuzzleScene
{
	FallTrigger pit;

	/// <summary>
	/// The pit is 4 high around y = -10, so it covers y from -12 to -8 over a 100 by 100 area, and
	/// walking to (0, -10, 10) enters it. reloadsLevel stays off unless a test sets it. The death
	/// menu prefab gets a UIDeathIntergate child.
	/// </summary>
	void Pit(int fallDamage)
	{
		Level();
		pit = Trigger("Pit", new Vector3(0, -10, 0), new Vector3(100, 4, 100), typeof(FallTrigger)).GetComponent<FallTrigger>();
		pit.fallDamage = fallDamage;
		pit.reloadsLevel = false;
		GameObject menu = Prefab("Death menu");
		new GameObject("Death gui", typeof(UIDeathIntergate)).transform.parent = menu.transform;
		level.deathMenu = menu;
	}


	[Fact]
	public void AFallHurtsThePlayerAndRespawnsHimWhereTheChangerSays()
	{
		// Each fall costs 1000: 20000 to 19000, then to 18000. Before the changer, the respawn is
		// the ledge at z = 5. After the player crosses the changer at z = 30, it becomes the far
		// ledge at z = 30.
		Pit(1000);
		pit.respawnPoint = new GameObject("Ledge") { transform = { position = new Vector3(0, 0, 5) } }.transform;
		FallRespawnChanger changer = Trigger("Bridge end", new Vector3(0, 0, 30), new Vector3(4, 4, 4), typeof(FallRespawnChanger)).GetComponent<FallRespawnChanger>();
		changer.newRespawnPoint = new GameObject("Far ledge") { transform = { position = new Vector3(0, 0, 30) } }.transform;
		changer.affectedTriggers = new[] { pit };
		Play();
		Seconds(2.5f);
		Walk(new Vector3(0, -10, 10));
		Assert.True(FallTrigger.fallTriggered.triggered);
		Assert.False(bearer.GetComponent<PlayerBehaviour>().CanControl);
		Seconds(3);
		Assert.Equal(new Vector3(0, 0, 5), bearer.transform.position);
		Assert.Equal(19000, Health);
		Assert.True(bearer.GetComponent<PlayerBehaviour>().CanControl);
		Assert.False(FallTrigger.fallTriggered.triggered);
		Walk(new Vector3(0, 0, 30));
		Walk(new Vector3(0, -10, 10));
		Seconds(3);
		Assert.Equal(new Vector3(0, 0, 30), bearer.transform.position);
		Assert.Equal(18000, Health);
	}

	[Theory]
	[InlineData(true, false, 0, 0, 8)]
	[InlineData(false, true, 0, 0, 5)]
	[InlineData(false, false, 0, 0, -10)]
	public void TheRespawnIsTheNearestListedPointElseThePointElseTheCheckpoint(bool list, bool point, float x, float y, float z)
	{
		// Falling at z = 10, the listed point at z = 8 lies nearer than those at 40 and -30, so it
		// wins. Without a list the single point at z = 5 is used, and without either the
		// checkpoint at -10. A fall damage of 0 keeps health at 20000.
		Pit(0);
		if (list)
			pit.respawnPoints = new[] { new Vector3(0, 0, 40), new Vector3(0, 0, 8), new Vector3(0, 0, -30) }.Select(v => new GameObject("Point") { transform = { position = v } }.transform).ToArray();
		if (point)
			pit.respawnPoint = new GameObject("Ledge") { transform = { position = new Vector3(0, 0, 5) } }.transform;
		Play();
		Seconds(2.5f);
		Walk(new Vector3(0, -10, 10));
		Seconds(3);
		Assert.Equal(new Vector3(x, y, z), bearer.transform.position);
		Assert.Equal(20000, Health);
	}

	[Fact]
	public void AReloadingFallReloadsTheCheckpoint()
	{
		Pit(0);
		// With reloadsLevel on, two seconds after the fall the level named in pd.currLevel is
		// expected loaded, with the entry point still "Entrance".
		pit.reloadsLevel = true;
		Play();
		Seconds(2.5f);
		Walk(new Vector3(0, -10, 10));
		Seconds(2);
		Assert.Equal("Catacombs", Application.loadedLevelName);
		Assert.Equal("Entrance", pd.entryPoint);
	}

	[Fact]
	public void AFallPastTheLastHealthKills()
	{
		// With a fall damage of -1, the test expects the player dead, without control, and the
		// death menu prefab instantiated.
		Pit(-1);
		Play();
		Seconds(2.5f);
		Walk(new Vector3(0, -10, 10));
		Seconds(3);
		Assert.True(bearer.GetComponent<PlayerAttributes>().IsDead);
		Assert.False(bearer.GetComponent<PlayerBehaviour>().CanControl);
		Assert.NotNull(GameObject.Find("Death menu(Clone)"));
	}
}

public class PuzzleSafeZone : PuzzleScene
{
	[Fact]
	public void TheHazardSparesThePlayerInsideTheSafeZoneAndReloadsTheCheckpointOutside()
	{
		// The water covers x from -10 to 10 and z from 20 to 30. The raft shares its centre and
		// reaches 2 each way. On the raft the water stops killing and control stays. At x = 8, in
		// the water but off the raft, it kills again, control goes and the checkpoint level
		// reloads two seconds later.
		Level();
		KillToCheckpoint water = Trigger("Poison water", new Vector3(0, 0, 25), new Vector3(20, 4, 10), typeof(KillToCheckpoint)).GetComponent<KillToCheckpoint>();
		SafeZone safe = Trigger("Raft", new Vector3(0, 0, 25), new Vector3(4, 4, 4), typeof(SafeZone)).GetComponent<SafeZone>();
		safe.allTheThingsThatKILL = new[] { water };
		Play();
		Seconds(2.5f);
		Walk(new Vector3(0, 0, 25));
		Seconds(1);
		Assert.True(bearer.GetComponent<PlayerBehaviour>().CanControl);
		Assert.False(water.killsOnTouch);
		Walk(new Vector3(8, 0, 25));
		Assert.True(water.killsOnTouch);
		Assert.False(bearer.GetComponent<PlayerBehaviour>().CanControl);
		Seconds(2);
		Assert.Equal("Catacombs", Application.loadedLevelName);
		Assert.Equal("Entrance", pd.entryPoint);
	}
}

public class PuzzleExcluderWall : PuzzleScene
{
	[Fact]
	public void TheWallRisesWhileThePlayerIsInAStateThatMayNotPass()
	{
		// The test expects IdleRun to pass the excluder. groundattack2 shows the pusher for a
		// frame, then raises the wall and hides the pusher. hardhurt keeps the wall up, and fly
		// lowers it.
		Level();
		ExcluderWall excluder = Trigger("Excluder", new Vector3(0, 0, 10), new Vector3(6, 4, 6), typeof(ExcluderWall)).GetComponent<ExcluderWall>();
		excluder.wall = new GameObject("Wall");
		excluder.pusher = new GameObject("Pusher");
		excluder.pusher.SetActive(false);
		Play();
		Seconds(2.5f);
		Animator animator = bearer.GetComponent<Animator>();
		animator.Play("IdleRun");
		Walk(new Vector3(0, 0, 10));
		Assert.False(excluder.wall.activeSelf);
		animator.Play("groundattack2");
		Frames(1);
		Assert.True(excluder.pusher.activeSelf);
		Frames(2);
		Assert.True(excluder.wall.activeSelf);
		Assert.False(excluder.pusher.activeSelf);
		animator.Play("hardhurt");
		Frames(2);
		Assert.True(excluder.wall.activeSelf);
		animator.Play("fly");
		Frames(2);
		Assert.False(excluder.wall.activeSelf);
	}
}

public class PuzzleRootMotionExcluder : PuzzleScene
{
	[Fact]
	public void ThePlayerInsideIsStoppedOnlyOnTheExcludersSide()
	{
		// The root-motion prefab gets a "RootMotion_node" child before Play. Inside the trigger
		// the bearer's stop type is expected to become RIGHT, and back at Spawn NONE again.
		Level();
		RootMotion motion = bearer.AddComponent<RootMotion>();
		motion.RootMotionGObj = Prefab("Root motion");
		new GameObject("RootMotion_node").transform.parent = motion.RootMotionGObj.transform;
		Trigger("Right stop", new Vector3(0, 0, 10), new Vector3(6, 4, 6), typeof(RootMotionExcluder)).GetComponent<RootMotionExcluder>().eStopType = RootMotion.RootMotionStopType.RIGHT;
		Play();
		Seconds(2.5f);
		Assert.False(motion.CheckExcluder());
		Walk(new Vector3(0, 0, 10));
		Assert.Equal(RootMotion.RootMotionStopType.RIGHT, Get<RootMotion.RootMotionStopType>(motion, "eStopType"));
		Walk(Spawn);
		Assert.Equal(RootMotion.RootMotionStopType.NONE, Get<RootMotion.RootMotionStopType>(motion, "eStopType"));
	}
}

public class PuzzleMaterialFader : PuzzleScene
{
	[Fact]
	public void FadesSwapTheBlendMaterialsAndBringTheOriginalsBack()
	{
		// After Fade(-2), the blend material is expected at 0.25 s with _MainColor alpha near 0.5,
		// and by 0.65 s the renderer is off and IsFaded holds. Fade(2) turns the renderer on the
		// next frame and restores the original shared material within 0.6 s. Dissolve(2) with
		// bSelfDestruct shows the dissolve material with _Amount near 0.5 at 0.25 s, and the
		// component is destroyed by 0.65 s.
		Level();
		MaterialFader fader = Held("Ghost", typeof(MeshRenderer), typeof(MaterialFader)).GetComponent<MaterialFader>();
		Renderer r = fader.GetComponent<Renderer>();
		r.sharedMaterials = new[] { new Material { name = "Ghost skin" } };
		fader.matBlend = new[] { new Material { name = "Ghost blend" } };
		fader.matDissolve = new[] { new Material { name = "Ghost dissolve" } };
		Play();
		Frames(1);
		Material original = r.sharedMaterial;
		fader.Fade(-2);
		Seconds(0.25f);
		Assert.StartsWith("Ghost blend", r.sharedMaterial.name);
		Assert.InRange(r.sharedMaterial.GetColor("_MainColor").a, 0.4f, 0.6f);
		Assert.True(fader.IsFading());
		Seconds(0.4f);
		Assert.False(r.enabled);
		Assert.True(fader.IsFaded());
		fader.Fade(2);
		Frames(1);
		Assert.True(r.enabled);
		Seconds(0.6f);
		Assert.Same(original, r.sharedMaterial);
		Assert.False(fader.IsFaded());
		fader.bSelfDestruct = true;
		fader.Dissolve(2);
		Seconds(0.25f);
		Assert.StartsWith("Ghost dissolve", r.sharedMaterial.name);
		Assert.InRange(r.sharedMaterial.GetFloat("_Amount"), 0.4f, 0.6f);
		Seconds(0.4f);
		Assert.True(fader == null);
	}

	[Fact]
	public void AFadeThatCutsADissolveEndsIt()
	{
		// matDissolve holds a null second entry. The test expects a Fade(2) started during
		// Dissolve(1) to end the dissolve within a second.
		Level();
		MaterialFader fader = Held("Ghost", typeof(MeshRenderer), typeof(MaterialFader)).GetComponent<MaterialFader>();
		fader.GetComponent<Renderer>().sharedMaterials = new[] { new Material { name = "Ghost skin" } };
		fader.matBlend = new[] { new Material { name = "Ghost blend" } };
		fader.matDissolve = new[] { new Material { name = "Ghost dissolve" }, null };
		Play();
		Frames(1);
		fader.Dissolve(1);
		Seconds(0.2f);
		Assert.True(fader.IsDissolving());
		fader.Fade(2);
		Seconds(1f);
		Assert.False(fader.IsDissolving());
	}
}

public class PuzzleTransparentFader : PuzzleScene
{
	[Fact]
	public void AFadeAskedWhileHiddenRunsOnEnableAndHidesTheAnimatedRoot()
	{
		// The mesh is a child of a statue that holds an Animator. A Fade(-2) asked while the mesh
		// is off leaves _Fader at 0 for the 0.5 s it stays off. Once the mesh is on, _Fader is
		// near 0.5 after 0.25 s and at or below 0 after 0.55 s, and then the statue itself is
		// switched off. With true as second argument, Fade(2) reaches 1 within 0.6 s, and Fade(-2)
		// leaves the statue on after 0.3 s.
		Level();
		GameObject statue = Held("Statue", typeof(Animator));
		TransparentFader fader = new GameObject("Statue mesh", typeof(MeshRenderer), typeof(TransparentFader)).GetComponent<TransparentFader>();
		fader.transform.parent = statue.transform;
		Material skin = fader.GetComponent<Renderer>().material;
		Play();
		fader.gameObject.SetActive(false);
		fader.Fade(-2);
		Seconds(0.5f);
		Assert.Equal(0f, skin.GetFloat("_Fader"));
		fader.gameObject.SetActive(true);
		Seconds(0.25f);
		Assert.InRange(skin.GetFloat("_Fader"), 0.4f, 0.6f);
		Assert.True(statue.activeSelf);
		Seconds(0.3f);
		Assert.True(skin.GetFloat("_Fader") <= 0f);
		Assert.False(statue.activeSelf);
		statue.SetActive(true);
		fader.Fade(2, true);
		Seconds(0.6f);
		Assert.True(skin.GetFloat("_Fader") >= 1f);
		fader.Fade(-2, true);
		Seconds(0.3f);
		Assert.True(statue.activeSelf);
	}
}

public class PuzzleDisolve : PuzzleScene
{
	[Fact]
	public void TheBookDissolvesIntoItsBackAndBackAgain()
	{
		// With disolveTime 0.4, ApareceLibro is expected to put both amounts near 0.4 at 0.2 s,
		// halfway between 0.8 and 0. At 0.5 s the front is at 0 and the back at 0.8 and hidden.
		// DesapareceLibro puts the front at 0.8 and hidden and shows the back, whose amount is
		// near 0.4 at 2.1 s and 0 at 2.9 s.
		Level();
		Disolve book = Held("Book", typeof(Disolve)).GetComponent<Disolve>();
		book.libro = new GameObject("Book front", typeof(MeshRenderer));
		book.libroBack = new GameObject("Book back", typeof(MeshRenderer));
		book.particles = new GameObject("Sparks", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		book.disolveTime = 0.4f;
		Play();
		Material front = book.libro.GetComponent<Renderer>().material, back = book.libroBack.GetComponent<Renderer>().material;
		book.ApareceLibro();
		Seconds(0.2f);
		Assert.InRange(front.GetFloat("_Amount"), 0.3f, 0.5f);
		Assert.InRange(back.GetFloat("_Amount"), 0.3f, 0.5f);
		Seconds(0.3f);
		Assert.Equal(0f, front.GetFloat("_Amount"));
		Assert.Equal(0.8f, back.GetFloat("_Amount"));
		Assert.False(book.libroBack.activeSelf);
		book.DesapareceLibro();
		Seconds(0.5f);
		Assert.Equal(0.8f, front.GetFloat("_Amount"));
		Assert.False(book.libro.activeSelf);
		Assert.True(book.libroBack.activeSelf);
		Seconds(1.6f);
		Assert.InRange(back.GetFloat("_Amount"), 0.3f, 0.5f);
		Seconds(0.8f);
		Assert.Equal(0f, back.GetFloat("_Amount"));
		book.HideBoth();
		book.DesapareceLibro();
		book.Restaurar();
		Assert.False(book.libro.activeSelf || book.libroBack.activeSelf);
	}
}

public class PuzzleLights : PuzzleScene
{
	[Fact]
	public void LightsBlendByThePlayersDistanceAndComeBackOutside()
	{
		// The altar stands 5 up at z = 20, with full radius 2 and outer radius 6. At z = 16 the
		// player is 4 away on the flat, halfway between 2 and 6. The expected halfway values fit
		// that flat distance: colour (1, 0.5, 0.5) between white and red, intensity 2 between 1
		// and 3. At z = 19 (1 away) the lamp is fully red at 3. Outside, it is back to white at 1.
		Level();
		LightAdjuster adjuster = Held("Lamp zone", typeof(LightAdjuster)).GetComponent<LightAdjuster>();
		Light lamp = new GameObject("Lamp", typeof(Light)).GetComponent<Light>();
		adjuster.maxValuePoints = new[] { new GameObject("Altar") { transform = { position = new Vector3(0, 5, 20) } }.transform };
		adjuster.fullValueZone = new[] { 2f };
		adjuster.gradualValueZone = new[] { 6f };
		adjuster.lights = new[] { new Lights { lights = new[] { lamp }, newColor = new[] { Color.red }, newIntensity = new[] { 3f } } };
		Play();
		Frames(1);
		Walk(new Vector3(0, 0, 16));
		Same(new Color(1, 0.5f, 0.5f), lamp.color);
		Assert.Equal(2f, lamp.intensity, 3);
		Walk(new Vector3(0, 0, 19));
		Same(Color.red, lamp.color);
		Assert.Equal(3f, lamp.intensity, 3);
		Walk(Spawn);
		Same(Color.white, lamp.color);
		Assert.Equal(1f, lamp.intensity);
	}

	[Fact]
	public void AmbientAndFogBlendByThePlayersDistanceAndComeBackOutside()
	{
		// The render settings are set before the level, as the values to return to. At z = 10 the
		// player is 10 from the swamp, halfway between radii 5 and 15. So ambient is expected
		// halfway from grey to green (0.25, 0.75, 0.25), fog halfway from black to white, and
		// density halfway from 0.01 to 0.05, which is 0.03.
		RenderSettings.ambientSkyColor = Color.gray;
		RenderSettings.fogColor = Color.black;
		RenderSettings.fogDensity = 0.01f;
		Level();
		AmbientFogColor fog = Held("Fog zone", typeof(AmbientFogColor)).GetComponent<AmbientFogColor>();
		fog.maxZoomPoints = new[] { new GameObject("Swamp") { transform = { position = new Vector3(0, 0, 20) } }.transform };
		fog.fullValueZone = new[] { 5f };
		fog.gradualValueZone = new[] { 15f };
		fog.newAmbientColor = new[] { Color.green };
		fog.newFogColor = new[] { Color.white };
		fog.newFogDensity = new[] { 0.05f };
		Play();
		Frames(1);
		Walk(new Vector3(0, 0, 10));
		Same(new Color(0.25f, 0.75f, 0.25f), RenderSettings.ambientSkyColor);
		Same(new Color(0.5f, 0.5f, 0.5f), RenderSettings.fogColor);
		Assert.Equal(0.03f, RenderSettings.fogDensity, 4);
		Walk(Spawn);
		Same(Color.gray, RenderSettings.ambientSkyColor);
		Same(Color.black, RenderSettings.fogColor);
		Assert.Equal(0.01f, RenderSettings.fogDensity, 4);
	}
}

public class PuzzleSkybox : PuzzleScene
{
	[Fact]
	public void TheSkyChangesInsideTheTriggerAndBlendsAsAsked()
	{
		// Day is the skybox before the level. Inside the trigger, night replaces it.
		// ChangeInterpolation(1f, 2f) is expected to bring night's _Blend near 0.5 at 1 s and to 1
		// at 2.1 s. Back at Spawn, day returns. With autoInterpolate, day's _Blend follows
		// Mathf.PingPong(Time.time, 1).
		Material day = new Material { name = "Day" }, night = new Material { name = "Night" };
		RenderSettings.skybox = day;
		Level();
		Trigger("Night zone", new Vector3(0, 0, 20), new Vector3(6, 4, 6), typeof(SkyboxActivator)).GetComponent<SkyboxActivator>().newSkybox = night;
		SkyboxInterpolator blend = Held("Sky blend", typeof(SkyboxInterpolator)).GetComponent<SkyboxInterpolator>();
		Play();
		Frames(1);
		Walk(new Vector3(0, 0, 20));
		Assert.Same(night, RenderSettings.skybox);
		blend.ChangeInterpolation(1f, 2f);
		Seconds(1);
		Assert.InRange(night.GetFloat("_Blend"), 0.45f, 0.55f);
		Seconds(1.1f);
		Assert.Equal(1f, night.GetFloat("_Blend"));
		Walk(Spawn);
		Assert.Same(day, RenderSettings.skybox);
		blend.autoInterpolate = true;
		Seconds(0.1f);
		Assert.Equal(Mathf.PingPong(Time.time, 1), day.GetFloat("_Blend"), 4);
	}
}

public class PuzzleThunderStorm : PuzzleScene
{
	[Fact]
	public void AStrikeFlashesTheLampTintsThePlaneAndThunders()
	{
		// With startsWithThunder, the lamp is expected to flash to 3 or 4.5 on the second frame
		// and an echo light to be instantiated. On the third frame the flash has begun to fall,
		// and the screen plane's tint equals ThundersLightColor times the flash over 10. Within 4
		// s the lamp is dark and a thunder sound child sits under the camera. Repeats come 20 to
		// 30 s apart, so none falls in the next 10 s.
		Level();
		ThunderStorm storm = Held("Storm", typeof(ThunderStorm)).GetComponent<ThunderStorm>();
		Light lamp = new GameObject("Lamp", typeof(Light)).GetComponent<Light>();
		lamp.transform.parent = storm.transform;
		lamp.intensity = 0;
		storm.preLampPrefab = Prefab("Echo light");
		storm.ThunderScreenPlane = new GameObject("Screen plane", typeof(MeshRenderer)).GetComponent<Renderer>();
		storm.ThundersSoundsClips = new[] { Clip("thunder") };
		storm.ThundersSoundsClips[0].length = 20;
		storm.startsWithThunder = true;
		storm.repeatThunders = new Vector2(20, 30);
		Play();
		Frames(1);
		Frames(1);
		Assert.Contains(lamp.intensity, new[] { 3f, 4.5f });
		Assert.NotNull(GameObject.Find("Echo light(Clone)"));
		Frames(1);
		float flash = lamp.intensity;
		Assert.InRange(flash, 0.01f, 4.5f);
		Same(storm.ThundersLightColor * new Color(flash, flash, flash, flash) / 10, storm.ThunderScreenPlane.material.GetColor("_TintColor"));
		Seconds(4);
		Assert.True(lamp.intensity <= 0.01f);
		Assert.NotNull(cam.transform.Find("Snd:thunder"));
		Seconds(10);
		Assert.True(lamp.intensity <= 0.01f);
	}
}

public class PuzzleWiggle : PuzzleScene
{
	[Fact]
	public void TheWiggleGrowsNearItsSourcesAndFadesWhenAsked()
	{
		// With the lava at z = 10, the amplitude is expected to be 0.002 at Spawn (20 away) and
		// 0.008 at z = 5 (5 away). FadeOut(1) halves it to about 0.004 at 0.5 s and returns it to
		// 0.008 after 1.1 s. Switching the source off sets the amplitude to 0 and disables the
		// effect.
		Level();
		PP_Wiggle wiggle = cam.gameObject.AddComponent<PP_Wiggle>();
		WiggleManager manager = Held("Heat", typeof(WiggleManager)).GetComponent<WiggleManager>();
		manager.allWiggleMods = new[] { new GameObject("Lava") { transform = { position = new Vector3(0, 0, 10) } } };
		Play();
		Frames(2);
		Assert.Equal(0.002f, wiggle.amplitude, 5);
		Assert.True(wiggle.enabled);
		Walk(new Vector3(0, 0, 5));
		Assert.Equal(0.008f, wiggle.amplitude, 5);
		manager.FadeOut(1);
		Seconds(0.5f);
		Assert.InRange(wiggle.amplitude, 0.0035f, 0.0045f);
		Seconds(0.6f);
		Assert.Equal(0.008f, wiggle.amplitude, 5);
		manager.allWiggleMods[0].SetActive(false);
		Frames(1);
		Assert.Equal(0f, wiggle.amplitude);
		Assert.False(wiggle.enabled);
	}
}

public class PuzzleBloom : PuzzleScene
{
	[Fact]
	public void BloomRisesWithDistanceAndStopsAtTheFarEnd()
	{
		// At Spawn the intensity is expected to be the sum written out in the assertion. Past
		// toDistance, at z = 120, it is 5, and it stays 5 on the way back to z = 50. The far end
		// sends ForceEnter to the ChangeScene, which loads "Heaven" within 1.5 s.
		Level();
		UnityStandardAssets.ImageEffects.Bloom bloom = cam.gameObject.AddComponent<UnityStandardAssets.ImageEffects.Bloom>();
		BloomByDistance glow = Held("Portal", typeof(BloomByDistance)).GetComponent<BloomByDistance>();
		glow.toDistance = 100;
		glow.maxDistanceMsgTarget = level.goMainMenu.gameObject;
		glow.maxDistanceMsg = "ForceEnter";
		level.goMainMenu.nextLevel = "Heaven";
		Play();
		Frames(2);
		Assert.Equal(0.7f + 0.1f * 4.3f, bloom.bloomIntensity, 4);
		Walk(new Vector3(0, 0, 120));
		Assert.Equal(5f, bloom.bloomIntensity, 4);
		Walk(new Vector3(0, 0, 50));
		Assert.Equal(5f, bloom.bloomIntensity, 4);
		Seconds(1.5f);
		Assert.Equal("Heaven", Application.loadedLevelName);
	}
}

public class PuzzleLightBringer : PuzzleScene
{
	[Fact]
	public void BothHeroesCarryTheLightAndItsIntensityScalesBack()
	{
		// The attached light starts switched off. After Play, each hero carries an active
		// "LightBringed" light 2 above its position, at the attached light's intensity of 2.
		// MultiplyLightIntensity is expected to raise both to 8, and RestoreLightIntensity to
		// bring both back to 2.
		Level();
		LightBringer bringer = Held("Light bringer", typeof(LightBringer)).GetComponent<LightBringer>();
		bringer.attachedLight = new GameObject("Torch light", typeof(Light)).GetComponent<Light>();
		bringer.attachedLight.intensity = 2;
		bringer.attachedLight.gameObject.SetActive(false);
		bringer.offsetAltura = new Vector3(0, 2, 0);
		Play();
		Frames(1);
		Light[] carried = { bearer.transform.Find("LightBringed").GetComponent<Light>(), ergo.transform.Find("LightBringed").GetComponent<Light>() };
		Assert.Equal(bearer.transform.position + new Vector3(0, 2, 0), carried[0].transform.position);
		Assert.True(carried[1].gameObject.activeSelf);
		bringer.MultiplyLightIntensity();
		Assert.All(carried, l => Assert.Equal(8f, l.intensity));
		bringer.RestoreLightIntensity();
		Assert.All(carried, l => Assert.Equal(2f, l.intensity));
	}
}

public class PuzzleParticleActivator : PuzzleScene
{
	[Fact]
	public void ParticlesEmitOnlyWhileThePlayerIsInside()
	{
		// Emission is expected off in both the system and the emitter at first, on inside the
		// trigger, and flipped by each InvertParticlesState. After a second invert restores it,
		// leaving the trigger turns it off again.
		Level();
		ParticleActivator act = Trigger("Fireflies", new Vector3(0, 0, 20), new Vector3(6, 4, 6), typeof(ParticleActivator)).GetComponent<ParticleActivator>();
		ParticleSystem ps = new GameObject("Fireflies system", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		ParticleEmitter pe = new GameObject("Fireflies emitter", typeof(ParticleEmitter)).GetComponent<ParticleEmitter>();
		act.particlesSystems = new[] { ps };
		act.particlesEmitters = new[] { pe };
		Play();
		Frames(1);
		Assert.False(ps.enableEmission || pe.emit);
		Walk(new Vector3(0, 0, 20));
		Assert.True(ps.enableEmission && pe.emit);
		act.SendMessage("InvertParticlesState");
		Assert.False(ps.enableEmission || pe.emit);
		act.SendMessage("InvertParticlesState");
		Walk(Spawn);
		Assert.False(ps.enableEmission || pe.emit);
	}
}

public class PuzzleAutoDestroy : PuzzleScene
{
	[Theory]
	[InlineData(true, false, false)]
	[InlineData(false, false, false)]
	[InlineData(true, true, false)]
	[InlineData(true, false, true)]
	public void TheEffectGoesAfterItsTime(bool destroyGob, bool destroyParent, bool realTime)
	{
		// The effect is not held itself but is a child of a held object, so it wakes with the
		// holder. It is expected to be alive at 0.9 s and gone at 1.1 s: destroyed with
		// destroyGob, otherwise just switched off, and taking the holder too with destroyParent.
		// With useRealTimeSinceAwake, the timing is expected to run even with Time.timeScale at 0.
		Level();
		GameObject holder = Held("Effect holder");
		GameObject effect = new GameObject("Effect", typeof(AutoDestroy));
		effect.transform.parent = holder.transform;
		AutoDestroy auto = effect.GetComponent<AutoDestroy>();
		auto.destroyGob = destroyGob;
		auto.destroyParent = destroyParent;
		auto.useRealTimeSinceAwake = realTime;
		Play();
		if (realTime)
			Time.timeScale = 0;
		Seconds(0.9f);
		Assert.True(effect.activeSelf);
		Seconds(0.2f);
		Assert.Equal(destroyGob, effect == null);
		Assert.Equal(destroyGob && destroyParent, holder == null);
		if (!destroyGob)
			Assert.False(effect.activeSelf);
	}
}

public class PuzzleTimer : PuzzleScene
{
	Timer timer;
	TrapLauncher failure;

	/// <summary>
	/// A two-second timer with one fading seal under it. On finishing, it sends Activate to a
	/// launcher that starts switched off. One second after StartTiming, the clock is shown with its
	/// fill near 0.5, halfway through the duration.
	/// </summary>
	void Clock()
	{
		Level();
		timer = Held("Timer", typeof(Timer)).GetComponent<Timer>();
		timer.clock = new GameObject("Clock");
		timer.clock.SetActive(false);
		timer.clockTimer = new GameObject("Clock fill", typeof(UISprite)).GetComponent<UISprite>();
		timer.duration = 2;
		SelloDesaparece seal = new GameObject("Seal", typeof(MeshRenderer), typeof(SelloDesaparece)).GetComponent<SelloDesaparece>();
		seal.transform.parent = timer.transform;
		timer.sellos = new[] { seal };
		failure = new GameObject("Arrows", typeof(TrapLauncher)).GetComponent<TrapLauncher>();
		failure.prefab = Prefab("Arrow");
		failure.gameObject.SetActive(false);
		timer.OnFinishTarget = failure.gameObject;
		timer.OnFinishMsg = "Activate";
		Play();
		Frames(1);
		timer.StartTiming();
		Seconds(1);
		Assert.True(timer.clock.activeSelf);
		Assert.InRange(timer.clockTimer.fillAmount, 0.45f, 0.55f);
	}

	[Fact]
	public void CompletingInTimeStopsTheClockAndFadesTheSeals()
	{
		Clock();
		// Completing at one second is expected to hide the clock within two frames and remove the
		// seal within 1.6 s. The failure launcher is never switched on.
		timer.ObjectiveCompleted();
		Frames(2);
		Assert.False(timer.clock.activeSelf);
		Seconds(1.6f);
		Assert.Empty(timer.sellos.Where(s => s != null));
		Seconds(1);
		Assert.False(failure.gameObject.activeSelf);
	}

	[Fact]
	public void RunningOutOfTimeSendsTheFinishMessage()
	{
		Clock();
		// 2.1 s in all pass the 2-second duration. The clock is expected hidden and the launcher
		// switched on and active. A completion sent afterwards leaves the seal in place.
		Seconds(1.1f);
		Assert.False(timer.clock.activeSelf);
		Assert.True(failure.gameObject.activeSelf && failure.bActive);
		timer.ObjectiveCompleted();
		Assert.NotNull(timer.sellos[0]);
	}
}
