/*
 * A menu fade that ends in a message. SendFinishMessage fades the widget in over duration seconds
 * of real time, when a widget is set, and then sends finishMessage to target.
 */
using UnityEngine;
using System.Collections;

public class UIFade : MonoBehaviour {

	public UIWidget widget;
	public float duration = 0.5f;
	public GameObject target;
	public string finishMessage = "OnSelect";

	public void SendFinishMessage()
	{
		StartCoroutine(FadeAndSend());
	}

	IEnumerator FadeAndSend()
	{
		if(widget != null && duration > 0)
		{
			float startAt = Time.realtimeSinceStartup;
			float from = widget.alpha;
			while(Time.realtimeSinceStartup < startAt + duration)
			{
				widget.alpha = Mathf.Lerp(from, 1f, (Time.realtimeSinceStartup - startAt) / duration);
				yield return 0;
			}
			widget.alpha = 1f;
		}
		if(target != null)
		{
			target.SendMessage(finishMessage, SendMessageOptions.DontRequireReceiver);
		}
	}
}
