/*
 * Drives a third-person camera from LateUpdate: GetInput turns stick or mouse input into yaw x and
 * pitch y, or aims them at secondaryTarget, and CameraMovement places the pivot transform "target"
 * at the character. CameraMovement then raycasts backwards to pull the camera in front of walls
 * and returns the desired position. SetCameraMovement hands that position and a look-at to iTween
 * with a per-frame smoothing time, unless another script holds control through the
 * GetCameraControl/RestoreCameraControl counter. Priority-based coroutines change normalDistance
 * and normalHeight for a time and then restore them, and shake adds an oscillating offset to the
 * pivot.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Camera Manager
/// </summary>
public class MouseCamera : MonoBehaviour {
	public RenderTexture xboxCamText;
	public GameObject backCameraXbox;

	public Transform target;
	public Transform soldier;

	public Transform secondaryTarget;
	protected Transform lastSecondaryTarget = null;
	/// <summary>
	/// Starts far in the past so LookingNewTarget() is false at startup: -100 + 1 is below any
	/// Time.time.
	/// </summary>
	protected float lookingNewTargetAt = -100f;
	public float lookNewTargetDuration = 1f; // time spent looking at a new target


	protected float highTriggered;


	/// <summary>
	/// Base turn speed per input unit; GetInput scales it by Lerp(0.25, 3.1, sensibilityMult), so a
	/// multiplier of 0 gives 33.75 and 1 gives 418.5.
	/// </summary>
	public Vector2 speed = new Vector2(135, 135);
	/// <summary>
	/// Caps the per-second angular change after scaling, and is itself multiplied by sensibility,
	/// so the cap is 100 to 400.
	/// </summary>
	public Vector2 maxSpeed = new Vector2(100, 100);

	private float x;
	private float y;
	private float xRange;

	public int yMinLimit = -90;
	public int yMaxLimit = 90;
	protected int yWaterLimit = 5; // Limit on water
	protected float waterTime = 0.5f;
	public int yLockedMin = -30;
	public int yLockedMax = 30;

	[Range(0.5f, 1f)]
	public float dockedScale = 1f;
	[Range(0.5f, 1f)]
	public float undockedScale = 1f;
	[Range(0.5f, 1f)]
	public float xboxResolutionScale = 1f;

	public int normalFOV = 60;

	private bool hardLock;

	public float forcedBackAngle = 0f;
	protected float forcedYBackAngle = 0f;

	private bool updateStopped = false;

	public float lerpSpeed = 8f; // Speed at which the camera reaches the targeted position

	public float xzSpeed = 10f; // Speed at which the Xz position of the camera follows to the Xz position of the character
	public float ySpeed = 10f; // Speed at which the y position of the camera follows to the y position of the character
	public float camDirSlerpSpeed = 7f; // Speed at which camDir is changed to fit the new position
	private Transform camTransform;


	public float iTweenSpeed = 0.05f;
	protected float iTweenLowSpeed = 0.05f;
	protected float iTweenChargeSpeed = 0.5f;
	public float iTweenRotSpeed = 0.05f;
	public float iTweenRotTargeted = 0.0001f;
	protected float iTweenRotTargetedLow = 5f;
	protected float iTweenRotLowSpeed = 2.5f;
	protected float cameraPosSpeed = 0.05f;
	protected float cameraRotSpeed = 0.05f;

	private Quaternion rotation = Quaternion.identity; // camera's rotaion
	private Vector3 position;
	
	private float deltaTime; // To count the time unsinc with the delta time

	public LayerMask hitLayer;

	public float maxDistance = 12; // maximum distance the camera can perceive
	private float secTargetChangeSpeed = 4f;  // Speed to change in the camera distance from its character to the second target

	private Vector3 cPos;
	public Vector3 normalDirection; // Distance from character to the default camera position
	public float positionLerp;

	public float normalHeight; // Height of the Camera to the ground in the default position
	protected float origHeight;
	public float minHeight;
	public float maxHeight;

	public float normalDistance; // Default distance, on the land
	protected float baseDistance = 0f; // Base distance, on the land
	protected float origDistance; // The original normalDistance in the beginning
	public float minDistance; // Min distance of the camera
	private float targetDistance; //The distance the camera actually settle (when any effect happens) Lerped from lastTargetDistance to it
	private float lastTargetDistance; //The last distance the camera actually settled (when any effect happens)  Is used in the lerp to targetDistance

	private Vector3 camDir; //Direction from the character to the camera
	private Vector3 lastCamDir; // The last value of the camDir is used on the Lerp that smoothes the change 

	private float targetHeight;
	private float lastTargetHeight;

	private int antialiasUsed = 1;

	private bool backOnceCamPos;

	private float secRecoveryTime;

	public float maxShake = 2;
	public float minShakeSpeed;
	public float maxShakeSpeed;
	private float shakeSpeed = 2;
	public float minShake;
	private int shakeTimes = 8;
	public int minShakeTimes;
	public int maxShakeTimes;
	public float maxShakeDistance;
	private bool shake;
	private float camShake;
	private float cShakePos;
	private float cShake;
	private float cShakeSpeed;
	private int cShakeTimes;
	private LevelEnemies lvlEnem;
	private PersistentData pData;
	private CommandController cmdCtrl;

	public float invertTime = 10f;
	private AudioListener audioListener;
	private PlayerAnimationController animCtrl;
	PlayerBehaviour pBehaviour;

	public Transform minimap;
	public Transform minimapCamera;
	private float lastY;
	protected bool invertedCamera = false;
	private float onJumpHeight;

	/// <summary>
	/// Priority of the running distance/height alteration; -1 means none, and a request only wins
	/// if its priority is equal or higher.
	/// </summary>
	protected int alteringCam = -1;
	public GameObject prefabSeq;

	protected bool restoringCam = false;
	protected bool restoringCamRot = false;
	/// <summary>
	/// Token for LerpDistance: each run takes ++currLerp, so starting a new one makes every older
	/// run stop at its next check.
	/// </summary>
	private int currLerp = 0;
	/// <summary>
	/// Count of scripts that took control; otherMovingCamera is cleared only when it falls back to
	/// zero.
	/// </summary>
	private int scriptsWithControl;
	protected bool uppedCam;
	private bool lerpingToOrig;
	private bool usedInput;
	private bool isMouse;

	private static MouseCamera cam;
	private Camera camera;
	private Plane[] camPlanes;
	private float planesObtainedAt;

	public bool otherMovingCamera; // write true when the camera is going to be moved out of this script

	void Awake () {
		// Static instance that GetMouseCamera returns first; ManageAntialiasing also reads
		// components through it.
		cam = this;

		camera = this.GetComponent<Camera>();
		audioListener = this.gameObject.GetComponent<AudioListener>();
		lvlEnem = LevelEnemies.GetLevelEnemies();
		pData = PersistentData.FindPersistenData();

		//for future optimization
		tweenHashtablePos = iTween.Hash( "position", Vector3.zero, "time", 0f);
		tweenHashtableRot = iTween.Hash( "looktarget", null, "time", 0f);

		if(pData.IsDlc){
			iTweenChargeSpeed = iTweenLowSpeed = 1.5f;
		}
	}

	
	// Use this for initialization
	void Start () {
		// Makes the first GetInput snap yaw and pitch to the character's facing through the
		// restore branch.
		backOnceCamPos = true;
		DefaultFollowSpeed();
		cShakeTimes = 0;
		cShake =0;

		cShakeSpeed = shakeSpeed;

		if (target == null) {
			// Creates a pivot when none is assigned; the camera looks at it and its rotation
			// defines camDir.
			target = new GameObject("CameraTarget").transform;
			target.gameObject.AddComponent<AudioListener>();
		}
		if (soldier == null) {
			soldier = lvlEnem.PlayerGObj.transform;
		}

		lastY = soldier.transform.position.y;

		cmdCtrl = soldier.GetComponent<CommandController>();
		animCtrl = soldier.GetComponent<PlayerAnimationController>();
		pBehaviour = soldier.GetComponent<PlayerBehaviour>();


		// Detached so the pivot moves only where CameraMovement puts it, not with a parent.
		target.parent = null;

		SetSensibility(PersistentData.FindPersistenData().GetSensibility());

		camTransform = transform;

		Vector3 eulerAngles = camTransform.eulerAngles;
		x = eulerAngles.y;
		y = eulerAngles.x;

		origDistance = baseDistance = normalDistance;
		origHeight = normalHeight;

		// Seeds the smoothing state so the first frame does not lerp from zero distance or height.
		lastTargetDistance = targetDistance = normalDistance;
		lastTargetHeight = origHeight;

		cPos = soldier.position + Vector3.up * normalHeight;

		ManageAntialiasing();
		SetBlur(pData.GetBlur());
	}

	public Plane [] GetCamPlanes(){		
		// Time.time does not change within a frame, so repeated calls in one frame reuse the
		// planes computed on the first call.
		if(Time.time > planesObtainedAt){ // Do not calculate this more than once per frame
			planesObtainedAt = Time.time;
			camPlanes = GeometryUtility.CalculateFrustumPlanes(camera);		
		}
		return camPlanes;
	}

public Transform[] hitSpheres;

	private void ManageAntialiasing(){
		AntialiasingAsPostEffect antiAliasing = GetComponent<AntialiasingAsPostEffect>();
		if(antiAliasing!=null){
			// antialiasUsed 0 turns on the separate antialiasing component, and any positive value
			// turns on the post-processing profile's antialiasing, so exactly one of them is
			// active.
			antiAliasing.enabled = antialiasUsed == 0;
		}
		UnityEngine.PostProcessing.PostProcessingBehaviour postEffect = cam.GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>();
		if(postEffect!=null && postEffect.profile!=null){
			postEffect.profile.antialiasing.enabled = antialiasUsed > 0;
		}
	}

	public void SetBlur(int blurValue){
		AmplifyMotionEffect motionBlur = GetComponent<AmplifyMotionEffect>();
		if(motionBlur!=null){
			// 0 or below disables motion blur, 1 selects Standard quality, and any other value
			// selects SoftEdge_SM3.
			motionBlur.enabled = blurValue > 0;
			motionBlur.QualityLevel = blurValue == 1 ? AmplifyMotion.Quality.Standard : AmplifyMotion.Quality.SoftEdge_SM3;
		}
	}

	public void SetAntialiasingLow(){
		antialiasUsed = 0;
		ManageAntialiasing();
	}

	public void SetAntialiasingHigh(){
		antialiasUsed = 1;
		ManageAntialiasing();
	}

	public void DefaultFollowSpeed () {
		// These speed setters do nothing while the new-target blend runs, so the blend in
		// SetCameraMovement is not overridden midway.
		if (!LookingNewTarget()) {
			cameraPosSpeed = iTweenSpeed;
		}
	}
	public void SlowFollowSpeed () {
		if (!LookingNewTarget()) {
			// Starts the new-target blend window here too, so rotation time eases from the slow
			// value toward the normal one over lookNewTargetDuration.
			lookingNewTargetAt = Time.time;
			cameraPosSpeed = lvlEnem.playerInfo.IsCharging() || lvlEnem.playerInfo.IsLaunching() ? iTweenChargeSpeed : iTweenLowSpeed;
		}
	}
	public void DefaultRotSpeed () {
		if (!LookingNewTarget()) {
			cameraRotSpeed = secondaryTarget ? iTweenRotTargeted : iTweenRotSpeed;
		}
	}
	public void SlowRotSpeed () {
		if (!LookingNewTarget()) {
			cameraRotSpeed = secondaryTarget ? iTweenRotTargetedLow : iTweenRotLowSpeed;
		}
	}

	public void SetCharacter(Transform character){
		soldier = character;
		cmdCtrl = soldier.GetComponent<CommandController>();
		animCtrl = soldier.GetComponent<PlayerAnimationController>();
		pBehaviour = soldier.GetComponent<PlayerBehaviour>();

	}

	float sensibilityMult = 1f;

	/// <summary>
	/// Mathf.Lerp clamps sensibilityMult to 0..1, so this ranges from 1 to 4; 0.5 gives 2.5.
	/// </summary>
	float sensibility { get { return Mathf.Lerp(1, 4, sensibilityMult); } }

	public void SetSensibility(float newValue){
		 sensibilityMult = newValue;
	}

	public void InverseCamera(bool b){
		invertedCamera = b;
	}

	/// <summary>
	/// Inverts for invertTime seconds; if two runs overlap, the first to finish turns inversion off
	/// for both.
	/// </summary>
	public IEnumerator InvertCoro () {
		InverseCamera(true);
		yield return new WaitForSeconds(invertTime);
		InverseCamera(false);
	}

	private void ReverseCamera(){
		invertedCamera = !invertedCamera;
	}

	// Update is called once per frame
	void LateUpdate () {
		if (lvlEnem.IsPaused) {
			return;
		}

		deltaTime = Time.deltaTime;
		// Reset every frame before GetInput adds the step-away distance and CameraMovement
		// shortens it for obstacles.
		targetDistance = normalDistance;

		usedInput = GetInput(); // Save in variable to know if no direct switch is done

		SetCameraMovement();

	}

	public void StartSequence(GameObject seqGob){
		StartCoroutine(SequenceCoro(seqGob));
	}

	private IEnumerator SequenceCoro(GameObject seqGob){
		animCtrl.IsInvulnerable = true;
		GetCameraControl();
		GameObject gob = Instantiate(seqGob, soldier.transform.position, soldier.transform.rotation); // Sequence GO should contain all cameras and the character in its hierarchy with script
		GameObject inception = gob.transform.Find("inception").gameObject;
		// The same factor speeds up the clip and divides the wait, so the wait matches the clip's
		// length at that playback speed.
		float speedModifier = 10000f;

		inception.GetComponent<Animation>()[inception.GetComponent<Animation>().clip.name].speed = speedModifier;
		inception.GetComponent<Animation>().Play(inception.GetComponent<Animation>().clip.name);
		pBehaviour.CanControl = false;

		lvlEnem.SetTimeScale(1f/speedModifier); // fast forward
		yield return new WaitForSeconds(inception.GetComponent<Animation>().clip.length/speedModifier);
		lvlEnem.SetTimeScale(1f);

		pBehaviour.CanControl = true;
		animCtrl.IsInvulnerable = false;
		Destroy(gob);
		RestoreCameraControl();
	}

	public void GetCameraControl(){
		GetCameraControl(true);
	}

	public void GetCameraControl(bool changeAudioSource){
		// Calls nest: every GetCameraControl needs a matching RestoreCameraControl before this
		// script moves the camera again.
		scriptsWithControl++;
		otherMovingCamera = true;
	}
	public void RestoreCameraControl(){
		if(scriptsWithControl > 0){
			scriptsWithControl--;
		}
		// On the menu the flag stays set even when the count reaches zero.
		if(scriptsWithControl <= 0 && !lvlEnem.isMenu){ // You cannot move from the menu camera
			otherMovingCamera = false;
		}
	}

	public void ForceRestoreCamControl(){
		// Setting the count to 1 and releasing once drops it to zero whatever the nesting was.
		scriptsWithControl = 1;
		RestoreCameraControl();
	}

	public bool InvertedCamera {
		get {
			return invertedCamera;
		}
	}

	public float OrigDistance{
		get {
			return origDistance;
		}
		set {
			origDistance = value;
		}
	}

	[HideInInspector]
	public Vector3 desiredPos;
	[HideInInspector]
	public bool forceBackPos;

	bool forcePosNRot;

	Hashtable tweenHashtablePos;
	Hashtable tweenHashtableRot;

	private bool LookingNewTarget(){
		// True for lookNewTargetDuration seconds after lookingNewTargetAt; with duration 1 and a
		// start at 10.0, it is true until 11.0.
		return lookingNewTargetAt + lookNewTargetDuration >= Time.time;
	}

	void SetCameraMovement(){

		// Computed even when another script owns the camera, so the pivot, minimap and distance
		// state keep tracking the character.
		desiredPos = CameraMovement();

		if (!otherMovingCamera) {
			tweenHashtablePos["position"] = desiredPos;
			tweenHashtableRot["looktarget"] = target;

			if (!forcePosNRot) {
				if (LookingNewTarget()) {
					// lerp runs 0 to 1 across the window; with a secondary target, halfway gives
					// Lerp(5, 0.0001, 0.5), about 2.5 seconds of smoothing time, shrinking toward
					// near-instant rotation.
					float lerp = (Time.time-lookingNewTargetAt) / lookNewTargetDuration;
					cameraRotSpeed = secondaryTarget != null ?
						Mathf.Lerp(iTweenRotTargetedLow, iTweenRotTargeted, lerp) :
						Mathf.Lerp(iTweenRotLowSpeed, iTweenRotSpeed, lerp);
				} else if (secondaryTarget != null && cameraRotSpeed != iTweenRotTargetedLow) {
					cameraRotSpeed = iTweenRotTargeted;
					cameraPosSpeed = iTweenSpeed;
				} else if (secondaryTarget == null && cameraRotSpeed != iTweenRotLowSpeed) {
					cameraRotSpeed = iTweenRotSpeed;
					cameraPosSpeed = iTweenSpeed;
				}

				// iTween treats this as a smoothing time, so a smaller value makes the camera
				// catch up faster.
				tweenHashtablePos["time"] = cameraPosSpeed;
				iTween.MoveUpdate(transform, tweenHashtablePos);

				tweenHashtableRot["time"] = invertedCamera ? 0.05f : cameraRotSpeed;
				iTween.LookUpdate(transform, tweenHashtableRot);
			} else {
				// A forced snap is consumed after one frame; a time of 0 moves and turns the
				// camera in a single step.
				forcePosNRot = false;
				tweenHashtablePos["time"] = 0f;
				iTween.MoveUpdate(transform, tweenHashtablePos);
				tweenHashtableRot["time"] = 0f;
				iTween.LookUpdate(transform, tweenHashtableRot);
			}
			
			if (invertedCamera) { 
				// Applied after LookUpdate, so the 180-degree roll is added on top of that frame's
				// look rotation.
				camTransform.rotation *= Quaternion.Euler(0, 0, 180f); // Hard invert
			}

		}
	}

	Vector3 CameraMovement () {

		camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, normalFOV, deltaTime * lerpSpeed);

		if (secondaryTarget != null) {
			// A new or changed lock target restarts the blend window, which slows rotation at
			// first.
			if (secondaryTarget != lastSecondaryTarget) {
				lookingNewTargetAt = Time.time;
				lastSecondaryTarget = secondaryTarget;
			}

			Vector3 direction = Vector3.zero;
			direction.y = 0;

			// Uses the pivot's rotation from the previous frame, because target.rotation is only
			// updated from x and y further down.
			camDir = (normalDirection.x * target.forward + normalDirection.z * target.right) + direction;
			if(otherMovingCamera){
				SetCamRot(camTransform.rotation);
			}
		}
		else {
			lastSecondaryTarget = null;
			camDir = normalDirection.x * target.forward + normalDirection.z * target.right;
			xRange = 0;
		}


		onJumpHeight = animCtrl.GetCameraHeight();

		if(uppedCam){
			// After an UpCamera, height returns to origHeight once the character's y stops
			// changing between frames, and lerpingToOrig keeps it returning afterwards.
			if (lastY == soldier.transform.position.y || lerpingToOrig) {
				lerpingToOrig = true;
				normalHeight = origHeight;
			}
		}
		lastY = soldier.transform.position.y;

		targetHeight = normalHeight; // not in local variable
		// Smoothing is skipped only for direct mouse input with smoothCamMov off and no lock
		// target; lastCamDir starts at zero, so the first smoothed frame grows from it.
		camDir = secondaryTarget != null || !isMouse || GameConfig.Instance.smoothCamMov ? Vector3.Lerp(lastCamDir, camDir.normalized, deltaTime * camDirSlerpSpeed) : camDir.normalized;
		lastCamDir = camDir; // Save value on property to use it next time
		
		camShake = HandleCameraShake();
		cPos = soldier.position + Vector3.up * (targetHeight - onJumpHeight) + GetCamShake();


		RaycastHit hit = new RaycastHit();

		// The probe reaches 0.3 past the wanted distance, and 0.3 is subtracted again later: with
		// no hit the result equals targetDistance, and a wall hit at 4 leaves the camera at 3.7.
		float cameraDistance = targetDistance + 0.3f;
		float initialDistance = cameraDistance;
		int collCount = 0;

		Vector3 rayAt = cPos;

		// Five parallel probes: the centre plus 0.2 units up, down, right and left along world
		// axes, so thin gaps do not let the camera clip through.
		additionalRays[0] = Vector3.zero;
		additionalRays[1] = Vector3.up*0.2f;
		additionalRays[2] = -Vector3.up*0.2f;
		additionalRays[3] = Vector3.right*0.2f;
		additionalRays[4] = -Vector3.right*0.2f;


		// Gather distances
		for(int i = 0; i < additionalRays.Length; i++){
			// rayCoords holds a start/end pair per probe, with the end trimmed to the hit point
			// when a probe hits.
			rayCoords[i*2] = rayAt;
			rayCoords[i*2 + 1] = cPos + additionalRays[i] + camDir * initialDistance;

			// The direction is the probe offset plus camDir times initialDistance; the nearest hit
			// across all probes becomes cameraDistance.
			if(Physics.Raycast(rayAt, rayAt + additionalRays[i] + camDir * initialDistance - rayAt, out hit, initialDistance, hitLayer)){ // Raycast to Camdir

				rayCoords[i*2 + 1] = hit.point;

				if (collCount == 0) {
					cameraDistance = hit.distance;
				} else {
					cameraDistance = Mathf.Min(cameraDistance, hit.distance);
				}
				collCount++;
			}
		}
		// End of gather distances

		float percentLerp = cameraDistance;
		percentLerp -= minDistance;
		// Fraction of the usable range left: with targetDistance 6, minDistance 2 and a hit at 4,
		// the fraction is 0.5, so height sits halfway between minHeight and normalHeight.
		percentLerp /= targetDistance - minDistance;
		targetHeight = Mathf.Lerp(minHeight, targetHeight, Mathf.Clamp(percentLerp,0,1));
		// Height eases at deltaTime*2 per frame, but jumps straight to the value while a restore
		// runs.
		targetHeight = Mathf.Lerp(lastTargetHeight, targetHeight, restoringCam ? 1f : deltaTime * 2f);
		lastTargetHeight = targetHeight;

		cPos = soldier.position + Vector3.up * (targetHeight - onJumpHeight) + GetCamShake();

		targetDistance = cameraDistance - 0.3f;
		if (targetDistance < minDistance) {
			targetDistance = minDistance;
		}

		if (minimap != null) {
			minimap.position = cPos;
			minimapCamera.rotation = Quaternion.Euler(90, x, 0);
		}
		target.position = cPos;
		target.rotation = Quaternion.Euler(y, x, 0);

		float distance = (Mathf.Abs(lastTargetDistance - targetDistance) / initialDistance);
		// Moving out is slow and proportional, for example from 4 to 6 with initialDistance 6.3 at
		// dt 0.016 it moves about 0.05; moving in uses at least 0.2*dt*528, about 1.7 at 60 fps,
		// so Lerp clamps it and the camera snaps in front of walls.
		targetDistance = Mathf.Lerp(lastTargetDistance, targetDistance, lastTargetDistance < targetDistance ? distance * deltaTime * 5f : Mathf.Max(distance, 0.2f) * deltaTime * 528f);
		lastTargetDistance = targetDistance;

		return cPos + camDir * targetDistance;
	}


	public Vector3 GetCamShake(){
		// The same scalar is applied on all three of the character's local axes and converted to
		// world space.
		return soldier.TransformDirection(camShake,camShake,camShake);
	}

	float HandleCameraShake(){
		float camPos = 0;
		if(shake){
			// Oscillates: cShake moves at cShakeSpeed until it passes cShakePos, then the
			// direction flips, it jumps to plus or minus maxShake and one swing is counted.
			cShake+= cShakeSpeed * deltaTime;

			if(Mathf.Abs(cShake) > cShakePos){
				cShakeSpeed *= -1;
				cShakeTimes += 1;

				// Ends after shakeTimes flips; the offset still applies on that last frame and is
				// 0 from the next one.
				if(cShakeTimes >= shakeTimes){
					shake = false;
				}

				if(cShake > 0){
					cShake = maxShake;
				}
				else{
					cShake = -maxShake;
				}
			}
			camPos += cShake;
		}

		return camPos;
	}

	void ShakeCamera(){
		StartShake(0.05f);
	}

	public void StartShake(float distance){
		float p = distance/maxShakeDistance;
		if(p > 1) p = 1;




		p = Mathf.Clamp(p, 0f, 1f);
		// Inverted so nearer sources shake harder: with maxShakeDistance 10, a distance of 2.5
		// gives p 0.25, then 0.75 toward the max values; negative distances clamp to full
		// strength.
		p = 1f-p;
		cShakeSpeed = Mathf.Lerp(minShakeSpeed, maxShakeSpeed, p);
		shakeTimes = (int)Mathf.Lerp(minShakeTimes, maxShakeTimes, p);
		cShakeTimes = 0;
		cShakePos = Mathf.Lerp(minShake, maxShake, p);
		shake = true;
	}

	public void SetCameraDistance(float newDist){
		if (gameObject.activeInHierarchy) {
			// String-based stop matches the string-based start in DistanceCamIn, so a direct
			// distance cancels a running zoom.
			StopCoroutine("DistancingIn");
		}

		SetCamDist(newDist);

	}
	public void RestoreOriginalDistance(){
		SetCamDist(OrigDistance);
	}

	public float GetBaseDistance(){
		return baseDistance;
	}

	private void SetCamDist(float newDist){
		// Sets both values, so the change becomes the new base that GetInput caps normalDistance
		// to and that restores return to.
		normalDistance = baseDistance = newDist;
	}

	public void DistanceCamIn(float newDist, float inTime){
		StopCoroutine("DistancingIn");
		distancingDist = newDist;
		distancingDuration = inTime;
		StartCoroutine("DistancingIn");
	}

	float distancingDist = 6f;

	float distancingDuration = 3;

	IEnumerator DistancingIn(){
		float startAt = Time.time;
		float baseDist = baseDistance;
		while(Time.time < startAt + distancingDuration){
			// Linear from the baseDistance at start to distancingDist; with 3 seconds from 10 to
			// 6, one second in gives about 8.67.
			SetCamDist(Mathf.Lerp(baseDist, distancingDist, (Time.time - startAt)/distancingDuration));
			yield return 0;
		}
	}

	private bool GetInput () {
		if(alteringCam == -1 && !restoringCam){
			// With no alteration or restore active, normalDistance is capped at baseDistance, so
			// an expanded distance shrinks back at once while a smaller one stays.
			targetDistance = normalDistance = Mathf.Min(baseDistance, normalDistance);
		}

		// Without player control the angles freeze, unless a hard lock or a pending snap needs
		// them.
		if (!lvlEnem.playerHasControl && !hardLock && !backOnceCamPos) {
			return false;
		}

		// The right stick wins when it is nonzero, and isMouse records which source was last used
		// for camDir smoothing.
		float inputMouseX = InputManager.GetRStickXAxis();
		if (inputMouseX == 0) {
			inputMouseX = Input.GetAxis("Mouse X");
			if (inputMouseX != 0) {
				isMouse = true;
			}
		} else {
			isMouse = false;
		}

		float inputMouseY = InputManager.GetRStickYAxis()*0.7f;
		if (inputMouseY == 0) {
			inputMouseY = Input.GetAxis("Mouse Y");
			if (inputMouseY != 0) {
				isMouse = true;
			}
		} else {
			isMouse = false;
		}

		

		float minLimit = yMinLimit;

		if (lvlEnem.HighCameraPoint) {
			minLimit = Mathf.Lerp(yMinLimit, yWaterLimit, (Time.time - highTriggered) / waterTime);
		} else {
			highTriggered = Time.time;
		}

		Vector2 heightAndSpeed = (speed * Mathf.Lerp(0.25f, 3.1f, sensibilityMult));

		if (secondaryTarget != null) {

			if (!otherMovingCamera || updateStopped) {
				float toTarget = DistanceWithoutY(soldier, secondaryTarget);

				float mustStepAway = 0f;
				if (alteringCam == -1 && !restoringCam) {
					// Backs off by the height difference times (1 - horizontal distance/5), capped
					// at 3.5: a 4-unit height gap at 2.5 apart adds 2; at 5 or more apart it adds
					// nothing.
					mustStepAway = Mathf.Min(
						Mathf.Abs(soldier.position.y - secondaryTarget.position.y)
							* Mathf.Lerp(1, 0, toTarget / 5.0f),
						3.5f);
				}
				targetDistance = targetDistance + mustStepAway;

				// Very close to the target, or within 0.5 s after being close, yaw orbits freely
				// inside the locked range instead of aiming, and the blend window stays at its
				// slow start.
				if (toTarget < 1 || secRecoveryTime >= Time.time) {
					// Smooth recovery of the xRange
					float newXRange = xRange + Mathf.Clamp(inputMouseX * heightAndSpeed.x, -maxSpeed.x * sensibility, maxSpeed.x * sensibility) * deltaTime * pData.InvertX;
					newXRange = ClampAngle(newXRange, yLockedMin, yLockedMax);

					// Shifts x only by the change in xRange, so earlier offset is not applied
					// twice.
					x = x - xRange + newXRange;
					xRange = newXRange;

					if (toTarget < 1) {
						secRecoveryTime = Time.time + 0.5f;
					}

					lookingNewTargetAt = Time.time;
				} else {
					xRange += Mathf.Clamp(inputMouseX * heightAndSpeed.x, -maxSpeed.x * sensibility, maxSpeed.x * sensibility) * deltaTime * pData.InvertX;
					xRange = ClampAngle(xRange, yLockedMin, yLockedMax);
					// Aims yaw past the target, offset along the camera's left by up to 1.65
					// units, growing with horizontal distance: at 2 apart the offset is 0.825, and
					// it is full at 4 or more.
					x = Quaternion.LookRotation(secondaryTarget.position + transform.TransformDirection(-Vector3.right * Mathf.Lerp(0, 1.65f, DistanceWithoutY(soldier, secondaryTarget) / (4f))) - soldier.position).eulerAngles.y;
					if (!hardLock) {
						x += xRange;
					} else {
						// Under hard lock the aimed yaw is stored and a snap queued, so when the
						// lock ends the restore branch faces the camera along it.
						backOnceCamPos = true;
						forcedBackAngle = x;
					}
				}

				if (hardLock) {
					y = Quaternion.LookRotation((secondaryTarget.position) - (soldier.position)).eulerAngles.x;
					// Euler x comes back in 0..360 and is mapped to -180..180 so a later snap
					// keeps a small negative pitch.
					forcedYBackAngle = y <= 180 ? y : y - 360f;
				} else {
					y -= Mathf.Clamp(inputMouseY * heightAndSpeed.y, -maxSpeed.y * sensibility, maxSpeed.y * sensibility) * deltaTime * pData.InvertY;
					y = ClampAngle(y, yLockedMin, yLockedMax);
				}

				return inputMouseX != 0 || inputMouseY != 0;
			}
		}

		if (!otherMovingCamera || updateStopped) {
			if (cmdCtrl.GetKeyWithoutPad("restorecamera", PressStyle.DOWN) || forceBackPos || backOnceCamPos) {
				backOnceCamPos = false;
				// A stored angle of exactly 0 counts as unset, so the character's yaw is used
				// instead.
				x = forcedBackAngle != 0 ? forcedBackAngle : soldier.eulerAngles.y;
				y = forcedYBackAngle;
				return false;
			}
		}


		if (!otherMovingCamera || updateStopped) {
			if(inputMouseX!=0 || inputMouseY !=0){
				lastInputAt = Time.time;
				restoringCamRot = false;
			}

			// Auto-levelling starts after 2 seconds without input while the character moves,
			// easing pitch toward 0 at deltaTime*0.75 per frame; any input stops it.
			if(GameConfig.Instance.autoRotateCam &&
				Time.time > lastInputAt + 2f &&
				lvlEnem.playerInfo.GetFloatState("Speed") != 0){
				restoringCamRot = true;
			}

			x += Mathf.Clamp(inputMouseX * heightAndSpeed.x, -maxSpeed.x * sensibility, maxSpeed.x * sensibility) * deltaTime * pData.InvertX;
			y -= Mathf.Clamp(inputMouseY * heightAndSpeed.y, -maxSpeed.y * sensibility, maxSpeed.y * sensibility) * deltaTime * pData.InvertY;
			y = ClampAngle(y, minLimit, yMaxLimit);

			if(restoringCamRot){
				y = Mathf.Lerp(y, 0f, deltaTime * 0.75f);
			}
		}

		return inputMouseX != 0 || inputMouseY != 0;
	}



	protected float lastInputAt;
	protected bool autoRotatingCam;

	void RotateSoldier () {
	}

	float DistanceWithoutY (Transform target1, Transform target2) {
		return Vector3.Distance(new Vector3(target1.position.x, 0, target1.position.z), new Vector3(target2.position.x, 0, target2.position.z));
	}

	static float ClampAngle(float angle, float min, float max) {
		// Wraps only once before clamping: -370 becomes -10, while -730 stays beyond -360 and is
		// then clamped.
		if (angle < -360) {
			angle += 360;
		}

		if (angle > 360) {
			angle -= 360;
		}

		return Mathf.Clamp(angle, min, max);
	}

	Vector3[] rayCoords = new Vector3[10];


	/// <summary>
	/// Reassigned with the same values every frame before the probes run.
	/// </summary>
	private Vector3[] additionalRays = {Vector3.zero, Vector3.up*0.2f, -Vector3.up*0.2f, Vector3.right*0.2f, -Vector3.right*0.2f};

	IEnumerator LerpDistance (int priority, float newDistance, float newHeight, float lerpDuration, float stopTime) {
		int lerpID = ++currLerp;
		float startLerpTime = Time.time;
		float initDist = normalDistance;
		float initHeight = normalHeight;

		// Each frame checks the token, so a newer LerpDistance or restore stops this one mid-lerp.
		while (Time.time < startLerpTime + lerpDuration && lerpID == currLerp) { // Lerp distance and height to the values
			float lerp = (Time.time - startLerpTime) / lerpDuration;
			normalDistance = Mathf.Lerp(initDist, newDistance, lerp);
			normalHeight = Mathf.Lerp(initHeight, newHeight, lerp);
			yield return 0;
		}
		if (lerpID == currLerp) {
			normalDistance = newDistance;
			normalHeight = newHeight;

			float timeToStop = Time.time + stopTime;
			bool alreadyRestored = false;
			while (Time.time < timeToStop && lerpID == currLerp) { // Stay in that values
				yield return 0;
				// If the active priority changes during the hold, the automatic restore at the end
				// is skipped.
				if (alteringCam != priority) {
					alreadyRestored = true;
				}
			}
			if (alteringCam > -1 && !alreadyRestored && lerpID == currLerp) { // Finish with restoration if not done
				RestoreDistance(priority);
			}
		}
	}

	void AlterCoro (int priority, float newDistance, float newHeight, float lerpDuration, float restoreIn) {
		// Equal priority also replaces a running alteration, and clearing restoringCam lets a
		// later RestoreDistance start again.
		if (alteringCam <= priority) { // Only if the actual priority is smaller, one priority never interrups a previous one
			alteringCam = priority;
			restoringCam = false;
			StartCoroutine(LerpDistance(priority, newDistance, newHeight, lerpDuration, restoreIn));
		}
	}

	IEnumerator RestoreCoro (int priority) {
		// Go back to normal
		alteringCam = -1;
		yield return StartCoroutine(LerpDistance(priority, baseDistance, origHeight, 0.4f, 4f));
		restoringCam = false;
	}

	public void RestoreDistance (int withPriority) { // Go back to normal
		uppedCam = false;
		lerpingToOrig = false;
		
		// Ignored while a higher priority alteration runs or a restore is already going.
		if (alteringCam <= withPriority && !restoringCam) {
			restoringCam = true;
			StartCoroutine(RestoreCoro(withPriority));
		}
	}

	public void FarCamera (int withPriority) {
		// Offsets are from baseDistance and origHeight, not from the current values, so repeated
		// calls do not stack.
		AlterCoro(withPriority, baseDistance + 5, origHeight + 3, 0.4f, 4f);
	}
	public void FarCamera (int withPriority, float extraDistance, float extraHeight, float duration) {
		AlterCoro(withPriority, baseDistance + extraDistance, origHeight + extraHeight, duration, 4f);

	}
	public void SummonCamera (int withPriority, float restoreIn) {
		AlterCoro(withPriority, baseDistance + 5, origHeight, 0.8f, restoreIn);
	}
	
	private void UpCamera (int withPriority) {
		uppedCam = true;
		AlterCoro(withPriority, baseDistance + 1, origHeight + 2, 0.4f, 4f);
	}

	public void TurnOnCam () {
		if (camera == null) {
			camera = camTransform.GetComponent<Camera>();
		}
		camera.enabled = true;
		

	}

	public void TurnOffCam () {
		if (camera == null) {
			camera = camTransform.GetComponent<Camera>();
		}
		camera.enabled = false;
	}

	public void BackCamOnce () {
		if (!otherMovingCamera) {
			backOnceCamPos = true;
		}
	}

	public void HardLock (bool b = true) {
		hardLock = b;
		if (b) {
			// Turning the lock on forces one instant snap on the next frame; KeepUpdating(!b) sets
			// updateStopped to the opposite of the lock.
			forcePosNRot = true;
		}
		KeepUpdating(!b);
	}
	
	public void MoveInstant () {
		// Clears stored back angles, then places pivot and camera with zero-time tweens at the
		// current targetHeight and targetDistance.
		RemoveBackAngles();
		Vector3 eulerAngles = soldier.eulerAngles;
		x = eulerAngles.y;
		y = eulerAngles.x;

		cPos = soldier.position + Vector3.up * (targetHeight - onJumpHeight) + GetCamShake();

		target.position = cPos;
		target.rotation = Quaternion.Euler(y, x, 0);

		camDir = normalDirection.x * target.forward + normalDirection.z * target.right;

		desiredPos = cPos + camDir * targetDistance;


		tweenHashtablePos["position"] = desiredPos;
		tweenHashtablePos["time"] = 0f;
		tweenHashtableRot["looktarget"] = target;
		tweenHashtableRot["time"] = 0f;
		iTween.MoveUpdate(transform, tweenHashtablePos);
		iTween.LookUpdate(transform, tweenHashtableRot);
	}

	public void KeepUpdating (bool state) {
		updateStopped = state;
	}

	public void RemoveBackAngles () {
		forcedBackAngle = 0;
		forcedYBackAngle = 0;
	}

	public void SetCamRot(Quaternion newRot){
		camTransform.rotation = newRot;
		Vector3 eulerAngles = camTransform.eulerAngles;
		x = eulerAngles.y;
		// Pitch is mapped to -180..180 so ClampAngle's limits work: 350 becomes -10.
		y = eulerAngles.x <= 180 ? eulerAngles.x : eulerAngles.x-360;
	}

	public static MouseCamera GetMouseCamera () {
		// Uses the cached instance, then the main camera's component, then any instance in the
		// scene, and caches what it finds.
		if (cam != null) {
			return cam;
		} else if (Camera.main != null) {
			cam = Camera.main.GetComponent<MouseCamera>();
		}else {
			cam = FindObjectOfType<MouseCamera>();
		}
		return cam;
	}

	public Camera GetCamera(){
		return camera;
	}
}
