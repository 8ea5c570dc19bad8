/*
 * Plays an enter or exit animation, with optional sounds, when the player walks into or out of the
 * trigger. Only one animation coroutine runs at a time. SetState records the latest inside flag,
 * and when the running clip ends the coroutine replays with that flag if it changed, so quick
 * in-and-out steps play in order.
 */
using System.Collections;
using UnityEngine;

public class DoorAnim : MonoBehaviour {

	public Animation anim;
	public PlaySound audio;

	public string enterAnim;
	public float enterSpeed;
	public bool destroyAfterEnter;
	public bool forceEnterAnim;
	public WrapMode enterWrapMode;
	public AudioClip enterAudio;
	public bool enterAudioIsLoop;
	public AudioClip afterEnterAudio;

	public string exitAnim;
	public float exitSpeed;
	public bool destroyAfterExit;
	public bool forceExitAnim;
	public WrapMode exitWrapMode;
	public AudioClip exitAudio;
	public bool exitAudioIsLoop;
	public AudioClip afterExitAudio;

	private bool playing;
	private bool isInside;

	void Awake () {
		if( anim == null ) {
			anim = GetComponent<Animation>();
		}
		if( audio == null ) {
			audio = GetComponent<PlaySound>();
		}
	}

	void OnTriggerEnter (Collider other) {
		if( PlayerTag(other.gameObject) ) {
			SetState(true);
		}
	}

	void OnTriggerExit(Collider other) {
		if( PlayerTag(other.gameObject) ) {
			SetState(false);
		}
	}

	void OnDisable() {
		// A deactivated object loses its coroutines, so the next enter or exit may animate again.
		if( !gameObject.activeInHierarchy ) {
			playing = false;
		}
	}

	void SetState(bool newState) {
		isInside = newState;
		if( !playing ) {
			playing = true;
			StartCoroutine( AnimCoroutine(newState) );
		}
	}

	bool PlayerTag(GameObject son){
		return son.CompareTag("Player");
	}

	IEnumerator AnimCoroutine(bool newState) {
		anim[ GetAnimName(newState) ].time = 0;
		anim[ GetAnimName(newState) ].wrapMode = newState ? enterWrapMode : exitWrapMode;
		// A speed of zero or less keeps the clip's current speed.
		if( (newState ? enterSpeed : exitSpeed) > 0 ) {
			anim[ GetAnimName(newState) ].speed = newState ? enterSpeed : exitSpeed;
		}
		anim.clip = anim.GetClip( GetAnimName(newState) );
		anim.Play();

		if( audio != null ) {
			if( (newState ? enterAudio : exitAudio) != null ) {
				// ForceOneShot is called only before exit sounds.
				if( !newState ) {
					audio.ForceOneShot();
				}
				audio.SetLoopSound(newState ? enterAudioIsLoop : exitAudioIsLoop);
				audio.playAudio = newState ? enterAudio : exitAudio;
				audio.PlayTheSound();
			}
		}

		do {
			yield return 0;
		} while( anim.isPlaying );

		// Any looping sound from the animation is stopped before the optional follow-up sound
		// plays.
		if( audio != null ) {
			audio.StopSound();
			audio.SetLoopSound(false);
			if( (newState ? afterEnterAudio : afterExitAudio) != null ) {
				audio.playAudio = newState ? afterEnterAudio : afterExitAudio;
				audio.PlayTheSound();
			}
		}

		if( newState ? destroyAfterEnter : destroyAfterExit ) {
			Destroy(gameObject);
		}

		// Example: the player enters and leaves before the enter clip ends. isInside is now false,
		// so the exit clip starts right after.
		if( isInside == newState ) {
			playing = false;
		} else {
			StartCoroutine( AnimCoroutine(isInside) );
		}
	}

	string GetAnimName(bool isInside){
		return isInside ? enterAnim : exitAnim;
	}

	/// <summary>
	/// Stops any running animation coroutine, then rewinds the current clip to its start and stops
	/// it.
	/// </summary>
	public void StopAnim() {
		if( playing ) {
			StopAllCoroutines();
			playing = false;
		}
		anim[anim.clip.name].time = 0;
		anim.Stop();
	}
}
