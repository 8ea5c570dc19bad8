/*
 * The camera's edge-detection effect, switched by enabled. The image is not drawn here.
 */
using UnityEngine;

public class PP_SobelEdge : MonoBehaviour {
}
