/*
 * Spawns one sub-wave's enemies from the shared enemy pool, one slot at a time after each slot's
 * delay, configures them from parallel per-slot arrays, and registers them with LevelEnemies.
 * SpawnPointEnemy runs StartSpawn as a coroutine and then WaitForFinal, which ends only after
 * CheckCompleted finds every tracked enemy null or done. Respawn replaces a tracked enemy, and
 * SummonEnemy adds extras that completion also waits for. SetUncompleted resets both flags before
 * a rerun.
 */
using UnityEngine;
using System.Collections;
using PathologicalGames;


[System.Serializable]
public class SpawnPointSubWave
{
	public RestZone restZone;
	/// <summary>
	/// These arrays share one index per enemy slot, and arrIndexEnemies sets the count.
	/// arrTimeEnemies is read without a length check, so it must be at least as long. The optional
	/// arrays may be shorter, and their missing slots keep the enemy's defaults.
	/// </summary>
	public float[] arrTimeEnemies = new float[0];
	public int[] arrIndexEnemies = new int[0];
	public int[] arrIndexLvl = new int[0];
	public int[] arrIndexIA = new int[0];
	public float[] arrIndexHP = new float[0];
	public bool[] arrIndexSpeedSpawn = new bool[0];
	public bool[] arrIndexBoss = new bool[0];
	public bool[] arrIndexTarget = new bool[0];
	public bool markEnemiesAsBoss = false;
	public int activeWhen = -1;
	private bool bCompletada = false;
	private bool spawned = false;
	private EnemyAttributes[]arrEnemyAttributes;
	/// <summary>
	/// Number of tracked enemies that must be done before completion; it starts at the slot count
	/// and grows with each SummonEnemy.
	/// </summary>
	private int iTotalEnemies;
	
	private SpawnPointEnemy spawnParent;
	
	public EnemiesWave GetWave
	{
		get { return spawnParent != null ? spawnParent.GetWave : null; }
	}
	
	public int Count
	{
		get { return arrIndexEnemies.Length; }
	}
	
	public IEnumerator StartSpawn( SpawnPointEnemy parent )
	{
		spawnParent = parent;
		iTotalEnemies = arrIndexEnemies.Length;
		arrEnemyAttributes = new EnemyAttributes[iTotalEnemies];
		bool IsNewGamePlus = PersistentData.FindPersistenData().IsNewGamePlus;
		for( int i = 0; i < arrIndexEnemies.Length; i ++ )
		{
			// Speed-spawn slots wait at most their delay and stop early once the wave has no
			// enemies alive; other slots always wait the full delay. Delays run one after another,
			// so delays of 2 and 3 spawn at 2s and 5s.
			if( arrIndexSpeedSpawn != null && arrIndexSpeedSpawn.Length > i &&  arrIndexSpeedSpawn[i] )
			{
				float startAt = Time.time;
		
				while( Time.time < startAt + arrTimeEnemies[i] && AliveEnemies() )
					yield return 0;
			}
			else
				yield return new WaitForSeconds(arrTimeEnemies[i]);
		
			Transform enemyPrefab = SpawnPointEnemy.EnemyPool._perPrefabPoolOptions[arrIndexEnemies[i]].prefab;
			GameObject enemyInstance = SpawnPointEnemy.EnemyPool.Spawn(enemyPrefab, parent.transform.position, parent.transform.rotation).gameObject;

			if( arrIndexIA.Length > i && arrIndexIA[i] > -1 )
				enemyInstance.GetComponent<IA>().SetSecondaryIA(arrIndexIA[i]);

			arrEnemyAttributes[i] = enemyInstance.GetComponent<EnemyAttributes>();
			if( arrIndexBoss != null && arrIndexBoss.Length > i && arrIndexBoss[i] )
				arrEnemyAttributes[i].isBoss = true;
			
			if( arrIndexTarget != null && arrIndexTarget.Length > i && arrIndexTarget[i] )
				arrEnemyAttributes[i].targetOnSpawn = true;
		
			if( arrIndexHP.Length > i && arrIndexHP[i] > 0 )
				arrEnemyAttributes[i].SetMaxHP( arrIndexHP[i] );
			
			// Level and HP are applied only when above zero; in New Game Plus a slot level of 5
			// becomes 8.
			if( arrIndexLvl.Length > i && arrIndexLvl[i] > 0 )
				arrEnemyAttributes[i].nivel = arrIndexLvl[i] + (IsNewGamePlus ? 3 : 0);

			// Wave-wide flags are applied after the per-slot ones, so they can turn boss and
			// target on but never off.
			if( (GetWave != null && GetWave.markEnemiesAsBoss) || markEnemiesAsBoss )
				arrEnemyAttributes[i].isBoss = true;

			if( GetWave != null && GetWave.autoTargetOnSpawn )
				arrEnemyAttributes[i].targetOnSpawn = true;

			SpawnPointEnemy.LevelEnemies.AddEnemy( enemyInstance, this );
		}
		
		// Set only after every slot has spawned, so CheckCompleted cannot finish the sub-wave
		// while enemies are still pending.
		spawned = true;
	}
	
	public static GameObject SpawnEnemyFromPool( int enemyIndex, Vector3 atPos, Quaternion atRot )
	{
		SpawnPool pool = PoolManager.Pools["Enemy"];
		
		return pool.Spawn(pool._perPrefabPoolOptions[enemyIndex].prefab, atPos, atRot).gameObject;
	}
	
	private bool AliveEnemies()
	{
		return GetWave == null || GetWave.AliveEnemies();
	}
	
	public EnemyAnimationController[] GetAllEnemies()
	{
		EnemyAnimationController[] lresult = new EnemyAnimationController[arrIndexEnemies.Length];
		// Reads prefabs from the LevelAttributes resource rather than the running pool, so it
		// returns prefab components, not live instances, and works before anything spawns.
		SpawnPool pool = Resources.Load<GameObject>("Prefabs/LevelAttributes").transform.Find("Pooling/Pool_Enemy").GetComponent<SpawnPool>();
		
		for( int i = 0; i < arrIndexEnemies.Length; i ++ )
			lresult[i] = pool._perPrefabPoolOptions[arrIndexEnemies[i]].prefab.GetComponent<EnemyAnimationController>();
		
		return lresult;
	}
	
	public void SetUncompleted()
	{
		bCompletada = false;
		spawned = false;
	}
		
	public bool IsWaveCompleted()
	{
		return bCompletada;
	}
	
	public IEnumerator WaitForFinal()
	{
		while( !bCompletada )
			yield return 0;
	}
	
	public bool CheckCompleted()
	{
		// Completion is sticky, and an allocated but empty tracking array counts as done at once.
		if( bCompletada || ( arrEnemyAttributes != null && arrEnemyAttributes.Length == 0 ) )
		{
			bCompletada = true;
			return true;
		}
		
		if( !spawned )
			return false;
		
		int iDonezo = 0;
		
		// A destroyed (null) enemy counts as done; with 3 slots and one summon, iTotalEnemies is
		// 4, so all four must be null or IsDonezo.
		foreach( EnemyAttributes curr in arrEnemyAttributes )
			if( curr == null || curr.IsDonezo )
			{
				iDonezo ++;
				if( iDonezo == iTotalEnemies )
				{
					bCompletada = true;
					return true;
				}
			}
		
		return false;
	}
	
	public void Respawn( EnemyAttributes currEnemy )
	{
		// Acts only with a rest zone. The slot holding currEnemy gets a fresh instance of its
		// prefab there, with the slot's own settings but without the wave-wide boss or target
		// flags. The new instance then replaces the old one for completion checks.
		if( restZone != null )
		{
			bool IsNewGamePlus = PersistentData.FindPersistenData().IsNewGamePlus;
			for( int i = 0; i < arrEnemyAttributes.Length; i ++ )
				if( arrEnemyAttributes[i] == currEnemy )
				{
					Transform enemyPrefab = SpawnPointEnemy.EnemyPool._perPrefabPoolOptions[arrIndexEnemies[i]].prefab;
					GameObject enemyInstance = SpawnPointEnemy.EnemyPool.Spawn(enemyPrefab, restZone.transform.position, restZone.transform.rotation).gameObject;
					
					if( arrIndexIA.Length > i && arrIndexIA[i] > -1 )
						enemyInstance.GetComponent<IA>().SetSecondaryIA(arrIndexIA[i]);
					
					arrEnemyAttributes[i] = enemyInstance.GetComponent<EnemyAttributes>();
					if( arrIndexBoss != null && arrIndexBoss.Length > i && arrIndexBoss[i] )
						arrEnemyAttributes[i].isBoss = true;
					
					if( arrIndexTarget != null && arrIndexTarget.Length > i && arrIndexTarget[i] )
						arrEnemyAttributes[i].targetOnSpawn = true;
					
					if( arrIndexHP.Length > i && arrIndexHP[i] > 0 )
						arrEnemyAttributes[i].SetMaxHP( arrIndexHP[i] );
					
					if( arrIndexLvl.Length > i && arrIndexLvl[i] > 0 )
						arrEnemyAttributes[i].nivel = arrIndexLvl[i] + (IsNewGamePlus ? 3 : 0);
						
					SpawnPointEnemy.LevelEnemies.AddEnemy( enemyInstance, this );
				}
		}
	}
	
	public void AddEnemy( int iType, float fTime )
	{
		int iTotal = arrIndexEnemies != null ? arrIndexEnemies.Length : 0;

		Debug.Log("Añadiendo enemigo con indice: " + iTotal);
		
		System.Array.Resize<int>( ref arrIndexEnemies, iTotal + 1 );
		System.Array.Resize<float>( ref arrTimeEnemies, iTotal + 1 );
		System.Array.Resize<float>( ref arrIndexHP, iTotal + 1 );
		System.Array.Resize<int>( ref arrIndexLvl, iTotal + 1 );
		// New IA entries are filled with -1, which spawning treats as no secondary IA; new HP and
		// level entries stay 0 and so are not applied.
		int IAlen = arrIndexIA != null ? arrIndexIA.Length : 0;
		System.Array.Resize<int>( ref arrIndexIA, iTotal + 1);
		for(int i = IAlen; i < arrIndexIA.Length ; i++)
		{
			arrIndexIA[i]=-1;
		}
		
		arrIndexEnemies[iTotal] = iType;
		arrTimeEnemies[iTotal] = fTime;
	}
	
	public void SummonEnemy( EnemyAttributes enemyAttr )
	{
		iTotalEnemies ++;
		System.Array.Resize<EnemyAttributes>( ref arrEnemyAttributes, iTotalEnemies );
		arrEnemyAttributes[iTotalEnemies - 1] = enemyAttr;
	}
	
	public void DeleteLastEnemy()
	{
		if( arrTimeEnemies.Length > 0 )
		{
			int iTotal = arrIndexEnemies != null ? arrIndexEnemies.Length - 1 : 0;
			
			System.Array.Resize<float>( ref arrTimeEnemies, iTotal );
			System.Array.Resize<int>( ref arrIndexEnemies, iTotal );
			int IAlen = arrIndexIA != null ? arrIndexIA.Length : 0;
			System.Array.Resize<int>( ref arrIndexIA, iTotal );
			for(int i = IAlen; i < arrIndexIA.Length ; i++)
			{
				arrIndexIA[i]=-1;
			}
			System.Array.Resize<float>( ref arrIndexHP, iTotal );
			System.Array.Resize<int>( ref arrIndexLvl, iTotal );
		}
	}
}
