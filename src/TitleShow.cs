/*
 * Shows an area title and subtitle when the player enters the trigger. It fires at most once per
 * cooldown seconds, or only once if destroyOnCD is set.
 */
using UnityEngine;

public class TitleShow : MonoBehaviour
{
	/// <summary>
	/// Starts far in the past, so the first entry always passes the cooldown check.
	/// </summary>
	private float lastTriggerAt = -1000;
	private LevelEnemies lvlEnemies;
	
	public float cooldown = 5f;
	public string title;
	public string subtitle;
	public bool destroyOnCD = false;
	
	private void Awake()
	{
		lvlEnemies = LevelEnemies.GetLevelEnemies();
	}
	
	private void OnTriggerEnter( Collider other )
	{
		if( other.CompareTag( "Player" ) )
		{
			if( Time.time > lastTriggerAt + cooldown )
			{
				Cooldown();
				lvlEnemies.ShowLevelTitle( title, subtitle );
			}
		}
	}
	
	/// <summary>
	/// Public, so other code can start the cooldown, or remove the object, without showing the
	/// title.
	/// </summary>
	public void Cooldown()
	{
		lastTriggerAt = Time.time;
		
		if( destroyOnCD )
			Destroy( gameObject );
	}
}
