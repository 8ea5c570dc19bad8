/*
 * Runs a door-order puzzle. Each DoorN message reports which door was opened, the slot index moves
 * along correctDoors, and that slot's light is shown, along with its correct light when the door
 * was right. A wrong door marks the pattern as broken, so the next door is judged as slot 0 again.
 * Reaching the last slot with no mistakes raises the persistent switch, enables the memory reward
 * and plays the reward cutscene. On load, a switch that is already raised lights the final slot.
 */
using UnityEngine;

public class SpringGates : MonoBehaviour {

    PersistentSwitchs switchs;
    public E_PSwitchs puzzleCompleted = E_PSwitchs.PS_NULL;
    public int switchValue = 1;
    public GameObject[] doorEffects;
    public GameObject[] correctDoorEffects;

    //Events
    public GameObject memoryReward;
    public InteractArea rewardCamera;
    public int alteredEntranceAt = -1;
    public GameObject[] alterEntrance;

    /// <summary>
    /// Door numbers from 1 to 4, as sent by Door1 to Door4, in the order they must be opened;
    /// doorEffects and correctDoorEffects are indexed by slot in this sequence, and
    /// correctDoorEffects needs at least as many entries as doorEffects.
    /// </summary>
    public int[] correctDoors = new int[4];
    private bool correctPattern = true;
    private int nextDoor = -1;

    void Start()
    {
        switchs = PersistentData.FindPersistenData().Switchs;

        // If completed, all lights should appear on
        if (switchs.GreaterThan(puzzleCompleted, switchValue))
        {
            ActivateEffect(correctDoors.Length - 1, true);
        }
    }
    
    #region doors
    private void Door(int doorNum)
    {      
        // Only operate if puzzle is not completed
        if (!switchs.GreaterThan(puzzleCompleted, switchValue))
        {
            nextDoor++;

            bool x = nextDoor < correctDoors.Length && (doorNum == correctDoors[nextDoor]);

            // Safety check
            // If player is too close to the end of the pattern but doesn't open the correct door, lights off
            if (nextDoor >= correctDoors.Length || !x || !correctPattern)
            {
                nextDoor = 0;
                x = (doorNum == correctDoors[nextDoor]);

                correctPattern = true;
            }

            // Light up
            ActivateEffect(nextDoor, x);

            // If wrong, start over
            if (!x)
                correctPattern = false;

            //Update Entrancecs
            alterEntrance[0].SetActive(!(nextDoor == alteredEntranceAt));
            // alterEntrance[1] is only ever switched on here, while alterEntrance[0] is hidden
            // only while the sequence sits on slot alteredEntranceAt; the default -1 keeps it
            // shown.
            if (nextDoor == alteredEntranceAt)
            {
                alterEntrance[1].SetActive(true);
            }

            // If completed, update persistent switches
            if (nextDoor == correctDoors.Length - 1 && correctPattern)
            {
                switchs.IncreaseUpTo(puzzleCompleted, switchValue);

                if(memoryReward)            
                    memoryReward.SetActive(true);

                if(rewardCamera)                
                    rewardCamera.ActivateCutscene();                
            }            
        }        
    }

    /// <summary>
    /// Lights the plain effect only for doorIndex, and the correct effect there only when
    /// activateCorrect is true; every other slot is turned off.
    /// </summary>
    private void ActivateEffect(int doorIndex, bool activateCorrect)
    {
        for(int i = 0; i < doorEffects.Length; i++)
        {
            if (doorEffects[i] != null)
            {
                doorEffects[i].SetActive(i == doorIndex);
            }

            if (correctDoorEffects[i] != null)
            {
                correctDoorEffects[i].SetActive(i == doorIndex && activateCorrect);
            }
        }
    }

    private void Door1() { Door(1); }
    private void Door2() { Door(2); }
    private void Door3() { Door(3); }
    private void Door4() { Door(4); }

    #endregion doors
}
