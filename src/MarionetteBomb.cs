/*
 * Blows a puppet bomb apart. Explode detaches the bomb, stops its fire, gives each piece a
 * rigidbody pushed by an explosion force, fades the piece's material and enables its collider. A
 * coroutine then dims the light to zero over lightDuration and destroys the bomb.
 */
using UnityEngine;
using System.Collections;

public class MarionetteBomb : MonoBehaviour
{
    public GameObject[] trozos;
    public ParticleSystem fire;
    public Light light;

    public float lightDuration = 2.5f;
    public float fForce = 150; 
    public float fRadius = 100;
    public float fRandom = 0; 
    public Vector3 vOffsetExplosion = Vector3.zero;    // Should be the wear bomb located
    public float massTrozo = 0.4f;
    public float blendSpeed = 0.6f;

    private float lightOffStartedAt;
    private float startIntensity;
    private LevelEnemies lvlEnemies;

    void Start()
    {
        if (light != null)
        {
            // Stored before any fade, so the dimming starts from the set intensity.
            startIntensity = light.intensity;
        }

        lvlEnemies = LevelEnemies.GetLevelEnemies();        
    }

    public void Explode()
    {
        transform.parent = null;
        fire.enableEmission = false;

        foreach (GameObject trozo in trozos)
        {
            Rigidbody rigid = (Rigidbody)trozo.AddComponent(typeof(Rigidbody));
            MaterialFader fader = trozo.GetComponent<MaterialFader>();

            rigid.isKinematic = false;
            rigid.mass = massTrozo;
            trozo.layer = (int)CollisionLayers.TangibleEnemiesWall;

            // The force center is the piece's own position shifted by vOffsetExplosion plus a
            // random point within fRandom; with fRandom zero every piece is pushed the same way,
            // away from the offset.
            rigid.AddExplosionForce( fForce, vOffsetExplosion + rigid.transform.position + UnityEngine.Random.insideUnitSphere * fRandom,  fRadius); 
            fader.Fade(-blendSpeed);

            MeshCollider mc = trozo.GetComponent<MeshCollider>();
            mc.enabled = true;
            mc.gameObject.layer = (int)CollisionLayers.Ghost;
        }

        lightOffStartedAt = Time.time;
        StartCoroutine(TurnOffLight());
    }

    IEnumerator TurnOffLight()
    {
        if (light != null)
        {
            while (Time.time < lightOffStartedAt + lightDuration)
            {
                // Linear dimming: with lightDuration 2.5 the light is at half intensity after 1.25
                // seconds; without a light the bomb is destroyed at once.
                light.intensity = Mathf.Lerp(startIntensity, 0, (Time.time - lightOffStartedAt) / lightDuration);
                yield return 0;
            }
        }
        Destroy(gameObject);
    }
}
