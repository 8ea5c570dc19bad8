/* Small working replacement of PoolManager (PathologicalGames): PoolManager.Pools holds the
 * SpawnPools by name (a pool registers itself when it wakes; one asked for by a name that has
 * none is made then, on a new GameObject). SpawnPool.Spawn activates one of the pool's despawned
 * (inactive) instances of the prefab, or instantiates a new one, at the position and rotation
 * given, under the pool's transform; Despawn deactivates an instance so it can be reused. */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames {
	public static class PoolManager {
		public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
	}

	public class SpawnPoolsDict {
		readonly Dictionary<string, SpawnPool> mPools = new Dictionary<string, SpawnPool>();

		public SpawnPool this[string key] {
			get {
				SpawnPool pool;
				if (mPools.TryGetValue(key, out pool) && pool != null)
					return pool;
				return new GameObject(key + "Pool").AddComponent<SpawnPool>();
			}
		}

		internal void Add(SpawnPool pool) {
			mPools[pool.poolName] = pool;
		}

		internal void Remove(SpawnPool pool) {
			SpawnPool known;
			if (mPools.TryGetValue(pool.poolName, out known) && ReferenceEquals(known, pool))
				mPools.Remove(pool.poolName);
		}
	}

	[Serializable]
	public class PrefabPool {
		public Transform prefab;

		public PrefabPool() {
		}

		public PrefabPool(Transform prefab) {
			this.prefab = prefab;
		}
	}

	public class SpawnPool : MonoBehaviour {
		/// <summary>Name of the pool; when empty, the GameObject's name without "Pool".</summary>
		public string poolName = "";
		public List<PrefabPool> _perPrefabPoolOptions = new List<PrefabPool>();

		/// <summary>Every instance this pool made, with the prefab it came from.</summary>
		[NonSerialized] readonly Dictionary<Transform, Transform> instances = new Dictionary<Transform, Transform>();

		void Awake() {
			if (string.IsNullOrEmpty(poolName))
				poolName = name.Replace("Pool", "");
			PoolManager.Pools.Add(this);
		}

		void OnDestroy() {
			PoolManager.Pools.Remove(this);
		}

		public Transform Spawn(Transform prefab) {
			return Spawn(prefab, prefab.position, prefab.rotation);
		}

		public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot) {
			Transform inst = null;
			List<Transform> dead = new List<Transform>();
			foreach (KeyValuePair<Transform, Transform> kv in instances) {
				if (kv.Key == null)
					dead.Add(kv.Key);
				else if (inst == null && kv.Value == prefab && !kv.Key.gameObject.activeSelf)
					inst = kv.Key;
			}
			foreach (Transform t in dead)
				instances.Remove(t);
			if (inst == null) {
				inst = Instantiate(prefab, pos, rot);
				instances[inst] = prefab;
			}
			inst.parent = transform;
			inst.position = pos;
			inst.rotation = rot;
			inst.gameObject.SetActive(true);
			return inst;
		}

		public void Despawn(Transform instance) {
			if (instance != null && instances.ContainsKey(instance))
				instance.gameObject.SetActive(false);
		}
	}
}
