/*
 * Moves a soul orb toward the player and applies its rewards once, on arrival. Awake registers the
 * orb with LevelEnemies, or applies it at once when effects are disabled. Update first drifts the
 * orb along a decaying initial velocity for a random delay. It then pulls the orb toward the
 * player's hand bone until the orb arrives, either by the interpolation finishing or by the
 * player's trigger. SoulReached scales each reward by difficulty and multipliers and then fades
 * the orb out. Afterwards TurnOffCoro either destroys the orb or deactivates it.
 */
using UnityEngine;
using System.Collections;

public class SoulScript : MonoBehaviour
{
    protected float         waitTime;
    protected float         currLerp;
    protected GameObject    playerGobj;
    protected PlayerAttributes playerStatus;

    private LevelEnemies lvlEnemies;
    private float randX, randY, randZ;
    private bool reached;

    public float    lerpSpeed = 1.0f;
    public float    healthRecover;
    public float    doubleHealthRecover;
    public float    kiRecover;
    public float    zeonRecover;
    public float    expGain;
    public int      goldGain;
    public float    deathGain;

    public Vector3      initVel = Vector3.zero;
    public bool         bDestroy = true;
    public AudioClip    soulSound;
    public GameObject   pickUpEff;

    void Awake()
    {
        lvlEnemies = LevelEnemies.GetLevelEnemies();
        if(lvlEnemies.EffectsAllowed == false)
            SoulReached();
        else lvlEnemies.AddSoul(this);
        // The drift phase lasts between 0.5 and 1.5 seconds. The random offsets keep several orbs
        // from converging on exactly the same point.
        waitTime = Random.value + 0.5f;
        currLerp = 0.0f;
        transform.eulerAngles = Vector3.right * 270.0f;
        randX = Random.Range(-0.1f, 0.1f);
        randY = Random.Range(-0.2f, 0.2f);
        randZ = Random.Range(-0.1f, 0.1f);
    }

    public void SetUp()
    {        
        playerStatus = lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>();
        GetComponent<ParticleSystem>().enableEmission = true;
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        SoulReached();
    }

    public void SoulReached()
    {
        // The reached flag makes the trigger path and the Update path apply the rewards only once.
        // This matters because the reward fields are scaled in place.
        if (reached == false)
        {
            reached = true;
            playerStatus = lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>();
            if (!playerStatus.IsDead)
            {
                if (soulSound != null)
                    playerStatus.PlaySound(soulSound, GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes, 1.0f);

                PersistentData pData = PersistentData.FindPersistenData();

                if (healthRecover > 0.0f)
                {
                    // The difficulty table is indexed with dificultyLevel, so EASY (0) reads
                    // entry 0. The loot and level multipliers are applied on top of that.
                    healthRecover *= DifficultyIndexes.SoulRecoveryModifier[(int)PersistentData.dificultyLevel] * pData.LootHealthMultiplier() * lvlEnemies.hpRecoverMult;
                    playerStatus.AddHealth(healthRecover);
                }

                if (doubleHealthRecover > 0.0f)
                {
                    doubleHealthRecover *= DifficultyIndexes.SoulRecoveryModifier[(int)PersistentData.dificultyLevel] * pData.LootHealthMultiplier();
                    // Heals the bearer, passing whether the collector is the bearer. Outside DLC
                    // mode it also heals the other character, passing the opposite flag.
                    lvlEnemies.GetBearer().GetComponent<PlayerAttributes>().AddHealth(doubleHealthRecover, playerStatus.isTheBearer);
                    if (!pData.IsDlc)
                        lvlEnemies.GetErgo().GetComponent<PlayerAttributes>().AddHealth(doubleHealthRecover, !playerStatus.isTheBearer);
                }

                if (kiRecover > 0.0f)
                {
                    kiRecover *= DifficultyIndexes.SoulRecoveryModifier[(int)PersistentData.dificultyLevel];
                    playerStatus.AddKi(kiRecover);
                }

                if (!pData.IsDlc && zeonRecover > 0.0f)
                {
                    zeonRecover *= DifficultyIndexes.SoulRecoveryModifier[(int)PersistentData.dificultyLevel];
                    playerStatus.AddZeon(zeonRecover);
                }

                if (expGain > 0.0f)
                {
                    // Example: with expUp, expGain 10 becomes 10 × 1.1 = 11 experience.
                    float goldMult = expGain * pData.getGearsMult(MultType.Exp, pData.usingBearer);
                    lvlEnemies.ShowExp(goldMult);
                    pData.Exp(goldMult);
                }

                if (goldGain > 0)
                {
                    TextManager.FindTextManager().PickUpSouls();
                    // The gear and combo multipliers are added together minus 1, and the result is
                    // truncated to an int. Example: soulUp at 1.2 with a combo of 1.5 gives 10 ×
                    // 1.7 = 17 coins.
                    pData.coins += (int)(goldGain * (pData.getGearsMult(MultType.PickUp, pData.usingBearer) + lvlEnemies.GetComboMult() - 1.0f));
                }

                if (pData.IsDlc && deathGain > 0.0f)
                    playerStatus.AddDeath(deathGain, true);
            }

            if (pickUpEff && lvlEnemies.EffectsAllowed)
                Instantiate(pickUpEff, new Vector3(transform.position.x, transform.position.y, transform.position.z - 1.5f), pickUpEff.transform.rotation);

            GetComponent<ParticleSystem>().enableEmission = false;
            // Fades out over one second when effects are allowed, and otherwise turns off on the
            // next wait.
            TurnOffIn(lvlEnemies.EffectsAllowed? 1.0f : 0.0f);
        }
    }

    private void TurnOffIn(float waitTime)
    {
        StartCoroutine(TurnOffCoro(waitTime));
    }

    IEnumerator TurnOffCoro(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        if (bDestroy)
            Destroy(gameObject);
        else
            gameObject.SetActive(false);
    }

    void Update()
    {
        // With effects disabled, the orb is removed from LevelEnemies on every frame while it
        // still updates.
        if (lvlEnemies.EffectsAllowed == false)
            lvlEnemies.RemoveSoul(this);

        if (waitTime > 0.0f)
        {
            waitTime -= Time.deltaTime;
            transform.position += initVel;
            // The velocity shrinks by 5% each frame, so the drift eases off toward a stop.
            initVel = initVel * 0.95f;
        }
        else
        {
            // The interpolation starts from the current position each frame with a growing factor.
            // At lerpSpeed 1, currLerp reaches 1 after about one second, which lands the orb on
            // the hand position.
            currLerp += Time.deltaTime * lerpSpeed;            
            Vector3 handPos = lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().handBone.position + new Vector3(randX, randY, randZ);
            transform.position = Vector3.Lerp(transform.position, handPos, currLerp);
            float distSqr = (transform.position - handPos).sqrMagnitude;
            if (currLerp >= 1.0f || distSqr <= 0.00f)
            {
                if (!reached)
                    SoulReached();
            }
        }
    }
}
