/*
 * Takes up to a set count of one inventory item out of the persistent data, and can raise a switch
 * once for each unit removed.
 */
using UnityEngine;

public class ItemRemover : MonoBehaviour {

	public int amount;
	public int itemId = -1;
	private PersistentData pData;
	public E_PSwitchs increasePerItem = E_PSwitchs.PS_NULL;
	
	void Start()
	{
		pData = PersistentData.FindPersistenData();
	}
	
	public void RemoveItem()
	{
		RemoveItem(itemId, amount);
	}
	
	public void RemoveItem(int item, int toDecrease)
	{
		for(int i = 0; i < toDecrease; i++)
		{
			// Passes after the stock reaches zero do nothing, so asking for more than is held only
			// empties the item.
			if(pData.allGear[item].amount > 0)
			{
				pData.DecreaseFromInventory(item);
				if(increasePerItem != E_PSwitchs.PS_NULL)
				{
					pData.Switchs.IncreaseBy(increasePerItem, 1);
				}
			}
		}
	}
}
