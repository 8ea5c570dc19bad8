/*
 * Drives a floating enemy that sits at a set fly height and only acts from its chase state,
 * picking side moves, retreats, circling or an explosion through animator conditions. Conditions
 * and command names work as in the other enemy AI, with an extra ground-height check. Hits cause
 * no hurt reaction; only death changes its state. Death and despawn both disable it, destroy its
 * trail objects and fade its light over one second through DropLight before the body is removed or
 * the fades finish.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class DarkSoulIA : IA
{
	/// <summary>
	/// Particle systems whose emission is switched off when the enemy despawns.
	/// </summary>
	public ParticleSystem[] despawnParticles;
	public Light selfLight;
	/// <summary>
	/// Fly height applied at Start, before the AI loop begins.
	/// </summary>
	public FlyPosition alturaInicial = FlyPosition.Altura_JugadorPlus;
	/// <summary>
	/// Disabled at death so the dying body cannot keep hitting.
	/// </summary>
	public BoxCollider attackCollider;
	public float despawnWait = 1.0f;
	//Charge info
	protected bool isCharging;
	protected float chargeDistance;
	protected bool restoringXZrotation;
	protected Vector3 chargeDirection = Vector3.zero;
	protected Vector3 preChargePos = Vector3.zero;
	protected Vector3 targetChargePos;
	protected CapsuleCollider secondaryColl;
	protected bool mordiendo;
	public DarkSoulIA () {}

	//ACCIONES A REALIZAR POR LA IA
	enum ActionTypes {
		Chase,
		SideVar0,
		SideVar1,
		SideVar2,
		SideVar3,
		GetBack,
		Circulo,
		Explosion,
	};
	
	//CONDICIONES PARA DISPARAR REACCIONES
	enum ConditionTypes {
		Distancia0,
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
		AlturaSuelo,
	};

	public override bool DoAction(int iAction)
	{
		fSleepTime = 0.0f; //Resetear el tiempo de espera entre acciones
		// Any state other than chase, or a running death or despawn, rejects the action with no
		// wait.
		if(!animController.isInState("Base Layer.chase") || bInAction )
			return false; //Si esta en combate o no es el estado en el que debe estar retorna
				
		//Que siempre mire hacia el player
		animController.SetMovementDirection(Movement.Towards);
		switch((ActionTypes)iAction) {
		case ActionTypes.Chase:
			StopMovement();
			return true;
		case ActionTypes.SideVar0:
			ActivateAnimCondition("sidevar0");
			return true;
		case ActionTypes.SideVar1:
			ActivateAnimCondition("sidevar1");
			return true;
		case ActionTypes.SideVar2:
			ActivateAnimCondition("sidevar2");
			return true;
		case ActionTypes.SideVar3:
			ActivateAnimCondition("sidevar3");
			return true;
		case ActionTypes.GetBack:
			ActivateAnimCondition("getback");
			return true;
		case ActionTypes.Circulo:
			ActivateAnimCondition("circulo");
			return true;
		case ActionTypes.Explosion:
			ActivateAnimCondition("explosion");
			return true;
		}
		return false;
	}
	
	//Retorna cierto si se cumple la condición
	public override bool CheckCondition(int iCondition)
	{
		if( bInAction ) return false; //No iniciar ninguna reacción si se están realizando
				
		switch((ConditionTypes)iCondition) {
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
			return lvlEnemies.CheckOtherClose(gameObject);
		case ConditionTypes.PlayerHardHurt:
			return lvlEnemies.playerHardHurt();
		case ConditionTypes.AlturaSuelo:
			// True only at Altura_InicialBaja, the one height the other conditions do not cover.
			return  animController.GetFly() == FlyPosition.Altura_InicialBaja;
		case ConditionTypes.AlturaBaja:
			return  animController.GetFly() == FlyPosition.Altura_Inicial ||
					animController.GetFly() == FlyPosition.Altura_Jugador;
		case ConditionTypes.AlturaPlus:
			return  animController.GetFly() == FlyPosition.Altura_InicialPlus ||
					animController.GetFly() == FlyPosition.Altura_JugadorPlus;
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
	
	
	
	protected override bool _IsCommand(string sCommand, bool useOnPressAndRelease=false)
	{
		//Verificar condiciones
		foreach(ConditionTypes cond in Enum.GetValues(typeof(ConditionTypes)))
			if(cond.ToString() == sCommand) return CheckCondition((int)cond);
		
		return false;
	}
	
	public override void StopMovement()
	{
	}
	
	
	public override void Start() {
		if( Application.loadedLevelName == "Loading")
			return;
		base.Start();
		// The height is set before the spawn effect and the AI loop, and the loop starts at once
		// with no spawn wait.
		animController.SetFly(alturaInicial);
		SpawnEffect();
		bInAction = false;
		StartIALoop();
	}
	
	protected override void StartDead () 
	{
		base.StartDead();
		trailoff();
		bInAction = true;
		CanControl = false;
		attackCollider.enabled = false;
		StartCoroutine(DropSoulsNDie());
		StopCoroutine("Action_HarAirHurt");
		StartCoroutine(Action_HardHurt());
	}
	protected override void HardHurt () 
	{ 
		// Both hard and launcher hits end in the empty MinorHurt, so damage never interrupts its
		// moves.
		MinorHurt();
	}
	
	protected override void MinorHurt () {}
	
	protected override void LauncherHurt ()
	{
		HardHurt();
	}
	
	public IEnumerator Action_HardHurt()
	{
		// Only a dead enemy becomes invulnerable and stops colliding; a living one is left
		// unchanged.
		if(enemyAttributes.IsDead) {
			SetInvulnerable(true);
			CollideWithEnemies = false;
			yield return null;
		}
	}
	
	public override IEnumerator OnDeath () 
	{
		// Waits deathEffectWait before the death effect, then removes the enemy afterEffectDeathIn
		// later.
		yield return new WaitForSeconds(deathEffectWait);
		UseDeathEffect();
		DestroyLight();
		CollideWithEnemies = false;
		tag = "Untagged";
		foreach(GameObject g in trailGob)
			if (g != null)
				g.SendMessage("DestroyThis");	
		yield return new WaitForSeconds(afterEffectDeathIn);
		lvlEnemies.RemoveEnemy(this.gameObject);
	}

	protected override IEnumerator DespawnCoro ()
	{
		SetInvulnerable(true);
		bInAction = true;
		CanControl = false;
		CollideWithEnemies = false;
		tag = "Untagged";
		// Despawning also removes the enemy from the boss record through enemyAttributes.
		enemyAttributes.RemoveBoss ();

		foreach(GameObject g in trailGob)
			if (g != null)
				g.SendMessage("DestroyThis",SendMessageOptions.DontRequireReceiver);
		UseDespawnEffect();
		DestroyLight();
		foreach(ParticleSystem p in despawnParticles)
			p.enableEmission = false;

		yield return new WaitForSeconds(afterEffectDeathIn);
		yield return new WaitForSeconds(despawnWait);
		// Returns only after both fixed waits and once fading and dissolving have ended.
		while(IsFading () || IsDissolving ()){
			yield return 0;
		}
	}

	private void DestroyLight () {
		StartCoroutine(DropLight());
	}

	/// <summary>
	/// Fades the light linearly to zero over one second. Starting at 2, after 0.25 seconds it is
	/// 1.5. The null checks stop the fade if the light is destroyed meanwhile.
	/// </summary>
	private IEnumerator DropLight() {
		if(selfLight != null) {
			float startTime = Time.time;
			float startIntensity = selfLight.intensity;
			while(Time.time < startTime + 1.0f && selfLight != null) {
				yield return 0.0f;
				if(selfLight != null) {
					// This update runs after the yield, so the last pass can have a ratio past 1.
					// Lerp clamps it, so the fade ends at exactly 0.
					selfLight.intensity = 
						Mathf.Lerp(startIntensity, 0.0f, (Time.time - startTime) / 1.0f);
				}
			}
		}
	}

	/// <summary>
	/// Sets the explosion condition directly, without the chase-state check in DoAction.
	/// </summary>
	private void ForceExplosion () {
		animController.SetConditionState("explosion",true);
	}
}
