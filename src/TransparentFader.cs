/*
 * Fades the float "_Fader" on every material of this object's renderer, from 0 up to 1 for a
 * positive speed or from 1 down to 0 for a negative one. When the fade is requested while the
 * object is inactive, the request is stored and run from OnEnable, because coroutines can't start
 * on an inactive object. After a fade-out, it can deactivate the nearest ancestor with an
 * Animator.
 */
using UnityEngine;
using System.Collections;

// Permet d'activer le shader pour que ce soit moins transparent 
public class TransparentFader : MonoBehaviour {

	private Renderer meshRenderer;
	public bool disableAfterOut = true;
	
	private string faderColor = "_Fader"; // The color property to fade?
	private bool isFading = false;
	
	private bool fadeOnEnable = false;
	private float enableFade;
	private bool enableSameStart;
	void Awake () {
		meshRenderer = gameObject.GetComponent<Renderer>();		
	}
	
	/// <summary>
	/// Runs the fade stored by Fade once, then clears the flag so that later enables don't repeat
	/// it.
	/// </summary>
	void OnEnable(){
		if(fadeOnEnable)
		{
			fadeOnEnable = false;
			StartCoroutine(BlendCoroutine(enableFade, enableSameStart));
		}
	}
	
	public bool IsFading()
	{
		return isFading;
	}
	
	public void Fade(float fBlendSpeed)
	{
		Fade (fBlendSpeed, false);
	}
	
	public void Fade(float fBlendSpeed, bool onlyIfSameStart)
	{
		if(meshRenderer != null && !meshRenderer.enabled)
		{
			meshRenderer.enabled = true;
		}
		// Stops every coroutine on this component, so a new fade always replaces the running one.
		StopAll();
		if(gameObject.activeInHierarchy)
		{
			StartCoroutine(BlendCoroutine(fBlendSpeed, onlyIfSameStart));
		}
		else
		{
			enableFade = fBlendSpeed;
			enableSameStart = onlyIfSameStart;
			fadeOnEnable = true;
		}
	}
	
	public IEnumerator BlendCoroutine(float fBlendSpeed, bool onlyIfSameStart)
	{
		float alphaTransparent = (fBlendSpeed > 0.0f) ? 0.0f : 1.0f; // sens 1, we want an opacity downward, sens 0, we want an opacity upward at the beginning
		
		bool doTheFade = true;
		// With onlyIfSameStart set, the fade runs only when the material's current value, clamped
		// to 0..1, equals the start value. A material without the property counts as being at 1.
		if(onlyIfSameStart)
		{
			if(meshRenderer.materials[0].HasProperty(faderColor))
			{
				float val = meshRenderer.materials[0].GetFloat(faderColor);
				if(Mathf.Min(Mathf.Max(val, 0f), 1f) != alphaTransparent)
				{
					doTheFade = false;
				}
			}
			else if(alphaTransparent != 1f)
			{
				doTheFade = false;
			}
		}
		if(doTheFade)
		{
			isFading = true;
			
			foreach(Material mat in GetMaterials())
			{
				if(mat != null && mat.HasProperty(faderColor))
				{	
					mat.SetFloat(faderColor, alphaTransparent);
				}
			}
			// Ends once the value passes 1 going up, or 0 going down, so the final value can
			// overshoot by up to one frame's step.
			while(!(fBlendSpeed > 0.0f && alphaTransparent >= 1.0f) && !(alphaTransparent <= 0.0f && fBlendSpeed <= 0.0f))
			{
				yield return 0;
				alphaTransparent += Time.deltaTime * fBlendSpeed;
				
				foreach(Material mat in GetMaterials())
				{
					if(mat != null)
					{
						mat.SetFloat(faderColor,alphaTransparent);
					}
				}
			}
			if(disableAfterOut && fBlendSpeed < 0)
			{
				Transform target = FindParent(transform);
				if(target != null)
				{
					target.gameObject.SetActive(false);
				}
			}
			isFading = false;
		} else { yield return null; }
	}
	
	public virtual void SetMaterial(Material[] mat)
	{
		if(meshRenderer != null)
		{
			meshRenderer.materials = mat;
		}
	}
	
	public virtual Material GetMaterial(int index)
	{
		if(meshRenderer != null)
		{
			return meshRenderer.materials[index];
		}
		return null;
	}
	
	public virtual Material[] GetMaterials()
	{
		if(meshRenderer != null)
		{
			return meshRenderer.materials;
		}
		
		return null;
	}
	
	private void StopAll()
	{
		if (IsFading())
		{
			isFading = false;
		}
		StopAllCoroutines();
	}
	
	/// <summary>
	/// Walks up from son through its parents and returns the first transform with an Animator, or
	/// null after passing the root.
	/// </summary>
	private Transform FindParent(Transform son)
	{
		if(son == null || son.GetComponent<Animator>() != null)
		{
			return son;
		}
		return FindParent(son.parent);
	}
}
