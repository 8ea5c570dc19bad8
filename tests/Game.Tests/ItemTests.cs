/*
 * Tests of the item jobs: pickups, level up and the skill spheres, inventory and equipment, the
 * shop, memories and maps. ItemScene builds what a level scene holds for them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>What a level scene holds for the item jobs, built as the scene and its prefabs would hold it.</summary>
public static class ItemScene
{
	/// <summary>Gives every empty inspector field of a script what the scene gives it: empty arrays and lists, an instance of a
	/// serialisable class, a clip, and for each object or widget field an object of its own two levels under the script's.</summary>
	public static T Wire<T>(T c, params string[] skip) where T : Component
	{
		for (Type k = c.GetType(); k != typeof(MonoBehaviour); k = k.BaseType)
			foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Type t = f.FieldType;
				if (f.GetValue(c) != null || skip.Contains(f.Name) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)))
					continue;
				if (t.IsArray)
					f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) || t == typeof(AudioClip) || t.IsDefined(typeof(SerializableAttribute)) && t.Assembly == typeof(PersistentData).Assembly && !t.IsEnum)
					f.SetValue(c, Activator.CreateInstance(t, true));
				else if (t == typeof(string))
					f.SetValue(c, string.Empty);
				else if (t == typeof(GameObject))
					f.SetValue(c, Child(c.transform, f.Name).gameObject);
				else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Transform) && t.Assembly == typeof(UICamera).Assembly)
					f.SetValue(c, Child(Child(Child(c.transform, f.Name + " panel"), f.Name + " parent"), f.Name).gameObject.AddComponent(t));
			}
		return c;
	}

	public static Transform Child(Transform parent, string name, params Type[] components)
	{
		GameObject go = new GameObject(name, components);
		go.transform.parent = parent;
		return go.transform;
	}

	/// <summary>Adds a script to an inactive object, wires it and lets setup set its fields.</summary>
	public static T Place<T>(string name, Action<T> setup = null, params string[] skip) where T : Component
	{
		GameObject go = new GameObject(name);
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
		c.gameObject.SetActive(true);
		return c;
	}

	/// <summary>A pickup with its trigger where the player stands.</summary>
	public static T Pickup<T>(Action<T> setup) where T : Component
	{
		return Build<T>(typeof(T).Name, c => {
			c.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			c.transform.position = LevelEnemies.Instance.PlayerGObj.transform.position;
			setup(c);
		});
	}

	public static int Achievement(PersistentData p, Achievements a)
	{
		return int.Parse(p.Switchs.AchievementsForSave().Split('x')[(int)a]);
	}

	public static readonly string[] KeyNames = { "inventory", "map", "up", "down", "left", "right", "use1", "use2", "use3", "transformation" };
	public static readonly KeyCode[] Keys = { KeyCode.I, KeyCode.M, KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Q };

	/// <summary>The persistent data object with a gear table of `gear` entries (id = index) and a sphere table with one
	/// entry per skill up to TOTAL (index = skill), as the inspector holds them.</summary>
	public static PersistentData PData(int gear = 100, Action<PersistentData> setup = null)
	{
		return Build<PersistentData>("PersistentData", p => {
			p.allGear = Enumerable.Range(0, gear).Select(i => new Gear { id = i, name = "Gear" + i, gearType = GearType.Other }).ToArray();
			p.allGear[0] = new Gear { id = 0, name = "Sword", gearType = GearType.Weapon, physicDamage = 1.2f, coste = 300 };
			p.allGear[1] = new Gear { id = 1, name = "Axe", gearType = GearType.Weapon, magicDamage = 1.3f, coste = 500 };
			p.allGear[2] = new Gear { id = 2, name = "Ring", gearType = GearType.Artifact, resFisica = true, coste = 200 };
			p.allGear[3] = new Gear { id = 3, name = "Potion", gearType = GearType.Consumable, onConsumeHP = 3000, maxAmount = 3, coste = 100 };
			p.SphereTable = Enumerable.Range(0, (int)ImproveSkill.TOTAL).Select(i => new LvlImprove { skill = (ImproveSkill)i, desc = new string[0], lvlReq = new int[0] }).ToArray();
			foreach (LvlImprove s in p.SphereTable)
				s.Reset();
			p.keysInfo = KeyNames.Select((n, i) => new KeyCommand { name = n, primaryKey = Keys[i] }).ToArray();
			if (setup != null)
				setup(p);
		});
	}

	/// <summary>A player prefab as Resources holds it: the controller scripts and the light the level turns on.</summary>
	static void PlayerPrefab(string name, bool bearer)
	{
		GameObject prefab = Resources.Load<GameObject>("PrefabPlayers/" + name);
		prefab.tag = "Player";
		prefab.AddComponent<CharacterController>();
		prefab.AddComponent<AudioSource>();
		prefab.AddComponent<Animator>();
		Wire(prefab.AddComponent<PlayerAttributes>()).isTheBearer = bearer;
		Wire(prefab.AddComponent<PlayerAnimationController>());
		Wire(prefab.AddComponent<PlayerBehaviour>());
		Child(prefab.transform, "ClosedZone Light", typeof(Light));
	}

	/// <summary>A level: LevelEnemies, which spawns both characters, the camera, the HUD managers and the music. The level
	/// object is placed first, as the scene holds it, so the others find it in their Awake before its own Awake runs.</summary>
	public static LevelEnemies Level(Action<LevelEnemies> setup = null)
	{
		GameObject level = new GameObject("Level");
		level.SetActive(false);
		LevelEnemies.Instance = Wire(level.AddComponent<LevelEnemies>(), "specialBearerGob", "specialErgoGob");
		if (setup != null)
			setup(LevelEnemies.Instance);
		GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(AudioListener));
		cam.tag = "MainCamera";
		Wire(cam.AddComponent<MouseCamera>(), "target", "soldier");
		Build<MusicHandler>("Music", m => m.gameObject.AddComponent<AudioSource>());
		Build<BarManager>("Bars", b => {
			b.comboTiers = new int[] { 0 };
			b.comboDecreaseSpeed = b.comboMults = new float[] { 1f };
			b.comboLevels = new string[] { "Combo" };
		});
		Build<TextManager>("Texts", t => {
			t.souls.text = "0";
			t.memoryReader = Place<MemoryReader>("Reader", r => r.transform.parent = Child(t.transform, "Narration"));
			t.memoryReader.transform.parent.gameObject.SetActive(false);
		});
		PlayerPrefab("bearer prefab", true);
		PlayerPrefab("ergo prefab", false);
		level.SetActive(true);
		return LevelEnemies.Instance;
	}
}

public class ItemPickupTests : GameTest
{
	[Fact]
	public void PickupsChangeInventoryCoinsAndSwitchesOnceAndAreGoneOnLoad()
	{
		PersistentData p = ItemScene.PData(setup: d => d.Slot = 1);
		LevelEnemies level = ItemScene.Level();
		DropPickup drop = ItemScene.Pickup<DropPickup>(d => { d.itemCode = 3; d.itemSwitch = E_PSwitchs.ITEM005; });
		GoldPickup gold = ItemScene.Pickup<GoldPickup>(g => { g.soulAmount = 500; g.itemSwitch = E_PSwitchs.ITEM006; });
		FlamePickup flame = ItemScene.Pickup<FlamePickup>(f => f.gameObject.AddComponent<ParticleSystem>());
		Frames(2);
		Transform player = level.PlayerGObj.transform;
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
		Assert.True(drop == null && gold == null && flame != null);
		Assert.Equal("500", TextManager.FindTextManager().souls.text);

		p.SaveGame();
		Restart();
		p = ItemScene.PData();
		level = ItemScene.Level();
		p.LoadGame(1, false);
		drop = ItemScene.Pickup<DropPickup>(d => { d.itemCode = 3; d.itemSwitch = E_PSwitchs.ITEM005; d.transform.position += Vector3.right * 10; });
		gold = ItemScene.Pickup<GoldPickup>(g => { g.soulAmount = 500; g.itemSwitch = E_PSwitchs.ITEM006; g.transform.position += Vector3.right * 10; });
		Frames(1);
		Assert.True(drop == null && gold == null);
		Assert.Equal(1, p.allGear[3].amount);
		Assert.Equal(500, p.coins);
	}
}
