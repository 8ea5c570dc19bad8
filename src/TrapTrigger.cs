/*
 * Damages any collider with the configured tag that enters the trigger, passing one prebuilt
 * damage record through SendMessage, and plays a one-shot sound after waitSound seconds. When both
 * frame counts are positive, the collider's active window is measured in frames and converted to
 * seconds.
 */
using UnityEngine;
using System.Collections;

public class TrapTrigger : MonoBehaviour {

    public int iDamage = 10;
    public AttackType attackType;
    public string sTag;
    public float waitSound;

	public int iCollideFrames = -1;
	public int iFramesPerSecond = -1;
	public int frameStartCollider = -1;
	public bool cantDodge;

    DamageInfo _damageInfo;

    public AudioClip soundExplosion;



	// Use this for initialization
	void Start () {

		// Built once and reused for every hit, so changing iDamage or attackType after Start has
		// no effect.
		_damageInfo = new DamageInfo(iDamage, attackType);
		_damageInfo.gobjSender = gameObject;
		_damageInfo.bApplyAlways = cantDodge;


		if(iCollideFrames > 0 && iFramesPerSecond > 0){
			// Example: 15 collide frames at 30 frames per second switch the collider off 0.5
			// seconds after Start; the late-start timer in startCollider also counts from Start.
			float time = (float)iCollideFrames/(float)iFramesPerSecond;

			if(frameStartCollider > 0)
				startCollider();

			StartCoroutine( this.DeactiveColliderInTime(time) );
		}

		StartCoroutine( this.playSound() );


	}


	void OnTriggerEnter(Collider other) {
		if (other.CompareTag(sTag)) {

			other.gameObject.SendMessage("ApplyDamage", _damageInfo);

		}
	}


	IEnumerator DeactiveColliderInTime(float fTime){
		yield return new WaitForSeconds(fTime); 
		GetComponent<Collider>().enabled = false;
	} 


	IEnumerator ActiveColliderInTime(float fTime){
		yield return new WaitForSeconds(fTime); 
		GetComponent<Collider>().enabled = true;
	} 

    IEnumerator playSound() {
        yield return new WaitForSeconds(waitSound); 

        GetComponent<AudioSource>().PlayOneShot(soundExplosion);
    }


	public void startCollider(){
		GetComponent<Collider>().enabled = false;

		StartCoroutine( this.ActiveColliderInTime((float)frameStartCollider/(float)iFramesPerSecond) );
	}

}
