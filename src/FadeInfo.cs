/*
 * Groups a switch with a value and a SwitchValue, a second switch with its value and
 * SwitchTriggerType, and a texture name with a base colour.
 */
using UnityEngine;

[System.Serializable]
public struct FadeInfo
{
	public E_PSwitchs				fadeSwitch;
	public int						value;
	public SwitchValue				switchValue;
	public E_PSwitchs				triggeredSwitch;
	public int						triggeredValue;
	public SwitchTriggerType		triggerStyle;
	
	public string					textureName;
	public Color					baseColor;
}
