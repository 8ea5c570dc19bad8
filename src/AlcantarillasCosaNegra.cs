/*
 * Controls the first sewer area: two appearances of a dark creature, each with a cutscene, and a
 * gate that opens with a camera shot. Start removes the gates when switchGate reports that all its
 * switches are active. OpenGates runs a coroutine that locks control, plays the gate sound and
 * animation from a fixed camera, and then removes the gates and gives control back.
 */
using UnityEngine;
using System.Collections;

public class AlcantarillasCosaNegra : MonoBehaviour {
	public GameObject negro1;
	public InteractArea negro1TalkBox;
	public GameObject negro2;
	public InteractArea negro2TalkBox;
	public InteractArea negro2bTalkBox;
	public Animation gates;
	public AudioClip movementSound;
	public AudioClip finishSound;
	public Collider triggerPuerta;
	public Transform gatesCam;

	public SwitchState switchGate;



	/// <summary>
	/// True while the gate coroutine runs, so repeated OpenGates calls start only one sequence.
	/// </summary>
	bool openingGates;
	MouseCamera cam;
	LevelEnemies lvlEnemies;

	void Start () {
		cam = Camera.main.GetComponent<MouseCamera>();
		lvlEnemies = LevelEnemies.GetLevelEnemies();

		if (switchGate.AllActive()) {
			DestroyGates();
		}
	}


	void PrimeraAparicion  () {
		negro1.SetActive(true);
		negro1TalkBox.ActivateCutscene();
	}


	void ActivaNegro2() {
		negro2.SetActive(true);
		// Uses Unity's object truth test, so a missing or destroyed talk box is skipped.
		if (negro2bTalkBox)
			negro2bTalkBox.gameObject.SetActive(true);
	}

	void SegundaAparicion() {
		ActivaNegro2();
		negro2TalkBox.ActivateCutscene();
	}


	void OpenGates() {
		if (openingGates == false) {
			openingGates = true;
			StartCoroutine( PlaySoundNCamera() );
		}
	}


	/// <summary>
	/// Disabling triggerPuerta stops the door trigger from firing again once the gates are gone.
	/// </summary>
	void DestroyGates () {
		Destroy(gates.gameObject);
		triggerPuerta.enabled = false;

	}


	IEnumerator PlaySoundNCamera () {
		// Pause and control stay locked for the whole sequence and are released in reverse order
		// at the end.
		lvlEnemies.DisablePause();
		lvlEnemies.StopControl();
		yield return new WaitForSeconds(1.25f);

		if (movementSound != null) {
			gates.GetComponent<AudioSource>().clip = movementSound;
			gates.GetComponent<AudioSource>().loop = true;
			gates.GetComponent<AudioSource>().volume = GameConfig.Instance.SfxVolume;
			gates.GetComponent<AudioSource>().Play();
		}

		cam.GetCameraControl();
		cam.transform.position = gatesCam.position;
		cam.transform.rotation = gatesCam.rotation;

		gates.GetComponent<Animation>()["Puerta Alcantarilla 1"].wrapMode = WrapMode.Once;
		gates.Play();

		do {
			yield return 1;
		}
		while (gates.isPlaying);

		gates.GetComponent<AudioSource>().Stop();
		gates.GetComponent<AudioSource>().loop = false;
		if (finishSound != null)
			gates.GetComponent<AudioSource>().PlayOneShot(finishSound);

		// The half second lets the finish sound start before the camera goes back.
		yield return new WaitForSeconds(0.5f);

		// BackCamOnce gets one frame before camera control is restored.
		cam.BackCamOnce();
		yield return 1;
		cam.RestoreCameraControl();

		DestroyGates();

		lvlEnemies.RestoreControl();
		lvlEnemies.EnablePause();
		openingGates = false;
	}


	/// <summary>
	/// Draws the gate camera position in the editor, with a 50-unit line along its view.
	/// </summary>
	void OnDrawGizmos () {
		if (gatesCam != null) {
			Gizmos.color = Color.green;
			Gizmos.DrawSphere(gatesCam.position, 1);
			Gizmos.DrawRay(gatesCam.position, gatesCam.forward * 50);
		}
	}
}
