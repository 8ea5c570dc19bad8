/*
 * On wake, writes the stored trail colour at index i into the colour property named at index i on
 * this object's material.
 */
using UnityEngine;

public class TrailColorer : MonoBehaviour {

	public string[] colorProperties;
	
	void Awake () {
		Material mat = GetComponent<Renderer>().material;
		for(int i = 0; i < colorProperties.Length; i++)
		{
			mat.SetColor(colorProperties[i], PersistentData.FindPersistenData().GetTrailColor(i));
		}
	}
}
