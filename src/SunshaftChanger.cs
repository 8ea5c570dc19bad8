/*
 * Enables exactly one SunShafts effect by index and disables the rest, and an index outside the
 * array disables all. With none assigned, Start collects them from MouseCamera's children,
 * inactive ones included.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class SunshaftChanger : MonoBehaviour {

	public SunShafts[] sunShafts = new SunShafts[0];

	void Start () {
		if (sunShafts.Length == 0)
		{
			sunShafts = MouseCamera.GetMouseCamera().GetComponentsInChildren<SunShafts>(true);

		}
	}

	public void SetSunShaft(int newSun)
	{
		for (int i = 0; i < sunShafts.Length; i++)
		{
			sunShafts[i].enabled = i == newSun;
		}
	}

	public void SetFirst()
	{
		SetSunShaft(0);
	}
	
	public void SetSecond()
	{
		SetSunShaft(1);
	}
	
	public void SetThird()
	{
		SetSunShaft(2);
	}
}
