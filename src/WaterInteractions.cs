/*
 * The water effects that surround the player. RepositionAtPlayer centres the object on the
 * player's ground position and keeps its own height (the water level); RepositionEmitters puts
 * each emitter back at the offset from this object it had at start, so emitters that are not
 * children follow after a teleport.
 */
using UnityEngine;

public class WaterInteractions : MonoBehaviour {

	public Transform[] emitters;

	private Vector3[] emitterOffsets;

	void Awake()
	{
		CaptureOffsets();
	}

	void CaptureOffsets()
	{
		emitterOffsets = new Vector3[emitters.Length];
		for(int i = 0; i < emitters.Length; i++)
		{
			if(emitters[i] != null)
			{
				emitterOffsets[i] = emitters[i].position - transform.position;
			}
		}
	}

	public void RepositionAtPlayer()
	{
		GameObject player = LevelEnemies.GetLevelEnemies().PlayerGObj;
		Vector3 newPos = player.transform.position;
		newPos.y = transform.position.y;
		transform.position = newPos;
	}

	public void RepositionEmitters()
	{
		if(emitterOffsets == null)
		{
			CaptureOffsets();
		}
		for(int i = 0; i < emitters.Length; i++)
		{
			if(emitters[i] != null)
			{
				emitters[i].position = transform.position + emitterOffsets[i];
			}
		}
	}
}
