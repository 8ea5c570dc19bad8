/* Small working replacement of NGUI: the widgets (UIWidget, UILabel, UISprite, UIFilledSprite,
 * UISlicedSprite, UITexture). They hold their colour, alpha, depth, text, fill amount and texture
 * and draw nothing. A widget's size is its transform's local scale, as in the NGUI of the
 * callers. UILabel's blink shows and hides a text after the label's own, changing its visible
 * text (processedText) over time. */
using System;
using UnityEngine;

public class UIWidget : MonoBehaviour {
	Color mColor = Color.white;
	int mDepth;

	public Color color {
		get { return mColor; }
		set { mColor = value; }
	}

	public float alpha {
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public int depth {
		get { return mDepth; }
		set { mDepth = value; }
	}

	public virtual Texture mainTexture { get; set; }
}

public class UILabel : UIWidget {
	string mText = "";

	/// <summary>The running blink, or null when the label does not blink.</summary>
	[NonSerialized] public Blink blink;

	public string text {
		get { return mText; }
		set { mText = value ?? ""; }
	}

	/// <summary>The text as shown now: the label's text, followed by the blink text while it is on.</summary>
	public string processedText {
		get { return (blink != null && blink.on) ? mText + blink.text : mText; }
	}

	/// <summary>Shows blinkText after the text for `interval` seconds, hides it as long, and so on.</summary>
	public void StartBlink(string blinkText, float interval) {
		blink = new Blink(this, blinkText, interval);
	}

	public void StopBlink() {
		blink = null;
	}

	public class Blink {
		readonly UILabel label;
		readonly float interval, startedAt;
		public readonly string text;

		internal Blink(UILabel label, string text, float interval) {
			this.label = label;
			this.text = text ?? "";
			this.interval = interval;
			startedAt = Time.time;
		}

		internal bool on {
			get { return interval <= 0f || Mathf.FloorToInt((Time.time - startedAt) / interval) % 2 == 0; }
		}

		public void StopBlink() {
			if (label.blink == this)
				label.StopBlink();
		}
	}
}

public class UISprite : UIWidget {
	float mFillAmount = 1f;

	/// <summary>Times (Time.time) between which the sprite is meant to show, as its users set them.</summary>
	public float initShowAt, endShowAt;

	public float fillAmount {
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}

public class UIFilledSprite : UISprite {
	/// <summary>Bounds of the full (unfilled) sprite around its own position; its size is the local scale.</summary>
	public Bounds CalculateBounds() {
		return new Bounds(Vector3.zero, transform.localScale);
	}
}

public class UISlicedSprite : UISprite {
}

public class UITexture : UIWidget {
}
