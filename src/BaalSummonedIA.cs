/*
 * Drives a summoned boss enemy through the IA base class's action and condition scheme. DoAction
 * turns action indices into animation triggers for three beams and a defeat, and CheckCondition
 * answers distance, health, grounded and beam-count queries, which _IsCommand reaches by enum
 * name. Hurt and death handlers both go through Action_HardHurt, which waits on the hardhurt
 * animation state. ActivarVigilia saves the current fog colour and applies the vigil look;
 * VigiliaOffCoro restores it and then calls DisableBaal, so activation must come first.
 */
using UnityEngine;
using System.Collections;

public class BaalSummonedIA : IA {
	private enum ActionTypes {Idle, Beam1, Beam2, Beam3, Retreat};
	private enum ConditionTypes {Distancia0,Distancia1,Distancia2,Distancia3,EnemyClose,Vida25Percent,Vida50Percent,Vida75Percent,PlayerHardHurt,Grounded,EnemyInDist0,EnemyInDist1,EnemyInDist2,EnemyInDist3,AllBeamsLaunched};
	/// <summary>
	/// Refuses to act unless the animator is in idle or walk and no action is running, though
	/// fSleepTime is reset either way. Indices map to ActionTypes in declaration order, so 3
	/// triggers Beam3.
	/// </summary>
	public  override bool DoAction(int iAction) {
		fSleepTime = 0.0f;
		if(!(animController.isInState("Base Layer.idle") || animController.isInState("Base Layer.walk")) || bInAction) {
			return false;
		}
		
		animController.SetMovementDirection(Movement.Towards);
		
		switch((ActionTypes) iAction) {
			case ActionTypes.Idle:
				StopMovement();
				fDirection = 0.0f;	
				return true;
				
			case ActionTypes.Beam1: 
					ActivateAnimCondition("beam");
	
				return true;
			case ActionTypes.Beam2: 
					ActivateAnimCondition("beam2");
	
				return true;
			case ActionTypes.Beam3: 
					ActivateAnimCondition("beam3");
	
				return true;
			case ActionTypes.Retreat: 
					ActivateAnimCondition("defeated");
	
				return true;
				
			default:
				return false;
		}
	}
	
	/// <summary>
	/// Every condition is false while bInAction is set. Distances use strict less-than, but health
	/// uses less-or-equal, so a Clamped01Health of 0.5 satisfies both Vida50Percent and
	/// Vida75Percent. An unknown index falls through to false.
	/// </summary>
	public  override bool CheckCondition(int iCondition) {
		if(bInAction)
			return false;
		
		switch((ConditionTypes) iCondition) {
			case ConditionTypes.Distancia0:
				return Distance2Player() < distances[0];
			case ConditionTypes.Distancia1:
				return Distance2Player() < distances[1];
			case ConditionTypes.Distancia2:
				return Distance2Player() < distances[2];
			case ConditionTypes.Distancia3:
				return Distance2Player() < distances[3];
			case ConditionTypes.Vida75Percent:
				return (enemyAttributes.Clamped01Health <= 0.75f);
			case ConditionTypes.Vida50Percent:
				return (enemyAttributes.Clamped01Health <= 0.5f);	
			case ConditionTypes.Vida25Percent:	
				return (enemyAttributes.Clamped01Health <= 0.25f);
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
				case ConditionTypes.AllBeamsLaunched:
					// With the default beamsToHide of 6, this becomes true on the sixth
					// BeamLaunched call.
					return beamsLaunched >= beamsToHide;
		}
		return false;
	}
	
	
	/// <summary>
	/// Matches sCommand exactly against ConditionTypes names, ignoring useOnPressAndRelease; a name
	/// with no match returns false.
	/// </summary>
	protected override bool _IsCommand(string sCommand, bool useOnPressAndRelease) {
		ConditionTypes []allactions = (ConditionTypes[])System.Enum.GetValues (typeof(ConditionTypes));
		foreach (ConditionTypes conditionType in allactions) {
			if(conditionType.ToString() == sCommand) {
				return CheckCondition((int)conditionType);
			}
		}
		
		return false;
	}
	

	
	public  override void StopMovement() {
	}
	
	public IgnotoIA ignoto;
	
	/// <summary>
	/// Does no setup in the scene named "Loading"; otherwise the boss spawns untargetable and
	/// invulnerable before the AI loop starts.
	/// </summary>
	public  override void Start() {
		if(Application.loadedLevelName == "Loading")
			return;
		
		
		base.Start();
		animController.isAggresive = true;
		SpawnEffect();
		SetUntargetable();
		SetInvulnerable(true);
		bInAction = false;
		StartIALoop();
	}
	
	/// <summary>
	/// Waits frame by frame for the idle state, then one more frame, before starting the loop.
	/// </summary>
	public IEnumerator Aparece() {
		do {
			yield return 0;	
		} while(!animController.isInState("Base Layer.idle"));
		
		yield return null;
		
		StartIALoop();
	}
	
	/// <summary>
	/// Locks actions and control and stops the named hurt coroutines, so only Action_HardHurt,
	/// which handles the death branch, keeps running.
	/// </summary>
	protected override void StartDead()
	{
		base.StartDead();
		trailoff();
		bInAction = true;
		CanControl = false;
		StopCoroutine("Action_LauncherHurt");
		StopCoroutine("Action_HardHurt");
		StartCoroutine(Action_HardHurt());
	}
	
	//---------------------------------
	protected override void HardHurt() 
	{
		// Setting bInAction first makes DoAction and CheckCondition refuse everything while the
		// hurt plays.
		bInAction = true;
		if(!animController.IsGrounded) 
		{
			animController.SpeedUpGravity();
		} 
			StartCoroutine("Action_HardHurt");
	}
	
	protected override void MinorHurt()
	{
		if (animController.IsGrounded)
		{
			ForceAnimCondition("minorhurt");

		}
		else 
		{
			animController.SlowGravity();
		}
	}
	
	protected override void LauncherHurt()
	{
		HardHurt();
	}
	
	
	
	/// <summary>
	/// Waits to enter hardhurt, then to leave it. If the boss is dead on entry, the death effect
	/// and soul drop start, but bInAction and enemy collision are restored only while alive.
	/// </summary>
	public IEnumerator Action_HardHurt()
	{
		CollideWithEnemies = false;
		ForceAnimCondition("hardhurt");
		do {
			yield return 0;	
		} while(!animController.isInState ("Base Layer.hardhurt"));
		if(enemyAttributes.IsDead)
		{
			yield return new WaitForSeconds(deathEffectWait);
			UseDeathEffect();
			StartCoroutine(DropSoulsNDie());
		}
		
		do {
			yield return 0;	
		} while(animController.isInState ("Base Layer.hardhurt"));
		if(!enemyAttributes.IsDead) {
			bInAction = false;
			CollideWithEnemies = true;
		}
	}
	
	
	
	/// <summary>
	/// Untags the object and asks each trail object to destroy itself without requiring a receiver,
	/// then waits afterEffectDeathIn before notifying the controller.
	/// </summary>
	public override IEnumerator OnDeath()
	{
		yield return 0;
		CollideWithEnemies = false;
		tag = "Untagged";
		foreach(GameObject gob in trailGob) {
		if (gob != null)
			gob.SendMessage("DestroyThis", SendMessageOptions.DontRequireReceiver);
		}
		yield return new WaitForSeconds(afterEffectDeathIn);
		DisableBaal();
	}
	
	int beamsLaunched;
	void BeamLaunched() {
	++beamsLaunched;	
	}
	
	public int beamsToHide = 6;
	
	/// <summary>
	/// Does nothing when no ignoto is assigned.
	/// </summary>
	public void DisableBaal() {
		if(ignoto!=null) {
		ignoto.DisableBaal();	
		}
	}
	
	void DisableBaalYaNo() {
	}
	
	public SkyboxActivator baalSkybox;
	public PP_SobelEdge baalCamEffect;
	public BloomChanger baalBloomChanger;
	
	public Color baalFogColor;
	
	private Color originalFogColor;
	
	public float skyboxTransitionDuration = 1.0f; 
	
	/// <summary>
	/// Must run before DesactivarVigilia; a second call in between would save baalFogColor as the
	/// original.
	/// </summary>
	void ActivarVigilia() {
		originalFogColor = RenderSettings.fogColor;
		RenderSettings.fogColor = baalFogColor;
		baalCamEffect.enabled = true;
		baalSkybox.ForceEnter();
		baalBloomChanger.SetBloomValues(0,1);
	}
	
	void DesactivarVigilia() {
		StartCoroutine(VigiliaOffCoro());
		
	}
	
	/// <summary>
	/// The two Fade calls bracket the fog, edge, skybox and bloom swap, and DisableBaal runs only
	/// after the second fade completes.
	/// </summary>
	IEnumerator VigiliaOffCoro() {
		
		
		yield return StartCoroutine(lvlEnemies.Fade(0.5f, 0f, Color.white));
		
		RenderSettings.fogColor = originalFogColor;
		baalCamEffect.enabled = false;
		baalSkybox.ForceExit();
		baalBloomChanger.LerpBloomValues(-1,skyboxTransitionDuration);
		
		yield return StartCoroutine(lvlEnemies.Fade(-0.5f, 0f, Color.white));
		DisableBaal();
		
	}
}
