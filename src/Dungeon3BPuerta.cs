/*
 * Opens a door once every pushable pillar sits at its matching coordinate. Each push ends in
 * PushFinishedMsg, which checks the positions. On success the switch is saved, the pillars are
 * locked, the door animation plays and the camera shows it, with control and pause blocked until
 * the animation ends. If the switch is already set on load, the pillars snap into place and the
 * door opens without the camera sequence.
 */
using UnityEngine;
using System.Collections;

public class Dungeon3BPuerta : MonoBehaviour {

	public E_PSwitchs doorSwitch = E_PSwitchs.PS_NULL;
	public PushObject[] allPillars;
	public Vector3[] correctCoords;

	public string animName = "Dungeon3B puerta";
	public Transform camPos;
	public AudioClip openSound;
	public AudioClip finishSound;

	private LevelEnemies lvlEnemies;
	private PersistentSwitchs Switchs;
	private MouseCamera cam;
	private bool done;

	// Use this for initialization
	void Start () {
		lvlEnemies = LevelEnemies.GetLevelEnemies ();
		Switchs = PersistentData.FindPersistenData ().Switchs;
		cam = Camera.main.GetComponent<MouseCamera>();
		if( Switchs.IsActive (doorSwitch) ) {
			SolvePuzzle ();
		}
	}

	void SolvePuzzle() {
		done = true;
		for( int i = 0; i < allPillars.Length; i++ ) {
			allPillars[i].transform.position = correctCoords[i];
		}
		BlockPillars ();
		OpenDoor ();
	}

	void CheckPillarsPos () {
		bool solved = true;
		for( int i = 0; i < allPillars.Length; i++ ) {
			// Pillar i is compared with correctCoords[i] within 0.1 units, so the two arrays must
			// line up by index and correctCoords must be at least as long as allPillars.
			if( Vector3.Distance (allPillars[i].transform.position, correctCoords[i]) > 0.1f ) {
				solved = false;
				break;
			}
		}
		if( solved ) {
			done = true;
			Switchs.Active (doorSwitch);
			BlockPillars();
			OpenDoor();
			// OpenDoor must run before this. The coroutine checks isPlaying before its first
			// yield, so without a playing animation it would restore control at once.
			WatchDoor();
		}
	}

	void PushFinishedMsg() {
		if( !done ) {
			CheckPillarsPos();
		}
	}

	void BlockPillars() {
		foreach( var pillar in allPillars ) {
			pillar.enabled = false;
		}
	}

	void WatchDoor() {
		cam.GetCameraControl();
		cam.transform.position = camPos.position;
		cam.transform.rotation = camPos.rotation;
		lvlEnemies.StopControl ();
		lvlEnemies.DisablePause();
		StartCoroutine(RestoreCamNControl());
	}

	IEnumerator RestoreCamNControl() {
		AudioSource audio = GetComponent<AudioSource> ();
		audio.clip = openSound;
		audio.loop = true;
		audio.volume = GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes;
		audio.Play ();
		Animation selfAnim = GetComponent<Animation>();
		while( selfAnim.isPlaying ) {
			yield return 0;
		}
		audio.Stop ();
		audio.loop = false;
		audio.PlayOneShot (finishSound);
		cam.RestoreCameraControl();
		lvlEnemies.EnablePause();
		lvlEnemies.RestoreControl ();
	}

	void OpenDoor() {
		GetComponent<Animation> () [animName].wrapMode = WrapMode.Once;
		GetComponent<Animation> ().Play ();
	}

	void OnDrawGizmos() {
		if( camPos != null ) {
			Gizmos.color = Color.green;
			Gizmos.DrawSphere( camPos.position, 1f );
			// Shows the camera position and view direction in the editor as a sphere of radius 1
			// and a 50-unit ray.
			Gizmos.DrawRay(camPos.position, camPos.forward * 50f );
		}
	}
}
