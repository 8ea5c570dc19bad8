/*
 * Drives a boss enemy's combat through an external decision loop that calls DoAction and
 * CheckCondition with enum indexes, turning choices into animator triggers and movement flags.
 * Many helpers (dash, zigzag, dive, counter, combo) change shared flags such as inDash, inZigZag,
 * wantToDive, countering and upperTeleport, which the hit handlers reset. Health thresholds in
 * hpPercentToUpTP arm an upper teleport; the next dive then lands on a fixed perch and starts a
 * cutscene and BeamPhase. bInAction blocks new actions and conditions during hurt, death and beam
 * phases. On death the ranged targeting distance is restored and targetMsg gets onDeathMsg.
 */
using UnityEngine;
using System.Collections;
using System;
public class NamelessIA : IA {
	private float initY;
	public float dashDistance=1.5f;
	private bool inDash;
	private int comboAfterDash;
	public float maxDashDuration=3;
	private bool wantToDive;
	public GameObject diveEffect;
	public Vector3 diveEffOffset=Vector3.zero;
	private bool inZigZag=false;
	public int zigZagJumps=4;
	private int currJumps;
	private string lastZigZag=string.Empty;
	private bool counterState;
	private bool countering=false;
	private bool forceCounter;
	
	private bool upperTeleport=false;
	public float beamPhaseDistance;
	public InteractArea preBeamSequence;
	public Transform upperTPLocation;
	public GameObject playerTPPosition;
	public Transform forcedLockPos;
	public GameObject upBeamObj;
	public float beamPhaseDuration=15;
	public float beamWait=3;
	public bool firstBeamInstant=false;
	public Vector3 upBeamOffset;
	public float[] hpPercentToUpTP=new float[0];
	
	public bool doubleCounter;
	
	public float extraTpHeight;
	
	private bool forceTheOne=false;
	public bool startsWithTheOne=false;
	public GameObject targetMsg;
	public string onDeathMsg="NamelessDerrotado";
	
	private bool deathHandled=false;
	
	public NamelessIA(){}
	// Use this for initialization
	public override void Start () {
		if (Application.loadedLevelName=="Loading") return;
		base.Start();
		// Insertion sort into ascending order, so ApplyDamage2 can stop at the lowest threshold
		// above current health; e.g. {0.7, 0.3, 0.5} becomes {0.3, 0.5, 0.7}.
		if (hpPercentToUpTP.Length>0){
			for (int t=0;t<hpPercentToUpTP.Length;t++){
				for (int t2=t-1;t2>=0;t2--){
					if(hpPercentToUpTP[t2+1]<hpPercentToUpTP[t2]){
						float n =hpPercentToUpTP[t2+1];
						hpPercentToUpTP[t2+1]=hpPercentToUpTP[t2];
						hpPercentToUpTP[t2]=n;
					}
				}
			}
		}
		initY=transform.position.y;
		bInAction=false;
		SetInvulnerable(true);
		Intangible();
		LevelEnemies.GetLevelEnemies().AddEnemy(this.gameObject);
		if (startsWithTheOne){
			SetBreakable(false);
			SetIninterruptible();
			forceTheOne=true;
		}
		// Saves the level's ranged targeting distance and lifts the limit for the fight; OnDeath
		// puts the saved value back.
		origRangedDist=lvlEnemies.maxTargetRangedDistance;
		lvlEnemies.maxTargetRangedDistance=float.PositiveInfinity;
		StartCoroutine("Aparece");
	}
	
	/// <summary>
	/// Sends the spawn trigger every frame until the animator leaves idle, then waits until it
	/// comes back to idle, so the AI loop starts only after the full spawn animation.
	/// </summary>
	public IEnumerator Aparece(){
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
	
	/// <summary>
	/// The decision loop passes these as integer indexes, so the declaration order fixes which
	/// number means which action; reordering changes behaviour.
	/// </summary>
	private enum ActionTypes{
		Idle,
		Acercarse,
		Alejarse,
		Combo1,
		Combo2,
		SaltoLateral,
		SaltoLateralInv,
		JumpBack,
		DashIn,
		DiveAttack,
		DoubleSlash,
		DashNSlash,
		StartZigZag,
		DashNDive,
		CounterOn,
		CounterOff,
		SpecialAttack,
		UpBeamTeleport,
		Run,
		Combo4Hit,
		TheOne,
		DashNSlash4,
		DeathColumn,
		ChargedAttack,
		JumpAndDive,
		DashLauncher
	}
	
	/// <summary>
	/// Matched by index in CheckCondition and by name in _IsCommand, so both the order and the
	/// spelling matter.
	/// </summary>
	private enum ConditionTypes{
		Distancia0,
		Distancia1,
		Distancia2,
		Distancia3,
		Vida30Percent,
		Vida50Percent,
		Vida75Percent,
		PlayerHardHurt,
		InZigZag,
		Ready2UpTeleport,
		StickyOnPlayer
	}
	
	/// <summary>
	/// Accepts an action only from idle, walk, lateral-move or run states with no action running;
	/// returns false when refused so the caller can try again. fSleepTime is cleared first and set
	/// only by movement actions.
	/// </summary>
	public override bool DoAction(int iAction){
		fSleepTime=0;
		if ((!animController.isInState("Base Layer.idle")&&!animController.isInState("Base Layer.walk")&&!animController.isInState("Base Layer.movlateral") && !animController.isInState("Base Layer.movlateralmirror") && !animController.isInState("Base Layer.run"))
			||bInAction) return false;
		// A pending TheOne replaces whatever action was chosen.
		if (forceTheOne) iAction=(int)ActionTypes.TheOne;
		animController.SetMovementDirection(Movement.Towards);
		switch ((ActionTypes)iAction){
		case ActionTypes.Idle:
			StopMovement();
			fDirection=0;
			return true;
		case ActionTypes.Acercarse:
			animController.SetConditionState("walk",true);
			animController.SetConditionState("run",false);
			fSleepTime=1;
			return true;
		case ActionTypes.Alejarse:
			animController.SetConditionState("walk",true);
			animController.SetConditionState("run",false);
			UpdateDirections(Movement.Against);
			SetDirection(Movement.Against);
			fSleepTime=1;
			return true;
		case ActionTypes.SaltoLateral:
			animController.SetConditionState("walk",false);
			animController.SetConditionState("run",false);
			fSleepTime=2;
			return true;
		case ActionTypes.SaltoLateralInv:
			animController.SetConditionState("walk",false);
			animController.SetConditionState("run",false);
			fSleepTime=2;
			return true;
		case ActionTypes.Combo1:
			ActivateAnimCondition("combo1");
			return true;
		case ActionTypes.Combo2:
			ActivateAnimCondition("combo2");
			// Both triggers are set so the animator can chain combo2 into combo1.
			ActivateAnimCondition("combo1");
			return true;
		case ActionTypes.JumpBack:
			ActivateAnimCondition("jumpback");
			return true;
		case ActionTypes.DiveAttack:
			// Reports success without diving, because the zigzag leads into its own dive.
			if (inZigZag) return true;
			ActivateAnimCondition("diveattack");
			return true;
		case ActionTypes.DoubleSlash:
			ActivateAnimCondition("doubleslash");
			return true;
		case ActionTypes.DashIn:
			// comboAfterDash tells CheckIfCombo which follow-up, if any, to start when the dash
			// ends: 0 none, 1 double combo, 2 three-hit combo.
			comboAfterDash=0;
			ActivateAnimCondition("dashstart");
			return true;
		case ActionTypes.DashNSlash:
			comboAfterDash=1;
			ActivateAnimCondition("dashstart");
			return true;
		case ActionTypes.StartZigZag:
			// Picks a random side, but NextZigZag flips it before the first jump, so the first
			// jump goes to the other side.
			lastZigZag=UnityEngine.Random.Range(0,2)==0?"movlateral":"movlateralmirror";
			fSleepTime=UnityEngine.Random.Range(0.5f, 2f);
			// NextZigZag jumps while currJumps is zero or more, so zigZagJumps = 4 gives five
			// jumps before FinishZigZag.
			currJumps=zigZagJumps;
			animController.SetConditionState("endzigzag",false);
			NextZigZag();
			return true;
		case ActionTypes.CounterOn:
			CounterOn();
			return true;
		case ActionTypes.CounterOff:
			CounterOff();
			return true;
		case ActionTypes.SpecialAttack:
			ActivateAnimCondition("specialattack");
			lastZigZag="movlateral";
			return true;
		case ActionTypes.UpBeamTeleport:
			countering=false;
			// Stays invulnerable until the dive lands; the upperTeleport condition makes
			// DiveAttack use the perch instead of the player.
			enemyAttributes.temporalInvulnerability=true;
			animController.SetConditionState("upperTeleport",true);
		    ActivateAnimCondition("diveattack");
			return true;
		case ActionTypes.Run:
			animController.SetConditionState("run",true);
			animController.SetConditionState("walk",false);
			fSleepTime=1;
			return true;
		case ActionTypes.Combo4Hit:
			ActivateAnimCondition("3hitcombo");
			return true;
		case ActionTypes.TheOne:
			ActivateAnimCondition("theone");
			return true;
		case ActionTypes.DashNSlash4:
			comboAfterDash=2;
			ActivateAnimCondition("dashstart");
			return true;
		case ActionTypes.DeathColumn:
			ActivateAnimCondition("deathcolumn");
			return true;
		case ActionTypes.ChargedAttack:
			ActivateAnimCondition("chargedattackstart");
			return true;
		case ActionTypes.JumpAndDive:
			ActivateAnimCondition("jump");
			return true;
		case ActionTypes.DashLauncher:
			ActivateAnimCondition("launcher");
			return true;
		default:
			return false;
		}
	}
	
	/// <summary>
	/// Always false while an action is running, so hurt, death and beam phases block every branch
	/// of the decision loop.
	/// </summary>
	public override bool CheckCondition(int iCondition){
		if (bInAction) return false;
		switch ((ConditionTypes)iCondition){
		case ConditionTypes.Distancia0:
			// distances is indexed 0 to 3 here, so it must hold at least four entries.
			return (Distance2Player()<distances[0]);
		case ConditionTypes.Distancia1:
			return (Distance2Player()<distances[1]);
		case ConditionTypes.Distancia2:
			return (Distance2Player()<distances[2]);
		case ConditionTypes.Distancia3:
			return (Distance2Player()<distances[3]);
		case ConditionTypes.Vida30Percent:
			// Health thresholds use strict less-than on clamped health, so exactly 0.3 does not
			// count as under 30%.
			return (enemyAttributes.Clamped01Health<0.3f);
		case ConditionTypes.Vida50Percent:
			return (enemyAttributes.Clamped01Health<0.5f);
		case ConditionTypes.Vida75Percent:
			return (enemyAttributes.Clamped01Health<0.75f);
		case ConditionTypes.PlayerHardHurt:
			return lvlEnemies.playerHardHurt();
		case ConditionTypes.InZigZag:
			return inZigZag;
		case ConditionTypes.Ready2UpTeleport:
			return upperTeleport;
		case ConditionTypes.StickyOnPlayer:
			return lvlEnemies.GetSticky()!=null;
		default:
			return false;
		}
	}
	
	protected override void ApplyDamage2(DamageInfo stDamageInfo){
		base.ApplyDamage2(stDamageInfo);
		if (hpPercentToUpTP.Length>0){
			for (int i=0;i<hpPercentToUpTP.Length;i++){
				// Thresholds are ascending, so the first one above health is the lowest crossed;
				// cutting the array to length i drops it and every higher entry. Thresholds {0.3,
				// 0.5, 0.7} at health 0.45: i = 1, one teleport, and {0.3} remains.
				if (hpPercentToUpTP[i]>enemyAttributes.Clamped01Health){
					UpperTeleport();
					Array.Resize(ref hpPercentToUpTP, i);
					break;
				}
			}
		}
		// Runs after every hit; the coroutine does nothing unless the enemy is dead.
		StartCoroutine(CheckDeath());
	}
	
	IEnumerator CheckDeath(){
		if (enemyAttributes.IsDead && !deathHandled){
			deathHandled=true;
			yield return new WaitForSeconds(deathEffectWait);
			UseDeathEffect();
			StartCoroutine(DropSoulsNDie());
		}
	}
	
	/// <summary>
	/// Resolves a command string by matching it to a ConditionTypes name, such as "InZigZag", and
	/// evaluating that condition; unknown names give false.
	/// </summary>
	protected override bool _IsCommand(string sCommand, bool useOnPressAndRelease){
		System.Array aConditions = System.Enum.GetValues(typeof(ConditionTypes));
		foreach(ConditionTypes apostar in aConditions){
			if (apostar.ToString()==sCommand){
				return CheckCondition((int)apostar);
			}
		}
		return false;
	}
	
	/// <summary>
	/// Clears every movement flag and ends any zigzag or dash, stopping DashCoro so it cannot fire
	/// dashend later.
	/// </summary>
	public override void StopMovement(){
		animController.SetConditionState("walk",false);
		animController.SetConditionState("run",false);
		animController.SetConditionState("movlateral",false);
		animController.SetConditionState("movlateralmirror",false);
		if (inZigZag){
			inZigZag=false;
			animController.SetConditionState("endzigzag",true);
		}
		if (inDash){
			inDash=false;
			StopCoroutine("DashCoro");
		}
	}
	/// <summary>
	/// Overwritten in Start with the level's current value before the limit is lifted.
	/// </summary>
	float origRangedDist=80;
	
	protected override void StartDead(){
		base.StartDead();
		trailoff();
		bInAction=true;
		CanControl=false;
		Fade(-2.5f);
		StartCoroutine(Action_HardHurt());
	}
	
	protected override void HardHurt(){
		bInAction=true;
		StartCoroutine(Action_HardHurt());
	}
	
	protected override void MinorHurt(){
		// While a counter is armed, even a minor hit plays the full hard-hurt reaction.
		if (countering) HardHurt();
		else ForceAnimCondition("minorhurt");
	}
	
	protected override void LauncherHurt(){
		HardHurt();
	}
	
	/// <summary>
	/// Waits to enter and then leave the hardhurt state; collisions come back on recovery only if
	/// the enemy is not in the dive state, where they stay off.
	/// </summary>
	public IEnumerator Action_HardHurt(){
		SetInvulnerable(true);
		CollideWithEnemies=false;
		ForceAnimCondition("hardhurt");
		do
			yield return 0;
		while(!animController.isInState("Base Layer.hardhurt"));
		
		// Death is handled here or in CheckDeath, whichever reaches it first, since StartDead
		// routes through this coroutine.
		if (enemyAttributes.IsDead && !deathHandled){
			deathHandled=true;
			yield return new WaitForSeconds(deathEffectWait);
			UseDeathEffect();
			StartCoroutine(DropSoulsNDie());
		}
		
		do
			yield return 0;
		while(animController.isInState("Base Layer.hardhurt"));
		if (!enemyAttributes.IsDead){
			bInAction=false;
			if(!animController.isInState("Base Layer.dive"))
				CollideWithEnemies=true;
		}
	}
	
	public override IEnumerator OnDeath(){
		bInAction=true;
		yield return 0;
		CollideWithEnemies=false;
		tag="Untagged";
		foreach(GameObject t in trailGob){
			if (t != null)
				t.SendMessage("DestroyThis",SendMessageOptions.DontRequireReceiver);
		}
		// Restores the targeting distance saved in Start.
		lvlEnemies.maxTargetRangedDistance=origRangedDist;
		if (!string.IsNullOrEmpty(onDeathMsg)&&targetMsg!=null){
			targetMsg.SendMessage(onDeathMsg);
		}
		
		yield return new WaitForSeconds(afterEffectDeathIn);
		lvlEnemies.RemoveEnemy(gameObject);
	}
	
	/// <summary>
	/// A hit cancels pending teleports, dash follow-ups, zigzag and dives, and removes temporary
	/// invulnerability.
	/// </summary>
	protected override void OnHit(){
		base.OnHit();
		
		tpPlace=TeleportPlace.None;
		comboAfterDash=0;
		inZigZag=false;
		StopCoroutine("StartDiveCoro");
		enemyAttributes.temporalInvulnerability=false;
		if (inDash){
			inDash=false;
			StopCoroutine("DashCoro");
		}
		wantToDive=false;
		// With countering enabled by CounterOn, a hit arms a counter with probability
		// counterChance, except during the upper teleport.
		if (!IsDead() && counterState && !animController.IsAnimCondition("upperTeleport")){
			if (UnityEngine.Random.Range(0f,1f) <= counterChance){
				countering=true;
			}
		}else countering=false;
	}
	
	protected override void OnHitEffects(DamageInfo dmInfo){
		Rim(10);
	}
	
	/// <summary>
	/// Begins a dive only when one was requested, becoming invulnerable until the dive can be
	/// damaged.
	/// </summary>
	void CheckDive(){
		if (wantToDive){
			enemyAttributes.temporalInvulnerability=true;
			StartCoroutine("StartDiveCoro");
		}
	}
	
	protected override void ActivateAnimCondition(string condition){
		animController.ActivateAnimCondition(condition);
	}
	
	/// <summary>
	/// Uses an armed or forced counter once. Without doubleCounter it always dives; with it the
	/// chance is half dive and half special attack.
	/// </summary>
	void CheckCounter(){
		if (countering || forceCounter){
			forceCounter=countering=false;
			if (!doubleCounter || UnityEngine.Random.Range(0f,1f)>0.5f){
				enemyAttributes.temporalInvulnerability=true;
				StartCoroutine("StartDiveCoro");
			}else{
				ActivateAnimCondition("specialattack");
				lastZigZag="movlateral";
			}
		}
	}
	
	/// <summary>
	/// Fades out and becomes intangible, waits for the fade to end, then spawns the effect and
	/// teleports, so the move is not visible.
	/// </summary>
	IEnumerator StartDiveCoro(){
		ReallyFastFadeOut();
		Intangible();
		while(IsFading()) yield return 0;
		if (diveEffect!=null){
			animController.SpawnEffect(diveEffect,transform.position+transform.TransformDirection(diveEffOffset),transform.rotation*diveEffect.transform.rotation,null,false);
		}
		ActivateAnimCondition("diveattack");
		DiveAttack();
	}
	
	void DiveAttack(){
		wantToDive=false;
		if (!animController.IsAnimCondition("upperTeleport") || preBeamSequence==null){
			
			// Lands 0.001 units behind the target along its local back axis, at the starting
			// height plus extraTpHeight rather than the player's height.
			Vector3 vPos=target.transform.position+target.transform.TransformDirection(new Vector3(0,0,-0.001f));
			vPos.y=initY+extraTpHeight;
			TeleportTo(vPos);
		}else{
			// During an upper teleport, moves to the perch, faces the player's cutscene spot and
			// drops lock-on if it pointed at this enemy before the cutscene starts.
			TeleportTo(upperTPLocation.position);
			animController.LookAtPos(playerTPPosition);
			animController.ForceRotOnce();
			if (lvlEnemies.GetTarget()==transform) lvlEnemies.SetTarget();
			preBeamSequence.ActivateCutscene();
			enemyAttributes.temporalInvulnerability=false;
		}
	}
	
	void StartDash(){
		inDash=true;
		StartCoroutine("DashCoro");
	}
	
	/// <summary>
	/// Each frame it tracks the average distance moved per frame and stops near the target, at
	/// dashDistance plus one average step (1.5 + 0.2 = 1.7 units), or once distance from the start
	/// reaches the original gap minus dashDistance, or after maxDashDuration seconds.
	/// </summary>
	IEnumerator DashCoro(){
		float startTime=Time.time;
		Vector3 fixedYTargetPos=target.transform.position;
		fixedYTargetPos.y=transform.position.y;
		animController.LookAtPos(target);
		Vector3 initPos=transform.position;
		float mediaMovimiento=0;
		float totalMovimiento=0;
		int framesDash=0;
		Vector3 lastPos=initPos;
		do{
			yield return 0;
			framesDash++;
			totalMovimiento+=Vector3.Distance(transform.position,lastPos);
			mediaMovimiento=totalMovimiento/framesDash;
			lastPos=transform.position;
			fixedYTargetPos=target.transform.position;
			fixedYTargetPos.y=transform.position.y;
		}while(Vector3.Distance(fixedYTargetPos,transform.position)>(dashDistance+mediaMovimiento)&& Vector3.Distance(initPos,transform.position)+mediaMovimiento < Vector3.Distance(initPos,fixedYTargetPos) - dashDistance && Time.time - startTime <maxDashDuration);
		// Skips dashend when StopMovement or OnHit has already ended the dash.
		if (inDash){
			ActivateAnimCondition("dashend");
		}
	}
	
	/// <summary>
	/// Starts the follow-up chosen by the dash action and resets the choice so it fires once.
	/// </summary>
	void CheckIfCombo(){
		if (comboAfterDash==1){
			ActivateAnimCondition("combo2");
			ActivateAnimCondition("combo1");
			comboAfterDash=0;
		}else if (comboAfterDash==2){
			ActivateAnimCondition("3hitcombo");
			comboAfterDash=0;
		}
	}
	/// <summary>
	/// Each call flips the side and jumps again, counting currJumps down; after the last jump it
	/// finishes the zigzag instead.
	/// </summary>
	void NextZigZag(){
		if (currJumps>=0){
			inZigZag=true;
			string next=lastZigZag=="movlateral"?"movlateralmirror":"movlateral";
			lastZigZag=next;
			ActivateAnimCondition(next);
		}else{
			StartCoroutine("FinishZigZag");
		}
		currJumps--;
	}
	
	/// <summary>
	/// Keeps inZigZag set until the animator clears endzigzag, then restores visibility.
	/// </summary>
	IEnumerator FinishZigZag(){
		ActivateAnimCondition("endzigzag");
		while(animController.IsAnimCondition("endzigzag")){
			yield return 0;
		}
		inZigZag=false;
		InstantFadeIn();
	}
	
	void DiveDone(){
		wantToDive=false;
	}
	
	void CounterOn(){
		counterState=true;
	}
	
	void CounterOff(){
		counterState=false;
	}
	
	void CheckPlayerInDizzy(){
		animController.SetConditionState("playerInDizzy",lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().InDizzy() );
	}
	
	void LauncherDone(){
		animController.SetConditionState("playerInDizzy",false);
	}
	
	void UpperTeleport(){
		upperTeleport=true;
	}
	
	/// <summary>
	/// Forces a counter on the next CheckCounter and applies a hard true-damage hit of 100 that
	/// bypasses invulnerability.
	/// </summary>
	public override void EnvironmentDeath(){
		forceCounter=true;
		SetInvulnerable(false);
		DamageInfo dmg = new DamageInfo(100,AttackType.HARD);
		dmg.bApplyAlways=true;
		dmg.damageType = DamageType.TRUE;
		SendMessage("ApplyDamage", dmg);
	}
	
	/// <summary>
	/// Locks the camera on forcedLockPos, optionally changes its distance, and restarts BeamCoro so
	/// only one beam loop runs.
	/// </summary>
	public void BeamPhase(){
		lvlEnemies.forcedSecondaryCamTarget=forcedLockPos;
		mouseCam.HardLock();
		mouseCam.DefaultRotSpeed();
		if (beamPhaseDistance>0){
			mouseCam.SetCameraDistance(beamPhaseDistance);
		}
		StopCoroutine("BeamCoro");
		StartCoroutine("BeamCoro");
	}
	
	/// <summary>
	/// Clears the camera lock only if it still points at this boss's lock position, then restores
	/// distance, ends the teleport state and frees the AI.
	/// </summary>
	public void EndBeamPhase(){
		if (lvlEnemies.forcedSecondaryCamTarget==forcedLockPos)
			lvlEnemies.forcedSecondaryCamTarget=null;
		mouseCam.HardLock(false);
		mouseCam.DefaultRotSpeed();
		if (beamPhaseDistance>0){
			mouseCam.SetCameraDistance(mouseCam.OrigDistance);
		}
		animController.SetConditionState("upperTeleport",false);
		upperTeleport=false;
		StopCoroutine("BeamCoro");
		bInAction=false;
	}
	
	/// <summary>
	/// Blocks actions and waits for the cutscene to start and end. It fires a beam every beamWait
	/// seconds, the first at once if firstBeamInstant, until upperTeleport clears or
	/// beamPhaseDuration passes: 15 s with a 3 s wait gives about five beams. bInAction is cleared
	/// only by EndBeamPhase.
	/// </summary>
	IEnumerator BeamCoro(){
		bInAction=true;
		while(!preBeamSequence.UsingItem){yield return 0;}
		while(preBeamSequence.UsingItem){yield return 0;}
		float initTime=Time.time;
		bool ignoredFirst=false;
		do{
			if (!firstBeamInstant || ignoredFirst)
				yield return new WaitForSeconds(beamWait);
			else ignoredFirst=true;
			if (upBeamObj!=null){
				animController.SpawnEffect(upBeamObj,transform.position+transform.TransformDirection(upBeamOffset),transform.rotation*upBeamObj.transform.rotation,null,true);
			}
		}while(upperTeleport && initTime+beamPhaseDuration>Time.time);
		animController.SetConditionState("upperTeleport",false);
	}
	private void ForceTheOne(){
		forceTheOne=true;
	}
	/// <summary>
	/// Leaves the player at 1 HP and lets normal action selection resume.
	/// </summary>
	private void TheOne(){
	    lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().SetHP(1);
	    forceTheOne=false;
	}
	
	/// <summary>
	/// Either permanent or temporary invulnerability blocks damage; the temporary flag covers dives
	/// and teleports.
	/// </summary>
	public override bool IsInvulnerable(){
		return enemyAttributes.bIsInvulnerable || enemyAttributes.temporalInvulnerability;
	}
	
	public void DiveCanBeDamaged(){
		enemyAttributes.temporalInvulnerability=false;
	}
	
	/// <summary>
	/// While the upper teleport is pending or active, hits cannot break or interrupt the boss.
	/// </summary>
	public override bool IsBreakable(DamageInfo dmInfo){
		return base.IsBreakable(dmInfo) && !upperTeleport;
	}
	
	protected override bool canBeInterrupted(){
		return base.canBeInterrupted() && !upperTeleport;
	}
}
