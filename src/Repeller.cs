/*
 * A trigger around a character that keeps other characters from standing inside it: each physics
 * step it pushes every other character it overlaps away from its owner, on the ground plane. A
 * rooted owner (UpdateBigBoy(true)) pushes at bigBoySpeed instead of pushSpeed. Characters whose
 * controller has ignoreRepeller set pass through.
 */
using UnityEngine;

public class Repeller : MonoBehaviour {

	public float pushSpeed = 3f;
	public float bigBoySpeed = 6f;

	private bool bigBoy;
	private AnimationController owner;

	public void UpdateBigBoy(bool newBigBoy)
	{
		bigBoy = newBigBoy;
	}

	void OnTriggerStay(Collider other)
	{
		if(owner == null)
		{
			// The owner is the nearest AnimationController on this object or above it.
			owner = GetComponentInParent<AnimationController>();
			if(owner == null)
			{
				return;
			}
		}
		AnimationController pushed = other.GetComponent<AnimationController>();
		if(pushed != null && pushed != owner && !pushed.ignoreRepeller)
		{
			Vector3 away = pushed.transform.position - owner.transform.position;
			away.y = 0f;
			if(away.sqrMagnitude > 0f)
			{
				pushed.PushPosition(away.normalized * (bigBoy ? bigBoySpeed : pushSpeed), owner.gameObject);
			}
		}
	}
}
