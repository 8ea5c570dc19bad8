/*
 * Plays one named clip on an Animation when its chosen trigger fires: Start, enable, a PlayAnim
 * call, a hit or the player entering. AnimCoroutine sets up the clip and starts the active sounds
 * and the start message. It then waits while the clip plays or is paused, and afterwards stops the
 * sounds, plays pauseSounds, sends the end message and can destroy the object. PauseAnim switches
 * between pause and resume and keeps the clip time in pausedAnimTime. The playing and paused flags
 * tie these together.
 */
using UnityEngine;
using System.Collections;

public class AnimationPlayer : MonoBehaviour {
	public TriggerMode triggerMode = TriggerMode.Start;
	public WrapMode wrapMode;
	public bool destroyAfterPlayingIt = false;
	public string animName;
	/// <summary>
	/// Zero or less keeps the clip's own speed.
	/// </summary>
	public float speed = 0f;

	public Animation anim;
	public PlaySound[] activeSounds;
	public PlaySound[] pauseSounds;
	public bool pauseAudioOnPauseAnim = true;
	public float pauseAudioIn = 0.1f;

	public GameObject msgTargetOnStart;
	public string msgOnStart = string.Empty;
	public GameObject msgTargetOnEnd;
	public string msgOnEnd = string.Empty;

	public bool activateIfNotPlaying;



	bool playing;
	bool paused;

	float pausedAnimTime;


	void Awake () {
		if (anim == null) {
			anim = GetComponent<Animation>();
		}
	}


	void Start () {
		TryStartCoroutine(TriggerMode.Start);
	}


	public void PlayAnim () {
		TryStartCoroutine(TriggerMode.Message);
	}


	void OnEnable () {
		TryStartCoroutine(TriggerMode.Enable);
	}


	void OnDisable () {
		// Only a deactivated object loses its coroutines; a disabled component keeps its run going.
		if (!gameObject.activeInHierarchy) {
			playing = false;
			paused = false;
		}
	}


	void ApplyDamage (DamageInfo dmInfo) {
		TryStartCoroutine(TriggerMode.Hit);
	}


	void OnTriggerEnter (Collider other) {
		if (PlayerTag(other.transform)) {
			TryStartCoroutine(TriggerMode.TriggerEnter);
		}
	}


	/// <summary>
	/// Only the trigger that matches triggerMode starts playback, and never while a run is in
	/// progress.
	/// </summary>
	void TryStartCoroutine (TriggerMode triggerUsed) {
		if (triggerMode == triggerUsed && playing == false) {
			StartCoroutine(AnimCoroutine());
		}
	}


	/// <summary>
	/// Walks up the parents, so a collider on any child of the player counts.
	/// </summary>
	bool PlayerTag ( Transform son ) {
		if (son.CompareTag("Player")) {
			return true;
		}
		if (son.transform.parent != null) {
			return PlayerTag(son.transform.parent);
		}
		return false;
	}


	IEnumerator AnimCoroutine () {
		playing = true;

		anim[animName].time = 0f;
		anim[animName].wrapMode = wrapMode;
		if (speed > 0)
			anim[animName].speed = speed;

		anim.clip = anim.GetClip(animName);
		anim.Play();	


		foreach (PlaySound ps in activeSounds) {
			ps.PlayTheSound();
		}

		if (msgTargetOnStart != null && !string.IsNullOrEmpty(msgOnStart)) {
			msgTargetOnStart.SendMessage(msgOnStart);
		}
		// paused keeps the loop alive: PauseAnim stops the Animation, so isPlaying is false while
		// paused.
		do {
			yield return 1;
		}
		while (anim.isPlaying || paused);

		foreach(PlaySound ps in activeSounds) {
			ps.StopSound();
		}

		// pauseSounds also play once the clip has finished, not only while it is paused.
		foreach(PlaySound ps in pauseSounds) {
			ps.PlayTheSound();
		}

		if (msgTargetOnEnd != null && !string.IsNullOrEmpty(msgOnEnd)) {
			msgTargetOnEnd.SendMessage(msgOnEnd);
		}

		if (destroyAfterPlayingIt) {
			Destroy(gameObject);
		}

		// Cleared last, so a PlayAnim sent back by an end message cannot start a second run.
		playing = false;
	}


	/// <summary>
	/// StopAllCoroutines ends the wait loop early, so the end sounds and end message are not sent.
	/// </summary>
	public void StopAnim () {
		if (playing) {
			StopAllCoroutines();
			playing = false;
			paused = false;
		}
		anim[animName].time = 0f;
		anim.Stop();
	}


	/// <summary>
	/// A playing clip is stopped and its time stored; a stopped one restarts from that time. With
	/// no run active and activateIfNotPlaying set, a fresh run starts instead.
	/// </summary>
	public void PauseAnim() {
		if (playing) {
			//PAUSAR ANIMACIÓN
			if (anim.isPlaying){
				//guardo el tiempo de la animación justo cuando paro
				pausedAnimTime = anim[animName].time;
				//PARO ANIMACIÓN
				anim.Stop();

				//SONIDOS ------------
				foreach(PlaySound ps in pauseSounds) {
					ps.PlayTheSound();
				}
				if (pauseAudioOnPauseAnim) {
					foreach(PlaySound ps in activeSounds) {
						ps.Pause(true, pauseAudioIn);
					}
				}
				//--------------------

				//marco como que está pausado
				paused = true;
			}
			//RESTAURAR ANIMACIÓN
			else {
				//fuerzo el tiempo que tenía guardado
				anim[animName].time = pausedAnimTime;
				//PLAY ANIMACIÓN
				anim.Play();


				//SONIDOS ------------
				foreach(PlaySound ps in pauseSounds) {
					ps.StopSound();
				}
				if (pauseAudioOnPauseAnim) {
					foreach(PlaySound ps in activeSounds) {
						ps.Pause(false, pauseAudioIn);
					}
				}
				//--------------------

				//marco como playing
				paused = false;
			}
		}
		else if (activateIfNotPlaying) {
			RestoreAnim();
		}
	}

	/// <summary>
	/// Starts a new run without the triggerMode or playing checks. It does nothing on an inactive
	/// object, where coroutines cannot start.
	/// </summary>
	public void RestoreAnim () {
		if (gameObject.activeSelf) {
			StartCoroutine( AnimCoroutine());
		}
	}


	public bool IsPlaying {
		get {
			return anim != null && anim.isPlaying;
		}
	}
	/// <summary>
	/// Also true while paused, because the Animation itself is stopped then.
	/// </summary>
	public bool IsPlayingOrPaused{
		get {
			return anim != null && (anim.isPlaying || paused);
		}
	}
}
