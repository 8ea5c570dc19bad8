/*
 * Disables this object's collider, then enables it after startWait for duration seconds.
 */
using UnityEngine;
using System.Collections;

public class RayActivator : MonoBehaviour {

	public float startWait;
	public float duration = 2f;

	void Start()
	{
		StartCoroutine(ActivateCollision());
	}

	IEnumerator ActivateCollision()
	{
		Collider coll = GetComponent<Collider>();
		coll.enabled = false;
		if (startWait > 0.0f)
			yield return new WaitForSeconds(startWait);
		coll.enabled = true;
		if (duration > 0.0f)
			yield return new WaitForSeconds(duration);
		coll.enabled = false;
	}

}
