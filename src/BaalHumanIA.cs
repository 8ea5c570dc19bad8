/*
 * Runs a multi-phase boss. The base loop asks CheckCondition and DoAction for enum indices, and
 * DoAction only starts an action while the animator is idle or walking and bInAction is clear. The
 * remaining private methods are called during those actions: they start charges, rotating beams,
 * teleports, darkness and state changes. The state counter only rises toward desiredState:
 * SetState plays a cutscene, and UpdateState then sets the secondary behaviour, armour and colour
 * weakness. A beam phase moves the boss to beamPos, locks the camera and spawns beams on a timer,
 * and EndBeamPhase hands the camera back. The hurt, cutscene and beam code all share bInAction to
 * block new actions.
 */
using UnityEngine;
using System.Collections;

public class BaalHumanIA : IA
{
	/// <summary>
	/// The integer value of each member is the iAction index that DoAction switches on, so
	/// reordering members changes what every caller's index means.
	/// </summary>
	private enum ActionTypes
	{
		Idle, Acercarse, Alejarse, Combo1,
		Combo2, AoE, Kaiser, RapidBeam,
		SlowBeam, Carga, MovLateral, MovLateralInv,
		Spell, JumpPunch, TripleJumpPunch, TeleportBeam, 
		ColumnAttack, Skill1, Skill2, ReturnToCenter,
		DashTp, ActivateMessengerState, Skill3
	}
	
	/// <summary>
	/// Each ordinal is an iCondition value, and _IsCommand also matches member names as strings, so
	/// renaming a member changes which command string it answers.
	/// </summary>
	private enum ConditionTypes
	{
		Distancia0, Distancia1, Distancia2, Distancia3,
		EnemyClose, Vida20Percent, Vida50Percent, PlayerHardHurt,
		Grounded,
		EnemyInDist0, EnemyInDist1, EnemyInDist2, EnemyInDist3, Ready2TpBeam, OutsideCombatZone,
		WantsMessengerState, Vida5Percent, AoEAvailable, StickyOnPlayer
	}
	
	public InteractArea deathCut;

	/// <summary>
	/// This is a probability from 0 to 1. With 0.15, a roll of 0.1 counters only if the player is
	/// also closer than distances[0].
	/// </summary>
	public float minorCounterChance = 0.15f;
	public LayerMask chargeLayer;
	public GameObject kaiserPrefab;
	
	public NcTrailTexture[] trailsRight;
	public NcTrailTexture[] trailsLeft;
	
	public float apocalypseDurationIn = 1.0f;
	public float apocalypseDurationOut = 0.5f;

	public float chargeDuration = 2.0f;
	public float kaiserDuration = 3.0f;
	public float kaiserSpeed = 5.0f;
	public float kaiserDestroyWait = 1.2f;
	public float kaiserWaitBeforeRotation = 0.5f;
	public InteractArea preBeamSequence;
	public float clawSize = 2.0f;
	public Transform beamPos;
	public Transform returnPos;
	public Transform forcedLockPos;
	public GameObject upBeamObj;
	/// <summary>
	/// BeamCoro reads these delays in seconds in order and wraps around; index 0 is read first, so
	/// the array needs at least one entry.
	/// </summary>
	public float[] beamWait;
	public float beamPhaseDuration = 15.0f;
	public Vector3 upBeamOffset;
	
	public GameObject rayRemover;
	
	/// <summary>
	/// TeleportBeam sets this flag, the Ready2TpBeam condition reports it, and EndBeamPhase clears
	/// it.
	/// </summary>
	bool wantsToBeamTp = false;
	
	public GameObject tpEffect;
	public Vector3 tpEffectOffset = new Vector3(0,1.5f,0);
	public float randomTpPos = 5;
	
	/// <summary>
	/// DashTp sets this to true and ReturnToCenter sets it to false before the dash; EndTp reads it
	/// to pick the landing spot.
	/// </summary>
	bool tpToPlayer = true;
	
	public Transform mapCenter;
	
	public float aoePause = 11.5f;
	/// <summary>
	/// AoEAvailable is true once Time.time passes this value. Darkness pushes it aoePause seconds
	/// ahead, so with 11.5 a darkness at t=20 blocks the area attack until t=31.5.
	/// </summary>
	float aoeAvailableAt = 0;
	
	/// <summary>
	/// state never decreases. While desiredState exceeds it, WantsMessengerState is true and the
	/// boss is neither breakable nor interruptible.
	/// </summary>
	private int state = 0;
	private int desiredState = 0;
	public InteractArea changeStateCut;
	
	public Material[] pilarMaterials;
	public Renderer pilarRenderer;
	public EnemiesWave clonesWave;
	
	public ParticleSystem[] colorParticles;
	/// <summary>
	/// -1 means no colour cycle is running; otherwise it is the index of the only emitting entry in
	/// colorParticles.
	/// </summary>
	int colorState = -1;
	
	public float stateMArmor = 0.8f;
	/// <summary>
	/// Start captures the armour value here so UpdateState can restore it after state 1.
	/// </summary>
	float origMResist;
	
	public GameObject[] masks;
	public GameObject[] masksCut;

	/// <summary>
	/// Compares the command with each ConditionTypes name and evaluates the first match; a string
	/// that matches no name returns false.
	/// </summary>
	protected override bool _IsCommand (string sCommand, bool useOnPressAndRelease)
	{
		foreach(ConditionTypes condition in System.Enum.GetValues(typeof(ConditionTypes)))
			if(condition.ToString()==sCommand){
				return CheckCondition((int)condition);
			}
		return false;
	}

	public override bool DoAction( int iAction)
	{		
		// The wait is reset on every request; only walking and the two teleport actions set a
		// nonzero wait.
		fSleepTime = 0;
		// Any other animation state refuses the request with false, as does a set bInAction, so
		// actions never overlap.
		if(animController.isInState("Base Layer.idle")||animController.isInState("Base Layer.walk"))
		{
			if(bInAction)
				return false;
			// Every action faces toward the target by default; Alejarse then overrides this with
			// Against.
			animController.SetMovementDirection(Movement.Towards);	
			switch(iAction)
			{
			case (int)ActionTypes.Idle:
				StopMovement();
				fDirection = 0.0f;
				return true;
			case (int)ActionTypes.Acercarse:
				animController.SetConditionState("walk", true);
				fSleepTime = 1;
				return true;
			case (int)ActionTypes.Alejarse:
				animController.SetConditionState("walk", true);
				UpdateDirections(Movement.Against);
				SetDirection(Movement.Against);	
				fSleepTime = 1;
				return true;
			case (int)ActionTypes.MovLateral:
				ActivateAnimCondition("movlateral");
				return true;
			case (int)ActionTypes.MovLateralInv:
				ActivateAnimCondition("movlateralmirror");
				return true;
			case (int)ActionTypes.Carga:
				animController.SetConditionState("charge", true);
				return true;
			case (int)ActionTypes.Combo1:
				ActivateAnimCondition("combo1");
				return true;
			case (int)ActionTypes.Combo2:
				ActivateAnimCondition("combo2");
				return true;
			case (int)ActionTypes.AoE:
				ActivateAnimCondition("aoe");
				return true;
			case (int)ActionTypes.Kaiser:
				animController.SetConditionState("beam", true);
				return true;
			case (int)ActionTypes.RapidBeam:
				ActivateAnimCondition("rapidbeam");
				return true;
			case (int)ActionTypes.SlowBeam:
				ActivateAnimCondition("slowbeam");
				return true;
			case (int)ActionTypes.Spell:
				ActivateAnimCondition("spell");
				return true;
			case (int)ActionTypes.JumpPunch:
				// jumpattack holds the number of jumps left and JumpPunch lowers it by one, so 3
				// counts down 3, 2, 1, 0.
				animController.SetIntState("jumpattack", 1);
				return true;
			case (int)ActionTypes.TripleJumpPunch:
				animController.SetIntState("jumpattack", 3);
				return true;
			case (int)ActionTypes.TeleportBeam:
				animController.SetConditionState("upperTeleport", true);
				return true;
			case (int)ActionTypes.ColumnAttack:
				ActivateAnimCondition("columnattack");
				return true;
			case (int)ActionTypes.Skill1:
				ActivateAnimCondition("skill1");
				return true;
			case (int)ActionTypes.Skill2:
				ActivateAnimCondition("skill2");
				return true;
			case (int)ActionTypes.Skill3:
				ActivateAnimCondition("skill3");
				return true;
			// These two cases differ only in tpToPlayer, which EndTp later uses to choose between
			// mapCenter and a spot near the target.
			case (int)ActionTypes.ReturnToCenter:
				fSleepTime = 0.75f;
				tpToPlayer = false;
				BaalBlockTp();
				return true;
			case (int)ActionTypes.DashTp:
				fSleepTime = 0.75f;
				tpToPlayer = true;
				BaalBlockTp();
				return true;
			case (int)ActionTypes.ActivateMessengerState:
				ActivateAnimCondition("jumpback");
			return true;
			default:
			return false;
			}						
		}
		return false;
	}
	
	public override bool CheckCondition( int iCondition)
	{
		// While bInAction is set, every condition is false, so nothing can be chosen during a
		// hurt, a cutscene or the beam phase.
		if(bInAction)
			return false;
		switch(iCondition)
		{
		case (int)ConditionTypes.Distancia0:
			// The comparison is strict: with distances[0] = 3, a player exactly 3 away fails it.
			return (Distance2Player() < distances[0]);
		case (int)ConditionTypes.Distancia1:
			return (Distance2Player() < distances[1]);
		case (int)ConditionTypes.Distancia2:
			return (Distance2Player() < distances[2]);
		case (int)ConditionTypes.Distancia3:
			return (Distance2Player() < distances[3]);
		case (int)ConditionTypes.Vida20Percent:
			// Health 0.19 satisfies both this check and Vida50Percent, so branches must test the
			// narrower threshold first.
			return enemyAttributes.Clamped01Health < 0.2f;
		case (int)ConditionTypes.Vida50Percent:
			return enemyAttributes.Clamped01Health < 0.5f;
		case (int)ConditionTypes.Vida5Percent:
			return enemyAttributes.Clamped01Health < 0.05f;
		case (int)ConditionTypes.EnemyClose:
			return lvlEnemies.CheckOtherClose(gameObject);
		case (int)ConditionTypes.PlayerHardHurt:
			return lvlEnemies.playerHardHurt();
		case (int)ConditionTypes.Grounded:
			return charCtrl.isGrounded;
		case (int)ConditionTypes.EnemyInDist0:
			return EnemyInDistance(distances[0]);
		case (int)ConditionTypes.EnemyInDist1:
			return EnemyInDistance(distances[1]);
		case (int)ConditionTypes.EnemyInDist2:
			return EnemyInDistance(distances[2]);
		case (int)ConditionTypes.EnemyInDist3:
			return EnemyInDistance(distances[3]);
		case (int)ConditionTypes.Ready2TpBeam:
			return wantsToBeamTp;
		case (int)ConditionTypes.OutsideCombatZone:
			if(mapCenter != null)
				return Vector3.Distance(transform.position, mapCenter.position) > 187;
			return false;
		case (int)ConditionTypes.WantsMessengerState:
			// This stays true from IncreaseState until SetState applies the new value.
			return desiredState > state;
		case (int)ConditionTypes.AoEAvailable:
			return Time.time > aoeAvailableAt;
		case (int)ConditionTypes.StickyOnPlayer:
			return lvlEnemies.GetSticky() != null;
		}
		return false;
	}
	
	public override void StopMovement()
	{
		animController.SetConditionState("walk", false);
	}
	
	public override void Start()
	{
		// In the level named "Loading" nothing is initialised and the loop never starts.
		if(Application.loadedLevelName == "Loading")
			return;
		
		base.Start();
		
		SpawnEffect();
		if(enemyAttributes.isBoss)
			lvlEnemies.AddEnemy(gameObject, enemyAttributes.SubWave);
		
		bInAction = false;
		origMResist = enemyAttributes.mArmor;
		
		StartIALoop();
	}

	/// <summary>
	/// Keeps setting spawn every frame until the animator leaves idle, then waits for it to return
	/// to idle before restarting the loop.
	/// </summary>
	public IEnumerator Aparece()
	{
		do{
			ActivateAnimCondition("spawn");
			yield return 0;
		}while(animController.isInState("Base Layer.idle"));
		
		do{
			yield return 0;
		}while(!animController.isInState("Base Layer.idle"));
		
		yield return null;
		StartIALoop();
	}

	protected override void StartDead ()
	{
		// Stops pending hurt coroutines by name, then runs Action_HardHurt, which sees IsDead and
		// runs the death effect and the soul drop.
		base.StartDead ();
		
		trailoff();
		bInAction = true;
		CanControl = false;
		StopCoroutine("Action_LauncherHurt");
		StopCoroutine("Action_HardHurt");
		StartCoroutine(Action_HardHurt());
	}
	
	protected override void HardHurt()
	{
		bInAction = true;
		// An airborne hit speeds up gravity so the hurt plays once the boss lands sooner.
		if(!animController.IsGrounded)
			animController.SpeedUpGravity();
		StartCoroutine("Action_HardHurt");
	}
	
	void JumpPunch()
	{
		animController.SetIntState("jumpattack", animController.GetInt("jumpattack")-1);
	}
	
	protected override void MinorHurt()
	{
		if(animController.IsGrounded)		
			ForceAnimCondition("minorhurt");			
		else
			animController.SlowGravity();
	}
	
	protected override void LauncherHurt()
	{
		HardHurt();
	}
	
	public IEnumerator Action_HardHurt()
	{
		// Waits until the animator enters hardhurt. A dead boss then waits deathEffectWait before
		// its effects. Only a living boss clears bInAction and collisions after the animation
		// ends, so a dead one stays locked.
		CollideWithEnemies = false;
		
		ForceAnimCondition("hardhurt");		
		do
		{
			yield return 0;
		}while(!animController.isInState("Base Layer.hardhurt"));
		if(enemyAttributes.IsDead)
		{
			yield return new WaitForSeconds(deathEffectWait);
			UseDeathEffect();
			
			StartCoroutine(DropSoulsNDie());
		}
		do
		{
			yield return 0;
		}while(animController.isInState("Base Layer.hardhurt"));
		if(!enemyAttributes.IsDead)
		{
			bInAction = false;
			CollideWithEnemies = true;
		}
	}
	
	public override IEnumerator OnDeath()
	{
		yield return 0;
		CollideWithEnemies = false;
		
		// Clearing the tag means tag lookups no longer find the dying boss.
		tag = "Untagged";
		
		foreach(GameObject can in trailGob)
			if (can != null)
				can.SendMessage("DestroyThis", SendMessageOptions.DontRequireReceiver);
		
		yield return new WaitForSeconds(afterEffectDeathIn);
		// Only a boss enables rayRemover and plays the death cutscene; every enemy is removed from
		// lvlEnemies.
		if(enemyAttributes.isBoss)
		{
			rayRemover.SetActive(true);
			deathCut.ActivateCutscene();				
		}
		
		lvlEnemies.RemoveEnemy(this.gameObject);
	}
	
	protected override void OnHit()
	{
		// Any hit cancels the pending teleport target, fades out the live beam and ends a charge.
		base.OnHit();
		
		tpPlace = TeleportPlace.None;
		
		DestroyKaiser();
		StopCharge();
	}
	
	#region CHARGES
	protected bool charging = false;
	
	void StartCharge()
	{
		// The charging flag allows only one ChargeCoro at a time. It is started by name so
		// StopCharge can stop it by name, and after chargeDuration seconds StopCharge clears the
		// charge condition.
		if(!charging)
		{
			charging = true;
			StartCoroutine("ChargeCoro");
		}
	}

	IEnumerator ChargeCoro()
	{
		yield return new WaitForSeconds(chargeDuration);
		StopCharge();
	}
	
	void StopCharge()
	{
		StopCoroutine("ChargeCoro");
		animController.SetConditionState("charge", false);
		charging = false;
	}
	#endregion
	
	#region KAISER
	void StartKaiser()
	{
		// A beam that is still fading is destroyed at once so a new one can spawn; while a beam is
		// active, the call does nothing.
		if(destroyingKaiser)
		{
			StopCoroutine("dieKaiser");
			Destroy(currKaiser);
			currKaiser = null;
			destroyingKaiser = false;
		}
		if(currKaiser==null)
			StartCoroutine("UseKaiser");
	}
	
	void StartKaiserFollow()
	{
		if(destroyingKaiser)
		{
			StopCoroutine("dieKaiser");
			Destroy(currKaiser);
			currKaiser = null;
			destroyingKaiser = false;
		}
		if(currKaiser==null)
			StartCoroutine("UseKaiserFollow");
	}
	
	protected GameObject currKaiser;
	protected bool destroyingKaiser = false;
	/// <summary>
	/// Spawns the beam as a child 2.5 up and 1 forward, turned -90 about Y. The spin rate is fixed
	/// once: the normalised euler Y times kaiserSpeed, negated when the boss lies on the player's
	/// right, that is when the player is on the boss's left. For example, an euler of (0,90,0)
	/// normalises to (0,1,0), giving 5 degrees per second. The total time, including the wait, is
	/// kaiserDuration.
	/// </summary>
	IEnumerator UseKaiser()
	{
		Quaternion rotateToTarget = Quaternion.identity;
		rotateToTarget.eulerAngles = new Vector3(0, -90, 0);
		currKaiser = (GameObject)Instantiate(kaiserPrefab, transform.position + transform.TransformDirection(new Vector3(0, 2.5f, 1)),
											 transform.rotation * rotateToTarget);
		currKaiser.transform.parent = gameObject.transform;
		float endsAt = Time.time + kaiserDuration;
				
		//Cálculo de ÁNGULO a JUGADOR
		Vector3 relativePos = transform.position - target.transform.position;
		relativePos.y = 0;
		relativePos.Normalize();
		
		Quaternion rotationToPlayer = Quaternion.LookRotation(relativePos,Vector3.up);
		var normalizedEuler = rotationToPlayer.eulerAngles.normalized;
		
		if(Vector3.Distance(relativePos, transform.right) < Vector3.Distance(relativePos, -transform.right))
			normalizedEuler*= -1.0f;
		
		yield return new WaitForSeconds(kaiserWaitBeforeRotation);
		animController.SetDirection(Vector3.zero, Movement.None);
		
		while(Time.time<endsAt)
		{
			transform.Rotate(new Vector3(0, normalizedEuler.y, 0)*kaiserSpeed*Time.deltaTime);
			yield return 0;
		}
		animController.SetConditionState("beam", false);
	}
	
	/// <summary>
	/// Recomputes the turn every frame. If this frame's step is larger than the remaining yaw gap
	/// to the player, it snaps with LookAt instead of rotating, so it never overshoots.
	/// </summary>
	IEnumerator UseKaiserFollow()
	{
		Quaternion rotateToTarget = Quaternion.identity;
		rotateToTarget.eulerAngles = new Vector3(0, 269.67f, 0);
		currKaiser = (GameObject)Instantiate(kaiserPrefab, transform.position + transform.TransformDirection(new Vector3(0, 2.5f, 1)),
												 transform.rotation * rotateToTarget);
		currKaiser.transform.parent = gameObject.transform;
		float endsAt = Time.time + kaiserDuration;
						
		yield return new WaitForSeconds(kaiserWaitBeforeRotation);
		animController.SetDirection(Vector3.zero, Movement.None);
		
		while(Time.time<endsAt)
		{				
		//Cálculo de ÁNGULO a JUGADOR
			Vector3 relativePos = transform.position - target.transform.position;
			relativePos.y = 0;
			relativePos.Normalize();
			
			Quaternion rotationToPlayer = Quaternion.LookRotation(relativePos,Vector3.up);
			var normalizedEuler = rotationToPlayer.eulerAngles.normalized;
			
			
			if(Vector3.Distance(relativePos, transform.right) < Vector3.Distance(relativePos, -transform.right))
				normalizedEuler*= -1.0f;
			
			if(relativePos*(-1.0f) != transform.forward)
			{
				Vector3 finalRot = relativePos*(-1.0f);
				
				Quaternion bestQuat = new Quaternion();
				bestQuat.eulerAngles = finalRot;		
				float dt = Time.deltaTime;
				Vector3 newRot = new Vector3(0, normalizedEuler.y, 0)*kaiserSpeed*dt;
				if((Mathf.Abs(newRot.y) > Mathf.Abs(transform.rotation.eulerAngles.y - Quaternion.LookRotation((finalRot), Vector3.up).eulerAngles.y)))
				{
					transform.LookAt(new Vector3(target.transform.position.x, transform.position.y, target.transform.position.z));
				}else{
					transform.Rotate(newRot);
				}
			}
			yield return 0;
		}
		
		animController.SetConditionState("beam", false);
	}
	
	void DestroyKaiser()
	{
		if(currKaiser!=null)
		{
			// The flag tells StartKaiser to cut the fade short if a new beam is asked for before
			// dieKaiser finishes.
			destroyingKaiser = true;
			StopCoroutine("UseKaiser");
			StopCoroutine("UseKaiserFollow");
			animController.SetConditionState("beam", false);
			StartCoroutine("dieKaiser");
		}
	}
	
	IEnumerator dieKaiser()
	{
		// Detaching leaves the beam where it was. Emitters stop and colliders are disabled so the
		// fading beam deals no hits, and it is destroyed after kaiserDestroyWait.
		currKaiser.transform.parent = null;
		ParticleEmitter[] particles = currKaiser.GetComponentsInChildren<ParticleEmitter>();
		foreach(ParticleEmitter some in particles)
			some.emit = false;
		
		Collider[] kaiserCols = currKaiser.GetComponentsInChildren<Collider>();
		foreach(Collider some in kaiserCols)
			some.enabled = false;
		
		yield return new WaitForSeconds(kaiserDestroyWait);
		Destroy(currKaiser);
		destroyingKaiser = false;
	}
	#endregion
	
	void CheckCounter()
	{
		if(!IsDead())
		{
			if(Random.Range(0.0f, 1.0f)<=counterChance)
			{
				ActivateAnimCondition("counter");
			}
		}
	}
	
	void CheckMinorCounter()
	{//Also distance check!
		if(!IsDead())
		{
			if(Random.Range(0.0f, 1.0f)<=minorCounterChance && Distance2Player() < distances[0])
			{
				ActivateAnimCondition("counter");
			}
		}
	}
	
	/// <summary>
	/// 0 is normal, 1 is transitioning and 2 is dark. Darkness works only from 0 and Lightness only
	/// from 2, so calls made during a transition are ignored.
	/// </summary>
	protected int apocalypseState = 0;
	void Darkness()
	{
		if(apocalypseState == 0)
		{
			aoeAvailableAt = Time.time + aoePause;
			
			apocalypseState = 1;
			mouseCam.gameObject.SendMessage("ApocalypseEffect", apocalypseDurationIn);
			StartCoroutine("WaitApocalypse", 2);
		}
	}
	
	void Lightness()
	{
		if(apocalypseState == 2)
		{
			apocalypseState = 1;
			mouseCam.gameObject.SendMessage("ApocalypseEffect", -apocalypseDurationOut);
			StartCoroutine("WaitApocalypse", 0);
		}
	}
	
	/// <summary>
	/// Waits the duration that matches the target state before committing to it.
	/// </summary>
	IEnumerator WaitApocalypse(int newState)
	{
		yield return new WaitForSeconds(newState==0?apocalypseDurationOut:apocalypseDurationIn);
		apocalypseState = newState;
	}

	void RightClawsOn()
	{
		foreach(NcTrailTexture trail in trailsRight)
		{
			// The tip size is reapplied before each init, so changes to clawSize take effect on
			// the next swing.
			trail.m_fTipSize = clawSize;
			trail.InitTrailObject();
		}
	}
	
	void RightClawsOff()
	{
		foreach(NcTrailTexture trail in trailsRight)
			trail.OnDisable();
	}

	void LeftClawsOn()
	{
		foreach(NcTrailTexture trail in trailsLeft)
		{
			trail.m_fTipSize = clawSize;
			trail.InitTrailObject();
		}
	}
	
	void LeftClawsOff()
	{
		foreach(NcTrailTexture trail in trailsLeft)
			trail.OnDisable();
	}
	
	void ActivateGob()
	{
		gameObject.SetActive(true);
	}
	
	void IncreaseState()
	{
		// This only requests a state; ActivateState applies it through SetState.
		desiredState++;
	}
	
	void SetState(int i)
	{
		if(i > state) //ya no puede bajar.
		{
			int last = state;
			state = i;
			// State i uses pilarMaterials[i-1], so the array needs one material per state above 0.
			// A clone wave still in progress is killed, and the cutscene plays only if it is not
			// already running, showing the mask of the state being left.
			pilarRenderer.material = pilarMaterials[i-1];
			if(clonesWave.bStarted && !clonesWave.IsFinished)
				lvlEnemies.KillAllEnemies(clonesWave);
			
			if(!changeStateCut.UsingItem)
			{
				lvlEnemies.SetTarget(null);
				SetCutMask(last);
				changeStateCut.ActivateCutscene();				
			}
		}
	}
	
	void SetCutsceneMask()
	{
		SetCutMask(desiredState);
	}
	
	void SetCutMask(int index)
	{
		// Loops over masks.Length but writes masksCut, so masksCut must be at least that long. An
		// index outside the range hides every mask.
		for(int i=0; i<masks.Length; i++)
			masksCut[i].SetActive(i==index);
	}
	
	void SetMask()
	{
		for(int i=0; i<masks.Length; i++)
			masks[i].SetActive(i==state);
	}
	
	void ActivateState()
	{
		// Masks follow state only when pData.IsDlc is set; otherwise UpdateState runs the colour
		// cycle instead.
		SetState(desiredState);
		if(pData.IsDlc)
			SetMask();
	}

	void RepositionBaal()
	{
		transform.position = returnPos.position;
		transform.rotation = returnPos.rotation;
	}
	
	void ChangeColor()
	{
		// Advances only while the cycle is active and wraps around: with three particles, index 2
		// goes back to 0.
		if(colorState != -1)
		{
			colorState++;
			if(colorState >= colorParticles.Length)
				colorState = 0;
			UpdateColorParticles();
		}
	}
	
	void UpdateColorParticles()
	{
		if(colorState>-1)
			for(int i=0; i<colorParticles.Length; i++)
				colorParticles[i].enableEmission = (i==colorState);
		
		// The weakness is colorState+1, so -1 gives the PlayableCharacters value 0 and index 0
		// gives 1.
		vulnerableToChar = (PlayableCharacters)(colorState+1);
	}

	void UpdateState()
	{
		// Secondary behaviour index state-1 matches state 1 to entry 0. This also ends the
		// cutscene lock, and stateMArmor applies only in state 1.
		if(state > 0)
			SetSecondaryIA(state-1);
		
		CutOver();
		
		enemyAttributes.mArmor = state==1?stateMArmor:origMResist;
		
		if(!pData.IsDlc)
		{
			if(state == 3)
			{
				colorState = 0;
				foreach(ParticleSystem some in colorParticles)
					some.gameObject.SetActive(true);
			}else{
				colorState = -1;
			}
			UpdateColorParticles();
		}
	}
	
	void CheckMalekithWave()
	{
		// The clone wave joins at state 3 when pData.IsDlc is set and at state 5 otherwise.
		if((pData.IsDlc && state==3) || (!pData.IsDlc && state == 5)){
			clonesWave.OnInsiderEnter();
		}
	}
	
	void TeleportBeam()
	{
		wantsToBeamTp = true;
	}
	
	IEnumerator BeamCoro()
	{
		// Waits for preBeamSequence to start and then finish before timing anything. The duration
		// is checked after each spawn, so with beamWait {1,2} and 15 seconds, beams come at 1, 3,
		// 4 and so on, up to 15.
		bInAction = true;
		
		while(!preBeamSequence.UsingItem)
			yield return 0;
		
		while(preBeamSequence.UsingItem)
			yield return 0;
		
		float initTime = Time.time;
		int orderBeam = 0;
		do{
			yield return new WaitForSeconds(beamWait[orderBeam]);
		
			if(upBeamObj!=null)
			{
				animController.SpawnEffect(
					upBeamObj,
					transform.position + transform.TransformDirection(upBeamOffset),
					transform.rotation*upBeamObj.transform.rotation,
					null, true);
			}
			
			orderBeam++;
			if(orderBeam >= beamWait.Length)
				orderBeam = 0;
			
		}while(initTime+beamPhaseDuration > Time.time);
		animController.SetConditionState("upperTeleport", false);
	}
	
	public void BeamPhase()
	{
		// The camera is locked onto forcedLockPos, and the coroutine restarts so only one beam
		// timer runs.
		lvlEnemies.forcedSecondaryCamTarget = forcedLockPos;
		mouseCam.HardLock(true);
		mouseCam.DefaultRotSpeed();
		StopCoroutine("BeamCoro");
		StartCoroutine("BeamCoro");
	}
	
	public void EndBeamPhase()
	{
		// The forced target is cleared only if it still belongs to this boss.
		if(lvlEnemies.forcedSecondaryCamTarget == forcedLockPos)
			lvlEnemies.forcedSecondaryCamTarget = null;
		
		mouseCam.GetCameraControl();
		StartCoroutine("RestoreCam");
		mouseCam.HardLock(false);
		mouseCam.DefaultRotSpeed();
		
		animController.SetConditionState("upperTeleport", false);
		wantsToBeamTp = false;
		
		StopCoroutine("BeamCoro");
		bInAction = false;
	}
	
	IEnumerator RestoreCam()
	{
		// Over 0.8 seconds, moves from the saved pose toward desiredPos, which is read again every
		// frame because it keeps moving, while keeping the shake. Lerp clamps an overshoot on the
		// last frame, and the camera snaps at the end.
		float lerp = 0.0f;
		Vector3 desiredPos = mouseCam.desiredPos;
		float startAt = Time.time;
		Quaternion desiredRotation = Quaternion.identity;
		float duration = 0.8f;
		Vector3 origPos = mouseCam.transform.position;
		Quaternion origRot = mouseCam.transform.rotation;
		while(lerp < 1)
		{
			lerp = (Time.time-startAt)/duration;
			desiredPos = mouseCam.desiredPos;
			mouseCam.transform.position = Vector3.Lerp(origPos, desiredPos, lerp)+mouseCam.GetCamShake();
			desiredRotation = Quaternion.LookRotation(mouseCam.target.position - mouseCam.transform.position);
			mouseCam.SetCamRot(Quaternion.Lerp(origRot, desiredRotation, lerp));
			
			yield return 0;
		}
		mouseCam.transform.position = desiredPos+mouseCam.GetCamShake();
		mouseCam.RestoreCameraControl();
	}
	
	public void Teleport2Beam()
	{
		// The upperTeleport condition decides the direction: when set, the boss goes up to beamPos
		// and starts the cutscene; when clear, it ends the phase and returns to returnPos.
		bool goingUp = animController.IsAnimCondition("upperTeleport");
		if(goingUp)
		{
			lvlEnemies.SetTarget(null);
			preBeamSequence.ActivateCutscene();
		}else{
			EndBeamPhase();
		}
		animController.flyEnemy = goingUp;
		transform.position = goingUp?beamPos.position:returnPos.position;
		transform.rotation = goingUp?beamPos.rotation:returnPos.rotation;
	}
	
	void OnCut()
	{
		// The cut makes the boss invulnerable and sets bInAction until CutOver clears both.
		foreach(ParticleSystem can in colorParticles)
			can.gameObject.SetActive(false);
		SetCutState(true);
	}
	
	void CutOver()
	{
		SetCutState(false);
	}
	
	void SetCutState(bool inCut)
	{
		enemyAttributes.temporalInvulnerability = inCut;
		bInAction = inCut;
	}

	void BaalBlockTp()
	{
		// Leaves the boss uncontrolled, invulnerable and faded in a forced dash; EndTp must follow
		// to give control back.
		if(tpEffect != null)
			Instantiate(tpEffect, transform.position+tpEffectOffset, transform.rotation);		
		
		CanControl = false;
		SetInvulnerable( true );
		InstantFadeOut();
		StopMovement();

		animController.TransformationForceState("dash");
	}
	
	void EndTp()
	{
		// The landing spot is up to randomTpPos*3 ahead of the target along the camera's flattened
		// forward, plus a random 0 to randomTpPos on x and z. With 5, that is at most 15 ahead
		// plus up to 5, and less when the camera tilts because the flattened vector is shorter.
		Vector3 extraOffset = mouseCam.transform.forward;
		extraOffset.y = 0;
		
		Vector3 idealTpPos = target.transform.position+extraOffset*(randomTpPos*3);		
		Vector3 playerPos = (tpToPlayer||mapCenter==null)?
			new Vector3(idealTpPos.x+Random.Range(0,randomTpPos), animController.GetInitialY(), idealTpPos.z+Random.Range(0,randomTpPos)):
			mapCenter.position;
		transform.position = playerPos;
		if(tpEffect != null)
			Instantiate(tpEffect, transform.position+tpEffectOffset, transform.rotation);		
		CanControl = true;
		SetInvulnerable( false );	
	}
	
	void FarCamera10()
	{
		// Pulls the camera to distance 9 over 0.75 seconds and restores the original distance
		// after 10 seconds.
		mouseCam.DistanceCamIn(9f, 0.75f);
		Invoke("FarCameraDone", 10f);
	}
	
	void FarCameraDone()
	{
		mouseCam.DistanceCamIn(mouseCam.OrigDistance, 0.75f);
	}

	public override bool IsInvulnerable()
	{
		return enemyAttributes.bIsInvulnerable || enemyAttributes.temporalInvulnerability;
	}
	
	public override bool IsBreakable(DamageInfo dmInfo)
	{
		// A boss with a pending state change cannot be broken.
		return base.IsBreakable (dmInfo) && !(desiredState > state);
	}
	
	protected override bool canBeInterrupted()
	{
		return base.canBeInterrupted() && !(desiredState > state);
	}
}
