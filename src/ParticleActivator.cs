/*
 * Switches emission on all listed ParticleSystems and legacy ParticleEmitters together. Emission
 * is off at Awake when deactivateOnStart is set, on while a Player-tagged collider is inside this
 * object's trigger, and off again when it leaves.
 */
using UnityEngine;

public class ParticleActivator : MonoBehaviour {

	public ParticleSystem[] particlesSystems;
	public ParticleEmitter[] particlesEmitters;
	public bool deactivateOnStart = true;
	
	/// <summary>
	/// Last state applied, which InvertParticlesState flips.
	/// </summary>
	bool currState = true;

	void Awake()
	{
		if(deactivateOnStart)
		{
			SetParticlesState(false);
		}
	}

	void SetParticlesState(bool state)
	{
		currState = state;
		foreach(ParticleSystem particle in particlesSystems)
		{
			particle.enableEmission = state;
		}
		foreach(ParticleEmitter particle in particlesEmitters)
		{
			particle.emit = state;
		}
	}

	void TurnOffParticles()
	{
		SetParticlesState(false);
	}

	void TurnOnParticles()
	{
		SetParticlesState(true);
	}

	void InvertParticlesState()
	{
		SetParticlesState(!currState);
	}

	void OnTriggerEnter(Collider c)
	{
	  if (c.CompareTag("Player"))
	  {
	    SetParticlesState(true);
	  }
	}

	void OnTriggerExit(Collider c)
	{
	  if (c.CompareTag("Player"))
	  {
	    SetParticlesState(false);
	  }
	}
}
