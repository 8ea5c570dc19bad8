/*
 * A floor switch that, when the player steps on it, plays a press-down animation and sound, spawns
 * an optional effect from the "Effect" pool at trapPlace, fires each linked blade trap, then waits
 * timeToReactivate seconds, plays the rise animation and rearms. The trigger collider stays off
 * for the whole cycle.
 */
using UnityEngine;
using System.Collections;

public class PulsadorTrap : MonoBehaviour {
	public Animation anim;
	public string animBajada = "brick_animation_animation";
	public string animSubida = "brick_animation_animation_up";
	public AudioClip audioBajada;
	public AudioClip audioSubida;
	public float timeToReactivate = 1f;

	public GameObject trap2Instantiate;
	public Transform trapPlace;
	public CuchillaTrap[] trapsActivated;

	private Collider collider;
	private PlaySound sndPlayer;

	private void Awake() {
		collider = GetComponent<Collider>();
		sndPlayer = GetComponent<PlaySound>();
	}

	private void OnTriggerEnter ( Collider coll ) {
		if(coll.CompareTag("Player")) {
			// Stays off until the coroutine's last step, so stepping on the plate again mid-cycle
			// starts no second run.
			collider.enabled = false;
			StartCoroutine(ActivateTrap());
		}
	}

	private IEnumerator ActivateTrap() {
		anim.Play(animBajada);
		sndPlayer.playAudio = audioBajada;
		sndPlayer.PlayTheSound();			
		// The do-while always yields at least one frame, then polls every frame until the press
		// animation ends.
		do
			yield return 0;
		while(anim.isPlaying);
		if(trap2Instantiate != null)
			PathologicalGames.PoolManager.Pools["Effect"].Spawn(trap2Instantiate.transform, trapPlace.transform.position, trap2Instantiate.transform.rotation * trapPlace.rotation);
		foreach(CuchillaTrap cT in trapsActivated)	{
			cT.StartTraps();
			cT.StopTraps();
		}
		yield return new WaitForSeconds(timeToReactivate);
		anim.Play(animSubida);
		sndPlayer.playAudio = audioSubida;
		sndPlayer.PlayTheSound();
		do
			yield return 0;
		while(anim.isPlaying);
		collider.enabled = true;
	}
}
