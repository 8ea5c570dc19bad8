/*
 * Combines objects for static batching in Awake: the listed ones if any, otherwise everything
 * under staticBatchRoot.
 */
using UnityEngine;

public class StaticBatching : MonoBehaviour
{
	public GameObject staticBatchRoot;
	public GameObject[] toCombine;
	
	// Use this for initialization
	void Awake ()
	{
		if( toCombine.Length > 0 )
			StaticBatchingUtility.Combine( toCombine, staticBatchRoot );
		else
			StaticBatchingUtility.Combine( staticBatchRoot );
	}
}
