/*
 * Gives its scroll bar to the inventory manager while enabled, and clears it with null when
 * disabled.
 */
using UnityEngine;

public class ScrollReader : MonoBehaviour {

	public InventoryManager invMgr;
	public UIScrollBar scroll;

	void OnEnable ()
	{
		invMgr.SetScroll(scroll);
	}

	void OnDisable ()
	{
		invMgr.SetScroll(null);
	}
}
