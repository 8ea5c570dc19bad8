/*
 * A lockable, hittable part of an enemy. Hits that reach it go to bodyGob's brain as weak spot
 * damage, marked as coming from this spot. A blocked spot cannot be locked on and its hits do not
 * count; priority orders spots when the lock-on picks one, and targetPos is where the lock-on
 * marker sits. rimMaterialOnHit is the material index a hit on this spot flashes (-1 all).
 */
using UnityEngine;

public class WeakSpot : MonoBehaviour {

	public GameObject bodyGob;
	public Transform targetPos;
	public int priority;
	public bool blockedSpot;
	public int rimMaterialOnHit = -1;

	void ApplyDamage(DamageInfo dmInfo)
	{
		if(bodyGob != null)
		{
			CommandController body = bodyGob.GetComponent<CommandController>();
			if(body != null)
			{
				// A copy, because the attack reuses its DamageInfo for later hits.
				DamageInfo spotInfo = new DamageInfo(ref dmInfo);
				spotInfo.fromWeakPoint = this;
				body.WeakSpotDamage(spotInfo);
			}
		}
	}
}
