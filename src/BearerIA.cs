/*
 * Drives a boss that shares the fight with a partner, ergo, through the inherited AI loop:
 * CheckCondition answers numbered or named conditions, and DoAction turns a chosen action number
 * into animator parameters, refusing ordinary moves unless the boss is idle, free and active. Hits
 * flow through BlockedAttack, CanApplyDamage and Impact; a blocked hit makes the boss teleport
 * near the player, and any other hit picks a hurt reaction. Damage also drives the skybox blend.
 * Transformation hands control to ergo by swapping tags, visibility, tangibility and targeting,
 * and TransformationAction brings control back by forcing a first animation, then replaying the
 * action once that state is reached. ErgoTp and EndTp hide, move and reveal the boss over several
 * frames, and inTp blocks fades in between.
 */
using UnityEngine;
using System.Collections;
using System;

public class BearerIA : IA {
	public InteractArea deathCut;
	/// <summary>
	/// Magical hits are ignored only while dodgeBeams is set and the player is farther away than
	/// this, so with 26 a beam fired from 30 units is dropped.
	/// </summary>
	public float distanceToIgnoreMagic = 26;
	public GameObject tpEffect;
	public Vector3 tpEffectOffset = new Vector3(0, 1.5f, 0);
	public float tpWait = 0.5f;
	public float randomTpPos = 5;
	/// <summary>
	/// Random spread for teleports started by ChargeTp, used in place of randomTpPos when EndTp has
	/// no teleport points to choose from.
	/// </summary>
	public float randomChargeTpPos = 2.5f;
	[Range (0f, 1f)]
	public float transformCounterChance;
	public float counterDistance = 3;
	public float sleepTimeWalk = 1;
	public float sleepTimeRun = 0.3f;
	public float ballsWait = 7;
	[Range (0f, 1f)]
	public float[] transformAlterator;
	public PlayerInsider combatZone;
	public Transform mapCenter;
	public float minSeparationOnTp = 3;
	public Transform[] tpPoints;
	public Xft.XWeaponTrail trailLibro;
	public ParticleSystem [] sparksRight, sparksLeft;
	public ErgoIA ergo;
	public int defaultTransformAction;
	public string [] firstAnims;
	public GameObject transformationEffect;
	public Vector3 transformationEffPos;
	public Quaternion transformationEffRot;
	/// <summary>
	/// State forced after a non-charge teleport; when it equals "dodge", EndTp also makes the boss
	/// invulnerable.
	/// </summary>
	public string bearerTpForcedState = "IdleRun";
	public GameObject targetMsg;
	public string onDeathMsg = "";
	public SkyboxInterpolator skyboxInterpolator;
	/// <summary>
	/// Set and cleared by StartIgnoreBeams and StopIgnoreBeams; read only by IgnoreBeam.
	/// </summary>
	private bool dodgeBeams;
	/// <summary>
	/// Counts open FarCamera10 requests, so the camera is restored only when the last one expires.
	/// </summary>
	private int farCamTick;
	/// <summary>
	/// Starts at -50 so that IsInvulnerable's transformation check is false until a transformation
	/// happens.
	/// </summary>
	private float lastTransformationAt = -50;
	private float launchedBallsAt;
	/// <summary>
	/// False while ergo holds control; it blocks ordinary DoAction calls, Tangible and most fades
	/// until RestoreAction sets it back.
	/// </summary>
	private bool isActiveChar= true;
	/// <summary>
	/// True from ErgoTp until the end of EndTp; Fade does nothing during that time.
	/// </summary>
	private bool inTp;
	private bool charging;
	private Disolve libro;
	/// <summary>
	/// Set while DoTransformationAction waits for its forced animation; Impact clears it, which
	/// cancels the queued action.
	/// </summary>
	private bool transfActionPending;
	/// <summary>
	/// Phase index for transformAlterator, raised only by NextFase.
	/// </summary>
	private int fase;
	
	
	private enum ActionTypes {
		Idle,
		Acercarse,
		Alejarse,
		RunAcercarse,
		RunAlejarse,
		Combo1,
		Combo2,
		Combo3,
		DistantAttack,
		Charge,
		Beam,
		Summon,
		ClawAttack,
		TajoEnergia,
		GroundAttack,
		Dodge,
		AirBeam,
		Dive,
		DoubleJumpDive,
		SingleJumpBeam,
		DoubleJumpBeam,
		LauncherDive,
		Combo2Dodge,
		Combo2Ground,
		Combo2Beam,
		Combo2Holocaust,
		Combo2LauncherDive,
		ComboLauncherWrath,
		DoubleJumpWrath,
		LightHolocaust,
		Combo2Assault,
		ReturnToCenter,
		Transformation,
		ClawTajo,
		TeleportAway
	}
	enum ConditionTypes {
		Distancia0,
		Distancia1,
		Distancia2,
		Distancia3,
		EnemyClose,
		Vida60Percent,
		PlayerHardHurt,
		AlturaBaja,
		AlturaPlus,
		Grounded,
		EnemyInDist0,
		EnemyInDist1,
		EnemyInDist2,
		EnemyInDist3,
		FarFromStart,
		Vida35Percent,
		Vida75Percent,
		OutsideCombatZone,
		BallsAvailable,
		Vida50ErgoMasVida,
		Vida25ErgoMasVida
	}

	public override bool DoAction(int iAction) {
		return DoAction(iAction, false);
	}

	/// <summary>
	/// Ordinary calls fail unless the animator is in IdleRun, no action is running and this
	/// character is active. Transform actions bypass that guard and skip the condition that starts
	/// each move from idle, because TransformationAction has already forced the first animation;
	/// the follow-up conditions are still set. fSleepTime is reset first, so moves that don't set
	/// it give no pause.
	/// </summary>
	public bool DoAction(int iAction, bool isTransformAction) {
		fSleepTime = 0f;
		if(!animController.isInState("Base Layer.IdleRun") || bInAction || (!isActiveChar && !isTransformAction) ){
			if (!isTransformAction) {
				return false;
			}
		}
		animController.SetMovementDirection(Movement.Towards);
		switch((ActionTypes)iAction) {
		case ActionTypes.Idle: StopMovement(); return true;
		case ActionTypes.Acercarse: animController.SetFloatState("Speed", 0.5f); fSleepTime = sleepTimeWalk; return true;
		// Movement is aimed away from the player by updating and setting the Against direction
		// after SetMovementDirection chose Towards.
		case ActionTypes.Alejarse: animController.SetFloatState("Speed", 0.5f); UpdateDirections(Movement.Against); SetDirection(Movement.Against); fSleepTime = sleepTimeWalk; return true;
		case ActionTypes.RunAcercarse: animController.SetFloatState("Speed", 1); fSleepTime = sleepTimeRun; return true;
		case ActionTypes.RunAlejarse: animController.SetFloatState("Speed", 1); UpdateDirections(Movement.Against); SetDirection(Movement.Against); fSleepTime = sleepTimeRun; return true;
		case ActionTypes.Combo1: if (!isTransformAction) ActivateAnimCondition("rayo"); return true;
		case ActionTypes.Combo2: ActivateAnimCondition("combo1"); if (!isTransformAction) ActivateAnimCondition("rayo"); return true;
		// assaultend is cleared before assaultbegin, so a flag left over from an earlier charge
		// cannot end this one at once.
		case ActionTypes.Combo2Assault: ActivateAnimCondition("combo1"); if (!isTransformAction) ActivateAnimCondition("rayo"); animController.SetConditionState("assaultend", false); ActivateAnimCondition("assaultbegin"); return true;
		case ActionTypes.Combo3: ActivateAnimCondition("combo2"); ActivateAnimCondition("combo1"); if (!isTransformAction) ActivateAnimCondition("rayo"); return true;
		case ActionTypes.DistantAttack: if (!isTransformAction) ActivateAnimCondition("beam1"); return true;
		case ActionTypes.Charge: animController.SetConditionState("assaultend", false); if (!isTransformAction) ActivateAnimCondition("assaultbegin");return true;
		case ActionTypes.Beam: if (!isTransformAction) ActivateAnimCondition("beam3"); return true;
		case ActionTypes.Summon: if (!isTransformAction) ActivateAnimCondition("summon"); return true;
		case ActionTypes.ClawAttack: if (!isTransformAction) ActivateAnimCondition("hardattack"); return true;
		case ActionTypes.TajoEnergia: if (!isTransformAction) ActivateAnimCondition("strongattack"); return true;
		case ActionTypes.GroundAttack: if (!isTransformAction) ActivateAnimCondition("groundattack"); return true;
		case ActionTypes.Dodge: if (!isTransformAction) ActivateAnimCondition("dodge"); return true;
		case ActionTypes.AirBeam: animController.SetIntState("airAction", 3); if (!isTransformAction) ActivateAnimCondition("Salta"); return true;
		case ActionTypes.Dive: animController.SetIntState("airAction", 1); if (!isTransformAction) ActivateAnimCondition("Salta"); return true;
		case ActionTypes.DoubleJumpDive: animController.SetIntState("airAction", 1); ActivateAnimCondition("doublejump"); if (!isTransformAction) ActivateAnimCondition("Salta"); return true;
		case ActionTypes.SingleJumpBeam: animController.SetIntState("airAction", 3); if (!isTransformAction) ActivateAnimCondition("Salta"); return true;
		case ActionTypes.DoubleJumpBeam: animController.SetIntState("airAction", 3); ActivateAnimCondition("doublejump"); if (!isTransformAction) ActivateAnimCondition("Salta"); return true;
		case ActionTypes.LauncherDive: animController.SetIntState("airAction", 1); if (!isTransformAction) ActivateAnimCondition("launcher"); return true;
		case ActionTypes.Combo2Dodge: ActivateAnimCondition("combo1"); if (!isTransformAction) ActivateAnimCondition("rayo"); ActivateAnimCondition("dodge"); return true;
		case ActionTypes.Combo2Ground: ActivateAnimCondition("combo1"); if (!isTransformAction) ActivateAnimCondition("rayo"); ActivateAnimCondition("groundattack"); return true;
		case ActionTypes.Combo2Beam: ActivateAnimCondition("combo1"); if (!isTransformAction) ActivateAnimCondition("rayo"); ActivateAnimCondition("beam3"); return true;
		case ActionTypes.Combo2Holocaust: ActivateAnimCondition("combo1"); if (!isTransformAction) ActivateAnimCondition("rayo"); ActivateAnimCondition("chargemove"); return true;
		case ActionTypes.Combo2LauncherDive: animController.SetIntState("airAction", 1); ActivateAnimCondition("combo1"); if (!isTransformAction) ActivateAnimCondition("rayo"); ActivateAnimCondition("launcher"); return true;
		case ActionTypes.ComboLauncherWrath: ActivateAnimCondition("launcher"); if (!isTransformAction) ActivateAnimCondition("rayo"); animController.SetIntState("airAction", 2); return true;
		case ActionTypes.DoubleJumpWrath: animController.SetIntState("airAction", 2); ActivateAnimCondition("doublejump"); if (!isTransformAction) ActivateAnimCondition("Salta"); return true;
		case ActionTypes.LightHolocaust: if (!isTransformAction) ActivateAnimCondition("chargemove"); return true;
		// ReturnToCenter goes to mapCenter and TeleportAway to the farthest teleport point; both
		// are handled by ErgoTp and EndTp.
		case ActionTypes.ReturnToCenter: fSleepTime = 0.75f; ErgoTp(false, false, false); return true;
		case ActionTypes.TeleportAway: fSleepTime = 0.75f; ErgoTp(false, false, true); return true;
		case ActionTypes.Transformation: TransformNow(); return true;
		case ActionTypes.ClawTajo: if (!isTransformAction) ActivateAnimCondition("hardattack"); ActivateAnimCondition("strongattack"); return true;
		default: return false;
		}
	}
	
	/// <summary>
	/// Every condition reads false while an action runs, so the AI cannot chain a new choice in
	/// mid-move. Distance conditions index distances 0 to 3 and need at least four entries.
	/// </summary>
	public override bool CheckCondition(int iCondition) {
		if (bInAction) {
			return false;
		}
		switch((ConditionTypes)iCondition) {
		case ConditionTypes.Distancia0: return Distance2Player() < distances[0];
		case ConditionTypes.Distancia1: return Distance2Player() < distances[1];
		case ConditionTypes.Distancia2: return Distance2Player() < distances[2];
		case ConditionTypes.Distancia3: return Distance2Player() < distances[3];
		case ConditionTypes.Vida60Percent: return enemyAttributes.Clamped01Health < 0.6f;
		case ConditionTypes.Vida35Percent: return enemyAttributes.Clamped01Health < 0.35f;
		// Example: own health 0.4 and ergo's 0.65 differ by 0.25, which is above 0.2, so this is
		// true; at 0.55 it would be false because of the 0.5 limit.
		case ConditionTypes.Vida50ErgoMasVida: return enemyAttributes.Clamped01Health < 0.5f && (ergo.enemyAttributes.Clamped01Health - enemyAttributes.Clamped01Health) > 0.2f;
		case ConditionTypes.Vida25ErgoMasVida: return enemyAttributes.Clamped01Health < 0.25f && (ergo.enemyAttributes.Clamped01Health - enemyAttributes.Clamped01Health) > 0.2f;
		case ConditionTypes.Vida75Percent: return enemyAttributes.Clamped01Health < 0.75f;
		case ConditionTypes.EnemyClose: return lvlEnemies.CheckOtherClose(gameObject);
		case ConditionTypes.PlayerHardHurt: return lvlEnemies.playerHardHurt();
		case ConditionTypes.AlturaBaja: return (animController.GetFly() == FlyPosition.Altura_Inicial || animController.GetFly() == FlyPosition.Altura_Jugador);
		case ConditionTypes.AlturaPlus: return (animController.GetFly() == FlyPosition.Altura_InicialPlus || animController.GetFly() == FlyPosition.Altura_JugadorPlus);
		case ConditionTypes.Grounded: return (charCtrl.isGrounded);
		case ConditionTypes.EnemyInDist0: return EnemyInDistance(distances[0]);
		case ConditionTypes.EnemyInDist1: return EnemyInDistance(distances[1]);
		case ConditionTypes.EnemyInDist2: return EnemyInDistance(distances[2]);
		case ConditionTypes.EnemyInDist3: return EnemyInDistance(distances[3]);
		case ConditionTypes.FarFromStart: return enemyAttributes.GetRestZone() != null && Vector3.Distance(enemyAttributes.GetRestZone().transform.position, transform.position) > farFromStartDistance;
		case ConditionTypes.OutsideCombatZone: return !combatZone.IsInside();
		// launchedBallsAt starts at 0, so balls first become available after ballsWait seconds of
		// play. After BolasLaunched at t=20 with ballsWait 7, they are available again after t=27.
		case ConditionTypes.BallsAvailable: return (Time.time > (launchedBallsAt + ballsWait));
		}
		return false;
	}
	
	private string EnumToString(ConditionTypes cnd){
		return cnd.ToString();
	}

	/// <summary>
	/// Maps a command string to a condition by comparing it with each ConditionTypes name. An
	/// unknown name gives false, and so does any name while an action is running.
	/// </summary>
	protected override bool _IsCommand(string sCommand, bool useOnPressAndRelease) {
		foreach (ConditionTypes item in  Enum.GetValues(typeof(ConditionTypes))) {

			if (item.ToString() == sCommand) {
				return CheckCondition((int)item);
			}
		}

		return false;
	}
	
	public override void StopMovement() {
		animController.SetFloatState("Speed", 0);
	}
	
	public override void Start () {
		// In the scene named Loading, nothing is set up and the AI loop never starts.
		if (Application.loadedLevelName == "Loading") {
			return;
		}
		
		base.Start();
		libro = GetComponent<Disolve>();
		StopAllTrails();
		StopAllSparks();
		
		
		bInAction = false;
		SetInvulnerable(false);
		CollideWithEnemies = true;

		lvlEnemies.AddEnemy(gameObject);

		SetBlock(true);
		StartIALoop();
	}
	
	/// <summary>
	/// Sets spawntype2 again every frame while the animator stays in idle, then waits until it
	/// comes back to idle. After one more frame, damage, enemy collision and the AI loop are turned
	/// on.
	/// </summary>
	public IEnumerator Aparece() {
		do {
			ActivateAnimCondition("spawntype2");
			yield return 0;
		} while(animController.isInState("Base Layer.idle"));
		do {
			yield return 0;
		} while(!animController.isInState("Base Layer.idle"));
		yield return null;
		SetInvulnerable(false);
		CollideWithEnemies = true;
		StartIALoop();
	}

	
	/// <summary>
	/// Sends the death through Action_HardHurt; because IsDead is already true, that coroutine
	/// plays the death effect and drops souls once the hurt state is entered.
	/// </summary>
	protected override void StartDead() {
		base.StartDead();
		StopAllTrails();
		bInAction = true;
		CanControl = false;
		StopCoroutine("Action_LauncherHurt");
		StopCoroutine("Action_HardHurt");
		StartCoroutine(Action_HardHurt());
	}
	
	protected override void HardHurt() {
		if(!animController.IsGrounded){
			animController.SpeedUpGravity();
		}
		StartCoroutine("Action_HardHurt");
	}
	
	protected override void MinorHurt() {
		
		if(animController.IsGrounded){
			ForceAnimCondition("minorhurt");
		}
	}
	
	protected override void LauncherHurt() {
		HardHurt();
	}
	
	/// <summary>
	/// Waits until the animator reaches either hardhurt state, which fits both ground and air hits.
	/// Then, if dead, it runs the death effect after deathEffectWait. It finishes when the ground
	/// hardhurt state ends.
	/// </summary>
	public IEnumerator Action_HardHurt() {
		SetInvulnerable(true);
		ForceAnimCondition("hardhurt");
		do {
			yield return 0;
		} while (!animController.isInState("Base Layer.hardhurt") && !animController.isInState("Base Layer.airhardhurt"));
		if(enemyAttributes.IsDead){
			yield return new WaitForSeconds(deathEffectWait);
			UseDeathEffect();
			StartCoroutine(DropSoulsNDie());
		}
		do {
			yield return 0;
		} while (animController.isInState("Base Layer.hardhurt"));
	}

	/// <summary>
	/// The first frame is waited out before untagging and fading. After afterEffectDeathIn, both
	/// ergo and this boss are removed from the level's enemies, so the fight ends for the pair.
	/// </summary>
	public override IEnumerator OnDeath() {
		yield return 0;
		CollideWithEnemies = false;
		tag = "Untagged";
		foreach(GameObject item in trailGob){
			if (item != null)
				item.SendMessage("DestroyThis", SendMessageOptions.DontRequireReceiver);
		}
		InstantFadeOut();
		RestoreSkyboxInterpolation();
		if (deathCut != null) {
			deathCut.ActivateCutscene();
		}
		SendDeadMessage();
		yield return new WaitForSeconds(afterEffectDeathIn);
		if (ergo != null) {
			lvlEnemies.RemoveEnemy(ergo.gameObject);
		}
		lvlEnemies.HideBossBar();
		lvlEnemies.RemoveEnemy(gameObject);
	}
	
	
	public void StopAllTrails() {
		trailLibro.Deactivate();
	}
	
	public void RightSparks() {
		foreach (ParticleSystem item in sparksRight) {
			item.enableEmission = true;
		}
	}
	
	public void LeftSparks() {
		foreach (ParticleSystem item in sparksLeft) {
			item.enableEmission = true;
		}
	}
	
	public void StopAllSparks() {
		foreach (ParticleSystem item in sparksRight) {
			item.enableEmission = false;
		}
		foreach (ParticleSystem item in sparksLeft) {
			item.enableEmission = false;
		}
	}

	protected override bool BlockedAttack (DamageInfo dmInfo) {
		// A hit counts as blocked when IgnoreBeam drops it, or while blocking is on and a roll in
		// 0 to 1 is at most blockChance; a blockChance of 0 never blocks.
		return IgnoreBeam(dmInfo) || (blocking && blockChance > 0 && UnityEngine.Random.Range(0f, 1f) <= blockChance);
	}

	private void StartIgnoreBeams() {
		dodgeBeams = true;
	}

	private void StopIgnoreBeams() {
		dodgeBeams = false;
	}

	/// <summary>
	/// kiPoison hits are ignored at any distance or dodge state; magical hits only while dodging
	/// beams and beyond distanceToIgnoreMagic from the target.
	/// </summary>
	private bool IgnoreBeam(DamageInfo dmInfo) {
		return (dodgeBeams && dmInfo.damageType == DamageType.MAGICAL && 
			Vector3.Distance(transform.position, target.transform.position) > distanceToIgnoreMagic) || dmInfo.kiPoison;
	}
	
	/// <summary>
	/// A blocked hit answers with a teleport next to the player. Every hit, blocked or not, ends a
	/// charge and clears transfActionPending, which stops a queued transformation action.
	/// </summary>
	protected override void Impact(DamageInfo dmInfo, bool blockedAttack) {
		if(blockedAttack){
			ErgoTp(true, false, false);
		} else {
			if(dmInfo.attackType == AttackType.HARD || forceHard || (dmInfo.attackType == AttackType.BREAKER && breakable && breakerIsHard)){
				HardHurt();
			} else if(dmInfo.attackType == AttackType.LAUNCHER || dmInfo.attackType == AttackType.BREAKERLAUNCHER) {
				StopCoroutine("restoreAcumSpeed");
				StopAcumSlow();
				LauncherHurt();
			} else if(dmInfo.attackType == AttackType.ACUMULATIONHIT) {
				AcumulaOnHit();
			} else {
				MinorHurt();
			}
		}
		StopCharge();
		transfActionPending = false;
	}

	public void RestoreSkyboxInterpolation() {
		if (skyboxInterpolator != null) {
			// Sets the sky back to its full-health end, used on death.
			skyboxInterpolator.ChangeInterpolation(1, 1);
		}
	}

	protected override void ApplyDamage2(DamageInfo dmInfo) {
		base.ApplyDamage2(dmInfo);
		if (skyboxInterpolator != null) {
			// Maps health 1 to 1 and health 0.35 to 0, for example 0.675 gives 0.5; below 35
			// percent health the formula gives negative values.
			skyboxInterpolator.lerpInterpolation= (enemyAttributes.Clamped01Health-0.35f)*(1f/0.65f);
		}
	}

	protected override bool CanApplyDamage(DamageInfo dmInfo, bool  weakSpotHit, bool blockedAttack) {
		// Damage goes through when the hit is neither parried nor blocked, or when it is an
		// unblocked breaker against a breakable state. It must also hit the right character with
		// an accepted damage type on a weak spot. bApplyAlways overrides all of this.
		return (((!parrying && !blockedAttack) || (IsBreaker(dmInfo.attackType) && IsBreakable(dmInfo) && !blockedAttack))
				&& (CorrectCharacter() && IsAffectedByDamageType(dmInfo) && weakSpotHit))
				|| dmInfo.bApplyAlways;
	}
	
	/// <summary>
	/// Starts a teleport: control is taken away, temporary invulnerability is set, pending hurt
	/// conditions are cleared, and the boss fades out and becomes intangible. EndTp finishes the
	/// move and undoes these changes. A charge teleport ends the assault animation instead of
	/// forcing IdleRun.
	/// </summary>
	private void ErgoTp(bool tpToPlayer, bool chargeTp, bool goAway) {
		CanControl = false;
		bInAction = true;
		enemyAttributes.temporalInvulnerability = true;
		animController.SetConditionState("hardhurt", false);
		animController.SetConditionState("minorhurt", false);
		if (tpEffect != null) {
			Instantiate(tpEffect, transform.position+tpEffectOffset, transform.rotation);
		}
		InstantFadeOut();
		Intangible();
		inTp = true;
		StopMovement();
		if (!chargeTp) {
			animController.TransformationForceState("IdleRun");
		} else {
			ActivateAnimCondition("assaultend");
		}
		StartCoroutine (EndTp(tpToPlayer, chargeTp, goAway));
	}

	/// <summary>
	/// Picks the point farthest from the boss among those more than minSeparationOnTp from the
	/// target; if none qualifies, or the array is empty, it falls back to mapCenter.
	/// </summary>
	private Transform GetFarestTpPoint() {
		int res = -1;
		float dist = -1;
		for (int i = 0; i < tpPoints.Length; i++) {
			if (Vector3.Distance (transform.position, tpPoints[i].position) > dist 
				&& Vector3.Distance (target.transform.position, tpPoints[i].position) > minSeparationOnTp) {
				dist= Vector3.Distance (transform.position, tpPoints[i].position);
				res = i;
			}
		}
		return (res>-1)? tpPoints[res] : mapCenter;
	}

	/// <summary>
	/// Same filter as GetFarestTpPoint but keeps the nearest point to the boss, again with
	/// mapCenter as the fallback.
	/// </summary>
	private Transform GetClosestTpPoint() {
		int res = -1;
		float dist = float.PositiveInfinity;
		for (int i = 0; i < tpPoints.Length; i++) {
			if (Vector3.Distance (transform.position, tpPoints[i].position) < dist 
				&& Vector3.Distance(target.transform.position, tpPoints[i].position) > minSeparationOnTp) {
				dist= Vector3.Distance (transform.position, tpPoints[i].position);
				res = i;
			}
		}
		return (res>-1)? tpPoints[res] : mapCenter;
	}

	/// <summary>
	/// Non-charge teleports wait tpWait before moving. A teleport toward the player uses the
	/// closest teleport point when any exist. Otherwise it picks a spot ahead of the camera,
	/// randomTpPos*3 units in front of the target (15 with 5), shifted by 0 to randomTpPos on x and
	/// z, at the animator's initial height. The effect and the forced state are applied one frame
	/// after the move.
	/// </summary>
	private IEnumerator EndTp(bool tpToPlayer, bool chargeTp, bool  goAway) {
		if (!chargeTp) {
			yield return new WaitForSeconds(tpWait);
		}
		Vector3 forward = mouseCam.transform.forward;
		forward.y = 0;
		Vector3 targetPos = target.transform.position + forward*(randomTpPos*3f);
		Vector3 newPos = tpToPlayer? ((tpPoints != null && tpPoints.Length > 0)? GetClosestTpPoint().position : new Vector3 (
				targetPos.x + UnityEngine.Random.Range(0, chargeTp ? randomChargeTpPos : randomTpPos), 
				animController.GetInitialY(), 
				targetPos.z + UnityEngine.Random.Range(0, chargeTp ? randomChargeTpPos : randomTpPos))) :
					(goAway? GetFarestTpPoint().position : mapCenter.position);
		animController.SetGrounded();
		transform.position = newPos;
		yield return 0;
		if (!chargeTp && tpEffect != null) {
			Instantiate(tpEffect, transform.position+tpEffectOffset, transform.rotation);
		}
		CanControl = true;
		bInAction = false;
		if (!chargeTp) {
			if (bearerTpForcedState == "dodge") {
				SetInvulnerable(true);
			}
			animController.TransformationForceState(bearerTpForcedState);
		}
		enemyAttributes.temporalInvulnerability = false;
		inTp= false;
		InstantFadeIn();
		Tangible();
	}

	protected override void Fade(float speed, bool onlyIfSameStart, bool includeAll, bool forced) {
		// Fades are ignored mid-teleport; while ergo holds control, only calls with negative speed
		// get through.
		if (!inTp) {
			if (isActiveChar || speed < 0f) {
				base.Fade(speed, onlyIfSameStart, includeAll, forced);
			}
		}
	}
	
	private void ChargeTp() {
		ErgoTp(true, true, false);
	}
	
	/// <summary>
	/// A transform roll wins first: within distances[0] it passes a fixed action 14 to ergo, and
	/// farther away ergo chooses through TransformNow. Otherwise a counter needs both a
	/// counterChance roll and the player within counterDistance.
	/// </summary>
	private void CheckCounter() {
		if (transformCounterChance > UnityEngine.Random.Range(0f, 1f)) {
			if (Distance2Player() < distances[0]) {
				Transformation(14);
			} else {
				TransformNow();
			}
		} else if (counterChance > UnityEngine.Random.Range(0f, 1f) && Vector3.Distance(transform.position, target.transform.position) <= counterDistance) {
			ActivateAnimCondition("counter");
		}
	}
	
	private void RandomDodgeOn() {
		SetBlock(true);
	}	
	
	private void RandomDodgeOff() {
		SetBlock(false);
	}
	
	/// <summary>
	/// Each call pulls the camera to distance 10 and schedules FarCameraDone in 6 seconds. With
	/// calls at t=0 and t=3, the count drops to 1 at t=6 and to 0 at t=9, and only then is
	/// OrigDistance restored.
	/// </summary>
	private void FarCamera10() {
		mouseCam.DistanceCamIn(10f, 0.75f);
		farCamTick++;
		Invoke("FarCameraDone", 6f);
	}
	
	private void FarCameraDone() {
		farCamTick--;
		if (farCamTick == 0) {
			mouseCam.DistanceCamIn(mouseCam.OrigDistance, 0.75f);
		}
	}
	
	private void BolasLaunched() {
		launchedBallsAt = Time.time;
	}

	/// <summary>
	/// The last check holds only while Time.time has not passed lastTransformationAt, which is the
	/// rest of the frame in which a transformation or forced state happened.
	/// </summary>
	public override bool IsInvulnerable () {
		return enemyAttributes.bIsInvulnerable || enemyAttributes.temporalInvulnerability || (Time.time <= lastTransformationAt);
	}
	
	/// <summary>
	/// The charging flag keeps a second ChargeCoro from starting; a charge ends on its own after
	/// 0.5 seconds unless StopCharge runs first.
	/// </summary>
	private void StartCharge() {
		if (!charging) {
			charging = true;
			StartCoroutine("ChargeCoro");
		}
	}	
	
	private IEnumerator ChargeCoro() {
		yield return new WaitForSeconds(0.5f);
		StopCharge();
	}
	
	/// <summary>
	/// The coroutine is stopped by name, which matches StartCharge starting it by name.
	/// </summary>
	public void StopCharge() {
		StopCoroutine("ChargeCoro");
		animController.ActivateAnimCondition("assaultend");
		charging = false;
	}
	
	private void AssaultHit() {
		StopCharge();
		ActivateAnimCondition("rayo");
	}
	
	public void TrailLibro() {
		trailLibro.Activate();
	}

	public void copyJumpState(EnemyAnimationController refAnimCtrl, string forcedAnim) {
		animController.copyJumpState(refAnimCtrl, forcedAnim);
	}

	/// <summary>
	/// Stamps lastTransformationAt, which gives IsInvulnerable's short window.
	/// </summary>
	public void TransformationForceState(string forcedAnim) {
		lastTransformationAt = Time.time;
		animController.TransformationForceState(forcedAnim);
		animController.CheckCharged(forcedAnim);
	}
	
	public void UpdateBarValue() {
		if (enemyAttributes != null) {
			enemyAttributes.UpdateBarValue();
		}
	}

	/// <summary>
	/// ergo picks the action from this animator's transformation value; nothing happens once this
	/// boss is dead or without a partner.
	/// </summary>
	public void TransformNow() {
		if (ergo != null && !enemyAttributes.IsDead) {
			Transformation(ergo.TransformationAction(animController.GetAnimTransformation()));
		}
	}
	
	/// <summary>
	/// Example: with fase 1 and transformAlterator {0.2, 0.5}, a roll below 0.5 swaps to ergo.
	/// </summary>
	public void TransformChance() {
		if (UnityEngine.Random.Range(0f, 1f) < GetTransPercent()) {
			TransformNow ();
		}
	}

	private float GetTransPercent() {
		return (transformAlterator.Length > fase)? transformAlterator[fase] : 0;
	}

	/// <summary>
	/// Places ergo exactly on this boss and starts its forced action from this animator's jump
	/// state before hiding the book and clearing conditions. After that, ergo takes over the tag,
	/// visibility, tangibility, vulnerability, lock-on and health bar, and this boss is left in
	/// action, inactive and untargetable until RestoreAction.
	/// </summary>
	public void Transformation(int forcedAnim) {
		ergo.transform.position = transform.position;
		ergo.transform.rotation = transform.rotation;
		StopAllTrails();
		StopAllSparks();
		ShowLibro(false);

		ergo.TransformationAction(forcedAnim, animController);
		animController.ClearConditions();
		lastTransformationAt = Time.time;
		animController.SpawnEffect (transformationEffect, transform.position + transform.TransformDirection (transformationEffPos),
			transform.rotation * transformationEffect.transform.rotation * transformationEffRot, null, false);
		ergo.RestoreAction();
		isActiveChar = false;
		animController.TurnOffWeapons();
		ergo.tag= "Enemy";
		tag= "Untagged";
		ergo.InstantFadeIn();
		InstantFadeOut();
		bInAction = true;
		StopMovement();
		Intangible();
		ergo.Tangible();
		TemporalInvul(true);
		ergo.TemporalInvul(false);
		ergo.SetTargetable ();
		if (lvlEnemies.GetTarget () == transform) {
			lvlEnemies.SetTarget (ergo.transform);
		}
		SetUntargetable ();
		ergo.UpdateBarValue ();
	}
	
	/// <summary>
	/// While ergo holds control, requests to become tangible are ignored, so the hidden character
	/// never collides.
	/// </summary>
	public override void Tangible() {
		if (isActiveChar) {
			base.Tangible();
		}
	}
	
	public void RestoreAction() {
		bInAction = false;
		isActiveChar = true;
	}
	
	public void ShowLibro(bool show) {
		if (show) {
			libro.ShowOne();
		} else {
			libro.HideBoth();
		}
	}
	
	public void TemporalInvul(bool state){
		enemyAttributes.temporalInvulnerability = state;
	}
	
	/// <summary>
	/// Finds the action whose ActionTypes name equals the string, scanning every value. An
	/// empty or unmatched name gives the partner's defaultTransformAction.
	/// </summary>
	public int TransformationAction(string action) {
		if (!string.IsNullOrEmpty(action)) {
			for (int i = 0; i <= (int)ActionTypes.TeleportAway; i++) {
				if (((ActionTypes)i).ToString() == action) {
					return i;
				}
			}
		}
		return ergo.defaultTransformAction;
	}
	
	/// <summary>
	/// The action index also selects firstAnims, so firstAnims must have an entry for every index
	/// that can arrive here.
	/// </summary>
	public void TransformationAction(int action, EnemyAnimationController origController) {
		copyJumpState(origController, firstAnims[action]);
		StopCharge();
		TransformationForceState(firstAnims[action]);
		StartCoroutine(DoTransformationAction(action));
	}
	
	/// <summary>
	/// Waits each frame until the forced first animation is playing, unless a hit clears
	/// transfActionPending first; only then does it run the action as a transform action.
	/// </summary>
	private IEnumerator DoTransformationAction(int action) {
		transfActionPending = true;
		do {
			yield return 0;
		} while(!animController.isInState("Base Layer."+firstAnims[action]) && transfActionPending);
		if (transfActionPending) {
			DoAction(action, true);
			transfActionPending = false;
		}
	}		
	
	private void RemoveFall() {
		animController.RemoveAnimCondition("fall");
	}

	private void NextFase() {
		fase++;
	}

	/// <summary>
	/// targetMsg is cleared after sending, so the death message goes out at most once.
	/// </summary>
	private void SendDeadMessage() {
		if (!string.IsNullOrEmpty(onDeathMsg) && targetMsg != null) {
			targetMsg.SendMessage(onDeathMsg);
			targetMsg = null;
		}
	}

	private void ResetAirAction() {
		animController.SetIntState("airAction", 0);
	}

}
