/*
 * The choices of a dialogue step: optionText[i] is the text code shown for choice i and
 * options[i] the cutscene that choice plays.
 */
using System;

[Serializable]
public class TalkOption
{
	public string[] optionText = new string[0];
	public CutscenePlayer[] options = new CutscenePlayer[0];
}
