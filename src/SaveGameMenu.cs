/*
 * Shows a save-slot menu and writes the game into the slot the player picks. When enabled, it
 * turns the slot buttons back on and fills each slot label from stored preferences. If the menu
 * was opened from a save talk, it also pauses time and shows the cursor. A click on a slot label
 * becomes a 1-based slot number; a new-game-plus run first resets gear, switches and start
 * location, then saves and changes scene. Disabling the menu resumes time, starts the talk's
 * cutscene and clears the saving flag.
 */
using UnityEngine;
using System;

public class SaveGameMenu : MonoBehaviour {
	public MenuBack escBlocker;
	public InteractArea saveTalk;
	public ChangeScene afterSave;
	public Collider[] btColliders;
	public UILabel[] slotText;
	public UISlicedSprite[] slotUsedMark;
	public GameObject parentObj;
	public bool newGamePlus;
	
	private PersistentData pData;
	private TextManager txtMgr;
	private LevelEnemies lvlEnemies;
	private bool saving;
	
	private void Awake () {
		pData = PersistentData.FindPersistenData ();
		txtMgr = TextManager.FindTextManager ();
		lvlEnemies = LevelEnemies.GetLevelEnemies ();
	}
	
	private void OnEnable () {
		if (lvlEnemies != null) {
			lvlEnemies.DisablePause ();
		}
		foreach (Collider col in btColliders) {
			col.enabled = true;
			col.gameObject.SetActive (true);
		}
		parentObj.SetActive (true);
		if (saveTalk != null) {
			lvlEnemies.ShowCursor (true);
			lvlEnemies.SetTimeScale (0f);
		}
		
		for (int i = 1; i <= slotText.Length; i++) {
			int iD = i - 1;
			// DLC saves occupy the slot numbers after the first five, so DLC label 2 checks slot 7
			// while base label 2 checks slot 2.
			if (pData.SlotSaved((pData.IsDlc?5:0)+i)) {
				if(pData.IsDlc) {
					// A DLC record is one '+'-separated string; index 12 is the level, 9 the place
					// key, 1 the difficulty and 0 the trailing text, so fewer than 13 fields shows
					// as empty.
					string[] slot = PlayerPrefsWrapper.GetString("dlc"+i, null).Split("+"[0]);
					if(slot.Length>12) {
						// A difficulty of 3 or more adds a leading "+" to the label.
						slotText [iD].text = (int.Parse(slot[1])>=(int)E_DLevel.NEWGAMEPLUS?"+":string.Empty) + TextManager.Translate("Slot") + " " + i + " - " + TextManager.Translate("Lv") + " " + pData.checkLvl (float.Parse(slot[12])) + "  " + TextManager.Translate (slot[9].ToLower()) + "  " + slot[0];
					} else {
						slotText[iD].text = "- " + TextManager.Translate ("Empty") + " -";
					}
				} else {
					// Only the part before the first ';' of the stored place is used, lowercased
					// and prefixed with "save" as the translation key.
					string lastPlace = TextManager.Translate ("save" + PlayerPrefsWrapper.GetString ("currentPlace" + i).Split(';')[0].ToLower ());
					int dificulty = PlayerPrefsWrapper.GetInt ("dificultyLevel" + i);
					// With no stored level, the default "0;0;0" yields level 0.
					slotText [iD].text = (dificulty>=(int)E_DLevel.NEWGAMEPLUS?"+":string.Empty) + TextManager.Translate ("Slot") + i + " - " + TextManager.Translate ("Lv") + " " + pData.checkLvl (int.Parse (PlayerPrefsWrapper.GetString ("level" + i, "0;0;0").Split(';')[0])) + "  " + lastPlace + "  " + PlayerPrefsWrapper.GetString ("dateString" + i);
				}
			} else {
				slotText [iD].text = "- " + TextManager.Translate ("Empty") + " -";
			}
			// The mark shows only on the slot currently in use.
			slotUsedMark [iD].enabled = pData.Slot == i;
		}
	}

	/// <summary>
	/// The saving flag ignores further clicks until OnDisable clears it, so each opening saves at
	/// most once.
	/// </summary>
	public void SaveGame (UnityEngine.Object slotSelected) {
		if (saving)
			return;
		else
			saving = true;
		GameObject go = (GameObject)slotSelected;
		for (int i = 0; i < slotText.Length; i++) {
			if ( slotText[i].gameObject == go ) {
				// Labels are indexed from 0 and slots from 1, so the third label saves slot 3.
				SaveGame (i + 1);
				// Buttons stay disabled after a save; OnEnable turns them back on the next time
				// the menu opens.
				foreach (Collider col in btColliders) {
					col.enabled = false;
				}
				break;
			}
		}
	}

	private void SaveGame (int slot) {
		if (newGamePlus) {
			foreach(Gear g in pData.allGear) {
				if(g.keyItem) {
					g.amount = 0;
				}
			}
			if(!pData.IsDlc) {
				// Every switch before ENTERDOOR_4 is cleared except the three listed, which keep
				// their values.
				for(int i = 0; i < (int)E_PSwitchs.ENTERDOOR_4; i++) {
					if(i!=(int)E_PSwitchs.ITEM115 && i!=(int)E_PSwitchs.ITEM120 && i!=(int)E_PSwitchs.EXTRA_TIER) {
						pData.Switchs.SetValue((E_PSwitchs)i, 0);
					}
				}
				for (int i = (int)E_PSwitchs.GAIA_ENTRY01; i <= (int)E_PSwitchs.GAIA_ENTRY04; i++) {
					pData.Switchs.Active((E_PSwitchs)i);
				}
				pData.setDificultyLevel(E_DLevel.NEWGAMEPLUS,1);
				pData.currLevel = "ciudad inicial prueba";
				pData.entryPoint = "INICIO";
			} else {
				for(int i = 0; i < (int)E_PSwitchs.ENTERDOOR_4; i++) {
					if(i!=(int)E_PSwitchs.ITEM086 && i!=(int)E_PSwitchs.ITEM060 && i!=(int)E_PSwitchs.ITEM083) {
						pData.Switchs.SetValue((E_PSwitchs)i, 0);
					}
				}
				pData.Switchs.Active(E_PSwitchs.GAIA_NAMELESS06);
				pData.Switchs.Active(E_PSwitchs.GAIA_ENTRY01);
				pData.Switchs.Active(E_PSwitchs.GAIA_ENTRY02);
				// The DLC new-game-plus counter goes up by one and stops at 9, so 9 stays 9.
				pData.setDificultyLevel(E_DLevel.NEWGAMEPLUS,Mathf.Min(pData.GetNewGamePlus+1,9));
				pData.currLevel = "NAMELESS BOSQUE";
				pData.entryPoint = "INICIO";
			}
		}
		pData.SaveWithFullHealth ();
		pData.SaveGame (slot);
		AfterSaveChangeScene ();
	}
	
	private void OpenWindow () {
		gameObject.SetActive (true);
	}
	
	public void CloseWindow () {
		gameObject.SetActive (false);
	}
	
	private void OnDisable () {
		if (saveTalk != null) {
			lvlEnemies.ShowCursor (false);
			saveTalk.ActivateCutscene ();
			lvlEnemies.SetTimeScale (1f);
		}
		saving = false;
	}
	
	private string Translate (string textId) {
		return TextManager.Translate (textId);
	}
	
	/// <summary>
	/// Pause is disabled again on every frame while a save talk owns the menu.
	/// </summary>
	private void Update () {
		if (saveTalk != null) {
			lvlEnemies.DisablePause ();
		}
	}

	public void SetSlotTexts (string[] slotNames) {
		for (int i = 1; i <= slotText.Length; i++) {
			int iD = i - 1;
			// slotNames needs at least as many entries as slotText; null or empty names show as
			// empty.
			if (!string.IsNullOrEmpty (slotNames[iD])) {
				slotText [iD].text = slotNames[iD];
			} else {
				slotText[iD].text = "- " + TextManager.Translate ("Empty") + " -";
			}
			slotUsedMark [iD].enabled = pData.Slot == i;
		}
	}
	
	public void AfterSaveChangeScene () {
		if (afterSave != null) {
			afterSave.ForceEnter ();
		}
	}
}
