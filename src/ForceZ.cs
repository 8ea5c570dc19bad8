/*
 * Pins the player's z to forcedZ every frame while active, acting on the player object from
 * LevelEnemies rather than on this object; the player entering or leaving the trigger can switch
 * the enforcer to configured states.
 */
using UnityEngine;

/// <summary>
/// Force the object z to stay the same
/// </summary>
public class ForceZ : MonoBehaviour 
{
	/// <summary>
	/// z value to stay
	/// </summary>
	public float forcedZ = -108.6308f;
	/// <summary>
	/// is the enforcer active?
	/// </summary>
	public bool isActive = true;
		
	public bool modifyOnTriggerEnter;
	public bool onEnterState = true;
	public bool modifyOnTriggerExit;
	/// <summary>
	/// The state will have when exit the trigger (if modifyOntriggerexit was true)
	/// </summary>
	public bool onExitState;
	
	LevelEnemies lvlEnemies;
	
	// Use this for initialization
	void Start () 
	{
		lvlEnemies = LevelEnemies.GetLevelEnemies();
	}
	
	/// <summary>
	/// Enforce the z value
	/// </summary>
	void LateUpdate ()
	{
		// LateUpdate runs after every Update, so this overrides any z change that the player's
		// movement made this frame.
		if(isActive)
		{
			 // Set position
            Transform tr = lvlEnemies.PlayerGObj.transform;
            tr.position = new Vector3(tr.position.x, tr.position.y, forcedZ);
		}
	}
	
	/// <summary>
	/// Turn on the enforcer
	/// </summary>
	public void ForceOn ()
	{
		SetState(true);
	}
	
	/// <summary>
	/// Turn off the enforcer
	/// </summary>
	public void ForceOff ()
	{
		SetState(false);
	}
	
	/// <summary>
	/// Set the state of enforcer
	/// </summary>
	/// <param name="newState">is the enforcer working?</param>
	private void SetState(bool newState)
	{
		isActive = newState;
	}
	
	void OnTriggerEnter(Collider c)
	{
		// Only the Player tag counts, and only when modifyOnTriggerEnter is set; exit works the
		// same way with its own flag.
		if(c.CompareTag("Player") && modifyOnTriggerEnter)
		{
			SetState(onEnterState);
		}
	}
	
	void OnTriggerExit(Collider c)
	{
		if(c.CompareTag("Player") && modifyOnTriggerExit)
		{
			SetState(onExitState);
		}
	}	
}
