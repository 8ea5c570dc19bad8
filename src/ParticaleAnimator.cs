/*
 * Advances the particle system each frame by the real time elapsed, so it keeps playing while the
 * game's time scale is zero.
 */
using UnityEngine;

public class ParticaleAnimator : MonoBehaviour {

	private double lastTime;
	private ParticleSystem particle;

	void Awake () {
		particle = GetComponent<ParticleSystem>();
	}
	
	void Start () {
		lastTime = Time.realtimeSinceStartup;
	}
	
	void Update () {
		float tmpDT = Time.realtimeSinceStartup - (float)lastTime;
		particle.Simulate(tmpDT,true,false);
		lastTime = Time.realtimeSinceStartup;
	}
}
