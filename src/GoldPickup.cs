/*
 * Collects a one-time soul drop. Awake removes it if its switch is already active. ForceEnter
 * disables the collider, sets the switch, adds soulAmount to the saved coins, plays the optional
 * narration, and destroys the object after deleteIn seconds.
 */
using UnityEngine;
using System.Collections;

public class GoldPickup : MonoBehaviour 
{
    public int      soulAmount;

    private PersistentData pData;
    private ParticleSystem particles;
    private TextManager    txtMgr;

    public E_PSwitchs itemSwitch = E_PSwitchs.PS_NULL;
    public float deleteIn = 3.0f;
    public string narrationName = string.Empty;

    void Awake()
    {
        pData = PersistentData.FindPersistenData();
		txtMgr = TextManager.FindTextManager();
        particles = GetComponent<ParticleSystem>();
        if(pData.Switchs.IsActive(itemSwitch))
            Destroy(gameObject);
    }

    /// <summary>
    /// Sets the amount granted on pickup. It has to be called before the player collects the drop
    /// for the new amount to apply.
    /// </summary>
    public void setDrop(int newAmount)
    {soulAmount = newAmount;}

    void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Player")
            ForceEnter();
    }

    public void ForceEnter()
    {
        if (GetComponent<Collider>() != null)
            GetComponent<Collider>().enabled = false;

        pData.Switchs.Active(itemSwitch);

        if(particles != null)
            particles.enableEmission = false;

        if(GetComponent<Animation>() != null)
            GetComponent<Animation>().enabled = true;

		txtMgr.PickUpSouls();
        // The amount is added as it is, with no gear or combo multiplier, unlike soul orbs.
        pData.coins += soulAmount;
        if (!string.IsNullOrEmpty(narrationName))
            LevelEnemies.GetLevelEnemies().PlayNarration(narrationName);
        
        StartCoroutine(DeleteThis());
    }

    private IEnumerator DeleteThis()
    {
        yield return new WaitForSeconds(deleteIn);
        Destroy(gameObject);
    }
}
