/*
 * Holds one bool array for each side: north, east, south and west. Their lengths aren't fixed
 * here.
 */
using System;
using UnityEngine;

[Serializable]
public struct ColocableConections
{
	public bool[] north;
	public bool[] east;
	public bool[] south;
	public bool[] west;
}
