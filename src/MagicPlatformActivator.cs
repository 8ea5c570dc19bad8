/*
 * A hittable switch for a group of magic platforms. A hit from one of the named attack colliders
 * starts every platform if none is running, or shuts them all down otherwise. Its optional
 * animation plays the inicio, loop and final clips to match. Hits are ignored while a shutdown is
 * in progress, and ForceActive and ForceStopPlats give other scripts a one-way on or off.
 */
using UnityEngine;
using System.Collections;

public class MagicPlatformActivator : MonoBehaviour {
	
	public MagicPlatform[] activablePlatforms;
	public GameObject onHitEffect;
	bool stoppingPlatforms;
	
	void Start()
	{
		if(GetComponent<Animation>() != null)
		{
			// The loop clip is set to repeat so it keeps playing for as long as the platforms run.
			GetComponent<Animation>()["loop"].wrapMode = WrapMode.Loop;
		}
	}
	
	void ApplyDamage(DamageInfo dmgInfo)
	{
		if(dmgInfo.cubeHit.name == "AttackCone" || dmgInfo.cubeHit.name == "Box001" || dmgInfo.cubeHit.name == "Box002")
		{
			if(!stoppingPlatforms)
			{
				if(onHitEffect != null)
				{
					Instantiate(onHitEffect, transform.position, transform.rotation);
				}
				
				if(arePlatformsActive())
				{
					StopAllPlatforms();
				}
				else
				{
					ActivateAllPlatforms();
				}
			}
		}
	}
	
	public void ForceActive()
	{
		if(!arePlatformsActive())
		{
			ActivateAllPlatforms();
		}
	}
	
	void ActivateAllPlatforms()
	{
		StartCoroutine("PlayPlats");
	}
	
	IEnumerator PlayPlats()
	{
		if(GetComponent<Animation>() != null)
		{
			GetComponent<Animation>().Play("inicio");
		}
		foreach(MagicPlatform act in activablePlatforms)
		{
			act.Activate();
		}
		if(GetComponent<Animation>() != null)
		{
			GetComponent<Animation>().PlayQueued("loop");
		}
		// Polls each frame until no platform reports active, then plays the final clip.
		while(arePlatformsActive())
		{
			yield return 0;
		}
		if(GetComponent<Animation>() != null)
		{
			GetComponent<Animation>().Play("final", PlayMode.StopAll);
		}
	}
	
	void StopAllPlatforms()
	{
		if(!stoppingPlatforms)
		{
			stoppingPlatforms = true;
			StartCoroutine(StopPlats());
		}
	}
	
	IEnumerator StopPlats()
	{
		if(arePlatformsActive())
		{
			if(GetComponent<Animation>() != null && !GetComponent<Animation>().IsPlaying("loop"))
			{
				GetComponent<Animation>().Play("loop");
			}
			foreach(MagicPlatform act in activablePlatforms)
			{
				// Each TurnOff runs as a coroutine on this object, so all platforms shut down in
				// parallel.
				StartCoroutine(act.TurnOff());
			}
			while(arePlatformsActive())
			{
				yield return 0;
			}
		}
		if(GetComponent<Animation>() != null)
		{
			GetComponent<Animation>().Play("final", PlayMode.StopAll);
		}
		
		stoppingPlatforms = false;
	}
	
	/// <summary>
	/// True while any one platform is cycling or still turning off.
	/// </summary>
	bool arePlatformsActive()
	{
		foreach(MagicPlatform act in activablePlatforms)
		{
			if(act.isActive)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public void ForceStopPlats()
	{
		if(arePlatformsActive())
		{
			StopAllPlatforms();
		}
	}
}
