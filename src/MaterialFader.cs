/*
 * Swaps a model's materials for fading, dissolving or rim-lit copies and animates one shader value
 * on them each frame, then restores the stored originals or hides or destroys the object. Public
 * calls such as Fade, Dissolve and Rim first run StopAll, which bumps the fadeAction counter and
 * undoes a half-done fade or rim. Every coroutine keeps the counter value it started with and
 * quits as soon as the value changes, so only the newest effect keeps writing to the materials.
 * matOriginal is read once in Awake and is what a fade-in or reverse dissolve puts back.
 */
using UnityEngine;
using System.Collections;
[AddComponentMenu("Qualero/Effects/MaterialFader")]
public class MaterialFader : MonoBehaviour {


	// These are the original materials at the start of the scene
	// The price of performance is that the materials are instanciated for each player in the scene at runtime to avoid conflicts.
	private Material[] matOriginal;
	
	public Material[] matBlend; // Fading Material	
	
	public Material[] matDissolve; // Material for dissolve
	
	/// <summary>
	/// All swaps and enable changes go to every renderer here; when left empty, Awake fills it with
	/// this object's own Renderer.
	/// </summary>
	public Renderer[] meshRenderers;
	
	public string faderColor = "_MainColor"; // The color property to fade?
	public float highestAlpha = 1.0f; // The max value of the color alpha
	public float lowestAlpha = 0.0f; // The Min value of the color alpha
	public bool bSelfDestruct = false;
	public bool destroyParent = false;
	
	public string rimColor = "_RimColor";
	public bool useBaseRimColor = false;
	/// <summary>
	/// Time the rim holds at full white before it fades back.
	/// </summary>
	private float rimDuration = .05f;
	public float minDissolve = 0f;
	public string dissolveProperty = "_Amount";
	public float maxDissolve = 1.0f;
	/// <summary>
	/// 1 while fading in, -1 while fading out, 0 when no fade runs.
	/// </summary>
	private int isFading = 0;
	private bool isRiming = false;
	private Material[] currRimMats;
	private Material[] currFadeMats;
	public bool useOnFadeOut = true;
	public bool disableMesh = true;
	/// <summary>
	/// Direction of the last fade started: 1 for in, -1 for out.
	/// </summary>
	private int lastDir = 1;
	
	private Material[] currDisolveMats;
	private Color startRimColor = Color.black;
	
	/// <summary>
	/// Lets OverrideBaseMaterials run Awake itself when it is called before this component has
	/// woken.
	/// </summary>
	private bool init = false;
	
	// Simulates the effect of an interrupt for corroutines, every change of action should increment by one this variable
	private int fadeAction = 0;
	
	void Awake () {
		if(GetRenderer() == null)
		{
			SetRenderer(GetComponent<Renderer>());
		}
		// Renderer.materials gives per-renderer instances, so this array belongs to this object
		// alone, and only the first non-null renderer is read.
		matOriginal = GetMaterials(); 		// The instanciation is done here because of a bug that 
											// makes the duplicated materials share the same address in memory
		SetBaseRimColor(useBaseRimColor? GetRenderer().material.GetColor(rimColor) : Color.black);
		init = true;
	}

	public void SetBaseRimColor(Color c)
	{
		startRimColor = c;
	}
	
	public void SetRendererState(bool newState)
	{
		// Renderers are switched only when their state differs.
		foreach(Renderer mesh in meshRenderers)
		{
			SetMeshState(mesh, newState);
		}
	}
	
	public bool IsFading()
	{
		return isFading != 0;
	}
	
	public bool IsDissolving()
	{
		// Stays true from the start of a dissolve until it finishes or a newer action ends it.
		return currDisolveMats != null;
	}
	
	// This is the interface meant to be called by other scripts
	public void Fade(float fBlendSpeed)
	{
		Fade (fBlendSpeed, false);
	}
	
	/// <summary>
	/// With onlyIfSameStart set, a fade in the same direction as lastDir does nothing, so repeated
	/// fade-out calls don't restart the fade.
	/// </summary>
	public void Fade(float fBlendSpeed, bool onlyIfSameStart)
	{
		StartCoroutine(BlendCoroutine(fBlendSpeed, onlyIfSameStart));
	}
	
	public void ForceColor(string property, Color newColor)
	{
		StartCoroutine(ForceColorCoro(property, newColor, .5f));
	}

	/// <summary>
	/// Moves the colour of every material from the first material's current colour to newColor over
	/// transitionDuration seconds. It doesn't check fadeAction, so StopAll does not end it.
	/// </summary>
	private IEnumerator ForceColorCoro(string property, Color newColor, float transitionDuration)
	{
		Material[] mats = GetRimMats(-1);
		float startTime = Time.time;
		Color currColor = mats[0].GetColor(property);
		float lerp = 0;
		while(lerp < 1)
		{
			yield return 0;
			lerp = (Time.time - startTime) / transitionDuration;
			
			foreach(Material mat in mats)
			{
				mat.SetColor(property, Color.Lerp(currColor, newColor, lerp));
			}
		}
	}
	
	// Rim light for selection
	// the other parameter can be the index of the material, but also -1 for all
	public void Rim(float fRimSpeed, int matNum)
	{
		// A rim is refused while a fade or dissolve owns the materials.
		if (IsFading() || IsDissolving()){ return; }
		StopAll ();
		SetRendererState(true);
		
		StartCoroutine(RimCoroutine(fRimSpeed, GetRimMats(matNum)));
	}
	
	/// <summary>
	/// A negative matNum gives all materials of the first renderer. Otherwise the result has one
	/// entry per renderer, taken at index matNum of that renderer's materials.
	/// </summary>
	private Material[] GetRimMats(int matNum)
	{
		Material[] rimMats = null;
		if(matNum < 0)
		{
			rimMats = GetMaterials();
		}
		else
		{
			rimMats = new Material[0];
			foreach(Renderer mesh in meshRenderers)
			{
				System.Array.Resize<Material>(ref rimMats, rimMats.Length + 1);
				rimMats[rimMats.Length-1] = GetMaterial(matNum, GetMaterials(mesh));
			}
		}
		return rimMats;
	}
	
	public void Dissolve( float fDissolveSpeed )
	{
		Dissolve (fDissolveSpeed, true);
	}
	
	// Dissolve for fade/invisibility
	public void Dissolve( float fDissolveSpeed, bool restoreMat)
	{	
		// Renderers are enabled first so that a mesh hidden by an earlier fade-out shows the
		// dissolve.
		SetRendererState(true);
		StopAll ();
		StartCoroutine(DissolveCoroutine(fDissolveSpeed, restoreMat));
	}
	
	// Selection Animation Outline
	public IEnumerator RimCoroutine(float fRimSpeed, Material[] allowedMaterials)
	{	
		// Ramps the rim colour from startRimColor to white, holds for rimDuration, then ramps
		// back. Each ramp moves lerp by fRimSpeed per second, so a speed of 10 takes about 0.1 s
		// each way.
		if(allowedMaterials != null)
		{
			// The value of the beginning and end of the animation and the changing value
			isRiming = true;
			int currAction = fadeAction;
			currRimMats = allowedMaterials;
			
			Color endColor = Color.white;				
			Color newColor = startRimColor;
			float lerp = 0f;
			
			while(newColor != endColor && currAction == fadeAction)
			{
				lerp += Time.deltaTime * fRimSpeed;
				newColor = Color.Lerp (startRimColor, endColor, lerp);
				
				foreach(Material curMat in allowedMaterials)
				{
					curMat.SetColor (rimColor, newColor);
				}
				yield return 0;
			}
			
			if(currAction == fadeAction)
			{
				
				yield return new WaitForSeconds(rimDuration);
				
				lerp = 0f;
				
				while(newColor != startRimColor && currAction == fadeAction)
				{				
					lerp += Time.deltaTime * fRimSpeed;
					newColor = Color.Lerp (endColor, startRimColor, lerp);
					
					foreach(Material curMat in allowedMaterials)
					{
						curMat.SetColor (rimColor, newColor);
					}
					
					yield return 0;
				}
				// The rim flags are cleared only when no newer action took over, because StopAll
				// has already reset them in that case.
				if(currAction == fadeAction)
				{
					isRiming = false;
					currRimMats = null;
				}
			}
		} else { yield return null; }		
	}
	
	public bool IsFaded()
	{
		// True when the last fade went out, or while any fade is still running.
		return lastDir != 1 || IsFading();
	}
	
	// Called by another script when the clone is created
	public void SetLastDir(int newDir)
	{
		lastDir = newDir;
	}
	
	bool RenderersActive
	{
		get
		{
			// True only when every renderer is enabled; an empty array gives true.
			foreach(Renderer mesh in meshRenderers)
			{
				if(!mesh.enabled)
					return false;
			}
			return true;
		}
	}
	
	
	// Blend Transition Animation
	public IEnumerator BlendCoroutine(float fBlendSpeed, bool onlyIfSameStart)
	{
		// The sign of fBlendSpeed picks the direction. A positive speed starts at lowestAlpha and
		// climbs to highestAlpha.
		int dir = fBlendSpeed > 0 ? 1 : -1;
		float alphaColor = (dir > 0)? lowestAlpha : highestAlpha;
		bool doTheFade = (!onlyIfSameStart || dir != lastDir);
		
		if(doTheFade)
		{
			StopAll ();
			// Taken after StopAll has bumped the counter, so this fade owns the current value.
			int actionNum = fadeAction;
			lastDir = dir;
			
			isFading = (fBlendSpeed > 0) ? 1 : -1; // On détermine le sens du fondu
			
			// To have a copy of the original material with those specific settings
			currFadeMats = new Material[matBlend.Length];
			// Fresh instances of the blend materials, so changing their alpha never touches the
			// shared assets.
			for(int i = 0; i < matBlend.Length; i++)
			{
				currFadeMats[i] = (matBlend[i] != null) ? (Material)Instantiate(matBlend[i]) : null;
			}
			
			// Copy of the original materials and setting the color and transparency
			Color[] colorTmp = new Color[matBlend.Length];
			for(int i = 0; i < matBlend.Length; i++)
			{
				if(currFadeMats[i] != null)
				{
					colorTmp[i] = currFadeMats[i].GetColor(faderColor);
					colorTmp[i].a = alphaColor;
					currFadeMats[i].SetColor(faderColor, colorTmp[i]);
				}
			}			
			
			// Applying the new materials to the object
			SetMaterial (currFadeMats);
			SetRendererState(true);
			
			// Safeguard in case there's no material to change (blackstar animation override)
			if(currFadeMats.Length == 0)
			{
				currFadeMats = GetAllMaterials();
			}
			// With speed 2 and alpha running from 0 to 1, alpha gains 2 × deltaTime per frame, so
			// the fade ends after about 0.5 s.
			while(fadeAction == actionNum)
			{
				yield return 0;
				
				if(fadeAction == actionNum)
				{
					// Alpha interpolation. under the alpha override, goes from 0 to 1
					alphaColor += Time.deltaTime * fBlendSpeed;
					// Loop for the shared materials on the mesh
					for(int i = 0; i < matBlend.Length; i++)
					{
						colorTmp[i].a = alphaColor;
						if(currFadeMats[i] != null)
						{
							currFadeMats[i].SetColor(faderColor,colorTmp[i]);
						}
					}
				
					// When fading in
					if(fBlendSpeed > 0)
					{
						if(alphaColor >= highestAlpha)
						{
							break;
						}
					}
					// When fading out
					else
					{
						// On a fade-out, only one of the end actions runs, checked in order:
						// destroyParent, then bSelfDestruct, then disableMesh.
						if(alphaColor <= lowestAlpha)
						{
							// This destroys the object or the parent object
							if(destroyParent)
							{
								Destroy(transform.parent.gameObject);
							}
							else if(bSelfDestruct)
							{
								Destroy(gameObject);
							}
							// The option of disabling the mesh only
							else if(disableMesh)
							{
								DisableMeshes();
							}
							break;
						}
					}
				}
			}
			
			// Skipped when a newer action interrupted, because StopAll has already restored or
			// cleared the materials.
			if(fadeAction == actionNum)
			{
				// In case we fade in, we need to apply the original material
				if(fBlendSpeed > 0f)
				{
					// A finished fade-in swaps the opaque originals back. A finished fade-out
					// leaves the transparent copies at the lowest alpha.
					SetMaterial(matOriginal);
				}
				currFadeMats = null;
				
				isFading = 0;
			}
		}
		yield return null;
	}

	// Dissolve Transition Animation
	public IEnumerator DissolveCoroutine(float fDissolveSpeed, bool restoreMat)
	{
		int currAction = fadeAction;
		int totalMaterials = matDissolve.Length;
		currDisolveMats = new Material[totalMaterials];
		
		// To have a copy of the original material with those specific settings
		for(int i = 0; i < totalMaterials; i++)
		{
			currDisolveMats[i] = (matDissolve[i] != null) ? (Material)Instantiate(matDissolve[i]) : null;
		}
		
		// Changement of the dissolve state value
		float dissolveState = (fDissolveSpeed > 0) ? minDissolve : maxDissolve;
		for(int i = 0; i < totalMaterials; i++)
		{
			if(currDisolveMats[i] != null)
			{
				currDisolveMats[i].SetFloat(dissolveProperty, dissolveState);
			}
		}
		
		// Applying the new materials to the object
		SetMaterial(currDisolveMats);
		
		// Safeguard in case there's no material to change (blackstar animation override)
		if(currDisolveMats.Length == 0)
		{
			currDisolveMats = GetAllMaterials();
		}
		
		// Changement of the dissolve state value until a certain value
		while(currAction == fadeAction)
		{
			dissolveState += Time.deltaTime * fDissolveSpeed;
			for(int i = 0; i < totalMaterials; i++)
			{
				if(currDisolveMats[i] != null)
				{
					currDisolveMats[i].SetFloat(dissolveProperty, dissolveState);
				}
			}
			
			yield return 0;
			
			if(currAction == fadeAction)
			{
				if(fDissolveSpeed < 0f)
				{
					if(dissolveState <= minDissolve) {
						break;
					}
				}
				else if(dissolveState >= maxDissolve){
					if(destroyParent)
					{
						Destroy(transform.parent.gameObject);
					}
					else if(bSelfDestruct)
					{
						Destroy(gameObject);
					}
					break;
				}
			}
		}
		
		if(currAction == fadeAction)
		{
			// The destroy flag is called at the end of the coroutine since it's like a quit() call
			// Reapplying the material to make the mesh visible
			if(fDissolveSpeed < 0 && restoreMat)
			{
				SetMaterial(matOriginal);
			}
			currDisolveMats = null;
		}
		yield return null;
	}
	
	// Change the main material of the mesh
	public virtual void SetMaterial(Material[] mat)
	{
		foreach(Renderer mesh in meshRenderers)
		{
			// Every renderer receives the same array.
			mesh.materials = mat;
		}
	}
	
	// Gets the desired material
	public virtual Material GetMaterial(int index)
	{
		return GetMaterial(index, GetMaterials());
	}
	
	public virtual Material GetMaterial(int index, Material[] materials)
	{
		if(materials != null && materials.Length > index)
		{
			return materials[index];
		}
		return null;
	}
	
	/// <summary>
	/// Gathers the non-null materials of every renderer into one flat array, growing it by one per
	/// entry.
	/// </summary>
	private Material[] GetAllMaterials()
	{
		Material[] materials = new Material[0];
		foreach(Renderer mesh in meshRenderers)
		{
			for(int ma = 0; ma < mesh.materials.Length; ma++)
			{
				if(mesh.materials[ma] != null)
				{
					System.Array.Resize<Material>(ref materials, materials.Length + 1);
					materials[materials.Length - 1] = mesh.materials[ma];
				}
			}		
		}
		return materials;
	}

	// Returns the full list of materials in the mesh
	public virtual Material[] GetMaterials()
	{
		return GetMaterials(GetRenderer());
	}
	
	/// <summary>
	/// A null renderer gives an empty array, not null, so callers can read Length.
	/// </summary>
	public virtual Material[] GetMaterials(Renderer meshRenderer)
	{
		if(meshRenderer != null)
		{
			return meshRenderer.materials;
		}
		
		return new Material[0];
	}
	
	public void SetRenderer(Renderer meshRenderer)
	{
		meshRenderers = new Renderer[]{meshRenderer};
	}
	
	private Renderer GetRenderer()
	{
		if(meshRenderers != null)
		{
			foreach(Renderer mesh in meshRenderers)
			{
				if(mesh != null)	
				{
					return mesh;
				}
			}
		}
		return null;
	}
	
	// Invisibility for one mesh
	private void DisableMeshes()
	{
		SetRendererState(false);
	}

	private void SetMeshState(Renderer mesh, bool state)
	{
		if(mesh.enabled != state)
		{
			mesh.enabled = state;
		}
	}
	
	// We have many corroutines that can be launched, so we need to stop them all
	private void StopAll()
	{
		// These call back functions simulate an interrupt for corroutines
		fadeAction++;
		currDisolveMats = null;
		if (IsFading())
		{
			// A fade-in that was cut short jumps straight to the originals, while a fade-out that
			// was cut short drops to fully transparent.
			if(isFading > 0)
			{
				SetMaterial(matOriginal);
			}
			else if (currFadeMats != null)
			{
				for(int i = 0; i < currFadeMats.Length; i++)
				{
					if(currFadeMats[i] != null)
					{
						Color tmp = currFadeMats[i].GetColor(faderColor);
						tmp.a = 0;
						currFadeMats[i].SetColor(faderColor, tmp);
					}
				}
			}
			
			isFading = 0;
		}

		if(isRiming)
		{
			foreach(Material curMat in currRimMats)
			{
				// An interrupted rim snaps back to its resting colour.
				curMat.SetColor(rimColor, startRimColor);
			}
			isRiming = false;
			currRimMats = null;
		}
	}
	
	public void OverrideBaseMaterials(Material[] newMaterials)
	{
		if(!init)
		{
			Awake();
		}
		// Only the slots that matOriginal already has are replaced, and any extra new materials
		// are ignored.
		for(int i = 0; i < newMaterials.Length; i++)
		{
			if(matOriginal.Length > i)
			{
				matOriginal[i] = newMaterials[i];
			}
			else
			{
				break;
			}
		}		
		SetMaterial(matOriginal);
	}
}
