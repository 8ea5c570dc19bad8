/*
 * Runs the sub-waves of one spawn point in order: each sub-wave, once its parent EnemiesWave
 * allows it, spawns and must complete before the next starts, and the parent is told when all are
 * done. Start caches the shared enemy pool and LevelEnemies in static fields and gives sub-waves
 * without a rest zone this point's one. Completion comes from CheckFinished, whose CheckCompleted
 * calls are what let each sub-wave's WaitForFinal return.
 */
using UnityEngine;
using System.Collections;
using PathologicalGames;

public class SpawnPointEnemy : MonoBehaviour
{
	public SpawnPointSubWave[] arrSubWaves;
	public RestZone restZone;
	public bool allowsTeleport = true;
	
	protected EnemiesWave enemiesWaveParent;
	/// <summary>
	/// Static, so the cache is shared by every spawn point and sub-wave; the properties below fill
	/// it lazily if used before any Start.
	/// </summary>
	private static SpawnPool enemiesPool;
	private static LevelEnemies levelEnemies = null;
	
	private int currentWave = -1;
	public int finishedAtWave = -1;
	
	public EnemiesWave GetWave
	{
		get { return enemiesWaveParent; }
	}

	public static LevelEnemies LevelEnemies
	{	get
		{
			if( levelEnemies == null )
				levelEnemies = global::LevelEnemies.GetLevelEnemies();
			
			return levelEnemies;
		}
	}

	public static SpawnPool EnemyPool
	{	get
		{
			if( enemiesPool == null )
		    	enemiesPool = PoolManager.Pools["Enemy"];
			
			return enemiesPool;
		}
	}

	void Start ()
	{
		enemiesPool = PoolManager.Pools["Enemy"];
		levelEnemies = global::LevelEnemies.GetLevelEnemies();
		// A parent without EnemiesWave leaves GetWave null, and StartSpawn then spawns nothing.
		enemiesWaveParent = transform.parent.GetComponent<EnemiesWave>();
		
		foreach( SpawnPointSubWave currWave in arrSubWaves )
			if( currWave.restZone == null )
				currWave.restZone = restZone;
	}
	
	public void InitSpawnEnemies()
	{
		StartCoroutine(StartSpawn());
	}
	
	public EnemyAnimationController[] GetAllEnemies()
	{
		EnemyAnimationController[] arrResult = new EnemyAnimationController[0];
		
		foreach( SpawnPointSubWave currSub in arrSubWaves )
			foreach( EnemyAnimationController curr in currSub.GetAllEnemies() )
			{
				System.Array.Resize<EnemyAnimationController>( ref arrResult, arrResult.Length + 1);
				arrResult[arrResult.Length - 1] = curr;
			}

		return arrResult;
	}
	
	protected IEnumerator StartSpawn()
	{
		if( GetWave != null )
		{
			while( GetWave.waitsForTutorial && GetWave.IsInTutorial )
				yield return 0;
			
			foreach( SpawnPointSubWave currWave in arrSubWaves )
				currWave.SetUncompleted();
				
			int iTotal = arrSubWaves.Length;
			for( int i = 0; i < iTotal; i ++ )
			{
				currentWave = i;
				SpawnPointSubWave subWave = arrSubWaves[i];

				bool canSpawn = false;

				// A sub-wave with activeWhen set polls allowSpawn every half second until the wave
				// allows it.
				if(subWave.activeWhen != -1) {
					while(!canSpawn) {
						canSpawn = GetWave.allowSpawn(this, subWave.activeWhen);
						if(!canSpawn) {
							yield return new WaitForSeconds(0.5f);
						}
					}
				}

				yield return StartCoroutine(subWave.StartSpawn(this));
				yield return StartCoroutine(subWave.WaitForFinal());
			}
			
			// finishedAtWave keeps the last sub-wave index, while GetCurrentWave reports 999 from
			// here on.
			finishedAtWave = currentWave;
			currentWave = 999;
			GetWave.EndEnemiesWave();
		}
	}
	
	public int GetCurrentWave()
	{
		return currentWave;
	}
	
	public SpawnPointSubWave GetRemainingWave()
	{
		// Returns the one unfinished sub-wave, or null when none or more than one remain.
		SpawnPointSubWave currWave = null;
		
		foreach( SpawnPointSubWave subWave in arrSubWaves )
			if( !subWave.IsWaveCompleted() )
				if( currWave != null )
					return null;
				else
					currWave = subWave;
		
		return currWave;
	}
	
	
	public bool CheckFinished()
	{
		bool lresult = true;

		// Every sub-wave is checked without stopping early, so each one's completion flag gets
		// updated.
		foreach( SpawnPointSubWave subWave in arrSubWaves )
			if( !subWave.CheckCompleted() )
				lresult = false;
		
		return lresult;
	}
	
	public void NewWave()
	{
		int iTotal = arrSubWaves != null ? arrSubWaves.Length : 0;
		
		System.Array.Resize<SpawnPointSubWave>( ref arrSubWaves, iTotal + 1 );
		arrSubWaves[iTotal] = new SpawnPointSubWave();
	}
	
	public void DeleteLast()
	{
		int iTotal = arrSubWaves.Length;

		if( iTotal > 0 )
			System.Array.Resize<SpawnPointSubWave>( ref arrSubWaves, iTotal - 1 );
	}
	
	public void OnDrawGizmosSelected()
	{
		Gizmos.DrawIcon(transform.position, "enemy");
	}
}
