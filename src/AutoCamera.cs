/*
 * Keeps the main camera trailing target at the offset distance, given in the target's local space,
 * and turning horizontally to face it. In LateUpdate, once the camera is farther than that
 * offset's length, it is pulled onto the line from target through camera at that length; otherwise
 * it eases toward the last pulled-in position. Holding E or Q orbits it about the target's
 * vertical axis at 35 degrees per second. Another script can suspend all this with
 * getCameraControl and resume it with returnCameraControl.
 */
using UnityEngine;

//This should go in the camera

public class AutoCamera : MonoBehaviour 
{
	public float speed = 5;
	public float rotationSpeed = 2.5f;
	public float stoppedCameraSpeed = 0.5f;

	public GameObject target;
	public Vector3 distance;
	public Quaternion cameraRotation;

	private Camera cam;

	private float degrees = 0;

	private Vector3 lastDesiredPosition;
	private Vector3 lastTargetPos;
	private float origDistance;
	private Transform fakeTransf;

	private bool rotatedCamera=false;

	private bool anotherScriptMovingCamera = false;
	private Object scriptUsingCamera;

	// Use this for initialization
	void Start () 
	{
		cam = Camera.main;
		RestorePosition ();

		// TransformDirection keeps length, so this is the offset's magnitude; distance (0,3,-4)
		// gives 5.
		origDistance = Vector3.Distance (target.transform.position, (target.transform.position + target.transform.TransformDirection(distance)));
	}

	public void getCameraControl(Object script) {
		scriptUsingCamera = script;
		anotherScriptMovingCamera = true;
	}
	
	public void returnCameraControl(Object script) {
		// Only the current holder can release; a later getCameraControl replaces the holder.
		if (script == scriptUsingCamera)
			anotherScriptMovingCamera = false;
	}
	
	// Place the camera back at its default position
	public void RestorePosition() {
		RestorePosition (target.transform.position + target.transform.TransformDirection (distance));
	}

	public void RestorePosition(Vector3 startCameraPos) {
		cam.transform.rotation = target.transform.rotation;
		
		lastDesiredPosition = cam.transform.position = startCameraPos;
		
		lastTargetPos = target.transform.position;
	}

	void LateUpdate () 
	{
		if (!anotherScriptMovingCamera) {
			Vector3 desiredPosition = target.transform.position + target.transform.TransformDirection (distance); //where we want the camera to be. Essentially follow the player.		
		
			// Distances and look directions use this transform but moves use Camera.main, so they
			// agree only when this sits on the main camera.
			float curDistance = Vector3.Distance (transform.position, target.transform.position);
			
		//if keys are down turn camera
			if (Input.GetKey (KeyCode.E)) {
				// rotatedCamera stays set after the key is released, until the target moves.
				rotatedCamera = true;
				degrees = 35;
			} else if (Input.GetKey (KeyCode.Q)) {
				rotatedCamera = true;
				degrees = -35;
			} else {
				degrees = 0;
			}
			//follow mode the camera follows the player, no collisions with other objects though.
			
			if (origDistance < curDistance)
		{	//if distance between camera and player is increasing or decreasing the distance will decrease or increase to follow the player.
				Vector3 goingTo = goingToCam ();
					lastDesiredPosition = goingTo;	//keep updated last desired position
					cam.transform.position = goingTo;	//set the camera to exact position
					if (degrees != 0) //if we're pressing keys for rotating the camera then lets rotate around the y axis the camera around the player not rotating about itself
					{
						// The orbit is about the vertical line through the target, then y is reset
						// to the desired height, target y plus distance.y.
						cam.transform.RotateAround (target.transform.position,Vector3.up, degrees*Time.deltaTime);	
					//rotate the camera about the player on the y axis
						cam.transform.position = new Vector3(cam.transform.position.x,desiredPosition.y,cam.transform.position.z);
					//taking the cameras position setting it back to its 'natural' y axis
						
					}

				// Zeroing y gives a yaw-only look, and the Lerp eases toward it at a
				// frame-time-scaled rate.
				Quaternion cameraLookAt = Quaternion.LookRotation (new Vector3(target.transform.position.x-transform.position.x,0, target.transform.position.z-transform.position.z));
					cam.transform.rotation = Quaternion.Lerp (cam.transform.rotation, cameraLookAt, Time.deltaTime * rotationSpeed);
		} else 
		{
			//if not moving
				if(degrees==0&&!rotatedCamera)
				{
					// With stoppedCameraSpeed 0.5 at 60 fps, each frame closes about 0.8% of the
					// gap.
					cam.transform.position = Vector3.Lerp (cam.transform.position, lastDesiredPosition, Time.deltaTime * stoppedCameraSpeed);	//move camera to position as per last updated position
		 		}
				else
				{
					// With the flag set but no key held, this turns by zero and just holds the
					// orbited view instead of drifting back.
					cam.transform.RotateAround(target.transform.position, Vector3.up, degrees*Time.deltaTime);
					//same as above
					cam.transform.position = new Vector3(cam.transform.position.x,desiredPosition.y,cam.transform.position.z);	//same as above
				}
			
			//look at the player
				Quaternion cameraLookAt = Quaternion.LookRotation (new Vector3(target.transform.position.x-transform.position.x,0, target.transform.position.z-transform.position.z));
				cam.transform.rotation = Quaternion.Lerp (cam.transform.rotation, cameraLookAt, Time.deltaTime * rotationSpeed);
		}
		
			if(degrees==0 && rotatedCamera && lastTargetPos != target.transform.position)
			{
				rotatedCamera = false;
			}
			lastTargetPos = target.transform.position;
			}
	}
	
	public Vector3 goingToCam()
	{
		// Target at origin, camera at (0,0,-10), origDistance 5 and distance.y 3 give (0,3,-5).
		Vector3 goingTo = (cam.transform.position - target.transform.position).normalized * origDistance + target.transform.position;
		goingTo.y = target.transform.position.y + distance.y;
		return goingTo;
	}
}
