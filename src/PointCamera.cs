/*
 * Takes over the MouseCamera and holds it at a fixed camPosition while one of the two characters
 * from LevelEnemies.GetErgo or GetBearer is in the zone, then hands it back on exit. Entry arrives
 * through OnChildrenEnter and exit through this object's OnTriggerExit. With triggersWithButton,
 * entering only arms the zone, and the "restorecamera" key toggles the fixed view in Update. A
 * lerpSpeed above 0 glides the camera in and out, while 0 snaps it. The trigger handlers, Update
 * and the coroutines share isInside, movedCamera and takeCamControl.
 */
using UnityEngine;
using System.Collections;

public class PointCamera : MonoBehaviour
{
	MouseCamera cam;
	LevelEnemies lvlEnemies;
	/// <summary>
	/// Height added to the player position when looking at the player; Start replaces it with the
	/// camera's normalHeight.
	/// </summary>
	float alturaJugador = 4;

	public bool	lookAtPlayer = false;
	public float lerpSpeed = 0.0f;
	GameObject camera;
	public GameObject camPosition;
	
	public bool triggersWithButton = false;
	Vector3 lastPos = Vector3.zero;
	bool movedCamera = false;
	bool isInside = false;
	/// <summary>
	/// Ensures cam.GetCameraControl runs once per takeover; RestoreCameraControl clears it.
	/// </summary>
	bool takeCamControl;

	void Start()
	{
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		cam = Camera.main.GetComponent<MouseCamera> ();
		
		alturaJugador = cam.normalHeight;
	}

	void OnChildrenEnter(UnityEngine.Collider other)
	{
		// Entries while already inside are ignored, so the second character
		// entering does not restart the move.
		if(CorrectTagOnParent(other.gameObject) && ! isInside)
		{
			isInside = true;
			if (! triggersWithButton)
			{
				GetCameraControl ();
				
				lvlEnemies.ForceCurrCamPos(6.0f, gameObject);
				
				cam.forceBackPos = true;
				
				CameraPositioning();
			}
		}
	}

	void GetCameraControl()
	{
		if (! takeCamControl)
		{
			takeCamControl = true;
			cam.GetCameraControl();
		}
	}

	void RestoreCameraControl()
	{
		takeCamControl = false;
		cam.RestoreCameraControl();
	}

	/// <summary>
	/// StopAllCoroutines cancels a glide or snap in progress before the new one starts.
	/// </summary>
	void CameraPositioning()
	{
		StopAllCoroutines();
		GetCameraControl();
		
		lvlEnemies.ForceCurrCamPos(6.0f, gameObject);

		if (lerpSpeed > 0.0f)
		{
			StartCoroutine("LerpCam", true);
		}
		else
		{
			StartCoroutine(MoveToStart());
		}
	}

	/// <summary>
	/// Waits one frame, then snaps position and rotation to camPosition, repeating for as long as
	/// the camera is found away from it after a frame.
	/// </summary>
	System.Collections.IEnumerator MoveToStart()
	{
		yield return 0;
		do
		{
			movedCamera = true;
			
			cam.transform.position = camPosition.transform.position;
			
			Quaternion camRot = camPosition.transform.rotation;
			cam.transform.rotation = camRot;
			
			yield return 0;
		}
		while(cam.transform.position != camPosition.transform.position);
	}

	
	void CameraRestore()
	{
		StopAllCoroutines();
		if (lerpSpeed > 0.0f)
		{
			StartCoroutine("LerpCam", false);
		}
		else
		{
			RestoreCameraControl ();
		}
	}

	/// <summary>
	/// Each frame covers lerpSpeed × deltaTime of the remaining distance, e.g. lerpSpeed 3 at 60
	/// fps covers 5% per frame, so the approach slows near the end and snaps within 0.5 units.
	/// Gliding out targets MouseCamera's own desiredPos and turns toward cam.target, and control is
	/// handed back only on arrival.
	/// </summary>
	IEnumerator LerpCam(bool lerpIn)
	{
		yield return 0;
		Vector3 desiredPos = lerpIn ? camPosition.transform.position : cam.desiredPos;
		
		Quaternion desiredRotation = Quaternion.identity;
		
		while(Vector3.Distance(cam.transform.position, desiredPos) > 0.5f)
		{
			desiredPos = lerpIn ? camPosition.transform.position : cam.desiredPos;
			
			cam.transform.position = Vector3.Lerp(cam.transform.position, desiredPos, lerpSpeed*Time.deltaTime);
			
			if (lookAtPlayer)
			{
				cam.transform.LookAt(lvlEnemies.PlayerGObj.transform.position + new Vector3(0, alturaJugador, 0));
			}
			else
			{
				desiredRotation = lerpIn ? camPosition.transform.rotation : Quaternion.LookRotation(cam.target.position - cam.transform.position);
				cam.transform.rotation = Quaternion.Lerp(cam.transform.rotation, desiredRotation, lerpSpeed*Time.deltaTime);
			}
			
			yield return 0;
		}
		cam.transform.position = desiredPos;
		if (!lerpIn)
		{
			RestoreCameraControl();
		}
		else {
			movedCamera = true;
		}
	}

	/// <summary>
	/// Leaving clears the forced back position and cancels any move before the camera is restored.
	/// </summary>
	void OnTriggerExit(UnityEngine.Collider other)
	{
		if(CorrectTagOnParent(other.gameObject) && isInside)
		{
			isInside = false;
			cam.forceBackPos = false;
			lvlEnemies.ForceCurrCamPos(6.0f, gameObject);
			StopAllCoroutines();
			movedCamera = false;
			
			CameraRestore();
		}
	}
	
	bool CorrectTagOnParent(GameObject son)
	{
		return son == lvlEnemies.GetErgo () || son == lvlEnemies.GetBearer ();
	}

	/// <summary>
	/// In button mode movedCamera mirrors the key: a change to true positions the camera and a
	/// change to false restores it. While the camera is moved, its rotation is re-applied every
	/// frame.
	/// </summary>
	void Update ()
	{
		if(isInside)
		{
			if(triggersWithButton)
			{
				bool current = lvlEnemies.IsKey("restorecamera");
				if(movedCamera != current)
				{				
					if(current)
					{
						CameraPositioning();
					}
					else
					{
						CameraRestore();
					}
					
					movedCamera = current;
				}
			}
			
			if(movedCamera)
			{
				if (lookAtPlayer)
				{
					cam.transform.LookAt(lvlEnemies.PlayerGObj.transform.position + new Vector3(0, alturaJugador, 0));
				}
				else
				{
					cam.transform.rotation = camPosition.transform.rotation;
				}
			}
		}
	}

	/// <summary>
	/// Box test that uses localScale as the half-size on each axis, e.g. at x = 10 with scale x = 3
	/// the player's x must lie strictly between 7 and 13.
	/// </summary>
	bool playerIsInCoords()
	{
		return 
			lvlEnemies.PlayerGObj.transform.position.x < transform.position.x + transform.localScale.x &&
				lvlEnemies.PlayerGObj.transform.position.x > transform.position.x - transform.localScale.x &&
				lvlEnemies.PlayerGObj.transform.position.y < transform.position.y + transform.localScale.y &&
				lvlEnemies.PlayerGObj.transform.position.y > transform.position.y - transform.localScale.y &&
				lvlEnemies.PlayerGObj.transform.position.z < transform.position.z + transform.localScale.z &&
				lvlEnemies.PlayerGObj.transform.position.z > transform.position.z - transform.localScale.z;
	}

	/// <summary>
	/// Editor marker: a sphere of radius 1 at camPosition and a 50-unit ray along its forward
	/// direction.
	/// </summary>
	void OnDrawGizmos()
	{
		if (camPosition != null)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawSphere (camPosition.transform.position, 1);
			
			Quaternion tmpAngles = camPosition.transform.rotation;
			
			camPosition.transform.rotation = tmpAngles;
			Gizmos.DrawRay (camPosition.transform.position, camPosition.transform.forward * 50);
		}
	}
}
