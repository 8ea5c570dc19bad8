/*
 * Drives an enemy's facing and vertical motion on top of the base AnimationController. Each
 * Update, an aggressive enemy takes the player as its target again, the base class runs, and then
 * a look direction is chosen. When walking towards the target that direction is the next NavMesh
 * path corner; otherwise it is the straight line. The reference transform is then turned to it,
 * snapping on frames where forceRotation is set and lerping otherwise. ApplyGravity picks one of
 * three vertical models: a player-style jump with a sphere-cast ground check, the base grounded
 * gravity, or flight toward a height chosen by FlyPosition.
 */
using UnityEngine;

using UnityEngine.AI;

using UnityEngine.SceneManagement;


using System.Linq;



public class EnemyAnimationController : AnimationController

{



    /// <summary>
    /// Animator condition names kept mutually exclusive: setNewAnimationValues turns on only the
    /// one equal to the new animation and clears every other one.
    /// </summary>
    public string[] movementConditions;

    /// <summary>
    /// Makes IsFlying report true and sends ApplyGravity to the height-seeking branch, unless
    /// playerLikeGravity is also set, which takes precedence.
    /// </summary>
    public bool flyEnemy = false;

    public bool chargeAlwaysFollows = false;
    

    /// <summary>
    /// Takes precedence over flyEnemy in ApplyGravity, and makes MakeJump also run the player-style
    /// jump setup.
    /// </summary>
    public bool playerLikeGravity = false;

    /// <summary>
    /// Layers the downward sphere cast in PlayerLikeGravity tests for ground.
    /// </summary>
    public LayerMask playerLikeGravityLayer;



    public bool manuallyInstance = false;

    /// <summary>
    /// Candidates for Movement.Special facing; GetSpecialLookPlace chooses among them according to
    /// SpecialLookType.
    /// </summary>
    public Transform[] specialLookPlaces;

    public Transform specialLookPlaceFocused;



    /// <summary>
    /// Gates the charge-loop counting in ResetLoopState and NextLoop.
    /// </summary>
    public bool usesNewLoopSystem = false;

    /// <summary>
    /// Horizontal distance to the look place, measured when it was chosen; Arriving2LookPlace
    /// compares travel from origLookPlace against it.
    /// </summary>
    private float lastDistance2LookPlace;

    private Vector3 origLookPlace;



    /// <summary>
    /// Offset added to or subtracted from the reference height by the Plus and Baja fly modes.
    /// </summary>
    public float extraFly = 6;

    public bool isAggresive=true;

    /// <summary>
    /// 1 picks randomly from specialLookPlaces, 2 uses specialLookPlaceFocused, 3 the place
    /// farthest from the player, 4 the nearest; any other value falls back to the target.
    /// </summary>
    private int specialLookType = 1;

    /// <summary>
    /// Starts at -1 so the first random pick is never rejected as a repeat.
    /// </summary>
    private int lastSpecialLookPlace=-1;

    /// <summary>
    /// Base height for flying, recaptured in Awake and in every OnEnable.
    /// </summary>
    private float initialY;

    private FlyPosition flyType = FlyPosition.Altura_Inicial;

    /// <summary>
    /// Created once in Awake and refilled by GetPathLook on each query.
    /// </summary>
    private NavMeshPath path;

    public int SpecialLookType

    {

        get

        {

            return specialLookType;

        }

        set

        {

            specialLookType = value;

        }

    }

    public void SetFly(FlyPosition newFlyType)

    {

        flyType = newFlyType;

    }

    public FlyPosition GetFly()

    {

        return flyType;

    }

    protected override bool IsFlying()

    {

        return flyEnemy;

    }



    /// <summary>
    /// Priority: a forced look transform, then the assigned target, then closestTarget.
    /// </summary>
    public override Transform currentTarget

    {

        get

        {

            if (forcedLook != null) return forcedLook;

            else if (target != null)

                return target;

            else return closestTarget;

        }

    }



    /// <summary>
    /// Point where this enemy landed on the player while falling. While it is non-zero,
    /// PlayerLikeGravity pushes away from it and withholds grounding; Vector3.zero means no slide.
    /// </summary>
    private Vector3 slideUntilHit = Vector3.zero;



    private void Awake()
    {

        base.Awake();

        enemyAttr = GetComponent<EnemyAttributes>();

        // Only aggressive enemies start with the player as target; others keep a null target here.
        target = (lvlEnemies.PlayerGObj != null && isAggresive) ? lvlEnemies.PlayerGObj.transform : null;



        if (target != null)
        {

            lookHere = Direction2Target();

        }

        // Makes the first Update snap straight to lookHere instead of lerping.
        forceRotation = true;

        SetInitialY();

        path = new UnityEngine.AI.NavMeshPath();

    }



    public void SetInitialY()

    {

        initialY = GetRefTransform().position.y;

    }



    /// <summary>
    /// Takes another controller's base height, so this one flies toward the same level rather than
    /// its own.
    /// </summary>
    public void CopyInitialY(EnemyAnimationController refY)

    {

        initialY = refY.initialY;

    }



    public float GetInitialY()

    {

        return initialY;

    }



    /// <summary>
    /// Re-enabling resets the base height to where the object is now.
    /// </summary>
    private void OnEnable()

    {

        SetInitialY();

    }



    /// <summary>
    /// An airborne player is replaced by its ground position, so the NavMesh path ends on a
    /// walkable surface rather than in the air.
    /// </summary>
    private Vector3 GetGroundedTargetPosition()

    {

        if (currentTarget.CompareTag("Player"))
        {

            PlayerAnimationController playerAnim = currentTarget.GetComponent<PlayerAnimationController>();

            if (playerAnim.getJumpState() == JumpState.Grounded) return currentTarget.position;
        
            return playerAnim.GetGroundPos();

        }

        return currentTarget.position;

    }



    /// <summary>
    /// Only an auto-rotating enemy moving Towards queries the NavMesh; every other case scales the
    /// straight direction by the Movement value's number, the same cast FaceTarget uses.
    /// </summary>
    private Vector3 GetPathLook()

    {

        if (!autoRotates)

        {

            return Direction2Target() * (float)movDirection;

        }

        else

        {

            if (movDirection != Movement.Towards)

            {

                return Direction2Target() * (float)movDirection;

            }

            else

            {



                NavMesh.CalculatePath(transform.position, GetGroundedTargetPosition(), NavMesh.AllAreas, path);



                // corners[0] is the start point, so corners[1] is the first waypoint; a partial
                // path, an invalid path or one holding only the start falls back to the straight
                // line.
                if (path.status == NavMeshPathStatus.PathComplete && path.corners.Length > 1)

                {

                    return Direction2(path.corners[1]);

                }

                else

                {

                    return Direction2Target();

                }

            }

        }

    }
    /// <summary>
    /// One-frame flag: ForcedRotation returns the goal rotation directly while it is set, and
    /// Update clears it at the end of every frame.
    /// </summary>
    private bool forceRotation;



    /// <summary>
    /// Forward speed for the Altura_Carga fly mode, which replaces all other flying movement with
    /// transform.forward * ChargeSpeed.
    /// </summary>
    public float ChargeSpeed = 1;


    private float chargeHeight;

    public float ChargeHeight

    {

        get

        {

            return chargeHeight;

        }

        set

        {

            chargeHeight = value;

        }

    }
    // Update is called once per frame

    private void Update()

    {

        // Aggressive enemies take the player again every frame, overriding any other target
        // assignment.
        if (isAggresive && lvlEnemies.PlayerGObj != null)

        {

            target = lvlEnemies.PlayerGObj.transform;



        }

        base.Update();



        // Special movement keeps the direction FaceTarget set; other modes recompute it each
        // frame.
        if (target != null && currAnimInfo != null && allowsRotation && movDirection != Movement.Special)

        {

            lookHere = GetPathLook();

        }



        // Adding rotate extra

        if (forcedLook != null)

        {

            // Flattened to this object's height so a forced look only turns the enemy about Y.
            GetRefTransform().rotation = ForcedRotation(new Vector3(forcedLook.transform.position.x, transform.position.y, forcedLook.transform.position.z) - transform.position);

        }

        else if (lookHere != Vector3.zero)

        {

            GetRefTransform().rotation = ForcedRotation(lookHere);

        }

        forceRotation = false;

    }



    private Quaternion ForcedRotation(Vector3 dir)

    {

        Quaternion qDir = Quaternion.LookRotation(dir);

        // Only the yaw is kept, so a vertical part in dir never tilts the model.
        qDir.eulerAngles = new Vector3(0, qDir.eulerAngles.y, 0);



        // The lerp factor is deltaTime * rotationSpeed * animRotationMult; e.g. 0.02 * 5 * 1 = 0.1
        // closes a tenth of the remaining angle that frame.
        return forceRotation ? qDir : Quaternion.Lerp(GetRefTransform().rotation, qDir, Time.deltaTime * rotationSpeed * animRotationMult);

    }



    private Vector3 lookHere;

    private Transform forcedLook = null;
    /// <summary>
    /// Pass null to release; while set, it also wins in currentTarget.
    /// </summary>
    public void ForceLookRotation(Transform lookTarget)

    {

        forcedLook = lookTarget;

    }
    public void LookAtPos(GameObject lookGob)

    {

        SetDirection(Direction2(lookGob), Movement.Towards);

    }

    public void SetMovementDirection(Movement newMov)

    {

        movDirection = newMov;

    }



    private Movement movDirection = Movement.Towards;

    /// <summary>
    /// With rotateAlsoY false the stored direction is flat, so GetDirection returns no vertical
    /// part either.
    /// </summary>
    public void SetDirection(Vector3 lookPos, Movement movDir)

    {

        lookHere = lookPos;

        if (!rotateAlsoY)

        {

            lookHere.y = 0;

        }



        SetMovementDirection(movDir);

    }



    public Vector3 GetDirection()

    {

        return lookHere;

    }



    /// <summary>
    /// The next Update snaps instead of lerping.
    /// </summary>
    public void ForceRotOnce()

    {

        forceRotation = true;

    }


    private EnemyAttributes enemyAttr;
    /// <summary>
    /// Branch order matters: playerLikeGravity wins over flyEnemy, and the fly branch runs only
    /// when a CharacterController exists; a flying enemy without one gets no vertical move here.
    /// </summary>
    protected override void ApplyGravity()
    {

        if (playerLikeGravity)

        {

            PlayerLikeGravity();

        }

        else if (!flyEnemy)

        {

            base.ApplyGravity();

            animator.SetBool("grounded", IsGrounded);

        }

        else if (charController)

        {

            bool respectTargetHeight = false;

            bool applyGravity = !blockGravity;



            // Reset every frame, so the Mathf.Max fallback below sees minVerticalSpeed rather than
            // an accumulated fall.
            verticalSpeed = minVerticalSpeed;



            // Altura_Inicial keeps initialY; InicialPlus and InicialBaja add or subtract extraFly;
            // Jugador uses the target's own height and JugadorPlus adds extraFly to it, so
            // both need a target; Altura_Carga uses ChargeHeight.
            float destHeight = initialY;

            if (flyType == FlyPosition.Altura_InicialPlus) destHeight = initialY + extraFly;

            else if (flyType == FlyPosition.Altura_Jugador) destHeight = target.position.y;

            else if (flyType == FlyPosition.Altura_JugadorPlus) destHeight = target.position.y + extraFly;

            else if (flyType == FlyPosition.Altura_Carga)

            {

                destHeight = ChargeHeight;

                respectTargetHeight = true;

            }

            else if (flyType == FlyPosition.Altura_InicialBaja) destHeight = initialY - extraFly;



            // The speed equals the height gap, so the approach slows as it closes: 4 units below
            // gives 4 units/s up, 0.5 below gives 0.5. At exactly destHeight the clamped
            // minVerticalSpeed applies, and blockGravity makes it 0.
            float destVerticalSpeed = applyGravity ? ((transform.position.y != destHeight) ? ((destHeight) - transform.position.y) : Mathf.Max(-maxFallSpeed, verticalSpeed)) : 0.0f;



            Vector3 moveDir = new Vector3(0, destVerticalSpeed, 0);



            // Charge mode discards both the height-seeking speed and the push, moving straight
            // along forward; pushMov is left untouched for a later frame.
            if (!respectTargetHeight)

            {

                moveDir += pushMov;

                pushMov = Vector3.zero;

            }

            else

            {

                moveDir = transform.forward * ChargeSpeed;
            }



            // While gravity is altered, the whole move is scaled, then its vertical part eases
            // from 0.05 to the scaled value over half a second after alteredGravityAt; 0.25 s in
            // it is halfway.
            if (gravityMult != 1)

            {

                moveDir *= gravityMult;

                float newDestVertSpeed = Mathf.Lerp(0.05f, moveDir.y, (Time.time - alteredGravityAt) / 0.5f);

                moveDir.y = newDestVertSpeed;



            }



            collisionFlags = charController.Move(moveDir * Time.deltaTime);



        }



    }



    /// <summary>
    /// Base jump logic runs first; player-style enemies then also restore gravity and record the
    /// first jump height.
    /// </summary>
    public void MakeJump()

    {

        base.MakeJump();



        if (playerLikeGravity)

        {

            PlayerLikeMakeJump();

        }

    }



    private void PlayerLikeMakeJump()

    {

        RestoreGravity();

        // firstJumpHeight is only recorded while firstJump is still set, and firstJump is cleared
        // afterwards.
        if (firstJump)

        {

            firstJumpHeight = startJumpHeight;

        }

        firstJump = false;

    }

    protected float firstJumpHeight = 0;

    private void PlayerLikeGravity()
    {

        if (charController && charController.enabled)
        {

            // wasGrounded starts from the controller's contact in its last Move and lastGround
            // from IsGrounded; the sphere cast below may override wasGrounded.
            bool wasGrounded = charController.isGrounded, lastGround = IsGrounded;

            float newtTime = Time.deltaTime;

            float firstJumpMult = 4.5f, sideMult = 3;

            // Rising is capped relative to startJumpHeight, at 3 units while firstJump is set and
            // 4.5 after it, or on touching a ceiling; e.g. a first jump from y=10 stops rising at
            // y=13.
            bool firstTooHigh = firstJump && (startJumpHeight + sideMult <= transform.position.y || IsTouchingCeiling);

            bool normalTooHigh = !firstJump && (startJumpHeight + firstJumpMult <= transform.position.y || IsTouchingCeiling);

            bool stopJumpUp = normalTooHigh || firstTooHigh;



            if (stopJumpUp && jumpState != JumpState.GoingDown)
            {
                jumpState = JumpState.GoingDown;
            }

            // Gravity builds up and is clamped at -maxFallSpeed; during GoingUp it is replaced by
            // the constant jumpSpeed, so the rise is linear until the cap switches to GoingDown.
            verticalSpeed -= gravity * newtTime;



            float newVerticalSpeed = Mathf.Max(-maxFallSpeed, verticalSpeed);


            if (jumpState == JumpState.GoingUp)

            {
                newVerticalSpeed = jumpSpeed;
            }



            verticalSpeed = newVerticalSpeed;



            RaycastHit hitInfo;

            hitInfo = new RaycastHit();



            // The sphere starts one unit above the pivot, 0.1 wider than the controller; with
            // center.y 1 its centre sweeps down to 0.1 above the pivot, so it only finds contacts
            // near the feet.
            if (Physics.SphereCast(transform.position + Vector3.up, charController.radius + 0.1f, -Vector3.up, out hitInfo, charController.center.y - 0.1f, playerLikeGravityLayer))

            {

                // Landing on the player while falling is refused: grounding is cancelled and the
                // contact point is kept so the enemy slides off.
                if (hitInfo.collider.CompareTag("Player") && jumpState == JumpState.GoingDown)

                {

                    wasGrounded = false;

                    slideUntilHit = hitInfo.point;

                }

                else if (!hitInfo.collider.CompareTag("Enemy") && !hitInfo.collider.CompareTag("Both") && !hitInfo.collider.CompareTag("Player"))

                {

                    if(jumpState == JumpState.Grounded || slideUntilHit != Vector3.zero)

                    {

                        wasGrounded = true;

                        slideUntilHit = Vector3.zero;

                    }

                }

            }



            Vector3 destVery = Vector3.up * newVerticalSpeed;

            if (slideUntilHit != Vector3.zero)

            {

                // The slide adds 2.5 units/s away from the contact point, including that
                // direction's vertical part.
                destVery += (transform.position - slideUntilHit).normalized * 2.5f;

            }



            if (blockGravity)

            {

                destVery.y = 0.001f;

            }

            // Only downward motion is scaled by gravityMult, with the same half-second ease from
            // 0.05 as the flying branch.
            if (destVery.y < 0 && gravityMult != 1)

            {

                destVery *= gravityMult;

                float newDestVery = Mathf.Lerp(0.05f, destVery.y, (Time.time - alteredGravityAt) / 0.5f);

                destVery.y = newDestVery;

            }



            // We apply delta time here.

            destVery *= newtTime;



            // Pushes are dropped in this mode rather than added to the move.
            pushMov = Vector3.zero;

            collisionFlags = charController.Move(destVery);



            // Grounding needs contact this frame or last, no GoingUp state and no active slide.
            if (wasGrounded || lastGround)

            {

                if (jumpState != JumpState.GoingUp)

                {



                    if (slideUntilHit == Vector3.zero)

                    {

                        SetGrounded();

                    }

                }

            }



            // While grounded, startJumpHeight follows the feet, so the jump cap and fall check
            // measure from the current floor.
            if (wasGrounded && jumpState != JumpState.GoingUp)

            {

                startJumpHeight = transform.position.y;

            }



            float maxDifModAltura = 2;

            // Dropping over 2 units below startJumpHeight outside the land state forces GoingDown
            // and fires fall; walking off a ledge at y=10 triggers it once y < 8.
            if (startJumpHeight - transform.position.y > maxDifModAltura && !isInState("Base Layer.land"))

            {

                jumpState = JumpState.GoingDown;

                ActivateAnimCondition("fall");

            }



            // The animator's grounded flag comes from lastGround, and stays false while sliding
            // off the player.
            animator.SetBool("grounded", lastGround && slideUntilHit == Vector3.zero);

        }

    }



    /// <summary>
    /// Both handled branches set forceRotation, so the next Update snaps; Special also records
    /// origLookPlace, the point Arriving2LookPlace measures from. Other Movement values leave
    /// facing unchanged.
    /// </summary>
    public override void FaceTarget(Movement mov, bool hasRangedFacing)

    {

        if (mov == Movement.Against || mov == Movement.Towards)

        {

            lookHere = Direction2Target() * (float)mov;

            forceRotation = true;

        }

        else if (mov == Movement.Special)

        {

            origLookPlace = transform.position;

            lookHere = Direction2(GetSpecialLookPlace().position);

            forceRotation = true;
        }

    }



    private Transform GetSpecialLookPlace()

    {

        switch (SpecialLookType)

        {

            case 1:



                int elegido = -1;



                do

                {

                    // The range has one index past the list, which, like a null entry, falls
                    // through to the target. A repeat of the last pick is rejected, so with 2
                    // places the pick is one of 0, 1, 2 minus the previous. An empty list always
                    // gives 0 and returns the target.
                    elegido = Random.Range(0, specialLookPlaces.Length + 1);

                } while (specialLookPlaces.Length > 0 && elegido == lastSpecialLookPlace);



                lastSpecialLookPlace = elegido;

                if (elegido < specialLookPlaces.Length && specialLookPlaces[elegido] != null)

                {

                    lastDistance2LookPlace = DistanceWithoutY(transform.position, specialLookPlaces[elegido].position);

                    return specialLookPlaces[elegido];

                }



                break;



            case 2:



                // Needs specialLookPlaceFocused assigned.
                lastDistance2LookPlace = DistanceWithoutY(transform.position, specialLookPlaceFocused.position);

                return specialLookPlaceFocused;



            case 3:

                int indiceMasLejano = 0;

                float distanciaMax = 0;

                for (int i = 0; i < specialLookPlaces.Length; i++)

                {

                    // Measured in 3D from the player rather than from this enemy; cases 3 and 4
                    // leave lastDistance2LookPlace at its previous value.
                    float distancia = Vector3.Distance(lvlEnemies.PlayerGObj.transform.position, specialLookPlaces[i].position);

                    if (distancia > distanciaMax)

                    {

                        distanciaMax = distancia;

                        indiceMasLejano = i;

                    }

                }

                return specialLookPlaces[indiceMasLejano];



            case 4:

                int indiceMasCercano = 0;

                float distanciaMin = Mathf.Infinity;

                for (int i = 0; i < specialLookPlaces.Length; i++)

                {

                    float distancia = Vector3.Distance(lvlEnemies.PlayerGObj.transform.position, specialLookPlaces[i].position);

                    if (distancia < distanciaMin)

                    {

                        distanciaMin = distancia;

                        indiceMasCercano = i;

                    }

                }

                return specialLookPlaces[indiceMasCercano];



        }



        // Reached by unmatched types and by case-1 misses: face the target and measure distance to
        // it.
        lastDistance2LookPlace = DistanceWithoutY(transform.position, target.position);

        return target;







    }



    /// <summary>
    /// True once travel from origLookPlace comes within 0.5 of the distance recorded at selection;
    /// a place 10 away returns true after 9.5 units. Travel is full 3D distance while the recorded
    /// one ignores Y.
    /// </summary>
    public bool Arriving2LookPlace()

    {

        return Vector3.Distance(transform.position, origLookPlace) >= lastDistance2LookPlace - 0.5f;

    }



    protected override void setNewAnimationValues(string newAnim, bool useTransitionInfo)

    {

        base.setNewAnimationValues(newAnim, useTransitionInfo);



        foreach (string refMovCond in movementConditions)

        {

            SetConditionState(refMovCond, refMovCond == newAnim);

        }

    }

    /// <summary>
    /// Returns the marked conditions to keep and switches the rest off. A condition is kept when
    /// the current animation info starts it on frame 0 or when HurtConditions holds for it.
    /// </summary>
    protected override string[] CheckLastConditions(string newAnim)
    {

        string[] ret = new string[0];

        foreach (string marked in lastCondition)

        {

            string refMarked = marked;
            // An airborne minorhurt on a non-flying enemy is promoted to hardhurt before the
            // checks.
            if (marked == "minorhurt" && !IsFlying() && !animator.GetBool("grounded"))
            {
                refMarked = "hardhurt";
                SetConditionState(marked, false);
                SetConditionState(refMarked, true);
            }

            bool bypasser = currAnimInfo != null ? startsOnFrame0(refMarked, currAnimInfo) : false;

            if (HurtConditions(refMarked, newAnim)) bypasser = true;



            if (!string.IsNullOrEmpty(refMarked) && !bypasser)

            {

                SetConditionState(refMarked, false);

            }

            else if (bypasser)

            {

                // Grows by one slot per kept condition.
                System.Array.Resize(ref ret, ret.Length + 1);

                ret[ret.Length - 1] = refMarked;

            }





        }

        return ret;

    }



    /// <summary>
    /// Enemies have no resource requirements, so both checks always pass and ConsumeCosts spends
    /// nothing.
    /// </summary>
    protected override bool meetsRequeriments(string animRef, float extraKi, float extraZeon)

    {

        return true;

    }



    protected override bool otherRequeriments(string animRef, float extraKi, float extraZeon)

    {

        return true;

    }



    public override void ConsumeCosts(int ki, int zeon)

    {



    }



    protected override string GetSkillCondition(string cancelCond)

    {

        return cancelCond;

    }



    protected override bool TransformationAllowed()

    {

        return false;

    }



    protected override float MessengerMult()

    {

        // Indexed by the dead-messenger count from persistent data, so messengersAttack needs an
        // entry for every possible count; an empty array gives 0.
        return enemyAttr.messengersAttack.Length > 0 ? enemyAttr.messengersAttack[pData.DeadMessengers()] : 0;

    }



    public void SetGrounded()

    {

        verticalSpeed = minVerticalSpeed;

        // startJumpHeight is captured only on the change into Grounded, marking the landing
        // height.
        if (jumpState != JumpState.Grounded)

        {

            startJumpHeight = transform.position.y;

        }

        jumpState = JumpState.Grounded;

    }



    public bool OnAir()

    {

        return IsFlying() || !animator.GetBool("grounded");

    }



    public float GetYDiff(Transform playerTrans)

    {

        // Positive when this enemy is above the given transform.
        return transform.position.y - playerTrans.position.y;

    }

    /// <summary>
    /// Copies jump, push, gravity and vertical-speed fields plus the grounded and fall animator
    /// flags from another controller, then calls RestoreDefaultValues.
    /// </summary>
    public void copyJumpState(EnemyAnimationController refAnimCtrl, string forceState)

    {

        collisionFlags = refAnimCtrl.collisionFlags;

        jumpState = refAnimCtrl.getJumpState();

        startJumpHeight = refAnimCtrl.startJumpHeight;

        firstJump = refAnimCtrl.firstJump;

        firstJumpHeight = refAnimCtrl.firstJumpHeight;

        pushRef = refAnimCtrl.pushRef;

        pushMov =refAnimCtrl.pushMov;

        verticalSpeed = refAnimCtrl.verticalSpeed;

        minVerticalSpeed = refAnimCtrl.minVerticalSpeed;

        justJumped = refAnimCtrl.justJumped;

        acumSlow = refAnimCtrl.acumSlow;

        alteredGravityAt = refAnimCtrl.alteredGravityAt;

        gravityMult = refAnimCtrl.gravityMult;



        animator.SetBool("grounded", refAnimCtrl.animator.GetBool("grounded"));



        animator.SetBool("fall", refAnimCtrl.animator.GetBool("fall"));



        RestoreDefaultValues();

    }



    protected override bool HurtConditions(string markedCondition, string newAnim)

    {

        // parry never keeps a hurt condition. hardhurt persists into anything but hardhurt;
        // minorhurt persists into anything but itself and hardhurt when grounded or flying, and
        // into anything but hardhurt for airborne non-flyers; launcherhurt persists unless newAnim
        // is launchstart, or always with forceOnLoop. Each hurtConditions entry persists into any
        // other animation.
        if ((newAnim == "hardhurt" && markedCondition == "minorhurt") || newAnim == "parry") return false;



        bool grounded = animator.GetBool("grounded");

        bool isHurt = (markedCondition == "hardhurt" && newAnim != "hardhurt")

            || (markedCondition == "minorhurt" && newAnim != "minorhurt" && (grounded || IsFlying()))

            || (!IsFlying() && markedCondition == "minorhurt" && newAnim != "hardhurt" && !grounded)

            || (markedCondition == "launcherhurt" && (newAnim != "launchstart" || forceOnLoop));



        foreach (string hurtCond in hurtConditions)

        {

            isHurt = isHurt || (markedCondition == hurtCond && newAnim != hurtCond);

        }

        return isHurt;

    }



    protected override void ResetLoopState(int skillNumButton, bool setButtonRelease)

    {

        // Only under the new loop system: zeroes the charge count, clears endbeam and records the
        // charging button.
        if (usesNewLoopSystem)

        {

            chargedButtonPower = 0;

            SetConditionState("endbeam", false);

            chargingButton = skillNumButton;

        }

    }



    protected override void NextLoop()

    {

        // Needs both IsDlc and the new loop system. Each loop adds one; endbeam fires when the
        // count reaches loopNums with terminateAtMaxLoops, or when resources run out with
        // terminateLoopIfNoResources; loopNums 3 ends on the third loop.
        if (pData.IsDlc && usesNewLoopSystem)

        {

            chargedButtonPower++;

            if (currAnimInfo != null)

            {

                if ((currAnimInfo.terminateAtMaxLoops && chargedButtonPower >= currAnimInfo.loopNums) || (currAnimInfo.terminateLoopIfNoResources && !CheckCurrAnimResources()))

                {

                    ActivateAnimCondition("endbeam");

                }

            }

        }

    }



    public override bool IsHidden()

    {

        // Hidden only when hidden-state checks are on and the AI reports faded.
        return checksHiddenState && enemyAttr.GetIA.IsFaded();

    }

}
