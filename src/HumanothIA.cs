/*
 * Drives a boss enemy by answering the behaviour tree's action and condition requests by integer
 * index, mapped through the two enums below. DoAction turns an action index into animator
 * conditions and movement settings, and it refuses while an action runs or while the animator is
 * outside the idle and walk states. Teleport attacks happen in two stages: DoAction sets the dive
 * or claw flag and starts the teleport animation, then the private methods further down read those
 * flags to choose the follow-up condition and the landing point. bInAction is shared by the spawn,
 * hurt and death code, and it blocks both actions and conditions while set.
 */
using UnityEngine;
using System.Collections;

public class HumanothIA : IA {
	
	//Action Types
	enum ActionTypes {
		/// <summary>
		/// Values are the action indices that DoAction casts from the tree, so reordering this enum
		/// changes what stored trees do.
		/// </summary>
		Idle,
		Acercarse,
		Alejarse,
		TailAttack,
		Carga,
		FocusAttack,
		DiveKick,
		Omnislash,
		Rotar,
		RotarInv,
		JumpBack,
		LevitateAcercarse,
		LevitateAlejarse,
		Beam
	};
		
	//Condition Types
	enum ConditionTypes {
		/// <summary>
		/// Values are the condition indices used by CheckCondition, and their names are the command
		/// strings that _IsCommand matches.
		/// </summary>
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
		EnemyInDist3,
	};
	
	//Parameters
	public LayerMask teleportRaycastLayer;
	/// <summary>
	/// Number of claw teleports in one Omnislash; DoAction copies it into remainingSlashes.
	/// </summary>
	public int omniSlashAttacks = 3;
	
	//public
	public float clawWaitTime = 1f;
	/// <summary>
	/// Seconds to wait before raising the dive condition after a teleport; clawWaitTime plays the
	/// same role for claws.
	/// </summary>
	public float diveWaitTime = 1f;
	/// <summary>
	/// Radius around the target where claw teleports land, shortened when the raycast hits
	/// teleportRaycastLayer.
	/// </summary>
	public float tpCircleDist = 4f;
	
	//private
	protected int remainingSlashes;
	
	/// <summary>
	/// Set by DoAction so that CheckTpStyle knows which follow-up to play after the teleport
	/// animation; dive is also set by CheckCounter, where it stops RestoreIfNoCounter from
	/// restoring the boss.
	/// </summary>
	protected bool claw = false;
	protected bool dive = false;
	
	/// <summary>
	/// Returns true only when an action was started, and it accepts only indices that appear in
	/// ActionTypes.
	/// </summary>
	public override bool DoAction(int iAction)
	{
		// Cleared before the state check, so even a refused call leaves no sleep time.
		fSleepTime = 0;
		
		//only do actions in the base layer
		if (!(animController.isInState("Base Layer.idle") || 
			animController.isInState("Base Layer.walk") || 
			animController.isInState("Base Layer.walktype2")) || 
			bInAction)
			return false;
		
		// Every action starts out facing the player; the retreat cases reverse it with Against
		// below.
		animController.SetMovementDirection(Movement.Towards);		
		switch((ActionTypes)iAction)
		{
			case ActionTypes.Idle:
				StopMovement();
				fDirection = 0;
				return true;
			case ActionTypes.TailAttack:
				ActivateAnimCondition("tail");
				fDirection = 0;
				fZDirection = 0;
				return true;
			case ActionTypes.Acercarse:
				animController.SetConditionState("walk",true);
				animController.SetConditionState("levitate",false);
				// Only the locomotion actions set a sleep of 1; attacks leave it at 0.
				fSleepTime = 1;
				return true;
			case ActionTypes.Alejarse:
				animController.SetConditionState("walk",true);
				animController.SetConditionState("levitate",false);
				UpdateDirections(Movement.Against);
				SetDirection(Movement.Against);
				fSleepTime = 1;
				return true;
			case ActionTypes.LevitateAcercarse:
				animController.SetConditionState("walk",false);
				animController.SetConditionState("levitate",true);			
				fSleepTime = 1;
				return true;
			case ActionTypes.LevitateAlejarse:
				animController.SetConditionState("walk",false);
				animController.SetConditionState("levitate",true);
				UpdateDirections(Movement.Against);
				SetDirection(Movement.Against);
				fSleepTime = 1;
				return true;
			case ActionTypes.Rotar:
				ActivateAnimCondition("movlateral");
				fSleepTime = 1;
				return true;
			case ActionTypes.RotarInv:
				ActivateAnimCondition("movlateralmirror");
				fSleepTime = 1;
				return true;
			case ActionTypes.Carga:
				animController.ActivateAnimCondition("bash");
				return true;
			case ActionTypes.JumpBack:
				ActivateAnimCondition("jumpback");
				return true;
			case ActionTypes.DiveKick:
				claw = false;
				dive = true;
				ActivateAnimCondition("teleport");
				return true;
			case ActionTypes.FocusAttack:
				ActivateAnimCondition("focus");
				return true;
			case ActionTypes.Omnislash:
				dive = false;
				claw = true;
				// With the default of 3, ClawUsed brings this to 2, 1 and then 0, and at 0
				// CheckNextSlashAction chooses spawn instead of claw.
				remainingSlashes = omniSlashAttacks;
				ActivateAnimCondition("teleport");
				return true;
			case ActionTypes.Beam:
				ActivateAnimCondition("beam");
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Every condition reads false while bInAction is set, so no branch of the tree passes during
	/// hurt, death or spawn.
	/// </summary>
	public override bool CheckCondition(int iCondition)
	{
		//We do not check conditions while the boss is doing an action
		if (bInAction) 
		{
			return false;
		}
		
		switch((ConditionTypes)iCondition)
		{
			case ConditionTypes.Distancia0:
				// Strict comparison: a player exactly at distances[0] does not count as inside it.
				return Distance2Player() < distances[0];
			case ConditionTypes.Distancia1:
				return Distance2Player() < distances[1];
			case ConditionTypes.Distancia2:
				return Distance2Player() < distances[2];
			case ConditionTypes.Distancia3:
				return Distance2Player() < distances[3];
			case ConditionTypes.Vida25Percent:
				// At a health of 0.2, both this and Vida50Percent are true.
				return 0.25 > enemyAttributes.Clamped01Health;
			case ConditionTypes.Vida50Percent:
				return 0.50 > enemyAttributes.Clamped01Health;
			case ConditionTypes.EnemyClose:
				return lvlEnemies.CheckOtherClose(gameObject);
			case ConditionTypes.PlayerHardHurt:
				return lvlEnemies.playerHardHurt();
			case ConditionTypes.Grounded:
				return charCtrl.isGrounded;
			case ConditionTypes.EnemyInDist0:
				return EnemyInDistance(distances[0]);
			case ConditionTypes.EnemyInDist1:
				return EnemyInDistance(distances[1]);
			case ConditionTypes.EnemyInDist2:
				return EnemyInDistance(distances[2]);
			case ConditionTypes.EnemyInDist3:
				return EnemyInDistance(distances[3]);
		}
		return false;
	}
	
	protected override bool _IsCommand(string sCommand, bool useOnPressAndRelease)
	{
		// Matches the command name exactly against the enum names, so "Grounded" evaluates
		// condition 8; an unknown string gives false.
		foreach (ConditionTypes condition in (ConditionTypes[])System.Enum.GetValues(typeof(ConditionTypes)))
		{
			if (condition.ToString() == sCommand)
				return CheckCondition((int)condition);
		}
		return false;
	}
	
	public override void StopMovement()
	{
		animController.SetConditionState("walk",false);
		animController.SetConditionState("levitate",false);
		return;
	}
	
	public override void Start()
	{
		// In the loading scene, even base.Start is skipped.
		if (Application.loadedLevelName == "Loading")
			return;
		base.Start();
		SpawnEffect();
		bInAction = false;
		// The boss stays invulnerable and ignores other enemies while it spawns.
		SetInvulnerable(true);
		CollideWithEnemies = false;
		StartCoroutine("Aparece");
		
	}
	
	public IEnumerator Aparece()
	{
		do
		{
			// Raises spawn every frame until the animator leaves idle, then waits for it to return
			// to idle before the tree starts running.
			ActivateAnimCondition("spawn");
			yield return 0;
		}
		while (animController.isInState("Base Layer.idle"));
		
		do
		{
			yield return 0;
		}
		while (!animController.isInState("Base Layer.idle"));
		
		yield return null;
		StartIALoop();
	}
	
	protected override void StartDead()
	{
		base.StartDead();
		trailoff();
		bInAction = true;
		CanControl = false;
		// Started by name, so these calls only stop coroutines that were also started by name.
		StopCoroutine("Action_LauncherHurt");
		StopCoroutine("Action_HardHurt");
		StartCoroutine(Action_HardHurt());
	}
	
	protected override void HardHurt()
	{
		bInAction = true;
		// An airborne boss falls faster before the hard-hurt animation plays.
		if (!animController.IsGrounded)
		{
			animController.SpeedUpGravity();
		}
		StartCoroutine("Action_HardHurt");
	}
	
	protected override void MinorHurt()
	{
		// On the ground it plays a flinch; in the air it only slows gravity.
		if (animController.IsGrounded)
			ForceAnimCondition("minorhurt");
		else
			animController.SlowGravity();
	}
	
	protected override void LauncherHurt()
	{
		ForceAnimCondition("launcherhurt","launchstart");
	}
	
	public IEnumerator Action_HardHurt()
	{
		CollideWithEnemies = false;
		
		ForceAnimCondition("hardhurt");
		
		do
		{
			yield return 0;
		}
		while (!animController.isInState("Base Layer.hardhurt"));
		
		// The death effect and soul drop run once the hardhurt state is reached, and the coroutine
		// then waits for that state to end.
		if (enemyAttributes.IsDead)
		{
			yield return new WaitForSeconds(deathEffectWait);
			UseDeathEffect();
			
			StartCoroutine(DropSoulsNDie());
		}
	
		do
		{
			yield return 0;
		}
		while (animController.isInState("Base Layer.hardhurt"));
		
		// A dead boss keeps bInAction set, so the tree never acts again.
		if (!enemyAttributes.IsDead)
			bInAction = false;
	}
	
	protected override void Fade(float speed,bool onlyIfSameStart)
	{
		// A negative speed also sets ignoreRepeller, and any other speed clears it.
		base.Fade (speed,onlyIfSameStart);
		//desactiva el gob si el ratio es negativo	
		animController.ignoreRepeller = (speed < 0);
	}
	
	private void RestoreIfNoCounter()
	{
		// After a counter, dive is true, so the boss stays invulnerable and intangible until
		// DiveUsed clears the flag.
		if (!dive)
		{
			SetInvulnerable(false);
			Tangible();
		}
	}
	private void CheckCounter()
	{
		// counterChance is compared with a uniform draw, so a value of 0.3 counters about three
		// hits in ten.
		if (UnityEngine.Random.Range(0.0f,1.0f) < counterChance)
		{
			ActivateAnimCondition("counter");
			Intangible();
			SetInvulnerable(true);
			dive = true;
		}
	}
	
	public override IEnumerator OnDeath()
	{
		yield return 0;
		CollideWithEnemies = false;
		// Untagged, so anything that looks for this tag no longer finds the dying boss.
		tag = "Untagged";
		foreach(GameObject trail in trailGob)
		{
			// DontRequireReceiver keeps trails that lack DestroyThis from raising errors.
			if (trail != null)
				trail.SendMessage("DestroyThis",SendMessageOptions.DontRequireReceiver);
		}
		yield return new WaitForSeconds(afterEffectDeathIn);
		lvlEnemies.RemoveEnemy(gameObject);
		
	}
	
	private void DiveUsed()
	{
		dive = false;
		// The dive starts 7 units straight above the target.
		TeleportTo(target.transform.position + new Vector3(0,7,0));
	}
	
	private void ClawUsed()
	{
		claw = false;
		remainingSlashes--;
		
		// Both components are drawn from -1 to 1 and never normalised, so the landing offset
		// ranges from 0 up to about 1.41 times tpCircleDist (5.66 with the default of 4).
		Vector3 initialDirection = new Vector3(UnityEngine.Random.Range(-1f,1f),0,UnityEngine.Random.Range(-1f,1f));
		
		RaycastHit clawHit = new RaycastHit();
		Vector3 objective = target.transform.position + initialDirection* tpCircleDist;
		
		// If a wall on teleportRaycastLayer lies before the objective, the boss lands at the hit
		// point instead, so it never lands past the wall.
		if (Physics.Raycast(target.transform.position,initialDirection,out clawHit, initialDirection.magnitude * tpCircleDist, teleportRaycastLayer))
		{
			// Keeps the target's height, because the hit point's height may differ.
			float tmp = objective.y;
			objective = clawHit.point;
			objective.y = tmp;
		}
		
		
		TeleportTo(objective);
		// Turns toward the target right after landing so that the claw strikes it.
		animController.FaceTarget(Movement.Towards,false);
	}
	
	private void CheckNextSlashAction()
	{
		// Keeps clawing while slashes remain, and otherwise plays spawn to end the sequence.
		StartCoroutine(ActivateConditionAfterSeconds((remainingSlashes > 0) ? "claw" : "spawn", clawWaitTime));
	}
	
	protected override void OnHit()
	{
		base.OnHit();
		// Any hit cancels the chosen teleport place.
		tpPlace = TeleportPlace.None;
	}
	
	private void CheckTpStyle()
	{
		// Claw is checked before dive, so claw wins if both flags are set.
		if (claw)
			StartCoroutine(ActivateConditionAfterSeconds("claw", clawWaitTime));
		else if (dive)	
			StartCoroutine(ActivateConditionAfterSeconds("dive", diveWaitTime));
	}
	
	IEnumerator ActivateConditionAfterSeconds(string condition, float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		ActivateAnimCondition(condition);
	}
}
