/*
 * The camera's vignette effect, switched by enabled. The image is not drawn here.
 */
using UnityEngine;

public class PP_Vignette : MonoBehaviour {
}
