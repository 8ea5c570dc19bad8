/*
 * The screen fader under the HUD. Fade waits previousWait seconds, then moves the widget's alpha
 * over the length of Duration: a positive Duration fades to opaque, a negative one back to
 * transparent, and 0 jumps to opaque. Time is real time, so fades also run while the game is
 * paused. SetColor tints the widget and keeps its current alpha.
 */
using UnityEngine;
using System.Collections;

public class FadeManager : MonoBehaviour {

	public UIWidget widget;
	public float Duration = 1f;
	public float previousWait = 0f;

	/// <summary>
	/// Raised by each Fade, so an older fade that is still running stops changing the alpha.
	/// </summary>
	private int fadeCount;
	private bool fading;

	public void SetColor(Color newColor)
	{
		if(widget == null)
		{
			widget = GetComponent<UIWidget>();
		}
		newColor.a = widget.alpha;
		widget.color = newColor;
	}

	public bool IsFading()
	{
		return fading;
	}

	public IEnumerator Fade()
	{
		if(widget == null)
		{
			widget = GetComponent<UIWidget>();
		}
		int fadeId = ++fadeCount;
		fading = true;
		float startAt = Time.realtimeSinceStartup + previousWait;
		while(Time.realtimeSinceStartup < startAt)
		{
			yield return 0;
		}
		if(fadeId != fadeCount)
		{
			yield break;
		}

		float from = widget.alpha;
		float to = Duration < 0 ? 0f : 1f;
		float length = Mathf.Abs(Duration);
		float lerp = length > 0 ? 0f : 1f;
		while(lerp < 1f && fadeId == fadeCount)
		{
			widget.alpha = Mathf.Lerp(from, to, lerp);
			yield return 0;
			lerp = (Time.realtimeSinceStartup - startAt) / length;
		}
		if(fadeId == fadeCount)
		{
			widget.alpha = to;
			fading = false;
		}
	}
}
