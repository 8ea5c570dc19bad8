/*
 * Steps a platform through the animations in animNames in order, wrapping back to the first. Each
 * step plays with a looping movement sound and an optional camera cutaway. Steps come from
 * messages: PlayAnim0 and PlayAnim1 play a given animation, SafeAnim0 and SafeAnim1 play it only
 * if it is next in line, and NextAnim plays whichever is next. CheckSwitchs can instead drive the
 * steps from the trigger switch's value. currAnim is the index of the next animation to play and
 * is shared by all these paths.
 */
using UnityEngine;
using System.Collections;

public class NextAnimPlatformTrigger : MonoBehaviour
{			
	public E_PSwitchs trigger;
	public E_PSwitchs firstPosBlocker;
	public string[] animNames;
	public string onTriggerActiveStartWith = "state On";
	public bool triggerBySwitch;
	public AudioClip movementSound;
	public AudioClip finishSound;
	public GameObject camPos;

	protected bool isActive;
	protected bool wasActive;
	protected int currAnim;

	private PersistentSwitchs Switchs;
	private AudioSource audio;
	private Animation anim;
	private MouseCamera cam;
	private LevelEnemies lvlEnemies;
	
	/// <summary>
	/// Lets PlayAnim run Start itself when a message arrives before Unity has called Start.
	/// </summary>
	private bool init = false;
	private int value = 1;
	private int firstPosTriggerValue = 1;

	private void Start()
	{		 
		if( init )
			return;
		Switchs = PersistentData.FindPersistenData().Switchs;
		cam = Camera.main.GetComponent<MouseCamera>();
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		// Checked through GreaterThan against value, which is 1, rather than with an on/off check.
		isActive = Switchs.GreaterThan( trigger, value );
		wasActive = isActive;
		anim = GetComponent<Animation>();
		audio = GetComponent<AudioSource>();
		
		foreach( string animAdd in animNames )
			anim[ animAdd ].wrapMode = WrapMode.Once;
		
		// Records in firstPosBlocker whether the platform begins away from its first position: 1
		// if the trigger was already active, 0 otherwise.
		Switchs.SetValue( firstPosBlocker, (isActive ? 1 : 0 ) );
		if( isActive )
		{
			// Moves currAnim past the first entry, so the step after starting in the active pose
			// is animNames[1] when there are two or more names.
			GetNextAnim();
			anim.Play( onTriggerActiveStartWith );
		}
		
		init = true;
	}

	private IEnumerator PlaySoundNCamera()
	{
		audio.clip = movementSound;
		audio.loop = true;
		audio.volume = GameConfig.Instance.SfxVolume;
		audio.Play();
		
		if( camPos != null )
		{	
			lvlEnemies.StopControl();
			cam.GetCameraControl();
			cam.transform.position = camPos.transform.position;
			cam.transform.rotation = camPos.transform.rotation;
		}
		
		do
			yield return 0;
		while( anim.isPlaying );
		
		if( camPos != null )
		{	
			cam.RestoreCameraControl();
			lvlEnemies.RestoreControl();
			Destroy( camPos );
		}
		
		StopAudio();
		audio.loop = false;
		audio.PlayOneShot(finishSound);
	}
	
	private void StopAudio()
	{
		if( audio != null && audio.isPlaying )
			audio.Stop();
	}
	
	private void CheckSwitchs()
	{		
		// Ignores calls while an animation is still running, so a step cannot be cut short.
		if( !anim.isPlaying )
		{
			if( triggerBySwitch )
			{
				isActive = Switchs.GreaterThan( trigger, value );
				
				if( isActive != wasActive )
				{
					if( isActive )
						anim.Play( onTriggerActiveStartWith );
					else anim.Play( GetNextAnim() );
					
					StartCoroutine( PlaySoundNCamera() );
					wasActive = isActive;
				}
			}
			else
			{
				anim.Play( GetNextAnim() );
				StartCoroutine( PlaySoundNCamera() );
			}
		}
	}
	
	private string GetNextAnim()
	{
		// Example with three names: currAnim 2 returns animNames[2] and wraps currAnim to 0.
		string retVal = animNames[ currAnim ];	
		currAnim++;
		if( currAnim >= animNames.Length )
			currAnim = 0;
		return retVal;
	}

	private void PlayAnim0(){ PlayAnim( 0 ); }
	private void PlayAnim1(){ PlayAnim( 1 ); }	
	private void PlayAnim( int animNum )
	{
		// Message handlers may arrive before Start, so the cached animation, audio and switches
		// are set up first.
		if( !init )
			Start();
		
		if( !anim.isPlaying )
		{
			anim.Play( animNames[ animNum ] );
			// Keeps currAnim pointing at the animation after the one just played, wrapping to 0
			// past the end.
			currAnim = animNum + 1;
			if( currAnim >= animNames.Length )
				currAnim = 0;
			StartCoroutine( PlaySoundNCamera() );
		}
	}	
	
	private void SafeAnim0()
    {
		SafeAnim( 0 );
    }

	private void SafeAnim1()
    {
		SafeAnim(1);
    }

	private void SafeAnim(int animNum)
	{
		// Plays only when animNum is already next, so repeated or out-of-order messages cannot
		// skip a step.
		if( animNum == currAnim )
			PlayAnim( animNum );	
	}

	private void NextAnim()
	{		
		PlayAnim( currAnim );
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
