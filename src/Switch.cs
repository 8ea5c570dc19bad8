/*
 * Serializable pairing of a switch code, trigger value and trigger style.
 */
using UnityEngine;

[System.Serializable]
public class Switch
{
	public E_PSwitchs switchCode = E_PSwitchs.PS_NULL;
	public int triggerValue = 1;
	public SwitchTriggerStyle triggerStyle;
}
