/*
 * Runs one form of a two-form boss on top of the IA base class. DoAction and CheckCondition turn
 * integer indexes into animator triggers and into distance, health or player checks, and both
 * refuse while bInAction is set. Two instances point at each other through otherForm.
 * ForceCharacter shows, and makes hittable, only the form whose activeAgainst matches the current
 * hero, and hides and shields the other. Damage runs through CheckDeath and Action_HardHurt: death
 * completes only once both forms are dead, while a lone dead form enters regen mode. RegenMode can
 * then restore it to 25% health, and OnDeath finishes with the mission switch, cutscene and
 * cleanup.
 */
using System.Collections;
using UnityEngine;

/**
 * MalachiIA.cs
 * Inteligencia artificial del enemigo, disparador de la ejecución de acciones y control del patrón de peleas.
 */
public class MalachiIA : IA
{
	/* ----------------------------------
	 * Tipos de acción
	 * ----------------------------------*/
	//Añadir en los 'valores' de 'acciones' en el editor
	private enum ActionTypes
	{
		/// <summary>
		/// Values arrive as plain ints cast to this enum, so reordering entries changes which
		/// action an index runs: 0 is Idle, 9 is JumpPunch, 12 is Howling2.
		/// </summary>
		Idle,
		SaltoLateral,
		SaltoLateralInv,
		JumpBack,
		OneTwo,
		Rage,
		Stomp,
		Column,
		Howling,
		JumpPunch,
		TripleJumpPunch,
		Dash,
		Howling2,
	};
	
	
	/* ----------------------------------
	 * Tipos de condición
	 * ----------------------------------*/
	//Añadir en los 'valores' de 'condiciones' en el editor
	private enum ConditionTypes
	{
		/// <summary>
		/// Cast from ints in CheckCondition and matched by name in _IsCommand, so both the order
		/// and the spelling of these entries matter: 4 is Vida30Percent, 7 is PlayerHardHurt.
		/// </summary>
		Distancia0,
		Distancia1,
		Distancia2,
		Distancia3,
		Vida30Percent,
		Vida50Percent,
		Vida75Percent,
		PlayerHardHurt,
	};
	
	
	/* ----------------------------------
	 * Atributos públicos
	 * ----------------------------------*/
	
	public MalachiIA otherForm;//Referencia a la otra forma de este mismo enemigo
	/// <summary>
	/// Compared with pData.usingBearer to decide whether this form is the visible, fightable one.
	/// </summary>
	public PlayerNames activeAgainst;//Contra quien de los dos protas aparece el enemigo
	/// <summary>
	/// Indexed by tpPos in ForceCharacter; any tpPos above -1 must be a valid index into this
	/// array.
	/// </summary>
	public Transform[] onTransformationPos;//Posiciones a las que se mueve en cada cambio de forma, para dejar pelea entre medias
	
	public InteractArea deathCut;//Al morir
	public InteractArea resurrectionCut;//Al aflorar el Phoenix Down
	
	public GameObject regenEffect;//Fuego de la transición, que se ve desde los dos personajes
	public GameObject prefabRaysFixedPos;//Prefab del rayo que cae en posición fija
	public Transform[] positionsRaysFixedPosA;//Conjunto de posiciones para efecto electrico con rayos
	public Transform[] positionsRaysFixedPosB;//Conjunto de posiciones para efecto electrico con rayos
	public ParticleSystem[] particles;//Efecto attractor

	public int rageHits = 5;//Numero de raspazos
	public float regenModeDuration = 15f;//Duracion del ataque de regeneración
	
	/// <summary>
	/// Added to the world position without rotation, so the effect always sits 4 units above the
	/// enemy, whichever way it faces.
	/// </summary>
	public Vector3 regenEffectOffset = new Vector3(0,4,0.7f);//Desplazamiento del efecto de regeneración
	
	/// <summary>
	/// Assigned from a Vector3; only x and y are kept and used as the min and max wait before each
	/// ray, here 0 to 0.5 seconds.
	/// </summary>
	public Vector2 raysFallTime = new Vector3(0,0.5f);//Rango de espera antes de que caiga cada rayo
	
	
	
	
	/* ----------------------------------
	 * Atributos privados
	 * ----------------------------------*/
	private bool inRegenMode;
	private GameObject currRegenEffect;
	
	//Indica la posición en la que cambie para hacerle aparecer cerca tras el cambio (-1 es que no)
	public int tpPos = -1;
	
	////////////////////////////////////////////////
	// Gestión del comportamiento de la seleccion //
	////////////////////////////////////////////////
	
	//Ejecuta la acción a la que toque
	public override bool DoAction(int iAction)
	{
		//Para evitar conflictos en las comprobaciones que hacen los comandos de spawner
		fSleepTime = 0;
		
		//Antes de poder ejecutar la siguiente acción tiene que terminar la que ya esté haciéndose
		if (!animController.isInState("Base Layer.idle") || bInAction)
			return false;
		
		// Set before every action, including those that end up rejected by the switch below.
		animController.SetMovementDirection(Movement.Towards);
		
		// An index outside the enum matches no case and falls through to return false.
		switch ((ActionTypes) iAction)
		{
		case ActionTypes.Idle:
			StopMovement();
			fDirection = 0.0f;
			return true;
		
		case ActionTypes.SaltoLateral:
			ActivateAnimCondition("lateralwalk");
			return true;
		
		case ActionTypes.SaltoLateralInv:
			ActivateAnimCondition("lateralwalkmirror");
			return true;
		
		case ActionTypes.OneTwo:
			// Stored as an integer counter rather than a trigger; the OneTwo method counts it down
			// by one per call.
			animController.SetIntState("onetwo", 1);
			return true;
		
		case ActionTypes.Rage:
			ActivateAnimCondition("rage");
			return true;
		
		case ActionTypes.JumpBack:
			ActivateAnimCondition("jumpback");
			return true;
		
		case ActionTypes.Stomp:
			ActivateAnimCondition("stomp");
			return true;
	
		case ActionTypes.Column:
			ActivateAnimCondition("column");
			return true;
		
		case ActionTypes.Howling:
			ActivateAnimCondition("howling");
			return true;
		
		case ActionTypes.JumpPunch:
			animController.SetIntState("jumppunch", 1);
			return true;
		
		case ActionTypes.TripleJumpPunch:
			// Starts the counter at 3 so that three JumpPunch decrements bring it back to 0.
			animController.SetIntState("jumppunch", 3);
			return true;
		
		case ActionTypes.Dash:
			ActivateAnimCondition("dash");
			return true;
		case ActionTypes.Howling2:
			ActivateAnimCondition("howling2");
			return true;
		}
		
		return false;
	}
	
	/*
	 * Comprueba que se cumpla la condición/condiciones dada(s) para tomar una
	 * decisión cuando toque.
	 */
	public override bool CheckCondition(int iCondition)
	{
		// A hidden form has bInAction set by ForceCharacter, so every condition reads false for
		// it.
		if (bInAction)
			return false;
		
		switch ((ConditionTypes) iCondition)
		{
		case ConditionTypes.Distancia0:
			// Strict comparison: with distances[0] at 3, a player 2.5 away passes and one exactly
			// 3 away does not.
			return Distance2Player() < distances[0];
		
		case ConditionTypes.Distancia1:
			return Distance2Player() < distances[1];
		
		case ConditionTypes.Distancia2:
			return Distance2Player() < distances[2];
		
		case ConditionTypes.Distancia3:
			return Distance2Player() < distances[3];
		
		case ConditionTypes.Vida30Percent:
			// The health thresholds are independent, so at 0.25 health Vida30Percent,
			// Vida50Percent and Vida75Percent are all true.
			return enemyAttributes.Clamped01Health < 0.3f;
	
		case ConditionTypes.Vida50Percent:
			return enemyAttributes.Clamped01Health < 0.5f;
	
		case ConditionTypes.Vida75Percent:
			return enemyAttributes.Clamped01Health < 0.75f;
	
		case ConditionTypes.PlayerHardHurt:
			return lvlEnemies.playerHardHurt();
		}
		
		return false;
	}
	
	
	/*
	 * Sobreescribimos el método porque necesitamos comprobar
	 * si su otra forma también ha muerto.
	 */
	protected override void ApplyDamage2(DamageInfo stDamageInfo)
	{
		base.ApplyDamage2(stDamageInfo);
		// Runs after every damage application; CheckDeath itself only acts once this form reports
		// dead.
		StartCoroutine(CheckDeath());
	}
	
	
	
	IEnumerator CheckDeath()
	{
		if (enemyAttributes.IsDead)
		{
			// Death completes only when there is no other form or it is dead too, so the last form
			// to fall drops rewards for both.
			if (otherForm == null || otherForm.IsDead())
			{
				yield return new WaitForSeconds(deathEffectWait);
				UseDeathEffect();
				
				//Dropea almas desde la otra forma si la hay
				if (otherForm != null)
				{
					otherForm.enemyAttributes.suicided = true;
					
					// Started on this object's coroutine runner, so it stops if this GameObject is
					// disabled or destroyed.
					StartCoroutine(otherForm.DropSoulsNDie());
				}
				
				StartCoroutine(DropSoulsNDie());
			}
		}
	}
	
	
	//Así sólo admite en el spawner comandos especiales, no comp. nombre-comando
	protected override bool _IsCommand(string sCommand, bool useOnPressAndRelease)
	{
		// Only exact condition names are accepted: "Vida50Percent" runs CheckCondition(5), while
		// action names or any other string return false.
		foreach (ConditionTypes iCond in System.Enum.GetValues(typeof(ConditionTypes)))
		{
			if (iCond.ToString() == sCommand)
				return CheckCondition((int) iCond);
		}
		
		return false;
	}
	
	
	public override void StopMovement()
	{
		//No tiene movimientos movidos por la IA. Por hacer override de 'StopMovement' y no hacer nada.
	}
	
	public override void Start()
	{	
		// Returns before base.Start, so on that level none of the setup below runs.
		if(Application.loadedLevelName == "Loading")
			return;

		base.Start(); //	<== Imprescindible la primera !!!

		//Sobreescribe la llamada. En principio no empieza hasta que el jugador no se acerca
		bInAction = false;
		
		//Efecto de la aparición
		SpawnEffect();
		
		//Lo añade al nivel
		LevelEnemies.GetLevelEnemies().AddEnemy(gameObject, null);
		
		// Each form runs this in its own Start and decides for itself whether to appear, based on
		// the hero currently in use.
		if (otherForm != null)
		{
			//Activa la forma que corresponde al PJ que se está usando en este momento
			if (pData.usingBearer)
				ForceBearer();
			else
				ForceErgo();
		}
		else
		{
			// A single-form boss skips ForceCharacter and gets the same setup as its matching
			// branch.
			enemyAttributes.canBeLocked = true;
			enemyAttributes.temporalInvulnerability = false;
			InstantFadeIn();
			Tangible();
			ReloadBar();
			bInAction = false;
		}
		
		//Tiene que estar despierto antes de empezar a dar guerra !!
		StartIALoop();
	}
	
	 /// <summary>
	 /// Re-sends the spawn trigger every frame until the animator leaves idle, then waits for it to
	 /// return to idle before starting the IA loop.
	 /// </summary>
	 public IEnumerator Aparece()
	 {
		 do
		 {
			ActivateAnimCondition("spawn");
			yield return 0;
		 } while(animController.isInState("Base Layer.idle"));
		
		 do
		 {
			yield return 0;
		 } while(!animController.isInState("Base Layer.idle"));
		
		yield return null;
		
		//Tiene que estar despierto antes de empezar a dar guerra !!
		StartIALoop();
	}
	
	
	/*
	 * Inicia la animación de muerte.
	 */
	protected override void StartDead()
	{		
		// Death first plays the hurt reaction; the base death is deferred to RealDead, which is
		// called from OnDeath.
		HardHurt();
	}
	
	private void RealDead()
	{
		// Called from OnDeath after its one-frame yield; it then locks out control and starts a
		// slow fade.
		base.StartDead();
		
		trailoff();
		
		//Acaba la acción pendiente para que no haya conflictos en el estado de animación
		bInAction = true;
		
		//Nos aseguramos que no se puede controlar más nada de él
		CanControl = false;
		
		//Se desvanece con cierta lentitud y por tanto llamo al método normal (no InstantFadeOut)
		Fade(-2.5f);
	}
	
	/*
	 * Sobreescrito método heredado.
	 * En modo regeneración no reacciona al golpe.
	 */
	
	protected override void HardHurt()
	{
		// While regenerating, heavy hits produce no reaction at all.
		if(!inRegenMode)
		{
			animController.SetIntState("jumppunch",0);
			animController.SetIntState("onetwo",0);
			ZasEnTodaLaBoca();
			
			// The counters are cleared here and again inside ZasEnTodaLaBoca before the hurt
			// coroutine starts.
			StartCoroutine(Action_HardHurt());
		}
	}
	
	protected override void MinorHurt()
	{
		if(!inRegenMode)
		{
			AcumulaOnHit();
		}
	}
	
	protected override void LauncherHurt()
	{
		HardHurt();
	}
	
	public IEnumerator Action_HardHurt()
	{
		ForceAnimCondition("hardhurt");
		
		do
		{
			// Waits each frame until the animator actually enters hardhurt before checking for
			// death.
			yield return 0;
		} while(!animController.isInState("Base Layer.hardhurt"));
		
		if(enemyAttributes.IsDead)
		{
			if(otherForm == null || otherForm.IsDead())
			{
				yield return new WaitForSeconds(deathEffectWait);
				
				//Efecto de partículas Nameless1
				UseDeathEffect();
				
				//Dropea items para que los recojan
				if(otherForm != null)
				{
					otherForm.isDroppingSouls = true;
				}
				
				StartCoroutine(DropSoulsNDie());
			}
			
			// Any dead form enters regen mode, even after the completed-death branch above has
			// run; the flag stops this from being set twice.
			if(!inRegenMode)
			{
				inRegenMode = true;
				
				//Fija la posición en el idle
				animController.SetConditionState("regenmode", true);
			}
		}
		
		do
		{
			// Ends only once the animator has left hardhurt, so the coroutine covers the whole
			// reaction.
			yield return 0;
		} while(animController.isInState("Base Layer.hardhurt"));
	}
	
	
	/*
	 * Entra en el modo de regeneración, clonado, que sanará al entrar en él.
	 */
	private void StartRegenMode()
	{
		// Started by name, which lets Unity stop it by the same name; without a second form there
		// is nothing to regenerate from.
		if(otherForm != null)
			StartCoroutine("RegenMode");
	}
	
	/*
	 * Llama al evento de cuando acaba la cutscene de clonado, depende de 'regenModeDuration'.
	 */
	private IEnumerator RegenMode()
	{
		//Un poco antes de salir, hay que hacerlo al mismo tiempo que salen en el 'Resurrect'
		yield return new WaitForSeconds(regenModeDuration - 0.5f);
		
		// If the other form is already dead by now, nothing is restored and inRegenMode stays set.
		if (!otherForm.IsDead())
		{			
			//Empieza la animación de activar la otra forma de Nameless 1
			resurrectionCut.ActivateCutscene();
			
			//Hay que parar la IA de la forma que está viva
			otherForm.CanControl = false;
			
			//Si esta forma no es la activa, la muestra y oculta la otra
			if(!((pData.usingBearer && activeAgainst == PlayerNames.Bearer)
			|| (!pData.usingBearer && activeAgainst == PlayerNames.Ergo)))
			{
				// Reached only when this form is not the one for the current hero: it is shown and
				// the other is hidden instantly for the cutscene.
				Fade(100, true, false, true);
				otherForm.InstantFadeOut();
			}
			
			yield return new WaitForSeconds(0.2f);
			
			//Tengo que parar de castigarle para que no se me desconecte la IA al fade-in
			animController.SetConditionState("regenmode", false);
			
			//While de espera
			do
			{
				// Polls each frame until the resurrection cutscene stops reporting use.
				yield return 0;
			} while(resurrectionCut.UsingItem);
			
			//Regenera solo a un 25%
			enemyAttributes.Health = enemyAttributes.FullHealth * 0.25f;
			enemyAttributes.PhoenixDown();
			
			//Reliberar
			otherForm.CanControl = true;
			
			inRegenMode = false;
		}
	}
	
	/*
	 * Pone invisible a la forma que no está en uso. Las coroutines siguen vivas hasta que aparece la otra forma.
	 */
	public void HideIfNotActive()
	{
		// Same active-form test as in RegenMode; a form without a partner is always faded in.
		if(otherForm != null
		&& !((pData.usingBearer && activeAgainst == PlayerNames.Bearer)
		|| (!pData.usingBearer && activeAgainst == PlayerNames.Ergo)))
		{
			//No es la forma activa: la oculta
			Fade(-100, true, false, true);
		}
		else
		{
			InstantFadeIn();
		}
	}
	
	
	/*
	 * Método ejecutado al final de la muerte.
	 */
	public override IEnumerator OnDeath()
	{
		//Segun el enemigo completa un mision
		if(!pData.IsDlc)
			pData.Switchs.Active(E_PSwitchs.NAMELESS_DEFEATED);
		
		//Activa el cuento de la muerte
		if(deathCut!=null)
			deathCut.ActivateCutscene();
			
		// Called here and again after afterEffectDeathIn, on both forms, because the death
		// animation cuts the effect short.
		DestroyRegenEffect();
		
		//La otra forma tambien lo destruye
		if(otherForm!=null)
			otherForm.DestroyRegenEffect();

		if (particles!=null){
			foreach (ParticleSystem p in particles) {
				// Only emission is turned off, so particles already emitted finish their lifetime.
				p.enableEmission = false;
			}
		}
			
		//Acaba la acción pendiente para que no haya conflictos en el estado de animación
		bInAction = true;
		
		// One frame passes with bInAction set before RealDead runs the base death.
		yield return 0;
		
		//Ocurre el evento de muerte en 'AmonEnemyAI'
		RealDead();
		
		//No debe hacer trigger sobre el player, para no joderse ni molestar al player
		Intangible();
		
		//No puede estar targeteao
		tag = "Untagged";
		
		// DontRequireReceiver lets trail objects without a DestroyThis handler be skipped without
		// an error.
		for (int i = 0; i < trailGob.Length; i++)
			if (trailGob[i] != null)
				trailGob[i].SendMessage("DestroyThis", SendMessageOptions.DontRequireReceiver);
		
		yield return new WaitForSeconds(afterEffectDeathIn);
		
		//Pq con la animación de morir se corta el efecto antes
		DestroyRegenEffect();
		if(otherForm!=null)
			otherForm.DestroyRegenEffect();
		
		// The last step, after the post-death wait, so the enemy still counts as present in the
		// level until then.
		lvlEnemies.RemoveEnemy(gameObject);
		
	}
	
	
	protected override void OnHit()
	{
		base.OnHit();
		
		// Cleared after the base hit handling on every hit.
		tpPlace = TeleportPlace.None;
	}
	
	protected override void OnHitEffects(DamageInfo dmInfo)
	{
		//Rimlight
		Rim(10);
	}
	
	
	/*
	 * @IAEvent
	 * Comprueba las chances para pasar a un ataque a cuerpo desnudo.
	 */
	private void CheckCounter()
	{
		//No si esta en regenMode
		if(!inRegenMode)
		{
			// Random.Range(0f,1f) gives a value from 0 to 1, so a counterChance of 0.3 counters
			// roughly 30% of the time; a chance of 0 never counters.
			if(counterChance > Random.Range(0f,1f))
			{
				ActivateAnimCondition("counter");
			}
		}
	}
	
	/*
	 * Ocurre a ritmo de IA. Pone una flag dependiendo de si el protagonista esta aturdido o no.
	 */
	private void CheckPlayerInDizzy()
	{
		// Looks up PlayerAttributes on each call and copies the dizzy state into an animator
		// condition.
		animController.SetConditionState("playerInDizzy", lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().InDizzy());
	}
	
	/*
	 * Sobreescrito.
	 * Quita la defensa y se aplica un daño forzado para morir.
	 */
	public override void EnvironmentDeath()
	{
		//Si no pierdo la defensa va a seguir defendido
		SetInvulnerable(false);
		
		// Damage is sent to this GameObject after invulnerability is dropped; bApplyAlways and the
		// TRUE type are set so the blow still lands.
		DamageInfo dmInfo = new DamageInfo(100, AttackType.HARD);
		dmInfo.bApplyAlways = true;
		dmInfo.damageType = DamageType.TRUE;
		
		SendMessage("ApplyDamage", dmInfo);
	}
	
	private void ZasEnTodaLaBoca()
	{
		ActivateAnimCondition("three");
		// Zeroing both counters ends any JumpPunch or OneTwo chain in progress.
		animController.SetIntState("jumppunch",0);
		animController.SetIntState("onetwo",0);
	}
	
	private void JumpPunch()
	{
		// Counts down the value set by DoAction or Rage: from 3, three calls reach 0.
		animController.SetIntState("jumppunch",animController.GetInt("jumppunch") - 1);
	}
	
	private void OneTwo()
	{
		animController.SetIntState("onetwo",animController.GetInt("onetwo") - 1);
	}
	
	private void Rage()
	{
		// Reuses the onetwo counter, so Rage produces rageHits decrements of OneTwo, 5 by default.
		animController.SetIntState("onetwo",rageHits);
	}
	
	/*
	 * Forzado externo
	 */
	public void ForceBearer()
	{
		ForceCharacter( PlayerNames.Bearer );
	}
	
	/*
	 * Forzado externo
	 */
	public void ForceErgo()
	{
		ForceCharacter( PlayerNames.Ergo );
	}
	
	private void ForceCharacter( PlayerNames forcedPlayer )
	{
		// The form that matches the hero is moved to its tpPos spot, made lockable, vulnerable,
		// visible and tangible, and unlocked for actions.
		if(activeAgainst == forcedPlayer)
		{
			//Lo posiciona adecuadamente
			if(tpPos>-1)
			{
				transform.position = onTransformationPos[tpPos].position;
				transform.rotation = onTransformationPos[tpPos].rotation;
			}
			
			// Fetched here because this can run when the field is still empty.
			if ( enemyAttributes == null )
				enemyAttributes = GetComponent<EnemyAttributes>();
			enemyAttributes.canBeLocked = true;
			// Cleared before Tangible is called, because the Tangible override refuses while this
			// flag is set.
			enemyAttributes.temporalInvulnerability = false;
			InstantFadeIn();
			Tangible();
			ReloadBar();
			bInAction = false;
		}
		else
		{
			enemyAttributes.canBeLocked = false;

			// Dropped from targeting before becoming invisible so the hero does not keep a lock on
			// a hidden form.
			if(IsTargeted())
				lvlEnemies.Untarget(transform);
			
			enemyAttributes.temporalInvulnerability = true;
			InstantFadeOut();
			Intangible();
			// Blocks DoAction and CheckCondition for the hidden form.
			bInAction = true;
			
			//Evitamos que intente hacer lo que sea antes de morirse
			ZasEnTodaLaBoca();
			// A regenerating form keeps its current pose instead of being forced to idle.
			if(!inRegenMode)
				animController.TransformationForceState("idle");
		}
	}
	

	//sobreescrito incluyendo la comprobacion de invulnerabilidad temporal
	public override bool IsInvulnerable()
	{
		// Either flag is enough: the base invulnerability or the shield set on the hidden form.
		return enemyAttributes.bIsInvulnerable || enemyAttributes.temporalInvulnerability;
	}
	
	//Sobreescrito para que no le vuelva a poner tangible
	public override void Tangible()
	{
		// Keeps a hidden form intangible even when a shared code path asks it to become tangible.
		if(!enemyAttributes.temporalInvulnerability)
			base.Tangible();
	}
	
	public override void Intangible()
	{
		base.Intangible();
	}
	
	/*
	 * Forzado externo
	 */
	public void ReloadBar()
	{
		enemyAttributes.UpdateBarValue();
	}
	
	public void RegenEffect()
	{
		if(otherForm != null && !otherForm.IsDead())
		{
			// Spawned only while the partner form lives; a second call overwrites the reference to
			// any effect still alive.
			currRegenEffect = animController.SpawnEffect(regenEffect, transform.position + regenEffectOffset, transform.rotation, null, false).gameObject;
		}
	}
	
	public void DestroyRegenEffect()
	{
		if(currRegenEffect != null)
			Destroy(currRegenEffect);
	}
	
	/*
	 * Sobreescrito de AmonEnemyAI
	 * En caso de estar en regeneración, activa la partícula de parry del placaje, si no pues no. 
	 */
	protected override bool ShowParryParticle()
	{
		// The parry particle shows only while regenerating.
		return inRegenMode;
	}
	
	private void AtaqueElectricoFijo()
	{
		// The integer overload excludes its maximum, so bando is 0 or 1 and picks set A or set B
		// with equal odds.
		int bando = Random.Range(0,2);

		if(bando==0)
		{
			foreach (Transform t in positionsRaysFixedPosA)
			{
				StartCoroutine(RayAt(t,Random.Range(raysFallTime.x,raysFallTime.y)));
			}
		}
		else
		{
			foreach (Transform t in positionsRaysFixedPosB)
			{
				StartCoroutine(RayAt(t,Random.Range(raysFallTime.x,raysFallTime.y)));
			}
		}
	}
		
	private IEnumerator RayAt(Transform pos, float waitTime)
	{
		// Each ray waits its own random delay, so the rays in a set land staggered rather than all
		// at once.
		yield return new WaitForSeconds(waitTime);
		Instantiate(prefabRaysFixedPos,pos.position,pos.rotation);
	}
	
}
