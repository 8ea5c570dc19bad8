/*
 * Shows a tutorial text through the text manager, either at Start or when a Player-tagged collider
 * enters, and sets a persistent switch so it shows once. Awake removes the component if that
 * switch is already set or if it is excluded from new game plus.
 */
using UnityEngine;

public class TutorialText : MonoBehaviour {

	public float prevWait;
	public TriggerMode triggerMode = TriggerMode.TriggerEnter;

    public float duration = 6f;
	public bool isCanceledByTime = true;
    public string textCode = string.Empty;
	public E_PSwitchs switchText = E_PSwitchs.PS_NULL;

	public bool changeCodeInConsole = true;
	public bool destroyAfterTrigger;
	public bool alsoInGamePlus = true;




	TextManager txtMgr;
	PersistentData pData;
	PersistentSwitchs switchs;




	void Awake() {
		
		txtMgr = TextManager.FindTextManager();


		pData = PersistentData.FindPersistenData();
		switchs = pData.Switchs;
		
		if(switchs.IsActive(switchText) || (!alsoInGamePlus && pData.IsNewGamePlus)){
			Destroy(this);
		}


	}
	void Start(){
		if(triggerMode == TriggerMode.Start){
			ForceEnter();
		}
	}

	public void ForceEnter(){
		
		
		// With changeCodeInConsole set and console above zero the code gets the xbone suffix. When
		// isCanceledByTime is false the infinite duration keeps the text up until
		// HideTutorialText.
		txtMgr.ShowTutorialText( textCode+ConsoleCode(), (isCanceledByTime ? duration : Mathf.Infinity ), prevWait);
		
		
		if(switchText != E_PSwitchs.PS_NULL){
			switchs.Active(switchText);
		}
		
		
		if(destroyAfterTrigger){
			Destroy(this);
		}
	}




	void OnTriggerEnter(Collider other){



		if(other.CompareTag("Player") && triggerMode == TriggerMode.TriggerEnter){
			
			ForceEnter();
		}
		
	}



	
	string ConsoleCode(){
		if(!changeCodeInConsole)
			return string.Empty;
		
		return PersistentData.FindPersistenData().console > 0 ? "xbone" : string.Empty;
	}



	public void HideTutorialText(){
		txtMgr.HideTutorialText();
	}
	public bool ShowingTutorialText(){
		return txtMgr.ShowingTutorialText();
	}

}
