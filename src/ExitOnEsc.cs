/*
 * Closes a panel on Escape or gamepad cancel, turning off MenuBack's own Escape while the panel is
 * active and turning it back on at close.
 */
using UnityEngine;

// it sends a msg to sendMsgOnClose
public class ExitOnEsc : MonoBehaviour {
	
	public MenuBack back;
public GameObject enableOnClose;
public GameObject sendMsgOnClose;
	
	public string msg = string.Empty;
	
public bool turnOffThisOnEsc = true;
	
	private LevelEnemies lvlEnemies;
	void Awake()
	{
		lvlEnemies = LevelEnemies.GetLevelEnemies();
	}
public bool restoreEscOnDisable = false;
	void OnEnable () 
	{
		if(back!=null)
			back.DisableEsc();
		
	}
	
	void OnDisable()
	{
		if(restoreEscOnDisable && back != null)
		{
			back.EnableEsc();
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		bool closePanel = Input.GetKeyDown (KeyCode.Escape) || InputManager.CancelPadPressed();
		
		// Closing only happens when no level object was found or its PadConnected flag is set.
		if(closePanel && (lvlEnemies == null || lvlEnemies.PadConnected)) {
			if(back != null)
				back.EnableEsc();
			if(enableOnClose != null) {
				enableOnClose.SetActive(true);
			}
			if(sendMsgOnClose != null) {
				sendMsgOnClose.SendMessage(msg);
			}
			if(turnOffThisOnEsc) {
				gameObject.SetActive(false);
			}
			
		}
	}
}//</class>
