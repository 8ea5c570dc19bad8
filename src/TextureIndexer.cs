/*
 * Pairs a terrain texture with the index of the step sound StepSoundManager plays on it.
 */
using System;
using UnityEngine;

[Serializable]
public class TextureIndexer
{
	public Texture2D texture;
	public int soundIndex;
}
