/*
 * Marks a teleport spot and draws its allowedDistance radius as a green wire sphere.
 */
using UnityEngine;

public class TeleportPoint : MonoBehaviour
{
	public int specialValue;
	public float allowedDistance = 5;
	
	public void OnDrawGizmos()
	{
		Vector3 spherePos = transform.position;
		
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(spherePos, allowedDistance);
	}
}
