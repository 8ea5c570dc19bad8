/*
 * At start, clones a template light onto each of the two heroes at a fixed local offset. Level
 * events can then scale both lights' intensity by a factor and later divide that factor back out.
 */
using UnityEngine;

public class LightBringer : MonoBehaviour {

	public Light attachedLight;
	public Vector3 offsetAltura;
	public float onMultipliedIntensity = 4;
	private LevelEnemies lvlEnemies;
	private Light bearerLight, ergoLight;
	private float lastLightMultiplier = 1;
	
	void Start () {
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		AttachLight(lvlEnemies.GetBearer(), PlayerNames.Bearer);
		AttachLight(lvlEnemies.GetErgo(), PlayerNames.Ergo);
	}
	
	void AttachLight(GameObject parent, PlayerNames attachedPlayer)
	{
		// A missing hero gets no light and its reference stays null, which the intensity methods
		// check before use.
		if(parent != null)
		{
			GameObject newLight = Instantiate(attachedLight.gameObject) as GameObject;
			newLight.transform.parent = parent.transform;
			newLight.transform.localPosition = offsetAltura;
			newLight.name = "LightBringed";
			newLight.SetActive(true);
			if(attachedPlayer == PlayerNames.Ergo)
			{
				ergoLight = newLight.GetComponent<Light>();
			}
			else
			{
				bearerLight = newLight.GetComponent<Light>();
			}
		}
	}
	
	public void MultiplyLightIntensity()
	{
		ChangeLightIntensity(onMultipliedIntensity);
	}
	
	public void ChangeLightIntensity(float multiplier)
	{
		if(bearerLight != null)
		{
			bearerLight.intensity *= multiplier;
		}
		if(ergoLight != null)
		{
			ergoLight.intensity *= multiplier;
		}
		
		lastLightMultiplier = multiplier;
	}
	
	public void RestoreLightIntensity()
	{
		if(bearerLight != null)
		{
			bearerLight.intensity /= lastLightMultiplier;
		}
		if(ergoLight != null)
		{
			ergoLight.intensity /= lastLightMultiplier;
		}
	}
}
