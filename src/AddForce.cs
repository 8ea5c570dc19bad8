/*
 * Each left click pushes the Rigidbody once, each axis of the force random between -strength and
 * strength.
 */
using UnityEngine;

public class AddForce : MonoBehaviour {
	public float strength;

	//when the mouse is down, activate the spheres add force function
	void Update() {
		if (Input.GetMouseButtonDown (0)) {
			GetComponent<Rigidbody>().AddForce(new Vector3(Random.Range(-strength,strength),Random.Range(-strength,strength),Random.Range(-strength,strength)));	
		}
	}
}
