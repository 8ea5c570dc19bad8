/*
 * Runs the title menu's continue, tutorial or new-game action when this button receives OnSelect,
 * checked in that order. New game and continue both use the save slot picked in UIIntergate, reset
 * the persistent data and enter a scene through ChangeScene.ForceEnter; continue waits for loading
 * to finish first. The button's colours are copied from refColors when any save exists for the
 * current IsDlc value, and otherwise revert to its original colours.
 */
using UnityEngine;
using System.Collections;

public class StartGame : MonoBehaviour {
	
	public ChangeScene newGameScene;
	public bool isContinue = false;
	public bool isTutorial = false;
	public UIButtonColor refColors, selfColors;
	public UILabel sonColor;
	
	private PersistentData pData;
	
	/// <summary>
	/// The button's original default, hover and pressed colours, used when no save is available.
	/// </summary>
	private Color[] unavailableColors = new Color[3];
	
	void Start()
	{
		pData = PersistentData.FindPersistenData();
		
		if(refColors != null && selfColors != null)
		{
			// These must be captured before UpdateColors overwrites selfColors.
			unavailableColors[0] = selfColors.defaultColor;
			unavailableColors[1] = selfColors.hover;
			unavailableColors[2] = selfColors.pressed;
			
			UpdateColors();
		}
	}
	
	public void UpdateColors()
	{
		if(refColors != null && selfColors != null && pData != null)
		{
			bool anyDLCsave = pData.AnySave(pData.IsDlc);
			
			selfColors.defaultColor = (anyDLCsave)? refColors.defaultColor : unavailableColors[0];
			selfColors.hover = (anyDLCsave)? refColors.hover : unavailableColors[1];
			selfColors.pressed = (anyDLCsave)? refColors.pressed : unavailableColors[2];
			selfColors.UpdateColor(true);

			if(sonColor != null)
			{
				TweenColor tc = selfColors.GetComponent<TweenColor>();
				if(tc != null)
				{
					// Setting both tween ends to the same colour stops the tween from showing a
					// different colour.
					tc.from = selfColors.defaultColor;
					tc.to = selfColors.defaultColor;
				}
				sonColor.color = selfColors.defaultColor;
			}
		}
	}
	
	public void OnSelect()
	{
		if(isContinue)
			ContinueGame();
		else if(isTutorial)
		{
			LoadTutorial();
			// Audio is muted before the scene load.
			AudioListener.volume = 0;
		}
		else
			StartNewGame();
	}
	
	private void StartNewGame()
	{
		// The slot is assigned before the reset, the skill preset and the full-health save that
		// follow.
		pData.Slot = UIIntergate.GetIntergate().selectedSlot;
		pData.ResetAllData();
		
		pData.PresetSkills();
		pData.SaveWithFullHealth();
		LevelEnemies.GetLevelEnemies().DetermineInventory();
		
		newGameScene.ForceEnter();
	}
	
	/// <summary>
	/// These set IsDlc, which UpdateColors passes to AnySave.
	/// </summary>
	private void SelectNormalGame()
	{
		pData.IsDlc = false;
	}
	
	private void SelectDLCGame()
	{
		pData.IsDlc = true;
	}
	
	private IEnumerator WaitForSave()
	{
		do
		{
			yield return 0;
		}while(pData.Saving);

		AudioListener.volume = 0;
		Application.LoadLevel(pData.currLevel);
	}
	
	private void ContinueGame()
	{
		StartCoroutine(ContinueCoro());
	}
	
	private IEnumerator ContinueCoro()
	{
		// Loads the chosen slot, then polls every frame until Loading clears; the do-while always
		// yields at least one frame.
		pData.Slot = UIIntergate.GetIntergate().selectedSlot;
		pData.ResetAllData();
		pData.LoadGame(pData.Slot, true);
		pData.CheckForUnearnedAchievements();
		
		do
		{
			yield return 0;
		}while(pData.Loading);
		
		// Once loading has finished, fills Zeon and Ki and sends ChangeScene to the saved level
		// and entry point.
		pData.FullZeonAndKi();
		newGameScene.nextLevel = pData.currLevel;
		newGameScene.checkPoint = pData.entryPoint;
		newGameScene.ForceEnter();
	}
	
	private void LoadTutorial ()
	{
		Application.LoadLevel("TUTORIAL EN ELLO");
	}
}
