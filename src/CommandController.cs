/*
 * Provides the shared base for fighters: input queries are gated by CanControl and passed to the
 * persistent data object, named commands are matched against sets of key conditions, and incoming
 * hits are resolved in ApplyDamage. A hit passes through vulnerability, weak-spot, block and parry
 * checks, then damage goes to the subclass's ApplyDamage2, hit or parry effects are spawned, and
 * Impact picks a hurt reaction. Subclasses supply the abstract hooks for death, hurt animations,
 * invulnerability and the animation controller. Fade, rim and dissolve helpers forward to every
 * MaterialFader on the object or its children, and camera helpers send shake and distance requests
 * to the mouse camera.
 */
using UnityEngine;
using System.Collections;

public abstract class CommandController : MonoBehaviour 
{
    /// <summary>
    /// Sentinel values returned by GiveMeInt and GiveMeFloat when a subclass defines nothing for
    /// the queried type.
    /// </summary>
    public const int NOT_DEFINED_INT = -666;
    public const float NOT_DEFINED_FLOAT = -666f;

	public enum FloatCommandType
	{
		H_AXIS_RAW,
		V_AXIS_RAW
	}
	
    public ActionCommand[] commands;
	public GameObject damageParticle;
	public GameObject parryParticle;
	public	bool parryParticleCentered = false;
	public Vector3 parryCenteredOffset = Vector3.zero;
	/// <summary>
	/// Probability from 0 to 1 that a hit arriving while blocking is set counts as blocked; at 0
	/// BlockedAttack never rolls.
	/// </summary>
	[Range(0,1)]
	public float blockChance = 0f;
	public bool bNoInterrupt = false;
	public bool breakerIsHard = true;
	public bool launcherCanBreak = false;
	public float acumSlowDuration = 0.2f;
	public WeakSpot[] weakSpots;
	public bool weakSpotsMultiHit = true;
	public bool ignoreWeakSpots = false;
	public PlayableCharacters vulnerableToChar = PlayableCharacters.Both;
	/// <summary>
	/// Set in Awake: true only when weak spots exist and ignoreWeakSpots is off, so that
	/// WeakSpotHit then demands a hit from an unblocked weak point.
	/// </summary>
	protected bool damageFromWeakSpotsOnly = false;
	protected bool breakable = true;
	protected bool parrying = false;
	protected LevelEnemies lvlEnemies;
	protected MouseCamera mouseCam;
	public bool vulnerableToMagic = true;
	public bool vulnerableToPhysical = true;
	protected bool acumulaDanyo = false;
	/// <summary>
	/// Starts at -1 so the first WeakSpotDamage call passes the repeat check unless its hitNum is
	/// also -1.
	/// </summary>
	protected int lastHitNum = -1;
	protected PersistentData pData;
	protected bool forceHard = false;
	public 	MaterialFader[] matFader;
	protected 	GameObject invulSpotEff;
	bool canControl = true;
	
	protected	bool blocking = false;
	
	
	/// <summary>
	/// The setter calls ControlStopped every time false is assigned, even if control was already
	/// off.
	/// </summary>
	public bool CanControl
	{
		get
		{
			return canControl;
		}
		set
		{
			canControl = value;
			if (!canControl)
				ControlStopped();
		}
	}
	
	public	abstract	void SetInvulnerable(bool b);
	
	public abstract bool IsInvulnerable();
	
	public abstract bool IsDead();
	
	protected abstract void StartDead();

	protected	abstract	void HardHurt();
	
	protected	abstract	void MinorHurt();
	
	protected	abstract	void LauncherHurt();
	
	protected abstract void ApplyDamage2(DamageInfo dmInfo);
	
	protected abstract void ActivateAnimCondition(string condition);
	
	protected abstract AnimationController GetAnimController();
		
	protected abstract bool InvulnerableToProjectiles();
	
	protected abstract void OnHitEffects(DamageInfo dmInfo);
	
	
	
	/// <summary>
	/// Caches the shared singletons; weakSpots must be non-null because its Length is read. Faders
	/// are collected from children only when none were assigned.
	/// </summary>
	void Awake()
	{
		pData = PersistentData.FindPersistenData();
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		mouseCam = MouseCamera.GetMouseCamera();
		damageFromWeakSpotsOnly = weakSpots.Length > 0 && !ignoreWeakSpots;
		if (matFader == null || matFader.Length == 0)
		{
			matFader = gameObject.GetComponentsInChildren<MaterialFader>();
		}
	}
	
	public virtual void Start()
	{
		// Repeats the Awake lookups at Start, so the cached references and the weak-spot flag are
		// taken again.
		Awake ();
	}

    public bool IsCommand(string sCommand)
    {
		if (!CanControl)
			return false;
		
        return _IsCommand(sCommand);
    }

	public bool IsKey(string keyName)
	{
		return GetKey(keyName, PressStyle.ANY);
	}
	
	public bool GetKey(string keyName, PressStyle pressStyle)
	{
		return GetKey(keyName, pressStyle, false);
	}

	/// <summary>
	/// With ignoreIfControlable true the key is read even while control is disabled.
	/// </summary>
	public bool GetKey(string keyName, PressStyle pressStyle, bool ignoreIfControlable)
	{
		if (! (CanControl || ignoreIfControlable))
			return false;
		
		return pData.GetKey(keyName, pressStyle);
	}

	public float PadAxis(string keyName)
	{
		if (!CanControl)
			return 0f;
		
		return pData.PadAxis(keyName);
	}
	
	public bool GetKeyWithoutPad(string keyName, PressStyle pressStyle)
	{
		if (!CanControl)
			return false;
		
		return pData.GetKeyWithoutPad(keyName, pressStyle);
	}
	
	public bool GetPadOnlyKey(string keyName, PressStyle pressStyle)
	{
		if (!CanControl)
			return false;
		
		return pData.GetPadKey(keyName, pressStyle );
	}
    
	
    public virtual bool ProcessCommand(string sCommand)
    {
        return false;
    }
	
	protected virtual bool _IsCommand(string sCommand)
	{
		// These two command names always succeed without looking up any condition, though
		// IsCommand still requires CanControl first.
		if (sCommand == "true" || sCommand == "verdad")
			return true;
		
		return _IsCommand(sCommand, true);
	}

	protected virtual bool _IsCommand(string sCommand, bool useOnPressAndRelease)
	{
		// The first command with a matching name decides the result; later duplicates are never
		// checked and an unknown name gives false.
		foreach( ActionCommand command in commands)
		{
			if( command.name == sCommand )
			{
				return checkCmdConditions(command);
			}
		}
		return false;
	}

	/// <summary>
	/// Each condition set is an AND of its keys and the sets are ORed: with sets {A,B} and {C},
	/// holding only C satisfies the command, holding only A does not. Keys are read straight from
	/// pData, bypassing CanControl.
	/// </summary>
	public bool checkCmdConditions(ActionCommand cmd)
	{
		foreach(CmdCondition cond in cmd.condition)
		{
			// A set with no keys starts false, so it can never satisfy the command.
			bool bAllConds = cond.keyNames.Length > 0;
			for( int i = 0; i < cond.keyNames.Length; i++)
			{
				PressStyle pressStyle = PressStyle.ANY;
				// When pressStyle is shorter than keyNames, the remaining keys use PressStyle.ANY.
				if (cond.pressStyle.Length > i)
					pressStyle = cond.pressStyle[i];
				
				if (! pData.GetKey(cond.keyNames[i], pressStyle ) )
				{
					bAllConds = false;
					break; //*** NOT ALL CONDITIONS OF THIS SET ARE SATISFIED
				}
			}
			if (bAllConds)
				return true; //*** ALL CONDITIONS OF THIS SET ARE SATISFIED
		}
		
		return false;
	}
	
	public virtual string[] GetQueryCommands()
	{
		return null;
	}
	
	public virtual int GiveMeInt(string sType)
	{
		return NOT_DEFINED_INT;
	}
	
	protected bool IsFading()
	{
		foreach(MaterialFader m in matFader)
		{
			if (m.IsFading()) return true;
		}
		return false;
	}
	
	protected bool IsDissolving()
	{
		foreach(MaterialFader m in matFader)
		{
			if (m.IsDissolving()) return true;
		}
		return false;
	}
	
	protected virtual void Fade(float speed)
	{
		Fade(speed, true);
	}
	
	protected virtual void Fade (float speed, bool onlyIfSameStart)
	{
		Fade(speed, onlyIfSameStart, false, false);
	}
	
	/// <summary>
	/// Fade-outs (speed at or below 0) are always allowed; a fade-in needs the character alive
	/// unless forced.
	/// </summary>
	protected virtual bool CanFade(float speed, bool forced)
	{
		return speed <= 0f || !IsDead() || forced;
	}
	
	/// <summary>
	/// Positive speed fades in, negative fades out, and the magnitude is the rate, as the FadeIn
	/// and FadeOut helpers below show.
	/// </summary>
	protected virtual void Fade (float speed, bool onlyIfSameStart, bool includeAll, bool forced)
	{
		if (CanFade(speed, forced))
		{
			if (matFader == null || matFader.Length == 0)
			{
				matFader = gameObject.GetComponentsInChildren<MaterialFader>();
			}

			foreach(MaterialFader m in matFader)
			{
				if (m.gameObject.activeSelf)
				{
					if (m.useOnFadeOut || includeAll)
					{
						m.Fade(speed,onlyIfSameStart);
					}
				}
			}

			// The first fader is faded even when its object is inactive, but skipped if the loop
			// already started it fading.
			if (matFader.Length > 0)
			{
				if (matFader[0].useOnFadeOut || includeAll)
				{
					if (!matFader[0].IsFading())
					{
						matFader[0].Fade(speed, onlyIfSameStart);
					}
				}
			}

			// Tells subclasses whether the fade is inward (true) or outward.
			RemoveOnFade(speed > 0f);
		}
	}
	
	public virtual void RemoveOnFade(bool newState)
	{
		
	}
	
	public bool IsFaded()
	{
		foreach(MaterialFader m in matFader)
		{
			if (m.gameObject.activeSelf)
				if (m.IsFaded()) return true;
		}
		return false;
	}

	protected	void FadeIn()
	{
		Fade(1f);
	}

	/// <summary>
	/// includeAll also reaches faders whose useOnFadeOut is off.
	/// </summary>
	protected	void FullFadeOut()
	{
		Fade(-1f, true, true, false);
	}
	
	protected	void FadeOut()
	{
		Fade(-1f);
	}
	
	protected	void FastFadeIn()
	{
		Fade(3f);
	}
	
	protected	void FastFadeOut()
	{
		Fade(-3f);
	}
	
	protected	void ReallyFastFadeIn()
	{
		Fade(6f);
	}

	protected	void ReallyFastFadeOut()
	{
		Fade(-6f);
	}

	protected	void MassivelyFastFadeOut()
	{
		Fade(-10f);
	}
	
	public	void InstantFadeIn()
	{
		Fade(100f);
	}

	public	void InstantFadeOut()
	{
		Fade(-100f);
	}
	
	protected	void Rim(float speed, int matNum)
	{
		foreach(MaterialFader m in matFader)
		{
			if (m.gameObject.activeSelf)
				m.Rim(speed, matNum);
		}
	}
	
	protected	void Rim(float speed)
	{
		// -1 is passed through to MaterialFader.Rim as the material index.
		Rim(speed, -1);
	}
	
	public void Rim()
	{
		Rim(10f);
	}
	
	protected	void Dissolve(float speed)
	{
		Dissolve(speed, true);
	}
	
	protected	void Dissolve(float speed, bool restoreMat)
	{
		// Unlike Fade and Rim, this reaches inactive faders too.
		foreach(MaterialFader m in matFader)
		{
			m.Dissolve(speed, restoreMat);
		}
	}
	
	public void Dissolve()
	{
		Dissolve(-2.5f);
	}
	
	/// <summary>
	/// Clears invulnerability and sets bApplyAlways so that IsVulnerable, CanApplyDamage and
	/// OnHitAllowed all pass whatever the character's state.
	/// </summary>
	public void KillMe()
	{
		SetInvulnerable(false);
		DamageInfo damage =new DamageInfo(8000000f, AttackType.HARD);
		damage.bApplyAlways = true;
		SendMessage("ApplyDamage", damage);
	}
	
	public void Invulnerable()
	{
		SetInvulnerable(true);
	}
	
	public void Vulnerable()
	{
		SetInvulnerable(false);
	}
	
	protected virtual void BlockAttack(DamageInfo dmInfo)
	{
		ForceAnimCondition("block", "parry");
	}

	protected	void ForceAnimCondition(string condition)
	{
		GetAnimController().ForceAnimCondition(condition);
	}
	
	protected	void ForceAnimCondition(string condition, string animTriggered)
	{
		GetAnimController().ForceAnimCondition(condition, animTriggered);
	}

	public	void SetIninterruptible()
	{
		bNoInterrupt = true;
	}
	
	public	void SetInterruptible()
	{
		bNoInterrupt = false;
	}
	
	public	void SetAcumulacion(bool b)
	{
		acumulaDanyo = b;
	}
	
	public	void SetBreakable(bool b)
	{
		breakable = b;
	}
	
	public virtual bool IsBreakable(DamageInfo dmInfo)
	{
		return breakable;
	}
	
	public	void SetParry(bool b)
	{
		parrying = b;
	}
	
	public	void SetBlock(bool b)
	{
		blocking = b;
	}
	
	public	void AffectedByErgo()
	{
		vulnerableToChar = PlayableCharacters.Ergo;
	}

	public	void AffectedByBearer()
	{
		vulnerableToChar = PlayableCharacters.Bearer;
	}
	
	public	void AffectedByBoth()
	{
		vulnerableToChar = PlayableCharacters.Both;
	}
	
	public	void AffectedByRandom()
	{
		// Even split: a roll below 0.5 picks Bearer, otherwise Ergo.
		if (Random.Range(0f, 1f) < 0.5f)
		{
			AffectedByBearer();
		}
		else
		{
			AffectedByErgo();
		}
	}
	
	/// <summary>
	/// Turns to face the attacker on the horizontal plane: the reversed hit direction is used
	/// first, the sender's position only when no direction is given; with neither, rotation is
	/// unchanged.
	/// </summary>
	protected virtual void Reencararse(DamageInfo dmgInfo)
	{
		if (dmgInfo.hitDirection != Vector3.zero)
		{
			Vector3 applierDirection = dmgInfo.hitDirection * -1f;
			applierDirection.y = 0;
			
			transform.rotation = Quaternion.LookRotation(applierDirection);
			return;
		}
		
		if (dmgInfo.gobjSender != null)
		{
			Vector3 applierPos = dmgInfo.gobjSender.transform.position;
			applierPos.y = transform.position.y;
			
			transform.rotation = Quaternion.LookRotation( applierPos - transform.position );
			return;
		}
	}
	
	protected	virtual 	bool MinTimeToGetHurt(DamageInfo dmInfo)
	{
		return true;
	}
	
	protected 	virtual void AcumulaOnHit()
	{
		// Stopping first restarts the slow window, so repeated hits extend it to acumSlowDuration
		// after the latest hit.
		StopCoroutine("restoreAcumSpeed");
		StartCoroutine("restoreAcumSpeed");
	}
	
	IEnumerator restoreAcumSpeed()
	{
		StartAcumSlow();
		
		yield return 	new WaitForSeconds(acumSlowDuration);
		
		StopAcumSlow();
	}
	
	protected	virtual		void StartAcumSlow()
	{
		
	}
	
	protected	virtual		void StopAcumSlow()
	{
		
	}
	
	public virtual float GiveMeFloat(FloatCommandType sType)
	{
		return NOT_DEFINED_FLOAT;
	}
	
	
	void BulletTime()
	{
		lvlEnemies.BulletTime(0.05f,0f,0.02f,0.015f,1,true);
	}
	
	protected	void MegaShakeCamera()
	{
		mouseCam.SendMessage("StartShake", 0.0001f);
	}
	
	protected	void ShakeCamera()
	{
		mouseCam.SendMessage("StartShake", 0.05f);
	}
	
	protected	void SoftShakeCamera()
	{
		mouseCam.SendMessage("StartShake", 0.4f);
	}
	
	protected	virtual		bool	IsVulnerable(DamageInfo dmInfo)
	{
		// Blocks damage while invulnerable, and for onlyGrounded hits while not grounded;
		// bApplyAlways overrides both.
		return 	(!IsInvulnerable() && (!dmInfo.onlyGrounded || GetAnimController().getJumpState() == JumpState.Grounded)) || dmInfo.bApplyAlways;
	}
	
	/// <summary>
	/// With weakSpotsMultiHit off, a second weak spot reporting the same hitNum, such as 5 then 5,
	/// is ignored, so one swing damages once.
	/// </summary>
	public	void	WeakSpotDamage(DamageInfo dmInfo)
	{
		if (weakSpotsMultiHit || dmInfo.hitNum != lastHitNum)
		{
			StartCoroutine(ApplyDamage(dmInfo));
		}
		
		//*** Lo ponemos aqui para asegurate de que siempre se actualiza aunque haya falso positivo.
		lastHitNum = dmInfo.hitNum;
	}

	
	protected	bool	IsBreaker(AttackType type)
	{
		return AttackType.BREAKER == type || AttackType.BREAKERLAUNCHER == type || AttackType.BREAKERSOFT == type;
	}
	
	protected	virtual bool CanApplyDamage(DamageInfo dmInfo, bool weakSpotHit, bool blockedAttack)
	{
		// Because && binds tighter than ||, this reads ((not parrying and not blocked) or
		// breakable breaker) and right character and affected type and weak spot hit, or
		// bApplyAlways. A blocked BREAKER against a breakable target still deals damage.
		return (!parrying && !blockedAttack || IsBreaker(dmInfo.attackType) && IsBreakable(dmInfo)) && CorrectCharacter() && IsAffectedByDamageType(dmInfo) && weakSpotHit || dmInfo.bApplyAlways;
	}

	public IEnumerator ApplyDamage(DamageInfo dmInfo)
	{	
		// A projectile-immune target with an effect only shows that effect; if the effect is null,
		// the normal damage path runs.
		if (InvulnerableToProjectiles() && dmInfo.invulnerableHitEffect != null)
		{
			Instantiate( dmInfo.invulnerableHitEffect, dmInfo.hitPoint, transform.rotation * dmInfo.invulnerableHitEffect.transform.rotation );
		}
		else
		if (IsVulnerable(dmInfo) && MinTimeToGetHurt(dmInfo))
		{
			bool weakSpotHit = WeakSpotHit(dmInfo);
			
			bool blockedAttack = BlockedAttack(dmInfo);
			
			if (CanApplyDamage(dmInfo, weakSpotHit, blockedAttack))
			{
				ApplyDamage2(dmInfo);
			}
			
			// Accumulation slowdown runs for any hit except a breaker that can break this target,
			// and even when no damage was applied.
			if (acumulaDanyo && (!IsBreaker(dmInfo.attackType) || !IsBreakable(dmInfo)))
			{
				AcumulaOnHit();
			}
			
			if (OnHitAllowed(dmInfo,weakSpotHit))
			{
				OnHit();
				Reencararse(dmInfo);
			}
			
			if (weakSpotHit && CorrectCharacter() && (dmInfo.attackType != AttackType.NONE || IsDead()))
			{
				OnHitEffects(dmInfo);
			}
			
			// A damaging hit destroys any lingering parry effect and spawns the hit particle; a
			// parried or blocked hit shows the parry particle instead.
			if (dmInfo.attackType != AttackType.NONE || IsDead())
			{
				if ((!parrying && !blockedAttack || IsBreaker(dmInfo.attackType) && IsBreakable(dmInfo))
					&& weakSpotHit && CorrectCharacter() && IsAffectedByDamageType(dmInfo))
				{
					if (invulSpotEff != null)
					{
						Destroy(invulSpotEff);
					}
					if (dmInfo.alternativeHitEffect != null)
					{
						Instantiate( dmInfo.alternativeHitEffect, dmInfo.hitPoint, transform.rotation * dmInfo.alternativeHitEffect.transform.rotation );
					}
					else
					{
						Instantiate( damageParticle, dmInfo.hitPoint, transform.rotation * damageParticle.transform.rotation );
					}
				}
				else if (ShowParryParticle())
				{
					InstantiateParryParticle(dmInfo);
				}
			}
			
			// Death is checked after damage so StartDead replaces any hurt reaction.
			if (IsDead())
			{
				StartDead();
			}
			else if (canBeInterrupted() 
				|| IsBreaker(dmInfo.attackType) && IsBreakable(dmInfo)
				|| dmInfo.attackType == AttackType.LAUNCHER && launcherCanBreak && IsBreakable(dmInfo))
			{
				if (weakSpotHit && CorrectCharacter() && IsAffectedByDamageType(dmInfo) && dmInfo.attackType != AttackType.NONE)
				{
					Impact(dmInfo, blockedAttack);
				}
			}
		}
		
		yield return 0;
	}
	
	protected virtual void InstantiateParryParticle(DamageInfo dmInfo)
	{
		if (parryParticle != null)
		{
			// Kept in invulSpotEff so the next hit that deals damage destroys it.
			invulSpotEff = Instantiate(parryParticle, (parryParticleCentered) ? transform.position + transform.TransformDirection(parryCenteredOffset) : dmInfo.hitPoint, transform.rotation * parryParticle.transform.rotation) as GameObject;
		}
	}
	
	public virtual bool WeakSpotHit(DamageInfo dmInfo)
	{
		// Without weak-spot-only damage every hit counts; otherwise the hit must come from a weak
		// point that is not blockedSpot.
		return (!damageFromWeakSpotsOnly || (damageFromWeakSpotsOnly && dmInfo.fromWeakPoint != null && !dmInfo.fromWeakPoint.blockedSpot));
	}
		
	protected	virtual bool BlockedAttack(DamageInfo dmInfo)
	{
		// With blockChance 0.3, a roll from 0 to 1 at or below 0.3 blocks, about three hits in
		// ten.
		return (blocking && blockChance > 0f)? Random.Range(0f, 1f) <= blockChance : false;
	}
	
	protected	virtual bool IsAffectedByDamageType(DamageInfo dmInfo)
	{
		// Damage types other than physical and magical always affect the target.
		return dmInfo.damageType == DamageType.PHYSICAL && vulnerableToPhysical 
			|| dmInfo.damageType == DamageType.MAGICAL && vulnerableToMagic 
			|| dmInfo.damageType != DamageType.PHYSICAL && dmInfo.damageType != DamageType.MAGICAL;
	}

	protected	virtual		bool	ShowParryParticle()
	{
		return true;
	}
	
	protected virtual void Impact(DamageInfo dmInfo, bool blockedAttack)
	{
		// Checked in order: a block reaction wins only if the character could be interrupted and
		// the hit is not a breaker that can break; HARD, forceHard or a breaking BREAKER with
		// breakerIsHard gives HardHurt.
		if (blockedAttack && canBeInterrupted() && (!IsBreaker(dmInfo.attackType) || !IsBreakable(dmInfo)))
		{
			BlockAttack(dmInfo);
		}
		else if (dmInfo.attackType == AttackType.HARD || forceHard || (dmInfo.attackType == AttackType.BREAKER && IsBreakable(dmInfo) && breakerIsHard))
		{
			HardHurt();
		}
		else if (dmInfo.attackType == AttackType.LAUNCHER || dmInfo.attackType == AttackType.BREAKERLAUNCHER)
		{
			// A launch cancels any running accumulation slowdown before the launcher reaction.
			StopCoroutine("restoreAcumSpeed");
			StopAcumSlow();
			
			LauncherHurt();
		}
		else if (dmInfo.attackType == AttackType.ACUMULATIONHIT)
		{
			AcumulaOnHit();
		}
		else
		{
			MinorHurt();
		}
	}
	
	protected	bool CorrectCharacter()
	{
		// Matches vulnerableToChar against the character in use; IsDlc makes every character
		// count.
		return (pData.IsDlc || vulnerableToChar == PlayableCharacters.Both || 
						(vulnerableToChar == PlayableCharacters.Bearer && pData.usingBearer)
						|| (vulnerableToChar == PlayableCharacters.Ergo && !pData.usingBearer));
	}
	
	protected	virtual		bool canBeInterrupted()
	{
		return (!bNoInterrupt && !acumulaDanyo && !parrying);
	}
	
	protected	virtual void OnHit()
	{
		// Runs the Awake lookups again if the faders were never gathered.
		if (matFader == null)
		{
			Awake();
		}
	}
	
	protected	void	SetInvulnerableToMagic()
	{
		vulnerableToMagic = false;
	}
	
	protected	void	SetVulnerableToMagic()
	{
		vulnerableToMagic = true;
	}
	
	protected	void	SetInvulnerableToPhysical()
	{
		vulnerableToPhysical = false;
	}
	
	protected	void	SetVulnerableToPhysical()
	{
		vulnerableToPhysical = true;
	}
	
	protected	void	FarCamera()
	{
		mouseCam.FarCamera(1);
	}
	
	protected	void	FarCameraFast()
	{
		mouseCam.FarCamera(1, 5f, 3f, 0.2f);
	}
	
	protected	void	SummonCamera()
	{
		mouseCam.SummonCamera(1, 4f);
	}
	
	protected	void	PriorizedSummonCamera()
	{
		mouseCam.SummonCamera(2, 5.5f);
	}
	
	protected	void	LongSummonCamera()
	{
		mouseCam.SummonCamera(1, 9f);
	}
	
	protected	void	NormalDistanceCamera()
	{
		mouseCam.RestoreDistance(1);
	}
	
	public	bool	OnHitAllowed(DamageInfo dmInfo, bool weakSpotHit)
	{
		// Hit reactions need the character to be interruptible or broken by a breaker, plus a weak
		// spot and the right character, or bApplyAlways; an attack of type NONE triggers them only
		// on death.
		return ((canBeInterrupted() || IsBreaker(dmInfo.attackType) && IsBreakable(dmInfo)) && weakSpotHit && CorrectCharacter() || dmInfo.bApplyAlways) 
			&& (dmInfo.attackType != AttackType.NONE || IsDead());
	}
	
	protected virtual void ControlStopped()
	{
		
	}
} //*** class
