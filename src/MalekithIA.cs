/*
 * Drives Malekith, the hunter the player must hide from. SetNewSearchSpot gives him the close and
 * far spots of the zone the player entered; he then keeps going from one spot to the other,
 * appearing there with a fade and searching for a random time from that spot's wait range.
 * searching is true only while he searches at a spot, which is when MalekithSearcher checks that
 * the player is hidden; if not, it calls KillPlayer and he appears beside the player and kills
 * them. The IA tree can also make him look around, move on at once, or ask whether he searches.
 */
using UnityEngine;
using System.Collections;

public class MalekithIA : IA {
	private enum ActionTypes {Idle, Search, NextSpot};
	private enum ConditionTypes {Distancia0, Distancia1, Distancia2, Distancia3, Searching, HasSearchSpot, PlayerHardHurt};

	[HideInInspector]
	public bool searching;

	/// <summary>
	/// Distance from the player at which he appears to kill, and seconds from appearing to the
	/// kill.
	/// </summary>
	public float killDistance = 2f;
	public float killWait = 1f;

	private TeleportPoint closeSpot, farSpot;
	private Vector2 closeWait, farWait;
	/// <summary>
	/// Which spot the search goes to next; it alternates after every spot.
	/// </summary>
	private bool nextClose;
	private bool hunting;
	private bool killing;

	public override bool DoAction(int iAction) {
		fSleepTime = 0.0f;
		if(bInAction || killing) {
			return false;
		}
		switch((ActionTypes) iAction) {
			case ActionTypes.Idle:
				StopMovement();
				fSleepTime = 0.5f;
				return true;
			case ActionTypes.Search:
				ActivateAnimCondition("search");
				fSleepTime = 1.0f;
				return true;
			case ActionTypes.NextSpot:
				if(closeSpot == null && farSpot == null) {
					return false;
				}
				StartSearch();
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
			case ConditionTypes.Searching:
				return searching;
			case ConditionTypes.HasSearchSpot:
				return closeSpot != null || farSpot != null;
			case ConditionTypes.PlayerHardHurt:
				return lvlEnemies.playerHardHurt();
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
	/// He moves only by appearing at spots, so there is nothing to stop.
	/// </summary>
	public override void StopMovement() {
	}

	/// <summary>
	/// Wait ranges are x to y seconds. With movesOnEnter, or when he is not hunting yet, he goes
	/// to the starting spot at once; otherwise the new spots are used from his next move.
	/// </summary>
	public void SetNewSearchSpot(TeleportPoint close, TeleportPoint far, Vector2 closeWaitRange, Vector2 farWaitRange, bool startsClose, bool movesOnEnter) {
		closeSpot = close;
		farSpot = far;
		closeWait = closeWaitRange;
		farWait = farWaitRange;
		nextClose = startsClose;
		if((movesOnEnter || !hunting) && !killing && !IsDead()) {
			StartSearch();
		}
	}

	public void KillPlayer() {
		if(!killing && !IsDead()) {
			killing = true;
			searching = false;
			StopCoroutine("SearchCoro");
			StartCoroutine(KillCoro());
		}
	}

	void StartSearch() {
		hunting = true;
		searching = false;
		StopCoroutine("SearchCoro");
		StartCoroutine("SearchCoro");
	}

	IEnumerator SearchCoro() {
		while(true) {
			TeleportPoint spot = nextClose ? closeSpot : farSpot;
			Vector2 waitRange = nextClose ? closeWait : farWait;
			nextClose = !nextClose;
			if(spot != null) {
				// The fades run here rather than in a nested coroutine, so stopping this one
				// stops them too.
				searching = false;
				FadeOut();
				do {
					yield return 0;
				} while(IsFading());
				ArriveAt(spot.transform.position);
				FadeIn();
				do {
					yield return 0;
				} while(IsFading());
				searching = true;
				ActivateAnimCondition("search");
				yield return new WaitForSeconds(Random.Range(waitRange.x, waitRange.y));
				searching = false;
			} else {
				yield return 0;
			}
		}
	}

	/// <summary>
	/// Moves to the point and turns to face the player.
	/// </summary>
	void ArriveAt(Vector3 point) {
		TeleportTo(point);
		animController.SetInitialY();
		UpdateDirections();
		SetDirection();
	}

	IEnumerator KillCoro() {
		Vector3 away = transform.position - target.transform.position;
		away.y = 0f;
		away = away.sqrMagnitude > 0f ? away.normalized : Vector3.forward;
		FadeOut();
		do {
			yield return 0;
		} while(IsFading());
		ArriveAt(target.transform.position + away * killDistance);
		FadeIn();
		ActivateAnimCondition("kill");
		yield return new WaitForSeconds(killWait);
		CommandController player = target.GetComponent<CommandController>();
		if(player != null && !player.IsDead()) {
			player.KillMe();
		}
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
		searching = false;
		StopCoroutine("SearchCoro");
		StartCoroutine(Action_Death());
	}

	/// <summary>
	/// Hits cause no reaction.
	/// </summary>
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
		yield return new WaitForSeconds(afterEffectDeathIn);
		lvlEnemies.RemoveEnemy(gameObject);
	}
}
