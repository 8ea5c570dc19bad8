/*
 * Each frame, measures the player's distance to every point in maxValuePoints and blends the
 * matching Lights group toward its set colours and intensities. The blend is full inside
 * fullValueZone, fades linearly out to gradualValueZone, and only the strongest group is applied.
 * When the player is in no zone, the group applied last frame is restored. fullValueZone,
 * gradualValueZone and lights share indices with maxValuePoints.
 */
using UnityEngine;

public class LightAdjuster : MonoBehaviour
{
    protected float origDistance = -1;
    public float[] fullValueZone, gradualValueZone;
    public Transform[] maxValuePoints;
    public bool[] checksY;
    public Lights[] lights;
    protected LevelEnemies lvlEnemies;

    protected int wasInside = -1;

    private Vector3 pointRef = Vector3.zero;

    void Awake()
    {
	lvlEnemies = LevelEnemies.GetLevelEnemies();

	foreach(Lights l in lights)
	{
	    l.SaveOriginalValues();
	}
    }

    void Update()
    {
	SetCameraDistance();
    }

    void SetCameraDistance()
    {
	float maxLerp = 0;
	Vector3 lvlPos = lvlEnemies.PlayerGObj.transform.position;
	int mostInIndex = -1;
	for(int i = 0; i < maxValuePoints.Length; i++)
	{
	    pointRef.x = maxValuePoints[i].position.x;
	    // When checksY has no entry for this point, or it is false, the player's own height is
	    // used, so only ground distance counts.
	    pointRef.y = checksY.Length > i && checksY[i] ? maxValuePoints[i].position.y : lvlPos.y;
	    pointRef.z = maxValuePoints[i].position.z;
	    float dist = Vector3.Distance(pointRef, lvlPos);

	    if(dist < gradualValueZone[i])
	    {
		// Example with fullValueZone 2 and gradualValueZone 6: at distance 4, (4-2)/(6-2) = 0.5
		// gives a blend of 0.5. At distance 1 the value clamps to 0, giving a full blend of 1.
		float newLerp = Mathf.Max(((dist - fullValueZone[i]) / (gradualValueZone[i] - fullValueZone[i])), 0);
		newLerp = (1 - newLerp);
		if(newLerp > maxLerp)
		{
		    mostInIndex = i;
		    maxLerp = newLerp;
		}
	    }
	}
	if(mostInIndex > -1)
	{
	    if(wasInside > -1 && wasInside != mostInIndex)
	    {
		lights[wasInside].RestoreOriginal();
	    }
	    lights[mostInIndex].Lerp(maxLerp);
	}
	else if(wasInside > -1)
	{
	    lights[wasInside].RestoreOriginal();
	}

	wasInside = mostInIndex;
    }

    public void OnDrawGizmos()
    {
	Gizmos.color = Color.yellow;
	if(maxValuePoints != null)
	{
	    for(int i = 0; i < maxValuePoints.Length; i++)
	    {
		if(maxValuePoints[i] != null)
		{
		    Vector3 origCenter = maxValuePoints[i].position;

		    Gizmos.DrawWireSphere(origCenter, fullValueZone[i]);
		    Gizmos.DrawWireSphere(origCenter, gradualValueZone[i]);
		}
	    }
	}
    }

}

[System.Serializable]
public class Lights
{
    public Light[] lights;

    private Color[] origColor;
    private float[] origIntensity;

    public Color[] newColor;
    [Range(0, 8)]
    public float[] newIntensity;

    /// <summary>
    /// Must run before Lerp or RestoreOriginal, because both read these saved arrays; Awake calls
    /// it.
    /// </summary>
    public void SaveOriginalValues()
    {
	origColor = new Color[lights.Length];
	origIntensity = new float[lights.Length];
	for(int i = 0; i < lights.Length; i++)
	{
	    origColor[i] = lights[i].color;
	    origIntensity[i] = lights[i].intensity;
	}
    }

    /// <summary>
    /// A newColor or newIntensity array with a single entry applies to every light, blending from
    /// the first light's saved value.
    /// </summary>
    public void Lerp(float lerp)
    {
	for(int i = 0; i < lights.Length; i++)
	{
	    if(newColor.Length > i)
	    {
		ChangeColor(i, i, lerp);
	    }
	    else if(newColor.Length == 1)
	    {
		ChangeColor(i, 0, lerp);
	    }

	    if(newIntensity.Length > i)
	    {
		ChangeIntensity(i, i, lerp);
	    }
	    else if(newIntensity.Length == 1)
	    {
		ChangeIntensity(i, 0, lerp);
	    }
	}
    }

    private void ChangeColor(int lightIndex, int colorRefIndex, float lerp)
    {
	lights[lightIndex].color = Color.Lerp(origColor[colorRefIndex], newColor[colorRefIndex], lerp);
    }

    private void ChangeIntensity(int lightIndex, int intensityRefIndex, float lerp)
    {
	lights[lightIndex].intensity = Mathf.Lerp(origIntensity[intensityRefIndex], newIntensity[intensityRefIndex], lerp);

	// An intensity of 0 disables the light, and any positive intensity enables it again.
	if(lights[lightIndex].intensity == 0 && lights[lightIndex].enabled)
	{
	    lights[lightIndex].enabled = false;
	}
	else if(lights[lightIndex].intensity > 0 && !lights[lightIndex].enabled)
	{
	    lights[lightIndex].enabled = true;
	}
    }

    public void RestoreOriginal()
    {
	for(int i = 0; i < lights.Length; i++)
	{
	    lights[i].color = origColor[i];
	    lights[i].intensity = origIntensity[i];
	    if(origIntensity[i] > 0)
	    {
		lights[i].enabled = true;
	    }
	}
    }
}
