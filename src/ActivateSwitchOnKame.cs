/*
 * A toggle switch driven by an Animator bool. A hit whose collider, or any ancestor of it, is
 * tagged missile starts OnDeath when kameAvailable is set. OnDeath fires the switches, the
 * SwitchState triggers, the message targets and the magic platforms, then flips the on state. It
 * waits for the Animator to reach the new state and play it through, then waits until every
 * platform is inactive. With deactivateInTime above zero, it toggles once more after that delay.
 * Start sets the initial state from the switch data and registers the parent with LevelEnemies,
 * which is also where DestroyThis removes it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActivateSwitchOnKame : SwitchTrigger {

    public Switch[] onDestroyTrigger;

    public MagicPlatform[] activablePlatforms;
    public SwitchState switchRef;

    public GameObject[] sendTriggerInfoOnChange;
    public string checkMsg = "CheckSwitchs";
    public bool destroyOnTrigger = true;

    public GameObject onHitEffect;
    public GameObject invalidHitEffect;
    public bool destroyIfAnyActive;
    public bool destroyIfAllActive;

    public bool destroyOnlyCollider = false;
    public bool deactivateWithMessageOnly = false;
    public float deactivateInTime = 0;
    public bool addItemToEnemiesList = true;

    protected bool isPlayingAnim = false;

    public Animator animator;

    /// <summary>
    /// The object handed to LevelEnemies for registration and removal; Start defaults it to this
    /// GameObject.
    /// </summary>
    public GameObject parent;

    private bool activated = false;

    private LevelEnemies lvlEnemies;

    /// <summary>
    /// Set only by CheckIfKameIsAvailable; ApplyDamage treats every hit as invalid while this is
    /// false.
    /// </summary>
    private bool kameAvailable = false;

    void Start()
    {
        base.Start();
        lvlEnemies = LevelEnemies.GetLevelEnemies();

        if (parent == null)
            parent = gameObject;

        if (addItemToEnemiesList)
        {
            AddItemToEnemiesList();
        }

        // activate starts from switchRef.AllActive() when a SwitchState is set and turns false if
        // any listed switch is inactive, so the switch begins on only when everything is already
        // on; destroyIfAnyActive removes the object as soon as one listed switch is on.
        bool activate = true;

        if (switchRef != null)
            activate = switchRef.AllActive();

        foreach (Switch theSwitch in onDestroyTrigger)
        {
            if (pData.Switchs.IsActive(theSwitch.switchCode))
            {
                if (destroyIfAnyActive) DestroyThis();
            }
            else
            {
                activate = false;
            }
        }

        if (activate && destroyIfAllActive)
            DestroyThis();

        SetActiveState(activate);
    }

    public IEnumerator OnDeath()
    {
        isPlayingAnim = true;

        TriggerIt();

        // Animator state names carry the base layer prefix, for example Base Layer.on after
        // switching on; the check repeats every frame until the transition lands.
        while (!isInState("Base Layer." + (activated ? "on" : "off")))
            yield return 0;

        // Waits one full length of the new state's clip before checking the platforms.
        yield return new WaitForSeconds(GetStateDuration());

        while (arePlatformsActive())
            yield return 0;

        // For example, with deactivateInTime 3, three seconds after the platforms go idle the
        // switch triggers again, flipping back and firing the same switches and platforms a second
        // time.
        if (deactivateInTime > 0)
        {
            yield return new WaitForSeconds(deactivateInTime);
            TriggerIt ();

            while (!isInState("Base Layer." + (activated ? "on" : "off")))
                yield return 0;

            yield return new WaitForSeconds(GetStateDuration());
        }

        isPlayingAnim = false;
    }

    void TriggerIt()
    {
        foreach (Switch theSwitch in onDestroyTrigger)
        {
            OnTriggerSwitch(theSwitch);
        }

        if (switchRef != null)
            switchRef.ActivateTriggers();

        foreach (GameObject destroyable in sendTriggerInfoOnChange)
            destroyable.SendMessage(checkMsg, SendMessageOptions.DontRequireReceiver);


        foreach (MagicPlatform plat in activablePlatforms)
            plat.Activate();

        CheckSwitchs();

        // Flips activated last, so switches, messages and platforms fire before the Animator's on
        // bool changes.
        SetActiveState(!activated);
    }

    IEnumerator waitForAllAnims()
    {
        bool allAnimsStarted = false;
        do
        {
            yield return 0;
            allAnimsStarted = true;
            foreach (GameObject destroyable in sendTriggerInfoOnChange)
            {
                if (destroyable.GetComponent<Animation>() == null || !destroyable.GetComponent<Animation>().isPlaying)
                {
                    allAnimsStarted = false;
                    break;
                }
            }
        } while (!allAnimsStarted);

        do
        {
            yield return 0;
            bool allAnimsFinished = true;

            foreach (GameObject destroyable in sendTriggerInfoOnChange)
            {
                if (destroyable != null && destroyable.GetComponent<Animation>().isPlaying)
                {
                    allAnimsFinished = false;
                    break;
                }
            }

            if(allAnimsFinished)
            {
                isPlayingAnim = false;
            }

        } while (isPlayingAnim);
    }

    void ApplyDamage(DamageInfo dmgInfo)
    {
        // A valid hit needs no running sequence, a missile in the hit collider's hierarchy,
        // kameAvailable, and, when deactivateWithMessageOnly is set, the switch to be off; any
        // other hit spawns invalidHitEffect at the collider centre instead.
        if (!isPlayingAnim && (!deactivateWithMessageOnly || !activated) && IsKame (dmgInfo.cubeHit.transform) && kameAvailable)
        {
            if (onHitEffect != null)
            {
                Instantiate(onHitEffect, GetComponent<Collider>().bounds.center, transform.rotation);
            }
            StartCoroutine(OnDeath());
        }
        else
        {
            if (invalidHitEffect != null)
            {
                Instantiate(invalidHitEffect, GetComponent<Collider>().bounds.center, transform.rotation);
            }
        }
    }

    void CheckSwitchs()
    {
        if (destroyOnTrigger)
            DestroyThis();

        // With no listed switches, allActive stays true, so destroyIfAllActive alone removes the
        // object on every trigger.
        bool allActive = true;

        foreach (Switch theSwitch in onDestroyTrigger)
        {
            if (pData.Switchs.IsActive(theSwitch.switchCode))
            {
                if (destroyIfAnyActive)
                    DestroyThis();
            }
            else
            {
                allActive = false;
            }
        }

        if (allActive && destroyIfAllActive)
            DestroyThis();
    }

    void DestroyThis()
    {
        // Without destroyOnlyCollider, the object is not destroyed here but passed to
        // LevelEnemies.RemoveItem.
        if (destroyOnlyCollider)
            Destroy(gameObject.GetComponent<Collider>());
        else
            lvlEnemies.RemoveItem(parent);
    }

    // Animator functions

    void SetActiveState (bool newState)
    {
        activated = newState;
        animator.SetBool("on", newState);
    }

    public bool isInState(string stateName)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
    }

    public float GetStateDuration()
    {
        return animator.GetCurrentAnimatorStateInfo(0).length;
    }

    /// <summary>
    /// Walks up the parent chain; for example, a child collider under a missile-tagged root returns
    /// true after one step, and reaching the root with no match returns false.
    /// </summary>
    bool IsKame (Transform kameGob) {
        if (kameGob.CompareTag("missile")) {
            return true;
        } else if (kameGob.parent != null) {
            return IsKame(kameGob.parent);
        } else {
            return false;
        }
    }

    bool arePlatformsActive () {
        foreach (MagicPlatform plat in activablePlatforms)
            if (plat.isActive)
                return true;

        return false;
    }

    public bool CheckIfKameIsAvailable()
    {
        PersistentData pData = PersistentData.FindPersistenData();

        // Available when the KAME_SWITCHER switch is active, when Slot is -1, or in the expansion.
        kameAvailable = pData.Switchs.IsActive(E_PSwitchs.KAME_SWITCHER) || pData.Slot == -1 || pData.IsDlc;

        return kameAvailable;
    }

    public void AddItemToEnemiesList()
    {
        if (CheckIfKameIsAvailable())
        {
            lvlEnemies.AddItem(parent);
        }
    }

    public void RemoveItemFromEnemiesList()
    {
        lvlEnemies.RemoveItemFromList(parent);
    }
}
