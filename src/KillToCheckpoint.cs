/*
 * A trigger that reloads the last checkpoint when a player touches it. It stops control, hides the
 * bars and loads the checkpoint state through the level's enemy manager, and it does this only
 * once per instance.
 */
using UnityEngine;
using System.Collections;

public class KillToCheckpoint : MonoBehaviour {
	
	public bool killsOnTouch = true;
	public AnimationPlayer[] allResetedAnimations;
	public bool selfDestroyOnKill;
	
	private LevelEnemies lvlEnemies;
	/// <summary>
	/// Set on the first kill and never cleared here, so the reload starts only once even though
	/// OnTriggerStay fires every physics step.
	/// </summary>
	private bool alreadyKilled;
	
	void Start()
	{
		lvlEnemies = LevelEnemies.GetLevelEnemies();
	}
	
	void OnTriggerStay(Collider other)
	{
		if(killsOnTouch && PlayerTag(other.gameObject) && !alreadyKilled)
		{
			alreadyKilled = true;
			StartCoroutine(GoToCheckpoint());
		}
	}
	
	IEnumerator GoToCheckpoint()
	{
		lvlEnemies.StopControl();
		lvlEnemies.ShowBars(false, true);
		lvlEnemies.LoadCheckpointState(true);
		yield return 0;
	}
	
	private void RestoreAnim()
	{
		foreach(AnimationPlayer anim in allResetedAnimations)
		{
			anim.RestoreAnim();
		}
	}
	
	private void StopAnim()
	{
		foreach(AnimationPlayer anim in allResetedAnimations)
		{
			anim.StopAnim();
		}
	}
	
	/// <summary>
	/// Walks up the parent chain, so a child collider of a Player-tagged object also counts; it
	/// returns false at the root.
	/// </summary>
	private bool PlayerTag(GameObject son)
	{
		if(son.tag == "Player")
		{
			return true;	
		}
		else if(son.transform.parent != null)
		{
			return PlayerTag(son.transform.parent.gameObject);
		}
		else
		{
			return false;
		}
	}
}
