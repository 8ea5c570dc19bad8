/*
 * A level exit. ForceEnter, or the player entering its trigger, starts the change once: the
 * achievement in achievementTriggered is raised, and with fade set a LoadScreen tinted with
 * fadeColor darkens the screen; once it is opaque a playing level (not the menu) shows one of its
 * loading screens, and the change waits until the LoadScreen has cleared over it. WaitForMe holds
 * the change until WaitDone, so nextLevel and checkPoint are read only when it completes. It then
 * stores them as the persistent current level and entry point (where the next level places the
 * player), restores normal time and loads nextLevel. Waits run on real time, so a change from the
 * paused game works.
 */
using UnityEngine;
using System.Collections;

public class ChangeScene : MonoBehaviour {

	public string nextLevel;
	/// <summary>
	/// Name of the CheckPoint object of nextLevel where the player appears; empty keeps the
	/// player's own start position.
	/// </summary>
	public string checkPoint;
	public bool fade = true;
	public Color fadeColor = Color.black;
	public AchievementUnlocker achievementTriggered;

	private bool entered;
	private bool waiting;

	void OnTriggerEnter(Collider other)
	{
		if(other.tag == "Player")
		{
			ForceEnter();
		}
	}

	public void ForceEnter()
	{
		if(!entered)
		{
			entered = true;
			if(achievementTriggered != null)
			{
				achievementTriggered.Unlock();
			}
			StartCoroutine(Change());
		}
	}

	public void SetFade(bool newFade)
	{
		fade = newFade;
	}

	public void WaitForMe()
	{
		waiting = true;
	}

	public void WaitDone()
	{
		waiting = false;
	}

	IEnumerator Change()
	{
		if(fade)
		{
			LoadScreen loadScreen = gameObject.AddComponent<LoadScreen>();
			loadScreen.SetColor(fadeColor);
			while(!loadScreen.halfReached)
			{
				yield return 0;
			}
			// The LoadScreen clears only over a level's loading screen; the menu loads under it.
			LevelEnemies lvlEnemies = LevelEnemies.GetLevelEnemies();
			if(lvlEnemies != null && !lvlEnemies.isMenu)
			{
				lvlEnemies.LoadRandomScreen();
				while(loadScreen.enabled)
				{
					yield return 0;
				}
			}
		}
		while(waiting)
		{
			yield return 0;
		}

		PersistentData pData = PersistentData.FindPersistenData();
		if(pData != null)
		{
			pData.currLevel = nextLevel;
			pData.entryPoint = checkPoint;
		}
		Time.timeScale = 1f;
		Application.LoadLevel(nextLevel);
	}
}
