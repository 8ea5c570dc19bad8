/*
 * When enabled, makes the background alpha 0 and activates each listed object, playing every
 * UIPlayAnimation on it forward.
 */
using UnityEngine;

public class OnEnablePlay : MonoBehaviour {

	public AnimatedAlpha fondo;
	public GameObject[] toEnable;
	
	void OnEnable()
	{
		if(fondo != null)
			fondo.alpha = 0;
		
		foreach(GameObject obj in toEnable)
		{
			obj.SetActive(true);
			UIPlayAnimation[] anims = obj.GetComponents<UIPlayAnimation>();
			foreach(UIPlayAnimation anim in anims)
				anim.Play(true);
		}
	}
}
