/*
 * Drives one energy-beam effect from spawn to removal. Start picks a homing target (the current
 * lock, the closest or pointed enemy, or the player) and a secondary target to face. It can also
 * move the beam onto that target, and it schedules when seeking and moving may begin. Each frame,
 * LateUpdate steers toward the target and moves along a speed vector, optionally hugging the
 * ground or sticking to the target. After TurnOff it waits for the particles to finish before
 * destroying the object. The timers timeToSeek and timeToMove gate each phase, and
 * BlockMovementAndRotation sets both to infinity to freeze the beam.
 */
using UnityEngine;

public class Kame : MonoBehaviour
{
    /// <summary>
    /// When set, LateUpdate returns right after the destroy check, so the beam never seeks, moves
    /// or rotates.
    /// </summary>
    public bool staticBeam;
    public float translationSpeedX;
    public float translationSpeedY = 1;
    public float translationSpeedZ;
    /// <summary>
    /// When set, the speed vector is rebuilt from the three speed fields every frame, so changes
    /// made elsewhere take effect; otherwise it is fixed in Start.
    /// </summary>
    public bool translationAlteredExternally = false;
    public float rotationSpeed = 1;
    public bool local = true;
    public bool blockY = false;
    /// <summary>
    /// Height above the beam from which ground rays are cast; any value above zero switches
    /// movement to ground-hugging mode.
    /// </summary>
    public float forceYOnGround = 0;
    public AttackInfo groundExploder;
    public float detectDistance = 100;
    public float detectRadius = 1;
    public bool seeksForClosestEnemy;
    public bool closestRefreshed; //true = coge el closest de la lista. False = coge el último impactado (si el closest es lockable, este último siempre lo es)
    public bool seeksForEnemy;
    public bool seeksForPlayer;
    public bool stickSeekMode;
    public bool stopsFollowOnHardHurt;
    public float waitBeforeSeek = .5f;
    public float timeToRestoreSeek = .5f;
    public bool startsAtTargetPos;
    public Vector3 startAtPosModifier;
    public Vector3 startAtPosRandom;
    public bool startsAtPosGrounded;
    public LayerMask groundLayer;
    public StartFaceTarget startsFacingAt;
    /// <summary>
    /// The beam only turns toward the secondary target when it is farther away than this.
    /// </summary>
    public float minDistance2Face;
    public bool firstFullFace = false;
    public bool rotateIfNotMoving;
    public LayerMask hitLayer;
    public float timeToRestoreMove = .5f;
    public Vector3 extraHeight = new Vector3(0, 1.5f, 0);
    public float waitBeforeMove;
    public float distanceToStopSeek;
    /// <summary>
    /// Seconds over which rotation slows down once within distanceToStopSeek; zero skips the
    /// slowdown and pauses seeking at once.
    /// </summary>
    public float smoothStopSeek;
    /// <summary>
    /// Above zero, movement runs in cycles: the beam moves for this many seconds, then pauses for
    /// timeToRestoreMove.
    /// </summary>
    public float timeToStopMove = 0;
    

    [HideInInspector]            
    public GameObject target, secondaryTarget;

    /// <summary>
    /// Game time from which homing may steer, and likewise timeToMove for movement; infinity
    /// disables each for good.
    /// </summary>
    protected float timeToSeek = Mathf.Infinity;
    protected float timeToMove = Mathf.Infinity;
    /// <summary>
    /// Set once homing has steered or the one-time facing has run, so that facing happens at most
    /// once and never overrides homing.
    /// </summary>
    protected bool rotated = false;
    private Vector3 translationVector = Vector3.zero;
    /// <summary>
    /// Time the rotation slowdown began, or -1 while none is running.
    /// </summary>
    private float smoothingRotationAt = -1;

    public enum StartFaceTarget
    {
        None,
        Player,
        ClosestEnemy,
        PointedEnemy,
        OrigenTarget
    }
    private GameObject origen;

    private LevelEnemies lvlEnemies;

    public ParticleSystem[] kameParticles;

    /// <summary>
    /// Time of the first TurnOff call; zero means the beam is still alive.
    /// </summary>
    private float destroyingAt;

    // Use this for initialization
    void Start()
    {
        lvlEnemies = LevelEnemies.GetLevelEnemies();

        // The seek flags are checked in this order and only the first one set applies; the locked
        // target wins over the fallback search.
        if (seeksForClosestEnemy)
        {
            target = GetCurrTarget();
            if (target == null)
            {
                target = GetClosestEnemy();
            }
        }
        else if (seeksForEnemy)
        {
            target = GetCurrTarget();
            if (target == null)
            {
                target = GetPointedEnemy();
            }
        }
        else if (seeksForPlayer)
        {
            target = GetPlayer();
        }

        // Without a homing target the facing choice picks the secondary target; with one, only the
        // Player choice still sets it.
        if (target == null)
        {
            switch (startsFacingAt)
            {
                case StartFaceTarget.Player:
                    if (!stopsFollowOnHardHurt || !PlayerInHardHurt())
                        secondaryTarget = GetPlayer();
                    break;
                case StartFaceTarget.ClosestEnemy:
                    secondaryTarget = GetClosestEnemy();
                    break;
                case StartFaceTarget.PointedEnemy:
                    secondaryTarget = GetPointedEnemy();
                    break;
                case StartFaceTarget.OrigenTarget:
                    secondaryTarget = GetOrigenTarget();
                    break;
            }
        }
        else if (startsFacingAt == StartFaceTarget.Player)
            secondaryTarget = GetPlayer();

        if (secondaryTarget != null)
        {
            Vector3 targetFacingAt =
                secondaryTarget.GetComponent<Collider>() != null
                    ? secondaryTarget.GetComponent<Collider>().bounds.center
                    : secondaryTarget.transform.position;
            if(blockY)
                targetFacingAt.y = transform.position.y;

            if (Vector3.Distance(targetFacingAt, transform.position) > minDistance2Face)
                LookAt(targetFacingAt, firstFullFace);
        }

        if (startsAtTargetPos && (target != null || secondaryTarget != null))
        {
            // Spawn point is the target position plus startAtPosModifier plus a random offset
            // between each startAtPosRandom component and its negation; a modifier of (0,2,0) and
            // random (1,0,1) put the beam 2 units above the target and up to 1 unit off on X and
            // Z.
            Vector3 startTargetPos = (target != null ? target.transform.position : secondaryTarget.transform.position) + startAtPosModifier + new Vector3(
                Random.Range(startAtPosRandom.x, -startAtPosRandom.x),
                Random.Range(startAtPosRandom.y, -startAtPosRandom.y),
                Random.Range(startAtPosRandom.z, -startAtPosRandom.z));

            if (blockY)
                startTargetPos.y = transform.position.y;

            if (startsAtPosGrounded)
            {
                RaycastHit groundHit = new RaycastHit();
                // Drops the point onto ground up to 50 units below, then re-adds the modifier's Y
                // so the height is measured from the ground instead of from the target.
                if (Physics.Raycast(startTargetPos, -Vector3.up, out groundHit, 50, groundLayer))
                    startTargetPos.y = groundHit.point.y + startAtPosModifier.y;
            }

            transform.position = startTargetPos;
        }

        // Both delays count from Start, so with waitBeforeMove 0.2 and waitBeforeSeek 0.5 the beam
        // flies straight for 0.3 seconds before homing.
        timeToSeek = Time.time + waitBeforeSeek;
        timeToMove = Time.time + waitBeforeMove;
        UpdateTranslationVector();
    }

    void UpdateTranslationVector()
    {
        translationVector = new Vector3(translationSpeedX, translationSpeedY, translationSpeedZ);
    }

    void SetOrigen(GameObject origenGob)
    {
        origen = origenGob;
    }

    GameObject GetOrigenTarget()
    {
        return origen == null ? null : origen.GetComponent<AnimationController>().currentTarget.gameObject;
    }

    GameObject GetClosestEnemy()
    {
        // With closestRefreshed the level's closest enemy is queried; otherwise the last faced one
        // is checked for lockability.
        if (closestRefreshed)
        {
            Transform closestEnemy = lvlEnemies.GetClosestEnemy(transform, false, lvlEnemies.maxTargetRangedDistance, false, true, true);
            return (closestEnemy != null ? closestEnemy.gameObject : null);
        }
        else
        {
            Transform lastFaced = lvlEnemies.playerInfo.GetLastFaced();
            EnemyAttributes bodyAtt = null;
            WeakSpot wS = null;
            if (lastFaced != null)
            {
                // A weak spot is judged by the lockability of its body; an object with no
                // EnemyAttributes counts as lockable.
                wS = lastFaced.GetComponent<WeakSpot>();
                if (wS)
                    bodyAtt = wS.bodyGob.GetComponent<EnemyAttributes>();
                else
                    bodyAtt = lastFaced.GetComponent<EnemyAttributes>();
                if (bodyAtt == null || bodyAtt.Lockable())
                    return lastFaced.gameObject;
                return null;
            }
        }
        return null;
    }

    GameObject GetPointedEnemy()
    {
        RaycastHit pointed = new RaycastHit();
        // Casts a sphere of detectRadius from the main camera straight ahead; only Enemy or Both
        // tags are accepted, and an enemy that cannot be locked yields null.
        if (Physics.SphereCast(Camera.main.transform.position, detectRadius, Camera.main.transform.forward, out pointed, detectDistance, hitLayer) && (pointed.collider.CompareTag("Enemy") || pointed.collider.CompareTag("Both")))
        {
            EnemyAttributes enemyAtt = pointed.collider.gameObject.GetComponent<EnemyAttributes>();
            if (enemyAtt == null || enemyAtt.canBeLocked)
                return pointed.collider.gameObject;
        }
        return null;
    }

    GameObject GetPlayer()
    {
        return LevelEnemies.GetLevelEnemies().PlayerGObj;
    }

    GameObject GetCurrTarget()
    {
        Transform curTarget = lvlEnemies.GetTarget();
        return (curTarget != null ? curTarget.gameObject : null);
    }

    public void TargetHit(Collider hit)
    {
        // Clearing the target only when it is the one hit lets the beam keep its heading instead
        // of turning back; a player-seeking beam gets the player again next frame.
        if (hit.gameObject == target)
        {
            target = null;
        }
    }

    bool PlayerInHardHurt()
    {
        return LevelEnemies.GetLevelEnemies().playerInfo.isInState("Base Layer.hardhurt");
    }

    void LateUpdate()
    {
        // After TurnOff, the beam is removed from the level list and destroyed once all particles
        // are done; until then TurnOff runs every frame to keep them stopped while the beam still
        // moves.
        if (destroyingAt > 0)
        {
            if (DestroyAvailable())
            {
                if (lvlEnemies != null)
                {
                    lvlEnemies.RemoveEffect(transform);
                }
                Destroy(gameObject);
            }
            else
            {
                TurnOff();
            }
        }

        if (staticBeam)
            return;

        // A player-seeking beam re-reads the player each frame and, with stopsFollowOnHardHurt,
        // has no target while the player is in hard hurt.
        if (seeksForPlayer)
        {
            if (stopsFollowOnHardHurt)
            {
                target = (PlayerInHardHurt() ? null : GetPlayer());
            }
            else
            {
                target = GetPlayer();
            }
        }

        if (target != null && Time.time >= timeToSeek)
        {
            rotated = true;
            Vector3 targetVect =
                target.GetComponent<Collider>() != null
                    ? target.GetComponent<Collider>().bounds.center
                    : target.transform.position;
            if (blockY)
                targetVect.y = transform.position.y;
            // Inside distanceToStopSeek rotation is slowed. With smoothStopSeek 0.5, the first
            // frame inside stores the start time, and for 0.5 seconds LookAt lowers its speed
            // toward zero. After that, seeking pauses for timeToRestoreSeek and the timer resets
            // to -1, so the cycle can repeat.
            if (Vector3.Distance(transform.position, targetVect) <= distanceToStopSeek)
            {
                if (!(smoothingRotationAt >= 0 && Time.time <= smoothingRotationAt + smoothStopSeek))
                {
                    if (smoothStopSeek > 0 && smoothingRotationAt < 0)
                    {
                        smoothingRotationAt = Time.time;
                        LookAt(targetVect);
                    }
                    else
                    {
                        timeToSeek = Time.time + timeToRestoreSeek;
                        smoothingRotationAt = -1;
                    }
                }
                else
                    LookAt(targetVect);
            }
            else
                LookAt(targetVect);
        }

        // With waitBeforeMove 0, timeToStopMove 1 and timeToRestoreMove 0.5, the beam moves until
        // second 1, pauses until 1.5, moves until 2.5, and so on; each pause also unsticks it.
        if (timeToStopMove > 0 && Time.time >= timeToMove + timeToStopMove)
        {
            timeToMove = Time.time + timeToRestoreMove;
            if (stickSeekMode && Time.time < timeToMove)
                lvlEnemies.SetSticky(this, false);
        }
        if (Time.time >= timeToMove)
        {
            // One-time turn toward the secondary target when movement starts, reading the player
            // again since it has likely moved since Start.
            if (secondaryTarget != null && !rotated)
            {
                rotated = true;
                if (startsFacingAt == StartFaceTarget.Player)
                    secondaryTarget = GetPlayer();
                Vector3 secondTargetFacingAt =
                    secondaryTarget.GetComponent<Collider>() != null
                        ? secondaryTarget.GetComponent<Collider>().bounds.center
                        : secondaryTarget.transform.position;
                if (blockY)
                    secondTargetFacingAt.y = transform.position.y;
                if (Vector3.Distance(secondTargetFacingAt, transform.position) > minDistance2Face)
                    LookAt(secondTargetFacingAt);
            }

            // Stick mode glues the beam to the target's collider center (or position) each frame and marks it
            // sticky; every other moving frame marks it not sticky.
            if (stickSeekMode && target != null)
            {
                transform.position = target.GetComponent<Collider>() != null ? target.GetComponent<Collider>().bounds.center : target.transform.position;
                lvlEnemies.SetSticky(this, true);
            }
            else
            {
                lvlEnemies.SetSticky(this, false);
                if (translationAlteredExternally)
                    UpdateTranslationVector();
                if (forceYOnGround > 0)
                {
                    RaycastHit hitGround = new RaycastHit();
                    // Casts along this frame's displacement from forceYOnGround above, as long as
                    // that displacement; ground in the way means a slope or wall, so the beam is
                    // snapped there, frozen and the exploder triggered.
                    if (Physics.Raycast(transform.position + Vector3.up * forceYOnGround, (local ? transform.TransformDirection(translationVector) : translationVector) * Time.deltaTime, out hitGround, Vector3.Distance(transform.position, transform.position + (local ? transform.TransformDirection(translationVector) : translationVector) * Time.deltaTime), groundLayer))
                    {
                        transform.position = hitGround.point;
                        BlockMovementAndRotation();
                        if (groundExploder != null)
                            groundExploder.SelfDestroy();
                    }
                    else
                        Translate();

                    // After moving, the beam is dropped onto ground within 50 units below; no
                    // ground means it left the floor, which also freezes it and triggers the
                    // exploder.
                    if (Physics.Raycast(transform.position + Vector3.up * forceYOnGround, -Vector3.up, out hitGround, 50, groundLayer))
                    {
                        transform.position = hitGround.point;
                    }
                    else
                    {
                        BlockMovementAndRotation();
                        if (groundExploder != null)
                            groundExploder.SelfDestroy();
                    }
                }
                else
                    Translate();
            }
        }
        else if (rotateIfNotMoving && secondaryTarget != null)
        {
            Vector3 secondTargetFacingAt =
                secondaryTarget.GetComponent<Collider>() != null
                    ? secondaryTarget.GetComponent<Collider>().bounds.center
                    : secondaryTarget.transform.position;
            if (blockY)
                secondTargetFacingAt.y = transform.position.y;
            LookAt(secondTargetFacingAt, firstFullFace);
        }

    }

    void Translate()
    {
        // In local mode the speed vector is in the beam's own axes, so homing rotation bends the
        // path; otherwise it moves along world axes.
        if (local)
            transform.Translate(translationVector * Time.deltaTime);
        else
            transform.Translate(translationVector * Time.deltaTime, Space.World);
    }

    public void BlockMovementAndRotation()
    {
        // With both times at infinity no time check in LateUpdate passes again, including the move
        // cycle, so the freeze is permanent.
        timeToSeek = timeToMove = float.PositiveInfinity;
        if (lvlEnemies == null)
            lvlEnemies = LevelEnemies.GetLevelEnemies();
        if (lvlEnemies != null)
        {
            lvlEnemies.SetSticky(this, false);
        }
    }

    void LookAt(Vector3 targetPos, bool instant = false)
    {
        // Speed is a per-frame Slerp fraction, not scaled by deltaTime, and instant uses 1 to
        // snap. During the slowdown it falls linearly: speed 0.8 with smoothStopSeek 0.5 gives 0.4
        // at 0.25 seconds in.
        float curRot = instant ? 1 : smoothingRotationAt > 0 ? Mathf.Lerp(rotationSpeed, 0, (Time.time - smoothingRotationAt) / smoothStopSeek) : rotationSpeed;
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(targetPos - transform.position), curRot);
    }

    public void TurnOff()
    {
        // Only the first call records the time, so the repeated calls from LateUpdate never push
        // the deadline back.
        if (destroyingAt == 0)
            destroyingAt = Time.time;
        foreach (ParticleSystem ps in kameParticles)
        {
            ps.Stop();
        }
    }
    bool DestroyAvailable()
    {
        foreach (ParticleSystem part in kameParticles)
        {
            // A system keeps the beam alive while it still plays and its duration, counted from
            // the first TurnOff, hasn't passed.
            if (part.isPlaying && part.duration + destroyingAt > Time.time)
                return false;
        }
        return true;
    }
}
