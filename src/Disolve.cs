/*
 * Cross-dissolves two renderers, libro and libroBack, by animating each material's _Amount between
 * 0 and maxValue in DisolveCoro. ApareceLibro runs it from maxValue down to 0 on libro while
 * libroBack rises the other way; DesapareceLibro runs it upward, hides libro, and after returnWait
 * brings libroBack back from maxValue to 0. HideBoth sets hidden, which blocks DesapareceLibro and
 * Restaurar until ShowOne clears it. An assigned trail emits while the book appears and stops
 * halfway through a disappearance.
 */
using UnityEngine;
using System.Collections;

public class Disolve : MonoBehaviour 
{
	public	GameObject	libro;
	public	GameObject	libroBack;
	public 	MaterialFader faderLibro;
	public	ParticleSystem particles;
	public	float		disolveTime = 0.1f;
	public	float		disolveReturn = 1.25f;
	public	float		returnWait = 1f;
	public	GameObject	trail;
	
	protected float	maxValue = 0.8f;
	
	protected	Material 	mat;
	protected	Material 	matBack;
	
	protected	float		disolveState;
	
	private		bool 		hidden = false;
	
	void Awake()
	{
		mat = libro.GetComponent<Renderer>().material;
		matBack = libroBack.GetComponent<Renderer>().material;
		particles.Stop();
		
		if (trail != null)
		{
			trail.SendMessage("SetEmit", false);
		}
	}
	
	public	void ApareceLibro()
	{
		StopAllCoroutines();
		libro.SetActive(true);
		if (trail != null)
		{
			trail.SendMessage("SetEmit", true);
		}
		StartCoroutine("DisolveCoro", maxValue);
	}
	
	IEnumerator EmitParticles()
	{
		particles.Play();
		yield return	new WaitForSeconds(particles.duration * 0.75f);
		particles.Stop();
	}
	
	public	void StopParticles()
	{
		StopAllCoroutines();
		particles.Stop();
	}
	
	public	void DesapareceLibro()
	{
		if (hidden)
			return;
		
		// Does nothing while libroBack's amount is 0.
		if (matBack.GetFloat("_Amount") != 0)
		{
			StopAllCoroutines();
			
			if (faderLibro != null)
			{
				faderLibro.SetLastDir(1);
			}
			
			libroBack.SetActive(true);
			StartCoroutine("DisolveCoro", 0f);
			StartCoroutine("HalfWay");
		}
	}
	
	public	void	Restaurar()
	{
		if (hidden)
			return;
		
		disolveState = 0;
		mat.SetFloat("_Amount", maxValue);
		matBack.SetFloat("_Amount", 0);
		libro.SetActive(false);
		libroBack.SetActive(true);
	}
	
	public	void	HideBoth()
	{
		hidden = true;
		libroBack.SetActive(false);
		libro.SetActive(false);
	}
	
	public	void	ShowOne()
	{
		hidden = false;
		Restaurar();
	}
	
	IEnumerator		HalfWay()
	{
		yield return	new WaitForSeconds(disolveTime / 2f);
		
		if (trail != null)
		{
			trail.SendMessage("SetEmit", false);
		}
	}
	
	IEnumerator DisolveCoro(float start)
	{
		// Lerp reaches end exactly at lerp 1, so the exact comparison ends the loop. With
		// disolveTime 0.1 and maxValue 0.8, starting at 0 gives 0.4 after 0.05 seconds.
		float end = start == maxValue? 0f : maxValue;
		disolveState = start;
		mat.SetFloat("_Amount", start);
		matBack.SetFloat("_Amount", end);
		
		float startTime = Time.time;
		
		while(disolveState != end)
		{
			float lerp = (Time.time - startTime) / disolveTime;
			
			if (lerp > 1f)
				lerp = 1f;
			
			disolveState = Mathf.Lerp( start, end, lerp );
			mat.SetFloat("_Amount", disolveState );
			
			if (start == maxValue)
			{
				matBack.SetFloat("_Amount", maxValue - disolveState);
			}
			
			yield return 0;
		}
		
		// Only the upward run hides libro and then restores libroBack over disolveReturn seconds.
		if (end == maxValue)
		{
			libro.SetActive(false);
			
			yield return	new WaitForSeconds(returnWait);
			
			float altState = start = maxValue;
			end = 0;
			
			startTime = Time.time;
			
			while(altState != end)
			{
				float lerp = (Time.time - startTime) / disolveReturn;

				if (lerp > 1f)
					lerp = 1f;

				altState = Mathf.Lerp( start, end, lerp );
				matBack.SetFloat("_Amount", altState );
				
				yield return 0;
			}
		}
		else if (end == 0)
		{
			libroBack.SetActive(false);
		}
	}
}
