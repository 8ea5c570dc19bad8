/*
 * Drives the boss from an integer-based decision layer: CheckCondition answers numbered or named
 * questions about distance, health, corners and cooldowns, and DoAction turns a numbered choice
 * into animator conditions, speed ramps and sleep times. A forced action can override the choice,
 * and it takes priority in this order: the Baal summon, then the grand sphere, then the power-up.
 * Teleport overrides pick destinations from the point arrays. Impact routes incoming hits to
 * blocking, hard, launcher, accumulation or minor hurt. The Baal summon is a cycle: SummonBaal
 * sets the flags, TeleportToPlace calls EnableBaal instead of moving, and DisableBaal restores
 * control and targeting.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;


public class IgnotoIA : IA
{
	public GameObject targetMsg;
	public Transform[ ] tpPoints;
	public Transform[ ] grandSphereTpPoints;
	[Range (0, 1)]
	public float counterTpChance;
	public string onDeathMsg = "ActivateCutscene";
	public int amountOfPoints = 4;
	public float timeToSpawnAtPoints = 15.0f;
	public float grandSphereCooldown = 15.0f;
	public float grandSphereCamDuration = .75f;
	public PlayerInsider[ ] esquinas;
	public GameObject[ ] fadeParticles;
	public float distanceToLauncher = 5.0f;
	public Vector4 bulletTimeInfo = new Vector4( 0.05f, 0.15f, 0.02f, 0.015f );
	public BaalSummonedIA baal;
	/// <summary>
	/// DoAction casts its integer argument to this enum, so reordering the members changes which
	/// action each number selects.
	/// </summary>
	enum ActionTypes
	{
		Idle, Acercarse, Alejarse, SummonBaalAvanza, GrandSphere, 
		Taunt, DashBack, Rotar, RotarInv, 
		TeleportRandom, TeleportCercano, TeleportLejano, 
		SommerSault, SummonBrazoDistancia, SummonDosGolpesCorta, SummonBaal, 
		SummonDebuff, SummonConjuros, SummonManotazo, Dash, PowerUp
	}
	/// <summary>
	/// CheckCondition and _IsCommand rely on these member values and names, so renaming or
	/// reordering them changes which check a number or command string reaches.
	/// </summary>
	enum ConditionTypes
	{
		Distancia0, Distancia1, Distancia2, Distancia3, 
		EnemyClose, PlayerHardHurt, 		Vida30Percent, Vida50Percent,  Vida60Percent, Vida80Percent, 
		StickyOnPlayer, 		EnEsquina, SpawnAtPointsAvailable, PlayerAlteredState, GrandSphereAvailable
	}

	struct TransformsWithDistance {
		public Transform target;
		public float distance;
		/// <summary>
		/// Orders entries by ascending distance, so the nearest entry comes first.
		/// </summary>
		public int CompareTo( TransformsWithDistance other ) {
			return CompareDistances( distance, other.distance );
		}

		int CompareDistances( float dist1, float dist2 ) {
			return dist1.CompareTo( dist2 );
		}
		
	}

	/// <summary>
	/// Sorts in plain ascending distance by delegating to TransformsWithDistance.CompareTo.
	/// </summary>
	class myReverserClass: IComparer<TransformsWithDistance>
	{
		public int Compare(TransformsWithDistance x, TransformsWithDistance y) 
		{ 
			return x.CompareTo( y ); 
		}
	}

	bool summoningBaal = false;
	/// <summary>
	/// Idle means no override. Any other value replaces the caller's choice in DoAction until
	/// TeleportToPlace, GrandSphere or PowerUp resets it.
	/// </summary>
	ActionTypes forcedAction = ActionTypes.Idle;

	/// <summary>
	/// Returns false without acting unless the animator is in idle or one of the two lateral-move
	/// states and no action is running. fSleepTime is reset first so that only the chosen case sets
	/// a wait.
	/// </summary>
	public override bool DoAction( int iAction )
	{
		fSleepTime = 0;
		if (!animController.isInState("Base Layer.idle") && !animController.isInState("Base Layer.movlateral") && !animController.isInState("Base Layer.movlateralmirror"))
			return false;

		if (bInAction)
			return false;

		// While summoningBaal is set, the action is always TeleportLejano, even though SummonBaal
		// stored TeleportRandom.
		if( summoningBaal )
			forcedAction = ActionTypes.TeleportLejano;
		else if( forcingGrandSphere )
			forcedAction = ActionTypes.GrandSphere;
		else if( forcingPowerUp )
			forcedAction = ActionTypes.PowerUp;

		if( forcedAction != ActionTypes.Idle )
			iAction = (int)forcedAction;

		animController.SetMovementDirection(Movement.Towards);

		switch( (ActionTypes)iAction )
		{
			case ActionTypes.Idle:
				StopMovement();
				fSleepTime = 0.5f;
				return true;
			case ActionTypes.SummonBaalAvanza:
				ActivateAnimCondition( "summon" );
				return true;
			case ActionTypes.SummonBrazoDistancia:
				ActivateAnimCondition( "summon2" );
				return true;
			case ActionTypes.SummonDosGolpesCorta:
				ActivateAnimCondition( "summon3" );
				return true;
			case ActionTypes.SummonDebuff:
				ActivateAnimCondition( "summon4" );
				return true;
			case ActionTypes.SummonConjuros:
				ActivateAnimCondition( "summon5" );
				return true;
			case ActionTypes.SummonManotazo:
				ActivateAnimCondition( "summon6" );
				return true;
			case ActionTypes.Acercarse:
				SetSpeed(1);
				animController.SetConditionState("movlateral", false);
				animController.SetConditionState("movlateralmirror", false);
				fSleepTime = 1;
				return true;
			case ActionTypes.Alejarse:
				SetSpeed(1);
				animController.SetConditionState("movlateral", false);
				animController.SetConditionState("movlateralmirror", false);
				// Flips both the tracked directions and the active direction to Against, so the
				// Speed ramp moves the boss away from the player.
				UpdateDirections(Movement.Against);
				SetDirection(Movement.Against);
				fSleepTime = 2;
				return true;
			case ActionTypes.Rotar:
				SetSpeed(0);
				animController.SetConditionState("movlateralmirror", false);
				animController.SetConditionState("movlateral", true);
				fSleepTime = 2;
				return true;


			case ActionTypes.RotarInv:
				SetSpeed(0);
				animController.SetConditionState("movlateral", false);
				animController.SetConditionState("movlateralmirror", true);
				fSleepTime = 2;
				return true;
			case ActionTypes.GrandSphere:
				// The grand sphere reuses the teleport animation with the Special place, so
				// TeleportSpecial picks its destination from grandSphereTpPoints.
				tpPlace = TeleportPlace.Special;
				animController.SetConditionState( "grandsphere", true );
				ActivateAnimCondition( "teleport" );
				fSleepTime = 2;
				return true;

			case ActionTypes.Taunt:
				ActivateAnimCondition("taunt");
				return true;
			case ActionTypes.DashBack:
				ActivateAnimCondition("kurae");
				return true;
			case ActionTypes.TeleportRandom:
				tpPlace = TeleportPlace.RandomPoint;
				ActivateAnimCondition( "teleport" );
				return true;
			case ActionTypes.TeleportCercano:
				tpPlace = TeleportPlace.Closest2Player;
				ActivateAnimCondition( "teleport" );
				return true;
			case ActionTypes.TeleportLejano:
				tpPlace = TeleportPlace.Farest2Player;
				ActivateAnimCondition( "teleport" );
				return true;
			case ActionTypes.SommerSault:
				ActivateAnimCondition( "sommersault" );
				return true;
			case ActionTypes.Dash:
				ActivateAnimCondition( "dash" );
				return true;
			case ActionTypes.PowerUp:
				ActivateAnimCondition( "powerup" );
				return true;
			default:
				break;
		}      

		return false;
	}

	/// <summary>
	/// Any condition is false while an action runs, so decisions pause until bInAction clears.
	/// </summary>
	public override bool CheckCondition( int iCondition )
	{
		if (bInAction)
			return false;

		
		switch( (ConditionTypes)iCondition )
		{
			case ConditionTypes.Distancia0:
				// The distances array must have at least four entries for Distancia0 to
				// Distancia3.
				return ( Distance2Player() < distances[0] );
			case ConditionTypes.Distancia1:
				return ( Distance2Player() < distances[1] );
			case ConditionTypes.Distancia2:
				return( Distance2Player() < distances[2] );
			case ConditionTypes.Distancia3:
				return ( Distance2Player() < distances[3] );
			case ConditionTypes.Vida30Percent:
				return ( enemyAttributes.Clamped01Health < 0.3f );
			case ConditionTypes.Vida50Percent:
				return ( enemyAttributes.Clamped01Health < 0.5f );
			case ConditionTypes.Vida60Percent:
				return ( enemyAttributes.Clamped01Health < 0.6f );
			case ConditionTypes.Vida80Percent:
				return ( enemyAttributes.Clamped01Health < 0.8f );
			case ConditionTypes.EnemyClose:
				return ( lvlEnemies.CheckOtherClose( gameObject ) );
			case ConditionTypes.PlayerHardHurt:
				return ( lvlEnemies.playerHardHurt() );
			case ConditionTypes.StickyOnPlayer:
				return ( lvlEnemies.GetSticky() != null );
			case ConditionTypes.EnEsquina:
				{
					// Returns true as soon as any corner trigger reports the player inside.
					foreach( PlayerInsider pi in esquinas )							
					{
						if( pi.IsInside() )
							return true;
					}
					return false;
				}
			case ConditionTypes.SpawnAtPointsAvailable:
				// Example: with timeToSpawnAtPoints 15 and a spawn at 40 s, this turns true after
				// 55 s. The initial value of -100 makes it true from the start.
				return ( timeToSpawnAtPoints + pointsSpawnedAt < Time.time );
			case ConditionTypes.PlayerAlteredState:
				return lvlEnemies.PlayerGObj.GetComponent< PlayerAttributes >().InAlteredState();
			case ConditionTypes.GrandSphereAvailable:
				return ( grandSphereCastedAt + grandSphereCooldown < Time.time );
			default:
				break;
		}

		return false;
	}

	/// <summary>
	/// Maps a command string to a condition by its enum name; for example, "EnEsquina" runs
	/// CheckCondition(EnEsquina). Any other string returns false.
	/// </summary>
	protected override bool _IsCommand( string sCommand, bool useOnPressAndRelease )
	{
		foreach( ConditionTypes ct in Enum.GetValues(typeof(ConditionTypes) ) )
		{
			if( ct.ToString() == sCommand )
			{
				return CheckCondition( (int )ct );
			}
		}
		
		return false;
	}

	void SetSpeed( float newSpeed )
	{

		// Skips the ramp when the Speed float already holds the target value.
		if(animController.GetFloatState("Speed") != newSpeed)
			StartCoroutine( SpeedCoro( newSpeed ) );
	}

	IEnumerator SpeedCoro( float newSpeed ) 
	{
		float startAt = Time.time;
		// Always ramps from the opposite end: from 0 up to 1, or from 1 down to 0. Example: with
		// bleendSpeedDuration 0.25, Speed is 0.5 about 0.125 s after the start of a rise.
		// Mathf.Lerp clamps the last step to the target.
		float baseSpeed = (newSpeed == 1) ? 0 : 1;
		do
		{
			yield return 0;
			animController.SetFloatState( "Speed", Mathf.Lerp( baseSpeed, newSpeed, (Time.time - startAt ) / bleendSpeedDuration ) );
		}
		while( Time.time < startAt + bleendSpeedDuration );
		
	}

	public override void StopMovement()
	{
		SetSpeed( 0 );
		animController.SetConditionState("movlateral", false);
		animController.SetConditionState("movlateralmirror", false);
	}
	
	public override void Start()
	{
		// In the Loading scene the boss does not register with lvlEnemies and its decision loop
		// never starts.
		if( Application.loadedLevelName == "Loading" )
			return;

		base.Start();
		lvlEnemies.AddEnemy( gameObject, enemyAttributes.SubWave );
		bInAction = false;
		StartIALoop();
	}

	protected override void StartDead()
	{
		base.StartDead();
		trailoff();
		// Setting bInAction blocks DoAction and CheckCondition for the rest of the boss's life.
		// Action_HardHurt restores it only if the boss is alive.
		bInAction = true;
		CanControl = false;
		// These coroutines are stopped by name, so only instances that were started by name are
		// affected.
		StopCoroutine( "Action_LauncherHurt" );
		StopCoroutine( "Action_HarAirHurt" );
		StartCoroutine( Action_HardHurt() );

	}

	protected override void HardHurt()
	{
		if( !animController.IsGrounded )
			animController.SpeedUpGravity();

		StartCoroutine( Action_HardHurt() );
	}

	protected override void MinorHurt()
	{
		if( animController.IsGrounded )
		{
			ForceAnimCondition("minorhurt");
		}
		else
		{
			animController.SlowGravity();
		}
	}

	protected override void LauncherHurt()
	{
		HardHurt();
	}

	/// <summary>
	/// Collisions with other enemies stay off until the hurt animation ends. The first loop waits
	/// for the animator to enter hardhurt, the second waits for it to leave.
	/// </summary>
	public IEnumerator Action_HardHurt()
	{
		CollideWithEnemies = false;
		ForceAnimCondition("hardhurt");
		
		do
		{
			yield return 0;
		}while( !animController.isInState("Base Layer.hardhurt") );
		
		// On death, the soul drop starts after deathEffectWait, while the rest of this coroutine
		// keeps waiting for the hurt state to end.
		if( enemyAttributes.IsDead )
		{	
			yield return new WaitForSeconds( deathEffectWait );
			StartCoroutine( DropSoulsNDie() );
		}
		
		do
		{
			yield return 0; 
		}while( animController.isInState("Base Layer.hardhurt") );
		
		if( !enemyAttributes.IsDead )
		{
			bInAction = false;
			CollideWithEnemies = true;
		}
	}

	public override IEnumerator OnDeath()
	{
		// Waits one frame before untagging, destroying trails and sending the death message. The
		// boss is removed from lvlEnemies after afterEffectDeathIn.
		yield return 0;
		CollideWithEnemies = false;
		tag = "Untagged";
		foreach( GameObject t in trailGob )
		{
			if( t != null )
				t.SendMessage( "DestroyThis", SendMessageOptions.DontRequireReceiver );
		}

		SendDeadMessage();
		yield return new WaitForSeconds( afterEffectDeathIn );
		lvlEnemies.RemoveEnemy( this.gameObject );
	}

	/// <summary>
	/// Two independent rolls. Example: counterChance 0.5 and counterTpChance 0.4 give a random
	/// teleport 20% of the time, a counter 30% and nothing 50%.
	/// </summary>
	void CheckCounter()
	{
		if( Random.Range( 0.0f, 1.0f ) <= counterChance )
		{
			if( Random.Range( 0.0f, 1.0f ) <= counterTpChance )
			{
				tpPlace = TeleportPlace.RandomPoint;
				ActivateAnimCondition( "teleport" );
			}
			else
			{
				ActivateAnimCondition( "counter" );
			}
		}
	}

	protected override bool canBeInterrupted()
	{
		return (!bNoInterrupt && !acumulaDanyo);
	}

	protected override void BlockAttack(DamageInfo dmInfo)
	{
		enemyAttributes.ComboDeathBar( dmInfo );
	}

	protected override void Impact( DamageInfo dmInfo, bool blockedAttack )
	{
		// A blocked hit still lands when it is a breaker attack and IsBreakable accepts it.
		if( blockedAttack && ( !IsBreaker( dmInfo.attackType ) || !IsBreakable( dmInfo ) ) )
		{
			BlockAttack( dmInfo );
		}
		else
		{
			// Any landed hit cancels a pending launcher bullet time and the grandsphere animator
			// condition.
			useBulletTime = false;
			animController.SetConditionState( "grandsphere", false );
			if(  dmInfo.attackType == AttackType.HARD || forceHard || 
				(dmInfo.attackType == AttackType.BREAKER && IsBreakable( dmInfo ) && breakerIsHard ) )
			{
				HardHurt();
			}
			else if( dmInfo.attackType == AttackType.LAUNCHER || dmInfo.attackType == AttackType.BREAKERLAUNCHER )
			{
				StopCoroutine( "restoreAcumSpeed" );
				StopAcumSlow();
				LauncherHurt();
			}
			else if( dmInfo.attackType == AttackType.ACUMULATIONHIT )
			{
				AcumulaOnHit();
			}
			else if(  canBeInterrupted() )
			{
				MinorHurt();
			}
		}
	}
	
	protected override bool BlockedAttack(DamageInfo dmInfo)
	{
		// Magical damage is always blocked while rangedUnbreakable is set.
		return (parrying || (rangedUnbreakable && dmInfo.damageType == DamageType.MAGICAL) );
	}

	void SendDeadMessage() 
	{
		if( !string.IsNullOrEmpty( onDeathMsg ) && targetMsg != null )
		{
			targetMsg.SendMessage( onDeathMsg );
			// Clearing the target means a later call sends nothing unless targetMsg is assigned
			// again.
			targetMsg = null;
		}
	}

	protected override void TeleportNearest2Player()
	{
		float minDist = 0;
		Transform tp = null;
		foreach( Transform t in tpPoints )
		{
			float dist = Vector3.Distance( target.transform.position, t.position );
			// The first point is always taken, even inside ignoredNearTpDist. After that, a point
			// replaces it only if it is closer and beyond that distance. Example: with
			// ignoredNearTpDist 3, distances 5, 2 and 4 give the point at 4.
			if( tp == null || ( dist < minDist && dist > ignoredNearTpDist ) )
			{
				tp = t;
				minDist = dist;
			}
		}
		
		if( tp != null )
			TeleportTo( tp.position );
	}

	protected override void TeleportFarest2Player()
	{
		float maxDist = 0;
		Transform tp = null;
		foreach( Transform t in tpPoints )
		{
			float dist = Vector3.Distance( target.transform.position, t.position );
			if( tp == null || dist > maxDist ) 
			{
				tp = t;
				maxDist = dist;
			}
		}
		
		if( tp != null )
			TeleportTo( tp.position );
	}

	protected override void TeleportRandom()
	{
		// The integer Random.Range excludes its upper bound, so any index from 0 to Length-1 can
		// be picked. The array must not be empty.
		TeleportTo( tpPoints[ Random.Range( 0, tpPoints.Length ) ].position );
	}

	/// <summary>
	/// Picks the grand sphere point farthest from the player.
	/// </summary>
	protected override void TeleportSpecial()
	{
		float maxDist = 0;
		Transform tp = null;
		foreach( Transform t in grandSphereTpPoints )
		{
			float dist = Vector3.Distance( target.transform.position, t.position );
			if( tp == null || dist > maxDist ) 
			{
				tp = t;
				maxDist = dist;
			}
		}
		
		if( tp != null )
			TeleportTo( tp.position );
	}

	protected override void Fade( float speed, bool onlyIfSameStart )
	{
		// While Baal is being summoned, positive-speed fades are ignored and negative ones still
		// apply. The fade particles are active only when speed is positive.
		if(speed < 0 || !summoningBaal)
		{
			base.Fade( speed, onlyIfSameStart );
			foreach( GameObject g in fadeParticles )
			{
				if( g != null )
					g.SetActive( speed > 0 );
			}
		}
	}

	public void EnableBaal()
	{
		if( baal != null )
			baal.gameObject.SetActive( true );
		// The boss becomes hidden, non-colliding and untargetable while Baal is active.
		// DisableBaal undoes each of these steps.
		animController.checksHiddenState = true;
		charCtrl.enabled = false;

		StopMovement();
		SetUntargetable();
	}

	public void SummonBaal()
	{
		summoningBaal = true;
		forcedAction = ActionTypes.TeleportRandom;
	}

	public void DisableBaal()
	{
		if( baal != null )
			baal.gameObject.SetActive( false );
		// Leaving the forced action as TeleportLejano makes the next DoAction teleport the boss
		// far from the player.
		forcedAction = ActionTypes.TeleportLejano;
		summoningBaal = false;
		bInAction = false;
		enemyAttributes.UpdateBarValue();
		animController.checksHiddenState = false;
		charCtrl.enabled = true;
		SetTargetable();
	}

	protected override void TeleportToPlace()
	{
		if( !summoningBaal )
		{
			base.TeleportToPlace();
		}
		else
		{
			// During a summon, TeleportToPlace enables Baal instead of moving, and keeps bInAction
			// set so that no new action is chosen until DisableBaal.
			bInAction = true;
			EnableBaal();
		}
		forcedAction = ActionTypes.Idle;
	}
	
	public override bool IsInvulnerable()
	{
		// The boss takes no damage for the whole summon.
		return ( enemyAttributes.bIsInvulnerable || summoningBaal );
	}

	/// <summary>
	/// Both start at -100 so that the spawn-point and grand sphere conditions are met as soon as
	/// the level begins.
	/// </summary>
	float pointsSpawnedAt = -100.0f;
	float grandSphereCastedAt = -100.0f; 
	public Color particleAlternativeColor = Color.red;
	public float particlesLerpDuration = 1.0f;
	bool rangedUnbreakable = false;
	public float bleendSpeedDuration = 0.25f;
	bool useBulletTime = false;
	bool forcingGrandSphere = false;
	bool forcingPowerUp = false;
	public Transform[ ] effectPoints;
	public GameObject effectAtPoint;
	public FollowCamera grandSphereCamera;
	public ParticleSystem[ ] particles;

	public void SpawnPointEffects()
	{
		// Keeps the amountOfPoints effect points nearest the boss and spawns effectAtPoint at each
		// of them. The timestamp also restarts the SpawnAtPointsAvailable cooldown.
		pointsSpawnedAt = Time.time;
		List< TransformsWithDistance > finalTransforms = new List< TransformsWithDistance >();
		float maxDist = 0;
		IComparer< TransformsWithDistance > myInvComparer = new myReverserClass();
		foreach( Transform t in effectPoints )
		{
			float dist = Vector3.Distance( transform.position, t.position );
			if( finalTransforms.Count < amountOfPoints )
			{
				maxDist = Mathf.Max( maxDist, dist );
				finalTransforms.Add( GetTransformWithDistance( t, dist ) );
			}
			else 
			{
				// Once the list is full, a nearer point replaces the farthest entry, which is last
				// after the ascending sort. maxDist then becomes the larger of the new distance
				// and the next-farthest entry. Example: kept points at 2, 5 and 8 with a new point
				// at 3 become 2, 5 and 3, with maxDist 5.
				if( dist < maxDist )
				{
					finalTransforms.Sort( myInvComparer );
					finalTransforms[ finalTransforms.Count - 1 ] = GetTransformWithDistance( t, dist );
					maxDist = Mathf.Max(  dist, finalTransforms[ finalTransforms.Count - 2 ].distance );
				}
			}
		}

		foreach( TransformsWithDistance trfWD in finalTransforms )
		{
			animController.SpawnEffect( effectAtPoint, trfWD.target.position, trfWD.target.rotation, null, true );
		}
	}

	TransformsWithDistance GetTransformWithDistance( Transform target, float distance )
	{
		TransformsWithDistance r;
		r.target = target;
		r.distance = distance;
		return r;
	}

	void GrandSphere()
	{
		// Starts the grand sphere cooldown and releases the forced GrandSphere so that DoAction
		// chooses freely again.
		grandSphereCastedAt = Time.time;
		animController.SetConditionState( "grandsphere", false );
		if( forcedAction == ActionTypes.GrandSphere )
			forcedAction = ActionTypes.Idle;
		forcingGrandSphere = false;
	}

	void RangedUnbreakable()
	{
		rangedUnbreakable = true;
	}

	void RangedBreakable()
	{
		rangedUnbreakable = false;
	}

	public override bool IsBreakable( DamageInfo dmInfo )
	{
		// Magical hits cannot break the boss while rangedUnbreakable is set.
		return breakable && ( dmInfo.damageType != DamageType.MAGICAL || !rangedUnbreakable );
	}

	void CheckLauncher()
	{
		if( Vector3.Distance( transform.position, target.transform.position ) < distanceToLauncher )
		{
			ActivateAnimCondition( "sommersault" );
			// Arms the bullet time that LauncherBullet fires once, and only if Impact has not
			// cleared the flag first.
			useBulletTime = true;
		}
	}

	void LauncherBullet()
	{
		if( useBulletTime )
		{
			useBulletTime = false;
			// The four components of bulletTimeInfo are passed in order as the first four
			// arguments.
			lvlEnemies.BulletTime( bulletTimeInfo.x, bulletTimeInfo.y, bulletTimeInfo.z, bulletTimeInfo.w, 1, true );
		}
	}

	void ForcePowerUp()
	{
		forcingPowerUp = true;
		forcedAction = ActionTypes.PowerUp;
	}

	void ForceGrandSphere()
	{
		forcingGrandSphere = true;
		forcedAction = ActionTypes.GrandSphere;
	}

	/// <summary>
	/// Enters the grand sphere camera and schedules its exit after grandSphereCamDuration seconds.
	/// </summary>
	void UseGrandSphereCamera()
	{
		grandSphereCamera.ForceEnter();
		grandSphereCamera.ExitIn( grandSphereCamDuration );
	}

	/// <summary>
	/// Turns parry on and releases the forced PowerUp. NoParry turns parry off again.
	/// </summary>
	void PowerUp()
	{
		SetParry( true );
		if( forcedAction == ActionTypes.PowerUp )
			forcedAction = ActionTypes.Idle;
		forcingPowerUp = false;
	}

	void ChangeParticlesColor()
	{
		foreach( ParticleSystem p in particles )
		{
			p.startColor = particleAlternativeColor;
		}
	}

	IEnumerator ParticlesColorCoro()
	{
		float startTime = Time.time;
		float lerp = 0;
		// Fades every particle system from particles[0]'s current start color to
		// particleAlternativeColor over particlesLerpDuration. The loop ends once the clamped lerp
		// reaches 1.
		Color startColor = particles[ 0 ].startColor;

		do
		{
			yield return 0;
			lerp = Mathf.Lerp( 0, 1, ( Time.time - startTime ) / particlesLerpDuration );
			foreach( ParticleSystem p in particles )
			{
				p.startColor = Color.Lerp( startColor, particleAlternativeColor, lerp );
			}
		}while( lerp < 1 );

	}

	void NoParry()
	{
		SetParry( false );
	}

	/// <summary>
	/// IA1 to IA4 select secondary IA indices 0 to 3.
	/// </summary>
	void IA1()
	{
		SetSecondaryIA( 0 );
	}

	void IA2()
	{
		SetSecondaryIA( 1 );
	}

	void IA3()
	{
		SetSecondaryIA( 2 );
	}

	void IA4()
	{
		SetSecondaryIA( 3 );
	}
}
