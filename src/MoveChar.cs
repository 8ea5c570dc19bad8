/*
 * Moves the character in camera-relative directions from input unless root motion is in charge.
 * Root motion is on while a listed clip plays or the Magic or Combo animator bools are set, and
 * the transform is then left alone.
 */
using UnityEngine;

public class MoveChar : MonoBehaviour {

    public string[] animationsWithRootMotion;

    public float moveSpeed = 0.5f;
    public float rotationSpeed = 5;



    protected Camera cam;
    protected Animator animator;
    protected string lastAnim;

	// Use this for initialization
	void Start () {

        animator = GetComponent<Animator>();
        cam = Camera.main;
	}
	
	// Update is called once per frame
	void Update () {

        float h = Input.GetAxis("Horizontal");
        float v = Input.GetAxis("Vertical");

        float moveMag = h * h + v * v;

        bool useMagic = animator.GetBool("Magic");
        bool useCombo1 = animator.GetBool("Combo");

        animator.applyRootMotion = usingAnimationsWithRootMotion() || useMagic || useCombo1;

        if (moveMag > 0.01f && !useMagic && !useCombo1 && !usingAnimationsWithRootMotion())
        {
            // Camera TransformDirection includes the camera's pitch, so the move can have a
            // vertical part.
            Vector3 move = cam.transform.TransformDirection(new Vector3(h, 0, v));
            // A lerp with factor moveSpeed moves moveSpeed times the input vector per frame, not
            // per second; 0.5 with full forward input moves 0.5 units a frame.
            transform.position = Vector3.Lerp(transform.position, transform.position + move, moveSpeed);
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(move), Time.deltaTime * rotationSpeed);

        }

	}

    public bool usingAnimationsWithRootMotion()
    {
        foreach (string anim in animationsWithRootMotion)
        {
            if (usingClip(anim))
            {
                return true;
            }
        }

        return false;
    }

    private string getCurrAnim()
    {
        foreach (AnimatorClipInfo clipInfo in animator.GetCurrentAnimatorClipInfo(0))
        {
            return clipInfo.clip.name;
        }

        return string.Empty;
    }

    private bool usingClip(string clipName)
    {
        foreach (AnimatorClipInfo clipInfo in animator.GetCurrentAnimatorClipInfo(0))
        {
            if (clipInfo.clip.name == clipName)
            {
                return true;
            }
        }

        return false;
    }

}
