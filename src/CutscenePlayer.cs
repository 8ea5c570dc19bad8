/*
 * Stores the settings for playing a list of CutsceneAction steps: what to hide, block and restore,
 * the fades, the start and finish messages, and the skip rules. TriggerEvent releases waiting
 * actions by name, BlockCutscene sets blocked, and RemoveCutRestores turns off the restores that
 * would run after the cutscene.
 */
using UnityEngine;

public class CutscenePlayer : MonoBehaviour {

	public bool usesPriority = true;
	public int priority = 0;
	public bool waitUntilGrounded;
	public int conditionsNeeded = 1;
	public CutsceneAction[] actions;
	public TalkCondition[] optionCondition;
	public SwitchValue condNeededValueMustBe;
	public GameObject childrens;

	public bool hideMinimap = true;
	public bool showMinimapAfter = true;
	public bool showInferiorBar;
	public bool showSuperiorBar;
	public bool hideBarsAfter = true;
	public bool hideBarsOnHideGui;
	public bool blockPlayerControl;
	public bool restorePlayerControl = true;
	public bool hidePlayerMesh;
	public bool restorePlayerMeshAfter = true;
	public bool showTalkBackground;
	public bool showBlackBackground;
	public bool hideGameGui;
	public bool restoreGameGuiAfter = true;
	public bool blockCamera;
	public bool restoreCamera = true;
	public bool camGetsAudioListener = true;
	public bool blackFade = true;
	public bool reducesAmbientSounds = true;
	public bool getCamControlOnStart = false;
	public bool blockInteractText;
	public bool restoreInteractText;
	public bool canSkipSequence = true;
	public bool restorePauseOnSkip = true;
	public bool destroyAfter;
	public bool disableTalkboxAfter;
	public bool destroyOnlyScript;
	public bool destroyCutscene;
	public bool unloadUnusedAssetsAfter;
	public bool removeEffects;
	public float previousWait;

	public PlayerNames playerUsed;
	public string msgOnStart;
	public GameObject startMsgTarget;
	public string msgOnFinish;
	public GameObject finishMsgTarget;

	public bool artisticFade;
	public bool fadeOut;
	public bool fadeIn;
	public bool fadeOutB4FadeIn;
	public bool movePlayerToCheckPoint;

	public bool canSkipWithPadCancel = false;

	public SwitchState switchRequisitesNTrigger;

	public bool blocked;

	/// <summary>
	/// Matches on the exact name and does not stop at the first match, so every action that shares
	/// the name is triggered. An unknown name changes nothing.
	/// </summary>
	public void TriggerEvent(string eventName) {
		foreach( var action in actions ) {
			if( action.name == eventName ) {
				action.Trigger();
			}
		}
	}

	void BlockCutscene() {
		blocked = true;
	}

	/// <summary>
	/// Clears only the six restore flags for camera, game GUI, interact text, player control,
	/// player mesh and minimap. hideBarsAfter, disableTalkboxAfter and the destroy options keep
	/// their values.
	/// </summary>
	public void RemoveCutRestores(){
		restoreCamera = false;
		restoreGameGuiAfter = false;
		restoreInteractText = false;
		restorePlayerControl = false;
		restorePlayerMeshAfter = false;
		showMinimapAfter = false;
	}
}
