/*
 * Pairs a TyppingAction with a string value so that one serializable entry configures one action.
 */
using System;
using UnityEngine;

[Serializable]
public struct ActionConfig
{
	public TyppingAction action;
	public string value;
}
