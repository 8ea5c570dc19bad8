/*
 * Drives the second sewer area, where a dark creature is held back by light. Start reads the
 * persistent door switches and removes the doors already opened. When SEWER_BLACK compares greater
 * than 4, it also lights every first-row lamp at once. The other methods run the light cutscene,
 * pick a single lit lamp in the second row, run the race camera and open the next door with a
 * camera sequence. They share the camera, LevelEnemies and persistent data cached in Start, and
 * doors open in array order, one per active switch.
 */
using UnityEngine;
using System.Collections;

public class Alcantarillas2CosaNegra : MonoBehaviour {

	// Luces 1 -> 6

	public MeshRenderer[] hazLuz;
	public SafeZone[] zonaSegura;
	public Light[] luz;

	public MeshRenderer[] hazLuz2nd;
	public SafeZone[] zonaSegura2nd;
	public Light[] luz2nd;

	public Animation negroInicial;
	public ActivateSwitchOnHit triggerInicial;
	public AudioClip movementSound;
	public AudioClip finishSound;

	public AnimationPlayer negroCarrera;
	public CheckPoint checkPointCarrera;
	public EnemiesWave[] wavesCarrera;
	public Transform camRace;
	public float raceCamDuration = 2.5f;
	public WiggleManager wiggleMgr;

	public CheckPoint checkPointA2;
	public E_PSwitchs[] doorSwitchs;
	public AnimationPlayer[] doors;
	public Transform tripleDoorCam;
	public Transform thirdDoorCam;

	public GameObject examineDoors;
	public GameObject oleadaSwitchA2;
	public InteractArea lucesTalkbox;



	GameObject instanceCarrera;
	MouseCamera cam;
	LevelEnemies lvlEnemies;
	int openDoors;
	PersistentData pData;


	void Start () {
		cam = Camera.main.GetComponent<MouseCamera>();
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		pData = PersistentData.FindPersistenData();

		// Doors open in order, so the number of active switches is the number of doors already
		// gone. With two active switches, doors[0] and doors[1] are destroyed and the examine
		// prompt is removed. doors needs at least as many entries as doorSwitchs.
		int count = 0;
		foreach(E_PSwitchs pSwitch in doorSwitchs) {
			if (pData.Switchs.IsActive(pSwitch))
				count++;
		}
		for(int i = 0; i < count; i++) {
			Destroy(doors[i].gameObject);
		}
		if (examineDoors != null && count >= 2)
			Destroy(examineDoors);

		if (pData.Switchs.GreaterThan(E_PSwitchs.SEWER_BLACK, 4))
			InicioTriggered();
	}

	void LucesInicio () {
		StartCoroutine( LucesIniciales() );
	}


	IEnumerator LucesIniciales () {
		lucesTalkbox.ActivateCutscene();

		// Turns lamps on two at a time, every half second. hazLuz, zonaSegura and luz are
		// index-aligned, and hazLuz needs an even length because i+1 is read; six lamps take three
		// steps.
		for (int i = 0; i < hazLuz.Length; i += 2) {
			hazLuz[i].enabled = true;
			zonaSegura[i].GetComponent<Collider>().enabled = true;
			luz[i].enabled = true;

			hazLuz[i+1].enabled = true;
			zonaSegura[i+1].GetComponent<Collider>().enabled = true;
			luz[i+1].enabled = true;

			yield return new WaitForSeconds(0.5f);
		}

		negroInicial["Oscuridad Alcantarilla2-1"].wrapMode = WrapMode.Once;
		negroInicial.Play();

		// Waits frame by frame until the darkness animation, set to play once, has ended, then
		// removes it.
		do {
			yield return 1;
		}
		while ( negroInicial.isPlaying );

		Destroy( negroInicial.gameObject );
	}


	/// <summary>
	/// Reaches the same end state as LucesIniciales, with no cutscene and no delays.
	/// </summary>
	void InicioTriggered () {
		for (int i = 0; i < hazLuz.Length; i++) {
			hazLuz[i].enabled = true;
			zonaSegura[i].GetComponent<Collider>().enabled = true;
			luz[i].enabled = true;
		}

		Destroy( negroInicial.gameObject );
	}



	void Luz4 () {
		SecondLight( 0 );
	}


	void Luz5 () {
		SecondLight( 1 );
	}


	void Luz6 () {
		SecondLight( 2 );
	}


	/// <summary>
	/// Lights exactly one second-row lamp and its safe zone and turns the others off. For Luz5
	/// (onLight 1) only index 1 stays on. The three arrays must be index-aligned.
	/// </summary>
	void SecondLight ( int onLight ) {
		for (int i = 0; i < hazLuz2nd.Length; i++) {
			hazLuz2nd[i].enabled = i == onLight;
			zonaSegura2nd[i].SetState(i == onLight);
			luz2nd[i].enabled = i == onLight;
		}
	}


	IEnumerator CarreraCoro () {
		//activar las oleadas de carrera
		instanceCarrera.SetActive(true);

		// The start time is taken before the camera pause, so the race timing below includes
		// raceCamDuration.
		var animStartAt = Time.time;
		var pBehaviour = lvlEnemies.PlayerGObj.GetComponent<PlayerBehaviour>();

		//desactivar el movimiento y gestionar la cam
		pBehaviour.CanControl = false;

		cam.GetCameraControl();
		cam.transform.position = camRace.position;
		cam.transform.rotation = camRace.rotation;

		yield return new WaitForSeconds(raceCamDuration);

		cam.RestoreCameraControl();
		pBehaviour.CanControl = true;


		// Waits until two seconds before the end of the race clip, counted from the start, or
		// until the race object is gone. A 10 s clip started at t=100 ends the loop at t=108.
		do {
			yield return 1;
		}
		while ( instanceCarrera != null && Time.time < animStartAt + instanceCarrera.GetComponent<Animation>().clip.length - 2f );

		if (instanceCarrera != null)  {
			// The two-second fade matches the time left in the clip. Entry 7 of allWiggleMods is
			// cleared one frame later.
			wiggleMgr.FadeOut(2f);
			yield return 1;
			wiggleMgr.allWiggleMods[7] = null;
		}
	}


	void CheckSwitchs () {
		var count = countTriggeredSwitchs();
		// count - 1 is the door for the newest switch. A null entry means that door was already
		// destroyed, so nothing starts.
		if ( count > 0 && doors[count - 1] != null) {
			StartCoroutine( OpenDoorSequence(count) );
		}
	}


	int countTriggeredSwitchs () {
		int count = 0;
		foreach(E_PSwitchs pSwitch in doorSwitchs) {
			if (pData.Switchs.IsActive(pSwitch))
				count++;
		}
		return count;
	}


	/// <summary>
	/// Freezes the player, moves the camera to a fixed view and plays the door animation with a
	/// looping movement sound, then hands control back and removes the door. Pause stays disabled
	/// while the camera is taken, and is enabled again only after BackCamOnce has had a frame.
	/// </summary>
	IEnumerator OpenDoorSequence(int triggeredSwitchs) {
		if (examineDoors != null && triggeredSwitchs >= 2)
			Destroy(examineDoors);
		
		var pBehaviour = lvlEnemies.PlayerGObj.GetComponent<PlayerBehaviour>();
		pBehaviour.CanControl = false;

		yield return new WaitForSeconds(0.75f);

		cam.GetCameraControl();
		lvlEnemies.DisablePause();
		// The first two doors share tripleDoorCam; the third switch and any later ones use
		// thirdDoorCam.
		cam.transform.position = triggeredSwitchs < 3 ? tripleDoorCam.position : thirdDoorCam.position;
		cam.transform.rotation = triggeredSwitchs < 3 ? tripleDoorCam.rotation : thirdDoorCam.rotation;

		doors[triggeredSwitchs - 1].PlayAnim();
		// doorAudio is used after the wait loop whether or not movementSound is set, so every door
		// needs an AudioSource.
		var doorAudio = doors[triggeredSwitchs - 1].GetComponent<AudioSource>();
		if (movementSound != null) {
			doorAudio.clip = movementSound;
			doorAudio.loop = true;
			doorAudio.volume = GameConfig.Instance.SfxVolume;
			doorAudio.Play();
		}
		var doorAnim = doors[triggeredSwitchs - 1].GetComponent<Animation>();
		do {
			yield return 1;
		}
		while (doorAnim.isPlaying);
		doorAudio.Stop();
		doorAudio.loop = false;
		if (finishSound != null)
			doorAudio.PlayOneShot(finishSound);

		cam.BackCamOnce();
		yield return 1;
		lvlEnemies.EnablePause();
		cam.RestoreCameraControl();
		pBehaviour.CanControl = true;
		// The door may already be gone when its animation ends, for example if its AnimationPlayer
		// has destroyAfterPlayingIt set.
		if (doors[triggeredSwitchs - 1] != null)
			Destroy( doors[triggeredSwitchs - 1].gameObject );
	}

	/// <summary>
	/// Saves at the race checkpoint first, then activates the race waves and starts the despawn
	/// sequence.
	/// </summary>
	void EndCarrera () {
		checkPointCarrera.SaveGame();

		foreach(EnemiesWave w in wavesCarrera) {
			w.gameObject.SetActive(true);
		}

		StartCoroutine( DespawnNegroCarrera() );
	}


	IEnumerator DespawnNegroCarrera () {
		var count = countTriggeredSwitchs();
		if (count > 0 && doors[count - 1] != null) {
			
			// Waiting on the nested coroutine makes the door cutscene finish before the creature
			// leaves and the music changes.
			yield return StartCoroutine( OpenDoorSequence(count));
		}


		negroCarrera.PlayAnim();
		// The wiggle effect fades over exactly the length of the creature's exit clip.
		wiggleMgr.FadeOut( negroCarrera.GetComponent<Animation>()[negroCarrera.animName].length );

		MusicHandler.GetMusicHandler().SetMainTheme();
	}


	/// <summary>
	/// Saves, releases the A2 wave if it is still there, then opens the door that matches the
	/// switch count.
	/// </summary>
	void SwitchA2 () {
		checkPointA2.SaveGame();

		if (oleadaSwitchA2 != null) {
			oleadaSwitchA2.SetActive(true);
		}

		CheckSwitchs();
	}
}
