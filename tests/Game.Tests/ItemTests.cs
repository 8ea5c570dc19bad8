/*
 * Tests of the item jobs: pickups, level up and the skill spheres, inventory and equipment, the
 * shop, memories and maps. ItemScene builds what a level scene holds for them.
 */
#pragma warning disable CS0612
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>What a level scene holds for the item jobs, built as the scene and its prefabs would hold it.</summary>
public static class ItemScene
{
	/// <summary>Gives every empty object field of a script what the scene gives it: a clip, and for each object or widget
	/// an object of its own two levels under the script's (the stand-in's AddComponent fills the other serialised fields).</summary>
	public static T Wire<T>(T c, params string[] skip) where T : Component
	{
		// The loop walks the script's class chain from its own type up to, but not including,
		// MonoBehaviour, so fields declared in the game's base classes are wired as well.
		// DeclaredOnly makes each field come up once, at the class that declares it.
		for (Type k = c.GetType(); k != typeof(MonoBehaviour); k = k.BaseType)
			foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Type t = f.FieldType;
				// A field is left alone when it already holds a value, when its name is in skip,
				// or when Unity would not serialise it (non-public without SerializeField, or
				// marked NonSerialized). This is why values a setup or the caller assigns survive
				// Wire.
				if (f.GetValue(c) != null || skip.Contains(f.Name) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)))
					continue;
				// Only three kinds of field are filled: audio clips, GameObjects, and concrete
				// components from the assembly that holds UICamera. Transforms, Unity's built-in
				// components, arrays and every other type keep their null.
				if (t == typeof(AudioClip))
					f.SetValue(c, new AudioClip());
				else if (t == typeof(GameObject))
					f.SetValue(c, Child(Child(c.transform, f.Name + " parent"), f.Name).gameObject);
				else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Transform) && t.Assembly == typeof(UICamera).Assembly)
					f.SetValue(c, Child(Child(Child(c.transform, f.Name + " panel"), f.Name + " parent"), f.Name).gameObject.AddComponent(t));
			}
		// The same component comes back, so calls chain as Wire(go.AddComponent<T>()).
		return c;
	}

	/// <summary>A child object; its components are added once it is under its parent, so none wakes in a prefab.</summary>
	public static Transform Child(Transform parent, string name, params Type[] components)
	{
		// Parenting happens before any component is added. Passing a null parent, as Level does
		// for the GUI camera, leaves the object at the scene root.
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		foreach (Type t in components)
			go.AddComponent(t);
		return go.transform;
	}

	/// <summary>Passes the object's OnSelect on to target as the message named.</summary>
	static void Notify(Transform on, GameObject target, string onSelect)
	{
		// Each call adds one more UIOnSelectNotify. Several of them on one object all forward the
		// same OnSelect, each under its own message name; the inventory tabs use this to send two
		// messages from one button.
		UIOnSelectNotify select = on.gameObject.AddComponent<UIOnSelectNotify>();
		select.target = target;
		select.functionName = onSelect;
	}

	/// <summary>A child that passes its OnSelect (and with hover, its OnHover) on to target as the message named.</summary>
	public static Transform Button(Transform parent, string name, GameObject target, string onSelect, string onHover = null, params Type[] components)
	{
		Transform b = Child(parent, name, components);
		Notify(b, target, onSelect);
		// A null onHover means the button forwards only OnSelect.
		if (onHover != null)
		{
			UIOnHoverNotify hover = b.gameObject.AddComponent<UIOnHoverNotify>();
			hover.target = target;
			hover.functionName = onHover;
		}
		return b;
	}

	/// <summary>
	/// The make function is called with each index from 0 to count-1 in order. For example, Many(3,
	/// i =&gt; "Tale" + i) gives Tale0, Tale1, Tale2, and a count of zero gives an empty array.
	/// </summary>
	static T[] Many<T>(int count, Func<int, T> make)
	{
		return Enumerable.Range(0, count).Select(make).ToArray();
	}

	/// <summary>Adds a script to an inactive object, wires it and lets setup set its fields.</summary>
	public static T Place<T>(string name, Action<T> setup = null, params string[] skip) where T : Component
	{
		GameObject go = new GameObject(name);
		// The object is made inactive before the script is added, so Awake and OnEnable cannot run
		// until Wire and setup have filled its fields.
		go.SetActive(false);
		T c = Wire(go.AddComponent<T>(), skip);
		if (setup != null)
			setup(c);
		return c;
	}

	/// <summary>Place, then activate the object (Awake, OnEnable).</summary>
	public static T Build<T>(string name, Action<T> setup = null, params string[] skip) where T : Component
	{
		T c = Place(name, setup, skip);
		// Activating the object here is what runs the script's Awake and OnEnable, now with every
		// wired and set-up field in place.
		c.gameObject.SetActive(true);
		return c;
	}

	/// <summary>A pickup with its trigger where the player stands.</summary>
	public static T Pickup<T>(Action<T> setup) where T : Component
	{
		// The pickup gets a trigger collider and is moved to where the player stands, so the
		// player is already inside its trigger. This needs LevelEnemies.Instance with a spawned
		// player, so Level must run first. setup runs after the move and can shift the pickup
		// away, as the reload test does.
		return Build<T>(typeof(T).Name, c => {
			c.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			c.transform.position = LevelEnemies.Instance.PlayerGObj.transform.position;
			setup(c);
		});
	}

	public static int Achievement(PersistentData p, Achievements a)
	{
		// AchievementsForSave gives one number per achievement, separated by 'x', and the enum
		// value picks the piece. For example, "0x1x0" with index 1 gives 1. int.Parse throws on a
		// piece that is not a number.
		return int.Parse(p.Switchs.AchievementsForSave().Split('x')[(int)a]);
	}

	public static readonly string[] KeyNames = { "inventory", "map", "up", "down", "left", "right", "use1", "use2", "use3", "transformation" };
	public static readonly KeyCode[] Keys = { KeyCode.I, KeyCode.M, KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Q };

	/// <summary>The persistent data object with a gear table of `gear` entries (id = index) and a sphere table with one
	/// entry per skill up to TOTAL (index = skill), as the inspector holds them.</summary>
	public static PersistentData PData(int gear = 100, Action<PersistentData> setup = null)
	{
		return Build<PersistentData>("PersistentData", p => {
			// Every entry starts as an "Other" filler whose id equals its index. The first four
			// are then replaced with the items the tests use by id: 0 Sword, 1 Axe, 2 Ring, 3
			// Potion. A gear count below 4 makes these lines throw.
			p.allGear = Enumerable.Range(0, gear).Select(i => new Gear { id = i, name = "Gear" + i, gearType = GearType.Other, tier = 9 }).ToArray();
			p.allGear[0] = new Gear { id = 0, name = "Sword", gearType = GearType.Weapon, physicDamage = 1.2f, coste = 300 };
			p.allGear[1] = new Gear { id = 1, name = "Axe", gearType = GearType.Weapon, magicDamage = 1.3f, coste = 500 };
			p.allGear[2] = new Gear { id = 2, name = "Ring", gearType = GearType.Artifact, resFisica = true, coste = 200 };
			p.allGear[3] = new Gear { id = 3, name = "Potion", gearType = GearType.Consumable, onConsumeHP = 3000, maxAmount = 3, coste = 100 };
			// There is one sphere for each ImproveSkill value below TOTAL, in enum order, so
			// SphereTable[(int)skill] is that skill's sphere. Each starts with empty desc and
			// lvlReq arrays and is Reset.
			p.SphereTable = Enumerable.Range(0, (int)ImproveSkill.TOTAL).Select(i => new LvlImprove { skill = (ImproveSkill)i, desc = new string[0], lvlReq = new int[0] }).ToArray();
			foreach (LvlImprove s in p.SphereTable)
				s.Reset();
			p.keysInfo = KeyNames.Select((n, i) => new KeyCommand { name = n, primaryKey = Keys[i] }).ToArray();
			// setup runs inside Build's setup, before PersistentData is activated. Its changes are
			// therefore in place for Awake, and gear that setup adds still passes through the loop
			// below.
			if (setup != null)
				setup(p);
			foreach (Gear g in p.allGear)
			{
				// Buffs that setup gave an item, such as the Rage item in the consumable test, are
				// kept; a missing list becomes empty. trailColors is always replaced with an empty
				// array.
				g.buffs = g.buffs ?? new Buffs[0];
				g.trailColors = new Color[0];
			}
		});
	}

	/// <summary>A player prefab as Resources holds it: the controller scripts and the light the level turns on.</summary>
	static void PlayerPrefab(string name, bool bearer)
	{
		// The prefab asset returned by Resources.Load is changed in place, so each player
		// instantiated from it carries these components.
		GameObject prefab = Resources.Load<GameObject>("PrefabPlayers/" + name);
		prefab.tag = "Player";
		prefab.AddComponent<CharacterController>();
		prefab.AddComponent<AudioSource>();
		prefab.AddComponent<Animator>();
		PlayerAttributes attributes = Wire(prefab.AddComponent<PlayerAttributes>());
		// isTheBearer is the only setting that tells the two player prefabs apart.
		attributes.isTheBearer = bearer;
		attributes.handBone = Child(prefab.transform, "Hand");
		// The idle animation allows one skill, "magicbeam", and has four empty assigned slots. The
		// level-up tutorial test unlocks that skill and assigns it.
		Wire(prefab.AddComponent<PlayerAnimationController>()).arrAnimInfo = new[] {
			new AnimInfo("idle") { allowedSkills = new[] { new SkillWindow { condition = "magicbeam" } }, assignedSkills = new SkillWindow[4] } };
		Wire(prefab.AddComponent<PlayerBehaviour>());
		Child(prefab.transform, "ClosedZone Light", typeof(Light));
	}

	/// <summary>The inventory prefab that LevelEnemies loads from Resources (inactive until the inventory key opens it): the
	/// five tabs with their buttons, popups, rows, spheres and maps, each passing its NGUI events to InventoryManager.</summary>
	public static InventoryManager Inventory(params string[] maps)
	{
		GameObject root = Resources.Load<GameObject>("Prefabs/Inventory");
		// The root is inactive before InventoryManager is added, so its Awake waits until the
		// inventory key opens it.
		root.SetActive(false);
		Transform ui = root.transform;
		InventoryManager inv = Wire(root.AddComponent<InventoryManager>(), "artifact3");
		// Each row lists one tab's messages. The first is the button's own OnSelect message and
		// the rest are extra notifiers on the same button. The tests click tab 0 to equip gear, 1
		// for spheres, 3 for memories and 4 for maps.
		string[][] tabs = { new[] { "SelectCurrent", "SelectFirstStatButton" }, new[] { "SelectTree", "FirstCheckSpheres" }, new[] { "FillInventoryList" }, new[] { "InitializeMemories" }, new[] { "SelectMap" } };
		inv.mainButtons = Many(5, i => {
			Transform b = Button(ui, "Tab" + i, root, tabs[i][0], null, typeof(UIButtonColor));
			foreach (string message in tabs[i].Skip(1))
				Notify(b, root, message);
			// Each tab's colour tween acts on a sprite child rather than on the button itself.
			b.GetComponent<UIButtonColor>().tweenTarget = Child(b, "Sprite", typeof(UISprite)).gameObject;
			return b.GetComponent<UIButtonColor>();
		});
		inv.mainButtons[1].gameObject.AddComponent<UIPlayAnimation>().enabled = false;
		// The sixteen popups are looked up by field name through reflection. Each name must match
		// a public field of InventoryManager; otherwise GetField returns null and the call throws.
		// The popups already exist because Wire filled them.
		foreach (string name in new[] { "weapon1", "weapon2", "artifact1", "artifact2", "neutral1", "neutral2", "neutral3", "neutral4", "combo1", "combo2", "combo3", "combo4", "air1", "air2", "air3", "air4" })
		{
			UIPopupList popup = (UIPopupList)typeof(InventoryManager).GetField(name).GetValue(inv);
			Child(popup.transform, "Label", typeof(UILabel));
			popup.gameObject.AddComponent<UIButtonKeys>();
			popup.gameObject.AddComponent<BoxCollider>();
			popup.eventReceiver = root;
			// Weapon and artifact lists report a new choice to CheckNewGear, while the twelve
			// skill slots report to CheckSkills.
			popup.functionName = name.StartsWith("weapon") || name.StartsWith("artifact") ? "CheckNewGear" : "CheckSkills";
		}
		// itemRef is the row template under tableItems. Its "Label" child sends ShowItemUseConfirm
		// on select and ShowItemDesc on hover, and the consumable test clicks that label by name.
		inv.itemRef = Child(inv.tableItems.transform, "Item", typeof(UIButtonKeys), typeof(BoxCollider)).gameObject;
		Button(inv.itemRef.transform, "Label", root, "ShowItemUseConfirm", "ShowItemDesc", typeof(UILabel));
		// amountRef is the template of the amount column, with a text label and an "Equipped"
		// mark. The consumable test reads the last label under tableAmounts to check the count.
		inv.amountRef = Child(inv.tableAmounts.transform, "Amount", typeof(ChildManager)).gameObject;
		Child(inv.amountRef.transform, "Label", typeof(UILabel));
		Child(inv.amountRef.transform, "Equipped", typeof(UISprite));
		Transform weaponStats = Child(ui, "Weapon stats"), artifactStats = Child(ui, "Artifact stats");
		inv.weaponStats = Many(5, i => Child(weaponStats, "Stat" + i, typeof(UILabel)).GetComponent<UILabel>());
		inv.artifactStats = Many(3, i => Child(artifactStats, "Stat" + i, typeof(UILabel)).GetComponent<UILabel>());
		// The gear type filter is driven by the triggers and also changes the main button. Its
		// five elements run All, Weapons, Artifacts, Consumables, Others; the tab test expects one
		// trigger step from All to land on Weapons.
		inv.gearTypeNavigation = Child(ui, "Gear types").gameObject.AddComponent<RLNavigation>();
		inv.gearTypeNavigation.inventoryMgr = inv;
		inv.gearTypeNavigation.usingTriggers = inv.gearTypeNavigation.alterMainButton = true;
		string[] fills = { "FillWithAll", "FillWithWeapons", "FillWithArtifacts", "FillWithConsumables", "FillWithOthers" };
		inv.gearTypeNavigation.navigationElements = Many(5, i => Button(inv.gearTypeNavigation.transform, fills[i], root, fills[i]).gameObject);
		Transform memories = Child(ui, "Memories");
		Child(memories, "Content");
		// There are five memory page buttons and five memoriesContent pages. The memories test
		// clicks button 2 and expects page 2 shown and page 0 hidden.
		inv.memoriesButtons = Many(5, i => Button(ui, "Memory" + i, root, "selectMemory", null, typeof(UIButton), typeof(UIButtonKeys)).GetComponent<UIButton>());
		// The six messenger switches line up by index with the six text, title and sound ids built
		// below, and the last switch is PS_NULL. Chapter n reads "Tale text" + (n-1); the memories
		// test checks this for chapter 1.
		inv.messengerSwitchs = new[] { E_PSwitchs.MESSENGER_NASCAL1, E_PSwitchs.MESSENGER_NASCAL2, E_PSwitchs.MESSENGER_NASCAL3, E_PSwitchs.MESSENGER_NASCAL4, E_PSwitchs.MESSENGER_NASCAL5, E_PSwitchs.PS_NULL };
		inv.messengerTextIds = Many(6, i => "Tale text" + i);
		inv.messengerTitleIds = Many(6, i => "Tale title" + i);
		inv.messengerSounds = Many(6, i => "Tale" + i);
		inv.messengerButtons = new[] { Button(ui, "Nascal", root, "ShowMessengerChapters", null, typeof(UIButtonKeys)).gameObject };
		// The chapter buttons are named "1" to "6", and the memories test finds them with
		// transform.Find.
		for (int i = 1; i <= 6; i++)
			Button(inv.genericChapters.transform, "" + i, root, "ShowMessengerText", null, typeof(UIButtonKeys));
		// Every chapter button and the messenger button get a "Readed" and a "NEW" marker. The
		// memories test expects NEW on and Readed off before reading, and the reverse afterwards.
		foreach (Transform entry in inv.genericChapters.transform.Cast<Transform>().Append(inv.messengerButtons[0].transform).ToArray())
		{
			Child(entry, "Readed");
			Child(entry, "NEW");
		}
		inv.memoriesContent = Many(5, i => Child(memories, "Page" + i).gameObject);
		// The back button's Close child is a Continue object that forwards its own OnSelect to
		// itself as DestroyWindow.
		inv.backButton = Wire(Child(ui, "Back").gameObject.AddComponent<MenuBack>());
		inv.backButton.backButton = Child(inv.backButton.transform, "Close", typeof(Continue)).gameObject;
		Notify(inv.backButton.backButton.transform, inv.backButton.backButton, "DestroyWindow");
		Button(inv.confirm.transform, "Yes", root, "ConfirmItemUse");
		inv.spherePanels = Many(2, i => Wire(Child(ui, "Spheres" + i).gameObject.AddComponent<SphereTableKeys>()));
		// There are 58 sphere buttons named Sphere1 to Sphere58. Indices 0 to 28 sit on panel 0
		// and the rest on panel 1. The tests take the sphere of a skill at index (int)skill - 1.
		inv.inactiveSpheres = Many(58, i => Button(inv.spherePanels[i < 29 ? 0 : 1].transform, "Sphere" + (i + 1), root, "SphereSelected", "SphereHovered", typeof(KeysDirection), typeof(BoxCollider)).gameObject);
		// Each sphere gets an "Active" child, the marker held in activeSpheres at the same index.
		inv.activeSpheres = Many(58, i => Child(inv.inactiveSpheres[i].transform, "Active").gameObject);
		inv.noneSpheres = new[] { Child(ui, "None sphere", typeof(BoxCollider)).gameObject };
		for (int i = 0; i < 2; i++)
		{
			// Each panel's cursor is its own child. On enable, each panel selects the first sphere
			// of its half: index 0 for panel 0 and index 29 for panel 1.
			inv.spherePanels[i].cursor = Child(inv.spherePanels[i].transform, "Cursor");
			inv.spherePanels[i].onEnableSelect = inv.inactiveSpheres[i * 29].GetComponent<KeysDirection>();
			// Both sphere panels start hidden.
			inv.spherePanels[i].gameObject.SetActive(false);
		}
		Button(inv.sphereConfirm.transform, "Yes", root, "ConfirmSphereBuy");
		inv.skillLabels = Many(8, i => Child(ui, "Skill label" + i, typeof(UILabel)).GetComponent<UILabel>());
		inv.skillLevels = Many(9, i => Child(ui, "Skill level" + i, typeof(UISprite)).GetComponent<UISprite>());
		inv.video = Child(Child(ui, "Video panel"), "Video");
		inv.playerFaces = Many(2, i => Child(ui, "Face" + i).gameObject);
		inv.flechas = Many(3, i => Child(ui, "Arrow" + i).gameObject);
		inv.consumableTexts = Many(3, i => Child(ui, "Slot" + i, typeof(UILabel)).GetComponent<UILabel>());
		inv.consumablesAsigned = Many(3, i => Child(ui, "Slot mark" + i).gameObject);
		// The consumable assignment buttons and the parent of the tutorial label start hidden.
		inv.consumablesButtons.SetActive(false);
		inv.levelUpTutorial.transform.parent.gameObject.SetActive(false);
		// All map arrays are indexed like maps. Every map has its origin at zero, a unit scale and
		// bounds from -100 to 100 on both axes.
		inv.mapNames = maps;
		inv.mapPos = new Vector3[maps.Length];
		inv.mapScale = Many(maps.Length, i => Vector2.one);
		inv.mapBounds = Many(maps.Length, i => new Vector4(-100, 100, -100, 100));
		// Each map button is hidden by a DestroyBySwitch that reacts to a message and watches
		// MAP_ZONAINICIAL + i with state false. The map test expects the button of the unset
		// switch 0 hidden and the button of the set switch 1 shown.
		inv.mapButtons = Many(maps.Length, i => {
			Transform b = Button(inv.mapGrid.transform, maps[i], root, "OnSelectMap", "OnHoverMap", typeof(UIButtonKeys), typeof(BoxCollider), typeof(DestroyBySwitch));
			DestroyBySwitch visited = Wire(b.GetComponent<DestroyBySwitch>());
			visited.triggerMode = TriggerMode.Message;
			visited.refSwitch = E_PSwitchs.MAP_ZONAINICIAL + i;
			visited.switchStateToDestroy = false;
			Child(b, "Text", typeof(UILabel));
			Child(b, "select", typeof(UISprite));
			return b.GetComponent<UIButtonKeys>();
		});
		return inv;
	}

	static UILabel[] Labels(Transform parent, string name, int count)
	{
		// The labels sit in a group named after them. For example, Labels(ui, "Confirmation", 2)
		// gives ui/Confirmation/Confirmation0 and Confirmation1.
		Transform group = Child(parent, name);
		return Many(count, i => Child(group, name + i, typeof(UILabel)).GetComponent<UILabel>());
	}

	/// <summary>The shop screen as the level holds it, open: its category buttons, the row template of the item list, the
	/// stat tables and the confirmation window, each passing its NGUI events to ShopManager.</summary>
	public static ShopManager Shop()
	{
		// Build activates the shop at once, so it starts open with its fields wired.
		return Build<ShopManager>("Shop", s => {
			Transform ui = s.transform;
			s.gameObject.AddComponent<AudioSource>();
			// Each category button is named after the message it sends, so the shop test finds it
			// with transform.Find(category).
			foreach (string category in new[] { "BuyWeapons", "BuyArtifacts", "BuyItems", "BuySpecial", "Sell" })
				Button(ui, category, s.gameObject, category);
			s.itemsDragPanel = Child(ui, "Items", typeof(UIPanel), typeof(UIDraggablePanel), typeof(SpringPanel), typeof(UIGrid)).GetComponent<UIDraggablePanel>();
			// baseItem is the row template inside the draggable list. Its "Name" label is what the
			// tests match, and rows built from it send OnSelectItem and OnHoverItem.
			s.baseItem = Button(s.itemsDragPanel.transform, "Row", s.gameObject, "OnSelectItem", "OnHoverItem", typeof(UIButtonKeys), typeof(BoxCollider)).GetComponent<UIButtonKeys>();
			foreach (string label in new[] { "Name", "Cost", "Buy" })
				Child(s.baseItem.transform, label, typeof(UILabel));
			Child(s.baseItem.transform, "Sprite", typeof(UISprite));
			// The template is hidden. GetComponentsInChildren skips inactive objects by default,
			// so the template never appears among the rows the shop tests read.
			s.baseItem.gameObject.SetActive(false);
			Child(s.titleButton.transform, "Title", typeof(UILabel));
			s.shopGear = Labels(ui, "Shop gear", 12);
			s.equipedGear1 = Labels(ui, "Equipped gear1", 10);
			s.equipedGear2 = Labels(ui, "Equipped gear2", 10);
			s.equipedGear3 = Labels(ui, "Equipped gear3", 10);
			s.confirmationText = Labels(ui, "Confirmation", 2);
			s.confirmationSprite = Many(2, i => Child(ui, "Confirmation sprite" + i, typeof(UISprite)).GetComponent<UISprite>());
			// The confirmation window's Yes and No send BuyItem and CancelBuy, and the window
			// starts closed.
			Button(s.confirmation.transform, "Yes", s.gameObject, "BuyItem");
			Button(s.confirmation.transform, "No", s.gameObject, "CancelBuy");
			s.confirmation.SetActive(false);
			s.confirmBack = Wire(Child(ui, "Confirmation back").gameObject.AddComponent<MenuBack>());
		});
	}

	/// <summary>A level: LevelEnemies, which spawns both characters, the camera, the HUD managers and the music. The level
	/// object is placed first, as the scene holds it, so the others find it in their Awake before its own Awake runs.</summary>
	public static LevelEnemies Level(Action<LevelEnemies> setup = null, params string[] maps)
	{
		GameObject level = new GameObject("Level");
		// The level object stays inactive while LevelEnemies.Instance is assigned. The objects
		// built below can then find the instance in their Awake before LevelEnemies' own Awake
		// runs.
		level.SetActive(false);
		// The two special objects are left unwired.
		LevelEnemies.Instance = Wire(level.AddComponent<LevelEnemies>(), "specialBearerGob", "specialErgoGob");
		LevelEnemies.Instance.inventory = "Inventory";
		if (setup != null)
			setup(LevelEnemies.Instance);
		Child(null, "GUI camera", typeof(Camera), typeof(UICamera));
		GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(AudioListener));
		cam.tag = "MainCamera";
		// The camera script's target and soldier are left unwired.
		Wire(cam.AddComponent<MouseCamera>(), "target", "soldier");
		Build<MusicHandler>("Music", m => m.gameObject.AddComponent<AudioSource>());
		Build<BarManager>("Bars", b => {
			b.comboTiers = new int[] { 0 };
			b.comboDecreaseSpeed = b.comboMults = new float[] { 1f };
			b.comboLevels = new string[] { "Combo" };
			// There are three quick-slot fillers, each four levels under the bar manager, and all
			// start empty.
			b.consumableFiller = Many(3, i => Child(Child(Child(Child(b.transform, "Slot" + i), "Frame"), "Bar"), "Filler", typeof(UISprite)).GetComponent<UISprite>());
			foreach (UISprite filler in b.consumableFiller)
				filler.fillAmount = 0f;
		});
		Build<TextManager>("Texts", t => {
			// The soul counter starts at "0"; the pickup test expects it to read "500" after a
			// gold pickup.
			t.souls.text = "0";
			t.leftModels = Wire(Child(Child(Child(t.transform, "Models"), "Left"), "Left models", typeof(ConversationModelsPool)).GetComponent<ConversationModelsPool>());
			t.rightModels = Wire(Child(t.leftModels.transform.parent, "Right models", typeof(ConversationModelsPool)).GetComponent<ConversationModelsPool>());
			// The memory reader is Placed, not Built, under a Narration object that is then
			// hidden. The reader stays inactive until the memory test's pickup shows it.
			t.memoryReader = Place<MemoryReader>("Reader", r => r.transform.parent = Child(t.transform, "Narration"));
			t.memoryReader.transform.parent.gameObject.SetActive(false);
		});
		// The inventory prefab and both player prefabs are prepared before the level is activated,
		// so whatever LevelEnemies loads or spawns on activation already carries them.
		Inventory(maps);
		PlayerPrefab("bearer prefab", true);
		PlayerPrefab("ergo prefab", false);
		level.SetActive(true);
		return LevelEnemies.Instance;
	}
}

/// <summary>Base of the item tests: NGUI input as the player gives it.</summary>
public abstract class ItemTest : GameTest
{
	/// <summary>Moves the keyboard focus onto a button and presses the submit key on it (OnSelect, OnClick).</summary>
	protected static void Click(GameObject target)
	{
		// Setting hoveredObject gives the target the keyboard focus, so the Return press below
		// reaches it as OnSelect and OnClick.
		UICamera.hoveredObject = target;
		Press(KeyCode.Return);
	}

	/// <summary>Opens a popup list, moves its highlight to the (translated) item and picks it.</summary>
	protected static void Pick(UIPopupList popup, string item)
	{
		Click(popup.gameObject);
		// Steps are the target's index minus the current one. For example, with items [A, B, C],
		// index 2 and target A, steps is -2, giving two UpArrow presses. An item missing from the
		// list has IndexOf -1 and moves the highlight to the top.
		int steps = popup.items.IndexOf(TextManager.Translate(item)) - popup.index;
		for (int i = 0; i < Math.Abs(steps); i++)
			Press(steps > 0 ? KeyCode.DownArrow : KeyCode.UpArrow);
		Press(KeyCode.Return);
	}

	protected static InventoryManager OpenInventory()
	{
		Press(KeyCode.I);
		return UnityEngine.Object.FindObjectOfType<InventoryManager>();
	}
}

public class ItemPickupTests : ItemTest
{
	[Fact]
	public void PickupsChangeInventoryCoinsAndSwitchesOnceAndAreGoneOnLoad()
	{
		// Slot 1 is the slot that SaveGame writes and LoadGame(1, false) reads back later in the
		// test.
		PersistentData p = ItemScene.PData(setup: d => d.Slot = 1);
		LevelEnemies level = ItemScene.Level();
		DropPickup drop = ItemScene.Pickup<DropPickup>(d => { d.itemCode = 3; d.itemSwitch = E_PSwitchs.ITEM005; });
		GoldPickup gold = ItemScene.Pickup<GoldPickup>(g => { g.soulAmount = 500; g.itemSwitch = E_PSwitchs.ITEM006; });
		FlamePickup flame = ItemScene.Pickup<FlamePickup>(f => f.gameObject.AddComponent<ParticleSystem>());
		Frames(2);
		Transform player = level.PlayerGObj.transform;
		// Moving the player out of the triggers and back in checks that re-entering changes
		// nothing: one item, 500 coins and one found-item achievement.
		player.position += Vector3.right * 10;
		Frames(2);
		player.position -= Vector3.right * 10;
		Frames(2);
		Assert.Equal(new[] { 3 }, p.CheckInventory());
		Assert.Equal(1, p.allGear[3].amount);
		Assert.Equal(500, p.coins);
		Assert.True(p.Switchs.IsActive(E_PSwitchs.ITEM005) && p.Switchs.IsActive(E_PSwitchs.ITEM006));
		Assert.Equal(1, ItemScene.Achievement(p, Achievements.ALL_ITEMS_FOUND));
		Assert.False(flame.GetComponent<ParticleSystem>().enableEmission);
		Seconds(3.5f);
		// After 3.5 seconds the drop and gold pickups are destroyed (Unity's null), while the
		// flame pickup stays and only stops emitting.
		Assert.True(drop == null && gold == null && flame != null);
		Assert.Equal("500", TextManager.FindTextManager().souls.text);

		p.SaveGame();
		Restart();
		p = ItemScene.PData();
		level = ItemScene.Level();
		p.LoadGame(1, false);
		// The reloaded level places them away from the player, as a checkpoint is.
		drop = ItemScene.Pickup<DropPickup>(d => { d.itemCode = 3; d.itemSwitch = E_PSwitchs.ITEM005; d.transform.position += Vector3.right * 10; });
		gold = ItemScene.Pickup<GoldPickup>(g => { g.soulAmount = 500; g.itemSwitch = E_PSwitchs.ITEM006; g.transform.position += Vector3.right * 10; });
		Frames(1);
		Assert.True(drop == null && gold == null);
		Assert.Equal(1, p.allGear[3].amount);
		Assert.Equal(500, p.coins);
	}
}

public class ItemPickupRuleTests : ItemTest
{
	[Fact]
	public void AFullStackPaysItsPriceAndItemRemoverTakesOnlyWhatIsHeld()
	{
		PersistentData p = ItemScene.PData();
		ItemScene.Level();
		// Three potions fill the potion's maxAmount of 3; the Sword only gives the inventory a
		// second item.
		foreach (int id in new[] { 3, 3, 3, 0 })
			p.AddToInventory(id);
		ItemScene.Pickup<DropPickup>(d => { d.itemCode = 3; d.itemSwitch = E_PSwitchs.ITEM007; });
		Frames(2);
		Assert.Equal(3, p.allGear[3].amount);
		// A pickup onto a full stack pays the potion's coste of 100 instead and shows the "Max"
		// text with the item's coloured name.
		Assert.Equal(100, p.coins);
		Assert.Equal(TextManager.Translate("Max").Replace("[Item]", "[D00000][consumable] " + TextManager.Translate("Potion") + "[-]"), TextManager.FindTextManager().interactText.text);
		ItemRemover remover = ItemScene.Build<ItemRemover>("Remover", r => {
			r.itemId = 3;
			// The remover asks for 5 potions while 3 are held. The test expects all 3 taken, the
			// Sword left, and BUY_PRISON_KEY raised by 3 through increasePerItem, one per item
			// actually removed.
			r.amount = 5;
			r.increasePerItem = E_PSwitchs.BUY_PRISON_KEY;
		});
		Frames(1);
		remover.SendMessage("RemoveItem");
		Assert.Equal(new[] { 0 }, p.CheckInventory());
		Assert.Equal(0, p.allGear[3].amount);
		Assert.Equal(3, p.Switchs.GetValue(E_PSwitchs.BUY_PRISON_KEY));
	}

	/// <summary>Three memory objects unlock three memories in the order they are found, whichever object it is; this
	/// pickup is the third object, found after `found` others.</summary>
	[Theory]
	[InlineData(true, false, 0, "100")]
	[InlineData(true, false, 1, "010")]
	[InlineData(false, false, 1, "010")]
	[InlineData(false, false, 0, "100")]
	[InlineData(true, true, 2, "111")]
	public void MemoriesUnlockInTheOrderTheyAreFound(bool includesSelf, bool all, int found, string unlocked)
	{
		PersistentData p = ItemScene.PData();
		ItemScene.Level();
		E_PSwitchs[] objects = { E_PSwitchs.ITEM010, E_PSwitchs.ITEM011, E_PSwitchs.ITEM012 };
		E_PSwitchs[] memories = { E_PSwitchs.MESSENGER_NASCAL1, E_PSwitchs.MESSENGER_NASCAL2, E_PSwitchs.MESSENGER_NASCAL3 };
		// The first `found` memory objects are marked as found before the pickup, which is always
		// the third object, ITEM012.
		for (int i = 0; i < found; i++)
			p.Switchs.Active(objects[i]);
		DropPickup memory = ItemScene.Build<DropPickup>("Memory", d => {
			d.itemSwitch = objects[2];
			d.inOrderIncludesSelf = includesSelf;
			d.activateAllInOrder = all;
			d.inOrderObjects = objects;
			d.inOrderMemories = memories;
		});
		// ForceEnter fires the pickup as if the player had entered it, with no collider or
		// position involved.
		memory.ForceEnter();
		// The result holds one character per memory switch, '1' when active. For example, found =
		// 1 with includesSelf gives "010": the second memory opens even though the third object
		// was picked.
		Assert.Equal(unlocked, string.Concat(memories.Select(m => p.Switchs.IsActive(m) ? "1" : "0")));
		Assert.True(p.Switchs.IsActive(objects[2]));
	}
}

public class ItemSphereTests : ItemTest
{
	static void Sphere(PersistentData p, ImproveSkill skill, ImproveSkill link, params int[] levels)
	{
		// The sphere belongs to the Bearer, needs the player levels in `levels`, depends on `link`
		// and is linked to physical damage. Reset runs after these fields are set.
		LvlImprove s = p.SphereTable[(int)skill];
		s.player = PlayerNames.Bearer;
		s.lvlReq = levels;
		s.dependeDe = new[] { link };
		s.linkDependencia = new[] { ImproveLink.PHYSIC_DMG };
		s.Reset();
	}

	[Fact]
	public void ExperienceRaisesTheLevelAndTheSpheresTabSpendsItsPoints()
	{
		PersistentData p = ItemScene.PData(setup: d => {
			d.Slot = 1;
			d.Switchs.Active(E_PSwitchs.ENTER_THE_ARCANE);
			Sphere(d, ImproveSkill.BDodge, ImproveSkill.None, 1);
			// BAirDodge depends on BRun, and BRun needs player level 5. Neither can be bought at
			// level 3, while BDodge needs only level 1.
			Sphere(d, ImproveSkill.BAirDodge, ImproveSkill.BRun, 1);
			Sphere(d, ImproveSkill.BRun, ImproveSkill.None, 5);
		});
		LevelEnemies level = ItemScene.Level();
		// 2300 experience from a soul lifts the player from level 1 to 3 and gives each character
		// 4 sphere points, matching the rule test's 2300 row.
		ItemScene.Pickup<SoulScript>(s => { s.expGain = 2300; s.gameObject.AddComponent<ParticleSystem>(); });
		Frames(2);
		Assert.Equal(3, p.GetPlayerLevel());
		Assert.Equal(4, p.spherePoints);
		Assert.Equal(4, p.spherePointsErgo);
		float damage = p.PDamage(true);

		InventoryManager inv = OpenInventory();
		Click(inv.mainButtons[1].gameObject);
		Assert.EndsWith(": 4", inv.skillPoints.text);
		// Clicking BRun (level too low) or BAirDodge (dependency not bought) leaves the confirm
		// window closed. Only BDodge opens it.
		Click(inv.inactiveSpheres[(int)ImproveSkill.BRun - 1]);
		Click(inv.inactiveSpheres[(int)ImproveSkill.BAirDodge - 1]);
		Assert.False(inv.sphereConfirm.gameObject.activeInHierarchy);
		Click(inv.inactiveSpheres[(int)ImproveSkill.BDodge - 1]);
		Assert.True(inv.sphereConfirm.gameObject.activeInHierarchy);
		Click(inv.sphereConfirm.transform.Find("Yes").gameObject);
		Assert.Equal(1, p.FindSphere(ImproveSkill.BDodge).nivel);
		Assert.Equal(0, p.FindSphere(ImproveSkill.BRun).nivel + p.FindSphere(ImproveSkill.BAirDodge).nivel);
		Assert.Equal(3, p.spherePoints);
		// Buying BDodge spends one point and adds 0.05 to physical damage through its PHYSIC_DMG
		// link.
		Assert.Equal(damage + 0.05f, p.PDamage(true), 4);
		Assert.EndsWith(": 3", inv.skillPoints.text);
	}
}

public class ItemSphereRuleTests : ItemTest
{
	[Theory]
	[InlineData(999f, true, 1, 0)]
	[InlineData(1000f, true, 2, 2)]
	[InlineData(2300f, true, 3, 4)]
	[InlineData(1e7f, true, 20, 38)]
	[InlineData(2300f, false, 1, 0)]
	public void ExperienceRaisesTheLevelByTheTableUpToTheCap(float exp, bool arcane, int level, int points)
	{
		PersistentData p = ItemScene.PData(setup: d => {
			d.Slot = 1;
			d.Switchs.Active(E_PSwitchs.ENTER_THE_ARCANE, arcane);
		});
		// Exp returns true exactly when the level rose above 1.
		Assert.Equal(level > 1, p.Exp(exp));
		Assert.Equal(level, p.GetPlayerLevel());
		Assert.Equal(points, p.spherePoints);
		Assert.Equal(points, p.spherePointsErgo);
		Assert.Equal(arcane ? exp : 0f, p.totalExp);
	}

	[Theory]
	[InlineData(0, 1, true)]
	[InlineData(1, 3, false)]
	[InlineData(1, 4, true)]
	[InlineData(2, 20, false)]
	public void ASphereLevelNeedsItsPlayerLevelAndNoneBeyondItsMaximum(int sphereLevel, int playerLevel, bool buyable)
	{
		PersistentData p = ItemScene.PData();
		// The player is given exactly the total experience that the requested level needs.
		p.Exp(p.TotalLevelExpReq(playerLevel), true);
		LvlImprove sphere = p.FindSphere(ImproveSkill.BHeal);
		// lvlReq holds the player level needed for each sphere level. Sphere level 0 needs player
		// level 1 to go on, and sphere level 1 needs 4. Sphere level 2 has no entry, so it is not
		// buyable even at player level 20.
		sphere.lvlReq = new[] { 1, 4 };
		sphere.SetState(sphereLevel);
		Assert.Equal(buyable, sphere.MeetsNextLvlReq());
	}

	static void Link(LvlImprove sphere, PlayerNames player, ImproveSkill[] links, params ImproveLink[] kinds)
	{
		sphere.player = player;
		sphere.dependeDe = links;
		sphere.linkDependencia = kinds;
		sphere.Reset();
	}

	[Fact]
	public void SphereLinksRaiseTheirCharactersStatOnceAndAreRebuiltOnLoad()
	{
		Action<PersistentData> table = d => {
			d.Slot = 1;
			// BDodge and BRun link to each other, each through CRITICAL, and BRun is activated
			// twice. The test expects the shared link and the repeated activation to count once:
			// 0.01 critical for the Bearer and none for Ergo.
			Link(d.SphereTable[(int)ImproveSkill.BDodge], PlayerNames.Bearer, new[] { ImproveSkill.None, ImproveSkill.BRun }, ImproveLink.VIDA, ImproveLink.CRITICAL);
			Link(d.SphereTable[(int)ImproveSkill.BRun], PlayerNames.Bearer, new[] { ImproveSkill.BDodge }, ImproveLink.CRITICAL);
			Link(d.SphereTable[(int)ImproveSkill.EDodge], PlayerNames.Ergo, new[] { ImproveSkill.None }, ImproveLink.KI);
		};
		PersistentData p = ItemScene.PData(setup: table);
		foreach (ImproveSkill skill in new[] { ImproveSkill.BDodge, ImproveSkill.BRun, ImproveSkill.EDodge, ImproveSkill.BRun })
		{
			p.FindSphere(skill).SetState(1);
			p.FindSphere(skill).Activar();
		}
		for (int run = 0; run < 2; run++)
		{
			// The Bearer's health stays 500 above Ergo's through BDodge's VIDA link, and EDodge's
			// KI link gives the Bearer 11000 ki. The loop checks these values before and after a
			// save and reload.
			Assert.Equal(20500f, p.GetHealth(PlayerNames.Bearer));
			Assert.Equal(20000f, p.GetHealth(PlayerNames.Ergo));
			Assert.Equal(11000f, p.GetKi(true));
			Assert.Equal(0.01f, p.CriticalChance(true), 4);
			Assert.Equal(0f, p.CriticalChance(false), 4);
			p.SaveGame();
			Restart();
			p = ItemScene.PData(setup: table);
			p.LoadGame(1, false);
		}
	}
}

public class ItemSphereCursorTests : ItemTest
{
	[Fact]
	public void TheSphereCursorGlidesToTheNeighbourAndShowsItsInfoUnlessLocked()
	{
		PersistentData p = ItemScene.PData(setup: d => d.Slot = 1);
		ItemScene.Level();
		InventoryManager inv = OpenInventory();
		KeysDirection dodge = inv.inactiveSpheres[0].GetComponent<KeysDirection>(), airDodge = inv.inactiveSpheres[1].GetComponent<KeysDirection>();
		// Making airDodge the right neighbour of dodge lets a held D key move the cursor between
		// them.
		dodge.right = airDodge;
		Click(inv.mainButtons[1].gameObject);
		// Opening the spheres tab puts the focus on the first sphere of panel 0.
		Assert.Equal(dodge.gameObject, UICamera.hoveredObject);
		Input.SetKey(KeyCode.D, true);
		Frames(8);
		Input.SetKey(KeyCode.D, false);
		Frames(2);
		Assert.Equal(airDodge.gameObject, UICamera.hoveredObject);
		Assert.Equal(airDodge.transform.position, inv.spherePanels[0].cursor.position);
		Assert.Equal(TextManager.Translate("BAirDodge"), inv.skillLabels[0].text);
		// A locked panel ignores the held S key even though airDodge now has a down neighbour.
		inv.spherePanels[0].locked = true;
		airDodge.down = dodge;
		Input.SetKey(KeyCode.S, true);
		Frames(8);
		Input.SetKey(KeyCode.S, false);
		Assert.Equal(airDodge.gameObject, UICamera.hoveredObject);
	}
}

public class ItemInventoryTests : ItemTest
{
	[Fact]
	public void EquippedGearChangesTheStatsShownAndUsedForEachCharacter()
	{
		PersistentData p = ItemScene.PData(setup: d => d.Slot = 1);
		LevelEnemies level = ItemScene.Level();
		foreach (int id in new[] { 0, 1, 2 })
			p.AddToInventory(id);
		InventoryManager inv = OpenInventory();
		Click(inv.mainButtons[0].gameObject);
		Pick(inv.weapon1, "Sword");
		Pick(inv.artifact1, "Ring");
		// GetGear lists weapon 1, weapon 2, artifact 1, artifact 2, with -1 for an empty slot.
		Assert.Equal(new[] { 0, -1, 2, -1 }, p.GetGear(true));
		Assert.Equal(1.2f, p.PDamage(true), 4);
		Assert.Equal(0.15f, p.FArmor(true), 4);
		Assert.Contains(" 20[-]", inv.stats.text);

		// Q switches the inventory to Ergo. The Sword, worn by the Bearer, is no longer offered,
		// and Ergo's Axe does not change the Bearer's magic damage of 1.
		Press(KeyCode.Q);
		Assert.Equal(TextManager.Translate("Ergo"), inv.otherChar.text);
		Assert.DoesNotContain(TextManager.Translate("Sword"), inv.weapon1.items);
		Pick(inv.weapon1, "Axe");
		Assert.Equal(new[] { 1, -1, -1, -1 }, p.GetGear(false));
		Assert.Equal(1.3f, p.MDamage(false), 4);
		Assert.Equal(1f, p.MDamage(true), 4);
		Assert.Contains(" 30[-]", inv.stats.text);
	}

	[Fact]
	public void PickingTheWeaponWornInTheOtherSlotSwapsTheTwo()
	{
		PersistentData p = ItemScene.PData(setup: d => d.Slot = 1);
		ItemScene.Level();
		// IsDlc is set before the inventory opens.
		p.IsDlc = true;
		foreach (int id in new[] { 0, 1 })
			p.AddToInventory(id);
		InventoryManager inv = OpenInventory();
		Click(inv.mainButtons[0].gameObject);
		Pick(inv.weapon1, "Sword");
		Pick(inv.weapon2, "Axe");
		// Picking for weapon 2 the Sword already worn in weapon 1 swaps the two, giving [1, 0].
		Pick(inv.weapon2, "Sword");
		Assert.Equal(new[] { 1, 0 }, p.GetGear(true)[0..2]);
	}
}

public class ItemInventoryTabTests : ItemTest
{
	/// <summary>
	/// The button is held for one frame, then released, followed by a 0.3 second wait before the
	/// next press.
	/// </summary>
	static void PadButton(string button)
	{
		Input.SetButton(button, true);
		Frames(1);
		Input.SetButton(button, false);
		Seconds(0.3f);
	}

	[Fact]
	public void TabsCycleWithTheShouldersAndGearTypesWithTheTriggers()
	{
		PersistentData p = ItemScene.PData(setup: d => d.Slot = 1);
		ItemScene.Level();
		InventoryManager inv = OpenInventory();
		int[] tabs = new int[7];
		for (int i = 1; i < 7; i++)
		{
			// Pad button "5" moves to the next tab and "4" to the previous one. Five presses of
			// "5" and one of "4" give 0, 1, 2, 3, 4, wrap to 0, then back to 4.
			PadButton(i < 6 ? "5" : "4");
			tabs[i] = Get<int>(inv, "mainButtonSelected");
		}
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 0, 4 }, tabs);
		// From tab 4, one step forward wraps to 0 and two steps back reach 3. The next step back
		// gives 2, the item list tab.
		PadButton("5");
		PadButton("4");
		PadButton("4");
		Assert.Equal(3, Get<int>(inv, "mainButtonSelected"));
		PadButton("4");
		Assert.Equal(2, Get<int>(inv, "mainButtonSelected"));
		// Clearing the label and leaving tab 2 and returning to it shows that entering the tab
		// writes "All" again.
		inv.gearType.text = string.Empty;
		PadButton("5");
		PadButton("4");
		Assert.Equal(TextManager.Translate("All"), inv.gearType.text);
		Input.SetAxis("Axis3", -1f);
		Frames(1);
		Input.SetAxis("Axis3", 0f);
		Assert.Equal(TextManager.Translate("Weapons"), inv.gearType.text);
	}

	[Fact]
	public void MemoriesTabListsTheCollectedChaptersAndReadsThem()
	{
		PersistentData p = ItemScene.PData(setup: d => d.Switchs.Active(E_PSwitchs.MESSENGER_NASCAL1));
		LevelEnemies level = ItemScene.Level();
		InventoryManager inv = OpenInventory();
		Click(inv.mainButtons[3].gameObject);
		Transform nascal = inv.messengerButtons[0].transform;
		// With MESSENGER_NASCAL1 set, the messenger button is shown, marked NEW and not yet read.
		Assert.True(nascal.gameObject.activeSelf && nascal.Find("NEW").gameObject.activeSelf && !nascal.Find("Readed").gameObject.activeSelf);
		Assert.Equal("[000000]" + TextManager.Translate("Nascal"), inv.messengerNames.text);
		Click(inv.memoriesButtons[2].gameObject);
		Assert.True(inv.memoriesContent[2].activeSelf && !inv.memoriesContent[0].activeSelf);
		Click(nascal.gameObject);
		Transform first = inv.genericChapters.transform.Find("1");
		Assert.True(first.gameObject.activeSelf && !inv.genericChapters.transform.Find("2").gameObject.activeSelf);
		Click(first.gameObject);
		Assert.Equal(TextManager.Translate("Tale text0"), inv.messengerText.text);
		Assert.Equal(TextManager.Translate("Tale title0"), inv.messengerTitle.text);
		Assert.True(inv.messengerContent.activeSelf);
		// Reading chapter 1 raises MESSENGER_NASCAL1 to 2 and moves its marker from NEW to Readed.
		Assert.Equal(2, p.Switchs.GetValue(E_PSwitchs.MESSENGER_NASCAL1));
		Assert.True(first.Find("Readed").gameObject.activeSelf && !first.Find("NEW").gameObject.activeSelf);
	}
}

public class ItemEquipTutorialTests : ItemTest
{
	[Fact]
	public void TheFirstWeaponPickedStartsTheEquipTutorialWhichEndsOnceEquipped()
	{
		PersistentData p = ItemScene.PData(setup: d => d.Slot = 1);
		LevelEnemies level = ItemScene.Level();
		GameObject tip = new GameObject("Equip tip");
		tip.SetActive(false);
		// The first weapon pickup starts tutorial 1. The inventory then opens on weapon 1 with
		// trigger navigation blocked.
		ItemScene.Pickup<DropPickup>(d => { d.itemCode = 0; d.tutorial = tip; });
		Frames(2);
		Assert.Equal(1, level.tutorial);
		InventoryManager inv = OpenInventory();
		Assert.Equal(TextManager.Translate("TutorialEquipWeapon"), inv.levelUpTutorial.text);
		Assert.Equal(inv.weapon1.gameObject, UICamera.hoveredObject);
		Assert.False(inv.TriggerNavigationAvailable);
		Pick(inv.weapon1, "Sword");
		Assert.Equal(0, p.GetGear(true)[0]);
		Assert.Equal(1, p.Switchs.GetValue(E_PSwitchs.FIRSTITEM));
		Assert.Equal(0, level.tutorial);
		// Equipping the weapon ends the tutorial, sets FIRSTITEM to 1, closes the inventory and
		// unpauses.
		Assert.False(inv.gameObject.activeSelf || level.IsPaused);

		ItemScene.Pickup<DropPickup>(d => { d.itemCode = 1; d.tutorial = tip; });
		Frames(2);
		// A second weapon does not restart the tutorial, while a consumable pickup starts tutorial
		// 2.
		Assert.Equal(0, level.tutorial);
		ItemScene.Pickup<DropPickup>(d => { d.itemCode = 3; d.tutorial = tip; });
		Frames(2);
		Assert.Equal(2, level.tutorial);
	}
}

public class ItemConsumableTests : ItemTest
{
	[Fact]
	public void ConsumablesHealFromTheListAndTheQuickSlotAndNotAtZero()
	{
		PersistentData p = ItemScene.PData(setup: d => d.Slot = 1);
		LevelEnemies level = ItemScene.Level();
		p.AddToInventory(3);
		p.AddToInventory(3);
		PlayerAttributes bearer = level.PlayerGObj.GetComponent<PlayerAttributes>();
		// Two potions of 3000 each: using one from the list lifts 10000 to 13000. The last one,
		// used from the quick slot, reaches 16000.
		bearer.Health = 10000;
		InventoryManager inv = OpenInventory();
		// On opening, the inventory focuses a row of the consumables filter, the only type held.
		GameObject row = UICamera.hoveredObject;
		Assert.Equal(TextManager.Translate("Consumables"), inv.gearType.text);
		Click(row.transform.Find("Label").gameObject);
		Click(inv.confirm.transform.Find("Yes").gameObject);
		Assert.Equal(1, p.allGear[3].amount);
		Assert.Equal("x1", inv.tableAmounts.GetComponentsInChildren<UILabel>().Last().text);
		UICamera.hoveredObject = row;
		// E on the focused row, then Alpha1, puts the potion in quick slot 0, which gives [3, -1,
		// -1].
		Press(KeyCode.E);
		Press(KeyCode.Alpha1);
		Assert.Equal(new[] { 3, -1, -1 }, p.assignedConsumable);
		Seconds(0.6f);
		Press(KeyCode.Escape);
		Assert.False(inv.gameObject.activeSelf || level.IsPaused);
		Seconds(10f);
		Assert.Equal(13000f, bearer.Health, 0);

		// The first pass uses the last potion. The second pass, with none left, must not heal, so
		// both passes expect 16000 and an empty inventory.
		for (int i = 0; i < 2; i++)
		{
			Input.SetKey(KeyCode.Alpha1, true);
			Seconds(1f);
			Input.SetKey(KeyCode.Alpha1, false);
			Seconds(i == 0 ? 10f : 1f);
			Assert.Equal(0, p.allGear[3].amount);
			Assert.Empty(p.CheckInventory());
			Assert.Equal(16000f, bearer.Health, 0);
		}
		Assert.Equal(0f, Get<float>(p, "remainingHpPot"));
	}
}

public class ItemShopTests : ItemTest
{
	/// <summary>Selects the listed row that shows the item, and confirms when the window opens.</summary>
	static void Trade(ShopManager shop, string item)
	{
		// The row is found by its translated "Name" label among the active rows.
		GameObject row = shop.baseItem.transform.parent.GetComponentsInChildren<UIButtonKeys>()
			.First(r => r.transform.Find("Name").GetComponent<UILabel>().text == TextManager.Translate(item)).gameObject;
		Click(row);
		// Rows the player cannot afford or hold more of open no window, so Yes is clicked only
		// when the confirmation is shown.
		if (shop.confirmation.activeSelf)
			Click(shop.confirmation.transform.Find("Yes").gameObject);
	}

	static string[] Rows(ShopManager shop)
	{
		return shop.baseItem.transform.parent.GetComponentsInChildren<UIButtonKeys>().Select(r => r.transform.Find("Name").GetComponent<UILabel>().text).ToArray();
	}

	[Fact]
	public void BuyingAndSellingChangeSoulsAndInventoryWithinTheLimits()
	{
		PersistentData p = ItemScene.PData(setup: d => {
			d.Slot = 1;
			d.coins = 1000;
			d.allGear[2].limitedAmountBySwitch = E_PSwitchs.BUY_LOST_MEMORY;
			d.allGear[2].maxBuyableItems = 1;
		});
		ItemScene.Level();
		ShopManager shop = ItemScene.Shop();
		Assert.Equal("1000", shop.currentSouls.text);
		Click(shop.transform.Find("BuyItems").gameObject);
		// Three potions at 100 each take the coins from 1000 to 700. The potion row then
		// disappears, because 3 is its maxAmount.
		for (int i = 0; i < 3; i++)
			Trade(shop, "Potion");
		Assert.Equal(3, p.allGear[3].amount);
		Assert.Equal(700, p.coins);
		Assert.DoesNotContain(TextManager.Translate("Potion"), Rows(shop));
		Click(shop.transform.Find("BuyArtifacts").gameObject);
		// The ring costs 200 and leaves 500 coins. Its BUY_LOST_MEMORY limit of 1 is reached, so
		// the artifact list becomes empty.
		Trade(shop, "Ring");
		Assert.Equal(1, p.Switchs.GetValue(E_PSwitchs.BUY_LOST_MEMORY));
		Assert.Empty(Rows(shop));
		Click(shop.transform.Find("BuyWeapons").gameObject);
		Trade(shop, "Axe");
		// The Axe at 500 takes the coins to 0, so the Sword at 300 cannot be bought and opens no
		// window.
		Trade(shop, "Sword");
		Assert.False(shop.confirmation.activeSelf);
		Assert.Equal(0, p.coins);
		Assert.Equal(new[] { 3, 2, 1 }, p.CheckInventory());
		Assert.Equal("0", shop.currentSouls.text);

		Click(shop.transform.Find("Sell").gameObject);
		// Selling the 200 ring brings back 50 coins and removes it from the inventory. The sell
		// list then shows the potion and the Axe.
		Trade(shop, "Ring");
		Assert.Equal(50, p.coins);
		Assert.Equal(0, p.allGear[2].amount);
		Assert.Equal(new[] { "Potion", "Axe" }.Select(TextManager.Translate), Rows(shop));
	}
}

public class ItemMemoryTests : ItemTest
{
	[Fact]
	public void MemoryReaderOpensACollectedMemoryAndClosesOnCancel()
	{
		PersistentData p = ItemScene.PData();
		LevelEnemies level = ItemScene.Level();
		TextManager texts = TextManager.FindTextManager();
		PlayerBehaviour player = level.PlayerGObj.GetComponent<PlayerBehaviour>();
		// Player control is expected after 2.5 seconds, and the memory test checks it before the
		// pickup.
		Seconds(2.5f);
		Assert.True(player.CanControl);
		ItemScene.Pickup<DropPickup>(d => {
			d.itemSwitch = E_PSwitchs.ITEM011;
			d.inOrderIncludesSelf = true;
			d.inOrderObjects = new[] { E_PSwitchs.ITEM010, E_PSwitchs.ITEM011 };
			d.inOrderMemories = new[] { E_PSwitchs.MESSENGER_NASCAL1, E_PSwitchs.MESSENGER_NASCAL2 };
			d.narrationTitles = new[] { "Title1", "Title2" };
			d.narrationTexts = new[] { "Text1", "Text2" };
			d.narrationAudios = new[] { "Tale1", "Tale2" };
		});
		// ITEM010 is not set, so picking ITEM011 opens only the first memory. The reader shows the
		// first title and text, time stops and control and pause are blocked.
		Seconds(0.7f);
		MemoryReader reader = texts.memoryReader;
		Assert.True(reader.gameObject.activeInHierarchy);
		Assert.Equal(TextManager.Translate("Title1"), reader.titleMemory.text);
		Assert.Equal(TextManager.Translate("Text1"), reader.contentMemory.text);
		Assert.True(p.Switchs.IsActive(E_PSwitchs.MESSENGER_NASCAL1) && !p.Switchs.IsActive(E_PSwitchs.MESSENGER_NASCAL2));
		Assert.Equal(1, ItemScene.Achievement(p, Achievements.ALL_MEMORIES));
		Assert.Equal(0f, Time.timeScale);
		Assert.False(player.CanControl || level.PauseAvailable);
		Seconds(1f);
		Assert.True(reader.gameObject.activeInHierarchy);

		// Cancel closes the reader, restores the time scale and control, and shows the "NewEntry"
		// notice.
		Press(KeyCode.Escape);
		Assert.False(reader.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(player.CanControl && level.PauseAvailable);
		Assert.Equal(TextManager.Translate("NewEntry"), texts.interactText.text);
	}
}

public class ItemMapTests : ItemTest
{
	[Fact]
	public void MapUnlockerRevealsTheMapPartAndTheMapsTabShowsIt()
	{
		PersistentData p = ItemScene.PData();
		// LevelB is loaded before the level is built, so the maps tab treats LevelB as the current
		// map.
		Application.LoadLevel("LevelB");
		Frames(1);
		LevelEnemies level = ItemScene.Level(null, "LevelA", "LevelB");
		GameObject part = new GameObject("Map part"), fog = new GameObject("Fog");
		part.SetActive(false);
		MapUnlocker unlocker = ItemScene.Pickup<MapUnlocker>(m => {
			m.mapSwitch = E_PSwitchs.MAP_ZONAINICIAL + 1;
			m.activateMinimapPart = part;
			m.deactivateMinimapPart = new[] { fog };
		});
		Frames(2);
		Assert.True(unlocker == null && part.activeSelf && !fog.activeSelf);
		Assert.True(p.Switchs.IsActive(E_PSwitchs.MAP_ZONAINICIAL + 1));

		Minimap minimap = ItemScene.Build<Minimap>("Minimap", m => {
			m.mapTexture = new GameObject("Map texture").transform;
			m.playerArrow = new GameObject("Arrow").transform;
			m.mapTexture.position = new Vector3(1, 0, 1);
		});
		Frames(1);
		level.PlayerGObj.transform.position = new Vector3(10, 2, 20);
		level.PlayerGObj.transform.eulerAngles = new Vector3(0, 90, 0);
		Frames(1);
		// The texture, which started at (1, 0, 1), is shifted by the player's x and z. For
		// example, 1 - 10 = -9 and 1 - 20 = -19.
		Assert.Equal(new Vector3(-9, 0, -19), minimap.mapTexture.position);
		// A yaw of 90 degrees turns the arrow to 360 - 90 = 270 on z.
		Assert.Equal(270f, minimap.playerArrow.localEulerAngles.z, 2);

		InventoryManager inv = OpenInventory();
		Click(inv.mainButtons[4].gameObject);
		Assert.False(inv.mapButtons[0].gameObject.activeSelf);
		Assert.True(inv.mapButtons[1].gameObject.activeSelf);
		Assert.Equal(TextManager.Translate("LevelB"), inv.currentMapName.text);
		Assert.True(inv.playerPos.activeSelf);
		// The player's marker uses the player's x and z, (10, 20), in the map's local space.
		Assert.Equal(new Vector3(10, 20, 0), inv.playerPos.transform.localPosition);
		Transform map = inv.playerPos.transform.parent;
		Assert.Equal("LevelB(Clone)", map.name);
		Press(KeyCode.E);
		// After E, holding D for five frames pans the map to x = 50. Escape first puts the map
		// back to zero and leaves the inventory open.
		Input.SetKey(KeyCode.D, true);
		Frames(5);
		Input.SetKey(KeyCode.D, false);
		Assert.Equal(new Vector3(50, 0, 0), map.localPosition);
		Press(KeyCode.Escape);
		Assert.Equal(Vector3.zero, map.localPosition);
		Assert.True(inv.gameObject.activeSelf);
	}
}

public class ItemTutorialTests : ItemTest
{
	[Fact]
	public void LevelUpTutorialRaisesTheLevelAndGuidesThroughASphereAndASkill()
	{
		PersistentData p = ItemScene.PData(setup: d => {
			d.Slot = 1;
			LvlImprove beam = d.SphereTable[(int)ImproveSkill.BMagicBeam];
			beam.player = PlayerNames.Bearer;
			beam.unlockedSkill = "magicbeam";
		});
		LevelEnemies level = ItemScene.Level();
		TextManager texts = TextManager.FindTextManager();
		TutorialLevelUp tutorial = ItemScene.Build<TutorialLevelUp>("Tutorial", t => t.tutorialText = ItemScene.Build<TutorialText>("Tip", x => {
			x.triggerMode = TriggerMode.Message;
			x.textCode = "InventoryTip";
			x.isCanceledByTime = false;
		}));
		Seconds(2.5f);
		// Control is stopped before the tutorial message, which raises the player to level 3 with
		// 4 points. The level-up banner shows, and tutorial 3 begins with the inventory tip.
		level.StopControl();
		tutorial.SendMessage("LevelUpTutorial");
		Assert.Equal(3, p.GetPlayerLevel());
		Assert.Equal(4, p.spherePoints);
		Seconds(1.1f);
		Assert.True(texts.levelUp.activeSelf && !level.PauseAvailable);
		Seconds(3f);
		Assert.Equal(3, level.tutorial);
		Assert.Equal(TextManager.Translate("InventoryTip"), texts.tutorialText.text);

		InventoryManager inv = OpenInventory();
		Assert.True(level.playerHasControl);
		Assert.Equal(TextManager.Translate("LevelUpTutorial2"), inv.levelUpTutorial.text);
		// Six Return presses go through the tutorial's steps and buy BMagicBeam. This costs one
		// point and unlocks "magicbeam", and the focus lands on the neutral2 slot.
		for (int i = 0; i < 6; i++)
			Press(KeyCode.Return);
		Assert.Equal(1, p.FindSphere(ImproveSkill.BMagicBeam).nivel);
		Assert.Equal(3, p.spherePoints);
		Assert.Equal(new[] { "magicbeam" }, p.GetUnlockedSkills(true));
		Assert.Equal(inv.neutral2.gameObject, UICamera.hoveredObject);
		Pick(inv.neutral2, "magicbeam");
		// neutral2 is skill slot 1 of the Bearer. Three more Returns end the tutorial and show the
		// sphere buttons.
		Assert.Equal("magicbeam", p.getSkill(1, true));
		Frames(1);
		for (int i = 0; i < 3; i++)
			Press(KeyCode.Return);
		Assert.Equal(0, level.tutorial);
		Assert.True(inv.sphereButtons.activeSelf);
	}
}

public class ItemConsumableRuleTests : ItemTest
{
	[Fact]
	public void ConsumableEffectsApplyOnceAndNotAtZero()
	{
		PersistentData p = ItemScene.PData(setup: d => {
			d.Slot = 1;
			d.Switchs.Active(E_PSwitchs.ENTER_THE_ARCANE);
			d.allGear[4] = new Gear { id = 4, name = "Tome", gearType = GearType.Consumable, onConsumeExp = 1000 };
			d.allGear[5] = new Gear { id = 5, name = "Purse", gearType = GearType.Consumable, onConsumeSouls = 250, destroyedOnConsume = false };
			d.allGear[6] = new Gear { id = 6, name = "Rage", gearType = GearType.Consumable, buffs = new[] { new Buffs { buffType = BuffType.PhysicalDamage } } };
			d.allGear[7] = new Gear { id = 7, name = "Oblivion", gearType = GearType.Consumable, resetSkills = true };
			LvlImprove dodge = d.SphereTable[(int)ImproveSkill.BDodge];
			dodge.player = PlayerNames.Bearer;
			dodge.dependeDe = new[] { ImproveSkill.None };
			dodge.linkDependencia = new[] { ImproveLink.VIDA };
			dodge.Reset();
		});
		ItemScene.Level();
		TextManager texts = TextManager.FindTextManager();
		// 500 experience plus the Tome's 1000 makes 1500 and reaches level 2. Its banner shows
		// "+1000".
		p.Exp(500);
		foreach (int id in new[] { 4, 5, 6, 7 })
			p.AddToInventory(id);
		p.FindSphere(ImproveSkill.BDodge).SetState(1);
		p.FindSphere(ImproveSkill.BDodge).Activar();
		p.setSkill("beam3", 0, true);

		p.UseConsumable(p.allGear[4]);
		Assert.Equal(2, p.GetPlayerLevel());
		Assert.True(texts.levelUp.activeSelf);
		Assert.Equal("+1000 " + TextManager.Translate("Exp"), texts.exp.text);
		// The Purse is not destroyed on use, so two uses add 2 × 250 = 500 coins.
		p.UseConsumable(p.allGear[5]);
		p.UseConsumable(p.allGear[5]);
		Assert.Equal(500, p.coins);
		p.UseConsumable(p.allGear[6]);
		Assert.Equal(1.5f, p.PDamage(true), 4);
		Assert.Equal(20500f, p.GetHealth(PlayerNames.Bearer));
		// Oblivion resets the spheres and skills. BDodge returns to level 0, its VIDA bonus of 500
		// goes, the points are returned, and skill slot 0 is emptied.
		p.UseConsumable(p.allGear[7]);
		Assert.Equal(0, p.FindSphere(ImproveSkill.BDodge).nivel);
		Assert.Equal(20000f, p.GetHealth(PlayerNames.Bearer));
		Assert.Equal(4, p.spherePoints);
		Assert.Equal(string.Empty, p.getSkill(0, true));
		// Only the Purse is left, because every other consumable was used up.
		Assert.Equal(new[] { 5 }, p.CheckInventory());

		// The Tome is no longer held, so using it again leaves the total experience at 1500.
		p.UseConsumable(p.allGear[4]);
		Assert.Equal(1500f, p.totalExp);
	}

	[Fact]
	public void APotionHealsInTicksAndRunsOutOfCharges()
	{
		PersistentData p = ItemScene.PData();
		LevelEnemies level = ItemScene.Level();
		PlayerAttributes bearer = level.PlayerGObj.GetComponent<PlayerAttributes>();
		// The potion holds 1000 per tick, 3 ticks and one charge.
		Potion potion = ItemScene.Build<Potion>("Potion", x => { x.vida = 1000; x.numVeces = 3; x.currPociones = 1; });
		bearer.Health = 10000;
		Assert.True(potion.UsePotion());
		bearer.usePotion(potion);
		// The first tick heals at once. The remaining two follow within 1.1 seconds, reaching
		// 13000, after which the single charge is gone.
		Assert.Equal(11000f, bearer.Health, 0);
		Seconds(1.1f);
		Assert.Equal(13000f, bearer.Health, 0);
		Assert.False(potion.UsePotion());
		Assert.Equal(0, potion.currPociones);
	}
}

public class ItemShopRuleTests : ItemTest
{
	[Theory]
	[InlineData(-1, 0, -1, false, 0, true)]
	[InlineData(0, 0, -1, false, 0, false)]
	[InlineData(2, 0, 1, false, 0, true)]
	[InlineData(2, 0, 2, false, 0, false)]
	[InlineData(2, 0, -1, true, 0, false)]
	[InlineData(0, 3, 2, true, 0, true)]
	[InlineData(-1, 0, -1, false, 99, false)]
	public void AnItemCanBeBoughtOnlyWithinItsLimits(int max, int maxDlc, int bought, bool dlc, int owned, bool buyable)
	{
		PersistentData p = ItemScene.PData();
		p.IsDlc = dlc;
		Gear ring = p.allGear[2];
		ring.maxBuyableItems = max;
		ring.maxBuyableItemsDlc = maxDlc;
		ring.amount = owned;
		// Only a non-negative bought count ties the ring to BUY_LOST_MEMORY and stores the count
		// there.
		if (bought >= 0)
		{
			ring.limitedAmountBySwitch = E_PSwitchs.BUY_LOST_MEMORY;
			p.Switchs.SetValue(E_PSwitchs.BUY_LOST_MEMORY, bought);
		}
		Assert.Equal(buyable, ring.CanBuyMore() && ring.CanHaveMore());
	}
}

public class ItemMapRuleTests : ItemTest
{
	[Fact]
	public void AnUnlockerAlreadyPassedIsRemovedAndAStartUnlockerFiresAtOnce()
	{
		// MAP_ZONAINICIAL already holds 2 before the level builds.
		PersistentData p = ItemScene.PData(setup: d => d.Switchs.SetValue(E_PSwitchs.MAP_ZONAINICIAL, 2));
		ItemScene.Level();
		GameObject first = new GameObject("Part1"), second = new GameObject("Part2");
		first.SetActive(false);
		second.SetActive(false);
		// The switch already equals mapState 2, so this unlocker is removed without showing its
		// map part.
		MapUnlocker passed = ItemScene.Build<MapUnlocker>("Passed", m => {
			m.mapSwitch = E_PSwitchs.MAP_ZONAINICIAL;
			m.mapState = 2;
			m.activateMinimapPart = first;
		});
		MapUnlocker atStart = ItemScene.Build<MapUnlocker>("At start", m => {
			m.triggerMode = TriggerMode.Start;
			m.mapSwitch = E_PSwitchs.MAP_ZONAINICIAL + 1;
			m.activateMinimapPart = second;
			// The start unlocker fires at once and sets its switch to 1. Its component is
			// destroyed (atStart == null), but destroyGameObjectOnTrigger false keeps its object,
			// which the test holds in keeper.
			m.destroyGameObjectOnTrigger = false;
		});
		GameObject keeper = atStart.gameObject;
		Frames(2);
		Assert.True(passed == null && !first.activeSelf);
		Assert.Equal(2, p.Switchs.GetValue(E_PSwitchs.MAP_ZONAINICIAL));
		Assert.True(atStart == null && keeper != null && second.activeSelf);
		Assert.Equal(1, p.Switchs.GetValue(E_PSwitchs.MAP_ZONAINICIAL + 1));
	}
}
