/*
 * Quits the application and calls SteamQuit on the persistent data, but only on the first click.
 */
using UnityEngine;
using System.Collections;

public class QuitGame : MonoBehaviour {

	bool exiting = false;

	void OnClick()
	{
		if(!exiting)
		{
			Application.Quit();
			PersistentData.FindPersistenData().SteamQuit();
		}
		// Setting this after the first click makes every later click do nothing.
		exiting = true;
	}

	IEnumerator Exit()
	{
		yield return StartCoroutine(LevelEnemies.GetLevelEnemies().Fade(0.5f, 0f, Color.black));
		Application.Quit();
		PersistentData.FindPersistenData().SteamQuit();
	}

}
