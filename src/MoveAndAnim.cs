/*
 * Drives an Animator from keyboard input and spawns up to five timed effects. Each frame the
 * squared input magnitude goes to the Speed float, and each key in keyConditions sets the bool
 * named at the same index in nameConditions. Root motion is on while a listed clip plays or Return
 * or Space is held. When the clip changes to one of the five configured clips and that slot's
 * cooldown has passed, a coroutine waits the slot's delay and instantiates its prefab at a local
 * offset.
 */
using UnityEngine;
using System.Collections;

public class MoveAndAnim : MonoBehaviour {

    public string[] animationsWithRootMotion;

    public GameObject effectPrefab;
    public float effectWaitTime;
    public string animationUsingEffect;
    public Vector3 effectPosition;

    public GameObject effectPrefab2;
    public float effectWaitTime2;
    public string animationUsingEffect2;
    public Vector3 effectPosition2;

    public GameObject effectPrefab3;
    public float effectWaitTime3;
    public string animationUsingEffect3;
    public Vector3 effectPosition3;

    public GameObject effectPrefab4;
    public float effectWaitTime4;
    public string animationUsingEffect4;
    public Vector3 effectPosition4;

    public GameObject effectPrefab5;
    public float effectWaitTime5;
    public string animationUsingEffect5;
    public Vector3 effectPosition5;

    /// <summary>
    /// Paired by index; keyConditions needs at least as many entries as nameConditions.
    /// </summary>
    public string[] nameConditions;
    public KeyCode[] keyConditions;

    protected Animator animator;
    protected string lastAnim;

    public float effectCooldown = 1;
    /// <summary>
    /// Absolute Time.time before which the slot cannot fire again.
    /// </summary>
    protected float effectTimer = 0;

    public float effectCooldown2 = 1;
    protected float effectTimer2 = 0;

    public float effectCooldown3 = 1;
    protected float effectTimer3 = 0;

    public float effectCooldown4 = 1;
    protected float effectTimer4 = 0;

    public float effectCooldown5 = 1;
    protected float effectTimer5 = 0;



    // Use this for initialization
    void Start () {

        animator = GetComponent<Animator>();

	}
	
	// Update is called once per frame
	void Update () {

        float h = Input.GetAxis("Horizontal");
        float v = Input.GetAxis("Vertical");

        // Squared magnitude, not length: full diagonal input gives 2, a half stick 0.25.
        float moveMag = h * h + v * v;

        animator.SetFloat("Speed", moveMag);

        bool useMagic = Input.GetKey(KeyCode.Return);
        bool useCombo1 = Input.GetKey(KeyCode.Space);

        animator.applyRootMotion = usingAnimationsWithRootMotion() || useMagic || useCombo1;

        for(int i=0;i<nameConditions.Length;i++)
        {
            animator.SetBool(nameConditions[i], Input.GetKey(keyConditions[i]));
        }

        // Fires only on the frame the clip changes to the effect clip, so a looping clip triggers
        // once per entry, and effectTimer then blocks re-entries for effectCooldown seconds.
        if (lastAnim != getCurrAnim() && Time.time > effectTimer && getCurrAnim() == animationUsingEffect)
        {
            effectTimer = effectCooldown + Time.time;
            StartCoroutine(useEffect());
        }

        if (lastAnim != getCurrAnim() && Time.time > effectTimer2 && getCurrAnim() == animationUsingEffect2)
        {
            effectTimer2 = effectCooldown2 + Time.time;
            StartCoroutine(useEffect2());
        }

        if (lastAnim != getCurrAnim() && Time.time > effectTimer3 && getCurrAnim() == animationUsingEffect3)
        {
            effectTimer3 = effectCooldown3 + Time.time;
            StartCoroutine(useEffect3());
        }

        if (lastAnim != getCurrAnim() && Time.time > effectTimer4 && getCurrAnim() == animationUsingEffect4)
        {
            effectTimer4 = effectCooldown4 + Time.time;
            StartCoroutine(useEffect4());
        }

        if (lastAnim != getCurrAnim() && Time.time > effectTimer5 && getCurrAnim() == animationUsingEffect5)
        {
            effectTimer5 = effectCooldown5 + Time.time;
            StartCoroutine(useEffect5());
        }

        // Recorded after all slots, so every check compares against last frame's clip.
        lastAnim = getCurrAnim();

    }

    IEnumerator useEffect()
    {
        yield return new WaitForSeconds(effectWaitTime);
        // The offset is local and rotated by TransformDirection; position and rotation are read
        // after the wait, so the effect appears where the character is then.
        Instantiate(effectPrefab, transform.position + transform.TransformDirection(effectPosition), transform.rotation);
    }

    IEnumerator useEffect2()
    {
        yield return new WaitForSeconds(effectWaitTime2);
        Instantiate(effectPrefab2, transform.position + transform.TransformDirection(effectPosition2), transform.rotation);
    }

    IEnumerator useEffect3()
    {
        yield return new WaitForSeconds(effectWaitTime3);
        Instantiate(effectPrefab3, transform.position + transform.TransformDirection(effectPosition3), transform.rotation);
    }

    IEnumerator useEffect4()
    {
        yield return new WaitForSeconds(effectWaitTime4);
        Instantiate(effectPrefab4, transform.position + transform.TransformDirection(effectPosition4), transform.rotation);
    }

    IEnumerator useEffect5()
    {
        yield return new WaitForSeconds(effectWaitTime5);
        Instantiate(effectPrefab5, transform.position + transform.TransformDirection(effectPosition5), transform.rotation);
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


    /// <summary>
    /// First clip on layer 0, or string.Empty when none plays; during a blend only the first clip
    /// counts.
    /// </summary>
    private string getCurrAnim()
    {
        foreach (AnimatorClipInfo clipInfo in animator.GetCurrentAnimatorClipInfo(0))
        {
            return clipInfo.clip.name;
        }

        return string.Empty;
    }

    /// <summary>
    /// Checks every clip on layer 0, so a clip blending in also counts.
    /// </summary>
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
