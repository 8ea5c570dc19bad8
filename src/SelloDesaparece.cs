/*
 * Fades this object's material by lowering the alpha of its "_TintColor" from its current value to
 * zero over fadeDuration seconds. Once the alpha reaches zero, the object is destroyed.
 */
using UnityEngine;
using System.Collections;

public class SelloDesaparece : MonoBehaviour {
	private Material mat;

	public float fadeDuration = 1.5f;
	
	// Use this for initialization
	void Start () {
		mat = GetComponent<Renderer>().material;
	}
	
	public void FadeOut() {
		StartCoroutine(DesapareceCoro());			
	}
	
	private IEnumerator DesapareceCoro() {
		Color sealColor = mat.GetColor("_TintColor");

		float startAt = Time.time;
		float alphaStart = sealColor.a; 

		while(sealColor.a > 0) {
			// The alpha falls linearly: starting at 1 with a 1.5 s duration, it is 0.5 after 0.75
			// s and reaches 0 at 1.5 s, which ends the loop.
			sealColor.a = Mathf.Lerp (alphaStart, 0, (Time.time - startAt) / fadeDuration);
			mat.SetColor("_TintColor", sealColor);
			yield return 0;
		}
		Destroy(gameObject);
	}
	
}
