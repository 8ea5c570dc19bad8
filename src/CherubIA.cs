/*
 * Drives a flying enemy that spawns, walks toward or away from the player, dashes, zig-zags and
 * swings or throws scythes. The AI loop asks CheckCondition, reached directly or through
 * _IsCommand by condition name, and then calls DoAction, which only fires animator conditions and
 * sets fSleepTime as the wait before the next choice. bInAction is the shared lock: hurt and death
 * set it, which makes both DoAction and CheckCondition refuse. The "inZigZag" animator flag ties
 * DoAction, NextZigZag, StopMovement and OnHit together during a chain of lateral dashes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CherubIA : IA
{
	/// <summary>
	/// Number of extra dashes in a zig-zag chain; NextZigZag counts down to -1, so 4 gives five
	/// dashes.
	/// </summary>
	public int zigZagJumps = 4;
	private string lastZigZag = string.Empty;
	private int currJumps;
	public CherubIA () {}

	//ACCIONES A REALIZAR POR LA IA
	enum ActionTypes {
		Idle,
		Acercarse,
		Alejarse,
		BackDash,
		Combo,
		Double,
		Throw,
		Rotar,
		RotarInv,
		StartZigZag,
		Charge,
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
		InZigZag,
	};

	public override bool DoAction(int iAction)
	{
		fSleepTime = 0.0f; //Resetear el tiempo de espera entre acciones
		// Actions are accepted only from idle or walk, or during a lateral dash while "inZigZag"
		// is still set. On refusal fSleepTime stays 0, so the next choice is not delayed.
		if( !(animController.isInState("Base Layer.idle") || animController.isInState("Base Layer.walk") ||
			((animController.isInState("Base Layer.lateraldash") || animController.isInState("Base Layer.lateraldashmirror"))
				&& animController.IsAnimCondition("inZigZag"))) || bInAction )
			return false; //Estoy en un estado en el que no se puede actuar

		//Que siempre mire hacia el player
		animController.SetMovementDirection(Movement.Towards);
		switch((ActionTypes)iAction) {
			case ActionTypes.Idle:
				StopMovement();
				return true;
			case ActionTypes.Combo:
				ActivateAnimCondition("combo");
				return true;
			case ActionTypes.Acercarse:
				animController.SetConditionState("walk",true);
				fSleepTime = 0.5f;
				return true;
			case ActionTypes.Alejarse:
				animController.SetConditionState("walk",true);
				// Overrides the Towards direction set above, so the walk heads away from the
				// player for one second.
				UpdateDirections(Movement.Against);
				SetDirection(Movement.Against);
				fSleepTime = 1.0f;
				return true;
			case ActionTypes.BackDash:
				ActivateAnimCondition("backdash");
				return true;
			case ActionTypes.Rotar:
				animController.SetConditionState("inZigZag",false);
				ActivateAnimCondition("lateraldash");
				return true;
			case ActionTypes.RotarInv:
				animController.SetConditionState("inZigZag",false);
				ActivateAnimCondition("lateraldashmirror");
				return true;
			case ActionTypes.Double:
				ActivateAnimCondition("doublescythe");
				return true;
			case ActionTypes.Throw:
				ActivateAnimCondition("throwscythe");
				return true;
			case ActionTypes.StartZigZag:
				// The chosen name is only used by NextZigZag to pick the opposite dash, so each
				// chain alternates sides from its first jump.
				lastZigZag = 
					UnityEngine.Random.Range(0,2) == 0 ? "lateraldash" : "lateraldashmirror";
				// A random pause of 0.5 to 2 seconds before the AI picks again, so the chain is
				// not cut short at once.
				fSleepTime = UnityEngine.Random.Range(0.5f,2.0f);
				currJumps = zigZagJumps;
				NextZigZag();
				return true;
			case ActionTypes.Charge:
				ActivateAnimCondition("charge");
				return true;
		}
		return false;
	}
	
	//Retorna cierto si se cumple la condición
	public override bool CheckCondition(int iCondition)
	{
		// Mid-hurt or dead enemies report every condition false, so no reaction is chosen.
		if( bInAction ) return false; //No iniciar ninguna reacción si se están realizando
				
		switch((ConditionTypes)iCondition){
		case ConditionTypes.Distancia0:
			// Each threshold is tested alone. With distances {2, 5, ...} and the player 3 away,
			// Distancia0 is false and Distancia1 is true.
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
		case ConditionTypes.InZigZag:
			return animController.IsAnimCondition("inZigZag");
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
		animController.SetConditionState("walk",false);
		animController.SetConditionState("inZigZag",false);
	}
	
	public override void Start() {
		// In the "Loading" level nothing is set up and the AI loop never starts.
		if( Application.loadedLevelName == "Loading")
			return;
		base.Start();
		SpawnEffect();
		bInAction = false;
		// The enemy cannot be hurt and does not collide with enemies until Aparece sees the spawn
		// animation finish.
		SetInvulnerable(true);
		CollideWithEnemies = false;
		StartCoroutine("Aparece");
	}

	public IEnumerator Aparece() {
		// Re-fires "spawn" every frame until the animator leaves idle. The second loop then waits
		// for its return to idle before the enemy becomes hittable and the AI loop starts.
		do {
			ActivateAnimCondition("spawn");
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
		
	protected override void StartDead () 
	{
		base.StartDead();
		trailoff();
		// Blocks all further actions and conditions while the death sequence and the hurt
		// coroutine run.
		bInAction = true;
		CanControl = false;
		StartCoroutine(DropSoulsNDie());
		StopCoroutine("Action_HardHurt");
		StartCoroutine(Action_HardHurt());
	}
	
	protected override void HardHurt () 
	{ 
		bInAction = true;
		// Speeds up gravity only while airborne, so a hit enemy falls sooner.
		if(!animController.IsGrounded)
			animController.SpeedUpGravity();

		// Random.Range with floats includes both ends, so counterChance 0.3 counters on about 30%
		// of hits, and 1 always counters.
		if(!IsDead() && UnityEngine.Random.Range(0.0f,1.0f) <= counterChance)
			ActivateAnimCondition("counter");
		
		StartCoroutine("Action_HardHurt");
	}

	protected override void MinorHurt ()
	{ 
		if(!IsDead() && UnityEngine.Random.Range(0.0f,1.0f) <= counterChance)
			ActivateAnimCondition("counter");
		// A minor hit does not set bInAction, so the AI can choose again right after it.
		ForceAnimCondition("minorhurt");
	}
	
	protected override void LauncherHurt ()
	{
		HardHurt();
	}

	public IEnumerator Action_HardHurt()
	{
		SetInvulnerable(true);
		CollideWithEnemies = false;
		ForceAnimCondition("hardhurt");
		// Waits until the animator is really in hardhurt, because the forced condition takes
		// effect on a later frame.
		do{ //Esperar a entrar al estado
			yield return 0;
		}while(!animController.isInState("Base Layer.hardhurt"));
		// On death the enemy stays invulnerable, and the death effect and OnDeath start after
		// deathEffectWait.
		if(enemyAttributes.IsDead) {
			yield return new WaitForSeconds(deathEffectWait);
			UseDeathEffect();
			StartCoroutine(OnDeath());	
		}//Salir de estado
		do{ //Esperar a salir estado
			yield return 0;
		}while(animController.isInState("Base Layer.hardhurt"));
		// Only a survivor gets its control and collisions back, once the hurt animation ends.
		if(!enemyAttributes.IsDead)
		{
			bInAction = false;
			SetInvulnerable(false);
			CollideWithEnemies = true;
		}
	}

	public override IEnumerator OnDeath () 
	{
		yield return 0;
		CollideWithEnemies = false;
		// Clearing the tag leaves the body out of tag-based lookups while it waits to be removed.
		tag = "Untagged";
		foreach(GameObject g in trailGob)
			if (g != null)
				g.SendMessage("DestroyThis");	
		yield return new WaitForSeconds(afterEffectDeathIn);
		lvlEnemies.RemoveEnemy(this.gameObject);
	}

	protected override void OnHit () {
		base.OnHit();
		// Clearing the flag ends a zig-zag chain, and DoAction then stops accepting actions from
		// lateral-dash states.
		animController.SetConditionState("inZigZag",false);
	}

	private void NextZigZag () {
		// Each call fires one dash opposite to the last. With currJumps 1 it dashes and leaves 0,
		// then dashes once more, and at -1 it only clears the flag.
		if(currJumps >= 0) {
			animController.SetConditionState("inZigZag",true);
			string zigZag = (lastZigZag == "lateraldash")? "lateraldashmirror" : "lateraldash";
			lastZigZag = zigZag;
			ActivateAnimCondition(zigZag);
		} else {
			animController.SetConditionState("inZigZag",false);
		}
		currJumps--;
	}
}
