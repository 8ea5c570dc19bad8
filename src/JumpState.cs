/*
 * Grounded is -1, so the two airborne states start at 0: GoingUp is 0 and GoingDown is 1.
 */
using UnityEngine;

public enum JumpState{
	
	Grounded=-1,
	GoingUp=0,
	GoingDown,
}
