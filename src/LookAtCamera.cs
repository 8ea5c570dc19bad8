/*
 * Copies the main camera's rotation every frame, and removes itself when there is no main camera.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour {

    private Transform cam;

    void Start()
    {
	if(Camera.main == null)
	{
	    Destroy(this);
	    return;
	}

	cam = Camera.main.transform;
    }

    void LateUpdate()
    {
	if(cam != null)
	{
	    transform.rotation = cam.rotation;
	}
    }
}
