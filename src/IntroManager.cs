/*
 * Plays the intro for totalDuration seconds, fading the audio over its last stretch or muting it
 * on a skip, then stores logoStateNeeded and enters one of three scenes chosen from persistent
 * flags.
 */
using UnityEngine;

public class IntroManager : MonoBehaviour {

	public float totalDuration = 84;
	public float timeToFadeSound = 82.5f;
	public float fadeDuration = 1.5f;
	
	public ChangeScene nextLevel;
	public ChangeScene switchNextLevel;
	public ChangeScene nodlcSwitchNextLevel;

	bool canSkip = true;
	
	public int logoStateNeeded;
	
	public PlaySound soundPlayed;
	
	bool endReached;
	
	PersistentData pData;
	
	void Awake()
	{
		pData = PersistentData.FindPersistenData();
		pData.SetCursorVisibility(false);
		AudioListener.volume = 1;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(!endReached)
		{
			bool keyPressed = canSkip && (Input.GetKeyDown(KeyCode.Escape) || InputManager.CancelPadPressed());
			
			totalDuration 		-= Time.deltaTime;
			timeToFadeSound 	-= Time.deltaTime;
			
			if(keyPressed)
			{
				AudioListener.volume = 0;
			}
			else if(timeToFadeSound < 0)
			{
				// Example with the defaults: at 83.25 s elapsed, timeToFadeSound is -0.75, so t is
				// 0.5 and the volume is 0.5; at 84 s it reaches 0 as totalDuration runs out.
				AudioListener.volume = Mathf.Lerp(1, 0, Mathf.Abs(timeToFadeSound) / fadeDuration);
			}
			
			if(totalDuration < 0 || keyPressed)
			{
				// Set first, so the scene change below fires only once.
				endReached = true;
				
				if(soundPlayed != null)
				{
					soundPlayed.StopSound();
				}
				
				pData.LogoState = logoStateNeeded;
				
				if(pData.dualVersion)
				{
					nextLevel.ForceEnter();
				}
				else if(pData.IsDlc)
				{
					switchNextLevel.ForceEnter();
				}
				else
				{
					nodlcSwitchNextLevel.ForceEnter();
				}
			}
		}
	}
}
