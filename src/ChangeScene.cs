/*
 * A level exit. ForceEnter, or the player entering its trigger, starts the change once: the
 * achievement in achievementTriggered is raised, and with fade set the level's screen fader
 * darkens the screen, which delays the load by fadeDuration. WaitForMe holds the change until
 * WaitDone, so nextLevel and checkPoint are read only when it completes. It then stores them as
 * the persistent current level and entry point (where the next level places the player), restores
 * normal time and loads nextLevel. Waits run on real time, so a change from the paused game works.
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
	public float fadeDuration = 1f;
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
			// The fader belongs to the level object; without one the load is still delayed.
			LevelEnemies lvlEnemies = LevelEnemies.GetLevelEnemies();
			if(lvlEnemies != null && lvlEnemies.screenFader != null)
			{
				lvlEnemies.StartCoroutine(lvlEnemies.Fade(fadeDuration, 0f, fadeColor));
			}
			float endAt = Time.realtimeSinceStartup + fadeDuration;
			while(Time.realtimeSinceStartup < endAt)
			{
				yield return 0;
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
