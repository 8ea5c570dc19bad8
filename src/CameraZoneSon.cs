/*
 * An extra trigger volume of a camera zone. Whatever enters it is passed up to the zone's
 * FollowCamera as OnChildrenEnter, which decides whether it is the player.
 */
using UnityEngine;

public class CameraZoneSon : MonoBehaviour {

	void OnTriggerEnter(Collider other)
	{
		SendMessageUpwards("OnChildrenEnter", other, SendMessageOptions.DontRequireReceiver);
	}
}
