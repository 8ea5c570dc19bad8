/*
 * Turns in degrees per second about local axes, scaled by frame time; X uses Vector3.left, so a
 * positive speedX turns opposite to Vector3.right.
 */
using UnityEngine;

// Rotates the object continuously around the selected axes.
public class rotationHelper : MonoBehaviour {
	public bool rotateX;
	public bool rotateY;
	public bool rotateZ;
	public float speedX;
	public float speedY;
	public float speedZ;

	// Update is called once per frame
	void Update () {
		if(rotateX)
			transform.Rotate(Vector3.left*speedX*Time.deltaTime);
		if(rotateY)
			transform.Rotate(Vector3.up*speedY*Time.deltaTime);
		if(rotateZ)
			transform.Rotate(Vector3.forward*speedZ*Time.deltaTime);
	}

}
