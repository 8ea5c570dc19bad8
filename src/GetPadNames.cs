/*
 * Logs each connected gamepad's index and name once at start, for debugging input.
 */
using UnityEngine;

public class GetPadNames : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		
		string[] names = Input.GetJoystickNames();
 
        for (int x = 0; x < names.Length; x++)
        {
            Debug.Log("Pad "+x+" Name = "+names[x]);
        }		
	}
}
