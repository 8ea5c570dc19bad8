/*
 * The camera's screen wiggle effect, switched by enabled, with its strength in amplitude. The
 * image is not drawn here.
 */
using UnityEngine;

public class PP_Wiggle : MonoBehaviour {

	public float amplitude;
}
