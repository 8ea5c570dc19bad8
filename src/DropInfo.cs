/*
 * Serializable item code, -1 by default, with its drop chance.
 */
using UnityEngine;

[System.Serializable]
public class DropInfo
{
	public int itemCode = -1;
	public float dropChance;
}
