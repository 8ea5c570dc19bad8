/*
 * Draws a green wire sphere in the editor that shows the allowedDistance radius around the rest
 * zone.
 */
using UnityEngine;

//Zona de descanso
public class RestZone : MonoBehaviour {
	public float allowedDistance = 5f;

	public void OnDrawGizmos () {
		var center = transform.position;
		Gizmos.color = Color.green;

		Gizmos.DrawWireSphere(center, allowedDistance);
	}
}
