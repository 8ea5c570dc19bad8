/*
 * A component that holds one editable string, keyName, and has no behaviour of its own.
 */
using UnityEngine;

public class KeyName : MonoBehaviour {

	public string keyName;
}
