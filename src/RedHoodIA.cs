/*
 * Boss combat logic for a summoner that never staggers: DoAction turns ActionTypes indices into
 * summon, charge and teleport animator conditions. CheckCondition tests distances, health, flight
 * height, nearby enemies, corner zones and the player's state. Teleports go through tpPlace and
 * the Random, Nearest and Farest overrides over tpPoints. Death runs from StartDead through
 * Action_HardHurt into OnDeath, which notifies targetMsg and the linked UniverseIA once each
 * before the boss leaves the level's enemy list.
 */
using UnityEngine;
using System.Collections;

public class RedHoodIA : IA
{
	private enum ActionTypes
	{
		Idle = 0,
		Summon,
		Summon2,
		Summon3,
		Summon4,
		TeleportRandom,
		TeleportCercano,
		TeleportLejano,
		Charge,
	};
	
	private enum ConditionTypes
	{
		Distancia0 = 0,
		Distancia1,
		Distancia2,
		Distancia3,
		EnemyClose,
		PocaVida,
		PlayerHardHurt,
		AlturaBaja,
		AlturaPlus,
		Grounded,
		EnemyInDist0,
		EnemyInDist1,
		EnemyInDist2,
		EnemyInDist3,
		FarFromStart,
		StickyOnPlayer,
		EnEsquina,
		SummonedEnemies,
		PlayerAlteredState,
	};

	public GameObject targetMsg;
	public UnityEngine.Transform[] tpPoints;
	[Range(0.0f,1.0f)]
	public float counterTpChance;
	public PlayerInsider[] esquinas;

	/// <summary>
	/// Notified through CaperucitaDied when this enemy dies, then dropped.
	/// </summary>
	public UniverseIA original;

	public string onDeathMsg = "ActivateCutscene";

	/// <summary>
	/// Returns false and does nothing unless the animator is idle or strafing and no action runs;
	/// walking is not an accepted state here. Teleport cases only set tpPlace before starting the
	/// teleport condition.
	/// </summary>
	public override bool DoAction(int iAction)
	{
		fSleepTime = 0.0f;

		if( (!animController.isInState("Base Layer.idle") && !animController.isInState("Base Layer.movlateral") && !animController.isInState("Base Layer.movlateralmirror")) ||
		    bInAction)
			return false;
		
		animController.SetMovementDirection(Movement.Towards);
		switch((ActionTypes)iAction)
		{
			case ActionTypes.Idle:
				StopMovement();
				fSleepTime = 0.5f;
				return true;
		
			case ActionTypes.Summon:
				ActivateAnimCondition("summon");
				return true;
		
			case ActionTypes.Summon2:
				ActivateAnimCondition("summon2");
				return true;
		
			case ActionTypes.Summon3:
				ActivateAnimCondition("summon3");
				return true;

			case ActionTypes.Summon4:
				ActivateAnimCondition("summon4");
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
		
			case ActionTypes.Charge:
				ActivateAnimCondition("charge");
				return true;
			
		}
		return false;
	}
	
	/// <summary>
	/// Always false while an action runs. PocaVida means below half health; AlturaBaja and
	/// AlturaPlus split the four flight heights into plain and Plus pairs.
	/// </summary>
	public override bool CheckCondition(int iCondition)
	{
		if(bInAction)
			return false;
	
		switch((ConditionTypes)iCondition)
		{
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
			case ConditionTypes.EnemyClose:
				return lvlEnemies.CheckOtherClose(this.gameObject);

			case ConditionTypes.PlayerHardHurt:
				return lvlEnemies.playerHardHurt();

			case ConditionTypes.AlturaBaja:
				return (animController.GetFly() == FlyPosition.Altura_Inicial || 
						animController.GetFly() == FlyPosition.Altura_Jugador);
			case ConditionTypes.AlturaPlus:
				return (animController.GetFly() == FlyPosition.Altura_InicialPlus || 
						animController.GetFly() == FlyPosition.Altura_JugadorPlus);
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

			// False when there is no rest zone.
			case ConditionTypes.FarFromStart:
				return enemyAttributes.GetRestZone()!=null && Vector3.Distance(enemyAttributes.GetRestZone().transform.position, transform.position) > farFromStartDistance;

			case ConditionTypes.StickyOnPlayer:
				return lvlEnemies.GetSticky()!=null;

			// True when the player stands in any corner zone; an empty array gives false.
			case ConditionTypes.EnEsquina:
				foreach(PlayerInsider p in esquinas)
				{
					if(p.IsInside())
						return true;
				}
				return false;

			case ConditionTypes.PlayerAlteredState:
				return lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().InAlteredState();

		}
		return false;
	}
	
	/// <summary>
	/// Looks up the condition by enum name, so an unknown string gives false.
	/// </summary>
	protected override bool _IsCommand(string sCommand, bool useOnPressAndRelease)
	{
		foreach(ConditionTypes t in System.Enum.GetValues(typeof(ConditionTypes)))
		{
			if(t.ToString() == sCommand)
			{
				return CheckCondition((int)t);
			}
		}
		return false;
	}
	
	public override void StopMovement()
	{
		animController.SetFloatState("Speed", 0);
		animController.SetConditionState("movlateral", false);
		animController.SetConditionState("movlateralmirror", false);	
	}
	
	/// <summary>
	/// Skipped in the Loading scene. Registers with its sub-wave and turns on parry before starting
	/// the behaviour loop.
	/// </summary>
	public override void Start()
	{
		if(Application.loadedLevelName == "Loading")
			return;

		base.Start();

		lvlEnemies.AddEnemy(this.gameObject, enemyAttributes.SubWave);

		SetParry(true);

		bInAction = false;

		StartIALoop();
	}

	protected override void StartDead()
	{
		base.StartDead();

		trailoff();

		bInAction = true;
		CanControl = false;

		StopCoroutine("Action_LauncherHurt");
		StopCoroutine("Action_HarAirHurt");
		StartCoroutine(Action_HardHurt());	
	}

	/// <summary>
	/// Hits cause no reaction; LauncherHurt routes here too, so launcher hits do nothing either.
	/// </summary>
	protected override void HardHurt()
	{
	}
	
	protected override void MinorHurt()
	{
	}
	
	protected override void LauncherHurt()
	{
		HardHurt();
	}


	/// <summary>
	/// Used as the death sequence: waits deathEffectWait, drops souls, then sets the isDead and
	/// teleport conditions together.
	/// </summary>
	public IEnumerator Action_HardHurt()
	{
		bInAction = true;

		CollideWithEnemies = false;

		yield return new WaitForSeconds(deathEffectWait);

		StartCoroutine(DropSoulsNDie());

		animController.SetConditionState("isDead", true);
		animController.SetConditionState("teleport", true);
	}

	public override IEnumerator OnDeath()
	{
		yield return 0; // Para que respete los cambios de variables del resto de scripts.
		CollideWithEnemies = false;
		tag = "Untagged";
		
		foreach(GameObject t in trailGob)
		{
			if (t != null)
				t.SendMessage("DestroyThis",SendMessageOptions.DontRequireReceiver);
		}

		SendDeadMessage();

		yield return new WaitForSeconds(afterEffectDeathIn);
		lvlEnemies.RemoveEnemy(this.gameObject);
	}

	/// <summary>
	/// Clears targetMsg and original after use, so each receiver is told only once even if this
	/// runs again.
	/// </summary>
	private void SendDeadMessage()
	{
		if(!string.IsNullOrEmpty(onDeathMsg) && targetMsg!=null)
		{
			targetMsg.SendMessage(onDeathMsg);
			targetMsg = null;
		}


		if(original!=null)
		{
			original.CaperucitaDied();
			original = null;
		}
	}

	/// <summary>
	/// Distances are measured from this enemy, not from the player. A later point replaces the
	/// candidate only if it is nearer and farther away than ignoredNearTpDist.
	/// </summary>
	protected override void TeleportNearest2Player()
	{
		float dist = 0f;
		Transform t = null;
		foreach(Transform tp in tpPoints)
		{
			float tpPointDist = Vector3.Distance(transform.position, tp.transform.position);
			if(t==null || (tpPointDist<dist && tpPointDist>ignoredNearTpDist))
			{
				t = tp;
				dist = tpPointDist;
			}
		}
		if(t!=null)
			TeleportTo(t.position);
	}

	/// <summary>
	/// Picks the point farthest from this enemy's own position; on ties the first point wins.
	/// </summary>
	protected override void TeleportFarest2Player()
	{
		float dist = 0f;
		Transform t = null;
		foreach(Transform tp in tpPoints)
		{
			float tpPointDist = Vector3.Distance(transform.position, tp.transform.position);
			if(t==null || tpPointDist>dist)
			{
				t = tp;
				dist = tpPointDist;
			}
		}
		if(t!=null)
			TeleportTo(t.position);
	}

	/// <summary>
	/// Any point may be drawn, including the one the enemy already stands on.
	/// </summary>
	protected override void TeleportRandom()
	{
		TeleportTo(tpPoints[Random.Range(0, tpPoints.Length)].position);
	}

	/// <summary>
	/// Hides or restores the lock-on marker only while this enemy is the one locked.
	/// </summary>
	private void HideLock()
	{
		if(IsTargeted())
			lvlEnemies.HideLockOn();
	}

	private void RestoreLock()
	{
		if(IsTargeted())
			lvlEnemies.RestoreLockOn();
	}

}
