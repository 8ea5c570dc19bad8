/*
 * Boss combat logic: DoAction and CheckCondition take ActionTypes and ConditionTypes indices as
 * ints, and DoAction mostly sets animator conditions that turn into moves. Teleports go through
 * tpPlace and the TeleportSpecial, Nearest and Farest overrides. TeleportSpecial draws from
 * allowedTpPoints, a pool that withholds each used point for a few seconds. A hit goes to OnHit,
 * which may arm a counter in countering; CheckCounter and CheckDive then start StartDiveCoro,
 * which fades the boss out so that DiveAttack can place it next to the player. While set,
 * forcedAction overrides whatever action is requested, and death flips one story switch and
 * messages targetMsg.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;

public class RametekIA : IA
{
	private enum ActionTypes
	{
		Idle = 0,
		Acercarse,
		Alejarse,
		MovLateral,
		MovLateralInv,
		JumpBack,
		Combo,
		ColumnAttack,
		Beam,
		Spell,
		ComboColumns,
		ComboJumpSpell,
		CounterOn,
		CounterOff,
		Teleport,
		TeleportFar,
		TeleportNear,
		CounterStrike,
		AirStrike,
		Beam2,
		Beam3,
	};
	
	private enum ConditionTypes
	{
		Distancia0 = 0,
		Distancia1,
		Distancia2,
		Distancia3,
		Vida30Percent,
		Vida50Percent,
		Vida75Percent,
		PlayerHardHurt,
		EnEsquina,
	};

	/// <summary>
	/// Teleport points closer than this to the player are skipped by TeleportSpecial.
	/// </summary>
	public float minDistancePlayerFromTpPoint = 4.0f;
	/// <summary>
	/// Seconds that a point just used by TeleportSpecial stays out of allowedTpPoints.
	/// </summary>
	public float timeToRestoreTp = 4.0f;
	public float extraTpHeight;
	public Transform[] tpPoints;
	/// <summary>
	/// Chance that an armed counter becomes a teleport away (countering 2) rather than a dive
	/// (countering 1); FullTpCounter, HalfTpChance and NoTpChance overwrite it.
	/// </summary>
	[Range(0.0f,1.0f)]
	public float counterTpChance;
	public PlayerInsider[] esquinas;
	public Transform airStrikeTpPoint;

	public GameObject targetMsg;
	public bool looksAtRametekOnAirstrike = true;
	public string onDeathMsg = "ActivateCutscene";
	public E_PSwitchs[] switchsOnDeath;

	/// <summary>
	/// TeleportSpecial picks only from this list; DisableTpPoint removes a point and later adds it
	/// back at the end.
	/// </summary>
	private List<Transform> allowedTpPoints = new List<Transform>();

	/// <summary>
	/// Height recorded in Start; DiveAttack levels both positions to it before its first move.
	/// </summary>
	private float initY;
	private bool counterState = true;
	private bool wantToDive = false;
	private float lastTpAt;

	/// <summary>
	/// 0 means none, 1 a dive counter and 2 a teleport-away counter; set in OnHit and reset by
	/// CheckCounter.
	/// </summary>
	private int countering = 0;
	/// <summary>
	/// Set by EnvironmentDeath so the next CheckCounter runs even with countering at 0, which takes
	/// the teleport-away branch.
	/// </summary>
	private bool forceCounter = false;
	/// <summary>
	/// -1 when unused; any other value replaces the action DoAction was asked for.
	/// </summary>
	private int forcedAction = -1;
	private bool deathHandled = false;
	
	/// <summary>
	/// Returns false and does nothing unless the animator is idle, walking or strafing and no
	/// action is running. fSleepTime is reset first, so each case sets only its own delay.
	/// </summary>
	public override bool DoAction(int iAction)
	{
		fSleepTime = 0.0f;

		if( (!animController.isInState("Base Layer.idle") &&
             !animController.isInState("Base Layer.walk") &&
             !animController.isInState("Base Layer.movlateral") &&
             !animController.isInState("Base Layer.movlateralmirror") ) ||
			bInAction)
			return false;

		// An armed air strike overrides every requested action until AirStrikeStart clears it.
		if(forcedAction>-1)
			iAction = forcedAction;

		animController.SetMovementDirection(Movement.Towards);
		switch((ActionTypes)iAction)
		{
			case ActionTypes.Idle:
				StopMovement();
				fDirection = 0.0f;
				return true;
			case ActionTypes.Acercarse:
				animController.SetConditionState("movlateral", false);
				animController.SetConditionState("movlateralmirror", false);
				animController.SetConditionState("walk", true);

				fSleepTime = 0.5f;
				return true;

			case ActionTypes.Alejarse:
				animController.SetConditionState("movlateral", false);
				animController.SetConditionState("movlateralmirror", false);
				animController.SetConditionState("walk", true);

				// Turns the walk around so it carries the boss away from the player, since the
				// direction was set to Towards above.
				UpdateDirections(Movement.Against);
				SetDirection(Movement.Against);

				fSleepTime = 1.0f;

				return true;

			case ActionTypes.MovLateral:
				animController.SetConditionState("walk", false);
				animController.SetConditionState("movlateralmirror", false);
				animController.SetConditionState("movlateral", true);

				fSleepTime = 2.0f;

				return true;
			case ActionTypes.MovLateralInv:
				animController.SetConditionState("walk", false);
				animController.SetConditionState("movlateral", false);
				animController.SetConditionState("movlateralmirror", true);
				
				fSleepTime = 2.0f;
				
				return true;

			case ActionTypes.JumpBack:
				ActivateAnimCondition("jumpback");
				return true;

			case ActionTypes.Combo:
				ActivateAnimCondition("combo");

				fSleepTime = 0.5f;				
				return true;

            case ActionTypes.ComboColumns:
				ActivateAnimCondition("columnattck");
				ActivateAnimCondition("combo");
				return true;

            case ActionTypes.ComboJumpSpell:
				ActivateAnimCondition("spell");
				ActivateAnimCondition("jumpback");
				ActivateAnimCondition("combo");
				return true;

			case ActionTypes.ColumnAttack:
				ActivateAnimCondition("columnattck");

				fSleepTime = 0.5f;			
				return true;

			case ActionTypes.Beam:
				ActivateAnimCondition("beam");

				fSleepTime = 0.5f;	
				return true;

			case ActionTypes.Spell:
				ActivateAnimCondition("spell");

				fSleepTime = 0.5f;	
				return true;

			case ActionTypes.CounterOn:
				CounterOn();
				return true;

			case ActionTypes.CounterOff:
				CounterOff();
				return true;

			case ActionTypes.Teleport:
				tpPlace = TeleportPlace.Special;
				ActivateAnimCondition("teleportaway");
				fSleepTime = 0.5f;
				return true;

			case ActionTypes.TeleportFar:
				tpPlace = TeleportPlace.Farest2Player;
				ActivateAnimCondition("teleportaway");
				fSleepTime = 0.5f;
				return true;

			case ActionTypes.TeleportNear:
				tpPlace = TeleportPlace.Closest2Player;
				ActivateAnimCondition("teleportaway");
				fSleepTime = 0.5f;
				return true;

			// wantToDive makes TeleportSpecial run DiveAttack instead of picking a point; the
			// counter condition is set only when no air strike is pending.
			case ActionTypes.CounterStrike:
				tpPlace = TeleportPlace.Special;
				wantToDive = true;
				animController.SetConditionState("tpback", false);
				if(!animController.IsAnimCondition("airstrike"))
					ActivateAnimCondition("counter");

				ActivateAnimCondition("teleportaway");

				fSleepTime = 0.5f;
				return true;

			// The airstrike condition makes TeleportSpecial send the boss to airStrikeTpPoint and
			// pull the camera back.
			case ActionTypes.AirStrike:
				animController.SetConditionState("airstrike", true);
				tpPlace = TeleportPlace.Special;
				ActivateAnimCondition("teleportaway");
				animController.flyEnemy = true;
				return true;

			case ActionTypes.Beam2:
				ActivateAnimCondition("beam2");
				fSleepTime = 0.5f;	
				return true;

			case ActionTypes.Beam3:
				ActivateAnimCondition("beam3");
				fSleepTime = 0.5f;	
				return true;

		}
		// Unknown indices do nothing.
		return false;
	}

	/// <summary>
	/// Always false while an action runs. Distances compare strictly below each threshold, and the
	/// health tests overlap: at 0.25 health all three Vida conditions are true.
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

			case ConditionTypes.Vida30Percent:
				return (enemyAttributes.Clamped01Health < 0.3f);
			case ConditionTypes.Vida50Percent:
				return (enemyAttributes.Clamped01Health < 0.5f);
			case ConditionTypes.Vida75Percent:
				return (enemyAttributes.Clamped01Health < 0.75f);

			case ConditionTypes.PlayerHardHurt:
				return lvlEnemies.playerHardHurt();

			// True when the player is inside any corner zone; an empty esquinas array gives false.
			case ConditionTypes.EnEsquina:
				foreach(PlayerInsider p in esquinas)
				{
					if(p.IsInside())
						return true;
				}
				return false;

		}
		return false;
	}

	protected override void ApplyDamage2(DamageInfo stDamageInfo)
	{
		base.ApplyDamage2(stDamageInfo);
		StartCoroutine(CheckDeath());
	}

	/// <summary>
	/// Runs after every hit, but only a dead boss waits deathEffectWait, plays the death effect and
	/// drops souls.
	/// </summary>
	IEnumerator CheckDeath()
	{
		if(enemyAttributes.IsDead && !deathHandled)
		{
			deathHandled = true;
			yield return new WaitForSeconds(deathEffectWait);
			UseDeathEffect();
			StartCoroutine(DropSoulsNDie());
		}
	}

	/// <summary>
	/// Maps a command string onto a condition by its enum name, so "Distancia2" checks
	/// distances[2]; a name that matches no condition gives false.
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
		animController.SetConditionState("walk", false);
		animController.SetConditionState("movlateral", false);
		animController.SetConditionState("movlateralmirror", false);
	}

	/// <summary>
	/// Does nothing in the Loading scene. allowedTpPoints starts as a copy of every point in
	/// tpPoints.
	/// </summary>
	public override void Start()
	{
		if(Application.loadedLevelName == "Loading")
			return;

		base.Start();

		allowedTpPoints.AddRange(tpPoints);

		tpPlace = TeleportPlace.Special;

		initY = transform.position.y;
		
		bInAction = false;

		lvlEnemies.AddEnemy(this.gameObject);

		StartIALoop();
	}

	protected override void StartDead()
	{
		base.StartDead();

		trailoff();

		bInAction = true;
		CanControl = false;

		Fade(-2.5f);

		StartCoroutine(Action_HardHurt());	
	}

	protected override void HardHurt()
	{
		bInAction = true;

		StartCoroutine(Action_HardHurt());
	}

	/// <summary>
	/// Without an armed counter, the hit only plays minorhurt.
	/// </summary>
	protected override void MinorHurt()
	{
		if(countering > 0)
		{
			// Si hace contra tp la HardHurt lo tirará para atrás.
			HardHurt();
		}
		else
			ForceAnimCondition("minorhurt");
	}

	protected override void LauncherHurt()
	{
		HardHurt();
	}


	/// <summary>
	/// Sets invulnerability, turns off enemy collision and polls each frame until hardhurt starts.
	/// It runs the death effect if the boss is dead, then waits for the state to end before giving
	/// control back.
	/// </summary>
	public IEnumerator Action_HardHurt()
	{
		SetInvulnerable(true);
		CollideWithEnemies = false;


		ForceAnimCondition("hardhurt");

		// Espera a que empieze la animación.
		do
		{
			yield return 0;
		} while(!animController.isInState("Base Layer.hardhurt"));

		if(enemyAttributes.IsDead && !deathHandled)
		{
			deathHandled = true;
			yield return new WaitForSeconds(deathEffectWait);
			UseDeathEffect();
			StartCoroutine(DropSoulsNDie());
		}

		do
		{
			yield return 0;
		} while(animController.isInState("Base Layer.hardhurt"));

		if(!enemyAttributes.IsDead)
		{
			bInAction = false;
			// Collision stays off while the counter animation plays.
			if(!animController.isInState("Base Layer.counter"))
				CollideWithEnemies = true;
		}

		yield break;
	}

	public override IEnumerator OnDeath()
	{
		bInAction = true;

		yield return 0; // Para que respete los cambios de variables del resto de scripts.
		CollideWithEnemies = false;
		tag = "Untagged";
		
		foreach(GameObject t in trailGob)
		{
			if (t != null)
				t.SendMessage("DestroyThis",SendMessageOptions.DontRequireReceiver);
		}

		// Each death activates just one switch: with [A, B] and A already on, only B turns on, and
		// if all are on nothing changes.
		foreach(E_PSwitchs s in switchsOnDeath)
		{
			if(!pData.Switchs.IsActive(s))
			{
				pData.Switchs.Active(s);
				break;
			}
		}

		if(!string.IsNullOrEmpty(onDeathMsg) && targetMsg!=null)
			targetMsg.SendMessage(onDeathMsg);

		yield return new WaitForSeconds(afterEffectDeathIn);

		// The boss leaves the level's enemy list only after afterEffectDeathIn.
		lvlEnemies.RemoveEnemy(this.gameObject);
	}

	/// <summary>
	/// Any hit cancels a pending dive, which can be stopped by name because it was started by name,
	/// and also clears the dive flags.
	/// </summary>
	protected override void OnHit()
	{
		base.OnHit();
		tpPlace = DefaultTpPlace();
		StopCoroutine("StartDiveCoro");
		enemyAttributes.temporalInvulnerability = false;
		wantToDive = false;

		if( !IsDead() &&
			counterState)
		{
			// With counterTpChance 0.5, a second roll of 0.7 gives countering 1 (dive, camera
			// pulled back) and 0.3 gives 2. If the counterChance roll fails, countering keeps its
			// earlier value.
			if(Random.Range(0.0f, 1.0f) <= counterChance)
			{
				// Puede ser counter o contra-salto.
				countering = (Random.Range(0.0f, 1.0f)>counterTpChance?1:2);
				if(countering == 1)
					FarCamera();
			}
		}
		else
		{
			// When the boss is dead or counters are disabled, any armed counter is dropped.
			countering = 0;
		}
	}

	protected override void OnHitEffects(DamageInfo dmInfo)
	{
		Rim();
	}

	/// <summary>
	/// Starts only when CounterStrike asked for a dive and no air strike is forced. The boss stays
	/// invulnerable until DiveCanBeDamaged or DiveAttack clears the flag.
	/// </summary>
	void CheckDive()
	{
		if(wantToDive && forcedAction==-1)
		{
			// Espera a terminar la animación.
			enemyAttributes.temporalInvulnerability = true;
			StartCoroutine("StartDiveCoro");
		}
	}

	/// <summary>
	/// Consumes an armed or forced counter once. A pending air strike only teleports away,
	/// countering 1 dives, and anything else (2, or 0 when forced) turns invulnerable and teleports
	/// to the point farthest from the player.
	/// </summary>
	void CheckCounter()
	{
		if(countering>0 || forceCounter)
		{
			forceCounter = false;
			if(animController.IsAnimCondition("airstrike"))
			{
				// No empieza el counter hasta que termina el airstrike.
				ActivateAnimCondition("teleportaway");
			}
			else if(countering == 1)
			{
				enemyAttributes.temporalInvulnerability = true;
				tpPlace = TeleportPlace.Special;
				StartCoroutine("StartDiveCoro");
			}
			else
			{
				Invulnerable();
				tpPlace = TeleportPlace.Farest2Player;
				ActivateAnimCondition("teleportaway");
			}

			countering = 0;
		}
	}

	/// <summary>
	/// Waits for the fade-out to finish, so the moves in DiveAttack happen while the boss is faded.
	/// </summary>
	IEnumerator StartDiveCoro()
	{
		ReallyFastFadeOut();
		Intangible();
		// Espera a que haga el fade.
		while(IsFading())
			yield return 0;

		animController.SetConditionState("tpback", true);		

		DiveAttack();
	}

	void DiveAttack()
	{
		ActivateAnimCondition("counter");

		wantToDive = false;

		Vector3 target = this.target.transform.position;
		Vector3 me = transform.position;

		target.y = me.y = initY;

		// With both positions levelled at initY and 20 units apart, the boss moves 15 units along
		// Direction2.
		charCtrl.Move(animController.Direction2(target, me, true) * (Vector3.Distance(me, target) - 5.0f));
		// A long downward move drops the boss onto the ground below, since a CharacterController
		// stops at collisions.
		charCtrl.Move(-Vector3.up*500.0f);

		me = transform.position;
		target.y = me.y = this.target.transform.position.y;

		// At the player's height, any gap above 2.5 is closed down to 2.5: from 6 units the boss
		// moves 3.5.
		if(Vector3.Distance(target, me) > 2.5)
		{
			charCtrl.Move(animController.Direction2(target, me, false) * (Vector3.Distance(me, target) - 2.5f));
		}

		animController.LookAtPos(this.target);

		ReallyFastFadeIn();

		Tangible();

		enemyAttributes.temporalInvulnerability = false;
		Vulnerable();

	}

	void DiveDone()
	{
		wantToDive = false;
	}

	void CounterOn()
	{
		counterState = true;
	}

	void CounterOff()
	{
		counterState = false;
	}

	/// <summary>
	/// Kills the boss with 100 true HARD damage, sent with bApplyAlways set.
	/// </summary>
	public override void EnvironmentDeath()
	{
		forceCounter = true;
		SetInvulnerable(false);
		DamageInfo dm = new DamageInfo(100.0f, AttackType.HARD);
		dm.bApplyAlways = true;
		dm.damageType = DamageType.TRUE;
		SendMessage("ApplyDamage", dm);
	}

	/// <summary>
	/// Counts the temporary dive flag as well as the regular invulnerability flag.
	/// </summary>
	public override bool IsInvulnerable()
	{
		return enemyAttributes.bIsInvulnerable || enemyAttributes.temporalInvulnerability;
	}

	public void DiveCanBeDamaged()
	{
		enemyAttributes.temporalInvulnerability = false;
	}

	/// <summary>
	/// Ends a forced air strike, so DoAction goes back to the requested actions.
	/// </summary>
	private void AirStrikeStart()
	{
		animController.SetConditionState("airstrike", false);
		forcedAction = -1;
	}

	/// <summary>
	/// An air strike comes first, then a pending dive, otherwise a random allowed point.
	/// </summary>
	protected override void TeleportSpecial()
	{
		if(animController.IsAnimCondition("airstrike"))
		{
			animController.flyEnemy = true;
			TeleportTo(airStrikeTpPoint.position);
			SetCamAway();
		}
		else if(wantToDive)
		{
			DiveAttack();
		}
		else
		{
			animController.flyEnemy = false;
			int count = allowedTpPoints.Count;
			if(count>0)
			{
				// Starts at a random point and walks forward with wrap-around, skipping points too
				// near the player. With 4 points and a start at 2, it checks 2, 3, 0 and 1, gives
				// up when back at 2 and leaves the boss in place.
				int index = Random.Range(0, count);
				Transform tp = allowedTpPoints[index];

				int first = index;

				bool ok = true;
				while(Vector3.Distance(tp.position, target.transform.position) < minDistancePlayerFromTpPoint)
				{
					index++;
					if(index>=count)
						index = 0;

					if(first == index)
					{
						ok = false;
						break;
					}

					tp = allowedTpPoints[index];
				}
				if(ok)
				{
					lastTpAt = Time.time;
					TeleportTo(tp.position);

					// The used point is withheld for timeToRestoreTp seconds, so it cannot be
					// picked again right away.
					StartCoroutine(DisableTpPoint(tp));
				}
			}
		}
	}

	private IEnumerator DisableTpPoint(Transform point)
	{
		allowedTpPoints.Remove(point);
		yield return new WaitForSeconds(timeToRestoreTp);
		allowedTpPoints.Add(point);
	}

	protected override TeleportPlace DefaultTpPlace()
	{
		return TeleportPlace.Special;
	}

	/// <summary>
	/// Scans every tpPoint and ignores the cooldown in allowedTpPoints; on ties the first point
	/// wins.
	/// </summary>
	protected override void TeleportNearest2Player()
	{
		Transform nearest = null;
		float nearestDist = float.PositiveInfinity;

		foreach(Transform tp in tpPoints)
		{
			float dist = Vector3.Distance(target.transform.position, tp.position);
			if(nearest==null || dist<nearestDist)
			{
				nearest = tp;
				nearestDist = dist;
			}
		}

		if(nearest!=null)
		{
			TeleportTo(nearest.position);
		}
	}

	protected override void TeleportFarest2Player()
	{
		Transform farest = null;
		float farestDist = -1;
		
		foreach(Transform tp in tpPoints)
		{
			float dist = Vector3.Distance(target.transform.position, tp.position);
			if(farest==null || dist>farestDist)
			{
				farest = tp;
				farestDist = dist;
			}
		}
		
		if(farest!=null)
		{
			TeleportTo(farest.position);
		}
	}

	private void ForceAirStrike()
	{
		forcedAction = (int)ActionTypes.AirStrike;
	}

	/// <summary>
	/// Moves the camera 5 units further out over 0.8 s with a bloom flash, and lowers the shadow
	/// distance 0.25 s later.
	/// </summary>
	private void SetCamAway()
	{
		mouseCam.DistanceCamIn(mouseCam.OrigDistance+5, 0.8f);
		mouseCam.GetComponent<Bloom>().ArtisticFadeInAndOut(0.25f, 0.0f, 0.25f, 35.0f, 0.0f);
		Invoke("SetMinimalShadowDistance",0.25f);

		if(looksAtRametekOnAirstrike)
			lvlEnemies.forcedSecondaryCamTarget = transform;
	}

	/// <summary>
	/// Reverses SetCamAway; restoring the shadow distance waits in GoneFadeEffect for its own
	/// flash.
	/// </summary>
	private void SetCamNear()
	{
		mouseCam.DistanceCamIn(mouseCam.OrigDistance, 0.8f);
		StartCoroutine(GoneFadeEffect());

		if(looksAtRametekOnAirstrike)
			lvlEnemies.forcedSecondaryCamTarget = null;
	}

	private IEnumerator GoneFadeEffect()
	{
		yield return new WaitForSeconds(0.5f);
		mouseCam.GetComponent<Bloom>().ArtisticFadeInAndOut(0.25f, 0.0f, 0.25f, 35.0f, 0.0f);
		yield return new WaitForSeconds(0.25f);
		RestoreShadowDistance();
	}

	private void SetMinimalShadowDistance()
	{
		SetShadowDistance(0.1f);
	}
	
	private void RestoreShadowDistance()
	{
		SetShadowDistance(0.0f);
	}

	/// <summary>
	/// The shadow distance applied is whatever lvlEnemies.GetLevelShadowDistance returns after the
	/// stored value changes, not the argument itself.
	/// </summary>
	private void SetShadowDistance(float newShadowDist)
	{
		lvlEnemies.alteredShadowDistance = newShadowDist;
		QualitySettings.shadowDistance = lvlEnemies.GetLevelShadowDistance;
	}

	private void SetRandomBeam()
	{
		// Integer Random.Range excludes the upper bound, so randomBeam is 0, 1 or 2.
		animController.SetIntState("randomBeam", Random.Range(0, 3));
	}

	private void FarCamInCounter()
	{
		if(animController.IsAnimCondition("counter"))
		{
			FarCamera();
		}
	}

	/// <summary>
	/// At 1.0 every counter teleports away; at 0.0 almost every counter dives.
	/// </summary>
	private void FullTpCounter()
	{
		counterTpChance = 1.0f;
	}
	
	private void HalfTpChance()
	{
		counterTpChance = 0.5f;
	}

	private void NoTpChance()
	{
		counterTpChance = 0.0f;
	}

	protected override void CheckLastEnemy()
	{
		// Pausa la música y mira a rametek en vez de al player (En el check de muerte).
		lvlEnemies.PauseAndRestore();
	}
}
