/*
 * Drives a flying boss through a condition/action interface. CheckCondition answers numbered or
 * named tests about distance, health, height and zone, and DoAction turns a chosen action id into
 * an animator condition such as a beam, a teleport or a sweeping ray. The bInAction flag ties them
 * together: while it is set, every condition reads false and every action is refused. The ray
 * actions hold that flag until dieKaiser has faded the ray. Start detaches alternativeRefPoint so
 * it can turn on its own, and the ray coroutines rotate that point while the ray is parented to
 * it. Update drops and restores boss status as the player crosses enemyAttributes.bossDistance.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Controla las acciones de la IA del Darkstar.
/// </summary>
public class DarkstarIA : IA
{
    /// <summary>
    /// Define los posibles gestos del darkstar.
    /// </summary>
    enum ActionTypes
    {
        /// <summary>
        /// Members are matched by position in DoAction, so Idle is 0, Kaiser is 6 and
        /// TeleportRandomNotNear is 10; inserting or reordering members changes which id triggers
        /// which animation.
        /// </summary>
        Idle,
        MagicBeam,
        FollowBeam,
        TeleportRandom,
        TeleportFarest,
        TeleportNearest,
        Kaiser,
        KaiserFollow,
        MagicBeam2,
        MagicBeam3,
        TeleportRandomNotNear
    }
    
    /// <summary>
    /// Define los posibles condiciones del darkstar.
    /// </summary>
    enum ConditionTypes
    {
        /// <summary>
        /// Ids follow member order (Distancia0 is 0, Vida25Percent is 13, PlayerInsideZone is 14),
        /// and _IsCommand also finds members by their exact name, so renaming one changes which
        /// command string matches.
        /// </summary>
        Distancia0,
        Distancia1,
        Distancia2,
        Distancia3,
        EnemyClose,
        Vida50Percent,
        PlayerHardHurt,
        AlturaBaja,
        AlturaPlus,
        EnemyInDist0,
        EnemyInDist1,
        EnemyInDist2,
        EnemyInDist3,
        Vida25Percent,
        PlayerInsideZone
    }
        
    public GameObject kaiserPrefab; // Rayo que ataca
    public GameObject effectOnPlace; // Efecto de teleporte
    public float kaiserDuration = 3.0f; // Duración del rayo
    public float kaiserSpeed = 5.0f; // Velocidad del rayo
    public float kaiserDestroyWait = 1.2f; // Tiempo de espera en el particle hasta que es destruido
    public float kaiserWaitBeforeRotation = 0.5f; // Tiempo hasta que acabe de animarse para emitir el rayo
    public Vector3 effectOffset = new Vector3(0, -7, 0); // Posición relativa del efecto de teleporte
    public PlayerInsider playerInsideZone;
    public float bossDistance = 80;
    public bool hasMinorHurt = true;

    /// <summary>
    /// The live ray; while it is null or destroyed (Unity's overloaded null test reports a
    /// destroyed object as null), StartKaiser and StartKaiserFollow may create a new one.
    /// </summary>
    protected GameObject currKaiser;
    /// <summary>
    /// Set once death begins; MinorHurt checks it so hits landing during the death animation cannot
    /// force a hurt state.
    /// </summary>
    protected bool deathStarted;
    /// <summary>
    /// Whether the player was last seen within enemyAttributes.bossDistance; Update uses it so each
    /// branch fires once per crossing rather than every frame.
    /// </summary>
    protected bool closeEnough = true;

    /// <summary>
    /// Realiza una acción específica.
    /// </summary>
    /// <param name="iAction">Identificador de acción.</param>
    public override bool DoAction(int iAction)
    {
        // Cleared on every call, even when the action is then refused.
        fSleepTime = 0.0f;

        // Actions start only from the idle state and only when no ray or death sequence holds
        // bInAction; a false return means nothing was started.
        if (
            (!animController.isInState("Base Layer.idle")
            || bInAction)  // Y si estamos haciendo algo.
            )
            return false; // No hacemos nada.

        // Siempre nos movemos hacia el enemigo.
        animController.SetMovementDirection(Movement.Towards);

        // Realizamos la acción según la IA.
        switch (iAction)
        {
            // Idle changes no movement conditions here, because StopMovement is overridden empty;
            // it only zeroes fDirection.
            case (int)ActionTypes.Idle: // Esperar
                StopMovement();
                fDirection = 0;
                return true;
            case (int)ActionTypes.MagicBeam: // beam
                ActivateAnimCondition("magicbeam");
                return true;
            case (int)ActionTypes.FollowBeam: // followbeam
                ActivateAnimCondition("followbeam");
                return true;
            // Teleports store the destination kind in tpPlace and then trigger one shared teleport
            // animation; OnHit resets tpPlace to None, so a hit before the teleport happens clears
            // the chosen destination.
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
            // The ray actions are the only ones that set bInAction here; it stays set until
            // dieKaiser clears it after the ray fades, blocking every other action and condition
            // for the whole sweep.
            case (int)ActionTypes.Kaiser: // Kaiser
                ActivateAnimCondition("kaiser");
                bInAction = true;
                return true;
            case (int)ActionTypes.KaiserFollow: // Kaiser Follow
                ActivateAnimCondition("kaiserfollow");
                bInAction = true;
                return true;
            case (int)ActionTypes.MagicBeam2: // beam
                ActivateAnimCondition("magicbeam2");
                return true;
            case (int)ActionTypes.MagicBeam3: // beam
                ActivateAnimCondition("magicbeam3");
                return true;
        }

        // Unknown ids, including out-of-range ints, start nothing.
        return false;
    }

    /// <summary>
    /// Comprueba si se realiza una condición específica.
    /// </summary>
    /// <param name="iCondition">Identificador de condición.</param>
    public override bool CheckCondition(int iCondition)
    {
	
		// Any condition reads false while bInAction is set, so no new decision can be triggered
		// mid-ray or mid-death.
		bool res = bInAction ? false : true;

        // Evaluamos la condición según la IA.
        if (res)
            switch (iCondition)
            {
                case (int)ConditionTypes.Distancia0: // Longitud 0
                    // distances must hold at least four entries, as indices 0 to 3 are read; the
                    // test is strictly below, so at exactly distances[0] it is false.
                    return Distance2Player() < distances[0];
                case (int)ConditionTypes.Distancia1: // Longitud 1
                    return Distance2Player() < distances[1];
                case (int)ConditionTypes.Distancia2: // Longitud 2
                    return Distance2Player() < distances[2];
                case (int)ConditionTypes.Distancia3: // Longitud 3
                    return Distance2Player() < distances[3];
                case (int)ConditionTypes.Vida50Percent: // Vida del Enemigo
                    // Health is clamped to 0..1, so 0.49 passes and 0.5 does not.
                    return enemyAttributes.Clamped01Health < 0.5f;
                case (int)ConditionTypes.EnemyClose: // Existe o no un enemigo demasiado cerca.
                    return lvlEnemies.CheckOtherClose(this.gameObject);
                case (int)ConditionTypes.PlayerHardHurt: // Si el player esta atacado, tambien se actuara
                    return lvlEnemies.playerHardHurt();
                case (int)ConditionTypes.AlturaBaja: // Si el personaje esta a la altura inferior o del player
                    return animController.GetFly() == FlyPosition.Altura_Inicial || animController.GetFly() == FlyPosition.Altura_Jugador;
                case (int)ConditionTypes.AlturaPlus: // Si el personaje esta a la altura inferior Plus o del player Plus
                    return animController.GetFly() == FlyPosition.Altura_InicialPlus || animController.GetFly() == FlyPosition.Altura_JugadorPlus;
                case (int)ConditionTypes.EnemyInDist0: // Enemigo en la distancia especificada
                    return EnemyInDistance(distances[0]);
                case (int)ConditionTypes.EnemyInDist1: // Enemigo en la distancia especificada
                    return EnemyInDistance(distances[1]);
                case (int)ConditionTypes.EnemyInDist2: // Enemigo en la distancia especificada
                    return EnemyInDistance(distances[2]);
                case (int)ConditionTypes.EnemyInDist3: // Enemigo en la distancia especificada
                    return EnemyInDistance(distances[3]);
                case (int)ConditionTypes.Vida25Percent: // Vida del Enemigo
                    return enemyAttributes.Clamped01Health < 0.25f;
                case (int)ConditionTypes.PlayerInsideZone: // Player dentro de la zona
                    // SubWave is checked first, so an enemy outside any wave reports false instead
                    // of failing.
                    return enemyAttributes.SubWave != null && enemyAttributes.SubWave.GetWave.PlayerInZone();

            }

        return false;
    }

    void Update()
    {
        if (enemyAttributes.isBoss)
        {
            if (closeEnough)
            { // Si es boss y esta lo suficientemente cerca
                // Boss status is dropped only while this enemy is the current boss; with
                // bossDistance 80, the player at 81 units removes it, and if it is not the current
                // boss nothing changes and the test repeats next frame.
                if (Vector3.Distance(transform.position, lvlEnemies.PlayerGObj.transform.position) > enemyAttributes.bossDistance 
                    && enemyAttributes.IsCurrentBoss())
                { // Dejamos de serlo
                    closeEnough = false;
                    enemyAttributes.RemoveBoss();
                }
            }
            else
            { // Si es boss y necesita q este cerca
                if (Vector3.Distance(transform.position, lvlEnemies.PlayerGObj.transform.position) <= enemyAttributes.bossDistance)
                { // Reiniciamos la barra.
                    closeEnough = true;
                    // On the player's return within range the bar is set again from
                    // enemyAttributes.Health, once per return because closeEnough flips to true.
                    enemyAttributes.SetHP(enemyAttributes.Health);
                }
            }
        }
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
        // Commands are ConditionTypes member names compared exactly and case-sensitively, so
        // "Vida25Percent" runs CheckCondition(13); ActionTypes names and unmatched strings return
        // false.
        foreach (ConditionTypes act in System.Enum.GetValues(typeof(ConditionTypes))) 
        {
            if (act.ToString() == sCommand)
                return CheckCondition((int)act);
        }
        return false;
    }

    /// <summary>
    /// No hacemos nada.
    /// </summary>
    public override void StopMovement()
    {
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

        // The boss cannot be hurt or collide with other enemies until Aparece reverses both after
        // the spawn animation.
        SetInvulnerable(true);
        CollideWithEnemies = false;

        //Desenganchamos la posicionReferencia para hacer las rotaciones correctamente.
        animController.alternativeRefPoint.parent = null;

        // closeEnough starts from the real distance, so a boss spawned out of range begins in
        // Update's far branch and does not call RemoveBoss.
        closeEnough = Vector3.Distance(transform.position, lvlEnemies.PlayerGObj.transform.position) <= enemyAttributes.bossDistance;

        // The AI loop does not run until this coroutine ends.
        StartCoroutine("Aparece");
    }
    
    /// <summary>
    /// Aparece en el nivel
    /// </summary>
    public IEnumerator Aparece()
    {
        // Sets spawn every frame until the animator leaves idle, so the trigger is not lost if the
        // first frame does not take it.
        do
        {
            ActivateAnimCondition("spawn");
            yield return 0;
        } while (animController.isInState("Base Layer.idle"));
        // Then clears spawn each frame until idle is reached again; left set, the animator could
        // enter spawn a second time.
        do
        {
            animController.SetConditionState("spawn", false);
            yield return 0;
        } while (!animController.isInState("Base Layer.idle"));
		// One extra frame passes before the boss becomes vulnerable and the AI loop starts.
		yield return null;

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
        deathStarted = true;

        trailoff();
        
        // bInAction and CanControl keep the AI from choosing actions or conditions after death.
        bInAction = true;
        CanControl = false;

        // Hurt coroutines started by name are stopped so they cannot hand control back;
        // Action_HardHurt then plays the death animation and, if enemyAttributes.IsDead, drops
        // souls.
        StopCoroutine("Action_LauncherHurt");
        StopCoroutine("Action_HarAirHurt");
        
        StartCoroutine(Action_HardHurt());
    }

    /// <summary>
    /// Después de morir, desaparece del mapa.
    /// </summary>
    public override IEnumerator OnDeath()
    {
        yield return 0;
        CollideWithEnemies = false; // No colisiona sino no acabará nunca
		this.tag = "Untagged"; // Para que los otros enemigos no lo tengan en cuenta
        // Eliminamos todos los rastros
        foreach (GameObject trail in trailGob)
        {
            // DontRequireReceiver lets trail objects without a DestroyThis method be skipped
            // without an error.
            if (trail != null)
                trail.SendMessage("DestroyThis", SendMessageOptions.DontRequireReceiver);
        }
        // Esperamos un poco
        yield return new WaitForSeconds(afterEffectDeathIn);
        // Removal from lvlEnemies comes last, after afterEffectDeathIn.
        lvlEnemies.RemoveEnemy(gameObject);
    }


    #region Action_HardHurt

    protected override void HardHurt()
    {
        // Every hurt kind ends here: LauncherHurt calls HardHurt, which calls MinorHurt, so this
        // boss is never launched or knocked down.
        MinorHurt();
    }

    /// <summary>
    /// Herido.
    /// </summary>
    protected override void MinorHurt()
    {
        // No reaction once death began or when hasMinorHurt is off; grounded, it forces minorhurt,
        // airborne it only slows gravity.
        if (!deathStarted && hasMinorHurt)
        {
            if (this.animController.IsGrounded)
            {
                ForceAnimCondition("minorhurt");
            }
            else
            {
                this.animController.SlowGravity();
            }
        }
    }

    protected override void LauncherHurt()
    {
        HardHurt();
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
        animController.SetConditionState("death", true);
        // Waits for scaledown, then, only if dead, plays the death effect after deathEffectWait
        // and starts DropSoulsNDie.
        do
        {
            yield return 0;
        } while (!animController.isInState("Base Layer.scaledown"));
		if (enemyAttributes.IsDead)
		{
	    	yield return new WaitForSeconds(deathEffectWait);
	    	UseDeathEffect();
			StartCoroutine(DropSoulsNDie());
		}
        // Then waits for scaledown to end before control may come back.
        do
        {
            yield return 0;
        } while (animController.isInState("Base Layer.scaledown"));

        // Ya podemos volver a atacar si estamos vivos
        if (!enemyAttributes.IsDead)
        {
            // Only a survivor clears bInAction; a dead boss keeps it set, so CheckCondition and
            // DoAction stay blocked.
            bInAction = false;
            CollideWithEnemies = true;
        }
    }
    #endregion
    

    #region Kaiser

    /// <summary>
    /// Activa el rayo y espera a que acabe para terminar.
    /// </summary>
    void StartKaiser()
    {
        // The guard keeps at most one ray; both starters run their coroutine by name, which
        // DestroyKaiser needs in order to stop it with StopCoroutine(string).
        if (currKaiser == null){
            StartCoroutine("UseKaiser");
        }
    }
    void StartKaiserFollow()
    {
        if (currKaiser == null)
        {
            StartCoroutine("UseKaiserFollow");
        }
    }

    /// <summary>
    /// Crea, controla y elimina el rayo mágico.
    /// </summary>
    IEnumerator UseKaiser()
    {
        // Quaternion al que aplicaremos la rotación Euler
        Quaternion rotateToTarget = Quaternion.identity;
        // The ray is created one unit ahead along the reference point's forward, turned -90
        // degrees on Y from it, and parented so every rotation of the point sweeps the ray.
        rotateToTarget.eulerAngles = new Vector3(0, -90, 0);
        // Creamos el rayo
        currKaiser = Instantiate(kaiserPrefab, animController.alternativeRefPoint.position +
         animController.alternativeRefPoint.TransformDirection(new Vector3(0, 0, 1)),
         animController.alternativeRefPoint.rotation * rotateToTarget) as GameObject;
        currKaiser.transform.parent = animController.alternativeRefPoint;
        // Mientras  tanto se esperará
        float endsAt = Time.time + kaiserDuration;

        // Calculamos la direccion en la que mirar al player y la pasamos a Euler
        Vector3 relativePos = animController.alternativeRefPoint.position - target.transform.position;
        // relativePos points from the player to the reference point, flattened to the horizontal
        // plane.
        relativePos.y = 0;
        relativePos.Normalize();
        Quaternion rotationToPlayer = Quaternion.LookRotation(relativePos, Vector3.up);

        // Euler angles lie in 0..360, so the normalized vector's Y is between 0 and 1 and becomes
        // the rate factor; (0,90,0) gives 1, and with kaiserSpeed 5 the point turns 5 degrees per
        // second.
        Vector3 normalizedEuler = rotationToPlayer.eulerAngles.normalized;
        // The sign flips when relativePos lies nearer the point's right than its left, which picks
        // the turning sense once for the whole sweep.
        if (Vector3.Distance(relativePos, animController.alternativeRefPoint.right)
            < Vector3.Distance(relativePos, -animController.alternativeRefPoint.right))
        {
            normalizedEuler *= -1;
        }

        yield return new WaitForSeconds(kaiserWaitBeforeRotation);

        // Movement stops while the ray sweeps.
        animController.SetDirection(Vector3.zero, Movement.None);

        // Giramos
        while (Time.time < endsAt)
        {
            // Turns by normalizedEuler.y * kaiserSpeed degrees per second, scaled by
            // Time.deltaTime so frame rate does not change the sweep.
            animController.alternativeRefPoint.Rotate(
            new Vector3(0, normalizedEuler.y, 0) * kaiserSpeed * Time.deltaTime);
            yield return 0;
        }

        // Reached when time runs out; a hit ends the sweep earlier through OnHit.
        DestroyKaiser();
        ActivateAnimCondition("kaiserends");
    }
    /// <summary>
    /// Crea, controla y elimina el rayo mágico.
    /// </summary>
    IEnumerator UseKaiserFollow()
    {
        // Se ajusta la dirección inicial del kaiser.
        Quaternion rotateToTarget = Quaternion.identity;
        rotateToTarget.eulerAngles = new Vector3(0, 266.4f, 0);

        // Se instancia el kaiser y se configura su posición.
        currKaiser = Instantiate(kaiserPrefab, animController.alternativeRefPoint.position +
         animController.alternativeRefPoint.TransformDirection(new Vector3(0, 0, 1)),
         animController.alternativeRefPoint.rotation * rotateToTarget) as GameObject;

        // Created like UseKaiser's ray, but here the turn sense and rate are recomputed every
        // frame so the ray keeps tracking the player.
        currKaiser.transform.parent = animController.alternativeRefPoint;
        // Esperamos.
        float endsAt = Time.time + kaiserDuration;

        yield return new WaitForSeconds(kaiserWaitBeforeRotation);

        animController.SetDirection(Vector3.zero, Movement.None);

        // Giramos
        while (Time.time < endsAt)
        {
            #region Update rotation
            // Calculamos la direccion en la que mirar al player y la pasamos a Euler
            Vector3 relativePos = animController.alternativeRefPoint.position - target.transform.position;
            relativePos.y = 0;
            relativePos.Normalize();
            Quaternion rotationToPlayer = Quaternion.LookRotation(relativePos, Vector3.up);

            Vector3 normalizedEuler = rotationToPlayer.eulerAngles.normalized;
            if (Vector3.Distance(relativePos, animController.alternativeRefPoint.right)
                < Vector3.Distance(relativePos, -animController.alternativeRefPoint.right))
            {
                normalizedEuler *= -1;
            }

            // Si no se está mirando al player...
            if (relativePos*-1 != animController.alternativeRefPoint.forward)
            {
                // Se calcula la resultante por si el giro se pasase. 
                //En este caso se usa la mira hacia el player.
                Vector3 rt = relativePos*-1;
                Quaternion qrt = new Quaternion();
                qrt.eulerAngles = rt;
                // Se calcula él Time.deltaTime.
                float dT = Time.deltaTime;
                // Y se calcula cuanto va a moverse el alternativeRefPoint esta vez "newEulerZone".
                Vector3 newEulerZone = new Vector3(0, normalizedEuler.y, 0) * kaiserSpeed * dT;
                // Si "newEulerZone" es mayor que el programado (euler de "alternativeRefPoint" menos euler de resultante)...
                if (Mathf.Abs(newEulerZone.y) >
                 Mathf.Abs(animController.alternativeRefPoint.rotation.eulerAngles.y -
                 Quaternion.LookRotation(rt, Vector3.up).eulerAngles.y))
                {
                    // Se hace que mire al player directamente, pues ya estaba muy cerca y seria un giro brusco.
                    animController.alternativeRefPoint.LookAt(
                        new Vector3(target.transform.position.x, animController.alternativeRefPoint.position.y, target.transform.position.z));
                }
                // En otro caso se hace el giro de manera normal (sin sacarse el valor de la resultante).
                else
                {
                    animController.alternativeRefPoint.Rotate(newEulerZone);
                }
            }
            
            #endregion

            yield return 0;
        }

        DestroyKaiser();
        ActivateAnimCondition("kaiserends");
    }

    /// <summary>
    /// Elimina el rayo.
    /// </summary>
    void DestroyKaiser()
    {
        // Acts only while a ray object exists; stopping both coroutines ends whichever sweep is
        // running, including the one that called this.
        if (currKaiser != null)
        {
            this.StopCoroutine("UseKaiser");
            this.StopCoroutine("UseKaiserFollow");
			ActivateAnimCondition("kaiserends");
            StartCoroutine(dieKaiser());
        }
    }

    /// <summary>
    /// El rayo muere.
    /// </summary>
    IEnumerator dieKaiser()
    {
        // Unparented so the fading ray stays where it is instead of following the reference point.
        currKaiser.transform.parent = null;
        // Detenemos el daño del rayo
        foreach (ParticleEmitter pe in currKaiser.GetComponentsInChildren<ParticleEmitter>())
        {
            pe.emit = false; // Desactivamos para que muera el particle actual
        }
        foreach (Collider coll in currKaiser.GetComponentsInChildren<Collider>())
        {
            // Colliders are disabled so the fading ray deals no more damage.
            coll.enabled = false;
        }

        yield return new WaitForSeconds(kaiserDestroyWait);

        Destroy(currKaiser); // Eliminamos el particle
        // This releases the lock the ray actions set in DoAction, kaiserDestroyWait after the
        // sweep ends, unless death has begun.
        if (!deathStarted)
            bInAction = false;
    }

    /// <summary>
    /// Se destruye el rayo al verse afectado por un ataque del enemigo
    /// </summary>
    protected override void OnHit()
    {
        base.OnHit();
        // A hit clears any pending teleport choice and cuts an active ray short.
        tpPlace = TeleportPlace.None;
        DestroyKaiser();
    }
    #endregion

    #region Teleport

    /// <summary>
    /// Aparece en un sitio determinado.
    /// </summary>
    protected override void TeleportToPlace()
    {
        base.TeleportToPlace();
        // The reference point was detached in Start and does not follow the body, so it is moved
        // to the new position here.
        animController.alternativeRefPoint.position = transform.position;
        
    }

    protected override void TeleportSpecial()
    {
        TeleportAnother();
    }

    #endregion

    #region Auxiliar
    void UseEffectOnPlace()
    {
        // effectOffset is added in world space without rotation, so the default (0,-7,0) is always
        // 7 units straight below the reference point; the rotation combines the point's and the
        // prefab's own.
        animController.SpawnEffect(effectOnPlace, animController.alternativeRefPoint.position + effectOffset,
            animController.alternativeRefPoint.rotation * effectOnPlace.transform.rotation);
    }
    void RemoveDmgConds()
    {
        // Clears the minorhurt condition that MinorHurt forces.
        animController.SetConditionState("minorhurt",false);
    }
    #endregion
}
