/*
 * Runs a platform through a timed cycle: appear, stand, vanish, stay hidden, then repeat, or stop
 * after one pass. The AppearNDisappear coroutine only raises flags and waits, and Update consumes
 * each flag and calls the matching step. TurnOff stops the cycle, lets a visible platform finish
 * vanishing, hides it, and then either restarts the cycle if ForceActive asked for it or
 * optionally disables the whole object. playingCoro, exposed as isActive, stays true through a
 * cycle and a shutdown.
 */
using UnityEngine;
using System.Collections;

public class MagicPlatform : MonoBehaviour {

	public float reaparitionTime = 1f;
	public float duration = 1f;
	public GameObject platform;
	public GameObject particles;
	public bool playOnlyOnce;
	public AudioClip activateSound;
	/// <summary>
	/// A negative value means Start replaces it with reaparitionTime.
	/// </summary>
	public float firstTimeDelay = -1;
	public bool startTriggered = true;
	public bool turnOffGob;
	bool keepPlaying = true;
	
	private bool aparece, espera, desaparece, apagar, isVisible;
	private float apareceDuracion, desapareceDuracion;
	private bool playingCoro, turningOn, turningOff;

	// Use this for initialization
	void Start () {
		// Clip lengths are read once to time the coroutine's waits, so both named clips must exist
		// on the platform's Animation.
		apareceDuracion = platform.GetComponent<Animation>()["plataforma aparece"].length;
		desapareceDuracion = platform.GetComponent<Animation>()["plataforma desaparece"].length;
		particles.GetComponent<ParticleSystem>().enableEmission = false;
		platform.SetActive(false);
		
		if(firstTimeDelay < 0)
		{
			firstTimeDelay = reaparitionTime;
		}
		
		if(startTriggered)
		{
			// Started by name because TurnOff stops it by name, which only works for coroutines
			// started this way.
			playingCoro = true;
			StartCoroutine("AppearNDisappear");
		}
	}
	
	void PlayAparece()
	{
		platform.SetActive(true);
		isVisible = true;
		if(activateSound != null)
		{
			GetComponent<AudioSource>().volume = GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes;
			GetComponent<AudioSource>().PlayOneShot(activateSound);
		}
		platform.GetComponent<Animation>().Play("plataforma aparece");
		particles.GetComponent<ParticleSystem>().enableEmission = true;
	}
	
	void Standing()
	{
		particles.GetComponent<ParticleSystem>().enableEmission = false;
	}
	
	void PlayDesaparece()
	{
		platform.GetComponent<Animation>().Play("plataforma desaparece");
	}
	
	public void Apagar()
	{
		isVisible = false;
		platform.SetActive(false);
	}
	
	IEnumerator AppearNDisappear()
	{
		turningOn = false;
		yield return new WaitForSeconds(firstTimeDelay);
		while(keepPlaying)
		{
			if(playOnlyOnce)
			{
				keepPlaying = false;
			}
			aparece = true;
			// The stand step begins 0.7 s before the appear clip ends and lasts 0.7 s longer. For
			// example, with a 2 s clip and duration 1, standing begins at 1.3 s and vanishing at
			// 3.0 s.
			yield return new WaitForSeconds(apareceDuracion - 0.7f);
			espera = true;
			yield return new WaitForSeconds(duration + 0.7f);
			desaparece = true;
			yield return new WaitForSeconds(desapareceDuracion);
			apagar = true;
			yield return new WaitForSeconds(reaparitionTime);
		}
		playingCoro = false;
	}
	
	public void Activate()
	{
		if(!playingCoro)
		{
			playingCoro = true;
			keepPlaying = true;
			StartCoroutine("AppearNDisappear");
		}
	}
	
	public void Deactivate()
	{
		turningOn = false;
		if(!turningOff)
		{
			StartCoroutine("TurnOff");
		}
	}
	
	/// <summary>
	/// While a cycle or shutdown runs, this only sets turningOn, so a TurnOff that is under way
	/// restarts the cycle when it ends.
	/// </summary>
	public void ForceActive()
	{
		if(!playingCoro)
		{
			Activate();
		}
		else
		{
			turningOn = true;
		}
	}
	
	public bool isActive
	{
		get{return playingCoro;}
	}

	public IEnumerator TurnOff()
	{
		StopCoroutine("AppearNDisappear");
		turningOff = true;
		aparece = false;
		espera = false;
		desaparece = false;
		apagar = false;
		if(isVisible)
		{
			Standing();
			PlayDesaparece();
			AudioSource audio = GetComponent<AudioSource>();
			Animation anim = platform.GetComponent<Animation>();
			if(audio != null && audio.isPlaying)
			{
				StartCoroutine(LowSound(0.5f));
			}
			// Waits for the vanish clip to start and any sound fade to finish, then waits for the
			// clip to end. The do-while always yields at least one frame first.
			while(!anim.IsPlaying("plataforma desaparece"))
			{
				yield return 0;
			}
			while(audio != null && audio.isPlaying && audio.volume > 0)
			{
				yield return 0;
			}
			do
			{
				yield return 0;
			}
			while(anim.IsPlaying("plataforma desaparece"));
		}
		Apagar();
		turningOff = false;
		playingCoro = false;
		if(turningOn)
		{
			Activate();
		}
		else if(turnOffGob)
		{
			this.gameObject.SetActive(false);
		}
	}
	
	IEnumerator LowSound(float duration)
	{
		float startTime = Time.time;
		float currVolume = GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes;
		// The Lerp factor reaches 1 after duration seconds, which drives the volume to 0 and ends
		// the loop. For example, with a volume of 0.8 and duration 0.5, the volume is 0.4 at 0.25
		// s.
		while(this.GetComponent<AudioSource>().volume > 0)
		{
			this.GetComponent<AudioSource>().volume = Mathf.Lerp(currVolume, 0, ((Time.time - startTime)/duration));
			yield return 0;
		}
		this.GetComponent<AudioSource>().Stop();
	}
	
	// Update is called once per frame
	void Update () {
		
		if(aparece)
		{
			aparece = false;
			PlayAparece();
		}
		
		if(espera)
		{
			espera = false;
			Standing();
		}
		
		if(desaparece)
		{
			desaparece = false;
			PlayDesaparece();
		}
		
		if(apagar)
		{
			apagar = false;
			Apagar();
		}
	}
}
