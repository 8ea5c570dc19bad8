/*
 * Runs one enemy wave. Entering the trigger, or a call to OnInsiderEnter, starts every child
 * SpawnPointEnemy and registers the wave with LevelEnemies; for a closed zone it also changes the
 * music, closes the zone and flags the player as inside. Each spawn point reports through
 * EndEnemiesWave, and once all have reported the zone reopens, camera and shadows are restored,
 * and the clear is saved under a position-based code. bStarted blocks restarts, and the static
 * pausingWave lets one wave hold off and later restore the others.
 */
using UnityEngine;
using System.Collections;

public class EnemiesWave : MonoBehaviour
{
    public GameObject GObjClosedZone;
    public PlayerInsider[] alternativeTriggers;
    /// <summary>
    /// When set, leaving an open zone after every spawn point has closed no longer resets the wave.
    /// </summary>
    public bool openZoneFinishes;

    public FollowCamera waveCamera;
    /// <summary>
    /// Start destroys a wave whose switch is already greater than switchValue, and a finished wave
    /// raises the switch up to switchValue.
    /// </summary>
    public E_PSwitchs waveSwitch = E_PSwitchs.PS_NULL;
    public int switchValue = 1;
    public EnemiesWave secondaryWave;
    /// <summary>
    /// True while the wave runs. It is also true once the wave is saved as cleared or a
    /// DestroyBySwitch wants it gone, and either way InitEnemiesWave refuses to start.
    /// </summary>
    public bool bStarted = false;
    public bool triggerAllowed = true;
    public bool destroysPreviousEnemiesOnStart;
    public bool pausesPreviousWaves;
    /// <summary>
    /// Once all spawn points close, the wave restarts instead of finishing; a primary wave clears
    /// this flag on secondaryWave when it finishes.
    /// </summary>
    public bool IsInfinite;
    public bool bMuteMusic = false;
    public bool changeMusic = true;
    public AudioClip alternativeMusic;
    public float alternativeMusicVolume = 1.0f;
    public AudioClip clipOleada;
    public bool fraseAlFinal;
    public bool slowAlFinal = true;
    public bool stopWaveOnDisable = false;
    public bool ignoreLights = false;
    public SelloDesaparece[] waveSeals;

    public LluviaManager lluvia;

    public GameObject[] waveGobs;
    public float preWait;
    /// <summary>
    /// Inverts the direction, so waveGobs are deactivated at start and activated again at the end.
    /// </summary>
    public bool revertGobActivation;

    public ParticleSystem[] waveEmitters;
    public bool revertEmitterActivation;

    public bool msgStartForceEnable;
    public GameObject msgTargetStart;

    public bool msgFinishForceEnable;
    public GameObject msgTarget;

    public bool markEnemiesAsBoss;
    public bool autoTargetOnSpawn;
    public bool waitsForTutorial;
    public float camDistance;
    public float camDistLerpDuration = 1.5f;
    /// <summary>
    /// Base camera distance saved when camDistance overrides it; 0 means there is nothing to
    /// restore.
    /// </summary>
    private float prevCamDist;

	public PlayerInsider playerInZone;
	
    /// <summary>
    /// The wave counts as finished when iClosedSpawnPoints reaches iTotalSpawnPoints, the number of
    /// child spawn points at start.
    /// </summary>
    protected int iTotalSpawnPoints;
    protected int iClosedSpawnPoints;
	protected LevelEnemies lvlEnemies;
	protected PersistentData pData;
    protected MouseCamera cam;
    /// <summary>
    /// Set whenever enemies are removed rather than defeated, so a later EndEnemiesWave neither
    /// saves the clear nor sends msgOnFinish.
    /// </summary>
    protected bool forcedExit = false;
    protected bool isInside = false;
    protected MusicHandler music;

    [Header("Performance")]
    public float combatShadowDistance = -1;

    public string msgOnStart = string.Empty;
    public string msgOnFinish = string.Empty;

    //WaveCode simplifica y evita comprobar una y otra vez.
    protected string waveCode = string.Empty;

    /// <summary>
    /// Looked up on every access, so it follows whichever object PlayerGObj currently is.
    /// </summary>
    protected PlayerAttributes playerAttributes { get { return lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>(); } }

    void OnTriggerEnter( Collider other )
    {
        if ( other.CompareTag( "Player" ) )
        {
            OnInsiderEnter();
        }
    }
    public void OnInsiderEnter()
    {
        isInside = true;
        forcedExit = false;
        InitEnemiesWave();
    }

    string GetWaveCode()
    {
        if ( string.IsNullOrEmpty( waveCode ) )
        {
            // Example: an object named Wave at (12.7, -0.3, 5) gets "Wave:12,-1,5", because
            // FloorToInt rounds negatives down. Two waves with the same name in the same unit cell
            // share a code.
            waveCode = name + ":" + Mathf.FloorToInt( transform.position.x ) + "," + Mathf.FloorToInt( transform.position.y ) + "," + Mathf.FloorToInt( transform.position.z );
        }
        return waveCode;
    }

    void Awake()
    {
        waveCode = name + ":" + Mathf.FloorToInt( transform.position.x ) + "," + Mathf.FloorToInt( transform.position.y ) + "," + Mathf.FloorToInt( transform.position.z );
        // Runs before Start, so a wave that its DestroyBySwitch components want gone is marked as
        // started and never triggers.
        CheckDestroyers();
    }

    void Start()
    {
        pData = PersistentData.FindPersistenData();
        if ( pData.Switchs.GreaterThan( waveSwitch, switchValue ) )
        {
            // Destroy takes effect at the end of the frame, so the rest of Start still runs for
            // this object.
            Destroy( gameObject );
        }

        lvlEnemies = LevelEnemies.GetLevelEnemies();
        // A wave already cleared in saved progress stays inert: triggers are refused and it counts
        // as started.
        if ( lvlEnemies.StartsCleared( GetWaveCode() ) )
        {
            triggerAllowed = false;
            bStarted = true;
        }

        cam = MouseCamera.GetMouseCamera();

        if ( GetComponent<AudioSource>() == null )
        {
            // clipOleada is played through this AudioSource, so one is added if the object lacks
            // it.
            gameObject.AddComponent( typeof( AudioSource ) );
        }

        music = MusicHandler.GetMusicHandler();
    }

    void CheckDestroyers()
    {
        DestroyBySwitch[] dbs = GetComponents<DestroyBySwitch>();
        foreach ( DestroyBySwitch db in dbs )
        {
            if ( db.WantsToBeDestroyed() )
            {
                bStarted = true;
            }
        }
    }

    public void ReactivateWaveIfSwitch()
    {
        DestroyBySwitch[] dbs = GetComponents<DestroyBySwitch>();
        foreach ( DestroyBySwitch db in dbs )
        {
            db.ReactivateIfSwitch();
        }
        bStarted = false;
        CheckDestroyers();
    }

    public bool IsInTutorial { get { return lvlEnemies.tutorial != TutorialType.NO_TUTORIAL; } }

    void OnTriggerExit( Collider other )
    {
        // Only open zones, those without GObjClosedZone, reset on exit; a closed zone keeps the
        // wave running.
        if ( other.CompareTag( "Player" ) && GObjClosedZone == null )
        {
            if ( !openZoneFinishes || !IsFinished )
            {
                isInside = false;
                ResetWave();
            }
        }
    }

    void OnInsiderExit()
    {
        // Stays true, which allows the reset, only when the player is in none of the alternative
        // triggers; null entries are skipped.
        bool bMantain = true;
        foreach ( PlayerInsider pI in alternativeTriggers )
        {
            if ( pI != null && pI.IsInside() )
            {
                bMantain = false;
                break;
            }
        }
        if ( bMantain && GObjClosedZone == null )
        {
            if ( !openZoneFinishes || !IsFinished )
            {
                isInside = false;
                ResetWave();
            }
        }
    }

    public void ResetWave()
    {
        // Removing the enemies first sets forcedExit and clears bStarted, so the wave can trigger
        // again and nothing from this run is saved.
        RemoveEnemies();
        RemoveThisWave();
    }

    void RemoveEnemies()
    {
        forcedExit = true;
        if ( transform != null )
        {
            SpawnPointEnemy[] ins = transform.GetComponentsInChildren<SpawnPointEnemy>();
            foreach ( SpawnPointEnemy spe in ins )
            {
                if ( spe != null )
                {
                    // Stopping the spawn coroutines first keeps them from adding enemies after
                    // DestroyAllEnemies has run.
                    spe.StopAllCoroutines();
                }
            }
        }

        if ( SpawnPointEnemy.LevelEnemies != null )
        {
            SpawnPointEnemy.LevelEnemies.DestroyAllEnemies( this );
        }
        bStarted = false;
    }

    void PurgeEnemies()
    {
        SpawnPointEnemy.LevelEnemies.PurgeEnemiesInstantly();
    }

    void RemoveThisWave()
    {
        if ( SpawnPointEnemy.LevelEnemies != null )
        {
            SpawnPointEnemy.LevelEnemies.RemoveWave( this );
        }

        // Restores the camera only if InitEnemiesWave changed it, then zeroes prevCamDist so that
        // a second call does nothing.
        if ( prevCamDist > 0.0f )
        {
            if ( cam != null )
            {
                cam.DistanceCamIn( prevCamDist, camDistLerpDuration );
            }
            prevCamDist = 0.0f;
        }

        if ( pausesPreviousWaves && SpawnPointEnemy.LevelEnemies != null )
        {
            SpawnPointEnemy.LevelEnemies.RestoreWaves();
        }
    }

    public void RestartWave()
    {
        ResetWave();
        // ResetWave leaves forcedExit true; clearing it allows this run's clear to be saved.
        forcedExit = false;
        InitEnemiesWave();
    }

    public void EnableWave()
    {
        triggerAllowed = true;
    }

    public void DisableWave()
    {
        triggerAllowed = false;
        // A running wave is torn down, while a wave that has not started is only blocked from
        // triggering.
        if ( bStarted )
        {
            ResetWave();
        }
    }

    /// <summary>
    /// Collects one enemy per distinct name across all child spawn points, in first-seen order;
    /// names A, B, A, C give A, B, C. anyDifferent is true when the name is already present.
    /// </summary>
    public EnemyAnimationController[] GetDifferentEnemies()
    {
        EnemyAnimationController[] differentEnemies = new EnemyAnimationController[0];
        SpawnPointEnemy[] ins = transform.GetComponentsInChildren<SpawnPointEnemy>();
        foreach ( SpawnPointEnemy spe in ins )
        {
            EnemyAnimationController[] allEnemies = spe.GetAllEnemies();
            foreach ( EnemyAnimationController eac in allEnemies )
            {
                bool anyDifferent = false;
                foreach ( EnemyAnimationController dEac in differentEnemies )
                {
                    if ( eac.name == dEac.name )
                    {
                        anyDifferent = true;
                        break;
                    }
                }
                if ( !anyDifferent )
                {
                    System.Array.Resize( ref differentEnemies, differentEnemies.Length + 1 );
                    differentEnemies[differentEnemies.Length - 1] = eac;
                }
            }
        }

        return differentEnemies;
    }

    /// <summary>
    /// Started by name so that EndEnemiesWave can stop it with StopCoroutine(string). If the wave
    /// ends during preWait, the objects are never switched.
    /// </summary>
    IEnumerator InitWaveGobs()
    {
        if ( preWait > 0 )
        {
            yield return new WaitForSeconds( preWait );
        }

        if ( waveGobs != null )
        {
            foreach ( GameObject go in waveGobs )
            {
                go.SetActive( !revertGobActivation );
            }
        }
    }

    /// <summary>
    /// Shared by all waves. While it holds another wave, InitEnemiesWave on this one returns
    /// immediately.
    /// </summary>
    public static EnemiesWave pausingWave = null;
    public void InitEnemiesWave()
    {
        // Refuses the start when the wave is already running, is disabled, or another wave holds
        // the pause.
        if ( bStarted || !triggerAllowed || ( pausingWave != null && pausingWave != this ) )
        {
            return;
        }

        if ( destroysPreviousEnemiesOnStart )
        {
            SpawnPointEnemy.LevelEnemies.DestroyAllEnemies();
        }

        if ( !string.IsNullOrEmpty( msgOnStart ) && msgTargetStart != null )
        {
            if ( msgStartForceEnable && !msgTargetStart.activeSelf )
            {
                msgTargetStart.SetActive( true );
            }
            msgTargetStart.SendMessage( msgOnStart );
        }

        if ( lluvia != null )
        {
            lluvia.LluviaOff();
        }

        if ( combatShadowDistance >= 0.0f )
        {
            lvlEnemies.alteredShadowDistance = combatShadowDistance;
            QualitySettings.shadowDistance = lvlEnemies.GetLevelShadowDistance;
        }

        StartCoroutine( "InitWaveGobs" );

        if ( waveEmitters != null )
        {
            foreach ( ParticleSystem ps in waveEmitters )
            {
                if ( ps != null )
                {
                    ps.enableEmission = !revertEmitterActivation;
                }
            }
        }

        if ( pausesPreviousWaves )
        {
            // PauseWave and RestoreWave skip the wave equal to pausingWave, so setting it before
            // PauseWaves exempts this wave.
            pausingWave = this;
            SpawnPointEnemy.LevelEnemies.PauseWaves();
        }

        if ( camDistance > 0.0f )
        {
            // Saved so that RemoveThisWave can lerp the camera back to it.
            prevCamDist = cam.GetBaseDistance();
            cam.DistanceCamIn( camDistance, camDistLerpDuration );
        }

        if ( secondaryWave != null )
        {
            // The secondary wave starts alongside this one, subject to its own guards.
            secondaryWave.InitEnemiesWave();
        }

        SpawnPointEnemy.LevelEnemies.AddWave( this );
        // Set before the spawn points start, so any nested InitEnemiesWave call during
        // InitSpawnEnemies hits the guard.
        bStarted = true;
        iClosedSpawnPoints = 0;
        // Counted afresh on each start. With no child spawn points the total is 0, and the first
        // EndEnemiesWave call finishes the wave.
        iTotalSpawnPoints = transform.GetComponentsInChildren( typeof( SpawnPointEnemy ) ).Length;
        Component[] ins = transform.GetComponentsInChildren( typeof( SpawnPointEnemy ) );
        foreach ( SpawnPointEnemy spe in ins )
        {
            spe.InitSpawnEnemies();
        }

        if ( GObjClosedZone != null )
        {
            if ( clipOleada != null )
            {
                GetComponent<AudioSource>().pitch = 1.0f;
                GetComponent<AudioSource>().PlayOneShot( clipOleada, 1.0f * GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes );
            }
            if ( changeMusic )
            {
                if ( alternativeMusic != null )
                {
                    music.SetMusic( alternativeMusic, alternativeMusicVolume );
                } else
                {
                    music.SetBattleTheme();
                }
            }
			playerAttributes.bIsInClosedArea = true;
			// The bool tells CloseZone whether to change the lights; it is false when ignoreLights
			// is set.
			GObjClosedZone.SendMessage( "CloseZone", !ignoreLights );
        }

        if ( waveCamera != null )
        {
            if ( !waveCamera.gameObject.activeSelf )
            {
                waveCamera.gameObject.SetActive( true );
            }
            waveCamera.ForceEnter();
        }
    }

    public void EndEnemiesWave()
    {
        // Each spawn point reports once. With 3 spawn points the third call reaches 3 >= 3 and
        // runs the finish.
        iClosedSpawnPoints++;
        if ( iClosedSpawnPoints >= iTotalSpawnPoints )
        {
            if ( IsInfinite )
            {
                // Clearing bStarted lets InitEnemiesWave pass its guard and restart every spawn
                // point with the counter at 0.
                bStarted = false;
                InitEnemiesWave();
                return;
            }
            if ( GObjClosedZone != null )
            {
                if ( changeMusic )
                {
                    music.SetMainTheme();
                }
				// The player is flagged as in a closed area while OpenZone runs and unflagged
				// after it.
				playerAttributes.bIsInClosedArea = true;
				GObjClosedZone.SendMessage( "OpenZone" );
				playerAttributes.bIsInClosedArea = false;
            }

            if ( waveCamera != null )
            {
                waveCamera.ForceExit();
            }

            RemoveThisWave();

            // Only a wave finished through play is saved as cleared and raises its switch;
            // removals set forcedExit.
            if ( !forcedExit )
            {
                lvlEnemies.ClearedWave( GetWaveCode() );
                pData.Switchs.IncreaseUpTo( waveSwitch, switchValue );
            }

            if ( !string.IsNullOrEmpty( msgOnFinish ) && msgTarget != null && !forcedExit )
            {
                if ( msgFinishForceEnable && !msgTarget.activeSelf )
                {
                    msgTarget.SetActive( true );
                }
                msgTarget.SendMessage( msgOnFinish );
            }

            if ( lluvia != null )
            {
                lluvia.LluviaOn();
            }

            if ( combatShadowDistance >= 0.0f )
            {
                lvlEnemies.alteredShadowDistance = 0.0f;
                QualitySettings.shadowDistance = lvlEnemies.GetLevelShadowDistance;
            }

            if ( secondaryWave != null )
            {
                // Keeps an infinite secondary wave from restarting once its primary wave is done.
                secondaryWave.IsInfinite = false;
            }
            // Cancels a pending preWait so the objects are not switched on after being reverted
            // here.
            StopCoroutine( "InitWaveGobs" );

            if ( waveGobs != null )
            {
                foreach ( GameObject go in waveGobs )
                {
                    go.SetActive( revertGobActivation );
                }
            }
            if ( waveEmitters != null )
            {
                foreach ( ParticleSystem ps in waveEmitters )
                {
                    ps.enableEmission = revertEmitterActivation;
                }
            }

            if ( waveSeals != null )
            {
                foreach ( SelloDesaparece sd in waveSeals )
                {
                    if ( sd != null )
                    {
                        sd.FadeOut();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Example: a started wave with 2 of 3 spawn points closed gives false.
    /// </summary>
    public bool IsFinished { get { return bStarted && iClosedSpawnPoints >= iTotalSpawnPoints; } }

    /// <summary>
    /// Decide whether enemies can spawn in SpawnPoint spe according to the subwave it is entering.
    /// </summary>
    /// <returns>true si el spawnPoint spe puede spawnear ya,
    /// false si está supeditado a otro que aún no ha llegado a su oleada.</returns>
    /// <param name="wave">Wave.</param>
    public bool allowSpawn(SpawnPointEnemy spe, int wave)
    {
        //Puede spawnear si está en su oleada o por encima
        var dependents = transform.GetComponentsInChildren(typeof(SpawnPointEnemy));
        int min = 999;
        int total = 0;
        foreach (SpawnPointEnemy child in dependents) {
			//No comprobamos los spawnPoints vacios
			if (child.arrSubWaves.Length > 0) {
				// A point before its first subwave (negative) is checked against subwave 0, and a
				// finished point (999) against the subwave it ended on. min still takes the raw
				// GetCurrentWave, so a negative value makes the result false.
				int realState = child.GetCurrentWave();

				//Los valores negativos se tratan como la primera subwave
				if (realState < 0) {
					realState = 0;
				}

				//Si el punto está finalizado usamos la subwave en la que terminó
				if (realState == 999) {
					realState = child.finishedAtWave;
				}

				//Desechamos los que ya están en su oleada correspondiente (o por encima)
				if (child != spe && child.arrSubWaves[realState].activeWhen < wave) {
					//Guardamos el punto menos avanzado
					if (child.GetCurrentWave() < min)
						min = child.GetCurrentWave();
				}

                total++;
            }
        }

        //Si ninguno está por debajo de nuestra subwave (wave)
		//el valor de min se queda en 999
        return (min >= wave);
    }

    /// <summary>
    /// Counts every child spawn point as closed and destroys its SpawnPointEnemy component.
    /// EndEnemiesWave then adds one more and finishes; forcedExit is unchanged, so the clear is
    /// saved unless enemies were removed earlier.
    /// </summary>
    public void InterruptEnemiesWave()
    {
        Debug.Log("Entramos en el interrupt");
        Component[] ins = transform.GetComponentsInChildren(typeof(SpawnPointEnemy));
        foreach (SpawnPointEnemy spe in ins)
        {
            iClosedSpawnPoints++;
            DestroyObject(spe);
        }
        EndEnemiesWave();
    }
    public void PauseWave()
    {
        // Removes this wave's enemies and marks the run as forced, unless this wave is the one
        // holding the pause.
        if ( pausingWave != this )
        {
            RemoveEnemies();
        }
    }

    public void RestoreWave()
    {
        // Unregisters the wave and starts it again if the player is still inside; RemoveEnemies
        // has already cleared bStarted.
        if ( pausingWave != this )
        {
            RemoveThisWave();
            if ( isInside )
            {
                InitEnemiesWave();
            }
        }
    }

    /// <summary>
    /// Comprueba si los spawnPoints en la oleada han acabado.
    /// </summary>
    /// <returns><c>true</c>, if finished was checked, <c>false</c> otherwise.</returns>
    public bool CheckFinished()
    {
        bool finished = true;
        Component[] spEnemies = transform.GetComponentsInChildren(typeof(SpawnPointEnemy));
        foreach (SpawnPointEnemy spe in spEnemies)
        {
            // Every spawn point's CheckFinished is called; a false result does not stop the loop.
            if (!spe.CheckFinished())
            {
                finished = false;
            }
        }
        return finished;
    }

    public void ActivateWaveGob()
    {
        gameObject.SetActive(true);
    }

    public void ForceActivateWaveGob()
    {
        gameObject.SetActive(true);
        // Also clears bStarted, so a wave that was marked as started can be triggered again.
        bStarted = false;
    }

	public bool PlayerInZone()
	{
		return (playerInZone != null && playerInZone.IsInside());
	}

	public bool AliveEnemies()
	{
		return lvlEnemies.AliveEnemies(this);
	}

    public float specialWait = 0.5f;
    public void StartInSeconds()
    {
        StartCoroutine( "StartIn" );
    }

    IEnumerator StartIn()
    {
		
        yield return new WaitForSeconds( specialWait );
        InitEnemiesWave();
    }
    public void StartAfterCutscenes()
    {
        StartCoroutine( "StartAfterCut" );
    }
    IEnumerator StartAfterCut()
    {
        yield return new WaitForSeconds( specialWait );
        // After specialWait, polls each frame until no cutscene is current.
        while ( lvlEnemies.GetCurrentCutscene() != null )
        {
            yield return 0;
        }
        InitEnemiesWave();
    }

    void OnDisable()
    {
        // Tears down a running wave when its object is disabled, if stopWaveOnDisable is set.
        if ( stopWaveOnDisable && bStarted )
        {
            ResetWave();
        }
    }
}
