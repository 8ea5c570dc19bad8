/*
 * Pairs a CutscenePlayer with an alternative text string in one serializable value.
 */
using System;
using UnityEngine;

[Serializable]
public struct InteractTextInfo
{
	public CutscenePlayer cutscene;
	public string alternativeText;
}
