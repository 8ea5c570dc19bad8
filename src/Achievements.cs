/*
 * Numbers the achievements: base ones from 0 up to TOTAL, then DLC ones after it up to DLC_TOTAL,
 * with NONE at -1, outside both ranges.
 */
using UnityEngine;

public enum Achievements
{
	NONE=-1,
	// Endings
	ENDING_GOOD=0,
	ENDING_BAD,
	ENDING_TRUE,
	ENDING_NAMELESS_START,
	ENDING_NAMELESS_INSIDE,
	
	//Zone
	ARCANE_ARRIVAL,
	
	//Bosses
	BOSS_NASCAL,
	BOSS_KAPPEL,
	BOSS_NAMELESS,
	BOSS_MALACHI,
	BOSS_MALEKITH,
	
	//Secret
	SECRET_BOSS,
	
	//Items
	ALL_ITEMS_FOUND,
	
	//Gameplay stats
	MAX_LEVEL,
	
	//Game+
	NEW_GAME_PLUS,
	
	//Memories
	ALL_MEMORIES,
	
	//Dlc Bosses
	BOSS_ROMEO,
	BOSS_NAMELESS_FINAL,
	

	//Misc
	FREE_WANDERERS,
	ALL_CONVERSATIONS,
	FIRST_MINIBOSS,
	ANGELUS,
	BLOODSTONE,
	BULLY,
	SECOND_FLOOR,
	BOSS_DEFEATED,
	
	/// <summary>
	/// TOTAL is 26, the count of base achievements 0 to 25; adding one above it shifts TOTAL and
	/// every DLC value.
	/// </summary>
	TOTAL,
	
	/// <summary>
	/// DLC values start at 27, one past TOTAL, so the 25 DLC achievements run 27 to 51 and
	/// DLC_TOTAL is 52.
	/// </summary>
	DLC_SECRETSCENE,
	DLC_TRUEENDING,
	DLC_ALTENDING,
	DLC_GAMEPLUS,
	DLC_ALLITEMS,
	DLC_SECRETBOSS,
	DLC_MAXLEVEL,
	DLC_GRANDMAISTER,
	DLC_CONVERSATIONS,
	DLC_VELEZTIERS,
	DLC_THANATHOSNEKROM,
	DLC_ARCANEHALLS,
	
	DLC_FREEGAUDEMUS,
	DLC_GAUDEMUSCRAFT,
	DLC_ERGOYBEARER_FINAL,
	
	DLC_DRUAGA,
	DLC_WHITENAMELESS,
	DLC_3SHADOWS,
	DLC_BEARERCATEDRAL,
	DLC_NASCAL,
	DLC_REDLADY,
	DLC_RAMETEK,
	DLC_RAMETEKREBORN,
	
	
	DLC_ARCANEARRIVAL,
	DLC_INQUISITORS,
	
	DLC_TOTAL
}
