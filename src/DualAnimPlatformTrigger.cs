/*
 * Plays a platform's on or off animation to match a persistent switch. When the switch changes
 * between checks, it plays the other animation with a looping movement sound. If camPos is set,
 * player control and pausing are suspended and the main camera sits at camPos until the animation
 * ends. wasActive holds the last state shown, so CheckSwitchs reacts only to changes.
 */
using UnityEngine;
using System.Collections;

public class DualAnimPlatformTrigger : MonoBehaviour
{			
	public E_PSwitchs trigger;
	public AudioClip movementSound;
	public AudioClip finishSound;
	public GameObject camPos;

	protected bool isActive;
	protected bool wasActive;
	public string stateOn = "UpAnim";
	public string stateOff = "DownAnim";

	private PersistentSwitchs Switchs;
	private MouseCamera cam;
	private LevelEnemies lvlEnemies;

	private void Start()
	{		 
		Switchs = PersistentData.FindPersistenData().Switchs;
		cam = Camera.main.GetComponent<MouseCamera>();
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		isActive = Switchs.IsActive( trigger );
		wasActive = isActive;
		
		// Once stops each animation from looping, so isPlaying turns false at the end and the
		// coroutine below can finish.
		GetComponent<Animation>()[stateOn].wrapMode = WrapMode.Once;
		GetComponent<Animation>()[stateOff].wrapMode = WrapMode.Once;
		string initAnimation = ( isActive ? stateOn : stateOff ); 
		GetComponent<Animation>().Play( initAnimation );
		
		// wasActive was just set from the same switch, so this call starts no movement; the
		// starting pose comes from the Play above, without sound.
		CheckSwitchs();
	}

	private IEnumerator PlaySoundNCamera()
	{
		GetComponent<AudioSource>().clip = movementSound;
		GetComponent<AudioSource>().loop = true;
		GetComponent<AudioSource>().volume = GameConfig.Instance.SfxVolume;
		GetComponent<AudioSource>().Play();	
		
		if( camPos != null )
		{	
			// StopControl and DisablePause are undone in reverse order after the animation
			// finishes.
			lvlEnemies.StopControl();
			lvlEnemies.DisablePause();
			cam.GetCameraControl();
			cam.transform.position = camPos.transform.position;
			cam.transform.rotation = camPos.transform.rotation;
		}
		
		// Waits at least one frame before testing, so the animation started just before is already
		// playing when isPlaying is read.
		do
			yield return 0;
		while( GetComponent<Animation>().isPlaying );
		
		if( camPos != null )
		{	
			cam.RestoreCameraControl();
			lvlEnemies.EnablePause();
			lvlEnemies.RestoreControl();
			// Destroying camPos makes later movements play without the cutaway.
			Destroy( camPos );
		}
		
		GetComponent<AudioSource>().Stop();
		GetComponent<AudioSource>().loop = false;
		GetComponent<AudioSource>().PlayOneShot(finishSound);
	}
	
	private void CheckSwitchs()
	{		
		isActive = Switchs.IsActive( trigger );
		
		if( isActive != wasActive )
		{		
			if( isActive )
				GetComponent<Animation>().Play( stateOn );
			else GetComponent<Animation>().Play( stateOff );
			
			StartCoroutine( PlaySoundNCamera() );
			
			wasActive = isActive;			
		}
	}
	
	private void OnDrawGizmos()
	{
		if( camPos != null )
		{
			Gizmos.color = Color.green;
			Gizmos.DrawSphere( camPos.transform.position, 1f );
			Gizmos.DrawRay( camPos.transform.position, camPos.transform.forward * 50 );			
		}
	}
}
