/*
 * While the left button is held, places this object at the world point under the cursor, 12 units
 * from the main camera.
 */
using UnityEngine;

public class mouseFollowScript : MonoBehaviour {
	//get the mouse position in world point and sets the mouse follower rigid body to that point
	// Update is called once per frame
	void Update () {
		if (Input.GetMouseButton (0)) {
			Vector3 mousePos = Input.mousePosition;
			mousePos.z = 12;
			Vector3 worldPoint = Camera.main.ScreenToWorldPoint (mousePos);
			transform.position = worldPoint;
		}
	}
}
