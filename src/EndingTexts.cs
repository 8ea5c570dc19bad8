/*
 * Fills the ending screen on load. It picks the ending title key from persistent switches, which
 * also records an ending achievement, then shows the translated title, subtitle and progress
 * totals. The new game plus achievement goes to the exit scene changer unless a secret ending was
 * reached. GameFinished is called only after the ending switches have been read.
 */
using UnityEngine;

public class EndingTexts : MonoBehaviour {

	public UILabel endingTitle;
	public UILabel endingSubtitle;
	public UILabel goals;
	public ChangeScene exit;
	public AchievementUnlocker gamePlusAchievement;
	private PersistentData pData;
	private bool unlocksNewGamePlusAchievement = true;
	
	void Awake () {
		pData = PersistentData.FindPersistenData();
		string titleEnding = GetTitleEnding();
		endingTitle.text = TextManager.Translate( titleEnding );
		endingSubtitle.text = TextManager.Translate( titleEnding + "Sub" );
		// This check relies on GetTitleEnding having already run, since the secret endings clear
		// unlocksNewGamePlusAchievement.
		if( pData.IsNewGamePlus && unlocksNewGamePlusAchievement ) {
			exit.achievementTriggered = gamePlusAchievement;
		}
		pData.GameFinished();
		if( pData.IsDlc ) {
			// The DLC summary shows only the level and whether the truth was discovered. The truth
			// line depends on GreaterThan reporting ZERO_SHOWS above 6.
			goals.text = TextManager.Translate("Level") + System.Environment.NewLine +
				pData.GetPlayerLevel() + System.Environment.NewLine + 
				System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine +
				TextManager.Translate("dlc_TruthWanderers") + System.Environment.NewLine +
				( pData.Switchs.GreaterThan( E_PSwitchs.ZERO_SHOWS, 6 ) ? TextManager.Translate("dlc_TruthDiscovered") : TextManager.Translate("dlc_TruthUndiscovered") );
		} else {
			// Base game totals are shown against fixed maxima: 8 messengers, 25 memories and 8
			// wanderers, then the level.
			goals.text = TextManager.Translate("MessengersDestroyed") + System.Environment.NewLine +
				pData.CountMessengers() + "/8" + System.Environment.NewLine +
					System.Environment.NewLine + 
					TextManager.Translate("MemoriesCollected") + System.Environment.NewLine +
					pData.CountMemories() + "/25" + System.Environment.NewLine +
					System.Environment.NewLine +
					TextManager.Translate("WanderersFreed") + System.Environment.NewLine +
					pData.CountWanderers() + "/8" + System.Environment.NewLine +
					System.Environment.NewLine +
					TextManager.Translate("Level") + System.Environment.NewLine +
					pData.GetPlayerLevel();
		}
	}

	private string GetTitleEnding() {
		if( pData.IsDlc ) {
			if( pData.Switchs.IsActive (E_PSwitchs.ENDING_TRUE) ) {
				return "dlc_TrueEnding";
			} else {
				return "dlc_AlternativeEnding";
			}
		} else {
			// Switches are checked in a fixed order and the first active one wins. With
			// ENDING_GOOD and ENDING_TRUE both set, the title is GoodEnding. With no ending switch
			// set, the base game falls back to SecretEnding2.
			if( pData.Switchs.IsActive (E_PSwitchs.ENDING_BAD) ) {
				pData.Switchs.SetAchievement(Achievements.ENDING_BAD, SwitchTriggerType.IncreaseUpTo, 1, 1 );
				return "BadEnding";
			} else if( pData.Switchs.IsActive (E_PSwitchs.ENDING_GOOD) ) {
				pData.Switchs.SetAchievement(Achievements.ENDING_GOOD, SwitchTriggerType.IncreaseUpTo, 1, 1 );
				return "GoodEnding";
			} else if( pData.Switchs.IsActive (E_PSwitchs.ENDING_TRUE) ) {
				pData.Switchs.SetAchievement(Achievements.ENDING_TRUE, SwitchTriggerType.IncreaseUpTo, 1, 1 );
				return "TrueEnding";
			} else if( pData.Switchs.IsActive (E_PSwitchs.ENDING_EARLY) ) {
				pData.Switchs.SetAchievement(Achievements.ENDING_NAMELESS_START, SwitchTriggerType.IncreaseUpTo, 1, 1 );
				unlocksNewGamePlusAchievement = false;
				return "SecretEnding1";
			} else {
				pData.Switchs.SetAchievement(Achievements.ENDING_NAMELESS_INSIDE, SwitchTriggerType.IncreaseUpTo, 1, 1 );
				unlocksNewGamePlusAchievement = false;
				return "SecretEnding2";
			}
		}
	}
}
