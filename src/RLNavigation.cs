/*
 * Cycles selection through a ring of navigation elements using the pad shoulder buttons, the
 * triggers, or optionally the left and right keys, wrapping at both ends. mainButtonSelected marks
 * the current element and moves only when alterMainButton is set; otherwise every press selects a
 * neighbour of the same fixed element. NextItem and PreviousItem report those neighbours without
 * moving, and Reset returns to element 0.
 */
using UnityEngine;

public class RLNavigation : MonoBehaviour
{
	public GameObject[] navigationElements;
	public bool usingTriggers;
	public bool alterMainButton;
	public bool alsoLeftRight;
	
	public InventoryManager inventoryMgr;
	
	/// <summary>
	/// Index into navigationElements, kept between 0 and Length-1 by the wrapping below.
	/// </summary>
	private int mainButtonSelected = 0;
	
	private PersistentData pData;
	private LevelEnemies lvlEnemies;
	
	private void Awake()
	{
		pData = PersistentData.FindPersistenData();
		lvlEnemies = LevelEnemies.GetLevelEnemies();
	}

	public void Reset()
	{
		mainButtonSelected = 0;
	}
	
	public GameObject NextItem ()
	{
		int next = mainButtonSelected + 1;
		if(next >= navigationElements.Length)
			next = 0;
		return navigationElements[next];
	}
	
	public GameObject PreviousItem ()
	{
		int previous = mainButtonSelected - 1;
		if(previous < 0)
			previous = navigationElements.Length - 1;
		return navigationElements[previous];
	}
	
	private bool available
	{
		get{ return inventoryMgr == null || inventoryMgr.TriggerNavigationAvailable;}
	}
	
	void Update ()
	{
		// Requires UISetKey.started to be non-negative and at least 0.25 s in the past, and at
		// least 0.25 s since the last UI input; the second check also spaces out repeated presses.
		if(available && UISetKey.started >= 0f && Time.realtimeSinceStartup >= UISetKey.started + 0.25f
		&& UICamera.lastInputAt + 0.25f < Time.realtimeSinceStartup)
		{
			if(lvlEnemies == null || lvlEnemies.PadConnected)
			{
				// && binds tighter than ||, so the first term reads as (!usingTriggers &&
				// PadR1Pressed()).
				if(!usingTriggers && InputManager.PadR1Pressed()
				|| (usingTriggers && InputManager.PadRTriggerPressed())
				|| (alsoLeftRight && pData.GetKeyWithoutPad("right", PressStyle.DOWN)))
				{
					// Wraps forward: with three elements and mainButtonSelected 2, next becomes 0.
					int next = mainButtonSelected + 1;
					if(next >= navigationElements.Length)
						next = 0;
					if(alterMainButton)
						mainButtonSelected = next;

					navigationElements[next].SendMessage("OnSelect", (object)true);
					// Stamping lastInputAt limits input to one step per 0.25 s, through the check
					// above.
					UICamera.lastInputAt = Time.realtimeSinceStartup;
				}
				else if(!usingTriggers && InputManager.PadL1Pressed()
				|| (usingTriggers && InputManager.PadLTriggerPressed())
				|| (alsoLeftRight && pData.GetKeyWithoutPad("left", PressStyle.DOWN)))
				{
					// Wraps backward: from 0 with three elements, previous becomes 2.
					int previous = mainButtonSelected - 1;
					if(previous < 0)
						previous = navigationElements.Length - 1;
					if(alterMainButton)
						mainButtonSelected = previous;

					navigationElements[previous].SendMessage("OnSelect", (object)true);
					UICamera.lastInputAt = Time.realtimeSinceStartup;
				}
			}
		}
	}
}
