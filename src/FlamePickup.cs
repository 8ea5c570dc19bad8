/*
 * Stops this object's particle emission when the player enters its trigger, and leaves the object
 * itself in place.
 */
using UnityEngine;

public class FlamePickup : MonoBehaviour
{
    private ParticleSystem particles;

    void Start()
    {
        if(particles == null)
            particles = GetComponent<ParticleSystem>();
    }

    void OnTriggerEnter(Collider c)
    {
        if(c.tag == "Player")
            particles.enableEmission = false;
    }
}
