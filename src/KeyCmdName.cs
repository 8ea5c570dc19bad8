/// <summary>
/// Numbers input commands from 0: core actions, four skills, three items, camera, directions,
/// menus, confirm and cancel, ending with MenuEquip at 24.
/// </summary>
public enum KeyCmdName
{
	Jump=0,
	Defense,
	Attack,
	ChangeChar,
	
	Skill1,
	Skill2,
	Skill3,
	Skill4,
	
	Item1,
	Item2,
	Item3,
	
	LockTarget,
	RestoreCam,
	
	Up,
	Down,
	Right,
	Left,
	
	Map,
	Inventory,
	OpenMenu,
	
	Ok,
	Cancel,
	
	MenuPrevChar,
	MenuNextChar,
	MenuEquip
};
