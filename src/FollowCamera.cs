/*
 * Takes over the main camera while the player object returned by GetErgo or GetBearer is inside
 * this zone, and moves the camera along a chain of set camera positions. Each LateUpdate, the
 * player's ground position is projected onto the nearest segment of pathLines. The fraction along
 * that segment blends position and rotation between the matching camPos entries. Entry grabs
 * camera control, and leaving tweens back through LerpCam before control is handed back. isInside
 * and hasCamControl keep entry and release from running twice, and pathLines and camPos are read
 * by the same index.
 */
using UnityEngine;
using System.Collections;

public class FollowCamera : MonoBehaviour {

    private float alturaJugador = 4;
    private MouseCamera cam;
    private LevelEnemies lvlEnemies;

    public GameObject[] pathLines;
    public GameObject[] camPos;
    public float lerpSpeed;
    public float salidaSpeed = -1;
    public bool usePlayerY;

    public float minY = -10000;
    public float extraHeight = 1.5f;

    public bool turnOffGobOnExit;

    public InteractArea[] cutsceneBlockers;
    public CameraZoneSon[] allSons;
    public bool audioSourceOnCamera = true;

    private Vector3 desiredPos;
    private Quaternion desiredRot;

    private bool isLerping;
    private bool isInside;
    private bool hasCamControl;
    private float triggeredAt = -100;

    void Awake()
    {
	lvlEnemies = LevelEnemies.GetLevelEnemies();
	cam = Camera.main.GetComponent<MouseCamera>();
	alturaJugador = cam.normalHeight;

	// A salidaSpeed of -1 means no exit speed was set, so exiting uses the same speed as entering.
	if(salidaSpeed == -1)
	{
	    salidaSpeed = lerpSpeed;
	}
    }

    void OnChildrenEnter(Collider other)
    {
	if(CorrectTagOnParent(other.gameObject))
	{
	    ForceEnter();
	}
    }
    public void ForceEnter()
    {
	if(!isInside)
	{
	    isInside = true;
	    triggeredAt = Time.time;

	    // Cancels an exit tween that is still running, so it cannot hand camera control back after
	    // the player has come back in.
	    StopAllCoroutines();

	    // If the player re-enters during an exit tween, hasCamControl is still true, so
	    // GetCameraControl is not requested a second time.
	    if(!hasCamControl)
	    {
		hasCamControl = true;
		cam.GetCameraControl(audioSourceOnCamera);
	    }

	    lvlEnemies.ForceCurrCamPos(6f, gameObject);
	}
    }

    void CameraPositioning()
    {
	StopAllCoroutines();
	if(!hasCamControl)
	{
	    hasCamControl = true;
	    cam.GetCameraControl(audioSourceOnCamera);
	}

	lvlEnemies.ForceCurrCamPos(6f, gameObject);

	if(lerpSpeed > 0)
	{
	    StartCoroutine("LerpCam", true);
	}
	else
	{
	    cam.transform.position = desiredPos + cam.GetCamShake();

	    Quaternion rot = desiredRot;
	    cam.SetCamRot(rot);

	}
    }

    void CameraRestore()
    {
	StopAllCoroutines();
	// If the exit comes within one frame of the entry, there is nothing to tween back from, so
	// control is restored at once.
	if(lerpSpeed > 0 && Time.time > triggeredAt + Time.deltaTime)
	{
	    StartCoroutine("LerpCam", false);
	}
	else
	{
	    ExitCamera();
	}
    }
    void ExitCamera()
    {
	cam.RestoreCameraControl();
	hasCamControl = false;
    }

    /// <summary>
    /// Runs for distance / speed seconds: 10 units at speed 5 gives 2 seconds, and lerp climbs from
    /// 0 to 1 over that time. Tweening in moves toward the zone's desiredPos and desiredRot.
    /// Tweening out follows the camera's own desiredPos every frame and looks at cam.target, so the
    /// hand-back meets wherever the normal camera currently wants to be.
    /// </summary>
    IEnumerator LerpCam(bool lerpIn)
    {
	float usedSpeed = lerpIn ? lerpSpeed : salidaSpeed;

	isLerping = true;

	desiredPos = lerpIn ? desiredPos : cam.desiredPos;
	float duration = Vector3.Distance(desiredPos, cam.transform.position) / usedSpeed;
	Vector3 origPos = cam.transform.position;
	Quaternion origRot = cam.transform.rotation;

	float startAt = Time.time;

	if(usePlayerY)
	{
	    desiredPos.y = lvlEnemies.PlayerGObj.transform.position.y + extraHeight;
	}

	Quaternion desiredRotation = Quaternion.identity;

	float lerp = 0f;
	while(lerp < 1f)
	{
	    lerp = (Time.time - startAt) / duration;

	    desiredPos = lerpIn ? desiredPos : cam.desiredPos;
	    if(usePlayerY)
	    {
		// With usePlayerY, the height is blended separately, between the camera's own height and
		// the player's height plus extraHeight, and never goes below minY.
		desiredPos.y = lerpIn ? Mathf.Max(minY, Mathf.Lerp(cam.desiredPos.y, lvlEnemies.PlayerGObj.transform.position.y + extraHeight, lerp)) : Mathf.Max(minY, Mathf.Lerp(lvlEnemies.PlayerGObj.transform.position.y + extraHeight, cam.desiredPos.y, lerp));
	    }
	    cam.transform.position = Vector3.Lerp(origPos, desiredPos, lerp) + cam.GetCamShake();

	    desiredRotation = lerpIn ? desiredRot : Quaternion.LookRotation(cam.target.position - cam.transform.position);
	    cam.SetCamRot(Quaternion.Lerp(origRot, desiredRotation, lerp));

	    yield return 0;
	}

	if(usePlayerY)
	{
	    desiredPos.y = lerpIn ? Mathf.Max(minY, Mathf.Lerp(cam.desiredPos.y, lvlEnemies.PlayerGObj.transform.position.y + extraHeight, lerp)) : Mathf.Max(minY, Mathf.Lerp(lvlEnemies.PlayerGObj.transform.position.y + extraHeight, cam.desiredPos.y, lerp));
	}
	// The last frame's lerp can pass 1, so the camera is snapped exactly onto the target once the
	// loop ends.
	cam.transform.position = desiredPos + cam.GetCamShake();
	if(!lerpIn)
	{
	    cam.RestoreCameraControl();
	    hasCamControl = false;
	}

	isLerping = false;

	// The zone object is switched off only after the exit tween has finished and control has been
	// returned.
	if(!lerpIn)
	{
	    if(turnOffGobOnExit)
	    {
		gameObject.SetActive(false);
	    }
	}
    }

    void OnTriggerExit(Collider other)
    {
	if(CorrectTagOnParent(other.gameObject))
	{
	    ForceExit();
	}
    }
    public void ForceExit()
    {
	if(isInside)
	{
	    isInside = false;
	    lvlEnemies.ForceCurrCamPos(6f, gameObject);
	    StopAllCoroutines();
	    CameraRestore();
	}
    }
    public void ExitIn(float wait)
    {
	Invoke("ForceExit", wait);
    }
    /// <summary>
    /// Hands control back immediately, without any tween and without the ForceCurrCamPos call that
    /// ForceExit makes.
    /// </summary>
    public void InstantExit()
    {
	if(isInside)
	{
	    isInside = false;
	    StopAllCoroutines();
	    ExitCamera();
	}
    }
    public bool IsInside
    {
	get
	{
	    return isInside;
	}
    }

    void OnApplicationQuit()
    {
	isInside = false;
    }
    public void OnDisable()
    {
	// Skipped while a level is loading. Otherwise, disabling the zone while inside releases the
	// camera at once, so it does not stay locked.
	if((isInside || hasCamControl) && !Application.isLoadingLevel)
	{
	    isInside = false;
	    if(lvlEnemies != null)
	    {
		lvlEnemies.ForceCurrCamPos(6f, gameObject);
	    }
	    StopAllCoroutines();
	    if(cam != null)
	    {
		cam.RestoreCameraControl();
	    }
	    hasCamControl = false;
	}
    }

    /// <summary>
    /// Compares object identity against the two objects from LevelEnemies; no tag is checked.
    /// </summary>
    bool CorrectTagOnParent(GameObject son)
    {
	return son == lvlEnemies.GetErgo() || son == lvlEnemies.GetBearer();
    }

    /// <summary>
    /// Returns how far the point lies along the segment from currPoint to the next point, as a
    /// fraction on the ground plane. Example: with A at (0,0,0), B at (10,0,0) and the point at
    /// (4,0,0), it returns 0.4. It returns -1 before any segment is chosen. It returns 0 at the
    /// last point, or when the point is farther from B than the segment is long.
    /// </summary>
    float GetLerpDistance(Vector3 posInLine)
    {
	if(currPoint == -1) return -1;
	Vector3 point = pathLines[currPoint].transform.position;
	point.y = 0;

	if(pathLines.Length <= currPoint + 1) return 0;
	Vector3 point2 = pathLines[currPoint + 1].transform.position;
	point2.y = 0;

	posInLine.y = 0;

	float totalDistance = Vector3.Distance(point, point2);
	float distanceToA = Vector3.Distance(point, posInLine);
	float distanceToB = Vector3.Distance(point2, posInLine);
	if(distanceToB > totalDistance)
	{
	    return 0;
	}
	return distanceToA / totalDistance;
    }

    /// <summary>
    /// Projects the player onto every segment with t = (AP·AB)/|AB|². Example: A at (0,0), B at
    /// (10,0) and the player at (4,3) give t = 0.4, so the projected point is (4,0). The nearest
    /// clamped projection wins and its index is written into currPoint, which GetLerpDistance and
    /// LateUpdate then read. Vector3.zero marks that no candidate has been chosen yet.
    /// </summary>
    Vector3 GetFakePlayerPos()
    {
	Vector3 minorFakePlayer = Vector3.zero;

	Vector3 lvlPos = lvlEnemies.PlayerGObj.transform.position;
	lvlPos.y = 0;

	for(int i = 0; i < pathLines.Length; i++)
	{
	    if(pathLines.Length > i + 1)
	    {
		Vector3 point = pathLines[i].transform.position;
		Vector3 point2 = pathLines[i + 1].transform.position;
		point.y = 0;
		point2.y = 0;
		Vector3 AP = new Vector3(lvlPos.x - point.x, 0, lvlPos.z - point.z);
		Vector3 AB = new Vector3(point2.x - point.x, 0, point2.z - point.z);
		float ab2 = Mathf.Pow(AB.x, 2) + Mathf.Pow(AB.z, 2);
		float ap_ab = AP.x * AB.x + AP.z * AB.z;
		float t = ap_ab / ab2;
		Vector3 fakePlayerPos = new Vector3(point.x + AB.x * t, 0, point.z + AB.z * t);
		fakePlayerPos = SetBetweenPoints(fakePlayerPos, point, point2);
		if(minorFakePlayer == Vector3.zero || Vector3.Distance(minorFakePlayer, lvlPos) > Vector3.Distance(fakePlayerPos, lvlPos))
		{
		    minorFakePlayer = fakePlayerPos;
		    currPoint = i;
		}

	    }
	    else
	    {
		// The last path point has no following segment, so the point itself is the candidate.
		Vector3 point = pathLines[i].transform.position;
		point.y = 0;

		if(minorFakePlayer == Vector3.zero || Vector3.Distance(minorFakePlayer, lvlPos) > Vector3.Distance(point, lvlPos))
		{
		    minorFakePlayer = point;
		    currPoint = i;
		}
	    }
	}

	return minorFakePlayer;
    }
    /// <summary>
    /// Clamps a projected point onto the segment. A point farther from A than the segment is long
    /// lies past B and returns B, and the reverse returns A.
    /// </summary>
    Vector3 SetBetweenPoints(Vector3 desiredPoint, Vector3 pointA, Vector3 pointB)
    {
	desiredPoint.y = 0;
	pointA.y = 0;
	pointB.y = 0;

	float distToA = Vector3.Distance(desiredPoint, pointA);
	float distToB = Vector3.Distance(desiredPoint, pointB);
	float totalDist = Vector3.Distance(pointA, pointB);
	if(distToA > totalDist) return pointB;
	if(distToB > totalDist) return pointA;
	return desiredPoint;
    }

    void LateUpdate()
    {
	if(isInside)
	{
	    float lerpDistance = GetLerpDistance(GetFakePlayerPos());

	    if(currPoint != -1)
	    {
		// At the last path point, camPos[currPoint] is used as it is. So camPos needs at least as
		// many entries as pathLines.
		desiredPos = camPos.Length <= currPoint + 1 ? camPos[currPoint].transform.position : Vector3.Lerp(camPos[currPoint].transform.position, camPos[currPoint + 1].transform.position, lerpDistance);
		if(usePlayerY)
		{
		    desiredPos.y = lvlEnemies.PlayerGObj.transform.position.y + extraHeight;
		}
		desiredRot = camPos.Length <= currPoint + 1 ? camPos[currPoint].transform.rotation : Quaternion.Lerp(camPos[currPoint].transform.rotation, camPos[currPoint + 1].transform.rotation, lerpDistance);

		desiredPos.y = Mathf.Max(minY, desiredPos.y);

		UpdateCamPos();
	    }
	}
    }
    void UpdateCamPos()
    {
	// While any blocker reports UsingItem, the zone leaves the camera alone.
	if(!InCutscene())
	{
	    // Here lerpSpeed is a per-frame blend factor (0.1 closes 10% of the remaining gap each
	    // frame), while LerpCam uses it as units per second.
	    cam.transform.position = Vector3.Lerp(cam.transform.position, desiredPos, lerpSpeed > 0 ? lerpSpeed : 1f) + cam.GetCamShake();
	    cam.SetCamRot(Quaternion.Lerp(cam.transform.rotation, desiredRot, lerpSpeed > 0 ? lerpSpeed : 1f));
	}
    }
    bool InCutscene()
    {
	foreach(InteractArea iArea in cutsceneBlockers)
	{
	    if(iArea.UsingItem)
	    {
		return true;
	    }
	}

	return false;
    }
    /// <summary>
    /// Stays -1 until GetFakePlayerPos has chosen a segment.
    /// </summary>
    private int currPoint = -1;

    void OnDrawGizmos()
    {
	if(pathLines != null)
	{
	    Gizmos.color = Color.green;
	    for(int i = 0; i < pathLines.Length; i++)
	    {
		GameObject path = pathLines[i];
		Gizmos.DrawSphere(path.transform.position, .25f);
		if(pathLines.Length > i + 1)
		{
		    Gizmos.DrawLine(path.transform.position, pathLines[i + 1].transform.position);
		}
	    }
	}
	if(camPos != null)
	{
	    Gizmos.color = Color.yellow;
	    foreach(GameObject camPosition in camPos)
	    {
		Gizmos.DrawSphere(camPosition.transform.position, .5f);
		Gizmos.DrawRay(camPosition.transform.position, camPosition.transform.forward);
	    }
	}
    }
    /// <summary>
    /// Switches the colliders on every child zone and on this object together.
    /// </summary>
    public void SetColliders(bool newValue)
    {
	foreach(CameraZoneSon son in allSons)
	{
	    son.GetComponent<Collider>().enabled = newValue;
	}
	GetComponent<Collider>().enabled = newValue;
    }
    public void DisableCollider()
    {
	SetColliders(false);
    }
}
