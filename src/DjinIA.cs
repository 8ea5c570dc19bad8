/*
 * Drives a melee enemy through the same condition/action interface. CheckCondition answers tests
 * on distance, health, height, ground contact, distance from its rest zone, the player's state and
 * how many minions exist. DoAction maps a chosen id to animator conditions for moving, attacking
 * or teleporting. Approach, retreat and circling toggle the mutually exclusive avanza and
 * movlateral conditions, which StopMovement clears, and bInAction blocks both methods during a
 * heavy hurt and after death. Summoning instantiates summonPrefab at offsets around the enemy and
 * registers each minion with its wave and with lvlEnemies, through which MaxSummoned counts them.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Controla las acciones de la IA del Djin.
/// </summary>
public class DjinIA : IA
{
    /// <summary>
    /// Define los posibles gestos del djin.
    /// </summary>
    enum ActionTypes
    {
        /// <summary>
        /// Ids follow member order, so Guardia is 0, Rotar is 4 and TeleportRandomNotNear is 12;
        /// reordering changes which id does what.
        /// </summary>
        Guardia,
        Acercarse,
        Alejarse,
        Combo1,
        Rotar,
        Magic,
        ApareceAtaque,
		GuidedAttack,
        JumpBack,
        TeleportRandom,
        TeleportNearest,
        TeleportFarest,
		TeleportRandomNotNear
    }

    /// <summary>
    /// Define los posibles condiciones del djin.
    /// </summary>
    enum ConditionTypes
    {
        /// <summary>
        /// Ids follow member order (Grounded is 9, MaxSummoned is 17), and _IsCommand matches
        /// members by exact name.
        /// </summary>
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
        FarFromStart,
        StickyOnPlayer,
		PlayerAlteredState,
		MaxSummoned
    }

    public GameObject summonPrefab;
    /// <summary>
    /// Compared with the live count of the summon's AI type; reaching it makes MaxSummoned true.
    /// </summary>
    public int maxSummoned = 4;

    /// <summary>
    /// Realiza una acción específica.
    /// </summary>
    /// <param name="iAction">Identificador de acción.</param>
    public override bool DoAction(int iAction)
    {

		// Reset on every call; the movement cases below raise it to 1.
		fSleepTime = 0.0f;
		// The walk and strafe states are accepted as well as idle, so a moving enemy can switch to
		// another movement or start an attack.
		if (
			(!animController.isInState("Base Layer.idle")
			&& !animController.isInState("Base Layer.avanza")
			&& !animController.isInState("Base Layer.movlateral"))
			|| bInAction)  // Comprobamos que este parado y que no este actuando.
			return false;

        // Towards is set for every action; Alejarse is the only case that overrides it.
        animController.SetMovementDirection(Movement.Towards);

        // Realizamos la acción según la IA.
        switch (iAction)
        {
            // Guardia clears both movement conditions through StopMovement.
            case (int)ActionTypes.Guardia: // Guardia
                StopMovement();
                fDirection = 0;
                return true;
            case (int)ActionTypes.Combo1: //golpe
                ActivateAnimCondition("attack1");
                return true;
            // avanza and movlateral are kept exclusive: each movement case clears one before
            // setting the other.
            case (int)ActionTypes.Acercarse: // Acercarse
                //Si estamos acercándonos dejamos de movernos lateralmente

                animController.SetConditionState("movlateral", false);
                animController.SetConditionState("avanza", true);
                
                // Movement actions set fSleepTime to 1 instead of the 0 written at entry.
                fSleepTime = 1.0f;
                
                return true;
            case (int)ActionTypes.Alejarse: // Alejarse
                //Si estamos alejándonos dejamos de movernos lateralmente

                animController.SetConditionState("movlateral", false);
                animController.SetConditionState("avanza", true);
                // Retreat reuses the forward animation with both the stored and the current
                // direction reversed to Against.
                UpdateDirections(Movement.Against);
                SetDirection(Movement.Against);
                fSleepTime = 1.0f;

                return true;
            // Circling plays movlateral while the direction stays Towards.
            case (int)ActionTypes.Rotar: // Rotar en torno al enemigo
                //Si estamos rotando dejamos de movernos de frente

                animController.SetConditionState("avanza", false);
                animController.SetConditionState("movlateral", true);
                
                //La dirección es lateral porque siempre vamos moviéndonos
                //entre la dirección frente-espalda y derecha-izquierda
                fSleepTime = 1.0f;
                
                return true;
            case (int)ActionTypes.Magic: // magic
                ActivateAnimCondition("magic");
                return true;
            case (int)ActionTypes.ApareceAtaque: // apareceataque
                ActivateAnimCondition("apareceataque");
                return true;
            case (int)ActionTypes.GuidedAttack: // guidedattack
                ActivateAnimCondition("guidedattack");
                return true;
            case (int)ActionTypes.JumpBack: // JumpBack
                ActivateAnimCondition("jumpback");
                return true;
            case (int)ActionTypes.TeleportRandom: // teleportRandom
                tpPlace = TeleportPlace.RandomPoint;
                ActivateAnimCondition("teleport");
                return true;
            case (int)ActionTypes.TeleportNearest: // teleportNearest
                tpPlace = TeleportPlace.NearestPoint;
                ActivateAnimCondition("teleport");
                return true;
            case (int)ActionTypes.TeleportFarest: // teleportFarest
                tpPlace = TeleportPlace.FarestPoint;
                ActivateAnimCondition("teleport");
                return true;
            case (int)ActionTypes.TeleportRandomNotNear: // teleportRandomNotNear
                tpPlace = TeleportPlace.Special;
                ActivateAnimCondition("teleport");
                return true;
        }

        return false;
    }

    /// <summary>
    /// Comprueba si se realiza una condición específica.
    /// </summary>
    /// <param name="iCondition">Identificador de condición.</param>
    public override bool CheckCondition(int iCondition)
    {
        // While bInAction is set, every condition is false.
        if (bInAction)
            return false;
        // Evaluamos la condición según la IA.
        switch (iCondition)
        {
            case (int)ConditionTypes.Distancia0: // Longitud 0
                // Indices 0 to 3 of distances are read, each tested strictly below its threshold.
                return Distance2Player() < distances[0];
            case (int)ConditionTypes.Distancia1: // Longitud 1
                return Distance2Player() < distances[1];
            case (int)ConditionTypes.Distancia2: // Longitud 2
                return Distance2Player() < distances[2];
            case (int)ConditionTypes.Distancia3: // Longitud 3
                return Distance2Player() < distances[3];
            case (int)ConditionTypes.PocaVida: // Vida del Enemigo
                // The threshold is half health: 0.49 passes, 0.5 does not.
                return enemyAttributes.Clamped01Health < 0.5f;
            case (int)ConditionTypes.EnemyClose: // Existe o no un enemigo demasiado cerca.
                return lvlEnemies.CheckOtherClose(this.gameObject);
            case (int)ConditionTypes.PlayerHardHurt: // Si el player esta atacado, tambien se actuara
                return lvlEnemies.playerHardHurt();
            case (int)ConditionTypes.AlturaBaja: // Si el personaje esta a la altura inferior o del player
                return animController.GetFly() == FlyPosition.Altura_Inicial || animController.GetFly() == FlyPosition.Altura_Jugador;
            case (int)ConditionTypes.AlturaPlus: // Si el personaje esta a la altura inferior Plus o del player Plus
                return animController.GetFly() == FlyPosition.Altura_InicialPlus || animController.GetFly() == FlyPosition.Altura_JugadorPlus;
            case (int)ConditionTypes.Grounded: // Si el personaje esta en el suelo.
                // Reads the CharacterController's grounded flag, not the animator's.
                return charCtrl.isGrounded;
            case (int)ConditionTypes.EnemyInDist0: // Enemigo en la distancia especificada
                return EnemyInDistance(distances[0]);
            case (int)ConditionTypes.EnemyInDist1: // Enemigo en la distancia especificada
                return EnemyInDistance(distances[1]);
            case (int)ConditionTypes.EnemyInDist2: // Enemigo en la distancia especificada
                return EnemyInDistance(distances[2]);
            case (int)ConditionTypes.EnemyInDist3: // Enemigo en la distancia especificada
                return EnemyInDistance(distances[3]);
            case (int)ConditionTypes.FarFromStart: // Si esta más lejos que la zona de aparición
                // No rest zone means false; otherwise true beyond farFromStartDistance, e.g. 12
                // units away with a distance of 10.
                return enemyAttributes.GetRestZone() != null &&
                    Vector3.Distance(enemyAttributes.GetRestZone().transform.position, transform.position) > farFromStartDistance;
            case (int)ConditionTypes.StickyOnPlayer: // Si hay un objeto sticky en el jugador
                return lvlEnemies.GetSticky() != null;
			case (int)ConditionTypes.PlayerAlteredState: // Si el jugador está en un estado alterado
            	// Requires the player object to carry PlayerAttributes.
            	return lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes> ().InAlteredState ();
			case (int)ConditionTypes.MaxSummoned:
				// Counts enemies by the summon prefab's runtime IA type; with maxSummoned 4, four
				// counted enemies make this true.
				return lvlEnemies.CountEnemies (summonPrefab.GetComponent<IA>().GetType()) >= maxSummoned;
        }
        
        return false;
    }

    /// <summary>
    /// Detenemos el movimiento de la IA.
    /// </summary>
    public override void StopMovement()
    {
        animController.SetConditionState("avanza", false);
        animController.SetConditionState("movlateral", false);
    }

    
    /// <summary>
    /// Comprueba si la accion es un comando válido para el personaje al ser evaluado y lo ejecuta
    /// (Este método sobreescribe su homónimo de la superclase IA)
    /// </summary>
    /// <param name="sCommand"></param>
    /// <param name="useOnPressAndRelease"></param>
    /// <returns></returns>
    protected override bool _IsCommand(string sCommand, bool useOnPressAndRelease) 
    {
        // Only ConditionTypes names are commands; an exact, case-sensitive match such as
        // "MaxSummoned" runs CheckCondition(17), and anything else returns false.
        foreach (ConditionTypes act in System.Enum.GetValues(typeof(ConditionTypes))) 
        {
            if (act.ToString() == sCommand) 
                return CheckCondition((int)act);
        }
        return false;
    }

    /// <summary>
    /// Realiza la inicialización de los componentes y ataja la aparición en el nivel de carga
    /// </summary>
    public override void Start()
    {
        // Se evita la ejecución del código en el loading
        if (Application.loadedLevelName == "Loading")
            return;

        base.Start();

        SpawnEffect();

        bInAction = false;

        // Invulnerable and not colliding with enemies until Aparece sees the entrance animation
        // end.
        SetInvulnerable(true);
        CollideWithEnemies = false;

        StartCoroutine("Aparece");
    }
    
    /// <summary>
    /// Aparece en el nivel
    /// </summary>
    public IEnumerator Aparece()
    {
        // Sets aparece every frame until the animator leaves idle, then waits until idle returns
        // before enabling damage and the AI loop.
        do
        {
            ActivateAnimCondition("aparece");
            yield return 0;
        } while (animController.isInState("Base Layer.idle"));
        do
        {
            yield return 0;
        } while (!animController.isInState("Base Layer.idle"));

        SetInvulnerable(false);
        CollideWithEnemies = true;

        StartIALoop();
    }

    /// <summary>
    /// Muere.
    /// </summary>
    protected override void StartDead()
    {
        base.StartDead();

        // Blocks further actions and conditions from here on.
        bInAction = true;
        CanControl = false;

        // Souls drop right away, while Action_HardHurt plays the heavy-hurt animation and, when
        // IsDead is set, runs OnDeath.
        StartCoroutine(DropSoulsNDie());

        StopCoroutine("Action_LauncherHurt");
        StopCoroutine("Action_HardHurt");

        StartCoroutine(Action_HardHurt());
    }

    /// <summary>
    /// Después de morir, desaparece del mapa.
    /// </summary>
    public override IEnumerator OnDeath()
    {
        yield return 0;
        CollideWithEnemies = false; // No collisiona sino no acabará nunca
        this.tag = "Untagged";
        // Esperamos un poco
        yield return new WaitForSeconds(afterEffectDeathIn);
        // Removed from lvlEnemies after afterEffectDeathIn.
        lvlEnemies.RemoveEnemy(gameObject);
    }


    #region Action_HardHurt

    /// <summary>
    /// Herido.
    /// </summary>
    protected override void HardHurt()
    {
        // bInAction is set before the coroutine so the AI stops choosing from the first frame of
        // the hurt.
        bInAction = true;
        StartCoroutine("Action_HardHurt");
    }

    protected override void MinorHurt()
    {
        // Minor hits react only on the ground; in the air nothing plays.
        if (this.animController.IsGrounded)
        {
            ForceAnimCondition("hurtlvl1");
        }
    }

    protected override void LauncherHurt()
    {
        // Forces both launch conditions at once.
        ForceAnimCondition( "launcherhurt", "launchstart");
    }

    /// <summary>
    /// Dolor grande.
    /// </summary>
    public IEnumerator Action_HardHurt()
    {
        // Volvemos invulnerable hasta que la acción acabe y no collisiona con los enemigos
        SetInvulnerable(true);
        CollideWithEnemies = false;

        // Activamos el estado
        ForceAnimCondition("hurtlvl2");
        // Waits for either the ground or the air version of the heavy hurt state.
        do
        {
            yield return 0;
        } while (!animController.isInState("Base Layer.hurtlvl2")
          && !animController.isInState("Base Layer.hurtlvl2air"));
        // When dead, the death effect follows deathEffectWait and OnDeath starts; the wait for the
        // animation to finish continues either way.
        if (enemyAttributes.IsDead)
        {
			yield return new WaitForSeconds(deathEffectWait);
			UseDeathEffect();
			StartCoroutine(OnDeath());
        }
        do
        {
            yield return 0;
        } while (animController.isInState("Base Layer.hurtlvl2")
          || animController.isInState("Base Layer.hurtlvl2air"));

        // Ya podemos volver a atacar y colisionamos si estamos vivos
        if (!enemyAttributes.IsDead)
        {
            // Only a survivor gets control, vulnerability and enemy collision back.
            bInAction = false;
            SetInvulnerable(false);
            CollideWithEnemies = true;
        }
    }
    #endregion

    #region Summon

    /// <summary>
    /// Convoca a las guadañas
    /// </summary>
    void SummonAll()
    {
        // Creates one minion per entry in summonOffset.
        foreach (Vector3 offset in summonOffset)
        {
            SummonAtDjin(offset);
        }
    }
    void Summon1()
    {
        // Summon1 and Summon2 need summonOffset to hold at least one and two entries.
        SummonAtDjin(summonOffset[0]);
    }
    void Summon2()
    {
        SummonAtDjin(summonOffset[1]);
    }

    void SummonAtDjin(Vector3 summonPos)
    {
        // The offset is local: TransformDirection turns it with the enemy's rotation, so (2,0,0)
        // lands 2 units to its right whichever way it faces, and the minion copies the enemy's
        // rotation.
        GameObject Summon = Instantiate(summonPrefab, transform.position
            + transform.TransformDirection(summonPos), transform.rotation) as GameObject;
        
        // La wave a la que pertenece.
        if (enemyAttributes.SubWave != null)
            enemyAttributes.SubWave.SummonEnemy(Summon.GetComponent<EnemyAttributes>());
        
        // Lo añadimos a la lvl_enemies y a la wave actual.
        lvlEnemies.AddEnemy(Summon, enemyAttributes.SubWave);
    }
    #endregion

    #region Teleport
	protected override void TeleportSpecial()
	{
		TeleportAnother();
	}
    #endregion
}
