/*
 * Copies the target's world position onto this object every frame, leaving rotation alone.
 */
using UnityEngine;

public class FollowModel : MonoBehaviour {

    public Transform target;

    // Update is called once per frame
    void Update()
    {

        transform.position = target.transform.position;

    }
}
