/*
 * Holds an enemy's combat stats and ties them to player progress. Spawn health is rescaled by
 * difficulty and by the number of dead messengers, armour turns incoming damage into a multiplier,
 * and the level grows with the same progress. It also drives the health display: a floating
 * minibar for normal enemies or the shared boss bar for bosses, which UpdateBarValue, Heal and
 * Resurrection refresh. On death, DroppingSouls grants experience once through the IA's
 * droppingSoulsState and then spawns soul pickups one at a time. CheckForWater, given a layer mask
 * on each call, keeps a single splash effect under the enemy while it stands in water.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu ( "Celia/Enemy/Attributes" )]
public class EnemyAttributes : CharacterAttributes {

	//Defense values
	public float fArmor;
	public float mArmor;
	
	/// <summary>
	/// Indexed by pData.DeadMessengers (), so when filled it needs one entry for every possible
	/// count of dead messengers; when it is empty, SetMaxHP uses the DifficultyIndexes tables
	/// instead.
	/// </summary>
	public float[]  messengersDefense;
	public float[]  messengersAttack;
	
	public bool invulnerableToProjectiles = false;

	/// <summary>
	/// The splash instance is created on the first entry into water and reused after that.
	/// waterState is 0 on dry ground, 1 in water and -1 once DestroyWaterParticles has run, which
	/// stops CheckForWater for good.
	/// </summary>
	private AudioSource waterPartInstance;
	private ParticleEmitter[] waterParticles;
	private int waterState = 0;

	#region Enemy Info
	[Header ( "Drop" )]
	public SoulScript healthPrefab;
	public SoulScript kiPrefab;
	public SoulScript zeonPrefab;
	public SoulScript expPrefab;

	public SoulScript deathPrefab;
	
	public int    experiencia;

	/// <summary>
	/// Each factor is an inclusive min/max soul count: x is the lowest and y the highest amount, so
	/// (1, 3) drops 1, 2 or 3 souls.
	/// </summary>
	public Vector2 fHealthFactor;
	public Vector2 fKiFactor;
	public Vector2 fZeonFactor;
	public Vector2 fExpFactor;
	public Vector2 fDeathFactor;

	public DropInfo[] allDrops;

	[Header ( "EnemyInfo" )]
	[Range ( 0, 1f )]
	public float  startingHP = 1.0f;
	public int    nivel    = 1;
	public int    nivelPlus = 4;
	public string name     = string.Empty;
	[Header ( "Dificulty" )]
	public bool   hpChangedByKilledMessengers = true;
	public bool   hpChangedByDifficulty = true;
	public Vector3 soulOffset = new Vector3 ( 0, 0, 0 );
	
	[Header ( "TargetingInfo" )]
	public bool   canBeLocked      = true;
	public bool   hasSelfBar       = true;
	public Vector3 selfBarOffset   = new Vector3 ( 0.0f, 3.4f, 0.0f );
	public bool   HasCollision     = true;
	public bool   targetOnSpawn    = false;
	public bool   MarkAsEnemy      = true;
	public bool   secondaryCameraTarget = false;
	public Transform targetPos; // El transform con el que la camarita se va a colocar
	public Transform selfBarRef;
	public bool   hideBarOnFade   = false;
	public bool   minibarAlwaysShown = false;
	
	[Header ( "Other" )]
	public EnemyListType listType;
	#endregion

	public GameObject waterParticlePrefab;
	SpawnPointSubWave subwave;

	private CharacterController charCtrl;
	private TextManager txtMgr;
	
	/// <summary>
	/// A non-negative level grows with progress: nivel 3 with 2 dead messengers in New Game Plus
	/// with nivelPlus 4 reports 3 + 2 + 4 = 9. A negative nivel is returned unchanged.
	/// </summary>
	public int GetLevel {
		get { return nivel >= 0 ? nivel + pData.DeadMessengers () + ( pData.IsNewGamePlus ? nivelPlus : 0  ) : nivel; }
	}
	
	protected override string GetCurrentAnim ()
	{
		if ( enemyIA == null )
		{
			enemyIA = GetComponent<IA> ();
		}
		
		return enemyIA != null ? enemyIA.GetCurrentAnim () : "THE IA IS NULL";
	}
	protected override string GetLastAnim () {
		return enemyIA.GetLastAnim ();
	}
	
	// Para las que usan al jugador como referencia
	public PlayerAttributes TargetPlayerAttributes {
		get {
			return lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes> ();
		}
	}
	
	IA enemyIA; // Reference to the enemy IA
	public IA GetIA {
		get {
			if ( enemyIA == null ) {
				enemyIA = GetComponent<IA> ();
			}
			
			return enemyIA;
		}
	}
	
	public bool isVisible {
		get { 
			return IsVisibleInPlains ( lvlEnemies.GetCamPlanes ());
		}
	}
	
	public bool IsVisibleInPlains ( Plane[] camPlanes ) {
		return CalculateVisibility ( camPlanes );
	}

	public Vector3 GetCenter () {
		return charCtrl != null ? charCtrl.center : transform.position;
	}

	public override void Awake () {
		base.Awake ();
		charCtrl = GetComponent<CharacterController> ();
		txtMgr = TextManager.FindTextManager ();

		// Runs in Awake so the scaled health is in place before Start shows any bar.
		SetSpawnHealth ();
	}
	
	/// <summary>
	/// Uses whatever Health holds now as the base. For example, a base of 200 scaled to 240, with
	/// startingHP 0.5, leaves 120 of 240.
	/// </summary>
	public void SetSpawnHealth () {
		SetMaxHP ( Health );
		if ( startingHP < 1.0f ) {
			Health = Health * startingHP;
		}
	}
	
	void    Start () {
		if ( isBoss ) {
			// A boss only claims the boss bar if bossDistance is zero or less, or if the player is
			// already inside that distance.
			if ( bossDistance <= 0.0f || Vector3.Distance ( lvlEnemies.PlayerGObj.transform.position, transform.position ) < bossDistance ) {
				barMgr = BarManager.FindBarManager ();
				if ( hasSelfBar ) {
					barMgr.setBossHP ( Clamped01Health, name );
				}
			}
		}

        CreateMinibar ();
	}

	public bool CalculateVisibility ( Plane[] camPlanes ) {
		// Without a CharacterController the enemy counts as visible; otherwise its bounds are
		// tested against the camera frustum planes.
		return charCtrl == null ? true : GeometryUtility.TestPlanesAABB ( camPlanes, charCtrl.bounds );
	}
	
	public void HideMinibar ( bool hideIt ) {
		if ( minibarRef != null ) {
			minibarRef.hidden = hideIt;
		}
	}
	
	/// <summary>
	/// Builds the minibar once, and only for non-boss enemies with hasSelfBar. The bar is parented
	/// under the same UI object as the damage numbers and bound to the GUI camera.
	/// </summary>
	public void CreateMinibar () {
		if ( !isBoss && hasSelfBar ) {
			if ( minibarRef == null ) {
				if ( selfBarRef == null ) {
					selfBarRef   = transform;
				}
				GameObject newBar    = NGUITools.AddChild ( txtMgr.dmgNum.transform.parent.gameObject, lvlEnemies.minibarPrefab );
				minibarRef           = newBar.GetComponent<BarInfo> ();
				minibarRef.Reposition ();
				minibarRef.SetEnemy ( this, txtMgr.guiCam );
			}
		}
	}
	
	public void SetMaxHP ( float newValue ) {
		float[] hpModifiers = pData.IsDlc == false ? DifficultyIndexes.EnemiesHpModifier : DifficultyIndexes.DlcEnemiesHpModifier;
		// Health becomes max(1, base × (difficulty modifier + messenger bonus)); getDificultyLevel
		// starts at 0 (EASY), so it is the index. For example, base 100 with modifier 1.2 and bonus 0.3
		// gives 150. With both flags off the factor is 1.0 + 0.0, so health stays 100.
		float realHP = Mathf.Max ( 1, newValue * ( (( hpChangedByDifficulty ) ?
												hpModifiers [( int ) pData.getDificultyLevel ()] : 1.0f )
												+ ( hpChangedByKilledMessengers ? 
													(messengersDefense.Length > 0 ? messengersDefense [pData.DeadMessengers ()] : 
													 pData.IsDlc == false ? DifficultyIndexes.DeadMessengersEnemyDefense [pData.DeadMessengers ()] : DifficultyIndexes.DLCDeadMessengersEnemyDefense [pData.DeadMessengers ()]): 0.0f ) ));
		// Full and current health are both set, so a call also refills the enemy.
		FullHealth = realHP;
		Health     = realHP;
	}
	
	public void SetMinibarHeight ( Transform parent, Vector3 newPos ) {
		selfBarOffset = newPos;
	}

	public void Heal ( float amount ) {
		iHealth += amount;
		// Only a boss that owns the current boss bar gets its bar refreshed here.
		if ( isBoss && barMgr.IsCurrentBoss ( name ) ) {
			UpdateBarValue ();
		}
	}
	
	// Weak spot array stuff
	public WeakSpot[] weakSpots {
		get	{ return GetIA.weakSpots; }
	}
	
	public SpawnPointSubWave SubWave {
		get { return subwave; }
		set { subwave = value; }
	}
	
	public RestZone GetRestZone () {
		if ( subwave == null ) {
			return null;
		}
		return subwave.restZone;
	}
	
	public void DropSouls () {
		StartCoroutine ( DroppingSouls ());
	}
	
	public void DropSoulsInstant () {
		DropSoul ( healthPrefab, Random.Range ( ( int )fHealthFactor.x, ( int )fHealthFactor.y +1 ) );
		DropSoul ( kiPrefab,     Random.Range ( ( int )fKiFactor.x,     ( int )fKiFactor.y + 1 ) );
		if ( pData.IsDlc == false ) {
			DropSoul ( zeonPrefab,   Random.Range ( ( int )fZeonFactor.x,   ( int )fZeonFactor.y + 1 ) );
		}
		else {
			DropSoul ( deathPrefab, Random.Range ( ( int )fDeathFactor.x, ( int )fDeathFactor.y + 1 ) );
		}
		DropSoul ( expPrefab,    Random.Range ( ( int )fExpFactor.x,    ( int )fExpFactor.y + 1 ) );
	}
	
	/// <summary>
	/// Each soul gets a random direction inside a sphere of radius 2, mirrored to point upward and
	/// lifted by 0.25. That direction is then scaled by 0.25 × (0.2 to 1.2) to give its starting
	/// velocity, so souls always pop up and outward. Random.Range with ints excludes the upper
	/// bound, which is why the callers add 1.
	/// </summary>
	private void DropSoul ( SoulScript prefab, int amount ) {
		for ( int i = 0; i < amount; i++ ) {
			Vector3 vDirection			  = Random.insideUnitSphere * 2;
			if ( vDirection.y < 0 ) {
				vDirection.y = -vDirection.y;
			}
			vDirection.y += 0.25f;
			Vector3 vDropPosition = transform.position + soulOffset;
			Quaternion rot              = Quaternion.identity;
			if ( prefab != null ) {
				SoulScript obj = Instantiate ( prefab, vDropPosition, rot ) as SoulScript;
				obj.SetUp ();
				obj.initVel = vDirection * 0.25f * ( Random.value + 0.2f );
			}
		}
	}
	
	/// <summary>
	/// Same launch as DropSoul, but it waits 0.01 s between souls so they come out over several
	/// frames.
	/// </summary>
	protected IEnumerator DropSpecificSoul ( SoulScript prefab, int amount ) {
		for ( int i = 0; i < amount; i++ ) {
			Vector3 vDirection			  = Random.insideUnitSphere * 2;
			if ( vDirection.y < 0 ) {
				vDirection.y = -vDirection.y;
			}
			vDirection.y += 0.25f;
			Vector3 vDropPosition = transform.position + soulOffset;
			Quaternion rot              = Quaternion.identity;
			if ( prefab != null ) {
				SoulScript obj = Instantiate ( prefab, vDropPosition, rot ) as SoulScript;
				obj.SetUp ();
				obj.initVel = vDirection * 0.25f * ( Random.value + 0.2f );
			}
			yield return new WaitForSeconds ( 0.01f );
		}
	}
	
	// Functions that need to be overriden
	public override float GetReductionBuffs ( DamageType dmgType ) {
		return 1.0f;
	}
	/// <summary>
	/// Returns the share of damage that gets through: fArmor 0.3 lets 70% of physical damage in,
	/// and true damage types ignore armour.
	/// </summary>
	public override float ArmorReduction ( DamageType dmgType ) {
		switch ( dmgType ) {
		case DamageType.PHYSICAL:
			return 1.0f - fArmor;
		case DamageType.MAGICAL:
			return 1.0f - mArmor;
		case DamageType.TRUEPHYSICAL:
		case DamageType.TRUEMAGICAL:
			return 1.0f;
		default:
			return 1.0f;
		}
	}

	/// <summary>
	/// Incoming damage scales with the player's physical or magical damage stat for the current
	/// bearer; each true type uses the stat of its base type.
	/// </summary>
	public override float DamageMultiplier ( DamageType dmgType, float messengerMult ) {
		switch ( dmgType ) {
		case DamageType.PHYSICAL:
		case DamageType.TRUEPHYSICAL:
			return pData.PDamage ( pData.usingBearer );
		case DamageType.MAGICAL:
		case DamageType.TRUEMAGICAL:
			return pData.MDamage ( pData.usingBearer );
		default:
			return 1.0f;
		}
	}
	
	public void ObtainExp () {
		// A droppingSoulsState of 2 marks experience as granted, so a second call gives nothing.
		if ( GetIA.droppingSoulsState < 2 ) {
			GetIA.droppingSoulsState = 2;
			float expMult = experiencia * pData.getGearsMult ( MultType.Exp, pData.usingBearer );
			if ( expMult > 0 ) {
				lvlEnemies.ShowExp ( expMult );
			}
			// pData.Exp reports true when the gain crosses a level, which triggers the level-up.
			if ( pData.Exp ( expMult ) ) {
                lvlEnemies.LevelUp ();
			}
		}
	}
	
	/// <summary>
	/// Experience is granted before any soul appears. Each soul kind then drops in turn, since
	/// every yield waits for the inner coroutine to finish.
	/// </summary>
	public IEnumerator DroppingSouls () {
		ObtainExp ();
         
		// Drop items
		float rnd = Random.Range ( 0, 100f );
		float checkedPercent = 0.0f;
		int item = -1;

		foreach ( DropInfo drop in allDrops ) {

			if ( rnd <= drop.dropChance + checkedPercent ) {
				if ( rnd > checkedPercent ||
				     checkedPercent == 0.0f ) {
					item = drop.itemCode;
				}
			}
			checkedPercent += drop.dropChance;
		}
         
        yield return StartCoroutine(DropSpecificSoul ( healthPrefab, Random.Range ( ( int )fHealthFactor.x, ( int )fHealthFactor.y + 1 ) ));
        yield return StartCoroutine(DropSpecificSoul ( kiPrefab,     Random.Range ( ( int )fKiFactor.x,     ( int )fKiFactor.y + 1 ) ));
        if ( pData.IsDlc == false ) {
            yield return StartCoroutine(DropSpecificSoul ( zeonPrefab,   Random.Range ( ( int )fZeonFactor.x,   ( int )fZeonFactor.y + 1 ) ));
        }
        else {
            yield return StartCoroutine(DropSpecificSoul ( deathPrefab,   Random.Range ( ( int )fDeathFactor.x,   ( int )fDeathFactor.y + 1 ) ));
        }
        yield return StartCoroutine(DropSpecificSoul ( expPrefab,    Random.Range ( ( int )fExpFactor.x,    ( int )fExpFactor.y + 1 ) ));
        yield return new WaitForSeconds ( 0.1f );
	}
	
	public bool IsDonezo {
		// True when the enemy is dead and any summon due on death has been done.
		get { return IsDead && ( !GetIA.summonOnDeath || GetIA.deathSummonDone ); }
	}

	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor, so the tag follows
	/// MarkAsEnemy there.
	/// </summary>
	void	Reset () {
		gameObject.tag = MarkAsEnemy ? "Enemy" : "Untagged";
	}
	
	/// <summary>
	/// Order matters here. The old boss bar entry is removed before health is restored and the bar
	/// re-added. The dead flags are then cleared, and Start re-runs the boss distance check and
	/// minibar creation.
	/// </summary>
	public void	Resurrection () {
		barMgr.RemoveBossNow ();
		Health = FullHealth;
		barMgr.setBossHP ( Clamped01Health, name );
		GetIA.isDroppingSouls = false;
		bIsDead = false;
		Start ();
	}
	
	private void TurnOffGob () {
		gameObject.SetActive ( false );
	}
	
	
	public void ChangeLanguage () {
		if ( !isBoss && minibarRef != null && GameConfig.Instance.showEnemyLifebars ) {
			minibarRef.ChangeLanguage ();
		}
	}

	public override void UpdateBarValue () {
		if ( !isBoss && minibarRef != null && GameConfig.Instance.showEnemyLifebars ) {
			minibarRef.setBarHP ( Clamped01Health );
		}
		if ( isBoss ) {
			// The boss bar is only touched while the player is within bossDistance, or when no
			// distance is set. A suicided or dead enemy removes its entry instead of updating it.
			if ( bossDistance <= 0.0f || ( lvlEnemies != null && lvlEnemies.PlayerGObj != null && Vector3.Distance ( lvlEnemies.PlayerGObj.transform.position, transform.position ) <= bossDistance ) ) {
					if ( !suicided && ( deadAt == 0.0f || !IsDead ) ) {
						barMgr.setBossHP ( Clamped01Health, name );
					} else {
						barMgr.RemoveBoss ( name );
					}
			}
		}
	}
	
	protected override string BossName () {
		return name;
	}
	
	public bool Lockable () {
		// An enemy without weak spots needs only canBeLocked; with weak spots, at least one must
		// be present and unblocked.
		return canBeLocked && ( weakSpots.Length == 0 || LockableWeakSpots () );
	}
	
	public bool LockableWeakSpots () {
		foreach ( WeakSpot wp in weakSpots ) {
			if ( wp != null && !wp.blockedSpot ) {
				return true;
			}
		}
		return false;
	}

	public void DestroyWaterParticles () {
		if ( waterPartInstance != null ) {
			waterState = -1;
			foreach ( ParticleEmitter pe in waterParticles ) {
				pe.emit = false;
			}
			// Emission stops at once, and the instance is left for two seconds so live particles
			// can finish before it is destroyed.
			waterPartInstance.gameObject.AddComponent<AutoDestroy> ().time = 2.0f;
		}
	}

	public void CheckForWater ( LayerMask affectedLayers ) {
		if ( waterParticlePrefab != null && waterState > -1 ) {
			RaycastHit info;
			int		   curState = 0;
			
			// Casts from 1.8 units above the origin, down 2.5 units, so the ray reaches 0.7 units
			// below the feet.
			if ( Physics.Raycast ( transform.position + Vector3.up * 1.8f, -Vector3.up, out info, 2.5f, affectedLayers ) ) {
				curState = info.collider.CompareTag ( "water" ) ? 1 : 0;
			}
			// Emitters are switched only when the state changes. A change back to 0 can only come
			// from 1, so the instance and its emitters already exist by then.
			if ( waterState != curState ) {
				waterState = curState;
				if ( curState == 1 ) { // In water
					if ( waterPartInstance == null ) {
						waterPartInstance = (( GameObject )GameObject.Instantiate ( waterParticlePrefab, info.point, Quaternion.identity )).GetComponent<AudioSource>();
						waterParticles = waterPartInstance.GetComponentsInChildren<ParticleEmitter> ();
					}
					foreach ( ParticleEmitter pe in waterParticles ) {
						pe.emit = true; // Emit particles
					}
				} else { // Not in water
					foreach( ParticleEmitter pe in waterParticles ) {
						pe.emit = false;
					}
				}
			}
			// While in water, the splash follows the ray hit point on every call.
			if ( curState == 1 ) {
				waterPartInstance.transform.position = info.point;
			}
		}
	}
    public void LevelUpEnemy()
    {
        // Only positive levels rise, and the minibar, if there is one, shows the new level.
        if (nivel > 0)
        {
            nivel += 1;
            if (minibarRef != null)
            {
                minibarRef.UpdateLevel();
            }
        }
        
        
    }
}
