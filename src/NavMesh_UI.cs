/*
 * Draws two fixed help labels describing click-to-move NavMesh control.
 */
using UnityEngine;

public class NavMesh_UI : MonoBehaviour
{
	void OnGUI()
	{
		GUILayout.Label("Basic Animator Controller, with NavMesh");
		GUILayout.Label("Press Left mouse button to select a destination");
	}
}
