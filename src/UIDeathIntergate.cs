/*
 * The death menu. LevelEnemies sets fadeWait right after creating it: 0 leaves the screen as it
 * is, and a negative value is a fade-in length for a screen that the death already faded to
 * black (-1 fades it back in over one second). Pausing stays blocked while the menu is up.
 */
using UnityEngine;
using System.Collections;

public class UIDeathIntergate : MonoBehaviour {

	public float fadeWait = 0f;

	void Start()
	{
		if(fadeWait < 0)
		{
			LevelEnemies lvlEnemies = LevelEnemies.GetLevelEnemies();
			if(lvlEnemies != null)
			{
				lvlEnemies.StartCoroutine(FadeIn(lvlEnemies));
			}
		}
	}

	IEnumerator FadeIn(LevelEnemies lvlEnemies)
	{
		yield return lvlEnemies.StartCoroutine(lvlEnemies.Fade(fadeWait, 0f, Color.black));
		// The fade-in gives pausing back; the death menu keeps it blocked.
		lvlEnemies.DisablePause();
	}
}
