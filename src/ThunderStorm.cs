/*
 * Flashes a child light for lightning at random intervals, lets it fade over the following frames,
 * tints a screen plane with it, optionally shows a bolt sprite, and plays a thunder clip after a
 * delay. Update starts a strike once nextRayAt passes and keeps calling LampEmit while the light
 * is above 0.01. Each call during the fade also pushes nextRayAt forward, so the next interval
 * counts from the end of the flash. Setting repeatThunders.y to 0 disables strikes.
 */
using UnityEngine;

public class ThunderStorm : MonoBehaviour
{
	
	public bool showThunderPlanes;
	public bool startsWithThunder;
	public Light SceneDirectionalLight;
	
	public Renderer[] bolts;
	
	public GameObject preLampPrefab;
	public Renderer ThunderScreenPlane;
	public Vector2 repeatThunders = new Vector2(0,0);
	[Range (0,5)]
	public int LightEcos = 3;
	public bool LampSkyBox = true;
	public float thundersDistance = 1;
	[Range (1,5)]
	public float ThundersLightPower = 3;
	[Range (0.01f,10)]
	public float ThundersFadeOutSpeed = 3;
	[Range (0,1)]
	public float ThundersSoundVolume = 1;
	public Color ThundersLightColor = new Color(0.6f, 0.6f, 0.7f, 0.5f) ;
	public AudioClip[] ThundersSoundsClips;
	public Light Lamp = null;
	
	void Start ()
	{
		Lamp = GetComponentInChildren<Light>();
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		
		if(SceneDirectionalLight)
			OrMainLightRotation = SceneDirectionalLight.transform.rotation;
		if(!startsWithThunder)
			nextRayAt = Time.timeSinceLevelLoad + Random.Range(repeatThunders.x, repeatThunders.y);

	}
	
	void Update ()
	{
		if(repeatThunders.y > 0)
		{
			if(Time.timeSinceLevelLoad > nextRayAt || Lamp.intensity >0.01f)
			{
				nextRayAt = Time.timeSinceLevelLoad + Random.Range(repeatThunders.x, repeatThunders.y);
				// thundersDistance here falls between 0 and 3, so strikes use distValue 0 or 1,
				// and the sound waits that many seconds.
				thundersDistance = Random.Range(0,3f);
				LampEmit();
			}
		}
	}
	private int distValue;
	private bool ecoLightExist = false;
	private GameObject ecoLight;
	private bool fadeLight;
	private float fadeSpeed;
	private bool BoltNow = false;
	private int RanBolt;
	private int Oframe;
	private int Vframe;
	private float nextRayAt;
	private Quaternion OrMainLightRotation;
	private LevelEnemies lvlEnemies;
	
	

	private void LampEmit()
	{	
		// Near strikes (distance at most 1) flash at 1.5 times ThundersLightPower and fade slower;
		// strikes over 3.5 flash at half power.
		if(thundersDistance > 3.5f )
		{ distValue = 2;}
		else if (thundersDistance > 1f && thundersDistance <=3.5f)
		{ distValue = 1;}
		else if ( thundersDistance <= 1f)
		{distValue = 0;}
			
		
		// The echo light and delayed sound are set up once per flash; the flag clears when the
		// light falls to 0.01.
		if(!ecoLightExist)
		{
			ecoLight = (GameObject)(GameObject.Instantiate(preLampPrefab, transform.GetChild(0).position, Quaternion.identity));
			Invoke("SoundEmit", thundersDistance);
			ecoLightExist = true;
		}
		
		if(!fadeLight)
		{
			switch (distValue)
			{
			case 2:
				Lamp.intensity = ThundersLightPower /2;
				fadeSpeed = ThundersFadeOutSpeed;
				break;
			case 1:
				Lamp.intensity = ThundersLightPower;
				fadeSpeed = ThundersFadeOutSpeed /1.2f;
				break;
			default:
				Lamp.intensity = ThundersLightPower*1.5f;
				fadeSpeed = ThundersFadeOutSpeed/1.5f;
				break;
			}
			fadeLight = true;
		}else
		{
			// Each frame the intensity moves a fadeSpeed times deltaTime fraction toward 0; a
			// fraction of 0.05 takes 3 to 2.85.
			Lamp.intensity = Mathf.Lerp(Lamp.intensity, 0 , fadeSpeed* Time.deltaTime);
			ThunderScreenPlane.material.SetColor("_TintColor", 
				ThundersLightColor * new Color(Lamp.intensity,Lamp.intensity,Lamp.intensity,Lamp.intensity)/10);
			
			if (showThunderPlanes && bolts.Length >0)
				BoltEmit(Lamp.intensity);
		}	
		
		if(Lamp.intensity <= 0.01f)
		{
			fadeLight =false;
			ecoLightExist = false;
			if(SceneDirectionalLight)
			
				SceneDirectionalLight.transform.rotation = OrMainLightRotation;
		}
	}
	
	private void SoundEmit()
	{
		float pitchEco= 1f;
		
		switch(distValue)
		{
		case 2:
			pitchEco = 0.8f;
			break;
		case 1:
			pitchEco = 0.9f;
			break;
		default:
			pitchEco =1f;
			break;
		}
		
		int randomClip = Random.Range(0,ThundersSoundsClips.Length);
		lvlEnemies.PlaySound(ThundersSoundsClips[randomClip], ThundersSoundVolume*pitchEco, 1);
	}
	
	
	public void BoltEmit(float LightIntensity)
	{	
		if(!BoltNow)
		{
			RanBolt = Random.Range(0, bolts.Length);
			// Integer Random.Range excludes its upper bound, so Oframe is 0 to 3 and Vframe is
			// always 1, giving a horizontal offset of 0, 0.25, 0.5 or 0.75 and a vertical offset
			// of 0.5.
			Oframe = Random.Range(0,4);
			Vframe = Random.Range(1,2);
			bolts[RanBolt].enabled = true;
			BoltNow = true;
		}
		bolts[RanBolt].material.SetTextureOffset("_MainTex", new Vector2(0.25f*Oframe, 0.5f*Vframe));
		bolts[RanBolt].material.SetColor("_TintColor", new Color(LightIntensity, LightIntensity, LightIntensity, LightIntensity) * Random.Range(1,3));
		if(LightIntensity <= 0.01f)
		{
			bolts[RanBolt].enabled =false;
			BoltNow =false;
		}
	}
}
