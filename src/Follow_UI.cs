/*
 * Draws two fixed text labels on every immediate-mode GUI pass.
 */
using UnityEngine;

public class Follow_UI : MonoBehaviour {

	void OnGUI()
	{
		GUILayout.Label("Bear revenge!!");
		GUILayout.Label("Basic follow script, with randomized animator.speed to unsync followers");
	}
}
