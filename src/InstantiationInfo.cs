/*
 * Holds the same four fields as InstantiableGameObject in another order, naming the object
 * toInstantiate.
 */
using System;
using UnityEngine;

[Serializable]
public struct InstantiationInfo
{
	public GameObject toInstantiate;
	public Vector3 position;
	public Quaternion rotation;
	public Transform parent;
}
