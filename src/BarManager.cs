/*
 * Drives the heads-up display from calls made by gameplay code. Each setter fills a foreground bar
 * at once, while a lag bar behind it keeps the old fill, fades its alpha in a timed coroutine and
 * then snaps to the new fill, so recent losses stay visible briefly. Boss state is keyed by the
 * name held in lastBossName, and removingBoss marks a boss whose DestroyBoss fade is running. The
 * combo score is mapped to a tier index through comboTiers and decays only while the owner calls
 * UpdateComboBars each frame. Coroutines are started and stopped by string name, so restarting one
 * replaces the running instance.
 */
using UnityEngine;
using System.Collections;

using JetBrains.Annotations;

public class BarManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run, or later by FindBarManager; a later instance never overwrites
    /// it.
    /// </summary>
    public static BarManager Instance = null;

	public UIFilledSprite hpBar;
	public UIFilledSprite redHpBar;
	public UIFilledSprite ki;
	public UIFilledSprite redKi;
	public UIFilledSprite zeon;
	public UIFilledSprite redZeon;
    /// <summary>
    /// Used only when pData.IsDlc is true, where Awake applies these in place of the default bar
    /// colour and consume colour.
    /// </summary>
    public Color dlcZeonColor;
    public Color dlcConsumeZeonColor;

	/// <summary>
	/// The base red marks a failed spend (NotEnoughKi, NotEnoughZeon), and the consume colours mark
	/// a real spend; SameColor checks against them to tell which effect the lag bar is showing.
	/// </summary>
	private Color baseRedColor;
	private Color consumeKiColor;
	private Color consumeZeonColor;

	public GameObject bearerFace;
	public GameObject ergoFace;
    public GameObject namelessFace;

    public GameObject kiParticlesParent;
    public ParticleSystem[] kiParticles;
    public GameObject zeonParticlesParent;
    public ParticleSystem[] zeonParticles;

	public UIFilledSprite bossHP;
	public UIFilledSprite bossRedHP;
	public UISprite bossGUI;
	public UILabel bossLabel;
	public GameObject bossPanel;

    public UISprite[] icons;
    public UIGrid iconGrid;

    public UILabel[] consumableName;
    public UISprite[] consumableFiller;

    public GameObject dizzy;

    public UILabel[] comboLabels;
    public UISprite comboBar;

    /// <summary>
    /// Parallel arrays indexed by tier. comboTiers holds ascending score floors with tier 0 as the
    /// lowest, so each of the other arrays needs at least as many entries. SetComboScore reads
    /// comboTiers[1], so at least two tiers are needed.
    /// </summary>
    public int[] comboTiers;
    public float[] comboDecreaseSpeed;
    public string[] comboLevels;
    public float[] comboMults;

    public GameObject comboParent;
    public GameObject trueComboParent;

    /// <summary>
    /// The combo panel is active only when showingCombo (it should be shown) and canShowCombo (it
    /// is allowed now) are both true.
    /// </summary>
    private bool showingCombo = false;
    private bool canShowCombo = true;
    private int amountOfCombo = 0;
    private float comboScore = 0;
    private int currTier = 0;
    private DamageType lastAttack = DamageType.TRUE;
    private int lastChar = -1;
    /// <summary>
    /// Starting at -5 means the five-second idle check in UpdateComboBars is already met at time 0.
    /// </summary>
    private float lastComboScoreAt = -5;

    private string[] translatedTiers;
    private string focusTranslate = string.Empty;

    private PersistentData pData;
    private LevelEnemies lvlEnemies;
    private TextManager txtMgr;

    /// <summary>
    /// firstWait is the fade length for a fresh loss. extraWait is the shorter length used when
    /// another loss arrives during a fade, or when a spend fails.
    /// </summary>
    private float firstWait = 1;
    private float extraWait = .7f;

	/// <summary>
	/// Time.time at which each lag bar's fade ends; its coroutine reads the value every frame.
	/// </summary>
	private float dropingHPAt = 0;
	private float dropingKiAt = 0;
	private float dropingZeonAt = 0;
    private float dropingBossHPAt = 0;

	/// <summary>
	/// The previous value passed to each setter, used to tell a loss (smaller than the last value)
	/// from a gain.
	/// </summary>
	private float lastHP = 1;
	private float lastKi = 1;
	private float lastZeon = 1;
	private float lastBossHP = 1;
    private string lastBossName = string.Empty;

    private bool dlcParticlesState = false;
    private bool kiPartState = false;
    private bool zeonPartState = false;

    /// <summary>
    /// While this matches a boss name, setBossHP ignores fill changes for that boss.
    /// </summary>
    private string removingBoss = string.Empty;

    /// <summary>
    /// Each value indexes a pair in icons: value*2 is the minus sprite and value*2+1 the plus
    /// sprite, so the icons array must be ordered in that way.
    /// </summary>
    public enum IconTypes
    {
        PDef,
        MDef,
        PDmg,
        MDmg,
        CritChance,
        CritDmg,
        LifeRegen,
        KiRegen,
        ZeonRegen,
        Potion,
        Poison,
        PoisonKi,
        PoisonZeon,
        Seal,
        Confusion,
        LifeSteal,
        GutsDebuf
    }

	void Awake()
    {
        if (Instance == null)
            Instance = this;
        // Translations are cached here so that SetComboScore does not translate on every call;
        // ChangeLanguage rebuilds them.
        txtMgr = TextManager.FindTextManager();
        pData = PersistentData.FindPersistenData();

        // pData is already assigned here, so the null check in SetFace does not run Awake again.
        SetFace(PersistentData.FindPersistenData().usingBearer);

		baseRedColor = new Color(.815f, 0, 0);
		consumeKiColor = new Color(1, .75f, 0);
		consumeZeonColor = pData.IsDlc ? dlcConsumeZeonColor : new Color(.35f, .76f, 1);

        if (pData.IsDlc)
            zeon.color = dlcZeonColor;

        lvlEnemies = LevelEnemies.GetLevelEnemies();

        focusTranslate = TextManager.Translate("Focus Points");
        translatedTiers = new string[comboLevels.Length];
        for (int i = 0; i < comboLevels.Length; ++i)
        {
            translatedTiers[i] = TextManager.Translate(comboLevels[i]);
        }

        if (pData.IsDlc)
            zeonParticlesParent.transform.localPosition = zeon.CalculateBounds().extents.x * 2 * Vector3.right + Vector3.forward * -69;

        SetComboState(false);
	}

    /// <summary>
    /// Falls back to a scene search when it is called before any Awake has run.
    /// </summary>
    public static BarManager FindBarManager()
    {

        if (Instance == null)
            Instance = FindObjectOfType(typeof(BarManager)) as BarManager;

        return Instance;
    }
	
	/// <summary>
	/// For example, HP drops from 0.8 to 0.6 at t=10: the lag bar stays at 0.8 and fades until
	/// t=11, then snaps to 0.6. A hit to 0.5 at t=10.4 restarts the fade so that it ends at 11.1. A
	/// gain raises the lag bar at once. A value equal to the current fill is ignored and does not
	/// update lastHP.
	/// </summary>
	public void setHP(float percent)
    {
		if(percent != hpBar.fillAmount)
        {
            hpBar.fillAmount = percent;

            if (redHpBar.fillAmount < percent)
            {
                redHpBar.fillAmount = percent;
            }
            else if (dropingHPAt > Time.time && lastHP > percent)
            {
                StopCoroutine("DropRedHP");
                dropingHPAt = Time.time + extraWait;
                StartCoroutine("DropRedHP");
            }
            else if (lastHP > percent)
            {
                StopCoroutine("DropRedHP");
                dropingHPAt = Time.time + firstWait;
                StartCoroutine("DropRedHP");
            }
            lastHP = percent;
		}
	}

	/// <summary>
	/// Alpha goes linearly from 1 to 0 between the start and the deadline. Each restart begins
	/// again at full alpha. Afterwards alpha is set back to 1, so the next loss shows fully.
	/// </summary>
	IEnumerator DropRedHP()
    {
        Color barColor = redHpBar.color;
        float startTime = Time.time;
        while (Time.time < dropingHPAt)
        {
            barColor.a = Mathf.Lerp(1, 0, (Time.time - startTime) / (dropingHPAt - startTime));
            redHpBar.color = barColor;
            yield return 0;
        }
        redHpBar.fillAmount = hpBar.fillAmount;
        barColor.a = 1;
        redHpBar.color = barColor;
	}

	/// <summary>
	/// Unlike setHP, the foreground is written after the lag logic, so inside the loss branches
	/// ki.fillAmount still holds the old value. If NotEnoughKi left the lag bar full and base red,
	/// a loss from 0.7 to 0.5 first resets it to 0.7 in the consume colour.
	/// </summary>
	public void setKi(float percent)
    {
		if(percent != ki.fillAmount){

            if (redKi.fillAmount < percent)
            {
                redKi.fillAmount = percent;
            }
            else if (dropingKiAt > Time.time && lastKi > percent)
            {
                StopCoroutine("DropRedKi");
                if (!SameColor(redKi.color, consumeKiColor))
                {
                    redKi.fillAmount = ki.fillAmount;
                    redKi.color = consumeKiColor;
                }
                dropingKiAt = Time.time + extraWait;
                StartCoroutine("DropRedKi");
            }
            else if (lastKi > percent)
            {
                StopCoroutine("DropRedKi");
                if (!SameColor(redKi.color, consumeKiColor))
                {
                    redKi.fillAmount = ki.fillAmount;
                    redKi.color = consumeKiColor;
                }
                dropingKiAt = Time.time + firstWait;
                StartCoroutine("DropRedKi");
            }


            ki.fillAmount = percent;
            lastKi = percent;
        }
	}

    /// <summary>
    /// Compares only RGB, because the fade coroutines change alpha.
    /// </summary>
    private bool SameColor(Color currColor, Color newColor)
    {
        return currColor.r == newColor.r && currColor.g == newColor.g && currColor.b == newColor.b;
    }

	/// <summary>
	/// Flashes a full-width base-red lag bar for extraWait. DropRedKi then returns the fill to the
	/// ki value but keeps the red colour until the next loss recolours it.
	/// </summary>
	public void NotEnoughKi()
    {
        StopCoroutine("DropRedKi");
		redKi.color = baseRedColor;
		redKi.fillAmount = 1;
		dropingKiAt = Time.time + extraWait;
		StartCoroutine("DropRedKi");
	}

    public void NotEnoughZeon()
    {
        StopCoroutine("DropRedZeon");
        redZeon.color = baseRedColor;
        redZeon.fillAmount = 1;
        dropingZeonAt = Time.time + extraWait;
        StartCoroutine("DropRedZeon");
    }

    /// <summary>
    /// Only alpha changes, so the fade keeps whichever colour the setter or NotEnoughKi chose.
    /// </summary>
    IEnumerator DropRedKi()
    {
        Color barColor = redKi.color;
        float startTime = Time.time;
        while (Time.time < dropingKiAt)
        {
            barColor.a = Mathf.Lerp(1, 0, (Time.time - startTime) / (dropingKiAt - startTime));
            redKi.color = barColor;
            yield return 0;
        }
        redKi.fillAmount = ki.fillAmount;
        barColor.a = 1;
        redKi.color = barColor;
    }

    /// <summary>
    /// SetParticlesEffect passes code 3 and setZeon passes code 2; both act only on the zeon
    /// particles.
    /// </summary>
    public void SetParticlesEffect(bool state)
    {
        if (state != dlcParticlesState)
        {
            dlcParticlesState = state;
            ParticleState(state, 3);
        }
    }

    /// <summary>
    /// Turning on plays the particles only while the zeon bar is not full. Turning off halts
    /// emission at once, but the parent is deactivated only after TurnOffParticles has waited.
    /// </summary>
    private void ParticleState(bool state, int particlesAffected)
    {
        if (state)
        {
            if (particlesAffected == 2 || particlesAffected == 3)
            {
                if (zeon.fillAmount < 1)
                {
                    zeonPartState = state;
                    foreach (ParticleSystem zeonParticle in zeonParticles)
                    {
                        zeonParticle.Play();
                    }
                    zeonParticlesParent.SetActive(state);
                }
            }
        }
        else
        {
            if (particlesAffected == 2 || particlesAffected == 3)
            {
                zeonPartState = state;
                foreach (ParticleSystem zeonParticle in zeonParticles)
                {
                    zeonParticle.Stop();
                }
            }
            StartCoroutine(TurnOffParticles(particlesAffected));
        }
    }

    /// <summary>
    /// After half a second the parent is hidden only if the effect is still off or the bar is full,
    /// so a re-enable in the meantime is not undone.
    /// </summary>
    private IEnumerator TurnOffParticles(int state)
    {
        yield return new WaitForSeconds(.5f);
        if (state == 2)
        {
            if (!dlcParticlesState || zeon.fillAmount == 1)
            {
                zeonParticlesParent.SetActive(false);
            }
        }
        else if (state == 3)
        {
            if (!dlcParticlesState || zeon.fillAmount == 1)
            {
                zeonParticlesParent.SetActive(false);
            }
        }
    }

	/// <summary>
	/// Uses the same lag scheme as setKi. With the particle effect on, the emitter follows the fill
	/// edge: fill 0.5 places it at half of the bar's width.
	/// </summary>
	public void setZeon(float percent)
    {
		if(percent != zeon.fillAmount){
			
			if(redZeon.fillAmount < percent)
				redZeon.fillAmount = percent;
			else if(dropingZeonAt > Time.time && lastZeon > percent){
				StopCoroutine("DropRedZeon");
                if (!SameColor(redZeon.color, consumeZeonColor))
                {
                    redZeon.fillAmount = zeon.fillAmount;
                    redZeon.color = consumeZeonColor;
                }
				dropingZeonAt = Time.time + extraWait;
				StartCoroutine("DropRedZeon");
			}
			else if(lastZeon > percent){
				StopCoroutine("DropRedZeon");
                if (!SameColor(redZeon.color, consumeZeonColor))
                {
                    redZeon.fillAmount = zeon.fillAmount;
                    redZeon.color = consumeZeonColor;
                }
				dropingZeonAt = Time.time + firstWait;
				StartCoroutine("DropRedZeon");
            }

			zeon.fillAmount = percent;
			lastZeon = percent;
            if (dlcParticlesState)
            {
                // ParticleState is called only when the wanted state (bar not full) differs from
                // the current one.
                if (zeonPartState != (percent != 1))
                    ParticleState(percent != 1, 2);
                zeonParticlesParent.transform.localPosition = Vector3.Lerp(Vector3.zero, zeon.CalculateBounds().extents.x * 2 * Vector3.right, zeon.fillAmount) + Vector3.forward * -69;
            }
            
		}
	}
	
	IEnumerator DropRedZeon(){
		
		Color barColor = redZeon.color;
		
		float startTime = Time.time;
		while(Time.time < dropingZeonAt){
			barColor.a = Mathf.Lerp(1, 0,(Time.time - startTime)/(dropingZeonAt - startTime));
			redZeon.color = barColor;
			yield return 0;
		}
		redZeon.fillAmount = zeon.fillAmount;
		barColor.a = 1;
		redZeon.color = barColor;
	}

	/// <summary>
	/// Restores only alpha and keeps each sprite's colour.
	/// </summary>
	void RestoreBossVisibility()
    {
		Color fadeToZero = bossHP.color;
		fadeToZero.a = 1;
		bossHP.color = fadeToZero;
		
		fadeToZero = bossRedHP.color;
		fadeToZero.a = 1;
		bossRedHP.color = fadeToZero;
		
		fadeToZero = bossGUI.color;
		fadeToZero.a = 1;
		bossGUI.color = fadeToZero;
	}

    public void SetEnemy(EnemyAttributes enemy, BarInfo enemyBar)
    {
        enemyBar.SetEnemy(enemy, txtMgr.guiCam);
    }

    public void setMinibarHP() { }

	public void setBossHP(float percent, string bossName){
		// setBossHP does nothing until a TextManager has been found.
		if (txtMgr == null)
			return;

		// While another GUI or interaction text is showing, the panel stays hidden, and the lag
		// bar snaps to the fill instead of fading.
		bool turnOff = txtMgr.ShowingGui || txtMgr.InteractTextActive();

		// A boss that regains health during its fade-out gets that fade cancelled and its alpha
		// restored.
		if (removingBoss == bossName && percent > 0)
        {
			StopCoroutine("DestroyBoss");
			removingBoss = string.Empty;

			RestoreBossVisibility();
		}

		// A new boss starts with the foreground at 1 and the lag bar at percent. The update below
		// then lowers the foreground to percent, so a boss first shown at 0.4 shows no lag
		// segment.
		if (lastBossName != bossName) {
			bossLabel.text = TextManager.Translate(bossName);
			lastBossName = bossName;

			bossPanel.SetActive(true && !turnOff);
			RestoreBossVisibility();

			bossHP.fillAmount = 1;
			bossRedHP.fillAmount = percent;
            // At full health the change block below is skipped, so lastBossHP is recorded here.
            if (percent == bossHP.fillAmount)
                lastBossHP = percent;

		}
		if (turnOff)
        {
			bossPanel.SetActive(false);
			StopCoroutine("DropBossRedHP");  
			bossRedHP.fillAmount = bossHP.fillAmount;
		}
        else if (!bossPanel.activeSelf)
        {
            bossPanel.SetActive(true);
        }

		// Changes for a boss whose removal is running are ignored.
		if(percent != bossHP.fillAmount && removingBoss != bossName){

			bossHP.fillAmount = percent;
			if (bossRedHP.fillAmount < percent)
            {
				bossRedHP.fillAmount = percent;
			}
            else if ((dropingBossHPAt > Time.time && lastBossHP > percent) || lastBossHP > percent)
            {
                if (turnOff)
                {
                    bossRedHP.fillAmount = bossHP.fillAmount;
                }
                else
                {
                    StopCoroutine("DropBossRedHP");
                    dropingBossHPAt = Time.time + extraWait;
                    StartCoroutine("DropBossRedHP");
                }
            }

			// At zero, the fade-out starts unless the panel is hidden. When it is hidden, the boss
			// is forgotten at once and no fade plays.
			if(percent <= 0){

                if (!turnOff)
                {
				    removingBoss = bossName;
				    StartCoroutine("DestroyBoss", bossName);
			    }
                else
                {
                    lastBossName = string.Empty;
			    }
			}
			lastBossHP = percent;
		}
	}


    /// <summary>
    /// Re-runs setBossHP with the stored fill and name, which checks the panel's visibility again
    /// against the current GUI state.
    /// </summary>
    public void ReloadBossBar()
    {
        if (!string.IsNullOrEmpty(lastBossName))
        {

            setBossHP(lastBossHP, lastBossName);
        }
    }

	IEnumerator DropBossRedHP(){
		
		Color barColor = bossRedHP.color;
		
		float startTime = Time.time;
		while(Time.time < dropingBossHPAt){
			barColor.a = Mathf.Lerp(1, 0,(Time.time - startTime)/(dropingBossHPAt - startTime));
			bossRedHP.color = barColor;
			yield return 0;
		}
		bossRedHP.fillAmount = bossHP.fillAmount;
		barColor.a = 1;
		bossRedHP.color = barColor;
	}

	/// <summary>
	/// Runs Awake first if it is called before pData is set. When pData.IsDlc is true, only
	/// namelessFace shows, whatever isBearer is.
	/// </summary>
	public void SetFace(bool isBearer)
    {
        if (pData == null)
            Awake();
        if (!pData.IsDlc)
        {
            bearerFace.SetActive(isBearer);
            ergoFace.SetActive(!isBearer);
        }
        else
        {
            bearerFace.SetActive(false);
            ergoFace.SetActive(false);
            namelessFace.SetActive(true);
        }
	}

    public void RemoveBoss(string bossName)
    {
        // The one-argument form always forces the removal.
        RemoveBoss(bossName, true);
    }

    /// <summary>
    /// Without forceTurnOff, only the current boss can be removed.
    /// </summary>
    public void RemoveBoss(string bossName, bool forceTurnOff)
    {
        if (bossName == lastBossName || forceTurnOff)
        {
            removingBoss = bossName;
            StartCoroutine("DestroyBoss", bossName);
        }
    }

    public void RemoveCurrentBoss()
    {
        if (!string.IsNullOrEmpty(lastBossName))
        {
            RemoveBoss(lastBossName);
        }
    }

	/// <summary>
	/// Waits until the lag fade has ended plus half a second, then fades all three boss sprites
	/// over one second. For example, with a lag fade ending at t=20.7, the wait lasts until 21.2,
	/// the fade until 22.2, and then the panel hides. Each loop exits if lastBossName changes,
	/// which leaves the panel to the new boss.
	/// </summary>
	IEnumerator DestroyBoss(string bossName){

		Color baseColor = bossGUI.color;
		Color barColor = bossHP.color;
		Color redBarColor = bossRedHP.color;

		while(Time.time < dropingBossHPAt + .5f && lastBossName == bossName)
			yield return 0;

		float deathTime = 1;
		float alpha = barColor.a;
		float startTime = Time.time;
        float destroyBossAt = startTime + deathTime;

		while(Time.time < destroyBossAt && lastBossName == bossName){

			alpha =  Mathf.Lerp(1, 0,(Time.time - startTime)/(destroyBossAt - startTime));
			barColor.a = baseColor.a = redBarColor.a = alpha;
			bossGUI.color = baseColor;
			bossHP.color = barColor;
			bossRedHP.color = redBarColor;
			yield return 0;
		}

        if (lastBossName == bossName)
        {
            lastBossName = string.Empty;
            bossPanel.SetActive(false);
        }
	}


    /// <summary>
    /// Hides the boss panel at once with zero alpha and resets the fills and lastBossHP to 1. Alpha
    /// stays at zero until setBossHP meets a new name and calls RestoreBossVisibility.
    /// </summary>
    public void RemoveBossNow()
    {
        if (lastBossName != null || bossPanel.activeSelf)
        {
            Color baseColor = bossGUI.color;
            Color barColor = bossHP.color;
            Color redBarColor = bossRedHP.color;

            float startTime = Time.time;
            float alpha = 0;
            barColor.a = baseColor.a = redBarColor.a = alpha;

            bossGUI.color = baseColor;
            bossHP.color = barColor;
            bossRedHP.color = redBarColor;
            lastBossName = string.Empty;
            removingBoss = string.Empty;

            bossPanel.SetActive(false);

            bossHP.fillAmount = 1;
            bossRedHP.fillAmount = 1;
            lastBossHP = 1;
        }
    }

    public bool IsBossActive()
    {

        return !string.IsNullOrEmpty(lastBossName);
    }

    public bool IsCurrentBoss(string bossName)
    {
        return lastBossName == bossName;
    }

    /// <summary>
    /// At most one sprite of a pair shows: showing plus hides minus. Showing minus while plus is
    /// active changes nothing, while hiding with isPlus false hides both. Positions are zeroed
    /// before the grid repositions, and the grid repositions only after a change.
    /// </summary>
    public void ShowIcon(IconTypes iconType, bool isPlus, bool setActive)
    {
        if ((int)iconType >= icons.Length)
            return;

        bool changed = false;

        GameObject minusIcon = icons[(int)iconType * 2].transform.parent.gameObject;
        GameObject plusIcon = icons[(int)iconType * 2 + 1].transform.parent.gameObject;

        if (isPlus)
        {
            if (minusIcon.activeSelf)
            {
                minusIcon.SetActive(false);
                minusIcon.transform.localPosition = Vector3.zero;
                changed = true;
            }
            if (plusIcon.activeSelf != setActive)
            {
                if (setActive)
                {
                    plusIcon.transform.localPosition = Vector3.zero;
                }
                plusIcon.SetActive(setActive);
                changed = true;
            }
        }
        else if(!plusIcon.activeSelf || !setActive || minusIcon.activeSelf != setActive)
        {
            if (!plusIcon.activeSelf || !setActive)
            {
                if (minusIcon.activeSelf != setActive)
                {
                    if (setActive)
                    {
                        minusIcon.transform.localPosition = Vector3.zero;
                    }
                    minusIcon.SetActive(setActive);
                    changed = true;
                }
            }

            if (!setActive && plusIcon.activeSelf)
            {
                plusIcon.SetActive(false);
                plusIcon.transform.localPosition = Vector3.zero;
                changed = true;
            }
        }

        if (changed)
        {
            RepositionIconGrid();
        }
    }

    public void RepositionIconGrid()
    {
        iconGrid.Reposition();
    }

    /// <summary>
    /// Both sprites of a pair get the same times, so whichever one is visible carries the timer.
    /// </summary>
    public void SetIconTimer(IconTypes iconType, float duration)
    {
        if ((int)iconType >= icons.Length)
            return;

        icons[(int)iconType*2].initShowAt = icons[(int)iconType * 2 + 1].initShowAt = Time.time;

        icons[(int)iconType*2].endShowAt = icons[(int)iconType*2 + 1].endShowAt = Time.time + duration;
    }

    /// <summary>
    /// Returns an absolute time, not the time left: a duration of 10 set at t=30 returns 40.
    /// </summary>
    public float GetIconTimer(IconTypes iconType)
    {
        if ((int)iconType >= icons.Length)
            return 0;
        return icons[(int)iconType * 2].endShowAt;
    }

    public void ShowDamage(Transform hitTarget, Vector3 hitOffset, int value, Color colorCode, [CanBeNull] CharacterAttributes charAttr, bool isCrit)
    {
        txtMgr.SpawnDamage(hitTarget, hitOffset, value, colorCode, charAttr, isCrit);
    }

    /// <summary>
    /// The chosen slot's fill moves by 1.5 per second of Time.deltaTime, so it goes from empty to
    /// full in about 0.67 s when called every frame. Every other slot is reset to 0, and a slot
    /// number outside the array resets all of them.
    /// </summary>
    public void FillConsumable(bool fillIt, bool setParentActive, int slot)
    {
        for (int i = 0; i < consumableFiller.Length; i++)
        {
            if (i == slot)
            {
                consumableFiller[i].fillAmount += Time.deltaTime * (fillIt ? 1.5f : -1.5f);
                consumableFiller[i].transform.parent.parent.parent.gameObject.SetActive(setParentActive);
            }
            else
                consumableFiller[i].fillAmount = 0;
        }
    }

    public void SetConsumableName()
    {
        PersistentData pd = PersistentData.FindPersistenData();

        for (int i = 0; i < consumableName.Length; ++i)
        {

            // A slot beyond assignedConsumable counts as unassigned and shows "--".
            Gear assignedConsumable = i < pd.assignedConsumable.Length ? pd.getGear(pd.assignedConsumable[i]) : null;

            // Slot 3 always shows white. Other slots are white only when a gear with an amount
            // above 0 is assigned.
            consumableName[i].color = assignedConsumable != null && assignedConsumable.amount > 0 || i == 3 /* Map */  ? Color.white : Color.grey;
            if(i == 3)
                consumableName[i].text = TextManager.Translate("Map");
            else
                consumableName[i].text = assignedConsumable != null ? TextManager.Translate(assignedConsumable.name) : "--";
        }
    }

    public void ShowDizzy(bool b)
    {
        dizzy.SetActive(b);
    }

    /// <summary>
    /// The score multiplier is 1 when the character or damage type differs from the last one, 0.5
    /// for the same type repeated, and 0.25 from the fourth hit on. ComboDeathBar gets the unscaled
    /// score.
    /// </summary>
    public void Combo(int totalDmg, DamageInfo dmInfo)
    {
        int curChar = (lvlEnemies.PlayerGObj == lvlEnemies.GetBearer()) ? 0 : 1;

        float damageMult = 0.5f;
        if (curChar != lastChar || lastAttack != dmInfo.damageType)
        {
            damageMult = 1;
            amountOfCombo = 1;
        }
        else
        {
            amountOfCombo++;
            if (amountOfCombo >= 4)
            {
                damageMult = 0.25f;
            }
        }
        lastAttack = dmInfo.damageType;
        lastChar = curChar;

        ComboDeathBar(dmInfo);
        SetComboScore(dmInfo.comboScore * damageMult, true);
    }

    public void ComboDeathBar(DamageInfo dmInfo)
    {
        if (pData.IsDlc)
            lvlEnemies.GainDeathBar(dmInfo.comboScore * .5f);
    }

    /// <summary>
    /// While trueComboParent is inactive, SetComboScore still changes the score but leaves
    /// visibility and labels alone.
    /// </summary>
    public void ShowComboBar(bool show)
    {
        trueComboParent.SetActive(show);
        if(!show)
            SetComboState(false);
    }

    /// <summary>
    /// Hiding is always immediate. A show while the combo is unavailable is deferred to a coroutine
    /// that polls every frame.
    /// </summary>
    private void SetComboState(bool newState)
    {
        showingCombo = newState;
        if (canShowCombo || !newState)
        {
            comboParent.SetActive(newState);
        }
        else
        {
            StartCoroutine(ActivateComboWhenAvailable());
        }
    }

    /// <summary>
    /// Gives up if the combo is no longer wanted by the time showing is allowed.
    /// </summary>
    private IEnumerator ActivateComboWhenAvailable()
    {
        do
        {
            yield return 0;
        }
        while (showingCombo && !canShowCombo);

        if(showingCombo)
            SetComboState(true);
    }

    /// <summary>
    /// showingCombo is kept as it is, so the bar reappears when availability returns.
    /// </summary>
    public void SetComboAvailability(bool available)
    {
        canShowCombo = available;
        if (!available)
        {
            comboParent.SetActive(false);
        }
        else if (showingCombo)
        {
            comboParent.SetActive(true);
        }
    }

    public void HideComboBar()
    {
        SetComboAvailability(false);
    }

    public void RestoreComboBar()
    {
        SetComboAvailability(true);
    }

    /// <summary>
    /// With canDropTiers false, the score is clamped at the current tier's floor, so decay never
    /// lowers the tier. Falling below tier 1 resets the whole combo. The bar shows the share left
    /// to the next tier: with tiers {0,100,250} and a score of 130, it fills to 1-(30/150)=0.8, and
    /// to 0 at the top tier.
    /// </summary>
    public void SetComboScore(float modifiedValue, bool canDropTiers)
    {
        if (!canDropTiers)
            comboScore = Mathf.Max(comboScore + modifiedValue, comboTiers[currTier]);
        else
            comboScore = comboScore + modifiedValue;
        currTier = GetComboTier();

        if (!trueComboParent.activeSelf)
            return;

        if (!showingCombo && comboScore >= comboTiers[1])
        {
            SetComboState(true);
        }
        else if (showingCombo && comboScore < comboTiers[1])
        {
            ResetCombo();
            SetComboState(false);
        }

        if (showingCombo)
        {
            comboLabels[0].text = translatedTiers[currTier];
            comboLabels[1].text = Mathf.RoundToInt(comboScore) + " " + focusTranslate;
            comboLabels[2].text = "x" + comboMults[currTier];
            comboBar.fillAmount = currTier == (comboTiers.Length - 1) ? 0 : Mathf.Lerp(1, 0, (comboScore - comboTiers[currTier]) / (comboTiers[currTier + 1] - comboTiers[currTier]));
        }

        lastComboScoreAt = Time.time;
    }

    public void ComboDamaged(float percentLost, DamageInfo dmInfo)
    {
        // Removes five times the lost share: losing 0.1 halves the score, and losing 0.2 clears
        // it.
        SetComboScore(comboScore * percentLost * -5, true);
    }

    /// <summary>
    /// Scans from the highest tier down, and returns 0 for any score below tier 1, including a
    /// negative score.
    /// </summary>
    private int GetComboTier()
    {
        for (int i = comboTiers.Length - 1; i > 0; --i)
        {
            if (comboScore >= comboTiers[i])
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Above the floor and below the top tier, the score decays at the tier's speed. Each decay
    /// step updates lastComboScoreAt, so with a floor of 100, a speed of 20 per second and a score
    /// of 140, the floor is reached after 2 s and the reset comes 5 s later. The top tier never
    /// decays and resets 5 s after its last change.
    /// </summary>
    public void UpdateComboBars(float time, float delta)
    {
        if (comboScore > comboTiers[currTier] && currTier != comboTiers.Length - 1)
        {
            SetComboScore(-(delta * comboDecreaseSpeed[currTier]), false);
        }
        else if (time >= lastComboScoreAt + 5)
        {
            ResetCombo();
            if (showingCombo)
            {
                SetComboState(false);
            }
        }
    }

    public float GetComboMult()
    {
        return comboMults[currTier];
    }

    /// <summary>
    /// Leaves visibility alone; callers hide the panel themselves.
    /// </summary>
    private void ResetCombo()
    {
        comboScore = 0;
        lastChar = -1;
        lastAttack = DamageType.TRUE;
        amountOfCombo = 0;
        currTier = 0;
    }

    /// <summary>
    /// Rebuilds the cached translations and refreshes the texts. The bar fill and the multiplier
    /// label are not touched.
    /// </summary>
    public void ChangeLanguage()
    {
        translatedTiers = new string[comboLevels.Length];
        focusTranslate = TextManager.Translate("Focus Points");
        for (int i = 0; i < comboLevels.Length; ++i)
        {
            translatedTiers[i] = TextManager.Translate(comboLevels[i]);
        }
        comboLabels[0].text = translatedTiers[currTier];
        comboLabels[1].text = Mathf.RoundToInt(comboScore) + " " + TextManager.Translate("Focus Points");

        bossLabel.text = TextManager.Translate(lastBossName);

        SetConsumableName();
    }
}
