/*
 * Keeps one live copy of toCreate, checking every frame from a coroutine and instantiating a new
 * copy when the last one is gone.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Instantiate a gameobject and refresh the reference for instantiate other if its destroyed
/// </summary>
public class InfiniteCreation : MonoBehaviour
{
	/// <summary>
	/// Object to be instantiated
	/// </summary>
	public GameObject toCreate;
	
	/// <summary>
	/// Instance of object, null if it was destroyed
	/// </summary>
	protected GameObject instance;

	// Use this for initialization
	void Start ()
	{
		StartCoroutine(instantiateForever());
	}
	
	IEnumerator instantiateForever()
	{
		while(true)
		{
			// Under Unity's equality, a destroyed object compares equal to null, so it is replaced
			// on the next check.
			if(instance == null)
			{
				instance = (GameObject)GameObject.Instantiate(toCreate);
			}
			yield return 0;
		}
	}
}
