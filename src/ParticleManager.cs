/*
 * After stopEmitIn seconds, turns off emission on every listed particle system and emitter, so
 * live particles die out on their own; a negative delay leaves them emitting.
 */
using UnityEngine;
using System.Collections;

public class ParticleManager : MonoBehaviour
{
    public ParticleSystem[] particleSystems;
    public ParticleEmitter[] particleEmitters;

    public float stopEmitIn = -1;

	// Use this for initialization
    void Start()
    {
        if (stopEmitIn >= 0)
            StartCoroutine(StopEmit());
    }

    IEnumerator StopEmit()
    {
        yield return new WaitForSeconds(stopEmitIn);
        StopParticles();
    }

    void StopParticles()
    {
        foreach (ParticleSystem part in particleSystems)
        {
            if (part != null)
                part.enableEmission = false;
        }
        foreach (ParticleEmitter emit in particleEmitters)
        {
            if (emit != null)
                emit.emit = false;
        }
    }
}
