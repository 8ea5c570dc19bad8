/*
 * Spawns beam effects at this object's position at random intervals. The beam set is chosen by the
 * player's distance band, and the bands are drawn in the editor as wire spheres.
 */
using UnityEngine;

[System.Serializable]
public class BeamInfo
{
    public GameObject effect;
    public float[] randomWaits;

}

[System.Serializable]
public class DistanceInfo
{
    public float from;
    public float to;
    public BeamInfo[] beams;

}

public class BeamCreator : MonoBehaviour
{
    public DistanceInfo[] info;

    private LevelEnemies lvlEnemies;
    private float nextRayAt;
    private void Start()
    {
        lvlEnemies = LevelEnemies.GetLevelEnemies();
    }

    void Update()
    {
        // Bands are checked in array order and the first match wins; if no band matches, nothing
        // spawns and the check repeats next frame.
        if (Time.time >= nextRayAt)
        {
            float dist = Vector3.Distance(transform.position, lvlEnemies.PlayerGObj.transform.position);
            foreach (DistanceInfo lvlInfo in info)
            {
                if (dist >= lvlInfo.from && dist <= lvlInfo.to)
                {
                    SpawnRay(lvlInfo.beams[Random.Range(0, lvlInfo.beams.Length)]);
                    break;
                }
            }
        }
    }

    void SpawnRay(BeamInfo beam)
    {
        // The prefab's own rotation is applied on top of this object's rotation.
        Instantiate(beam.effect, transform.position, transform.rotation * beam.effect.transform.rotation);
        nextRayAt = Time.time + beam.randomWaits[Random.Range(0, beam.randomWaits.Length)];
    }

    public void OnDrawGizmos()
    {
        Vector3 origin = transform.position;
        Color currentColor = Color.red;
        foreach (DistanceInfo lvlInfo in info)
        {
            Gizmos.color = currentColor;
            Gizmos.DrawWireSphere(origin, lvlInfo.from);
            Gizmos.DrawWireSphere(origin, lvlInfo.to);
            // Each band is drawn with less red than the one before, so later bands look darker.
            currentColor.r -= 0.2f;
        }
    }
}
