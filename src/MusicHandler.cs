/*
 * Plays one music track on this object's AudioSource and cross-fades between the main theme, the
 * battle theme and caller-supplied clips through the FadeMusic coroutine. Each change fades the
 * current track out, swaps the clip, then fades in to a volume built from the per-theme base
 * volume, the GameConfig multipliers and the CutSound factor. fadeMusicState marks the fade phase
 * (0 idle, 1 fading out, 2 silent between tracks, 3 fading in). The ambient-sound coroutines read
 * that phase, and FadeMusic waits on fadingInAmbientSound, so GameConfig.SfxMusicVolumes and the
 * music fades do not overlap. forcedVolume, when non-negative, overrides the per-theme base volume
 * until a Set*Theme or SetMusic call resets it to -1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MusicHandler : MonoBehaviour {
	
	public AudioClip mainTheme;
	public AudioClip battleTheme;
	protected bool reducedAmbientSounds;
	/// <summary>
	/// True while FadeInSound runs; FadeMusic holds in phase 2 until it clears, so the next clip
	/// never starts before the ambient volume is back.
	/// </summary>
	bool fadingInAmbientSound;
	/// <summary>
	/// Fade phase, written by FadeMusic and reset to 0 by StopFadeMusic; FadeOutSound and
	/// FadeInSound poll it.
	/// </summary>
	int fadeMusicState;

	public float mainFadeIn = 1.0f;
	public float mainFadeOut = 1.0f;
	public float mainThemeVolume = 1.0f;
	public float battleFadeIn = 1.0f;
	public float battleFadeOut = 1.0f;
	public float battleThemeVolume = 1.0f;
	float alternativeMusicVolume = 1.0f;
	public bool loopMusic = true;

    List<PlaySound> soundsList;

	public static MusicHandler instance;
	/// <summary>
	/// themeSelected changes as soon as a change is requested. themeVolume changes only once
	/// FadeMusic has finished fading out, so MusicBaseVolume keeps the old theme's volume during
	/// the fade-out.
	/// </summary>
	AllThemes themeSelected;
	AllThemes themeVolume;
	AudioSource audio;

	/// <summary>
	/// Caches the first MusicHandler found in the scene; FindObjectOfType returns null when there
	/// is none, and the search then repeats on the next call.
	/// </summary>
	public static MusicHandler GetMusicHandler()
	{
		if (instance == null)
			instance = FindObjectOfType(typeof(MusicHandler)) as MusicHandler;
		
		return instance;
	}

	/// <summary>
	/// Starts the main theme at once with no fade-in; Mathf.Min keeps the product of multipliers at
	/// most 1, the AudioSource maximum.
	/// </summary>
	void Start ()
	{
		if (soundsList == null)
			soundsList = new List<PlaySound>();
        audio = GetComponent<AudioSource>();
		audio.bypassReverbZones = true;
		SetClip(mainTheme);
		themeSelected = AllThemes.Main;
		currFadeOutDuration = mainFadeOut;
		audio.volume = Mathf.Min(MusicVolume (), 1.0f);
		audio.Play();
	}
	
	// Themes stuffs
	//************************************
	public void SetBattleTheme()
	{
		// Repeat calls for the current theme are ignored, so the track is not restarted; resetting
		// forcedVolume to -1 brings back battleThemeVolume as the base volume.
		if (themeSelected != AllThemes.Battle)
		{
			loopMusic = true;
			themeSelected = AllThemes.Battle;

			forcedVolume = -1.0f;
			StopFadeMusic();
			StartCoroutine("FadeMusic", new MusicInfo(themeSelected, battleTheme, battleFadeIn, battleFadeOut));
		}
	}
	
	public void SetMainTheme()
	{
		// Same guard as SetBattleTheme, with mainThemeVolume as the base volume.
		if (themeSelected != AllThemes.Main)
		{
			loopMusic = true;
			themeSelected = AllThemes.Main;

			forcedVolume = -1.0f;
			StopFadeMusic();
			StartCoroutine("FadeMusic", new MusicInfo(themeSelected, mainTheme, mainFadeIn, mainFadeOut));
		}
	}
	
	/// <summary>
	/// Has no guard, so it always restarts the fade, even for the clip already playing, with fixed
	/// 0.5 s fades; volume becomes the base volume through alternativeMusicVolume.
	/// </summary>
	public void SetMusic(AudioClip newClip, float volume = 1f)
	{
		themeSelected = AllThemes.Alternative;
		alternativeMusicVolume = volume;

		forcedVolume = -1.0f;
		StopFadeMusic();
		StartCoroutine("FadeMusic", new MusicInfo(themeSelected, newClip, 0.5f, 0.5f));
	}
	//************************************
	
	public void ChangeTheme(AllThemes theme, AudioClip clip, float volume, float fadeIn, float fadeOut, bool changeVolume)
	{
		// Only the volume changes when the caller asks for that and the theme is the current Main
		// or Battle; Alternative always goes through a clip change.
		bool changeOnlyVolume = changeVolume && theme != AllThemes.Alternative && theme == themeSelected;

		themeSelected = theme;
		if(changeOnlyVolume)
		{
			// A fadeOut of exactly 0 only stores the new base volume; audio.volume takes it the
			// next time UpdateVolume or a fade recomputes it. A negative fadeOut falls back to a
			// 0.5 s FadeVolume.
			if (fadeOut == 0.0f)
			{
				forcedVolume = volume;
			}
			else
			{
				StopCoroutine("FadeVolume");
				StartCoroutine("FadeVolume", new VolumeInfo(volume, fadeOut >= 0 ? fadeOut : 0.5f));
			}
		}
		else
		{
			switch(theme)
			{
				// Any other theme value, such as None, is handled as Main. Negative durations pick
				// the theme's inspector defaults, e.g. fadeIn -1 for Battle uses battleFadeIn.
				// volume becomes the forced base volume; a negative volume leaves the theme's own
				// volume in effect.
				default:
				case AllThemes.Main:
					loopMusic = true;
					ChangeTheme(new MusicInfo(AllThemes.Main, mainTheme, 	fadeIn >= 0 ? 	fadeIn 	: 	mainFadeIn, 	fadeOut >= 0 ? 	fadeOut 	: 	mainFadeOut), 	volume, false);
				break;
				
				case AllThemes.Battle:
					loopMusic = true;
					ChangeTheme(new MusicInfo(theme, battleTheme, 	fadeIn >= 0 ? 	fadeIn 	: 	battleFadeIn, 	fadeOut >= 0 ? 	fadeOut 	: 	battleFadeOut), volume, false);
				break;
				
				case AllThemes.Alternative:
					alternativeMusicVolume = volume;
					ChangeTheme(new MusicInfo(theme, clip, 			fadeIn >= 0 ? 	fadeIn 	: 	0.5f, 			fadeOut >= 0 ? 	fadeOut 	: 	0.5f), 			volume, false);
				break;
			}
		}
	}
	/// <summary>
	/// StopCoroutine(string) stops only coroutines started by name, so FadeMusic and FadeVolume are
	/// always started with StartCoroutine(string, value); the ambient coroutines are started from
	/// an IEnumerator and keep running.
	/// </summary>
	private void StopFadeMusic()
	{
		StopCoroutine("FadeMusic");
		StopCoroutine("FadeVolume");
		fadeMusicState = 0;
	}
	
	// This is the inforcement of changeTheme, a testing version
	public void ChangeTheme(MusicInfo musicInfo, float volume, bool skipping)
	{
		// The forced base volume is set before the fade starts, so the fade-in targets it; theme
		// None leaves themeSelected unchanged.
		forcedVolume = volume;
		StopFadeMusic();
		
		if (musicInfo.theme == AllThemes.Alternative)
		{
			alternativeMusicVolume = volume;
		}

		if (musicInfo.theme != AllThemes.None)
		{
			themeSelected = musicInfo.theme;
		}

		// Skipping cuts the current track at once, because FadeMusic treats a fade-out of 0 as
		// setting the volume to 0 immediately; the copy leaves the caller's MusicInfo unchanged.
		if (skipping)
		{
			MusicInfo tmpInfo = new MusicInfo(musicInfo);
			tmpInfo.fadeOutDuration = 0;
			StartCoroutine("FadeMusic", tmpInfo);
		}
		else 
		{
			StartCoroutine("FadeMusic", musicInfo);
		}
	}

	/// <summary>
	/// Fade-out used when a MusicInfo carries a negative fadeOutDuration; any other theme gets a
	/// near-zero duration, which ends the fade-out on the next frame.
	/// </summary>
	float GetFadeOut(AllThemes theme)
	{
		switch(theme)
		{
		case	AllThemes.Alternative:		return 	0.5f;
		case		AllThemes.Battle:		return 	battleFadeOut;
		case 		AllThemes.Main:			return 	mainFadeOut;
		default:							return 	0.0001f;
		}
	}

	/// <summary>
	/// Only Main and Battle have clips here. For Alternative the clip must come in the MusicInfo;
	/// otherwise FadeMusic keeps the AudioSource's current clip and does not call Play.
	/// </summary>
	AudioClip GetClip(AllThemes theme)
	{
		switch(theme)
		{
		case		AllThemes.Main:			return 	mainTheme;
		case		AllThemes.Battle:		return 	battleTheme;
		default:							return 	null;
		}
	}

	/// <summary>
	/// One requested track change; a negative fadeOutDuration makes FadeMusic use GetFadeOut for
	/// the theme.
	/// </summary>
	[System.Serializable]
	public struct MusicInfo
	{
		public AllThemes		theme;
		public AudioClip		newClip;
		public float			fadeInDuration;
		public float			fadeOutDuration;

		public MusicInfo(AllThemes theme)
		{
			this.theme = theme;
			newClip = null;
			fadeInDuration = -1.0f;
			fadeOutDuration = -1.0f;
		}

		public MusicInfo(MusicInfo refInfo)
		{
			theme = refInfo.theme;
			newClip = refInfo.newClip;
			fadeInDuration = refInfo.fadeInDuration;
			fadeOutDuration = refInfo.fadeOutDuration;
		}

		public MusicInfo(AllThemes newTheme, AudioClip clip, float fadeIn, float fadeOut)
		{
			theme = newTheme;
			newClip = clip;
			fadeInDuration = fadeIn;
			fadeOutDuration = fadeOut;
		}
    }

    /// <summary>
    /// Fade-out uses Lerp(current, 0, t) with t = elapsed / duration, and Lerp returns exactly 0
    /// once t reaches 1, which ends the loop: a 1 s fade-out always reaches silence after one
    /// second, whatever the start volume.
    /// </summary>
    IEnumerator FadeMusic(MusicInfo music)
	{
		float startTime = Time.time;
		currFadeOutDuration = music.fadeOutDuration >= 0 ? music.fadeOutDuration : GetFadeOut(music.theme);
		fadeMusicState = 1;
		if(currFadeOutDuration == 0)
		{
			audio.volume = 0;
		}
		else
		{
			while (audio.volume != 0)
			{
				audio.volume = Mathf.Lerp(audio.volume, 0, (Time.time - startTime) / currFadeOutDuration);
				yield return 0;
			}
		}

		// Phase 2 is the silent gap. A running FadeInSound sees it and snaps the ambient volume
		// back instead of fading it, and the loop below waits for that to finish.
		fadeMusicState = 2;
		while(fadingInAmbientSound)
		{
			yield return 0;
		}

		// Define the posible AudioClips this theme will use.
		themeVolume = music.theme;
		if (music.newClip == null)
		{
			music.newClip = GetClip(music.theme);
		}
		if (music.newClip != null)
		{
			SetClip(music.newClip);
			audio.loop = loopMusic;
			audio.Play();
		}

		// Reproduce the sound. 
		startTime = Time.time;
		// The sfx-music multiplier is read once, but the base volume, music volume and CutSound
		// factor are re-read every frame, so changes during the fade-in are followed. Example:
		// base 1, soundHalved 0.5, music volume 0.8 and sfx 1 give a target of 0.4.
		float sfxMusicVolume = GameConfig.Instance.SfxMusicVolumes;
		float targetVolume = Mathf.Min(MusicBaseVolume () * soundHalved * GameConfig.Instance.MusicVolume * sfxMusicVolume, 1.0f);
		fadeMusicState = 3;

		// Fade-in interpolates from 0, not from the current volume, so half-way through
		// fadeInDuration the volume is half the target; at t ≥ 1 Lerp returns the target exactly
		// and the loop ends.
		if(music.fadeInDuration == 0)
		{
			audio.volume = targetVolume;
		}
		else
		{
			while (audio.volume != targetVolume)
			{
				float lerp = (Time.time - startTime) / music.fadeInDuration;
				audio.volume = Mathf.Lerp(0, targetVolume, lerp);
				yield return 0;
				targetVolume = Mathf.Min(MusicBaseVolume () * soundHalved * GameConfig.Instance.MusicVolume * sfxMusicVolume, 1.0f);
			}
		}
		fadeMusicState = 0;
	}

	struct VolumeInfo
	{
		public float volume;
		public float duration;

		public VolumeInfo(float newVolume, float newDuration)
		{
			volume = newVolume;
			duration = newDuration;
		}
	}
	
	/// <summary>
	/// Moves forcedVolume from the current MusicBaseVolume() to info.volume over info.duration seconds
	/// of game time and applies it every frame; Lerp reaches info.volume exactly once the duration
	/// has passed, which ends the loop.
	/// </summary>
	IEnumerator FadeVolume(VolumeInfo info)
	{
		float startTime = Time.time;
		float startVolume = MusicBaseVolume ();
		
		while (forcedVolume != info.volume)
		{
			yield return 0;
			forcedVolume = Mathf.Lerp(startVolume, info.volume, (Time.time - startTime) / info.duration);
			UpdateVolume();
		}
	}

	/// <summary>
	/// Overall music level without the CutSound factor: GameConfig music volume × sfx-music
	/// multiplier × base volume.
	/// </summary>
	float MusicVolume()
	{
		return GameConfig.Instance.MusicVolume * GameConfig.Instance.SfxMusicVolumes * MusicBaseVolume ();
	}

	/// <summary>
	/// Base volume for the theme actually playing; with no forced volume and themeVolume None it
	/// stays 1.
	/// </summary>
	float MusicBaseVolume()
	{
		float tmpVolume = 1.0f;

		// If we change the volume forced, it means the previous parameter will be the new volume during this theme until detect
		// other theme.
		if (forcedVolume >= 0)
		{
			tmpVolume = forcedVolume;
		}
		else if(themeVolume == AllThemes.Main)
		{
			tmpVolume = mainThemeVolume;
		}
		else if(themeVolume == AllThemes.Battle)
		{
			tmpVolume = battleThemeVolume;
		}
		else if(themeVolume == AllThemes.Alternative)
		{
			tmpVolume = alternativeMusicVolume;
		}
		return tmpVolume;
	}

	/// <summary>
	/// Fades the global AudioListener volume, and with it every sound in the scene, linearly from 1
	/// to 0 over 0.5 s. Real time is used, so the fade also runs while Time.timeScale is 0, and the
	/// listener volume is not restored here.
	/// </summary>
	public void FadeOutLevel()
	{
		StartCoroutine(FadeSound());
	}

	IEnumerator FadeSound()
	{
		// Only run this code if we are going to leave in the next 0.5f.
		float startTime = Time.realtimeSinceStartup;
		float duration = 0.5f;

		// Check if the sound reached to 0 before leave.
		while (AudioListener.volume > 0.0f)
		{
			// Time - previous time to task is, how many seconds has passed. Divided per duration is the lerp-time we need to reach 0.
			float lerpTime = (Time.realtimeSinceStartup - startTime) / duration;

			AudioListener.volume = Mathf.Max(1.0f - lerpTime, 0.0f);
			yield return 0.0f;
		}
	}
	
	void SetClip(AudioClip newClip)
	{
		audio.clip = newClip;
	}

	float currFadeOutDuration = 1.0f;
	/// <summary>
	/// Extra multiplier set by CutSound on top of MusicVolume, e.g. CutSound(0.5) with MusicVolume
	/// 0.8 gives 0.4.
	/// </summary>
	float soundHalved = 1.0f;
	public void CutSound(float newVolume)
	{
		soundHalved = newVolume;
		UpdateVolume();
	}

	/// <summary>
	/// Applies the volume at once and forwards the refresh to every registered PlaySound; destroyed
	/// entries compare equal to null in Unity and are skipped.
	/// </summary>
	public void UpdateVolume()
	{
		audio.volume = Mathf.Min(MusicVolume() * soundHalved, 1.0f);
		foreach(PlaySound sound in soundsList)
		{
            if (sound != null)
			    sound.UpdateVolume();
		}
	}
	
	public void StopMusic()
	{
		audio.Stop();
		SetClip(null);
	}
	
	/// <summary>
	/// Creates the list when it does not exist yet; null and already-registered sounds are ignored,
	/// so each PlaySound is refreshed once per UpdateVolume.
	/// </summary>
	public void AddSound(PlaySound sound)
	{
		if (soundsList == null)
			soundsList = new List<PlaySound>();
		
		if (sound != null && !soundsList.Contains(sound))
			soundsList.Add(sound);
	}
	
	float forcedVolume = -1.0f;
	
	/// <summary>
	/// Only a change of state starts a coroutine; each coroutine checks reducedAmbientSounds every
	/// frame and stops once a later call flips it, so the newest request wins.
	/// </summary>
	public void ReduceAmbientSounds(bool state, float musicVolume = 0.5f, float sfxVolume = 0.5f)
	{
		if (state != reducedAmbientSounds)
		{
			reducedAmbientSounds = state;
			if (state == true)
			{
				StartCoroutine(FadeOutSound(musicVolume, sfxVolume));
			}
			else
			{
				StartCoroutine(FadeInSound(musicVolume, sfxVolume));
			}
		}
	}
	/// <summary>
	/// Waits until no music fade is running, then lowers GameConfig.SfxMusicVolumes to sfxVolume
	/// over 0.5 s of real time. Example: from 1 to 0.3, after 0.25 s lerp is 0.5 and the value is
	/// 0.65; at lerp ≥ 1 the value is 0.3 exactly.
	/// </summary>
	IEnumerator FadeOutSound(float musicVolume, float sfxVolume)
	{
		bool state = true;

		GameConfig config = GameConfig.Instance;
		float startVolume = config.SfxMusicVolumes;
		float sfxEndVolume = state ? sfxVolume : 1.0f;
		float musicEndVolume = state ? musicVolume : 1.0f;

		float startTime = Time.realtimeSinceStartup;
		float lerp = 0.0f;
		
		while (fadeMusicState != 0 && state == reducedAmbientSounds)
		{
			yield return 0;
		}

		startTime = Time.realtimeSinceStartup;
		while (state == reducedAmbientSounds && lerp < 1.0f)
		{
			lerp = (Time.realtimeSinceStartup - startTime) / 0.5f;
			config.SfxMusicVolumes = Mathf.Lerp(startVolume, sfxEndVolume, lerp);
			UpdateVolume();
			
			yield return 0;
		}
	}
	
	/// <summary>
	/// Brings GameConfig.SfxMusicVolumes back to 1. It waits out fade phases 1 and 3; in phase 2
	/// the music is silent, so it sets 1 at once, otherwise it fades over 0.5 s of real time. The
	/// flag stays set throughout, so FadeMusic does not start the next clip in the meantime.
	/// </summary>
	IEnumerator FadeInSound(float musicVolume, float sfxVolume)
	{
		fadingInAmbientSound = true;

		bool state = false;
		
		GameConfig config = GameConfig.Instance;
		float startVolume = config.SfxMusicVolumes;
		float endVolume = state ? 0.5f : 1.0f;
		float startTime = Time.realtimeSinceStartup;
		float lerp = 0.0f;

		while (fadeMusicState != 0 && fadeMusicState != 2 && state == reducedAmbientSounds)
		{
			yield return 0;
		}

		startTime = Time.realtimeSinceStartup;
		if(fadeMusicState == 2)
		{
			config.SfxMusicVolumes = endVolume;
		}
		else
		{
			while (state == reducedAmbientSounds && config.SfxMusicVolumes != endVolume)
			{
				lerp = (Time.realtimeSinceStartup - startTime) / 0.5f;
				config.SfxMusicVolumes = Mathf.Lerp(startVolume, endVolume, lerp);
				UpdateVolume();
				
				yield return 0;
			}
		}

		fadingInAmbientSound = false;
	}
}
