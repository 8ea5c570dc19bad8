/*
 * Holds the serialized settings of one cutscene step, built in the inspector or from a name and an
 * ActionType. An action can be released by Trigger, which CutscenePlayer.TriggerEvent calls for
 * each action whose name matches. Nothing in this class clears that flag again.
 */
using UnityEngine;

[System.Serializable]
public class CutsceneAction {

	public string name;
	public string info;
	public MusicHandler.MusicInfo musicInfo = new MusicHandler.MusicInfo(AllThemes.None);
	public float floatValue;
	public bool infoAlignRight;
	public bool infoOneTimeOption;
	public GameObject target;
	public Color color = Color.white;
	public bool hidesTextAfter = true;
	public float minDuration = 0.5f;
	public bool instantAction = false;
	public bool hideTextHidesBGTexture = false;
	public bool needsInputToContinue = true;
	public bool waitToFinishAnim;
	public bool waitForEventTrigger;
	private bool hasBeenTriggeredByEvent = false;
	public ActionType action;
	public bool soundOnlyInAction = true;
	public bool soundIsVoice = true;
	public AudioClip playSound;
	public bool ignoreSkip = false;
	public int conditionsNeeded = 1;
	public TalkCondition[] condition;
	public SwitchValue condNeededValueMustBe;
	public TalkOption options;
	public ActionConfig[] actionOptions;

	/// <summary>
	/// Leaves every field at its declared default, such as minDuration 0.5, color white and
	/// needsInputToContinue true.
	/// </summary>
	public CutsceneAction() {
	}
	
	public CutsceneAction(string name, ActionType action) {
		this.name = name;
		this.action = action;
	}

	public void Trigger() {
		hasBeenTriggeredByEvent = true;
	}

	public bool IsTriggered {
		get {
			return hasBeenTriggeredByEvent;
		}
	}
}
