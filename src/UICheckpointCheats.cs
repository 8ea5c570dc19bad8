/*
 * The cheat window that lists the level's checkpoints. On start it clones buttonRef once
 * per checkpoint, one below the other, named after it; each button moves the player there and
 * then calls DestroyWindow, which unpauses the level and hides the window's top object.
 */
using UnityEngine;

public class UICheckpointCheats : MonoBehaviour {

	public GoToCheckPointButton buttonRef;
	public float buttonHeight = 30f;

	void Start()
	{
		if(buttonRef != null)
		{
			CheckPoint[] checkpoints = LevelEnemies.GetLevelEnemies().GetCheckpoints();
			for(int i = 0; i < checkpoints.Length; i++)
			{
				GoToCheckPointButton button = (GoToCheckPointButton) Instantiate(buttonRef);
				button.transform.parent = buttonRef.transform.parent;
				button.transform.localScale = buttonRef.transform.localScale;
				button.transform.localPosition = buttonRef.transform.localPosition + Vector3.down * buttonHeight * i;
				button.baseWnd = this;
				button.SetSpawnName(checkpoints[i].name);
				button.gameObject.SetActive(true);
			}
			buttonRef.gameObject.SetActive(false);
		}
	}

	public void DestroyWindow()
	{
		LevelEnemies.GetLevelEnemies().Pause(false);
		Transform top = transform;
		// Stops below an object tagged MainCamera, so the camera the window hangs from stays.
		while(top.parent != null && top.parent.tag != "MainCamera")
		{
			top = top.parent;
		}
		top.gameObject.SetActive(false);
	}
}
