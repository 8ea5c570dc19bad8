/*
 * Turns a hittable object into a switch. A non-confusing hit from one of the named attack
 * colliders starts OnDeath. OnDeath fires the onDestroyTrigger switches, messages the
 * sendTriggerInfoOnChange objects, and may then destroy this object or only its collider.
 * waitForAllAnims plays the object's own inicio, loop and final clips while it waits for the
 * targets' animations to start and then finish, and isPlayingAnim blocks further hits until it
 * ends. On Start, if the switches already call for destruction, the object sends the info again
 * when asked and goes straight to its looping, destroyed state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActivateSwitchOnHit : SwitchTrigger {

    public Switch[] onDestroyTrigger;

    public GameObject[] sendTriggerInfoOnChange;
    public string onChangeMsg = "CheckSwitchs";


    public bool ignoreSwitchTrigger = false;
    public bool destroyOnTrigger = true;
    public bool keepActiveOnTrigger = false;
    public bool sendTriggerInfoOnStartIfSwitch = false;

    public bool waits4Anim2Start = true;
    public bool targetUsesAnimPlayer = false;


    public GameObject onHitEffect;
    public bool destroyIfAnyActive;
    public bool destroyIfAllActive;
    public bool waitOnHit;


    public bool destroyOnlyCollider = false;
    public bool addToEnemyList = false;

    /// <summary>
    /// True from the hit until waitForAllAnims ends; ApplyDamage ignores hits while it is set.
    /// </summary>
    protected bool isPlayingAnim = false;

    private Animation selfAnim = null;


    void Start()
    {
        base.Start();
        selfAnim = GetComponent<Animation>();
        if (WantsToBeDestroyed())
        {
            if (sendTriggerInfoOnStartIfSwitch)
                SendTriggerInfo();
            KeepActive();
        }
        else if (addToEnemyList)
        {
            AddItemToEnemiesList();
        }
    }

    public void AddItemToEnemiesList()
    {
        LevelEnemies.GetLevelEnemies().AddItem(gameObject);
    }

    public IEnumerator OnDeath()
    {
        isPlayingAnim = true;

        if (waitOnHit)
            yield return new WaitForSeconds(.5f);

        if (!ignoreSwitchTrigger)
        {
            foreach (Switch theSwitch in onDestroyTrigger)
            {
                OnTriggerSwitch(theSwitch);
            }
        }

        SendTriggerInfo();

        CheckSwitchs();

        StartCoroutine(waitForAllAnims());

        yield return null;
    }


    void SendTriggerInfo ()
    {
        foreach (GameObject destroyable in sendTriggerInfoOnChange)
            destroyable.SendMessage(onChangeMsg, SendMessageOptions.DontRequireReceiver);
    }

    IEnumerator waitForAllAnims ()
    {
        if (selfAnim != null)
        {
            bool allAnimsDone = false;
            selfAnim.Play("inicio");
            // The first wait loops until every target exists and is playing, on AnimationPlayer or
            // Animation as targetUsesAnimPlayer picks; a missing or idle target keeps it waiting,
            // and with waits4Anim2Start false it runs for only one frame.
            do {
                yield return 0;

                allAnimsDone = true;
                foreach (GameObject destroyable in sendTriggerInfoOnChange)
                {
                    if (destroyable == null || (targetUsesAnimPlayer ? (destroyable.GetComponent<AnimationPlayer>() == null || !destroyable.GetComponent<AnimationPlayer>().IsPlaying) :
                        (destroyable.GetComponent<Animation>() == null || !destroyable.GetComponent<Animation>().isPlaying)))
                    {
                        allAnimsDone = false;
                        break;
                    }
                }
            } while (!allAnimsDone && waits4Anim2Start);

            if (keepActiveOnTrigger)
            {
                KeepActive();
            }
            else
            {
                selfAnim["loop"].wrapMode = WrapMode.Loop;
                selfAnim.Play("loop");
                // The second wait loops until no live target is still playing or paused; destroyed
                // targets count as done, but a target lacking the component keeps it waiting.
                do
                {
                    yield return 0;

                    allAnimsDone = true;
                    foreach (GameObject destroyable in sendTriggerInfoOnChange)
                    {
                        if (destroyable != null && (targetUsesAnimPlayer ? (destroyable.GetComponent<AnimationPlayer>() == null || destroyable.GetComponent<AnimationPlayer>().IsPlayingOrPaused) :
                        (destroyable.GetComponent<Animation>() == null || destroyable.GetComponent<Animation>().isPlaying)))
                        {
                            allAnimsDone = false;
                            break;
                        }
                    }
                } while (!allAnimsDone && waits4Anim2Start);

                // The final clip plays only when the object stays alive, which needs
                // destroyOnTrigger off and the switches not calling for destruction.
                if (!destroyOnTrigger && !WantsToBeDestroyed())
                {
                    selfAnim.Play("final", PlayMode.StopSameLayer);
                    while (selfAnim.isPlaying)
                        yield return 0;
                }
            }
        }

        isPlayingAnim = false;
    }

    void ApplyDamage(DamageInfo dmgInfo)
    {
        if (!isPlayingAnim && (dmgInfo.cubeHit.name == "AttackCone" || dmgInfo.cubeHit.name == "Box001" || dmgInfo.cubeHit.name == "Box002" || dmgInfo.cubeHit.name == "AttakCollider-Anim"))
        {
            if (!dmgInfo.confuses)
            {
                if (onHitEffect != null)
                {
                    Instantiate(onHitEffect, transform.position, transform.rotation);

                }

                StartCoroutine(OnDeath());
            }
        }
    }

    /// <summary>
    /// Starts the loop clip before DestroyThis, so with destroyOnlyCollider the object keeps
    /// looping but can no longer be hit; this needs an Animation with a loop state on this object.
    /// </summary>
    public void KeepActive()
    {
        selfAnim["loop"].wrapMode = WrapMode.Loop;
        selfAnim.Play("loop");
        DestroyThis();
    }

    void CheckSwitchs()
    {
        if (destroyOnTrigger || WantsToBeDestroyed())
        {
            DestroyThis();
        }
    }

    /// <summary>
    /// With destroyIfAnyActive, any switch past its triggerValue returns true; with
    /// destroyIfAllActive, any switch not past it returns false, and otherwise the result is true;
    /// with neither set, the result is false. If both are set, the first switch decides, and an
    /// empty onDestroyTrigger returns destroyIfAllActive.
    /// </summary>
    bool WantsToBeDestroyed()
    {
        foreach (Switch theSwitch in onDestroyTrigger)
        {
            if (pData.Switchs.GreaterThan(theSwitch.switchCode, theSwitch.triggerValue))
            {
                if (destroyIfAnyActive) return true;
            }
            else
            {
                if (destroyIfAllActive) return false;
            }
        }


        return destroyIfAllActive;
    }

    void DestroyThis()
    {
        if (destroyOnlyCollider)
            Destroy(gameObject.GetComponent<Collider>());
        else
            Destroy(gameObject);
    }
}
