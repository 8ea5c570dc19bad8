/*
 * Holds a fixed table of 16:9 render resolutions looked up by a SwitchResolution value, and hides
 * the shadow label whenever it is enabled.
 */
using UnityEngine;

public class ShadowResolutionManager : MonoBehaviour {

	private static Vector2[] resolutions = new Vector2[]{
		new Vector2(768,432),
		new Vector2(896,504),
		new Vector2(1024,576),
		new Vector2(1072,603),
		new Vector2(1152,648),
		new Vector2(1216,684),
		new Vector2(1280,720),
		new Vector2(1328,747),
		new Vector2(1408,792),
		new Vector2(1536,864),
		new Vector2(1600,900)
	};

	public UILabel resLabel;
	public UILabel shadowLabel;

	private MouseCamera cam;
	private LevelEnemies lvlEnemies;

	public static Vector2 GetResolution(SwitchResolution res)
	{
		// KeepCurrent yields a zero vector; every other value is cast to its number and used as an
		// index, so it must lie from 0 to 10.
		if (res == SwitchResolution.KeepCurrent)
			return Vector2.zero;
		return resolutions[(int)res];
	}

	void Awake(){
		cam = MouseCamera.GetMouseCamera();
		lvlEnemies = LevelEnemies.GetLevelEnemies();
	}

	void OnEnable(){
		UpdateTexts();

	}

	private void UpdateTexts(){
		shadowLabel.gameObject.SetActive(false);

	}
}
