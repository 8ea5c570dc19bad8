/*
 * Handles a collectible on the level: it grants an inventory item, raises a persistent switch and
 * unlocks "memory" switches in a set order. It then shows pickup or narration text, updates item
 * and memory achievements, and may trigger a one-time tutorial or a cutscene. Awake caches the
 * shared PersistentData, LevelEnemies and TextManager, and removes the pickup if the save data
 * shows it was already collected. ForceEnter runs the whole pickup sequence, and OnTriggerEnter
 * calls it when the player touches the trigger. DeleteThis removes the object after deleteIn
 * seconds once any narration has stopped using it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class DropPickup : MonoBehaviour
{
    public AudioClip    pickUpSound;

    /// <summary>
    /// When true, ActivateMemoriesInOrder raises this pickup's own switch first, then subtracts one
    /// from the active count so that the new switch is not counted twice.
    /// </summary>
    public bool inOrderIncludesSelf;
    public bool activateAllInOrder;
    /// <summary>
    /// Indexed by how many inOrderObjects switches are already active, so the entries must be
    /// listed in the order the memories are meant to unlock.
    /// </summary>
    public E_PSwitchs[] inOrderMemories;
    public E_PSwitchs[] inOrderObjects;

    public Animation    anim;

    /// <summary>
    /// Set in Awake from the gear type. It selects tutorial id 2 instead of 1 and changes which
    /// FIRSTITEM values TutorialDone accepts.
    /// </summary>
    private bool                consumableTutorial = false;
    public GameObject           tutorial;

    public GameObject           msgTarget;
    public GameObject           turnOffOnPickup;

    public InteractArea         narration;
    /// <summary>
    /// Parallel arrays read at the same index in ForceEnter, so the titles and audios need at least
    /// as many entries as the texts.
    /// </summary>
    public string[]             narrationTitles, narrationTexts, narrationAudios;

    /// <summary>
    /// A negative code means the pickup grants no inventory item. It only moves switches and shows
    /// text.
    /// </summary>
    public int      itemCode = -1;
    public E_PSwitchs itemSwitch = E_PSwitchs.PS_NULL;
    public int      switchValue = 1;
    public float    deleteIn = 3.0f;
    public string   narrationName = string.Empty;
    public E_PSwitchs specialTutorialSwitch = E_PSwitchs.PS_NULL;
    public string   onPickMsg = string.Empty;

    private PersistentData pData;
    private LevelEnemies   lvlEnemies;
    private ParticleSystem particles;
    private TextManager    txtMgr;
    
    void Awake()
    {
        pData = PersistentData.FindPersistenData();
        lvlEnemies = LevelEnemies.GetLevelEnemies();
		txtMgr = TextManager.FindTextManager();
        particles = GetComponent<ParticleSystem>();
        // Destroys the pickup on load when the stored switch passes the GreaterThan check against
        // switchValue, so collected items do not respawn.
        if(pData.Switchs.GreaterThan(itemSwitch, switchValue))
            Destroy(gameObject);

        // The gear lookup happens only for a real item code, because -1 has no gear entry.
        if (itemCode >= 0)
            consumableTutorial = pData.getGear(itemCode).gearType == GearType.Consumable;
    }

    public void setDrop(int newItemCode)
    {itemCode = newItemCode;}

    void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player"))
            ForceEnter();
    }

    public void ForceEnter()
    {
        // The collider is disabled first, so further trigger contacts cannot run the pickup
        // sequence again.
        if (GetComponent<Collider>() != null)
            GetComponent<Collider>().enabled = false;

        // Memories are activated before the narration index is computed, so the count below
        // already includes this pickup.
        ActivateMemoriesInOrder();
        pData.Switchs.IncreaseUpTo(itemSwitch, switchValue);

        bool pickedUp = true;
        // pickedUp stays true for code-less pickups. Otherwise it carries the result of
        // AddToInventory to the text manager.
        if (itemCode >= 0)
            pickedUp = pData.AddToInventory(itemCode);

        if (narrationTexts.Length > 0)
        {
            // For example, if two inOrderObjects switches are active, currMemories is 1 and the
            // second title, text and audio are shown.
            int currMemories = CountActiveMemories() - 1;
            txtMgr.ShowNarration(narrationTitles[currMemories], narrationTexts[currMemories], narrationAudios[currMemories]);
            txtMgr.StartCoroutine(txtMgr.PickupNarrationItem(itemCode, gameObject, true, deleteIn, pickedUp));
            // Adds up the active switches in five inclusive messenger ranges and reports the total
            // against a target of 25.
            int achievement = SwitchRangeCount(E_PSwitchs.MESSENGER_MALEKITH1, E_PSwitchs.MESSENGER_MALEKITH5) +
                              SwitchRangeCount(E_PSwitchs.MESSENGER_NAMELESS1, E_PSwitchs.MESSENGER_NAMELESS5) +
                              SwitchRangeCount(E_PSwitchs.MESSENGER_NASCAL1, E_PSwitchs.MESSENGER_NASCAL5) +
                              SwitchRangeCount(E_PSwitchs.MESSENGER_ERIOL1, E_PSwitchs.MESSENGER_ERIOL5) +
                              SwitchRangeCount(E_PSwitchs.MESSENGER_JONATHAN1, E_PSwitchs.MESSENGER_JONATHAN5);
            pData.Switchs.SetAchievement(Achievements.ALL_MEMORIES, SwitchTriggerType.IncreaseUpTo, achievement, 25);
        }
        else if (txtMgr != null && txtMgr.enabled)
            txtMgr.PickupItem(itemCode, gameObject, true, deleteIn, pickedUp);

        if(narration != null)
            narration.ActivateCutscene();

        if (pData.isDlc)
        {
            const int maxTotalDlcPickups = 87;
            // The ranges are inclusive and walked by integer value. ITEM086 is left out of this
            // sum and is counted with ITEM060 and ITEM083 below.
            int allPickups = SwitchRangeCount(E_PSwitchs.ITEM000, E_PSwitchs.ITEM024) +
                             SwitchRangeCount(E_PSwitchs.ITEM025, E_PSwitchs.ITEM034) +
                             SwitchRangeCount(E_PSwitchs.ITEM035, E_PSwitchs.ITEM054) +
                             SwitchRangeCount(E_PSwitchs.ITEM055, E_PSwitchs.ITEM074) +
                             SwitchRangeCount(E_PSwitchs.ITEM075, E_PSwitchs.ITEM085) +
                             SwitchRangeCount(E_PSwitchs.ITEM087, E_PSwitchs.ITEM087);
            pData.Switchs.SetAchievement(Achievements.DLC_ALLITEMS, SwitchTriggerType.IncreaseUpTo, allPickups, maxTotalDlcPickups);

            // The variable is reused here to hold the raw values of three switches, which are
            // reported against a target of 3.
            allPickups = pData.Switchs.GetValue(E_PSwitchs.ITEM086) + pData.Switchs.GetValue(E_PSwitchs.ITEM060) + pData.Switchs.GetValue(E_PSwitchs.ITEM083);
            pData.Switchs.SetAchievement(Achievements.DLC_VELEZTIERS, SwitchTriggerType.IncreaseUpTo, allPickups, 3);
        }
        else
        {
            const int maxTotalPickups = 128;
            int allPickups = SwitchRangeCount(E_PSwitchs.ITEM000, E_PSwitchs.ITEM024) +
                             SwitchRangeCount(E_PSwitchs.ITEM025, E_PSwitchs.ITEM034) +
                             SwitchRangeCount(E_PSwitchs.ITEM035, E_PSwitchs.ITEM054) +
                             SwitchRangeCount(E_PSwitchs.ITEM055, E_PSwitchs.ITEM074) +
                             SwitchRangeCount(E_PSwitchs.ITEM075, E_PSwitchs.ITEM106) +
                             SwitchRangeCount(E_PSwitchs.ITEM107, E_PSwitchs.ITEM108) +
                             SwitchRangeCount(E_PSwitchs.ITEM109, E_PSwitchs.ITEM109) +
                             SwitchRangeCount(E_PSwitchs.ITEM110, E_PSwitchs.ITEM127);
            pData.Switchs.SetAchievement(Achievements.ALL_ITEMS_FOUND, SwitchTriggerType.IncreaseUpTo, allPickups, maxTotalPickups);
        }

        if(particles != null)
            particles.enableEmission = false;

        if(anim != null)
            anim.Play();

        // Without a LevelEnemies instance, no sound, tutorial, message or DeleteThis runs, so the
        // object is not removed by this method.
        if (lvlEnemies != null)
        {
            if (pickUpSound != null)
                lvlEnemies.PlaySound(pickUpSound);

            if (tutorial != null && ! TutorialDone())
            {
                // The tutorial id is 4 when a special switch is set, 2 for consumables and 1
                // otherwise. The special switch is passed along in every case.
                lvlEnemies.SetTutorial(specialTutorialSwitch != E_PSwitchs.PS_NULL? 4 : consumableTutorial? 2 : 1, specialTutorialSwitch);
                Instantiate(tutorial);
            }
            if (msgTarget != null && !string.IsNullOrEmpty(onPickMsg))
            {
                // The target is activated before it receives the message named by onPickMsg.
                msgTarget.SetActive(true);
                msgTarget.SendMessage(onPickMsg);
            }

            if (turnOffOnPickup != null)
                turnOffOnPickup.SetActive(false);

            StartCoroutine(DeleteThis());
        }
    }

    private bool TutorialDone()
    {
        // New Game Plus treats every tutorial as already seen.
        if(pData.IsNewGamePlus)
            return true;

        if(specialTutorialSwitch != E_PSwitchs.PS_NULL)
            return pData.Switchs.GreaterThan(specialTutorialSwitch, 1);

        // FIRSTITEM tracks the two first-item tutorials together. The consumable tutorial counts
        // as done at value 2 or 3, and the normal one at value 1 or 3.
        return (consumableTutorial)? (pData.Switchs.EqualValue(E_PSwitchs.FIRSTITEM, 2) || pData.Switchs.EqualValue(E_PSwitchs.FIRSTITEM, 3)) :
                       (pData.Switchs.EqualValue(E_PSwitchs.FIRSTITEM, 1) || pData.Switchs.EqualValue(E_PSwitchs.FIRSTITEM, 3));
    }

    private void CompleteTutorial()
    {
        if (specialTutorialSwitch != E_PSwitchs.PS_NULL)
        {
            pData.Switchs.IncreaseUpTo(specialTutorialSwitch, 1);
        }
        else
            if (consumableTutorial)
                if (pData.Switchs.EqualValue(E_PSwitchs.FIRSTITEM, 1))
                    pData.Switchs.IncreaseUpTo(E_PSwitchs.FIRSTITEM, 3);
                else
                    pData.Switchs.IncreaseUpTo(E_PSwitchs.FIRSTITEM, 2);
        else
            if (pData.Switchs.EqualValue(E_PSwitchs.FIRSTITEM, 2))
                pData.Switchs.IncreaseUpTo(E_PSwitchs.FIRSTITEM, 3);
            else
                pData.Switchs.IncreaseUpTo(E_PSwitchs.FIRSTITEM, 1);
    }

    /// <summary>
    /// Counts the active switches whose enum values lie in the inclusive range from start to end. A
    /// single-value range such as ITEM087 to ITEM087 checks one switch.
    /// </summary>
    private int SwitchRangeCount(E_PSwitchs start, E_PSwitchs end)
    {
        int count = 0;
        for (int i = (int)start; i <= (int)end; i++)
        {
            if (pData.Switchs.IsActive((E_PSwitchs)i))
                count++;
        }

        return count;
    }
    
    private void ActivateMemoriesInOrder()
    {
        if (inOrderIncludesSelf)
            pData.Switchs.IncreaseUpTo(itemSwitch, switchValue);

        // Example: with the self switch raised and three inOrderObjects active, currMemories is 2,
        // so index 2 of inOrderMemories is the one unlocked next.
        int currMemories = (inOrderIncludesSelf) ? CountActiveMemories() - 1 : CountActiveMemories();         
        // Only the single entry at currMemories is activated here. The other branch activates
        // every entry from 0 through currMemories. Both skip indexes past the end of the array.
        if(!activateAllInOrder)
        {
            if (inOrderMemories.Length > currMemories)
                pData.Switchs.Active(inOrderMemories[currMemories]);
        }
        else
        {
            for(int i = 0; i <= currMemories; ++i)
            {
                if (inOrderMemories.Length > i)
                    pData.Switchs.Active(inOrderMemories[i]);
            }
        }
    }

    private int CountActiveMemories()
    {
        int amount = 0;
        foreach (E_PSwitchs memory in inOrderObjects)
        {
            if (pData.Switchs.IsActive(memory))
                amount++;
        }

        return amount;
    }

    private IEnumerator DeleteThis()
    {
        yield return new WaitForSeconds(deleteIn);
        // After the delay, it keeps waiting frame by frame while the narration area reports
        // UsingItem, so the object is not destroyed in the middle of its use.
        for (; narration != null && narration.UsingItem; )
        { yield return 0; }

        Destroy(gameObject);
    }

    /// <summary>
    /// Destroys the object immediately, without the deleteIn delay.
    /// </summary>
    public void SelfDestroy()
    {
        Destroy(gameObject);
    }
}
