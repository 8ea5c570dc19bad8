/*
 * Opens a level from a covered screen. Awake mutes audio, and Start picks the overlay texture and
 * colour from the first matching fadeInfo entry, takes camera control and blocks pausing. For the
 * first second OnGUI holds the camera at refCamLook under a full overlay; over the next second it
 * restores the camera, fades the overlay out and raises the volume. When the overlay is gone it
 * re-enables pausing outside cutscenes, sends each msgOnFinish to the target at the same index,
 * and removes itself.
 */
using UnityEngine;


public class StartFadeCamera : MonoBehaviour
{
	public GameObject refCamLook;
	public string[] msgOnFinish;
	public GameObject[] targetMsg;
	
	private Texture2D black;
	private MouseCamera cam;
	private LevelEnemies lvlEnemies;

	private PersistentData pData;
	public FadeInfo[] fadeInfo;
	public E_PSwitchs fadeIfActive = E_PSwitchs.PS_NULL;
	public Color baseColor = Color.black;
	public string textureName = "black";
	private bool restored = false;
	private bool finished = false;
	private float startTime;
	private bool menusOff = false;
	private bool fadeAllowed = true;

	
	void Awake()
	{
		AudioListener.volume = 0;
		GameConfig.Instance.SfxMusicVolumes = 1;
	}
	
	// Use this for initialization
	void Start ()
	{
		pData = PersistentData.FindPersistenData();
		
		foreach( FadeInfo fInfo in fadeInfo )
		{
			// Only the first entry whose switch condition holds is used, and its own switch is
			// triggered once; the texture is loaded after this loop so the choice applies.
			if( SwitchReqMet(fInfo.fadeSwitch, fInfo.value, fInfo.switchValue) )
			{
				textureName = fInfo.textureName;
				baseColor = fInfo.baseColor;
				
				TriggerSwitch( fInfo.triggeredSwitch, fInfo.triggeredValue, fInfo.triggerStyle);
				break;
			}
		}
		
		black = ((Texture2D)Resources.Load("Textures/" + textureName));
		
		if( Camera.main != null )
			cam = Camera.main.GetComponent<MouseCamera>();

		if( cam != null )
		{
			cam.GetCameraControl(false);
			cam.KeepUpdating(true);
		}
		
		if( fadeIfActive != E_PSwitchs.PS_NULL )
		{
			// When fadeIfActive is set and that switch is off, the timing still runs but no
			// overlay is drawn.
			fadeAllowed = pData.Switchs.IsActive(fadeIfActive);
		}
			
		startTime = Time.time;
		Time.timeScale = 1;
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		
		lvlEnemies.DisablePause();
	}
	
	void OnGUI()
	{
		float alpha = 1f;
		
		if( !menusOff )
		{
			// OnGUI can run several times per frame, so this flag and restored make these steps
			// happen once.
			menusOff = true;
			LevelEnemies.GetLevelEnemies().TurnOffMenus();
		}

		if( Time.time - startTime < 1f )
		{
			if( refCamLook != null && cam != null )
			{
				cam.transform.position = refCamLook.transform.position;
				cam.transform.rotation = refCamLook.transform.rotation;

			}
		}
		else
		{
			if( !restored )
			{
				restored = true;
				if( cam != null )
				{
					cam.RestoreCameraControl();
					cam.BackCamOnce();
					cam.KeepUpdating(false);
				}
			}
			
			// Overlay alpha and volume move together: 1.5s after start, alpha is 0.5 and volume
			// 0.5; from 2s on, alpha is 0 and volume 1.
			alpha = 1f - Mathf.Min((Time.time - startTime - 1f)/1f, 1);
			AudioListener.volume = Mathf.Min((Time.time - startTime - 1f)/1f, 1);
		}
		
		if( alpha > 0 )
		{
			if(fadeAllowed) {
				baseColor.a = alpha;
				GUI.color = baseColor;
				GUI.DrawTexture(new Rect(0,0, Screen.width, Screen.height), black);	
			}
			
		}
		else if( !finished )
		{
			finished = true;
			
			if( !TextManager.FindTextManager().isInCutscene && lvlEnemies == null )
				lvlEnemies = LevelEnemies.GetLevelEnemies();
			if( !TextManager.FindTextManager().isInCutscene )
				lvlEnemies.EnablePause();
			
			// targetMsg must be at least as long as msgOnFinish.
			for( int i = 0; i < msgOnFinish.Length; i ++ )
				targetMsg[i].SendMessage(msgOnFinish[i]);
			
			Destroy(this);
		}
	}
	
	void OnDrawGizmos()
	{
		if( refCamLook != null )
		{
			Gizmos.color = Color.green;
			Gizmos.DrawSphere(refCamLook.transform.position, 1);
			Quaternion viewFrom = refCamLook.transform.rotation;
			refCamLook.transform.rotation = viewFrom;
			Gizmos.DrawRay(refCamLook.transform.position, refCamLook.transform.forward * 50);
		}
	}
	
	private bool SwitchReqMet( E_PSwitchs checkSwitch, int state, SwitchValue reqNeeded)
	{
		switch( reqNeeded )
		{
		case SwitchValue.Equal:
			return pData.Switchs.EqualValue(checkSwitch, state);
		case SwitchValue.GreaterOrEqual:
			return pData.Switchs.GreaterThan(checkSwitch, state);
		case SwitchValue.LesserOrEqual:
			return pData.Switchs.LesserThan(checkSwitch, state);
		case SwitchValue.Different:
			return !pData.Switchs.EqualValue(checkSwitch, state);
		}
		
		// Comparison types not listed count as not met.
		return false;
	}

	private void TriggerSwitch( E_PSwitchs triggerSwitch, int state, SwitchTriggerType triggerType)
	{
		if( triggerSwitch != E_PSwitchs.PS_NULL )
		{
			switch( triggerType )
			{
			case SwitchTriggerType.IncreaseUpTo:
				pData.Switchs.IncreaseUpTo(triggerSwitch, state);
				break;
			case SwitchTriggerType.DecreaseUpTo:
				pData.Switchs.DecreaseUpTo(triggerSwitch, state);
				break;
			case SwitchTriggerType.ForceValue:
				pData.Switchs.SetValue(triggerSwitch, state);
				break;
			}
		}
	}

}
