/*
 * Runs a repeating blade trap in one coroutine. StartTraps starts it once, and each cycle plays a
 * sound, swings the small or big blade, waits for the clip, clears hit records and then idles for
 * waitTime. StopTraps only sets a request that the loop checks at the end of a cycle, so at least
 * one swing always follows a start.
 */
using UnityEngine;
using System.Collections;

public class CuchillaTrap : MonoBehaviour {

	public bool small = true;
	public bool alternateSmallBig = false;
	public float previousWait = 0;
	public float waitTime = 2f;
	public bool removesWaitOnExit = true;
	public string smallAnim = "cuchilla-corta";
	public string bigAnim = "cuchilla-larga";
	public AudioClip triggerSound;
	public GameObject[] pinchos;

	private AttackInfo[] hitBoxes;
	private bool trapsActive = false;
	private bool wantsToStop;
	private AudioSource audio;
	private Animation anim;
	private bool inMovement = false;
	
	void Awake () {
		hitBoxes = GetComponentsInChildren<AttackInfo>();
		audio = GetComponent<AudioSource>();
		anim = GetComponent<Animation>();
	}
	
	public void StartTraps() {
		// Calling StartTraps while the trap runs cancels a pending stop request without starting a
		// second coroutine.
		wantsToStop = false;
		if( !trapsActive ){
			trapsActive = true;
			inMovement = true;
			StartCoroutine(TrapCoro());
		}
	}
	
	public void StopTraps() {
		wantsToStop = true;
	}
	
	IEnumerator TrapCoro() {
		yield return new WaitForSeconds(previousWait);
		for( int i = 0; i < pinchos.Length; i++ ) {
			pinchos[i].SetActive(true);
		}
		while( trapsActive ) {
			if( audio != null && triggerSound != null ) {
				audio.volume = GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes;
				audio.PlayOneShot(triggerSound);
			}
			anim.Play( small ? smallAnim : bigAnim );
			if( alternateSmallBig ) {
				small = !small;
			}
			
			while( anim.isPlaying ) {
				yield return 0;
			}
			
			// Clearing the recorded hits lets the same target be hit again by the next swing.
			foreach( var hitBox in hitBoxes ) {
				hitBox.ResetHits();
			}
			
			float timeToReset = Time.time + waitTime;
			// With removesWaitOnExit, a stop request cuts the idle wait short instead of letting
			// it run the full waitTime.
			while( Time.time < timeToReset && !( removesWaitOnExit && wantsToStop ) ){
				yield return 0;
			}
			
			if( wantsToStop ) {
				trapsActive = false;
				for( int i = 0; i < pinchos.Length; i++ ) {
					pinchos[i].SetActive(false);
				}
			}
		}
		inMovement = false;
	}
	
	/// <summary>
	/// Stays true until the last swing and its wait have finished, not just until StopTraps is
	/// called.
	/// </summary>
	public bool IsTrapActive() {
		return inMovement;
	}
}
