/*
 * Drives the Baal gate, a rooted enemy bound by chains. ChainActivator calls ChainsActive as the
 * player enters or leaves its area: active chains are switched on, so their colliders block the
 * way, and the animator bool "chains" follows them. The gate attacks only while its chains are
 * active; otherwise every action becomes Idle. It never staggers. On death the chains drop, the
 * death message goes to targetMsg once, and the gate leaves the level's enemy list.
 */
using UnityEngine;
using System.Collections;

public class BaalGateIA : IA {
	private enum ActionTypes {Idle, ChainAttack, Beam, Summon};
	private enum ConditionTypes {Distancia0, Distancia1, Distancia2, Distancia3, PocaVida, PlayerHardHurt, ChainsActive};

	public GameObject[] chains = new GameObject[0];
	public GameObject targetMsg;
	public string onDeathMsg = "ActivateCutscene";

	private bool chainsActive;

	/// <summary>
	/// Refused outside idle or while an action runs. With the chains down, any request is Idle.
	/// </summary>
	public override bool DoAction(int iAction) {
		fSleepTime = 0.0f;
		if(!animController.isInState("Base Layer.idle") || bInAction) {
			return false;
		}
		if(!chainsActive) {
			iAction = (int) ActionTypes.Idle;
		}
		switch((ActionTypes) iAction) {
			case ActionTypes.Idle:
				StopMovement();
				fSleepTime = 0.5f;
				return true;
			case ActionTypes.ChainAttack:
				ActivateAnimCondition("chainattack");
				return true;
			case ActionTypes.Beam:
				ActivateAnimCondition("beam");
				fSleepTime = 0.5f;
				return true;
			case ActionTypes.Summon:
				ActivateAnimCondition("summon");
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
			case ConditionTypes.PocaVida:
				return enemyAttributes.Clamped01Health < 0.5f;
			case ConditionTypes.PlayerHardHurt:
				return lvlEnemies.playerHardHurt();
			case ConditionTypes.ChainsActive:
				return chainsActive;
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

	/// <summary>
	/// The gate is rooted, so there is no movement to stop.
	/// </summary>
	public override void StopMovement() {
	}

	/// <summary>
	/// Ignored once the gate is dead, so a late trigger cannot raise the chains again.
	/// </summary>
	public void ChainsActive(bool active) {
		if(active && IsDead()) {
			return;
		}
		chainsActive = active;
		foreach(GameObject chain in chains) {
			if(chain != null) {
				chain.SetActive(active);
			}
		}
		animController.SetConditionState("chains", active);
	}

	/// <summary>
	/// Skipped in the Loading scene. The chains start down until the player reaches the gate.
	/// </summary>
	public override void Start() {
		if(Application.loadedLevelName == "Loading")
			return;

		base.Start();
		lvlEnemies.AddEnemy(gameObject, enemyAttributes.SubWave);
		ChainsActive(false);
		bInAction = false;
		StartIALoop();
	}

	protected override void StartDead() {
		base.StartDead();
		trailoff();
		bInAction = true;
		CanControl = false;
		ChainsActive(false);
		StartCoroutine(Action_Death());
	}

	protected override void HardHurt() {
	}

	protected override void MinorHurt() {
	}

	protected override void LauncherHurt() {
	}

	IEnumerator Action_Death() {
		CollideWithEnemies = false;
		animController.SetConditionState("isDead", true);
		yield return new WaitForSeconds(deathEffectWait);
		UseDeathEffect();
		StartCoroutine(DropSoulsNDie());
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
