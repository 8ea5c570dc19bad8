/*
 * Passes the player's entry to and exit from this trigger to the Baal gate as chain states, and
 * each instance sets both states.
 */
using UnityEngine;

public class ChainActivator : MonoBehaviour
{
    public bool chainStateEnter = true;
    public bool chainStateExit = false;
    public BaalGateIA baal;

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            baal.ChainsActive(chainStateEnter);
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            baal.ChainsActive(chainStateExit);
        }
    }
}
