/*
 * Handles the player falling into a kill volume. It takes away control, applies fall damage, and
 * plays optional page-explosion and fade effects. It then either reloads checkpoint state or
 * respawns the player at the nearest listed point, the assigned point or the checkpoint. Enemies
 * that enter get EnvironmentDeath instead. A static FallTriggerInfo shared by every trigger lets
 * only one fall run at a time, and each effect setting has a variant for falls that kill.
 */
using UnityEngine;
using System.Collections;

public class FallTrigger : MonoBehaviour 
{
	public int fallDamage = 0;
	public bool explotaEnPaginas = false;
	public Transform[] respawnPoints; //si tiene puntos de respawn asociados, usa el más cercano para el respawn
	public Transform respawnPoint;
	
	/// <summary>
	/// Fetched from the current player object on every access rather than cached.
	/// </summary>
	protected CharacterAttributes playerAttr{get{return lvlEnemies.PlayerGObj.GetComponent<CharacterAttributes>();}}
	protected PlayerBehaviour pBehaviour{get{return lvlEnemies.PlayerGObj.GetComponent<PlayerBehaviour>();}}

	public bool deadExplotaEnPaginas = false;
	public string[] msgOnFall;
	public GameObject[] targetMsg;

	protected MouseCamera cam;
	protected LevelEnemies lvlEnemies;

	/// <summary>
	/// Shared by all instances; its default value (not triggered, start 0) means no fall has
	/// happened yet.
	/// </summary>
	public static FallTriggerInfo fallTriggered;

	public bool takesCamControl = true;
	public bool miraAlJugador = true;

	public bool reloadsLevel = true;
	public bool reloadResetsSwitchs = true;
	public bool usesFade = true;

	public bool deadMiraAlJugador = true;
	public bool deadUsesFade = true;
	
	void Start () {
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		cam = Camera.main.GetComponent<MouseCamera>();
	}
	void OnTriggerEnter(Collider other)
	{
		if(!FallTrigger.fallTriggered.triggered)
		{
			// Ignores entry until at least one frame after the last fall ended; with end at 10.00
			// and a 0.016 frame, a touch at 10.01 is dropped. A start of 0 means no earlier fall,
			// so the check passes.
			if(FallTrigger.fallTriggered.start == 0f || (Time.time > FallTrigger.fallTriggered.end + Time.deltaTime)) 
			{
				if(IsTagged(other.gameObject, "Player") && !playerAttr.IsDead) 	
				{
					ForceEnter();
					return;
				}
			}
		}
		if(IsTagged(other.gameObject, "Enemy") || IsTagged(other.gameObject, "Both"))
		{
			other.SendMessage("EnvironmentDeath", SendMessageOptions.DontRequireReceiver);
		}
	}
	public void ForceEnter()
	{
		lvlEnemies.DisablePause();
		FallTrigger.fallTriggered.TriggerFall(true);
		pBehaviour.CanControl = false;
		
		// A negative fallDamage always kills; otherwise the fall kills when damage reaches current
		// health, e.g. 30 damage against 30 health.
		bool nextHitDies = (fallDamage < 0 || fallDamage >= playerAttr.iHealth);
		
		if(takesCamControl)
		{
			cam.GetCameraControl();
			
			// Started by name so SendToCheckpoint can stop it by name.
			if(nextHitDies ? deadMiraAlJugador : miraAlJugador)
				StartCoroutine("WatchThePlayer");
		}
		StartCoroutine(SendToCheckpoint(nextHitDies));
	}
	
	IEnumerator SendToCheckpoint(bool dies)
	{
		// Captured before the first yield and written back before respawning, so a ChangeRespawn
		// made during the sequence is discarded.
		Transform currRespawnPoint = respawnPoint; //así si acabas muerto llamando al checkpoint...
		
		if(fallDamage > 0)
			playerAttr.iHealth -= fallDamage;
		
		playerAttr.temporalInvulnerability = true;
		pBehaviour.FadeState(false);
		
		if(dies ? deadExplotaEnPaginas : explotaEnPaginas)
		{
			// Waits for the explosion to finish; its timing argument is 2.5 when the chosen fade
			// flag is on, else 1.2.
			yield return StartCoroutine(pBehaviour.PagesExplosion(((dies ? deadUsesFade : usesFade) && !reloadsLevel), (dies ? deadUsesFade : usesFade) ? 2.5f : 1.2f));
		}
		// A killing fall fades to black only if no page explosion played, and no fade happens here
		// when the level reloads.
		if((dies ? !deadExplotaEnPaginas && deadUsesFade : usesFade) && !reloadsLevel)
		{
			yield return StartCoroutine(lvlEnemies.Fade(1f, 0f, Color.black));
		}
		
		StopCoroutine("WatchThePlayer");
		
		if(reloadsLevel)
		{
			lvlEnemies.LoadCheckpointState(reloadResetsSwitchs);
		}
		else
		{
			respawnPoint = currRespawnPoint;
			if(!dies && takesCamControl)
				cam.RestoreCameraControl();
				
			// A killing fall kills the player and zeroes the shared timestamps, so the next fall
			// skips the cooldown. Control, pause and invulnerability stay as set.
			if(dies)
			{
				lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().EnvironmentKill();
				FallTrigger.fallTriggered.end = FallTrigger.fallTriggered.start = 0f;
				lvlEnemies.DeathSlow(deadUsesFade ? -1f : 0f);
			}
			else if(respawnPoints != null && respawnPoints.Length > 0)
			{
				// Listed respawn points take priority over the single point, which takes priority
				// over the checkpoint.
				lvlEnemies.RestartAtPoint(GetClosestSpawnPoint());
			}	
			else if(respawnPoint != null)
			{ //punto de respawn alternativo asignado desde el inspector
				lvlEnemies.RestartAtPoint(respawnPoint);
			}
			else
			{ //por defecto aparece donde el último checkpoint
				lvlEnemies.RestartAtCheckPoint();
			}
				
			pBehaviour.TransformationSmoke(false);
		
			if(!dies)
			{
				pBehaviour.FadeState(true);
				pBehaviour.InstantFadeIn();
				// targetMsg must have at least as many entries as msgOnFall; each message goes to
				// the target at the same index.
				SendFallMessages();
				
				if((dies ? deadUsesFade : usesFade) && !reloadsLevel)
				{
					yield return StartCoroutine(lvlEnemies.Fade(-1f, 0f, Color.black));
				}
				
				pBehaviour.CanControl = true;
				playerAttr.temporalInvulnerability = false;
				lvlEnemies.EnablePause();
			}
		}
		// Marks the fall over and stamps its end time, which starts the one-frame cooldown.
		FallTrigger.fallTriggered.TriggerFall(false);
	}
	
	bool IsTagged(GameObject son, string tagWanted)
	{
		if(son.CompareTag(tagWanted))
		{
			return true;
		}
		return false;
	}
	
	IEnumerator WatchThePlayer()
	{
		while(FallTrigger.fallTriggered.triggered)
		{
			cam.transform.LookAt(lvlEnemies.PlayerGObj.transform); 
			yield return 0;
		}
	}
	void SendFallMessages()
	{
		for(int i = 0; i < msgOnFall.Length; i++)
		{
			targetMsg[i].SendMessage(msgOnFall[i]);
		}
	}
	/// <summary>
	/// Linear scan in which a tie keeps the earlier entry; distances 5, 3, 3 pick the second point.
	/// </summary>
	Transform GetClosestSpawnPoint()
	{
		Vector3 playerPos = lvlEnemies.PlayerGObj.transform.position;
		
		Transform closestPoint = null;
		float currentDistance = Mathf.Infinity;
		foreach(Transform possibleRespawn in respawnPoints)
		{
			if(closestPoint == null)
			{
				closestPoint = possibleRespawn;
				currentDistance = Vector3.Distance(playerPos, possibleRespawn.position);
			}
			else
			{
				float distanceToPoint = Vector3.Distance(playerPos, possibleRespawn.position);
				if(distanceToPoint < currentDistance)
				{
					closestPoint = possibleRespawn;
					currentDistance = distanceToPoint;
				}
			}
		}
		return closestPoint;
	}
	public void ChangeRespawn(Transform newPoint)
	{
		respawnPoint = newPoint;
	}
	
	public struct FallTriggerInfo
	{
		public bool triggered;
		public float start;
		public float end;
		/// <summary>
		/// Starting stamps start and clears end; stopping stamps end and keeps start, so both
		/// describe the latest fall.
		/// </summary>
		public void TriggerFall(bool state)
		{
			if(state)
			{
				start = Time.time;
				end = 0f;
			}
			else
			{
				end = Time.time;
			}
			triggered = state;
		}
	}
}
