/*
 * Fires a volley of Kame beams one after another from a coroutine. For each beam it picks a
 * prefab, a local position and rotation, a delay and a target, each through GetIndex with its own
 * ShotType style, and hands the target to the beam. ReleaseTheBeams cuts the waits short, and
 * AllowNextRay lets message mode go on. At the end a reshots volley can take over the beams one at
 * a time before this object destroys itself.
 */
using UnityEngine;
using System.Collections;

public class MultipleBeam : MonoBehaviour
{
    public int totalBeams = 5;
    public Vector3[] shotsPos;
    public Vector3[] shotsRot;
    public ShotType posicionInicial;
    public float[] delayBetweenShots;
    public ShotType delayStyle;
    public GameObject[] shotPrefabs;
    public ShotType prefabInstanceStyle;
    public Kame.StartFaceTarget target;
    public ShotType tipoApuntado;
    public bool eliminarSobrantes;
    public ShotType rayosSobrantes;
    public bool beamsAfterMsg;
    public MultipleBeam reshots;

    private int beamsWithMsg;
    private LevelEnemies lvlEnemies;
    private GameObject[] targets;
    private Kame[] beamsShot;
    private bool shotsFired;

    void Awake()
    {
        lvlEnemies = LevelEnemies.GetLevelEnemies();
    }

    // Use this for initialization
    void Start()
    {
        targets = GetTargets();
        StartCoroutine(shotAll());
    }

    int CountShots()
    {
        int res = 0;
        if (beamsShot != null)
        {
            foreach (Kame beam in beamsShot)
            {
                if (beam != null)
                {
                    res++;
                }
            }
        }
        return res;
    }

    IEnumerator shotAll()
    {
        beamsShot = new Kame[totalBeams];
        for (int i = 0; i < totalBeams; i++)
        {
            int prefabIndex = -1;
            // With eliminarSobrantes, a beam whose index has no target is skipped; its slot stays
            // null and prefabIndex stays -1.
            if ((targets != null && i < targets.Length) || !eliminarSobrantes)
            {
                prefabIndex = GetIndex(i, prefabInstanceStyle, shotPrefabs.Length);

                if (prefabIndex >= 0)
                {
                    // Positions and rotations are local to this object; beams aimed at the player
                    // are plain instances, all others are spawned through the player's
                    // SpawnEffect.
                    GameObject beamGO = (target == Kame.StartFaceTarget.Player ? Instantiate(shotPrefabs[prefabIndex], transform.TransformPoint(GetPosition(i, prefabIndex)),
                        transform.rotation * GetRotation(i, prefabIndex)) : lvlEnemies.playerInfo.SpawnEffect(shotPrefabs[prefabIndex],
                            transform.TransformPoint(GetPosition(i, prefabIndex)), transform.rotation * GetRotation(i, prefabIndex)).gameObject);
					ShotBeam(beamsShot[i] = beamGO.GetComponent<Kame>(), GetNextTarget(i));
                }
            }
            float delay = GetDelay(i, prefabIndex);
            if (delay > 0)
            {
                float delayStartAt = Time.time;
                // ReleaseTheBeams ends any wait at once, so the remaining beams fire back to back.
                while (delayStartAt + delay > Time.time && !shotsFired)
                    yield return 0;
            }
            // In message mode beam i+1 only follows if AllowNextRay has been called more than i
            // times by the end of beam i's delay; two calls in time fire beams 0, 1 and 2, then
            // the loop stops.
            if (beamsAfterMsg && (beamsWithMsg <= i || shotsFired))
                break;
        }
        yield return 0;
        if (reshots != null)
        {
            MultipleBeam reshotInstanced = Instantiate(reshots.gameObject, transform.position, transform.rotation).GetComponent<MultipleBeam>();
            // The new volley fires as many beams as this one still has alive, reusing the same
            // positions and rotations.
            reshotInstanced.totalBeams = CountShots();
            reshotInstanced.shotsPos = shotsPos;
            reshotInstanced.shotsRot = shotsRot;
            int reshotsDone = 0;
            foreach (Kame beam in beamsShot)
            {
                if (beam != null)
                {
                    // Each old beam is turned off only once the new volley has fired more beams
                    // than have already been handed over, so the hand-over goes beam by beam; a
                    // destroyed reshot ends the waiting.
                    while (reshotInstanced != null && reshotInstanced.CountShots() <= reshotsDone)
                        yield return 0;
                    beam.TurnOff();
                    reshotsDone++;
                }
            }
            foreach (Kame beam in beamsShot)
            {
                // Waits for every old beam to destroy itself, since a destroyed Unity object
                // compares equal to null.
                while (beam != null)
                    yield return 0;
            }
        }
        Destroy(gameObject);
    }

    void ShotBeam(Kame beam, GameObject nextTarget)
    {
        if (beam && nextTarget != null)
        {
            if (nextTarget.GetComponent<WeakSpot>() != null)
                beam.extraHeight = Vector3.zero;
            if (target != Kame.StartFaceTarget.Player)
            {
                beam.target = nextTarget;
            }
            else
            {
                // Player beams also get seeksForPlayer, so Kame re-reads the player every frame.
                beam.seeksForPlayer = true;
                beam.target = nextTarget;
            }
        }
    }

    public void AllowNextRay()
    {
        beamsWithMsg++;
    }

    GameObject GetNextTarget(int index)
    {
        if (targets == null || targets.Length == 0)
            return null;
        // Indices inside the target list use tipoApuntado and leftover beams use rayosSobrantes;
        // PorRayo gives no target.
        ShotType style = (index < targets.Length ? tipoApuntado : rayosSobrantes);
        if (style == ShotType.PorRayo)
            return null;
        return targets[GetIndex(index, style, targets.Length)];
    }

    Vector3 GetPosition(int index, int prefabIndex)
    {
        if (shotsPos == null || shotsPos.Length < 1)
            return Vector3.zero;
        switch (posicionInicial)
        {
            case ShotType.PorRayo:
                // PorRayo ties the position to the chosen prefab's index.
                return shotsPos[prefabIndex];
            default:
                return shotsPos[GetIndex(index, posicionInicial, shotsPos.Length)];
        }
    }

    Quaternion GetRotation(int index, int prefabIndex)
    {
        Quaternion res = Quaternion.identity;
        if (shotsRot == null || shotsRot.Length < 1)
            return res;
        // Rotation also follows posicionInicial, so under EnOrden it takes the same slot as the
        // position when both arrays have equal length.
        switch (posicionInicial)
        {
            case ShotType.PorRayo:
                res.eulerAngles = shotsRot[prefabIndex];
                return res;
            default:
                res.eulerAngles = shotsRot[GetIndex(index, posicionInicial, shotsRot.Length)];
                return res;
        }
    }

    float GetDelay(int index, int prefabIndex)
    {
        if (delayBetweenShots == null || delayBetweenShots.Length < 1)
            return 0;
        switch (delayStyle)
        {
            case ShotType.PorRayo:
                // prefabIndex is clamped, so a skipped beam (-1) uses the first delay.
                return delayBetweenShots[Mathf.Min(Mathf.Max(prefabIndex, 0), delayBetweenShots.Length - 1)];
            default:
                return delayBetweenShots[GetIndex(index, delayStyle, delayBetweenShots.Length)];
        }
    }

    int GetIndex(int index, ShotType type, int max)
    {
        switch (type)
        {
            case ShotType.PorRayo:
            case ShotType.EnOrden:
                // Wraps around: index 7 with max 3 gives 1. Aleatorio picks any slot, and other
                // styles give -1.
                while (index >= max)
                    index -= max;
                return index;
            case ShotType.Aleatorio:
                return Random.Range(0, max);
            default:
                return -1;
        }
    }

    GameObject[] GetTargets()
    {
        if (target == Kame.StartFaceTarget.PointedEnemy)
            return lvlEnemies.GetEnemies(totalBeams, true);
        else if (target == Kame.StartFaceTarget.ClosestEnemy)
            return lvlEnemies.GetEnemies(totalBeams, false);
        else if (target == Kame.StartFaceTarget.Player)
            return new GameObject[] { lvlEnemies.PlayerGObj };
        return null;
    }

    void SetOrigen(GameObject origenGob)
    {
        // Only when the player is the origin does the volley send itself to the player as
        // SetMultiBeam.
        if (lvlEnemies.PlayerGObj == origenGob)
        {
            lvlEnemies.PlayerGObj.SendMessage("SetMultiBeam", this);
        }
    }

    public void ReleaseTheBeams()
    {
        shotsFired = true;
    }
}
