/*
 * Plays a clip through the object's AudioSource on Start or on enable, optionally after a delay.
 * Volume is scaled by the game's sfx, music or voice setting, and pitch gets a random offset.
 * waitToDestroy applies the volumeAtTime curve frame by frame and then destroys the object or the
 * script. Pause fades the sound out or in, and music instances register with MusicHandler.
 */
using UnityEngine;
using System.Collections;

public class PlaySound : MonoBehaviour {

    public AudioClip playAudio;
	public float volume = 1;
	/// <summary>
	/// Keys must be in ascending x order: x is compared with the seconds elapsed since playback
	/// began, and y is the volume multiplier at that moment.
	/// </summary>
	public Vector2[] volumeAtTime = new Vector2[]{}; //x es tiempo a remover del playThis.clip.length. y es volumen.
	public float pitch = 1;

	public bool isSfx = true;
    public bool destroyAfterSound;
    public bool destroyOnlyScript;
	public float pitchRange;
	public bool ignoreAmbientReduction;
	public bool isMusic;
	public bool isVoice;
	public float previousWait;
	public TriggerMode triggerMode = TriggerMode.Start; //OnEnable o Start
	public bool ignorePauseInMenu;
	public bool stopOnDisable;
	public bool destroyOnDisable;

	private float playingTime;

	//		internal
	private AudioSource audio;
	private bool playIt = true;
	private IEnumerator currCoroutine;
	private bool isPaused;

	void Awake(){
		// No sound ever plays while the loaded level is named Loading. An AudioSource is added if
		// none exists.
		playIt = Application.loadedLevelName != "Loading";
		audio = GetComponent<AudioSource>();
		if (audio == null) {
			audio = gameObject.AddComponent<AudioSource>();
		}
		// Off, so playback only starts through PlayTheSound.
		audio.playOnAwake = false;
	}

	void Start () {
		if (playAudio == null) {
			playAudio = audio.clip;
		}
		TryToPlay (TriggerMode.Start);
	}

	void OnEnable(){
		if (playAudio == null) {
			playAudio = audio.clip;
		}
        TryToPlay (TriggerMode.Enable);
	}

	void OnDisable(){
		if (stopOnDisable && audio != null && audio.isPlaying) {
			audio.Stop();		
		}
		if (destroyOnDisable) {
			DestroyThis();	
		}
	}

	private void TryToPlay(TriggerMode triggeredMode){
		// Start and OnEnable both call this, and only the one matching triggerMode plays. A
		// pending delayed play is restarted, not doubled.
		if (triggeredMode == triggerMode) {
			if(previousWait > 0){
				StopCoroutine("Wait2Play");
				StartCoroutine("Wait2Play");
			}else{
				PlayTheSound();
			}
		}
	}

	IEnumerator Wait2Play(){
		yield return new WaitForSeconds(previousWait);
		PlayTheSound();
	}

	/// <summary>
    /// Inicia el reproducir el audio por este PlaySound.
	/// </summary>
	public void PlayTheSound(){
		if (audio == null) {
			// Re-runs Awake to get the AudioSource if it is still unset.
			Awake();
		}
        if(audio != null){
            // Capped at 1: a volume of 1.5 with a game volume of 0.8 gives 1.2, which is clamped
            // to 1.
            audio.volume = Mathf.Min(GetGameVolume() * volume, 1);
            audio.pitch = pitch + Random.Range(-pitchRange, pitchRange);
            if(playAudio != null && playIt){
				if(ignorePauseInMenu){
					audio.PlayOneShot(playAudio);
				}else{
	                audio.clip = playAudio;
	                audio.Play();
	                isPaused = false;
				}

				if(isMusic && MusicHandler.GetMusicHandler() != null){
					MusicHandler.GetMusicHandler().AddSound(this);
				}
                // A volume curve needs waitToDestroy to drive it, so the curve also destroys this
                // at the end even when destroyAfterSound is off.
                if (destroyAfterSound || volumeAtTime.Length > 0) {
                    StartCoroutine(waitToDestroy());
                }
            }
        }
    }

	/// <summary>
	/// Activa o desactiva el loop del PlaySound.
	/// </summary>
	/// <param name="newState">If set to <c>true</c> new state.</param>
	public void SetLoopSound(bool newState){
		audio.loop = newState;
		// PlayOneShot does not loop, so turning looping on forces the regular Play path.
		if(newState == true){
			ignorePauseInMenu = false;
		}
	}

	public void ForceOneShot(){
		ignorePauseInMenu = true;
	}

	/// <summary>
	/// Para de reproducir el audio source
	/// </summary>
	public void StopSound(){
		if (audio != null && audio.isPlaying) {
			audio.Stop();
		}
		isPaused = false;
		StopCoroutine("Wait2Play");
	}

	IEnumerator waitToDestroy(){
		// The clip lasts longer at lower pitch, and time spent paused is not counted.
		float clipTime = playAudio.length / Mathf.Abs(audio.pitch);
		if (volumeAtTime.Length > 0) {
			float elapsed = 0;
			// Runs until the clip or the last key ends, whichever is later.
			float totalTime = Mathf.Max(clipTime, volumeAtTime[volumeAtTime.Length - 1].x);
			while (elapsed < totalTime) {
				playingTime = elapsed;
				UpdateVolume();
				yield return 0;
				if(!isPaused){
					elapsed += Time.deltaTime;
				}
			}
		} else {
			float waited = 0;
			while (waited < clipTime) {
				yield return 0;
				if(!isPaused){
					waited += Time.deltaTime;
				}
			}
		}
		DestroyThis();
	}

	public void UpdateVolume(){
		if (audio != null) {
			audio.volume = Mathf.Min (GetGameVolume () * volume * GetTimeVolume (), 1);
		}
	}

	public void Pause(bool b, float inTime){
		if (audio != null) {
			if(b){
				if(inTime <= 0){
					audio.Pause();
					isPaused = true;
				}else{
					if(currCoroutine != null){
						StopCoroutine(currCoroutine);
					}
					currCoroutine = LerpVolume(inTime, true);
					StartCoroutine(currCoroutine);
				}
			}else{
				if(inTime <= 0){
					if(currCoroutine != null){
						StopCoroutine(currCoroutine);
					}
					audio.UnPause();
					isPaused = false;
					UpdateVolume();
				}else{
					if(currCoroutine != null){
						StopCoroutine(currCoroutine);
					}
					currCoroutine = LerpVolume(inTime, false);
					StartCoroutine(currCoroutine);
				}
			}
		}
	}

	/// <summary>
	/// Fades between 0 and the base volume (game volume times volume, capped at 1) and ignores the
	/// time curve. Fading in unpauses at silence first; fading out pauses only once duration has
	/// passed.
	/// </summary>
	IEnumerator LerpVolume(float duration, bool pause){
		float startAt = Time.time;
		if (!pause) {
			audio.volume = 0;
			audio.UnPause();
			isPaused = false;
		}
		do{
			yield return 0;
            audio.volume = pause ? Mathf.Lerp(Mathf.Min(GetGameVolume() * volume, 1), 0, (Time.time - startAt) / duration) :
				Mathf.Lerp(0, Mathf.Min(GetGameVolume() * volume, 1), (Time.time - startAt) / duration);
		}while(Time.time < startAt + duration);
		if (pause) {
			audio.Pause();
			isPaused = true;
		}
	}

	void PauseNow(){
		if (audio != null) {
			audio.Pause();
			isPaused = true;
		}
	}
	void UnPauseNow(){
		if (audio != null) {
			audio.UnPause();
			isPaused = false;
		}
	}
	float GetGameVolume(){
		if(isSfx){
			// isSfx takes priority over isMusic and isVoice. A SfxVolume of 0.8 with
			// SfxMusicVolumes of 0.5 gives 0.4.
			return GameConfig.Instance.SfxVolume * (ignoreAmbientReduction ? 1 : GameConfig.Instance.SfxMusicVolumes);
		}else if(isMusic){
			return GameConfig.Instance.MusicVolume * (ignoreAmbientReduction ? 1 : GameConfig.Instance.SfxMusicVolumes);
		}else if(isVoice){
			return GameConfig.Instance.VoiceVolume;
		}
		return 1;
	}

	float GetTimeVolume(){
		if (volumeAtTime.Length > 0) {
			float fromTime = 0;
			float toTime = volumeAtTime[0].x;
			float fromVol = 1;
			float toVol = volumeAtTime[0].y;
			// Scans from the last key backwards to find the latest key before playingTime, and
			// before the first key it blends from 1 at time 0. Keys (1, 0.5) and (3, 0) give 0.25
			// at 2 s. After the last key, its value is held until the end of the clip.
			for (int i = volumeAtTime.Length - 1; i >= 0; i--) {
				if(volumeAtTime[i].x < playingTime){
					fromTime = volumeAtTime[i].x;
					fromVol = volumeAtTime[i].y;
					if(i + 1 < volumeAtTime.Length){
						toTime = volumeAtTime[i + 1].x;
						toVol = volumeAtTime[i + 1].y;
					}else{
						toTime = playAudio.length;
						toVol = fromVol;
					}
					break;
				}
			}
			return Mathf.Lerp(fromVol, toVol, (playingTime - fromTime)/(toTime - fromTime));
		}
		return 1;
	}

	void DestroyThis(){
		if (destroyOnlyScript) {
			Destroy(this);
		} else {
			Destroy(gameObject);
		}
	}

	void OnDestroy(){
		if (audio != null) {
			audio.clip = null;
		}
		playAudio = null;
	}

	void FadeOutSound(){
		Pause(true, .75f);
	}
	void FadeInSound(){
		Pause(false, .75f);
	}
}
