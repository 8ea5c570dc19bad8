/*
 * Keeps every English interface string in one static array; nothing else is stored or computed, so
 * the order of the entries is all that gives them meaning.
 */
using UnityEngine;

/// <summary>
/// Unity does not serialize static fields, so these texts come only from the initializer and never
/// from the Inspector. The "1_1"-style tags are labels, not indexes: "Custom Game" (2_1) sits at
/// index 5, and the untagged "Chaos mode: " is last at index 31. Inserting or removing an entry
/// therefore shifts every later index.
/// </summary>
public class TextsEng : MonoBehaviour {
	
	// // //
	// GAME TEXTS
	// // //
	
	public static string[] eng = { // Simple scheme: "menu/custom scene _ text number" (menu 1-menu, 2-custom scene, 3-menu of choice, 4-game 5-info 6-services)
		
		// menu items
		"Start game", // 1_1
		"Level Generator", // 1_2
		"Restore quest", // 1_3
		"Information", // 1_4
		"Exit", // 1_5
		
		// custom game button
		"Custom Game", // 2_1
		"Back", // 2_2
		
		// texts in windows
		"Congratulations! You found the exit!\nAnother try?", // 3_1
		"Your car is exploded.\nDo you want to try again?", // 3_2
		
		// main menu - submenus
		"The old crossroad in the middle of nowhere is the last passable place of the Holy City of Satan. You are unguently asked to find your way out through the vast fields as soon as possible. Be careful, satanic hunters are nearby and disguised as Highway Patrol rangers. Do not get caught, the fate of the universe is now up to you. Luck favors the bold!", // 4_1
		"Currently, you can't import your progress from other device. Please manually adjust your car in the \"Level Generator\", then save your configuration. Go to the crossroad, start a new game and enter the same level. After that, the progress should resume. \nMake sure you have the same car version. Current one is 1.0", // 4_2
		
		"Developer: Sam K.\n(roadcoder)", // 4_3
		
		// in-game levels and UI
		"Previous level",
		"Next level",
		"Load",
		"Save",
		"Snow",
		"Digits",
		"Road turn",
		"Intersection",
		"Background: ",
		"Foreground: ",
		"Height:                ",
		"Hits:                   ",
		"Steering:             ",
		"Drive speed:        ",
		"Turbo force:          ",
		"Weight:             ",
		"Sensitivity:          ",
		"Brake:                 ",
		"Gas speed:            ",
		"Chaos mode:         "
		
	};
}
