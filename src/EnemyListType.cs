/*
 * Names three enemy list kinds, numbered 0 to 2: common, eyes and sword.
 */
using UnityEngine;

public enum EnemyListType
{
	CommonList=0,	
	EyesList,	
	SwordList,	
}
