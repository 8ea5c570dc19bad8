/*
 * Every frame, puts the main camera on the line from rotateAroundObject through playerPos,
 * distanceToObject away from the object, at the player's height plus altura. The camera is aimed
 * at the object raised by altura, and an error is logged each frame.
 */
using UnityEngine;

public class RotateAroundCamera : MonoBehaviour {
    public Transform rotateAroundObject;
	public float distanceToObject = 15.0f;
	public float altura = 3.5f;
	public Transform playerPos;
    
    Camera cam;

	void Start ()
	{
		cam = Camera.main;
	}

	void Update () {
		Debug.LogError ("El script RotateAroundCamera esta siendo usado por el game object " + gameObject + ", pero no esta preparado para el cambio entre ergo y la portadora, arreglalo!!!");
        Vector3 FinalPosition = (playerPos.position - rotateAroundObject.position).normalized * distanceToObject + rotateAroundObject.position;
		FinalPosition.y = playerPos.position.y + altura;
		cam.transform.position = FinalPosition;
		cam.transform.LookAt(rotateAroundObject.position + new Vector3(0, altura, 0));
	}
}
