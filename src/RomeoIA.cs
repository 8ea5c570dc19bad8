/*
 * Drives Romeo, the grounded swordsman of the two-boss stage, through the IA base class's action
 * and condition scheme. DoAction turns action indices into locomotion flags and attack triggers;
 * CheckCondition answers distance, health, grounded and nearby-enemy tests, also by name through
 * _IsCommand. RomeoStageManager switches him to his secondary tree when the lady falls. Hard hits
 * and death run through Action_HardHurt; on death he sends onDeathMsg to targetMsg once and leaves
 * the level's enemy list.
 */
using UnityEngine;
using System.Collections;

public class RomeoIA : IA {
	private enum ActionTypes {Idle, Acercarse, Alejarse, Rotar, RotarInv, Combo, Carga, Spell};
	private enum ConditionTypes {Distancia0, Distancia1, Distancia2, Distancia3, EnemyClose, PocaVida, PlayerHardHurt, Grounded, EnemyInDist0, EnemyInDist1, EnemyInDist2, EnemyInDist3, FarFromStart};

	public GameObject targetMsg;
	public string onDeathMsg = "RomeoDerrotado";

	/// <summary>
	/// Accepted only from idle, running or strafing, and never during an action. Each movement
	/// case leaves exactly one locomotion flag on.
	/// </summary>
	public override bool DoAction(int iAction) {
		fSleepTime = 0.0f;
		if(!(animController.isInState("Base Layer.idle") || animController.isInState("Base Layer.run")
		     || animController.isInState("Base Layer.movlateral") || animController.isInState("Base Layer.movlateralmirror")) || bInAction) {
			return false;
		}

		animController.SetMovementDirection(Movement.Towards);

		switch((ActionTypes) iAction) {
			case ActionTypes.Idle:
				StopMovement();
				fSleepTime = 0.5f;
				return true;
			case ActionTypes.Acercarse:
				SetLocomotion("run");
				fSleepTime = 0.8f;
				return true;
			case ActionTypes.Alejarse:
				SetLocomotion("run");
				UpdateDirections(Movement.Against);
				SetDirection(Movement.Against);
				fSleepTime = 2.0f;
				return true;
			case ActionTypes.Rotar:
				SetLocomotion("movlateral");
				fSleepTime = 2.0f;
				return true;
			case ActionTypes.RotarInv:
				SetLocomotion("movlateralmirror");
				fSleepTime = 2.0f;
				return true;
			case ActionTypes.Combo:
				StopMovement();
				ActivateAnimCondition("combo");
				return true;
			case ActionTypes.Carga:
				StopMovement();
				ActivateAnimCondition("charge");
				return true;
			case ActionTypes.Spell:
				StopMovement();
				ActivateAnimCondition("spell");
				fSleepTime = 0.5f;
				return true;
		}
		return false;
	}

	public override bool CheckCondition(int iCondition) {
		if(bInAction) {
			return false;
		}
		switch((ConditionTypes) iCondition) {
			case ConditionTypes.Distancia0:
				return Distance2Player() < distances[0];
			case ConditionTypes.Distancia1:
				return Distance2Player() < distances[1];
			case ConditionTypes.Distancia2:
				return Distance2Player() < distances[2];
			case ConditionTypes.Distancia3:
				return Distance2Player() < distances[3];
			case ConditionTypes.EnemyClose:
				return lvlEnemies.CheckOtherClose(gameObject);
			case ConditionTypes.PocaVida:
				return enemyAttributes.Clamped01Health < 0.5f;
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
			case ConditionTypes.FarFromStart:
				return enemyAttributes.GetRestZone() != null && Vector3.Distance(enemyAttributes.GetRestZone().transform.position, transform.position) > farFromStartDistance;
		}
		return false;
	}

	protected override bool _IsCommand(string sCommand, bool useOnPressAndRelease) {
		foreach(ConditionTypes t in System.Enum.GetValues(typeof(ConditionTypes))) {
			if(t.ToString() == sCommand) {
				return CheckCondition((int) t);
			}
		}
		return false;
	}

	public override void StopMovement() {
		SetLocomotion(string.Empty);
	}

	/// <summary>
	/// Turns the named locomotion flag on and the other two off; an empty name clears all three.
	/// </summary>
	void SetLocomotion(string flag) {
		animController.SetConditionState("run", flag == "run");
		animController.SetConditionState("movlateral", flag == "movlateral");
		animController.SetConditionState("movlateralmirror", flag == "movlateralmirror");
	}

	/// <summary>
	/// Skipped in the Loading scene; otherwise he registers with the level and starts thinking.
	/// </summary>
	public override void Start() {
		if(Application.loadedLevelName == "Loading")
			return;

		base.Start();
		lvlEnemies.AddEnemy(gameObject, enemyAttributes.SubWave);
		bInAction = false;
		StartIALoop();
	}

	protected override void StartDead() {
		base.StartDead();
		trailoff();
		bInAction = true;
		CanControl = false;
		StopMovement();
		StartCoroutine(Action_HardHurt());
	}

	/// <summary>
	/// In the air a hard hit only speeds up the fall before the hurt routine runs.
	/// </summary>
	protected override void HardHurt() {
		if(!animController.IsGrounded) {
			animController.SpeedUpGravity();
		}
		StartCoroutine(Action_HardHurt());
	}

	protected override void MinorHurt() {
		if(animController.IsGrounded) {
			ForceAnimCondition("minorhurt");
		} else {
			animController.SlowGravity();
		}
	}

	protected override void LauncherHurt() {
		HardHurt();
	}

	/// <summary>
	/// While alive it holds actions until the hardhurt state has been entered and left. Dead, it
	/// waits for the death state, plays the death effect and drops the souls.
	/// </summary>
	public IEnumerator Action_HardHurt() {
		bInAction = true;
		CollideWithEnemies = false;
		if(enemyAttributes.IsDead) {
			animController.SetConditionState("death", true);
			do {
				yield return 0;
			} while(!animController.isInState("Base Layer.death"));
			yield return new WaitForSeconds(deathEffectWait);
			UseDeathEffect();
			StartCoroutine(DropSoulsNDie());
		} else {
			do {
				ForceAnimCondition("hardhurt");
				yield return 0;
			} while(!animController.isInState("Base Layer.hardhurt"));
			do {
				yield return 0;
			} while(animController.isInState("Base Layer.hardhurt"));
			if(!enemyAttributes.IsDead) {
				bInAction = false;
				CollideWithEnemies = true;
			}
		}
	}

	public override IEnumerator OnDeath() {
		yield return 0;
		CollideWithEnemies = false;
		tag = "Untagged";
		foreach(GameObject t in trailGob) {
			if (t != null)
				t.SendMessage("DestroyThis", SendMessageOptions.DontRequireReceiver);
		}
		if(!string.IsNullOrEmpty(onDeathMsg) && targetMsg != null) {
			targetMsg.SendMessage(onDeathMsg);
			targetMsg = null;
		}
		yield return new WaitForSeconds(afterEffectDeathIn);
		lvlEnemies.RemoveEnemy(gameObject);
	}
}
