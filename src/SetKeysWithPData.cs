/*
 * When enabled, calls SetKeysWithPData on the UIIntergate instance.
 */
using UnityEngine;

public class SetKeysWithPData : MonoBehaviour {

	void OnEnable ()
	{
		UIIntergate.GetIntergate().SetKeysWithPData();
	}
}
