/*
 * Shows the current frame-rate cap and vSync setting in popup lists whenever the menu is enabled.
 */
using UnityEngine;

public class GraphicMenu : MonoBehaviour {
	
	public UIPopupList frameRateList;
	public UIPopupList vSyncList;
	public UIButtonKeys resolution;
	public UIButtonKeys quality;
	
	void OnEnable()
	{
		if(Application.targetFrameRate == 60)
		{
			frameRateList.value = frameRateList.items[(int)eFRAMERATE.ENABLED60];
		}else if(Application.targetFrameRate == 30)
		{
			frameRateList.value = frameRateList.items[(int)eFRAMERATE.ENABLED30];
		}
		
		// vSyncCount indexes the items directly, so the list order must follow vSyncCount values
		// from 0.
		vSyncList.value = vSyncList.items[QualitySettings.vSyncCount];
	}
}//</class>
