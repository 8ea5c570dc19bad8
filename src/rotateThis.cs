/*
 * Spins its object while enabled, by speed degrees per second around each local axis.
 */
using UnityEngine;

public class rotateThis : MonoBehaviour {

	public Vector3 speed = new Vector3(0f, 90f, 0f);

	void Update()
	{
		transform.Rotate(speed * Time.deltaTime);
	}
}
