/*
 * Drives the Red Lady, a witch who fights on foot and from the air, through the IA base class's
 * action and condition scheme. Flying up switches her to flight and hands the camera to upCamera;
 * landing gives it back. Teleports go through tpPlace like the other brains. The area managers
 * hear of her through targetMsg: onDeathMsg when she dies and runawayMsg when the Huir action
 * makes her flee. RomeoStageManager also moves her to a ground point with MoveToGround, asks
 * OnAir for its camera, and takes her out of the fight and back with SetActive.
 */
using UnityEngine;
using System.Collections;

public class RedLadyIA : IA {
	private enum ActionTypes {Idle, Acercarse, Alejarse, Combo, Spell, Subir, Bajar, TeleportRandom, TeleportCercano, TeleportLejano, Huir};
	private enum ConditionTypes {Distancia0, Distancia1, Distancia2, Distancia3, EnemyClose, PocaVida, PlayerHardHurt, EnAire, Grounded, EnemyInDist0, EnemyInDist1, EnemyInDist2, EnemyInDist3, FarFromStart};

	/// <summary>
	/// Camera zone that frames her while she flies; it is entered on Subir and left on landing.
	/// </summary>
	public FollowCamera upCamera;
	/// <summary>
	/// Points MoveToGround can put her on, by index.
	/// </summary>
	public Transform[] groundPoints = new Transform[0];
	public GameObject targetMsg;
	public string onDeathMsg = "RedLadyDerrotada";
	public string runawayMsg = "RedLadyRunaway";

	/// <summary>
	/// Accepted only from idle, flying idle, running or strafing, and never during an action.
	/// </summary>
	public override bool DoAction(int iAction) {
		fSleepTime = 0.0f;
		if(!(animController.isInState("Base Layer.idle") || animController.isInState("Base Layer.flyidle") || animController.isInState("Base Layer.run")
		     || animController.isInState("Base Layer.movlateral")) || bInAction) {
			return false;
		}

		animController.SetMovementDirection(Movement.Towards);

		switch((ActionTypes) iAction) {
			case ActionTypes.Idle:
				StopMovement();
				fSleepTime = 0.5f;
				return true;
			case ActionTypes.Acercarse:
				animController.SetConditionState("movlateral", false);
				animController.SetConditionState("run", true);
				fSleepTime = 0.8f;
				return true;
			case ActionTypes.Alejarse:
				animController.SetConditionState("movlateral", false);
				animController.SetConditionState("run", true);
				UpdateDirections(Movement.Against);
				SetDirection(Movement.Against);
				fSleepTime = 2.0f;
				return true;
			case ActionTypes.Combo:
				StopMovement();
				ActivateAnimCondition("combo");
				return true;
			case ActionTypes.Spell:
				StopMovement();
				ActivateAnimCondition("spell");
				fSleepTime = 0.5f;
				return true;
			case ActionTypes.Subir:
				StopMovement();
				animController.flyEnemy = true;
				animController.SetFly(FlyPosition.Altura_InicialPlus);
				ActivateAnimCondition("fly");
				if(upCamera != null) {
					upCamera.ForceEnter();
				}
				fSleepTime = 1.0f;
				return true;
			case ActionTypes.Bajar:
				Land();
				ActivateAnimCondition("land");
				fSleepTime = 1.0f;
				return true;
			case ActionTypes.TeleportRandom:
				tpPlace = TeleportPlace.RandomPoint;
				ActivateAnimCondition("teleport");
				return true;
			case ActionTypes.TeleportCercano:
				tpPlace = TeleportPlace.Closest2Player;
				ActivateAnimCondition("teleport");
				return true;
			case ActionTypes.TeleportLejano:
				tpPlace = TeleportPlace.Farest2Player;
				ActivateAnimCondition("teleport");
				return true;
			case ActionTypes.Huir:
				StartCoroutine(Runaway());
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
			case ConditionTypes.EnAire:
				return OnAir();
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
		animController.SetConditionState("run", false);
		animController.SetConditionState("movlateral", false);
	}

	public bool OnAir() {
		return animController != null && animController.OnAir();
	}

	/// <summary>
	/// Puts her on the ground at groundPoints[point], or where she is when there is no such point.
	/// The camera zone is left to the caller.
	/// </summary>
	public void MoveToGround(int point) {
		StopMovement();
		animController.flyEnemy = false;
		animController.SetFly(FlyPosition.Altura_Inicial);
		if(point >= 0 && point < groundPoints.Length && groundPoints[point] != null) {
			TeleportTo(groundPoints[point].position);
		}
		animController.SetGrounded();
		animController.SetInitialY();
	}

	/// <summary>
	/// Takes her out of the fight (still, untargetable, intangible and invulnerable, with her loop
	/// stopped) or brings her back into it.
	/// </summary>
	public void SetActive(bool active) {
		CanControl = active;
		bInAction = !active;
		SetInvulnerable(!active);
		if(active) {
			SetTargetable();
			CollideWithEnemies = true;
			StartIALoop();
		} else {
			StopMovement();
			SetUntargetable();
			CollideWithEnemies = false;
			StopCoroutine("IALoop");
		}
	}

	/// <summary>
	/// Back to ground flight rules; the up camera, if she had it, is given back.
	/// </summary>
	void Land() {
		StopMovement();
		animController.flyEnemy = false;
		animController.SetFly(FlyPosition.Altura_Inicial);
		if(upCamera != null) {
			upCamera.ForceExit();
		}
	}

	/// <summary>
	/// She stops fighting, fades out, tells targetMsg with runawayMsg, and leaves the level's enemy
	/// list and the scene.
	/// </summary>
	IEnumerator Runaway() {
		bInAction = true;
		CanControl = false;
		SetInvulnerable(true);
		SetUntargetable();
		CollideWithEnemies = false;
		Land();
		FadeOut();
		do {
			yield return 0;
		} while(IsFading());
		if(!string.IsNullOrEmpty(runawayMsg) && targetMsg != null) {
			targetMsg.SendMessage(runawayMsg);
		}
		enemyAttributes.RemoveBossNow();
		lvlEnemies.RemoveFromList(gameObject);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Skipped in the Loading scene; otherwise she registers with the level and starts thinking.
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
		Land();
		StartCoroutine(Action_HardHurt());
	}

	/// <summary>
	/// A hard hit in the air drops her: flight is switched off and the fall sped up.
	/// </summary>
	protected override void HardHurt() {
		if(OnAir()) {
			Land();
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
