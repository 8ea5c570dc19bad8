/*
 * Bundles a GameObject with its parent, position and rotation, so one serializable value describes
 * a spawn.
 */
using System;
using UnityEngine;

[System.Serializable]
public struct InstantiableGameObject
{
	public GameObject gameObject;
	public Transform parent;
	public Vector3 position;
	public Quaternion rotation;
}
