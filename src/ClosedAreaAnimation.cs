/*
 * Spins this object every frame at fAngularSpeed, around the left axis or the up axis depending on
 * bRotLeft.
 */
using UnityEngine;


public class ClosedAreaAnimation : MonoBehaviour
{
    public float fAngularSpeed = 0.8f;
    public bool bRotLeft = true;


    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // The angle is scaled by deltaTime, so the spin speed does not depend on frame rate.
        if (bRotLeft)
            transform.RotateAround(Vector3.left, fAngularSpeed * Time.deltaTime);
        else
            transform.RotateAround(Vector3.up, fAngularSpeed * Time.deltaTime); 
    }
}
