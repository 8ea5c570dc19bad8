/*
 * Presses a menu's back button when Escape, the pad cancel button or, optionally, the inventory
 * key goes down. The press first closes a listed popup if one is open, and only goes back when
 * none is. DisableEsc and EnableEsc let other code suspend this handling, and any listed animation
 * that is still playing also blocks it.
 */
using UnityEngine;

public class MenuBack : MonoBehaviour {
	
	public GameObject backButton;
	public bool backWithInventoryKey;
	public UIPopupList[] disablePopups;
	public ActiveAnimation[] animBlocker;
	
	private bool canGoBack = true;
	private PersistentData pData;
	private LevelEnemies lvlEnemies;

	private void Start()
	{
		pData = PersistentData.FindPersistenData();
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		foreach(UIPopupList popup in disablePopups)
			popup.selfManagement = true;
	}
	
	public void EnableEsc()
	{
		canGoBack = true;
	}
	
	public void DisableEsc()
	{
		canGoBack = false;
	}
	
	void Update()
	{
		bool escPressed = Input.GetKeyDown(KeyCode.Escape) || InputManager.CancelPadPressed();
		// The inventory key counts as back only when backWithInventoryKey is set, and it never
		// closes popups, because only escPressed is passed on.
		if(escPressed || (backWithInventoryKey && pData.GetKey("inventory", PressStyle.DOWN)))
		{
			// Half a second must pass after the last UI input, so one press can't both act on a
			// widget and go back.
			if(canGoBack && noOpenPopups(escPressed) 
			&& UICamera.lastInputAt + 0.5f < Time.realtimeSinceStartup && !PlayingAnims())
			{
				// When there is no LevelEnemies object, going back is always allowed.
				if(lvlEnemies == null || lvlEnemies.PadConnected)
					GoBack();
			}
		}
	}
	
	public void GoBack()
	{
		// Stamping lastInputAt makes the half-second guard in Update also apply after a scripted
		// back.
		UICamera.lastInputAt = Time.realtimeSinceStartup;
		UICamera.selectedObject = null;
		backButton.SendMessage("OnSelect", (object)true, SendMessageOptions.DontRequireReceiver);
		backButton.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}
	
	public bool PlayingAnims()
	{
		foreach(ActiveAnimation anim in animBlocker)
		{
			if(anim != null && anim.isPlaying)
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Returns false when the open popup is one of disablePopups, and closes it only when
	/// canClosePopup is true. An open popup that is not in the list does not block going back.
	/// </summary>
	private bool noOpenPopups(bool canClosePopup)
	{
		if(UIPopupList.isOpen)
		{
			foreach(UIPopupList popup in disablePopups)
			{
				if(UIPopupList.current == popup)
				{
					if(canClosePopup)
					{
						popup.CancelHighlight();
						if(!popup.ignoreNotifyOnEsc)
							popup.CloseNotify();
					
						popup.CloseSelf();
					}
					return false;
				}
			}
		}
		return true;
	}
}
