/*
 * Once a ShowDoubleJump message arrives, waits until the talk box is no longer in use and then the
 * optional delay before forcing the tutorial text on.
 */
using UnityEngine;
using System.Collections;

public class TutorialDoubleJump : MonoBehaviour {

	public InteractArea refTalkbox;

	public TutorialText tutorial;
	public float previousWait;

	void ShowDoubleJump( ){

		StartCoroutine( ShowTutorial() );

	}


	IEnumerator ShowTutorial(){

		while(refTalkbox.UsingItem){
			yield return 0;
		}

		if(previousWait > 0)
			yield return new WaitForSeconds(previousWait);

		
		tutorial.ForceEnter();


	}


}
