/*
 * Drives one golem enemy on top of the IA base class. The AI loop picks actions and conditions by
 * integer index, which DoAction and CheckCondition cast to the private enums, so the enum order
 * must match those indices. On start the golem stays invulnerable until its spawn animation has
 * played through, and only then does the AI loop begin. Hurt reactions branch on whether it dies
 * by explosion. The weak phase, the no-parry vulnerable window and the hit counter that forces
 * hard hurts share inWeakState, canFinishWeak, totalHits and forceHard.
 */
using UnityEngine;
using System.Collections;

public class AngelGolemIA : IA {
	// Define el tipo de acciones que tendra el enemigo
	private enum ActionTypes {
		Idle,
		Acercarse,
		Alejarse,
		SwordAttack,
		Carga,
		SwordAttack1,
		Beam,
		Explosion,
		Rotar,
		RotarInv,
		JumpBack,
        MeleeSingle,
        MeleeCombo
	}
	
	private enum ConditionTypes {
		Distancia0,
		Distancia1,
		Distancia2,
		Distancia3,
		EnemyClose,
		Vida25Percent,
		Vida50Percent,
		PlayerHardHurt,
		Grounded,
		EnemyInDist0,
		EnemyInDist1,
		EnemyInDist2,
		EnemyInDist3
	}

	public bool explosionOnDeath = false;
	public CapsuleCollider repeller;
	public ParticleSystem fire;
	public MaterialFader goldenBarrier;
	private int   totalHits;
	public float  vulnerableDuration = 3.0f;
	public float  explosionDuration = 1.5f;
	public Color  goldColor = new Color ( 0.75f, 0.635f, 0.0f );
	public Color  originalColor = Color.black;
	/// <summary>
	/// Set by WeakCoro and cleared by WeakFinished. While it is true, hurts re-raise the weak
	/// animation and hits are not counted toward forceHard.
	/// </summary>
	protected bool inWeakState;
	protected bool canFinishWeak;
	protected Vector3 capsuleCenter;

	// Realiza accion
	//   paramA
	//      Indice de la accion
	public override bool DoAction ( int iAction ) {
		
		fSleepTime = 0.0f;
		if ( !( animController.isInState ( "Base Layer.idle" ) || animController.isInState ( "Base Layer.walk" ) ) || bInAction ) {
			return false;
		}
		animController.SetMovementDirection ( Movement.Towards );
		switch ( ( ActionTypes ) iAction ) {
		case ActionTypes.Idle: 
			StopMovement ();
			fDirection = 0.0f;
			return true;
		
		case ActionTypes.SwordAttack:

			ActivateAnimCondition ( "sword" );
			fDirection = 0.0f;
			fZDirection = 0.0f;
			return true;
			
		case ActionTypes.Acercarse: {
				
				animController.SetConditionState ( "walk", true );
				
				fSleepTime = 1.0f;
				
				return true;
			}
		case ActionTypes.Alejarse: {
				
				animController.SetConditionState ( "walk", true );
				// Turns facing and movement away from the player, replacing the Towards direction
				// set above.
				UpdateDirections ( Movement.Against );
				SetDirection ( Movement.Against );
				fSleepTime = 1.0f;
				
			
				return true;
			}
		
		case ActionTypes.Rotar: {
				
				ActivateAnimCondition ( "movlateral" );
				return true;
			}
		
		case ActionTypes.RotarInv: {
				
				ActivateAnimCondition ( "movlateralmirror" );
			
				return true;
			}
		
		case ActionTypes.Carga: {
				
				animController.ActivateAnimCondition ( "charge" );
				
				
				return true;
			}
			
		case ActionTypes.SwordAttack1: {
				
				animController.ActivateAnimCondition ( "sword1" );
				
				
				return true;
			}
			
		case ActionTypes.Beam: {
				
				animController.ActivateAnimCondition ( "beam" );

				return true; 
			}
		case ActionTypes.Explosion: {
				
				animController.ActivateAnimCondition ( "explosion" );
				
				return true; 
			}
		case ActionTypes.JumpBack: {
				
				ActivateAnimCondition ( "jumpback" );
				
				return true; 
			}
        case ActionTypes.MeleeCombo:
            ActivateAnimCondition("meleecombo");
            ActivateAnimCondition("melee");
            return true;
        case ActionTypes.MeleeSingle:
            ActivateAnimCondition("melee");
            return true;
		}
		return false;
	}
	
	
	// Chequea que se cumpla la condición pedida
	//   paramA
	//      Indice de la condicion
	//   Retorna:
	//      Si se cumple la condición
	public override bool CheckCondition ( int iCondition ) {
		
		if ( bInAction  ) {
			return false;
		}
		switch ( ( ConditionTypes ) iCondition ) {
		case ConditionTypes.Distancia0: {
				
				return Distance2Player () < distances [0];
			}
		case ConditionTypes.Distancia1: {
				
				return Distance2Player () < distances [1];
			}
		case ConditionTypes.Distancia2: {
				
				return Distance2Player () < distances [2];
			}
		case ConditionTypes.Distancia3: {
				
				return Distance2Player () < distances [3];
			}
		case ConditionTypes.Vida25Percent: {
				
				return enemyAttributes.Clamped01Health < 0.25f;
			}
		case ConditionTypes.Vida50Percent: {
				
				return enemyAttributes.Clamped01Health < 0.5f;
			}
		case ConditionTypes.EnemyClose: {
				
				return lvlEnemies.CheckOtherClose ( this.gameObject );
			}
		case ConditionTypes.PlayerHardHurt: {
				
				return lvlEnemies.playerHardHurt ();
			}
		case ConditionTypes.Grounded: {
				
				return charCtrl.isGrounded;
			}
		case ConditionTypes.EnemyInDist0: {
				return EnemyInDistance ( distances [0] );
			}
		case ConditionTypes.EnemyInDist1: {
				return EnemyInDistance ( distances [1] );
			}
		case ConditionTypes.EnemyInDist2: {
				return EnemyInDistance ( distances [2] );
			}
		case ConditionTypes.EnemyInDist3: {
				return EnemyInDistance ( distances [3] );
			}
		}
		
	
		return false;
	}
	
	protected override bool _IsCommand ( string sCommand, bool useOnPressAndRelease ) {
		// Maps a command string to the condition with the same enum name; for example, "Grounded"
		// checks charCtrl.isGrounded. Any other string returns false.
		foreach ( ConditionTypes ct in ( ConditionTypes[] ) System.Enum.GetValues ( typeof ( ConditionTypes ) ) ) {
			if ( ct.ToString () == sCommand ) {
				return CheckCondition ( ( int ) ct );
			}
		}
		return false;
	}
	
	// El personaje deja de moverse
	public override void StopMovement () {
		animController.SetConditionState ( "walk", false );
	}

	public override void Start () {
		// Nothing is set up in the scene named Loading.
		if ( Application.loadedLevelName == "Loading" ) {
			return;
		}
		base.Start ();
		SpawnEffect ();
		bInAction = false;
		// The golem is invulnerable and does not collide with other enemies during the spawn.
		// Aparece is started by name so it can also be stopped by name.
		SetInvulnerable ( true );
		capsuleCenter = charCtrl.center;
		CollideWithEnemies  = false;
		StartCoroutine ( "Aparece" );
	}
	
	/// <summary>
	/// Requests the spawn animation every frame until the animator leaves idle. It then waits for
	/// the animator to return to idle, plus one more frame, before the AI loop starts.
	/// </summary>
	public IEnumerator Aparece () {
		
		do {
			ActivateAnimCondition ( "spawn" );
		
			yield return 0;
		} while ( animController.isInState ( "Base Layer.idle" ) );
		
		do {
		
			yield return 0;
		} while ( !animController.isInState ( "Base Layer.idle" ) );
		yield return null;
		
		StartIALoop ();
	}
	
	protected override void StartDead () {
		base.StartDead ();
		trailoff ();
		bInAction = true;
		CanControl          = false;
		// Hurt coroutines started by name are stopped here so they cannot replay a hurt over the
		// death.
		StopCoroutine ( "Action_LauncherHurt" );
		StopCoroutine ( "Action_HardHurt" );
		if ( explosionOnDeath ) {
			MinorHurt ();
		} else {
			HardHurt ();
		}
	}
	
	/// <summary>
	/// A dying golem that explodes is sent to MinorHurt instead. Otherwise the hit counter is
	/// cleared and all running MaxHit timers are stopped, and an airborne golem falls faster before
	/// the hard-hurt coroutine runs.
	/// </summary>
	protected override void HardHurt () {
		if ( IsDead () && explosionOnDeath ) {
			MinorHurt ();
		} else {
			StopCoroutine ( "MaxHit" );
			totalHits		 = 0;
			forceHard        = false;
			if ( !animController.IsGrounded ) {
				animController.SpeedUpGravity ();
			}
			StartCoroutine ( "Action_HardHurt" );
		}
	}
	
	protected override void MinorHurt () {
		if ( explosionOnDeath && IsDead () ) {
			SetInvulnerable ( true );
			CollideWithEnemies  = false;
			ForceAnimCondition ( "minorhurt" );
			// On an exploding death, the explosiondeath condition is held on, and WaitBoom sets
			// explosionrecover after explosionDuration.
			animController.SetConditionState ( "explosiondeath", true );
			StartCoroutine ( WaitBoom () );
		} else {
			if ( inWeakState ) {
				ActivateAnimCondition ( "weak" );
			}
			if ( animController.IsGrounded ) {
				ForceAnimCondition ( "minorhurt" );
			} else {
				// In the air, a minor hit slows gravity instead of playing the hurt animation.
				animController.SlowGravity ();
			}
		}
	}
	
	protected override void LauncherHurt () {
		if ( animController.IsGrounded ) {
			// On the ground a launch plays; in the air it becomes a hard hurt.
			ForceAnimCondition ( "launcherhurt", "launchstart" );
		} else {
			HardHurt ();
		}
	}
	
	public IEnumerator Action_HardHurt () {
		SetInvulnerable ( true );
		CollideWithEnemies  = false;
		ForceAnimCondition ( "hardhurt" );

		// Waits until the animator is actually in hardhurt, so the death effect and soul drop come
		// only after that state has started.
		do {
		
			yield return 0;
		} while ( !animController.isInState ( "Base Layer.hardhurt" ) );
		
		if ( enemyAttributes.IsDead && !explosionOnDeath ) {
			yield return new WaitForSeconds ( deathEffectWait ); 
			UseDeathEffect ();
			StartCoroutine ( DropSoulsNDie () );
		}
		if ( inWeakState ) {
			ActivateAnimCondition ( "weak" );
		}
	}
	
	public override IEnumerator OnDeath () {
		
		// One frame later the golem is untagged and its trails are told to destroy themselves. It
		// leaves the level's enemy list only after afterEffectDeathIn.
		yield return 0;
		CollideWithEnemies  = false;
		tag = "Untagged";
		foreach ( GameObject g in trailGob ) {
			if ( g != null )
				g.SendMessage ( "DestroyThis", SendMessageOptions.DontRequireReceiver );
		}
		yield return new WaitForSeconds ( afterEffectDeathIn );
		lvlEnemies.RemoveEnemy ( gameObject );
	}
	
	private void WeakWait () {
		
		// canFinishWeak stays false for explosionDuration, so CheckWeakFinished cannot end the
		// weak phase early; WeakFinished later clears both flags.
		canFinishWeak = false;
		StartCoroutine ( "WeakCoro" );
	}
	
	IEnumerator WeakCoro () {
		
		inWeakState = true;
		yield return new WaitForSeconds ( explosionDuration );
		canFinishWeak = true;
	}
	
	private IEnumerator WaitBoom () {
		
		yield return new WaitForSeconds ( explosionDuration );
		animController.SetConditionState ( "explosionrecover", true );
	}
	
	private void CheckWeakFinished () {
		
		if ( canFinishWeak ) {
			ActivateAnimCondition ( "explosionrecover" );
		}
	}
	
	private void WeakFinished () {
		
		inWeakState = false;
		canFinishWeak = false;
	}
	
	protected override void OnHit () {
		base.OnHit ();
		if ( !inWeakState ) {
			StartCoroutine ( "MaxHit" );
		}
	}

	/// <summary>
	/// Counts hits in a sliding 3.5-second window: each hit adds one now and removes it 3.5 s
	/// later. The eighth hit inside the window sets forceHard, so eight hits in two seconds force a
	/// hard hurt. The flag clears once the oldest hit expires and the count drops to seven.
	/// </summary>
	private IEnumerator MaxHit () {
		
		totalHits++;
		if ( totalHits >= 8 ) {
			forceHard		 = true;
		}
		yield return new WaitForSeconds ( 3.5f );
		totalHits--;
		if ( totalHits < 8 ) {
			forceHard		 = false;
		}
	}
	
	private IEnumerator ActivateConditionAfterSeconds ( string condition, float waitTime ) {
		
		yield return new WaitForSeconds ( waitTime );
		ActivateAnimCondition ( condition );
	}
	
	private void StartVulnerableState () {
		
		StartCoroutine ( BeVulnerable () );
	}
	
	/// <summary>
	/// Parry is off for up to vulnerableDuration seconds. The window ends early when parrying turns
	/// on, or once the golem has been hurt and has left the minorhurt and launch states. With 3 s,
	/// a hit at 1 s whose hurt ends at 1.6 s restores parry at 1.6 s.
	/// </summary>
	private IEnumerator BeVulnerable () {
		
		bool damaged = false;
		float vulnerableTime = Time.time + vulnerableDuration;
		SetParry ( false );
		
		while ( Time.time < vulnerableTime && ( !damaged || animController.isInState ( "Base Layer.minorhurt" ) || 
				animController.isInState ( "Base Layer.launchstart" ) || 
				animController.isInState ( "Base Layer.launchloop" ) ) && !parrying) {
			
			if ( animController.isInState ( "Base Layer.minorhurt" ) ||  animController.isInState ( "Base Layer.minorhurt" ) ||
				animController.isInState ( "Base Layer.launchstart" ) || 
				animController.isInState ( "Base Layer.launchloop" ) ) {
				
				damaged = true;
			}
			
			yield return 0;
		}
		SetParry ( true );
		
	}
	
	private void FireOn () {
		
		fire.enableEmission = true;
	}
	
	private void FireOff () {
		
		fire.enableEmission = false;
	}
	
	private void GoldRimOn () {
		
		goldenBarrier.SetBaseRimColor ( goldColor );
		// The base rim colour is set as well as the forced rim and outline colours, so GoldRimOff
		// resets all three.
		goldenBarrier.ForceColor ( "_RimColor", goldColor );
		goldenBarrier.ForceColor ( "_OutlineColor", goldColor );
		
	}
	
	private void GoldRimOff () {
		
		goldenBarrier.SetBaseRimColor ( originalColor );
		goldenBarrier.ForceColor ( "_RimColor", originalColor );
		goldenBarrier.ForceColor ( "_OutlineColor", originalColor );
	}
	
	private void BoomDeath () {
		
		StartCoroutine ( DropSoulsNDie () );
	}
	
	private void LaunchMode () {
		
		// breakerIsHard is true in launch mode and false in ground mode.
		breakerIsHard = true;
	}
	
	private void GroundMode () {
		
		breakerIsHard = false;
	}
	
	private void LookForward () {
		
		// Recomputes the directions and turns the golem to the default movement direction.
		UpdateDirections ();
		SetDirection ();
	}
}
