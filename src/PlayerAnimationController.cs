/*
 * Drives the player's CharacterController and Animator every frame from keyboard and pad input.
 * Update turns the two input axes into a direction relative to the camera. It then sweeps for
 * enemies ahead, handles dizziness, walks to a push spot and pushes, runs charges and beam
 * release, rotates, smooths Speed, switches targets and uses consumables. The ApplyGravity
 * override does the vertical side: jump and fall states, ground probing for step sounds, moving
 * platforms, slides and fracturing floors. It then builds a single Move that combines air input,
 * slide push and external push. FaceTarget and LookAt only queue a rotation through forceRotation
 * and alternativeRotation, and the next Update applies it. Cost checks gate animations on ki,
 * zeon, the sealed state and cooldowns. ConsumeCosts then charges the costs, and many branches
 * split on pData.IsDlc.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PlayerAnimationController : AnimationController
{
	/// <summary>
	/// Damping time in seconds passed to animator.SetFloat("Direction") in Update.
	/// </summary>
	public float DirectionDampTime = 0.25f;

	protected Camera cam;

	/// <summary>
	/// Helper object created in Awake. ApplyGravity puts it at the camera's x/z at the player's
	/// height with the camera's rotation, so air input turns into world space from a level
	/// viewpoint.
	/// </summary>
	protected GameObject FixedCameraPos;

	/// <summary>
	/// When set, this replaces the main camera as the input reference in TransformCamDirection and
	/// ApplyGravity. This controller destroys it when it is replaced and on quit.
	/// </summary>
	protected GameObject inputCameraPos;

	/// <summary>
	/// Jump ceilings measured above startJumpHeight. When firstJump is set the limit is doubleJump.
	/// Otherwise the jump turns to GoingDown at maxJumpWithoutInput, extended to maxJumpWithInput
	/// while jump is held.
	/// </summary>
	public float jumpMovementSpeed = 10f, jumpVerticalSpeed = 10f,
		        maxJumpWithoutInput = 8f, maxJumpWithInput = 11f,
				doubleJump = 4f;

	/// <summary>
	/// Units per second by which air input carried over from earlier frames fades once the stick is
	/// released. Below 0.1 it snaps to zero.
	/// </summary>
	public float jumpSlowdown = 1f;
	public float slideSpeed = 0.2f;

	public AudioClip dodgeSound;
	public GameObject recuperationEffect;

	/// <summary>
	/// Air input from the previous ApplyGravity step, kept so that released input decays. Landing
	/// clears both.
	/// </summary>
	protected float lastGravityV = 0, lastGravityH = 0;
	private PushObject movingObject;
	private bool inPositionToMove;

	/// <summary>
	/// Speed smoothed on the previous frame. Update compares it with the new input to decide
	/// whether to ease in.
	/// </summary>
	protected float lastSpeed = 0;
	public float speedUpTime = 4f;
	/// <summary>
	/// Time before which "fly" cannot begin. Dodging resets it, and ending a fly or a failed ki
	/// payment pushes it forward.
	/// </summary>
	protected float speedingAt;
	/// <summary>
	/// Set when speed drops. It is cleared only on a frame where the speed does not change, and
	/// while it is set, easing applies only to a drop to zero.
	/// </summary>
	protected bool decreasingSpeed;
	/// <summary>
	/// One-frame request to snap rotation, set by FaceTarget and LookAt. Update consumes it and
	/// clears it.
	/// </summary>
	protected bool forceRotation;
	public float acceleration = 2f;

	/// <summary>
	/// Snap rotation used together with forceRotation. Identity means "no override; use the input
	/// direction".
	/// </summary>
	protected Quaternion alternativeRotation = Quaternion.identity;

	/// <summary>
	/// Height where the first jump or a detected fall began. GetCameraHeight uses it once firstJump
	/// is cleared.
	/// </summary>
	protected float firstJumpHeight;
	private bool wasFirstJump = true;

	public float fallDistance = 1f;

	public float dashSpeed = 1f;
	/// <summary>
	/// Cache of the last ground tag and sound index, so step clips are reassigned only when the
	/// ground changes or the manager asks for it.
	/// </summary>
	protected string lastStepTag = "Untagged";
	protected int lastClip = -1;
	/// <summary>
	/// Multiplier for the next ConsumeCosts only. DecreaseNextCost sets it to 0.5, and ConsumeCosts
	/// always puts it back to 1.
	/// </summary>
	protected float costsMult = 1f;

	protected PlayerAttributes playerAttr;
	protected PlayerBehaviour pBehaviour;
	protected IA movingToEnemy;

	public LayerMask bossCollLayer;
	public LayerMask groundLayer;

	[HideInInspector] public bool block;

	private float camHeightMult = 1f;

	public bool updateLayer = true;

	/// <summary>
	/// Refilled every Update by three capsule sweeps ahead of the player, from near to far.
	/// EnemiesInCube1..3 return these lists, and copyJumpState shares the list references between
	/// controllers.
	/// </summary>
	protected List<EnemyAttributes> cubeEnemies1 = new List<EnemyAttributes>(),
		cubeEnemies2 = new List<EnemyAttributes>(), cubeEnemies3 = new List<EnemyAttributes>();

	/// <summary>
	/// Command names for consumable slots. Update indexes this array by pData.assignedConsumable
	/// position, so that array must not be longer than four.
	/// </summary>
	protected string[] useCmd = new string[4] { "use1", "use2", "use3", "use4" };

	/// <summary>
	/// 0 means no charge, 1 is a normal charge and 2 is the charge started from deathstate by
	/// ChargelikeDive, which ends in "dive".
	/// </summary>
	protected int isCharging;
	protected bool isLaunching;
	protected float lastAlteredHeight = 0;

	protected StepSoundManager stepMgr;
	protected Vector2 lastDizzyPad;
	protected Transform lastFacedTarget;
	protected Vector3 lastGravityPos;
	/// <summary>
	/// While Time.time is below this value, ApplyGravity ignores air input. Slides set it half a
	/// second ahead.
	/// </summary>
	protected float inputBlockedUntil;
	/// <summary>
	/// Whether each right-stick axis was past 0.3 on the last frame. Target switching reacts only
	/// to the frame an axis crosses from neutral.
	/// </summary>
	private bool lastRStickX, lastRStickY;
	private bool transformationIsAllowed;
	private bool doubleJAvailable;
	private bool init;
	/// <summary>
	/// 0 charges straight along the facing direction. Any other value runs the teleport-style
	/// charge toward the target in StartCharge and Update.
	/// </summary>
	private int chargeStyle;
	protected bool isActive;

	private Vector3 inputDir;
	private EnemyAnimationController chargedEnemy;

	/// <summary>
	/// Death state timing and costs. Entering costs deathBurstCost zeon once. After
	/// deathBurstDuration seconds, staying costs deathPressedCost zeon per second while the key is
	/// held.
	/// </summary>
	protected float deathStateTriggeredAt;
	public GameObject deathStateBurst;
	public Transform deathTransform;
	public ParticleSystem[] deathStateParticles;
	private float deathPressedCost = 700f, deathBurstCost = 2100f, deathBurstDuration = 2f;

	/// <summary>
	/// Zero means no walk target. Update walks the player to movingPos and then sets
	/// inPositionToMove.
	/// </summary>
	private Vector3 movingPos = Vector3.zero;
	private Vector3 groundPos = Vector3.zero;
	/// <summary>
	/// Sum of ExternalPush calls since the last ApplyGravity step, which applies it once and then
	/// clears it.
	/// </summary>
	private Vector3 externalPush = Vector3.zero;

	/// <summary>
	/// Fracture lookup cached by the ground collider's transform, so GetFracture's parent walk runs
	/// only when the ground object changes.
	/// </summary>
	private FractureTrigger fractureObj;
	private Transform lastFracture;

	// Use this for initialization
	void Awake()
	{
		// The base setup runs first. LoadSkills must come after the GetComponent calls because it
		// reads playerAttr.isTheBearer.
		base.Awake();
		cam = Camera.main;
		FixedCameraPos = new GameObject("FixedCameraPos");
		playerAttr = GetComponent<PlayerAttributes>();
		pBehaviour = GetComponent<PlayerBehaviour>();
		init = true;

		UpdateSlashAmount();
		LoadSkills();

		doubleJAvailable = true;
		stepMgr = StepSoundManager.GetStepSoundManager();

		CanTransform();
	}

	private void OnEnable()
	{
		CheckDoubleJump();
	}

	/// <summary>
	/// Only outside the DLC mode does the animator receive the double-jump flag.
	/// </summary>
	public void CheckDoubleJump()
	{
		if (!pData.IsDlc)
		{
			SetConditionState("doubleJAvailable", doubleJAvailable);
		}
	}

	/// <summary>
	/// Setting a non-zero position makes Update steer the player there. Zero ends the walk.
	/// </summary>
	public void SetMovingPos(Vector3 movPos)
	{
		inPositionToMove = false;
		movingPos = movPos;
	}

	public bool PlayerWalkingToPos()
	{
		return !inPositionToMove && movingPos != Vector3.zero;
	}

	public void StartPush(PushObject pushObj)
	{
		// Passing the object already being pushed does not restart the walk to its push position.
		if (pushObj != movingObject)
		{
			movingObject = pushObj;
			SetMovingPos(movingObject.GetPlayerMovePosition());
		}
	}

	public void StopPush(PushObject pushObj)
	{
		if (IsMovingObject(pushObj))
		{
			inPositionToMove = false;
			movingObject = null;
			// The animator is written only while the object is active.
			if (gameObject.activeSelf)
				animator.SetBool("pushing", false);
		}
	}

	public bool IsMovingObject(PushObject pushObj)
	{
		return movingObject == pushObj;
	}

	private Vector3 GetDir(float h, float v)
	{
		// Scales the input so the larger axis becomes ±1 and the other keeps its ratio, giving a
		// square rather than circular direction. Example: h=0.5, v=-0.25 gives (1, 0, -0.5). Equal
		// magnitudes take the last branch, which gives ±1 on both axes, or zero when both are
		// zero, so it never divides by zero.
		float absH = Mathf.Abs(h), absV = Mathf.Abs(v);
		
		if (absH > absV)
			return new Vector3(1 * Mathf.Sign(h), 0, absV / absH * Mathf.Sign(v));
		else if (absH < absV)
			return new Vector3(absH / absV * Mathf.Sign(h), 0, 1 * Mathf.Sign(v));
		else
			return new Vector3(absH > 0 ? Mathf.Sign(h) : 0, 0, absV > 0 ? Mathf.Sign(v) : 0);
	}

	private void Update()
	{
		// A blocked controller skips everything, including the base update.
		if (block)
			return;

		if (pData.IsDlc)
			UpdateDeathState();

		base.Update();

		float h = GetAxis("Horizontal"), v = GetAxis("Vertical");
		Vector3 unitaryInput = GetDir(h, v);

		// Outside the DLC mode, input is digital full strength. In the DLC mode, an analog
		// strength scales the square direction.
		if (!pData.IsDlc)
		{
			h = unitaryInput.x;
			v = unitaryInput.z;
		}
		else
		{
			// Past 0.9 horizontally or 0.8 vertically the strength is full. Between 0.35 and those
			// limits it maps linearly: with a largest axis of 0.625, (0.625-0.35)/0.55 = 0.5,
			// which lerps to 0.675. Below 0.35 the current animator Speed eases toward 0.35 at a
			// rate of 3.5 per second.
			float analogStrength = Mathf.Abs(h) > 0.9f || Mathf.Abs(v) > 0.8f ? 1 :
				Mathf.Abs(h) > 0.35f || Mathf.Abs(v) > 0.35f ? Mathf.Lerp(0.35f, 1, (Mathf.Max(Mathf.Abs(h), Mathf.Abs(v)) - 0.35f) / (0.9f - 0.35f)) :
				Mathf.Lerp(animator.GetFloat("Speed"), 0.35f, Time.deltaTime * 3.5f);

			h = unitaryInput.x * analogStrength;
			v = unitaryInput.z * analogStrength;
		}

		// A flattened, camera-relative aim. With no input it falls back to the current forward,
		// which FaceTarget's PressNClosest uses to detect "no stick input".
		inputDir = cam.transform.TransformDirection(h, 0, v);
		inputDir.y = 0;
		inputDir.Normalize();

		if (inputDir == Vector3.zero)
		{
			inputDir = transform.forward;
		}

		// Each sweep casts a vertical capsule from 8 units above to 8 below. It is pushed forward
		// along inputDir (2.05, 6.65 or 19.682) with radius 2, 5 or 13 and swept up to
		// maxTargetRangedDistance. Only "Enemy"-tagged hits with EnemyAttributes are kept.
		cubeEnemies1.Clear();
		RaycastHit[] hitz = Physics.CapsuleCastAll(transform.position + Vector3.up * 8f + inputDir * 2.05f,
			transform.position + Vector3.up * -8f + inputDir * 2.05f, 2f, inputDir, lvlEnemies.maxTargetRangedDistance, (int)lvlEnemies.enemiesWithoutAlwaysLayer);
		foreach (RaycastHit hit in hitz)
		{
			if (hit.collider.CompareTag("Enemy"))
			{
				EnemyAttributes ea = hit.transform.GetComponent<EnemyAttributes>();
				if (ea != null)
					cubeEnemies1.Add(ea);
			}
		}

		cubeEnemies2.Clear();
		// The middle sweep uses a wider capsule, radius 5, centred 6.65 ahead.
		hitz = Physics.CapsuleCastAll(transform.position + Vector3.up * 8f + inputDir * 6.65f,
			transform.position + Vector3.up * -8f + inputDir * 6.65f, 5f, inputDir, lvlEnemies.maxTargetRangedDistance, (int)lvlEnemies.enemiesWithoutAlwaysLayer);
		foreach (RaycastHit hit in hitz)
		{
			if (hit.collider.CompareTag("Enemy"))
			{
				EnemyAttributes ea = hit.transform.GetComponent<EnemyAttributes>();
				if (ea != null)
					cubeEnemies2.Add(ea);
			}
		}

		cubeEnemies3.Clear();
		// The far sweep uses radius 13, centred 19.682 ahead.
		hitz = Physics.CapsuleCastAll(transform.position + Vector3.up * 8f + inputDir * 19.682f,
			transform.position + Vector3.up * -8f + inputDir * 19.682f, 13f, inputDir, lvlEnemies.maxTargetRangedDistance, (int)lvlEnemies.enemiesWithoutAlwaysLayer);
		foreach (RaycastHit hit in hitz)
		{
			if (hit.collider.CompareTag("Enemy"))
			{
				EnemyAttributes ea = hit.transform.GetComponent<EnemyAttributes>();
				if (ea != null)
					cubeEnemies3.Add(ea);
			}
		}

		// While dizzy, moving the stick more than 0.65 from last frame's reading calls ReduceDizzy
		// once per frame, checking x before y. Example: flicking h from -1 to 1 counts. The
		// reading resets to zero when not dizzy, so the first dizzy frame compares against
		// neutral.
		if (gameObject.activeSelf && !pData.IsDlc && IsAnimCondition("dizzy"))
		{
			if (Mathf.Abs(lastDizzyPad.x - h) > 0.65f)
			{
				playerAttr.ReduceDizzy();
			}
			else if (Mathf.Abs(lastDizzyPad.y - v) > 0.65f)
			{
				playerAttr.ReduceDizzy();
			}

			lastDizzyPad = new Vector2(h, v);
		}
		else
		{
			lastDizzyPad = Vector2.zero;
		}

		if (!inPositionToMove && movingPos != Vector3.zero)
		{
			// Height is matched so that only horizontal distance counts.
			movingPos.y = transform.position.y;

			// Within 0.3 units the player snaps onto the spot, faces the pushed object, and has
			// speed and input cleared so it stands still.
			if (Vector3.Distance(transform.position, movingPos) < 0.3f)
			{
				transform.position = movingPos;
				if (movingObject != null)
				{
					Vector3 lookMePos = new Vector3(movingObject.transform.position.x, transform.position.y, movingObject.transform.position.z);
					transform.rotation = Quaternion.LookRotation(lookMePos - transform.position);
				}
				v = h = 0;

				SetMovingPos(Vector3.zero);
				StopSpeed();
				inPositionToMove = true;
			}
			else
			{
				// The player faces the spot and the world direction is turned back into
				// camera-space h/v. The rest of Update then moves the player through the same
				// input path.
				Vector3 moveDirection = movingPos - transform.position;
				moveDirection.Normalize();

				transform.rotation = Quaternion.LookRotation(moveDirection);
				moveDirection = cam.transform.InverseTransformDirection(moveDirection);

				h = moveDirection.x;
				v = moveDirection.z;
			}
		}

		// Once in position the player keeps facing the object. Only in the "pushloop" state is
		// stick input given to getPressedDirection: 0 pushes, 1 pulls back. Input is then zeroed
		// so the player itself does not walk.
		if (movingObject && inPositionToMove)
		{
			animator.SetBool("pushing", true);

			if (movingObject != null)
			{
				Vector3 lookPositionReal = movingObject.GetPlayerMovePosition();
				lookPositionReal.y = transform.position.y;

				Vector3 lookMePos = new Vector3(movingObject.transform.position.x, transform.position.y, movingObject.transform.position.z);
				transform.rotation = Quaternion.LookRotation(lookMePos - transform.position);

				if ((v != 0 || h != 0) && this.isInState("pushloop"))
				{
					int result = movingObject.getPressedDirection(cam.transform.TransformDirection(new Vector3(h, 0, v)));

					if (result == 0)
						movingObject.Push();
					else if (result == 1)
						movingObject.UnPush();

					v = h = 0;
				}
			}
		}

		if (IsCharging())
		{
			RaycastHit enemyHit;
			float maxDistance = 4f;

			// Teleport-style charge: moves toward the target by at most 4 units per frame. Once
			// closer than 4, a normal charge stops 0.5 short (only if more than 1 away) and a
			// deathstate charge covers the full gap, then the charge ends.
			if (chargeStyle == 1 && currentTarget != null)
			{
				float speedMovement = Mathf.Min(DistanceWithoutY(transform.position, currentTarget.position), maxDistance);

				if (speedMovement < maxDistance)
				{
					if (isCharging == 1 && speedMovement > 1)
						charController.Move(Direction2(currentTarget.transform.position, GetRefTransform().position, true) * (speedMovement - 0.5f));
					else if (isCharging == 2)
						charController.Move(Direction2(currentTarget.transform.position, GetRefTransform().position, true) * speedMovement);

					ForceStopCharge();
				}
				else
				{
					charController.Move(Direction2(currentTarget.transform.position, GetRefTransform().position, true) * speedMovement);
				}

				// An enemy-layer hit within 4 units that stepMgr does not know as ground (index
				// -1) also ends the charge.
				if (Physics.Raycast(transform.position + Vector3.up, Direction2(currentTarget.transform.position, GetRefTransform().position, true), out enemyHit, maxDistance, lvlEnemies.enemiesLayer)
					&& stepMgr.GetSoundIndex(enemyHit) == -1)
				{
					ForceStopCharge();
				}
			}
			else if(Physics.Raycast(transform.position + Vector3.up, transform.forward, out enemyHit, maxDistance, lvlEnemies.enemiesLayer)
				&& stepMgr.GetSoundIgnoringTerrainAndForced(enemyHit) == -1)
			{
				ForceStopCharge();
			}
		}

		// A chargingButton index above 3 stands for the transformation key, otherwise it is a
		// skill slot. Outside the DLC mode, release always ends the beam. In the DLC mode it ends
		// only if the animation sets terminateWhenButtonRelease.
		if (chargingButton >= 0)
		{
			if (!pData.IsDlc || (currAnimInfo != null && currAnimInfo.terminateWhenButtonRelease))
			{
				if (chargingButton > 3 ? !lvlEnemies.GetKey("transformation", PressStyle.ANY) : !lvlEnemies.GetKey(skillCmd[chargingButton], PressStyle.ANY))
				{
					SetConditionState("endbeam", true);
					chargingButton = -1;
				}
			}
		}

		float speedXZ = Mathf.Max(Mathf.Abs(h), Mathf.Abs(v));

		target = GetTarget();
		// A nearby target is worked out only when standing still or auto-rotating. The last faced
		// target is preferred over a fresh closest search.
		closestTarget = speedXZ == 0 || autoRotates ? (lastFacedTarget != null ? lastFacedTarget : lvlEnemies.GetClosestEnemy(transform, false, lvlEnemies.maxTargetMeleeDistance, false, false, false, true))
			: null;

		// Movement is zero while commands are locked. Any real input cancels a queued
		// alternativeRotation.
		Vector3 directionMove = commandController.CanControl ? TransformCamDirection(h, v) : Vector3.zero;
		directionMove.y = 0;
		directionMove.Normalize();
		if (directionMove != Vector3.zero)
			alternativeRotation = Quaternion.identity;
		// No free rotation while walking to a push spot.
		if (!movingObject || inPositionToMove)
		{
			if (directionMove != Vector3.zero || alternativeRotation != Quaternion.identity || autoRotates)
			{
				if (allowsRotation || forceRotation)
				{
					// forceRotation snaps at once, to alternativeRotation or else to the input
					// direction. Otherwise the player turns smoothly at rotationSpeed times
					// animRotationMult.
					if (!autoRotates)
					{
						transform.rotation = forceRotation ? (alternativeRotation != Quaternion.identity ? alternativeRotation : Quaternion.LookRotation(directionMove)) :
							Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(directionMove),
							Time.deltaTime * rotationSpeed * animRotationMult);
					}
					else if (target != null && !TargetFly(currentTarget))
					{
						// Auto-rotation follows the locked target, then the closest one, and skips
						// flying enemies. Coming within 1 unit switches auto-rotation off.
						if (Vector3.Distance(TransformToSelfY(target.position), transform.position) < 1)
						{
							autoRotates = false;
						}
						else
						{
							transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(
								TransformToSelfY(target.position) - transform.position), Time.deltaTime * rotationSpeed * animRotationMult);
						}
					}
					else if (autoRotates && closestTarget != null && !TargetFly(closestTarget))
					{
						if (Vector3.Distance(TransformToSelfY(closestTarget.position), transform.position) < 1)
						{
							autoRotates = false;
						}
						else
						{
							transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(
								TransformToSelfY(closestTarget.position) - transform.position), Time.deltaTime * rotationSpeed * animRotationMult);
						}
					}
				}
			}
		}

		// Both rotation overrides last one frame.
		forceRotation = false;
		alternativeRotation = Quaternion.identity;

		if (!lvlEnemies.IsPaused && (lvlEnemies.playerHasControl || PlayerWalkingToPos()))
		{
			if (gameObject.activeSelf)
			{
				// Easing factor clamped to [0,1]. Example: acceleration 2 at a deltaTime of 0.016
				// gives 0.032 per frame.
				float lerpTime = acceleration * Time.deltaTime;

				if (lerpTime > 1) lerpTime = 1;
				else if (lerpTime < 0) lerpTime = 0;

				// Speed rising from 0 to 1 eases to 0.032 on that frame. A drop to a non-zero
				// speed applies at once, and a drop to zero eases out. Any drop also stops "fly"
				// outside the DLC mode.
				if (speedXZ != lastSpeed)
				{
					if (speedXZ < lastSpeed)
					{
						decreasingSpeed = true;
						if (!pData.IsDlc)
							animator.SetBool("fly", false);
					}
					if (Mathf.Abs(speedXZ - lastSpeed) >= 0.001f && (!decreasingSpeed || speedXZ == 0))
						speedXZ = Mathf.Lerp(lastSpeed, speedXZ, lerpTime);
				}
				else
					decreasingSpeed = false;

				SetFloatState("Speed", speedXZ);

				if (playerAttr.IsDodging)
					speedingAt = 0;

				if (!pData.IsDlc)
				{
					// "fly" needs dodge held, movement that is not slowing, and Time.time past
					// speedingAt. When it ends, a 1.5-second wait is set before it can start
					// again.
					bool fast = Time.time > speedingAt && speedXZ > 0 && speedXZ >= lastSpeed && commandController.GetKey("dodge", PressStyle.ANY);

					if(!fast && animator.GetBool("fly"))
						speedingAt = Time.time + 1.5f;

					animator.SetBool("fly", fast);
				}
				else
				{
					// deathIdle blends toward 1 or 0 at a rate of 3 per second, so the idle pose
					// fades rather than switches.
					animator.SetBool("deathstate", deathState);
					animator.SetFloat("deathIdle", Mathf.Lerp(animator.GetFloat("deathIdle"), deathState ? 1 : 0, Time.deltaTime * 3f));
				}
			}

			// Stores the smoothed value, so next frame's easing continues from it.
			lastSpeed = speedXZ;

			if (gameObject.activeSelf && !pData.IsDlc)
				animator.SetFloat("Direction", h, DirectionDampTime, Time.deltaTime);

			//Pad section
			float rStickX = InputManager.GetRStickXAxis(), rStickY = InputManager.GetRStickYAxis();
			bool rStickXHigh = Mathf.Abs(rStickX) > 0.3f, rStickYHigh = Mathf.Abs(rStickY) > 0.3f;

			// The keyboard next-target toggles the lock. The pad version also resets the camera
			// when nothing is found. A right-stick flick passes only the axes that just crossed
			// 0.3, and both must have been neutral last frame.
			if (commandController.GetKeyWithoutPad("nexttarget", PressStyle.DOWN))
				LockTarget(false);
			else if (commandController.GetPadOnlyKey("nexttarget", PressStyle.DOWN))
				LockTarget(true);
			else if ((rStickXHigh || rStickYHigh) && !lastRStickY && !lastRStickX)
				LookForTarget(rStickXHigh != lastRStickX ? rStickX : 0, rStickYHigh != lastRStickY ? rStickY : 0);
			else if (commandController.GetKeyWithoutPad("restorecamera", PressStyle.DOWN))
				LookForTarget();

			lastRStickX = rStickXHigh;
			lastRStickY = rStickYHigh;

			// A slot is used on the press frame, or while held if an item was used within the last
			// 1.5 seconds. The third argument says whether the slot holds an item with a count
			// above zero.
			bool lastFrameConsumableOn = false;

			if (!lvlEnemies.IsPaused && lvlEnemies.playerHasControl)
			{
				for (int i = 0; i < pData.assignedConsumable.Length; i++)
				{
					bool keyDown = commandController.GetKey(useCmd[i], PressStyle.DOWN);
					if (keyDown || (lvlEnemies.usingItem > Time.time - 1.5f && commandController.GetKey(useCmd[i], PressStyle.ANY)))
					{
						lvlEnemies.UseConsumable(true, i, pData.assignedConsumable[i] != -1 && pData.getGear(pData.assignedConsumable[i]).amount > 0, keyDown);
						lastFrameConsumableOn = true;
					}
				}

				// If no slot fired this frame but an item was in use, it is switched off once.
				if (lvlEnemies.usingItem > 0 && !lastFrameConsumableOn)
				{
					lvlEnemies.UseConsumable(false); //Turn off on last frame
				}
			}
		}
	}

	private void UpdateDeathState()
	{
		// While in the state, the particles stop when the key is up and the burst is within 0.5
		// seconds of ending. After the burst, each frame needs the key held and 700 zeon per
		// second (about 11.7 per frame at 60 fps), or the state ends. A fresh press while in the
		// state falls through to the second branch, which can fire a new burst.
		if (deathState && !commandController.GetKey("transformation", PressStyle.DOWN))
		{
			if (deathStateTriggeredAt + deathBurstDuration - 0.5f < Time.time && !commandController.GetKey("transformation", PressStyle.ANY))
			{
				foreach (ParticleSystem ps in deathStateParticles)
					ps.enableEmission = false;
			}

			if (deathStateTriggeredAt + deathBurstDuration < Time.time)
			{
				if (!commandController.GetKey("transformation", PressStyle.ANY) || !playerAttr.TryConsumeZeon(deathPressedCost * Time.deltaTime))
				{
					SetDeathState(false, false);
				}
			}
		}
		else if (pBehaviour.CanControl && TransformationAllowed() && !lvlEnemies.IsPaused && deathStateTriggeredAt + 0.5f < Time.time
			&& commandController.GetKey("transformation", PressStyle.DOWN) && playerAttr.TryConsumeZeon(deathBurstCost))
		{
			SetDeathState(true, true);
		}
	}

	protected virtual void StopDodge()
	{
		pBehaviour.FinishDodge();
	}

	private void SetDeathState(bool b, bool setTriggerTime)
	{
		deathState = b;

		// Stamping the trigger time also pauses death regeneration until the burst ends.
		if (setTriggerTime)
		{
			deathStateTriggeredAt = Time.time;
			lvlEnemies.StopDeathRegenUntil(deathStateTriggeredAt + deathBurstDuration);
		}

		// The burst effect appears only when entering, parented to deathTransform with its prefab
		// rotation turned to match the player.
		if (b)
			SpawnEffect(deathStateBurst, Vector3.zero, transform.rotation * deathStateBurst.transform.rotation, deathTransform, false);

		foreach (ParticleSystem ps in deathStateParticles)
			ps.enableEmission = b;
	}

	private void DeathTriggered()
	{
		// Runs after a zeon payment in ConsumeCosts. It ends the death state unless the
		// transformation key is still held.
		if (!commandController.GetKey("transformation", PressStyle.ANY))
			SetDeathState(false, false);
	}

	protected override string GetSkillCondition(string cancelCond)
	{
		if (cancelCond.StartsWith("skill"))
		{
			int skillNum = int.Parse(cancelCond.Substring(5));
		}

		return cancelCond;
	}

	protected Vector3 TransformCamDirection(float h, float v)
	{
		// Uses the replacement input camera when one is set.
		return inputCameraPos != null ? inputCameraPos.transform.TransformDirection(new Vector3(h, 0, v)) :
			cam.transform.TransformDirection(new Vector3(h, 0, v));
	}
	public void SetTarget(Transform newTarget)
	{
		lvlEnemies.SetTarget(newTarget);
	}

	public Transform GetTarget()
	{
		return lvlEnemies.GetTarget();
	}

	public void LookForTarget()
	{
		// Cycling does nothing unless a target is already locked.
		if (GetTarget() != null)
			SetTarget(lvlEnemies.GetNextEnemy(GetTarget(), transform, lvlEnemies.maxTargetRangedDistance, true));
	}

	public void LookForTarget(float xInput, float yInput)
	{
		if (GetTarget() != null)
			SetTarget(lvlEnemies.PadNextEnemy(GetTarget(), transform, xInput, yInput));
	}

	/// <summary>
	/// Works as a toggle: an existing lock is cleared. Otherwise the closest enemy within ranged
	/// distance is locked, and the pad variant resets the camera once if there is none.
	/// </summary>
	public void LockTarget(bool restoreCamIfNullTarget)
	{
		if (GetTarget() != null)
		{
			SetTarget(null);
			return;
		}

		Transform newTarget = lvlEnemies.GetClosestEnemy(transform, true, lvlEnemies.maxTargetRangedDistance, false, true, true, true);

		if (restoreCamIfNullTarget && newTarget == null)
			lvlEnemies.BackCamOnce();
		else
			SetTarget(newTarget);
	}

	/// <summary>
	/// Each Movement mode either turns at once or queues a snap for the next Update through
	/// forceRotation and alternativeRotation. It records lastFacedTarget, which Update and
	/// StartCharge prefer. A locked target with ranged facing overrides every mode.
	/// </summary>
	public override void FaceTarget(Movement mov, bool hasRangedFacing)
	{
		float sphereRadius = 0.75f;
		float maxDistance = 20f;

		if (hasRangedFacing && lvlEnemies.GetTarget() != null)
		{
			target = lvlEnemies.GetTarget();
			transform.rotation = Quaternion.LookRotation(Direction2Target());
			SetLastFacedTarget(target);
		}
		else if (mov == Movement.PointedPressedClosest)
		{
			GameObject sphereCastedGob = null;
			RaycastHit spherecastHit = new RaycastHit();

			// Aims from the camera: a 0.75-radius sphere cast up to 20 units on the enemies layer.
			// An "Enemy" or "Both" hit counts if it has no EnemyAttributes or is lockable.
			if (Physics.SphereCast(Camera.main.transform.position, sphereRadius, Camera.main.transform.forward,
				out spherecastHit, maxDistance, lvlEnemies.enemiesLayer))
			{
				EnemyAttributes ea = spherecastHit.collider.gameObject.GetComponent<EnemyAttributes>();
				if (spherecastHit.collider.CompareTag("Enemy") || spherecastHit.collider.CompareTag("Both"))
				{
					if (ea == null || ea.Lockable())
						sphereCastedGob = spherecastHit.collider.gameObject;
				}
			}

			forceRotation = true;
			// With nothing under the aim, this falls back to the locked target or the closest
			// enemy in melee or ranged distance.
			if (sphereCastedGob == null)
			{
				if (target == null)
				{
					target = lvlEnemies.GetClosestEnemy(transform, true, hasRangedFacing ? lvlEnemies.maxTargetRangedDistance : lvlEnemies.maxTargetMeleeDistance, hasRangedFacing, true);

				}
				if (target != null)
				{
					alternativeRotation = Quaternion.LookRotation(Direction2Target());
				}

				SetLastFacedTarget(target);
			}
			else
			{
				alternativeRotation = Quaternion.LookRotation(Direction2(sphereCastedGob));
				SetLastFacedTarget(sphereCastedGob.transform);
			}
		}
		else if (mov == Movement.PointedPressed)
		{
			GameObject sphereCastedGob = null;
			RaycastHit spherecastHit = new RaycastHit();

			if (Physics.SphereCast(Camera.main.transform.position, sphereRadius, Camera.main.transform.forward,
				out spherecastHit, maxDistance, lvlEnemies.enemiesLayer))
			{
				EnemyAttributes ea = spherecastHit.collider.gameObject.GetComponent<EnemyAttributes>();
				if (spherecastHit.collider.CompareTag("Enemy") || spherecastHit.collider.CompareTag("Both"))
				{
					if (ea == null || ea.Lockable())
						sphereCastedGob = spherecastHit.collider.gameObject;
				}
			}

			// With no aimed enemy, forceRotation is still set with an identity override, so Update
			// snaps to the input direction.
			forceRotation = true;
			if (sphereCastedGob != null)
				alternativeRotation = Quaternion.LookRotation(Direction2(sphereCastedGob));
			SetLastFacedTarget(sphereCastedGob != null ? sphereCastedGob.transform : null);
		}
		else if (mov == Movement.PressNToward)
		{
			forceRotation = true;
			if (target != null)
			{
				alternativeRotation = Quaternion.LookRotation(Direction2Target());
			}
			SetLastFacedTarget(target);
		}
		else if (mov == Movement.PressNClosest)
		{
			forceRotation = true;
			// Turns toward a target only when there is no stick input, which Update marks by
			// making inputDir equal the forward vector.
			if (inputDir == transform.forward)
			{
				if (target == null)
				{
					target = lvlEnemies.GetClosestEnemy(transform, true, hasRangedFacing ? lvlEnemies.maxTargetRangedDistance : lvlEnemies.maxTargetMeleeDistance, hasRangedFacing, true);
				}
				if (target != null)
				{
					alternativeRotation = Quaternion.LookRotation(Direction2Target());
				}
			}
			SetLastFacedTarget(target);
		}
		else if (mov == Movement.Pressed)
		{
			// Snaps to the input direction and clears the faced target.
			forceRotation = true;
			SetLastFacedTarget(null);
		}
		else if (mov == Movement.TowardsClosest)
		{
			Transform newTarg = lvlEnemies.GetClosestEnemy(transform, true, hasRangedFacing ? lvlEnemies.maxTargetRangedDistance : lvlEnemies.maxTargetMeleeDistance,
				hasRangedFacing, true, !hasRangedFacing, true);
			if (newTarg != null)
			{
				transform.rotation = Quaternion.LookRotation(Direction2(newTarg.gameObject));
			}

			SetLastFacedTarget(newTarg);
		}
		else if (mov == Movement.PointedClosest)
		{
			if (target != null)
			{
				transform.rotation = Quaternion.LookRotation(Direction2Target());
				SetLastFacedTarget(target);
			}
			else
			{
				Transform refEnemy = lvlEnemies.GetClosestEnemy(transform, true, hasRangedFacing ? lvlEnemies.maxTargetRangedDistance : lvlEnemies.maxTargetMeleeDistance,
					hasRangedFacing, true, !hasRangedFacing, true);
				if (refEnemy != null)
				{
					transform.rotation = Quaternion.LookRotation(Direction2(refEnemy.gameObject));
				}

				SetLastFacedTarget(refEnemy);
			}
		}
		else if (target != null && mov != Movement.NoChange)
		{
			// Any other mode uses its integer value as a factor on the target direction. For a
			// value of -1 the player turns away from the target.
			transform.rotation = Quaternion.LookRotation((int)mov * Direction2Target());
			SetLastFacedTarget(target);
		}
	}

	private void SetLastFacedTarget(Transform lastFaced)
	{
		lastFacedTarget = lastFaced;
	}

	public Transform GetLastFaced()
	{
		return lastFacedTarget;
	}

	public void LookAt(GameObject lookThisGob)
	{
		// Applied by the next Update, which snaps to this rotation.
		forceRotation = true;
		alternativeRotation = Quaternion.LookRotation(Direction2(lookThisGob));
	}

	protected Vector3 Direction2Closest(bool hasRangedFacing)
	{
		// Same square scaling as GetDir, from the player to the closest enemy. The forward
		// direction stays if there is no enemy or the enemy lies on an axis line, where auxX or
		// auxZ is zero.
		Vector3 dir = transform.forward;
		Transform closest = lvlEnemies.GetClosestEnemy(transform, true, hasRangedFacing ? lvlEnemies.maxTargetRangedDistance : lvlEnemies.maxTargetMeleeDistance,
			hasRangedFacing, true);

		if (closest != null)
		{
			float auxX = closest.position.x - transform.position.x;
			float auxZ = closest.position.z - transform.position.z;

			if (auxX != 0 && auxZ != 0)
			{
				if (Mathf.Abs(auxX) > Mathf.Abs(auxZ))
				{
					dir.x = 1 * (auxX < 0 ? -1 : 1);
					dir.z = Mathf.Abs(auxZ) / Mathf.Abs(auxX) * (auxZ < 0 ? -1 : 1);
				}
				else
				{
					dir.z = 1 * (auxZ < 0 ? -1 : 1);
					dir.x = Mathf.Abs(auxX) / Mathf.Abs(auxZ) * (auxX < 0 ? -1 : 1);
				}
			}
		}

		return dir;
	}

	protected FractureTrigger GetFracture(Transform gob)
	{
		// Walks up the parents and returns the first FractureTrigger. It returns null at the root.
		FractureTrigger ft = gob.GetComponent<FractureTrigger>();

		if (ft != null)
			return ft;

		if (gob.parent != null)
			return GetFracture(gob.parent);

		return null;
	}

	public void UpdateLayer()
	{
		// Layer 12 when grounded or in dodge style 1, unless dodge style 2 applies; otherwise
		// layer 18. The layer is written only when updateLayer is set and the value changes.
		int newLayer = (IsGrounded || playerAttr.DodgeStyle(1)) && !playerAttr.DodgeStyle(2) ? 12 : 18;

		if (updateLayer && gameObject.layer != newLayer)
			gameObject.layer = newLayer;
	}

	public void SetActive(bool b)
	{
		isActive = b;
	}

	protected override void ApplyRootMotion(bool bRoot)
	{
		// Root motion is applied only while SetActive(true) is in force.
		animator.applyRootMotion = isActive && bRoot;
	}

	private void ForceMaxFallSpeed()
	{
		// ApplyGravity clamps verticalSpeed at -maxFallSpeed, so this is the fastest allowed fall.
		verticalSpeed = -maxFallSpeed;
	}

	private void ForceDiveSpeed()
	{
		verticalSpeed = 0;
	}

	protected override void ApplyGravity()
	{
		if ((bool)charController)
		{
			// wasGrounded is the state before this step. grounded begins from the controller's own
			// flag and is then overridden by the ground probe.
			bool wasGrounded = IsGrounded;
			bool grounded = charController.isGrounded, staySlide = false, isPlataf = false;
			float deltaTime = Time.deltaTime;

			UpdateLayer();

			bool goingDown = firstJump ? (startJumpHeight + doubleJump <= transform.position.y || IsTouchingCeiling)
				: ((!(startJumpHeight + maxJumpWithoutInput <= transform.position.y) || (startJumpHeight + maxJumpWithInput > transform.position.y && commandController.IsKey("jump"))) ? IsTouchingCeiling : true);

			if (goingDown && jumpState != JumpState.GoingDown)
				jumpState = JumpState.GoingDown;

			// Gravity is added and the fall speed clamped. While GoingUp, the base jumpSpeed
			// replaces the result, so the rise is steady until a ceiling above turns it down.
			verticalSpeed -= gravity * deltaTime;

			float speedY = Mathf.Max(-maxFallSpeed, verticalSpeed);
			if (jumpState == JumpState.GoingUp)
				speedY = jumpSpeed;
			verticalSpeed = speedY;

			RaycastHit groundRay = new RaycastHit();
			// Probes straight down from 1 unit up with the controller radius. groundPos is stored
			// for any hit, but ground logic runs only when the hit is within center.y - 0.1 of the
			// probe start (0.9 for a centre at 1).
			if (Physics.SphereCast(transform.position + Vector3.up, charController.radius, -Vector3.up, out groundRay, Mathf.Infinity, groundLayer))
			{
				groundPos = groundRay.point;
				if (Vector3.Distance(groundRay.point, transform.position + Vector3.up) < charController.center.y - .1f)
				{
					// Step sounds refresh when the ground tag changes, the manager asks for it, or
					// in the DLC mode whenever the ground is the active terrain. Clips are swapped
					// only if the index differs.
					if (stepMgr != null && (!groundRay.collider.CompareTag(lastStepTag) || stepMgr.MustUpdateSounds() || (pData.IsDlc
						&& Terrain.activeTerrain != null && groundRay.collider.gameObject == Terrain.activeTerrain.gameObject)))
					{
                        int mIndex = stepMgr.GetSoundIndex(groundRay);
                        if (mIndex != lastClip)
                            SetStepSounds(stepMgr.GetAudioClip(mIndex), stepMgr.GetDodgeClip(mIndex));

                        lastStepTag = groundRay.collider.tag;
                        lastClip = mIndex;
					}

					// A moving platform becomes the player's parent and counts as ground, but only
					// while not already in the Grounded state.
					if (groundRay.collider.CompareTag("PlataformaMovil") && jumpState != JumpState.Grounded)
					{
						lvlEnemies.PlayerGObj.transform.parent = groundRay.transform;
						grounded = true;
						isPlataf = true;
					}
					else
					{
						if (lastFracture != groundRay.collider.transform)
						{
							lastFracture = groundRay.collider.transform;
							fractureObj = GetFracture(lastFracture);
						}

						// "Slide" applies while falling or dodging, and "SuperSlide" also while
						// grounded, which it forces into a fall. A slide blocks landing and blocks
						// input for 0.5 seconds. It also aims the slide push at the fracture
						// collider's object.
						if((groundRay.collider.CompareTag("Slide") && (jumpState == JumpState.GoingDown || playerAttr.IsDodging)) || 
							(groundRay.collider.CompareTag("SuperSlide") && (jumpState == JumpState.GoingDown || jumpState == JumpState.Grounded)))
						{
							if (groundRay.collider.CompareTag("SuperSlide") && jumpState == JumpState.Grounded)
							{
								jumpState = JumpState.GoingDown;
								ActivateAnimCondition("fall");
							}

							float pushValues = 15;
							staySlide = true;
							inputBlockedUntil = Time.time + 0.5f;
							pushRef = lastFracture.gameObject;
							// The push points away from the contact point in square-scaled form,
							// times 15. Example: contact offset (0.2, -0.1) gives (1, -0.5), so
							// pushMov is (-15, 0, 7.5). Tiny random offsets keep the ratio from
							// dividing by zero.
							if (pushMov == Vector3.zero)
							{
								float auxX = groundRay.point.x - transform.position.x;
								float auxZ = groundRay.point.z - transform.position.z;

								if (auxX == 0)
									auxX = UnityEngine.Random.Range(-0.001f, 0.001f);
								if (auxZ == 0)
									auxZ = UnityEngine.Random.Range(-0.001f, 0.001f);

								Vector3 push = new Vector3();
								if (Mathf.Abs(auxX) > Mathf.Abs(auxZ))
								{
									push.x = 1 * (auxX < 0 ? -1 : 1);
									push.z = Mathf.Abs(auxZ) / Mathf.Abs(auxX) * (auxZ < 0 ? -1 : 1);
								}
								else
								{
									push.z = 1 * (auxZ < 0 ? -1 : 1);
									push.x = Mathf.Abs(auxX) / Mathf.Abs(auxZ) * (auxX < 0 ? -1 : 1);
								}

								pushMov = push * pushValues * (-1);
							}
						}
						else if (!(groundRay.collider.CompareTag("Enemy") || groundRay.collider.CompareTag("Both")) && jumpState == JumpState.Grounded)
						{
							grounded = true;
						}

						// Falling onto a fracture object triggers it. It still holds the player
						// unless breaksOnJump is set.
						if (fractureObj != null && jumpState == JumpState.GoingDown)
						{
							fractureObj.aplastamiento();
							if (!fractureObj.breaksOnJump) grounded = true;
						}

						// Standing on anything other than a platform, or on nothing, releases the
						// parent.
						if (transform.parent != null)
						{
							lvlEnemies.PlayerGObj.transform.parent = null;
						}
					}
				}
			}
			else
			{
				if (transform.parent != null)
				{
					lvlEnemies.PlayerGObj.transform.parent = null;
				}
			}

			// Air input is always digital here, even in the DLC mode.
			float h = GetAxis("Horizontal"), v = GetAxis("Vertical");

			Vector3 unitaryInput = GetDir(h, v);
			h = unitaryInput.x;
			v = unitaryInput.z;

			float limitX = pushMov.x, limitZ = pushMov.z;

			// Last step's horizontal displacement is carried over and reduced by a deltaTime
			// fraction each step.
			Vector3 gravitatoryMv = new Vector3(Mathf.Lerp(lastGravityPos.x, 0, deltaTime), speedY, Mathf.Lerp(lastGravityPos.z, 0, deltaTime));
			// Input steers the air movement only if the animation allows it and no slide block is
			// active.
			if (currAnimInfo != null && currAnimInfo.allowsInputMovement && Time.time >= inputBlockedUntil)
			{
				FixedCameraPos.transform.position = inputCameraPos != null ? new Vector3(inputCameraPos.transform.position.x, transform.position.y, inputCameraPos.transform.position.z) :
					new Vector3(cam.transform.position.x, transform.position.y, cam.transform.position.z);
				FixedCameraPos.transform.rotation = inputCameraPos != null ? inputCameraPos.transform.rotation : cam.transform.rotation;

				if (h == 0 && lastGravityH != 0)
				{
					// Example: with 1 carried over, jumpSlowdown 1 and a deltaTime of 0.02, the
					// value drops by 0.02 per step and snaps to zero under 0.1.
					h = lastGravityH - (jumpSlowdown * deltaTime * Mathf.Sign(lastGravityH));
					if (Mathf.Abs(h) < 0.1f)
						h = 0;
				}

				if (v == 0 && lastGravityV != 0)
				{
					v = lastGravityV - (jumpSlowdown * deltaTime * Mathf.Sign(lastGravityV));
					if (Mathf.Abs(v) < 0.1f)
						v = 0;
				}

				float prevY = gravitatoryMv.y;

				// Input against the slide push on an axis is dropped for that axis.
				if (limitX != 0 && Mathf.Sign(h) != Mathf.Sign(limitX))
					h = 0;
				if (limitZ != 0 && Mathf.Sign(v) != Mathf.Sign(limitZ))
					v = 0;

				Vector3 movimiento = FixedCameraPos.transform.TransformDirection(new Vector3(h, 0, v).normalized);
				movimiento.y = 0;
				movimiento.Normalize();
				gravitatoryMv += movimiento * jumpMovementSpeed;

				// Components that oppose the push are cleared. Mathf.Sign treats zero as positive.
				if (pushMov != Vector3.zero)
				{
					if (Mathf.Sign(gravitatoryMv.x) != Mathf.Sign(pushMov.x))
						gravitatoryMv.x = 0;
					if (Mathf.Sign(gravitatoryMv.z) != Mathf.Sign(pushMov.z))
						gravitatoryMv.z = 0;
				}

				gravitatoryMv.y = prevY;
				lastGravityH = h;
				lastGravityV = v;
			}

			// A tiny positive lift keeps the player hovering instead of falling.
			if (blockGravity)
			{
				gravitatoryMv.y = 0.001f;
			}

			// Altered gravity ramps in: from -0.001 to the full scaled fall over 0.5 seconds after
			// alteredGravityAt, reaching halfway at 0.25 seconds.
			if (gravitatoryMv.y < 0 && gravityMult != 1)
			{
				gravitatoryMv.y *= gravityMult;

				float prevY = Mathf.Lerp(-0.001f, gravitatoryMv.y, (Time.time - alteredGravityAt) / 0.5f);
				gravitatoryMv.y = prevY;
			}

			// The slide push and external push are added after input limiting, and the sum is then
			// scaled to this step.
			gravitatoryMv.x += limitX + externalPush.x;
			gravitatoryMv.z += limitZ + externalPush.z;

			gravitatoryMv *= deltaTime;

			RaycastHit wallHit = new RaycastHit();

			// When the swept step meets a bossCollLayer surface, each horizontal component is
			// clamped between the current position and the unobstructed target. The player never
			// overshoots or reverses, and the vertical part is kept.
			if (Physics.SphereCast(transform.position, charController.radius, pushMov.normalized, out wallHit, Vector3.Distance(transform.position, transform.position + gravitatoryMv), bossCollLayer))
			{
				float prevY = gravitatoryMv.y;

				Vector3 idealMv = transform.position + gravitatoryMv, closestPointToGround = groundRay.point;
				gravitatoryMv = idealMv - closestPointToGround + transform.position; //Choque contra pared, no avanza del todo
				gravitatoryMv.x = ((transform.position.x < idealMv.x) ? Mathf.Min(idealMv.x, Mathf.Max(transform.position.x, gravitatoryMv.x)) : Mathf.Max(idealMv.x, Mathf.Min(transform.position.x, gravitatoryMv.x))) - transform.position.x;
				gravitatoryMv.z = ((transform.position.z < idealMv.z) ? Mathf.Min(idealMv.z, Mathf.Max(transform.position.z, gravitatoryMv.z)) : Mathf.Max(idealMv.z, Mathf.Min(transform.position.z, gravitatoryMv.z))) - transform.position.z;
				gravitatoryMv.y = prevY;
			}

			// Casts from the end position back toward the push source. If a surface there lets the
			// player stop up to 1 unit short of it, the step is cut to end there. This applies
			// only when that point is nearer the source than the end position and farther than the
			// start.
			if (pushRef != null)
			{
				RaycastHit unclippingHit = new RaycastHit();
				Vector3 pushDir = (transform.position + gravitatoryMv - pushRef.transform.position) * -1;
				pushDir.Normalize();

				float maxDistance = Vector3.Distance(transform.position + gravitatoryMv, pushRef.transform.position);
				if (Physics.Raycast(transform.position + gravitatoryMv, pushDir, out unclippingHit, maxDistance, bossCollLayer))
				{
					float distanceToHit = Mathf.Min(Mathf.Abs(Vector3.Distance(unclippingHit.point, transform.position + gravitatoryMv)), 1);
					float unclippingLength = Vector3.Distance(unclippingHit.point - pushDir * distanceToHit, pushRef.transform.position);

					if (unclippingLength < Vector3.Distance(transform.position + gravitatoryMv, pushRef.transform.position)
						&& unclippingLength > Vector3.Distance(transform.position, pushRef.transform.position))
					{
						float prevY = gravitatoryMv.y;

						gravitatoryMv = (transform.position - (unclippingHit.point - pushDir * distanceToHit)) * -1;
						gravitatoryMv.y = prevY;
					}
				}
			}

			// The push data is used once. A slide must set it again on every step to keep pushing.
			pushMov = Vector3.zero;

			if (gameObject.activeSelf)
				collisionFlags = charController.Move(gravitatoryMv);

			// External push is left out of the carry-over, so it acts for one step only.
			lastGravityPos = gravitatoryMv - externalPush * deltaTime;
			externalPush = Vector3.zero;

			pushRef = null;

			// Landing, either now or last step, while not sliding resets vertical speed, records
			// the new jump base and clears carried air input.
			if (grounded || wasGrounded)
			{
				if (jumpState != JumpState.Grounded && !staySlide)
				{
					verticalSpeed = minVerticalSpeed;

					if (jumpState != JumpState.Grounded)
						startJumpHeight = transform.position.y;

					jumpState = JumpState.Grounded;
					lastGravityH = lastGravityV = 0;
				}
			}

			if (grounded && jumpState != JumpState.Grounded)
				startJumpHeight = transform.position.y;

			// Dropping more than fallDistance below the jump base starts a fall, unless in the
			// landing state or dodging. Example: with fallDistance 1 and a base of 5, y = 3.9
			// triggers it.
			if ((startJumpHeight - transform.position.y) > fallDistance &&
				!this.isInState("Base Layer.Tocar suelo") && !playerAttr.IsDodging)
			{
				jumpState = JumpState.GoingDown;
				ActivateAnimCondition("fall");
				firstJumpHeight = transform.position.y;
			}

			// Uses last step's grounding or a platform, and never during a slide.
			if (gameObject.activeSelf)
				animator.SetBool("grounded", (wasGrounded || isPlataf) && !staySlide);
		}
	}
	float LimitPos(float currPos, float dir, float pushMax)
	{
		// Zero and positive dir cap currPos from above at pushMax; negative dir caps it from
		// below.
		if (Mathf.Sign(dir) == 1)
			return Mathf.Min(currPos, pushMax);
		else
			return Mathf.Max(currPos, pushMax);
	}

	public void ExternalPush(Vector3 desplazamiento)
	{
		// Calls add up until the next ApplyGravity step applies the total and clears it.
		externalPush += desplazamiento;
	}

	private float GetAxis(string orientation)
	{
		// Combines pad axis and key on each side. Pressing both sides gives 0, and confusion flips
		// the sign: a right key alone gives 1, or -1 when confused. An unknown axis name gives 0.
		float confusedValue = playerAttr.Confused ? -1 : 1;

		if (orientation == "Horizontal")
		{
			float left = commandController.PadAxis("left") + (commandController.GetKeyWithoutPad("left", PressStyle.ANY) ? -1 : 0);
			float right = commandController.PadAxis("right") + (commandController.GetKeyWithoutPad("right", PressStyle.ANY) ? 1 : 0);

			if (left != 0 && right != 0)
				return 0;

			if (left != 0)
				return left * confusedValue;
			if (right != 0)
				return right * confusedValue;

			return 0f;
		}
		else if (orientation == "Vertical")
		{
			float up = commandController.PadAxis("up") + (commandController.GetKeyWithoutPad("up", PressStyle.ANY) ? 1 : 0);
			float down = commandController.PadAxis("down") + (commandController.GetKeyWithoutPad("down", PressStyle.ANY) ? -1 : 0);

			if (up != 0 && down != 0)
				return 0;

			if (up != 0)
				return up * confusedValue;
			if (down != 0)
				return down * confusedValue;
		}

		return 0f;
	}

	protected override void NotEnoughVisuals(string animRef)
	{
		PlayerAttributes PA = lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>();
		AnimInfo elem = FindListItem(animRef);

		if (elem != null)
		{
			// Warns for each resource separately. A sealed player on a sealable skill always gets
			// the warning; otherwise it shows only if the resource is short.
			if (KiCost(elem) > 0)
				if (PA.Sealed && elem.canBeSealed)
					BarManager.Instance.NotEnoughKi();
				else if (!CheckEnoughKi(PA, elem, 0, false))
					BarManager.Instance.NotEnoughKi();

			if (ZeonCost(elem) > 0)
				if (PA.Sealed && elem.canBeSealed)
					BarManager.Instance.NotEnoughZeon();
				else if (!CheckEnoughZeon(PA, elem, 0, false))
					BarManager.Instance.NotEnoughZeon();
		}
	}

	private bool CheckEnoughKi(PlayerAttributes player, AnimInfo animInfo, float extraKi, bool mustMeetDeathCosts)
	{
		// In the DLC mode, ki is free during a death skill or the death state unless the skill
		// sets mandatoryDeathCost.
		if (pData.IsDlc && !animInfo.mandatoryDeathCost && (animator.GetBool("deathskill") || animator.GetBool("deathstate")))
			return true;

		// ignoreCosts makes a skill free. If it names costReducedBy, it is free only once that
		// sphere has a level above 0, and the normal check applies until then. Extra ki is
		// truncated to an int.
		if (animInfo.ignoreCosts)
		{
			if (animInfo.costReducedBy != ImproveSkill.None)
			{
				return pData.FindSphere(animInfo.costReducedBy).nivel > 0 ||
					player.CheckEnoughKi(KiCost(animInfo) + (int)extraKi);
			}
			else
				return true;
		}
		else return player.CheckEnoughKi(KiCost(animInfo) + (int)extraKi);
	}

	private bool CheckEnoughZeon(PlayerAttributes player, AnimInfo animInfo, float extraZeon, bool mustMeetDeathCosts)
	{
		// In the DLC mode, zeon is required only when the caller insists, as
		// meetsDeathbarRequeriments does, or the skill sets mandatoryDeathCost.
		if (pData.IsDlc && !mustMeetDeathCosts && !animInfo.mandatoryDeathCost)
			return true;

		if (animInfo.ignoreCosts)
		{
			if (animInfo.costReducedBy != ImproveSkill.None)
			{
				return pData.FindSphere(animInfo.costReducedBy).nivel > 0 ||
					player.CheckEnoughZeon(ZeonCost(animInfo) + (int)extraZeon);
			}
			else
				return true;
		}
		else return player.CheckEnoughZeon(ZeonCost(animInfo) + (int)extraZeon);
	}

	protected override bool meetsDeathbarRequeriments(string animRef)
	{
		AnimInfo infoRef = FindListItem(animRef);

		// An unknown animation fails this death-bar check. meetsRequeriments below lets an unknown
		// one pass.
		if (infoRef == null)
			return false;

		return CheckEnoughZeon(playerAttr, infoRef, 0, true);
	}

	protected override bool meetsRequeriments(string animRef, float extraKi, float extraZeon)
	{
		AnimInfo infoRef = FindListItem(animRef);

		if (infoRef == null)
			return true;

		return CheckRequeriments(infoRef, lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>(), extraKi, extraZeon);
	}

	protected override bool CheckCurrAnimResources()
	{
		return CheckRequeriments(currAnimInfo, playerAttr, 0, 0);
	}

	private bool CheckRequeriments(AnimInfo infoRef, PlayerAttributes currPlayerAttr, float extraKi, float extraZeon)
	{
		// Sealing blocks a skill only if it costs something and can be sealed. Both resources must
		// then suffice and the cooldown must be over.
		return (!currPlayerAttr.Sealed ||
			((KiCost(infoRef) + extraKi <= 0 && ZeonCost(infoRef) + extraZeon <= 0) || !infoRef.canBeSealed)) &&
			(CheckEnoughKi(currPlayerAttr, infoRef, extraKi, false) && CheckEnoughZeon(currPlayerAttr, infoRef, extraZeon, false) &&
			infoRef.ReadyIn() <= 0);
	}

	protected override float getComboMult()
	{
		// Halves the combo value once the relevant sphere has any level. The sphere differs for
		// the bearer.
		return pData.FindSphere(playerAttr.isTheBearer ? ImproveSkill.NInc5 : ImproveSkill.NInc33).nivel > 0 ? 0.5f : 1;
	}

	protected override bool otherRequeriments(string animRef, float extraKi, float extraZeon)
	{
		// Asks the other character's controller whether the current transformation's forced state
		// is affordable. This needs currAnimInfo to be set.
		if (playerAttr.isTheBearer)
			return lvlEnemies.GetErgo().GetComponent<PlayerAnimationController>().meetsRequeriments(currAnimInfo.transformWindow.forcedState, extraKi, extraZeon);
		else
			return lvlEnemies.GetBearer().GetComponent<PlayerAnimationController>().meetsRequeriments(currAnimInfo.transformWindow.forcedState, extraKi, extraZeon);
	}

	public void DecreaseNextCost()
	{
		costsMult = 0.5f;
	}

	public override void ConsumeCosts(int ki, int zeon)
	{
		// The local isDlc is true when pData is missing or IsDlc is false.
		bool isDlc = pData == null || !pData.IsDlc;

		// Ki is charged at costsMult unless, in the DLC mode, the skill is a death skill without a
		// mandatory cost.
		if (ki > 0)
		{
			if (isDlc || currAnimInfo == null || (currAnimInfo != null && (currAnimInfo.mandatoryDeathCost || !animator.GetBool("deathskill"))))
				playerAttr.ConsumeKi(ki * costsMult);
		}

		// After any zeon payment, DeathTriggered may end the death state.
		if (zeon > 0)
		{
			if (isDlc || (currAnimInfo == null || currAnimInfo != null))
			{
				if (currAnimInfo != null && currAnimInfo.mandatoryDeathCost
					|| isDlc)
					playerAttr.ConsumeZeon(zeon * costsMult);

				DeathTriggered();
			}
		}

		// The discount always resets, and the current animation's cooldown starts whether or not
		// anything was paid.
		costsMult = 1f;
		if (currAnimInfo != null) currAnimInfo.ApplyCooldown();
	}

	public void MakeJump()
	{
		// Gravity is restored before the base jump so that an altered gravity does not carry into
		// the jump.
		RestoreGravity();
		base.MakeJump();
		movingPos = Vector3.zero;
		// A first jump records its base for the camera. A second jump marks doubleJDone. firstJump
		// is cleared either way.
		if (firstJump)
		{
			wasFirstJump = true;
			firstJumpHeight = startJumpHeight;
		}
		else
		{
			wasFirstJump = false;
			animator.SetBool("doubleJDone", true);
		}

		firstJump = false;
	}

	public float GetCameraHeight()
	{
		float jumpHeight = firstJump ? startJumpHeight : firstJumpHeight;
		float lerpSpeed = 5;

		// Grounded before any jump: eases toward the height above the jump base, rounded to 4
		// decimals and never negative, at speed 10.
		if (jumpState == JumpState.Grounded && firstJump)
		{
			lerpSpeed = 10;
			lastAlteredHeight = Mathf.SmoothStep(lastAlteredHeight, Mathf.Max((float)(Math.Round(transform.position.y, 4) - Math.Round(jumpHeight, 4)), 0), Time.deltaTime * lerpSpeed);
			return lastAlteredHeight;
		}

		// Otherwise the offset is clamped to ±2.5, minus center.y, times camHeightMult times 1.5,
		// and floored at 0. Example: 2 above with a centre at 1 gives 1.5, or 3 with the launcher
		// multiplier.
		lastAlteredHeight = Mathf.SmoothStep(lastAlteredHeight, Mathf.Max(0, (((transform.position.y - jumpHeight) > 0 ? Mathf.Min(2.5f, transform.position.y - jumpHeight) - charController.center.y
			: Mathf.Max(-2.5f, transform.position.y - jumpHeight) - charController.center.y) * camHeightMult) * 1.5f), Time.deltaTime * lerpSpeed);
		return lastAlteredHeight;
	}

	public bool inHardHurt()
	{
		return this.isInState("Base Layer.hardhurt") || this.isInState("Base Layer.hardhurtreco1") || this.isInState("Base Layer.hardhurtreco2") || this.isInState("Base Layer.hardhurtfloor") || this.isInState("Base Layer.airHardHurt");
	}

	public void MoveToEnemy()
	{
		Transform closest = lvlEnemies.GetClosestEnemy(transform, false, lvlEnemies.maxTargetRangedDistance);
		if (closest != null)
		{
			TeleportTo(closest);
		}
	}

	public void TeleportTo(Transform enemy)
	{
		// Dropping the player into GoingDown with a fresh jump base lets ApplyGravity settle it
		// onto the ground.
		target = enemy;
		transform.position = GetPlayerMovePosition(enemy);
		transform.LookAt(new Vector3(enemy.transform.position.x, transform.position.y, enemy.transform.position.z));

		startJumpHeight = transform.position.y;
		jumpState = JumpState.GoingDown;
	}

	public Vector3 GetPlayerMovePosition(Transform enemyRef)
	{
		IA ia = enemyRef.GetComponent<IA>();

		Vector3 direction;
		float radiusLength;
		Vector3 center;

		// With an IA component, that component's direction and controller radius are used, and the
		// height is 0.6 of the controller centre. Otherwise the larger horizontal bounds size and
		// a point 0.375 below the pivot are used. 2 units of clearance are then added.
		if (ia != null)
		{
			direction = ia.Direction3Player();
			radiusLength = ia.charCtrl.radius;
			center = enemyRef.position + Vector3.up * ia.charCtrl.center.y * 0.6f;
		}
		else
		{
			direction = Direction2Player(enemyRef);
			Vector3 size = enemyRef.GetComponent<Collider>().bounds.size;
			radiusLength = size.x > size.z ? size.x : size.z;
			center = enemyRef.position + Vector3.up * -0.375f;
		}
		radiusLength += 2f;

		return center + direction * radiusLength;
	}

	private Vector3 Direction2Player(Transform enemyRef)
	{
		// Square-scaled direction from the enemy to the player. It stays zero when the two share
		// an x or z coordinate.
		Vector3 dir = Vector2.zero;
		float auxX = transform.position.x - enemyRef.position.x;
		float auxZ = transform.position.z - enemyRef.position.z;

		if (auxX != 0 && auxZ != 0)
		{
			if (Mathf.Abs(auxX) > Mathf.Abs(auxZ))
			{
				dir.x = 1 * (auxX < 0 ? -1 : 1);
				dir.z = Mathf.Abs(auxZ) / Mathf.Abs(auxX) * (auxZ < 0 ? -1 : 1);
			}
			else
			{
				dir.z = 1 * (auxZ < 0 ? -1 : 1);
				dir.x = Mathf.Abs(auxX) / Mathf.Abs(auxZ) * (auxX < 0 ? -1 : 1);
			}
		}

		return dir;
	}

	public void StartCharge()
	{
		StartCharge(1);
	}

	private void StartCharge(int chargeValue)
	{
		if (chargeStyle == 0)
			isCharging = chargeValue;
		else
		{
			// The teleport style fades out and aims at the last faced or closest melee enemy. With
			// no enemy controller, or a blocking hit that is neither an enemy nor a known step
			// tag, it ends at once with "assaultend".
			chargedEnemy = null;
			pBehaviour.InstantFadeOut();
			pBehaviour.UseTpEffect();

			closestTarget = lastFacedTarget != null ? lastFacedTarget : lvlEnemies.GetClosestEnemy(transform, false, lvlEnemies.maxTargetMeleeDistance,
				false, false, false, true);
			chargedEnemy = closestTarget != null ? closestTarget.GetComponent<EnemyAnimationController>() : null;

			if (chargedEnemy == null)
			{
				ActivateAnimCondition("assaultend");
				return;
			}

			RaycastHit calculoSuelo;
			if (Physics.Raycast(transform.position + Vector3.up, Direction2(chargedEnemy.transform.position, GetRefTransform().position, true), out calculoSuelo,
				Vector3.Distance(transform.position, chargedEnemy.transform.position), lvlEnemies.enemiesLayer)
				&& !calculoSuelo.collider.CompareTag("Enemy") && stepMgr.hasAsignedTag(calculoSuelo.collider.tag) == -1)
			{
				ActivateAnimCondition("assaultend");
			}
			else
			{
				isCharging = chargeValue;
			}
		}
	}

	public void ChargelikeDive()
	{
		StartCharge(IsAnimCondition("deathstate") ? 2 : 1);
	}

	public override void ForceStopCharge()
	{
		if (IsCharging())
		{
			// The straight style picks its end state from the current animation, with separate
			// names in the DLC mode.
			if (chargeStyle == 0)
			{
				if (!pData.IsDlc)
					TransformationForceState(this.isInState("Base Layer.assault2begin") || this.isInState("Base Layer.assault2loop") ? "assault2end" : "assaultend");
				else
					TransformationForceState(animator.GetBool("deathskill") ? "cargadeatharmend" : this.isInState("Base Layer.carga2ini") || this.isInState("Base Layer.carga2loop") ? "carga2end" : "cargaend");
			}
			else if (isCharging == 1)
			{
				// An airborne enemy pulls the player up by the height difference and onto it (at
				// least 1 unit), into "aircombo2". On the ground, the same happens only if the
				// lift leaves the player off the ground; otherwise "assaultend".
				if (chargedEnemy != null && chargedEnemy.OnAir())
				{
					charController.Move(Vector3.up * chargedEnemy.GetYDiff(transform));
					charController.Move(Direction2(chargedEnemy.transform.position) * Mathf.Max(Vector3.Distance(transform.position, chargedEnemy.transform.position), 1));

					jumpState = JumpState.GoingUp;
					SetConditionState("grounded", false);
					TransformationForceState("aircombo2");
				}
				else
				{
					collisionFlags = charController.Move(Vector3.up * (chargedEnemy.GetYDiff(transform) - 0.1f));

					if (!charController.isGrounded && !IsGrounded)
					{
						charController.Move(Direction2(chargedEnemy.transform.position) * Mathf.Max(Vector3.Distance(transform.position, chargedEnemy.transform.position), 1));

						jumpState = JumpState.GoingUp;
						SetConditionState("grounded", false);
						TransformationForceState("aircombo2");
					}
					else
					{
						TransformationForceState("assaultend");
					}
				}
			}
			else if (isCharging == 2)
				TransformationForceState("dive");

			// Every path clears the charge.
			StopCharge();
		}
	}

	public void StopCharge()
	{
		isCharging = 0;
	}

	public bool IsCharging()
	{
		return isCharging > 0;
	}

	public void StartLauncher()
	{
		isLaunching = true;
	}

	public void StopLauncher()
	{
		isLaunching = false;
	}

	public bool IsLaunching()
	{
		return isLaunching;
	}

	public bool IsInvulnerable
	{
		get
		{
			return playerAttr.bIsInvulnerable;
		}
		set
		{
			playerAttr.bIsInvulnerable = value;
		}
	}

	private void SetLauncherHeight()
	{
		// Doubles the airborne camera offset in GetCameraHeight. RestoreJumpCamHeight undoes it.
		camHeightMult = 2;
	}

	private void RestoreJumpCamHeight()
	{
		camHeightMult = 1;
	}

	private void SetStepSounds(AudioClip newClip, AudioClip dodgeClip)
	{
		// Updates the clips of all windows in the run, land, fly and dodgefloor animations. "run"
		// and "land" must exist in arrAnimInfo. Dodge windows that use dodgeSound keep it. The
		// others take the ground's dodge clip, or else the step clip.
		AnimInfo runInfo = null, landInfo = null, flyInfo = null, landDodgeInfoAerial = null, landDodgeInfoGround = null;
		foreach (AnimInfo anim in arrAnimInfo)
		{
			if (anim.name == "run") runInfo = anim;
			if (anim.name == "land") landInfo = anim;
			if (anim.name == "fly") flyInfo = anim;
			if (anim.name == "dodgefloor") landDodgeInfoAerial = anim;
			if (anim.name == "dodge") landDodgeInfoGround = anim;
		}

		foreach (SoundAnimWindow saw in runInfo.arrSoundWnds)
		{
			saw.acSound = newClip;
		}

		foreach (SoundAnimWindow saw in landInfo.arrSoundWnds)
		{
			saw.acSound = newClip;
		}

		if (flyInfo != null)
		{
			foreach (SoundAnimWindow saw in flyInfo.arrSoundWnds)
			{
				saw.acSound = newClip;
			}
		}

		if (landDodgeInfoAerial != null)
		{
			foreach (SoundAnimWindow saw in landDodgeInfoAerial.arrSoundWnds)
			{
				saw.acSound = newClip;
			}
		}

		if (landDodgeInfoGround != null)
		{
			foreach (SoundAnimWindow saw in landDodgeInfoGround.arrSoundWnds)
			{
				if (saw.acSound != dodgeSound)
				{
					saw.acSound = dodgeClip != null ? dodgeClip : newClip;
				}
			}
		}

		stepMgr.MarkSoundAsUpdated();
	}

	public void SetInputCamPos(GameObject inputCamPosGob)
	{
		// The previous input camera object is destroyed when replaced.
		if (inputCameraPos != null)
			Destroy(inputCameraPos);
		inputCameraPos = inputCamPosGob;
	}

	private void OnApplicationQuit()
	{
		if (inputCameraPos != null)
			Destroy(inputCameraPos);
	}

	public GameObject GetInputCamPos()
	{
		return inputCameraPos;
	}

	public override void Transformation(string forcedAnim, float kiCost, float zeonCost)
	{
		gameObject.GetComponent<PlayerBehaviour>().Transformation(forcedAnim, kiCost, zeonCost);
		// A new body must choose its step sounds again, so the sound update is forced.
		stepMgr.ForceSoundUpdate();
	}

	public bool WasFirstJump
	{
		get { return wasFirstJump; }
	}

	public void copyJumpState(PlayerAnimationController refAnimCtrl, string forceState)
	{
		// Takes over the other controller's jump, gravity, push, target and sweep state, so the
		// swap keeps momentum. The sweep lists are shared by reference. It then stops the other
		// controller's charge and resets default values.
		collisionFlags = refAnimCtrl.collisionFlags;
		lastAlteredHeight = refAnimCtrl.lastAlteredHeight;
		jumpState = refAnimCtrl.getJumpState();
		inputCameraPos = refAnimCtrl.inputCameraPos;
		camHeightMult = refAnimCtrl.camHeightMult;
		startJumpHeight = refAnimCtrl.startJumpHeight;
		firstJump = refAnimCtrl.firstJump;

		wasFirstJump = refAnimCtrl.wasFirstJump;
		firstJumpHeight = refAnimCtrl.firstJumpHeight;
		inPositionToMove = refAnimCtrl.inPositionToMove;
		pushRef = refAnimCtrl.pushRef;
		pushMov = refAnimCtrl.pushMov;

		verticalSpeed = refAnimCtrl.verticalSpeed;
		minVerticalSpeed = refAnimCtrl.minVerticalSpeed;

		movingObject = refAnimCtrl.movingObject;
		lastGravityH = refAnimCtrl.lastGravityH;
		lastGravityV = refAnimCtrl.lastGravityV;

		lastDizzyPad = refAnimCtrl.lastDizzyPad;
		alternativeRotation = refAnimCtrl.alternativeRotation;

		justJumped = refAnimCtrl.justJumped;
		acumSlow = refAnimCtrl.acumSlow;
		alteredGravityAt = refAnimCtrl.alteredGravityAt;
		gravityMult = refAnimCtrl.gravityMult;

		cubeEnemies1 = refAnimCtrl.cubeEnemies1;
		cubeEnemies2 = refAnimCtrl.cubeEnemies2;
		cubeEnemies3 = refAnimCtrl.cubeEnemies3;

		transformationIsAllowed = refAnimCtrl.transformationIsAllowed;
		SetLastFacedTarget(refAnimCtrl.GetLastFaced());

		animator.SetBool("doubleJDone", refAnimCtrl.animator.GetBool("doubleJDone"));
		animator.SetBool("grounded", refAnimCtrl.animator.GetBool("grounded"));
		animator.SetBool("pushing", refAnimCtrl.animator.GetBool("pushing"));
		animator.SetBool("fall", refAnimCtrl.animator.GetBool("fall"));

		refAnimCtrl.StopCharge();

		RestoreDefaultValues();
	}

	protected override bool TransformationAllowed()
	{
		return allowedSkill0 && transformationIsAllowed;
	}

	public void CanTransform() //Comprueba que llegó el sello en Ergosum.
	{
		// pData and lvlEnemies are fetched when null, so this works even if called before they are
		// set.
		if (pData == null)
			pData = PersistentData.FindPersistenData();
		if (lvlEnemies == null)
			lvlEnemies = LevelEnemies.GetLevelEnemies();

		transformationIsAllowed = (pData.isDemo || pData.Switchs.IsActive(E_PSwitchs.CUTSCENE_ERGOAPPEARS) || pData.IsNewGamePlus || pData.Slot == -1 || pData.IsDlc) &&
			lvlEnemies.CanTransform();
	}

	private void SetChargeGravity()
	{
		if (lvlEnemies.chargeHasMassiveGravity)
			MassiveGravity();
	}

	public void LoadSkills()
	{
		// Each group fills four slots in pData at offset 0, 4 or 8.
		LoadSkill(InventoryManager.neutralSkills, 0, AnimPosition.Neutral);
		LoadSkill(InventoryManager.comboSkills, 4, AnimPosition.Combo);
		LoadSkill(InventoryManager.airSkills, 8, AnimPosition.Air);
	}

	private void LoadSkill(string[] skillNames, int pDataIndex, AnimPosition animPos)
	{
		SkillWindow skillNeutral = null;
		// In the DLC mode the available windows come from the position's allowed list. Otherwise
		// they come from the first animation whose name is in skillNames, and nothing is assigned
		// if none matches.
		if (pData.IsDlc)
		{
			for (int i = 0; i < 4; i++)
			{
				string skillCondition = pData.getSkill(i + pDataIndex, playerAttr.isTheBearer);
				skillNeutral = GetSkillWindow(skillCondition, GetAllowedSkill(animPos));

				AssignSkill(skillNames, skillNeutral, i, pDataIndex, animPos);
			}
		}
		else
		{
			AnimInfo infoRef = null;
			foreach (AnimInfo infoLooking in arrAnimInfo)
			{
				if (pData.IsDlc ? infoLooking.animPos == animPos : NameInArray(skillNames, infoLooking.name))
				{
					infoRef = infoLooking;
					break;
				}
			}

			if (infoRef != null)
			{
				for (int i = 0; i < 4; i++)
				{
					string skillCondition = pData.getSkill(i + pDataIndex, playerAttr.isTheBearer);
					skillNeutral = GetSkillWindow(skillCondition, infoRef.allowedSkills);

					AssignSkill(skillNames, skillNeutral, i, pDataIndex, animPos);
				}
			}
		}
	}

	public void AssignSkill(string[] skillNames, SkillWindow newSkill, int slot, int pDataIndex, AnimPosition animPos)
	{
		const int TOTAL_ASSIGNABLE_SKILLS = 4;

		// Stores the chosen condition back in pData, using an empty string for no skill, before
		// updating the animations.
		pData.setSkill(newSkill != null ? newSkill.condition : string.Empty, slot + pDataIndex, playerAttr.isTheBearer);
		foreach (AnimInfo anim in arrAnimInfo)
		{
			if (pData.IsDlc ? anim.animPos == animPos : NameInArray(skillNames, anim.name))
			{
				// Each matching animation keeps exactly four slots, with empty windows in unused
				// ones. The slot takes a copy of the skill with its frame range taken from the
				// animation's first allowed skill.
				if (anim.assignedSkills == null)
					anim.assignedSkills = new SkillWindow[TOTAL_ASSIGNABLE_SKILLS];
				if (anim.assignedSkills.Length != TOTAL_ASSIGNABLE_SKILLS)
					System.Array.Resize(ref anim.assignedSkills, TOTAL_ASSIGNABLE_SKILLS);

				for (int i = 0; i < anim.assignedSkills.Length; i++)
					if (anim.assignedSkills[i] == null)
						anim.assignedSkills[i] = new SkillWindow();

				anim.assignedSkills[slot] = new SkillWindow(newSkill);

				if (anim.allowedSkills.Length > 0)
				{
					anim.assignedSkills[slot].frameRange.onFrame = anim.allowedSkills[0].frameRange.onFrame;
					anim.assignedSkills[slot].frameRange.offFrame = anim.allowedSkills[0].frameRange.offFrame;
				}
			}
		}
	}

	public SkillWindow[] GetAllowedSkill(AnimPosition animPos)
	{
		switch (animPos)
		{
			case AnimPosition.Neutral:
				return neutralSkills;

			case AnimPosition.Combo:
				return comboSkills;

			case AnimPosition.Air:
				return airSkills;
		}

		// Positions other than Neutral, Combo and Air have no list.
		return null;
	}

	private bool NameInArray(string[] arrayNames, string wantedName)
	{
		foreach (string name in arrayNames)
		{
			if (name == wantedName)
				return true;
		}

		return false;
	}

	private SkillWindow GetSkillWindow(string conditionName, SkillWindow[] allowedSkills)
	{
		foreach (SkillWindow window in allowedSkills)
		{
			if (window.condition == conditionName)
				return window;
		}

		return null;
	}

	private void ConsumeKiFly()
	{
		// Flying costs 750 ki with the sphere upgrade, 1000 without. A failed payment delays the
		// next fly by 3 seconds, which also stops it in the next Update.
		if (!playerAttr.TryConsumeKi(pData.FindSphere(playerAttr.isTheBearer ? ImproveSkill.NInc3 : ImproveSkill.NInc31).nivel > 0 ? 750 : 1000))
			speedingAt = Time.time + 3;
	}

	private Vector3 TransformToSelfY(Vector3 refPos)
	{
		return new Vector3(refPos.x, transform.position.y, refPos.z);
	}

	private bool TargetFly(Transform targetTr)
	{
		EnemyAnimationController EE = targetTr.GetComponent<EnemyAnimationController>();
		if (EE == null)
			return false;

		// Flying enemies are skipped by auto-rotation unless chargeAlwaysFollows is set.
		return EE.flyEnemy && !EE.chargeAlwaysFollows;
	}

	public override void ResetDoubleJump()
	{
		base.ResetDoubleJump();
		// doubleJDone mirrors whether the first jump has already been used.
		animator.SetBool("doubleJDone", !firstJump);
	}

	public void Skill0State(bool turnOn)
	{
		allowedSkill0 = turnOn;
	}

	protected override void NextLoop()
	{
		if (chargingButton >= 0)
		{
			// Each loop raises the charge power. Outside the DLC mode the animator's "beampower"
			// follows it.
			if (pData.IsDlc)
				chargedButtonPower++;
			else
				SetIntState("beampower", ++chargedButtonPower);

			if (currAnimInfo != null)
			{
				// The beam ends at loopNums when terminateAtMaxLoops is set, or after the first
				// loop once resources run out when terminateLoopIfNoResources is set.
				if (currAnimInfo.terminateAtMaxLoops && chargedButtonPower >= currAnimInfo.loopNums || (chargedButtonPower != 1 && currAnimInfo.terminateLoopIfNoResources && !CheckCurrAnimResources()))
				{
					ActivateAnimCondition("endbeam");
				}
			}
		}
		else
		{
			//Go to endbeam ASAP.
			ActivateAnimCondition("endbeam");
		}
	}

	protected override void ResetLoopState(int skillNumButton, bool setButtonRelease)
	{
		// Starts a new charge for the given button with power 0 and "endbeam" cleared.
		chargedButtonPower = 0;
		if (!pData.IsDlc)
			SetIntState("beampower", chargedButtonPower);

		SetConditionState("endbeam", false);

		chargingButton = skillNumButton;
	}

	private void CheckBeam()
	{
		NextLoop();
	}

	public List<EnemyAttributes> EnemiesInCube1()
	{
		return cubeEnemies1;
	}

	public List<EnemyAttributes> EnemiesInCube2()
	{
		return cubeEnemies2;
	}

	public List<EnemyAttributes> EnemiesInCube3()
	{
		return cubeEnemies3;
	}

	public override bool IsHidden()
	{
		return pBehaviour.IsHidden();
	}

	private void StartDodge()
	{
		// Runs only when recovering from a hurt animation. In the air it also restores camera,
		// gravity and the double jump and removes the fall. The recovery effect plays in either
		// case.
		if (NameInArray(new string[] { "minorhurt", "hardhurt", "hardhurtfloor", "hardhurtreco1", "hardhurtreco2" }, previousAnim))
		{
			if (jumpState != JumpState.Grounded)
			{
				PlayerBehaviour pBehaviour = GetComponent<PlayerBehaviour>();
				pBehaviour.RestoreCamera();
				RestoreJumpCamHeight();
				pBehaviour.RemoveFall();
				ResetDoubleJump();
				RestoreGravity();

				Disolve diso = GetComponent<Disolve>();

				if (diso != null)
					diso.DesapareceLibro();
			}

			SpawnEffect(recuperationEffect, GetRefTransform().position, GetRefTransform().rotation * recuperationEffect.transform.rotation, null, false);
		}
	}

	public void UpdateSlashAmount()
	{
		// A sphere level above 2 gives two slashes, otherwise one.
		if (pData.IsDlc)
			animator.SetInteger("slashamount", pData.FindSphere(ImproveSkill.NDoubleSlash).nivel > 2 ? 2 : 1);
	}

	private void CheckChargedStrength()
	{
		// Marks the attack as charged when the beam has already ended.
		animator.SetBool("isCharged", animator.GetBool("endbeam"));
	}

	public void UpdatePhysicsPosition()
	{
		// A tiny downward Move refreshes the controller's grounded state and collisions without
		// visibly moving the player.
		charController.Move(Vector3.down * 0.0001f);
	}

	public Vector3 GetGroundPos()
	{
		return groundPos;
	}

	public void StopSpeed()
	{
		SetFloatState("Speed", 0);
		lastSpeed = 0;
		if (!pData.IsDlc)
			animator.SetBool("fly", false);
	}
	
	public void Move(Vector3 movement)
	{
		charController.Move(movement);
	}
}
