/*
 * Holds one achievement and raises it in the persistent switches when Unlock is called, as a
 * scene change does when it fires. With the defaults a one-step achievement is completed.
 */
using UnityEngine;

public class AchievementUnlocker : MonoBehaviour {

	public Achievements achievement = Achievements.NONE;
	public SwitchTriggerType triggerType = SwitchTriggerType.IncreaseUpTo;
	public int value = 1;
	public int maxValue = 1;

	public void Unlock()
	{
		PersistentData pData = PersistentData.FindPersistenData();
		if(pData != null && pData.Switchs != null)
		{
			pData.Switchs.SetAchievement(achievement, triggerType, value, maxValue);
		}
	}
}
