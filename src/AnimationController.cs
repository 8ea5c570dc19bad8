/*
 * Runs a character's animation state each frame and moves it vertically. Update calls CheckAnim
 * and then ApplyGravity. CheckAnim reads the Animator's clip name and, when it changes, calls
 * setNewAnimationValues. That method flushes the old AnimInfo's pending windows, switches off its
 * weapon cubes, clears spent Animator conditions and measures the new clip. Then, as the clip time
 * in seconds passes each window's frame, the new AnimInfo's defenses, hit cubes, sounds, messages,
 * effects, combo cancels, skills, transformation and costs fire. Every Animator bool this code
 * sets to true is recorded in lastCondition so it can be cleared later, and subclasses supply the
 * resource checks, loops and facing.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PathologicalGames;

/// <summary>
/// Abstract base: subclasses decide loop handling, resource requirements, cost payment, facing,
/// hidden state and whether transformation is allowed.
/// </summary>
public abstract class AnimationController : MonoBehaviour
{
	/// <summary>
	/// Per-animation data, looked up by clip name in FindListItem; when two entries share a name
	/// the first one wins.
	/// </summary>
	public AnimInfo[] arrAnimInfo;

	public SkillWindow[] neutralSkills;
	public SkillWindow[] comboSkills;
	public SkillWindow[] airSkills;

	public float rotationSpeed = 25;
	/// <summary>
	/// Taken from currAnimInfo.rotationSpeed at the index of the first rotation range that holds
	/// the current clip time, and set to 0 outside every range.
	/// </summary>
	protected float animRotationMult = 1;
	public float gravity = 60;
	public float maxFallSpeed = 20;
	public float minVerticalSpeed = -0.5f;
	public bool rotateAlsoY = false;
	public AudioClip skillBlockedSound;

	public bool JustJumped { get { return this.justJumped; } }

	protected Animator animator;
	protected string lastAnim = string.Empty;
	protected string previousAnim = string.Empty;
	/// <summary>
	/// Clip time in seconds at the last processed frame. Reset to -1 on each animation change so
	/// windows at time 0 fire on the first frame, and compared with the new time to detect a wrap.
	/// </summary>
	protected float lastAnimTime = -1;
	/// <summary>
	/// When it equals the name CheckAnim reads, setNewAnimationValues runs again even though the
	/// clip name has not changed; ForceAnimCondition sets it and setNewAnimationValues clears it.
	/// </summary>
	private string newAnimForced = string.Empty;
	private AnimatorStateInfo currAnimState;
	protected JumpState jumpState = JumpState.Grounded;
	public float jumpHeight = 6;
	public float jumpSpeed = 50;
	protected AnimInfo currAnimInfo;
	public float acumSlowPercent = 0.25f;
	/// <summary>
	/// Clip length captured when the animation is entered; CheckAnim multiplies it by the
	/// fractional normalized time to get seconds.
	/// </summary>
	private float clipTime = 0;
	/// <summary>
	/// Gathered during a frame by PushPosition, then added to the move and zeroed by ApplyGravity.
	/// </summary>
	protected Vector3 pushMov = Vector3.zero;
	protected float gravityMult = 1;
	/// <summary>
	/// Time.time when a gravity modifier was applied; ApplyGravity blends the scaled fall speed in
	/// over 0.5 s from this moment.
	/// </summary>
	protected float alteredGravityAt = -1;
	/// <summary>
	/// Animator bool names this controller has set to true. SetLastCondition appends,
	/// RemoveLastCondition shrinks and CheckLastConditions rebuilds it; duplicates are allowed.
	/// </summary>
	protected string[] lastCondition;

	protected CommandController commandController;
	protected CharacterController charController;
	protected float verticalSpeed = 0.0f;
	protected float startJumpHeight = 0;
	protected CollisionFlags collisionFlags;

	protected Transform target;
	protected Transform lastClosestTarget = null;
	protected Transform closestTarget;

	/// <summary>
	/// An explicit target takes precedence; otherwise closestTarget is returned, which may be null.
	/// </summary>
	public virtual Transform currentTarget {
		get {
			if (target != null)
				return this.target;
			else
				return this.closestTarget;
		}
	}

	/// <summary>
	/// Fallback states forced by a transformation attempt whose sphere is not active, picked by the
	/// sphere's isAir flag.
	/// </summary>
	public string lastAirCombo = "aircombo3";
	public string lastGroundCombo = "combo3";
	/// <summary>
	/// Set by ForceAnimCondition when the animation it targets is already playing, so CheckAnim
	/// re-enters that animation when its clip wraps.
	/// </summary>
	protected bool forceOnLoop = false;

	protected bool allowsRotation = false;
	protected bool autoRotates = false;

	protected bool firstJump = true;
	protected bool acumSlow = false;

	// Quem está me empurrando
	protected GameObject pushRef = null;

	/// <summary>
	/// Random offset in [-fAnimSpRange, fAnimSpRange], drawn once on each animation entry and added
	/// to the base speed.
	/// </summary>
	protected float speedRangeUsed = 0;
	protected bool justJumped = false;

	public string[] hurtConditions;
	public string[] chargedConditions;

	public Transform alternativeRefPoint;
	public bool ignoreRepeller = false;

	protected LevelEnemies lvlEnemies;
	protected PersistentData pData;
	protected int hitNum = 0;
	protected bool blockGravity = false;
	protected int chargedButtonPower = 0;
	/// <summary>
	/// While true, loop animations skip all window processing. It is set back to false on entry
	/// only when pData.IsDlc.
	/// </summary>
	private bool maxLoopsReached = false;
	/// <summary>
	/// False when Awake runs in the level named "Loading", and then Update does nothing.
	/// </summary>
	private bool updateIt = true;
	protected bool deathState = false;
	public bool checksHiddenState = false;

	protected bool allowedSkill0 = true;
	// apenas palys responses sound with logical time between plays
	protected float lastBlockedSound = -1;

	/// <summary>
	/// Index of the skill slot that last raised a skill condition; setNewAnimationValues passes it
	/// to ResetLoopState.
	/// </summary>
	protected int pressedSkill = -1;
	protected int chargingButton = -1;
	/// <summary>
	/// Matched to assignedSkills by position, so slot 2 is triggered only by the "skill2" command.
	/// </summary>
	protected string[] skillCmd = new string[]{ "skill0", "skill1", "skill2", "skill3" };
	public bool bigBoy = false;

	// Effects Save
	public static SpawnPool EffectPool {
		// Static and lazily fetched, so every controller shares one pool reference, looked up by
		// name on first access.
		get {
			if (effectsPool == null)
				effectsPool = PoolManager.Pools["Effect"];
			return AnimationController.effectsPool;
		}
	}

	private static SpawnPool effectsPool = null;
	private bool wasInTransition = false;

	#region Controll Physics

	public bool IsGrounded
	{
		get
		{
			// Needs a below-collision reported by the last CharacterController.Move and a jump
			// that is not rising, so the frame of MakeJump never reads as grounded.
			return (collisionFlags & CollisionFlags.Below) != 0 && jumpState != JumpState.GoingUp;
		}
	}

	public bool IsTouchingCeiling
	{
		get
		{
			return ((collisionFlags & CollisionFlags.Above) != 0	);
		}
	}

	#endregion

	// Use this for initialization
	public void Awake()
	{
		// Animator is looked up in children; every other component is on this object.
		// GetRefTransform relies on the fallback below.
		CheckAnimator();
		this.commandController = this.GetComponent<CommandController>();
		this.charController = this.GetComponent<CharacterController>();
		this.lvlEnemies = LevelEnemies.GetLevelEnemies();
		pData = PersistentData.FindPersistenData();
		if (this.alternativeRefPoint == null)
			this.alternativeRefPoint = this.transform;


		// Turns off every weapon cube and clears skill slots that are no longer allowed before the
		// first Update.
		RestoreDefaultValues();

		updateIt = Application.loadedLevelName != "Loading";
	}

	public string GetAnimName()
	{
		return currAnimInfo != null ? currAnimInfo.name : "NULL";
	}

	public string GetLastAnim()
	{
		return this.lastAnim;
	}
	/// <summary>
	/// Resets recorded conditions and forced state, disables all weapon cubes, and empties each
	/// assignedSkills slot whose condition does not match any allowedSkills entry.
	/// </summary>
	public void RestoreDefaultValues()
	{
		this.lastAnim = string.Empty;
		this.lastCondition = new string[0];
		this.newAnimForced = string.Empty;
		foreach (AnimInfo refInfo in arrAnimInfo)
		{
			foreach (HitWindow refWindow in refInfo.arrHitWnds)
				if (refWindow.gobjWeapon != null)
					refWindow.gobjWeapon.SetActive(false);
			// clears not allowed skills
			for (int i = 0; i < refInfo.assignedSkills.Length; i++)
			{
				SkillWindow currSkill = refInfo.assignedSkills[i];
				bool found = false;
				// Matched by condition string. A null slot never matches and stays null.
				foreach (SkillWindow allowedSkill in refInfo.allowedSkills)
					if (currSkill != null && currSkill.condition == allowedSkill.condition)
						found = true;
				if (!found)
					refInfo.assignedSkills[i] = null;
			}
		}

		this.lastCondition = new string[0];
	}

	public void CheckAnimator()
	{
		animator = GetComponentInChildren<Animator>();
	}

	// toca um som com o componente isSfx habilitado
	public void PlaySound(AudioClip sound, float volume = 1f, float pitch = 1f)
	{
		PlaySound(sound, volume, pitch, false);
	}

	/// <summary>
	/// Creates a fresh child object for each play and copies the 3D falloff settings from this
	/// object's AudioSource, which therefore must exist. Playback is handed to the PlaySound
	/// component and no reference is kept here.
	/// </summary>
	public void PlaySound(AudioClip sound, float volume, float pitch, bool isVoice )
	{
		GameObject objSound = new GameObject("Snd:" + sound.name);
		objSound.transform.parent = this.transform;
		objSound.transform.localPosition = Vector3.zero;

		AudioSource audioSource = objSound.AddComponent<AudioSource>();
		AudioSource currSfx = this.GetComponent<AudioSource>();
		// copia parametros do sonido do componente sfx
		PlaySound refSnd = objSound.AddComponent<PlaySound> ();
		refSnd.pitch = pitch;
		audioSource.minDistance = currSfx.minDistance;
		audioSource.maxDistance = currSfx.maxDistance;
		audioSource.rolloffMode = currSfx.rolloffMode;
		audioSource.spatialBlend = currSfx.spatialBlend;
		audioSource.spread = currSfx.spread;
		refSnd.playAudio = sound;
		refSnd.volume = volume;
		// Only the voice case changes the component's flags; otherwise its own defaults for isSfx
		// and isVoice stay.
		if (isVoice) {
			refSnd.isVoice = isVoice;
			refSnd.isSfx = false;
		}
		refSnd.destroyOnDisable = true;
		refSnd.destroyAfterSound = true;

		refSnd.PlayTheSound ();
	}

	/// <summary>
	/// Coroutine helper: waits the given scaled time, then destroys the object.
	/// </summary>
	IEnumerator DestroyIn(GameObject toDestroy, float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		Destroy(toDestroy);
	}

	// Update is called once per frame
	public void Update()
	{
		if (updateIt)
		{
			// CheckAnim runs first, so gravity blocking set on entering an animation already
			// applies to this frame's move.
			this.CheckAnim();
			this.ApplyGravity();
		}
	}

	public float GetAnimTime()
	{
		// Fraction of the current loop times the state length; for example normalizedTime 2.25
		// with a 1.2 s state gives 0.25 × 1.2 = 0.3 s.
		float tempo = this.currAnimState.normalizedTime - Mathf.Floor(this.currAnimState.normalizedTime);
		return tempo * this.currAnimState.length;
	}

	/// <summary>
	/// With a speed skill at level n ≥ 1 the speed comes from skillSpeeds[n-1], so level 2 reads
	/// index 1; otherwise fAnimSpeed is used.
	/// </summary>
	protected float GetAnimSpeed( AnimInfo currAnimInfo )
	{
		if (currAnimInfo.skillSpeed != SkillEnum.NoSkill)
		{
			LvlImprove skillLvl = pData.FindSphere(currAnimInfo.skillSpeed);
			if (skillLvl.nivel > 0)
				return currAnimInfo.skillSpeeds[skillLvl.nivel - 1];
		}
		return currAnimInfo.fAnimSpeed;
	}

	/// <summary>
	/// Per-frame core. It detects an animation change, sets the Animator speed, converts normalized
	/// time to seconds, and fires every window of currAnimInfo whose frame has been reached. Each
	/// window is marked checked so it fires once per pass through the clip.
	/// </summary>
	private void CheckAnim()
	{
		bool currTransition = false;
		string newAnim = getCurrAnim(out currTransition);
		// A change of clip name, or a forced re-entry of the same name, rebuilds the animation
		// state. lastAnim is assigned only afterwards, so setNewAnimationValues still sees the
		// previous name.
		if (this.lastAnim != newAnim || (newAnim == newAnimForced))
		{
			this.setNewAnimationValues(newAnim, currTransition);
		}
		lastAnim = newAnim;

		this.currAnimState = getCurrAnimState(currTransition);
		if (this.currAnimInfo != null)
		{
			// Base speed plus the random offset; for example 1.0 + 0.1 = 1.1, which acumSlow then
			// scales by acumSlowPercent to 0.275.
			this.animator.speed = GetAnimSpeed(currAnimInfo) + this.speedRangeUsed;
		}
		else
		{
			this.animator.speed = 1f;
		}

		if (acumSlow)
			this.animator.speed *= acumSlowPercent;
		
		// Uses clipTime from entry rather than the state length, so the seconds match the clip the
		// windows were authored against.
		float tempo = this.currAnimState.normalizedTime - Mathf.Floor(this.currAnimState.normalizedTime);
		float tempoEmSegundos = tempo * this.clipTime;

		// Force play on loop again
		if (this.lastAnimTime >= tempoEmSegundos && this.forceOnLoop) {
			this.setNewAnimationValues(newAnim, currTransition);
		}

		// Loops are processed until maxLoopsReached. Non-loop clips are processed only while time
		// advances, so a clip held at its last frame or wrapped back stops firing windows.
		if (this.currAnimInfo != null && 
		    ((currAnimInfo.isLoop && !maxLoopsReached) || (!currAnimInfo.isLoop && (tempoEmSegundos > this.lastAnimTime)))
			) {
			// Wrap detected: all windows become unchecked again, and loop counting advances
			// through NextLoop when loopNums is set.
			if (this.lastAnimTime > tempoEmSegundos) {
				currAnimInfo.SetUncheckeds();
				// Loop Chamado aqui
				if (currAnimInfo.loopNums > 0)
					NextLoop();
			}

			// Rola o personagem para qualquer lugar enquanto o frame atÃ©
			// animaÃ§Ã£o estÃ¡ rolando
			bool isRotating = false;
			// The first range that holds the current time supplies the multiplier, so overlapping
			// ranges resolve to the earlier index.
			if (currAnimInfo.allowsRotation != null) {
				for (int i = 0; i < currAnimInfo.allowsRotation.Length; i++) {
					FrameRange rotRange = currAnimInfo.allowsRotation [i];
					if (tempoEmSegundos >= rotRange.onFrame && tempoEmSegundos <= rotRange.offFrame) {
						animRotationMult = currAnimInfo.rotationSpeed [i];
						isRotating = true;
						break;
					}
				}
			}
			allowsRotation = isRotating;
			if( !allowsRotation )
			    animRotationMult = 0;

			// startup
			foreach (DefenseWindow refDef in this.currAnimInfo.uncheckedDef) {
				if (refDef.onFrame >= 0 && refDef.onFrame <= tempoEmSegundos) {
					this.UseDefense (refDef.defenseType);
					currAnimInfo.Check(refDef);
				}
			}

			// Verifica se estamos num frame que tem uma cubo de ataque ativado
			foreach (HitWindow hitWnd in this.currAnimInfo.arrHitWnds)
			{
				// The sphere level must equal skillLvlReq exactly, so a window for level 2 is
				// skipped at both level 1 and level 3.
				if (hitWnd.skillReq != SkillEnum.NoSkill && pData.FindSphere(hitWnd.skillReq).nivel != hitWnd.skillLvlReq)
					continue;
				
				bool active = false;

				foreach(FrameRange frameRange in hitWnd.frameRange )
					if (tempoEmSegundos >= frameRange.onFrame && tempoEmSegundos <= frameRange.offFrame)
					{
						active = true;
						break;
					}
				
				if (!active)
				{
					if ( hitWnd.gobjWeapon != null )
						hitWnd.gobjWeapon.SetActive(false);
				}
				else if (hitWnd.gobjWeapon != null)
				{
					// Only the inactive-to-active edge stamps the sender and a new hit number, so
					// one activation counts as one hit id. refreshWeapon instead toggles the cube
					// off and on every frame it stays inside the range.
					if( !hitWnd.gobjWeapon.activeSelf )
					{
						hitWnd.gobjWeapon.SetActive(true);
						// Define quem mandou o cubo na variável AttackInfo
						hitWnd.damageInfo.gobjSender = this.gameObject;
						this.hitNum++;
						hitWnd.damageInfo.hitNum = this.hitNum;
						hitWnd.damageInfo.messengerMult = MessengerMult();
						hitWnd.gobjWeapon.SendMessage("ActiveWeapon", hitWnd.damageInfo);
						if (hitWnd.sharedHit != null) {
							hitWnd.gobjWeapon.SendMessage("AddSharedRefAlsoOnShared", hitWnd.sharedHit);
						}
					} else if (hitWnd.refreshWeapon)
					{
						hitWnd.gobjWeapon.SetActive(false);
						hitWnd.gobjWeapon.SetActive(true);
					}
				}
			}
			
			// Toca som em um determinado frame
			// Sons devem ser locais, e não *globais* no artigo 
			// "emissor" (sounds são muito dependentes de quem os chama :D)
			if (currAnimInfo.arrSoundWnds != null && !IsHidden())
				foreach (SoundAnimWindow refSound in this.currAnimInfo.uncheckedSound)
				{
					if (tempoEmSegundos >= refSound.iFrame)
					{
						// Base pitch plus a symmetric random offset; base 1 with range 0.1 gives a
						// pitch between 0.9 and 1.1.
						float pitch = refSound.fPitchRange > 0 ? refSound.fPitchBase + UnityEngine.Random.Range(-1f, 1f) * refSound.fPitchRange : refSound.fPitchBase;
						PlaySound(refSound.acSound, refSound.fVolume, pitch);
						this.currAnimInfo.Check(refSound);
					}
				}

			// Cleared on every processed frame, so JustJumped stays true only until the frame
			// after MakeJump.
			justJumped = false;

			// Envia mensagem a um determinado frame
			if (currAnimInfo.arrMsgWnds != null)
				foreach (MessageAnimWindow refMsg in this.currAnimInfo.uncheckedMsg)
				{
					if (tempoEmSegundos >= refMsg.iFrame && refMsg.iFrame >= 0)
					{
						this.gameObject.SendMessage(refMsg.strMessage);
						this.currAnimInfo.Check(refMsg);
					}
				}

			// Ativa efeito em frame pré-definido
			if (this.currAnimInfo.arrEffWnds != null && !IsHidden())
				foreach (EffectWindow refEff in this.currAnimInfo.uncheckedEff)
				{
					// The window is checked even when the prefab is null or its conditions fail,
					// so a failed effect is dropped, not retried later in the pass.
					if (tempoEmSegundos >= refEff.iFrame)
					{
						if (refEff.effPrefab != null && MeetsConditions(refEff.conditions))
						{
							if (refEff.effParent != null)
							{
								// With a parent, position and rotation are local to that parent.
								// Without one, position is an offset along the reference point's
								// axes, and the caster's rotation is applied unless
								// ignoreCasterRotation is set.
								SpawnEffect(refEff.effPrefab, refEff.position, refEff.effPrefab.transform.rotation*refEff.rotation, refEff.effParent, refEff.setOrigen, refEff.sharedHit);
							}
							else
							{
								SpawnEffect(refEff.effPrefab, (GetRefTransform().position + GetRefTransform().TransformDirection(refEff.position)),
							            (refEff.ignoreCasterRotation)? refEff.effPrefab.transform.rotation*refEff.rotation : GetRefTransform().rotation*refEff.effPrefab.transform.rotation*refEff.rotation, null, refEff.setOrigen);
							}
						}
						this.currAnimInfo.Check(refEff);
					}
				}

			// Cancela comandos em frame préestabelecido
			foreach (CancelComboWindow cancel in this.currAnimInfo.arrComboWnds)
			{
				// A cancel fires only inside its window, on its command, with any required sphere
				// unlocked, and only if its Animator bool is not already true. Missing resources
				// play the blocked sound instead.
				if (tempoEmSegundos >= cancel.iOnFrame && tempoEmSegundos <= cancel.iOffFrame &&
					this.commandController.IsCommand(cancel.command))
				{
					if( cancel.skillReq == SkillEnum.NoSkill ||  pData.FindSphere(cancel.skillReq).nivel > 0 )
					{
						if (!this.animator.GetBool(cancel.sCancelCondition))
						{
							// While in death state, a deathAnim that can be afforded takes
							// priority and raises the deathskill bool with the cancel.
							if (deathState && !string.IsNullOrEmpty(cancel.deathAnim) && this.meetsRequeriments(cancel.deathAnim, 0, 0))
							{
								SetConditionState("deathskill", deathState);
								SetConditionState(cancel.sCancelCondition, true);
								this.SetLastCondition(cancel.sCancelCondition);
							}
							else if (string.IsNullOrEmpty(cancel.nextAnim) || this.meetsRequeriments(cancel.nextAnim, 0, 0))
							{
								if(pData.IsDlc)
									SetConditionState("deathskill", false);
								SetConditionState(cancel.sCancelCondition, true);
								this.SetLastCondition(cancel.sCancelCondition);
							}
							else
							{
								// aquele som pra falar que tá sem ki
								this.PlayBlockedSound();
								NotEnoughVisuals(cancel.nextAnim);
							}
						}
					}
				}
			}

			// Transformação
			if (TransformationAllowed() && this.commandController.IsCommand("transformation") &&
			    tempoEmSegundos >= currAnimInfo.transformWindow.frameRange.onFrame && tempoEmSegundos <= currAnimInfo.transformWindow.frameRange.offFrame)
			{
				// Succeeds without the sphere only when none is required or pData.isDemo is set.
				// Otherwise the air or ground finishing combo is forced, and a zero multiplier
				// makes both costs 0.
				bool letsTransform = currAnimInfo.transformWindow.sphereReq == SkillEnum.NoSkill || pData.FindSphere(currAnimInfo.transformWindow.sphereReq).IsActive() || pData.isDemo;
				string forcedAnim = letsTransform? currAnimInfo.transformWindow.forcedState : 
					pData.FindSphere(currAnimInfo.transformWindow.sphereReq).isAir? lastAirCombo : lastGroundCombo;
				
				float comboMult = letsTransform? getComboMult() : 0;
				float kiCost = currAnimInfo.transformWindow.kiCost * comboMult;
				float zeonCost = currAnimInfo.transformWindow.zeonCost * comboMult;
				
				if (this.otherRequeriments(forcedAnim, kiCost, zeonCost ))
				{
					// Before switching state, every pending ForceAlways window of the current
					// animation is fired, because the forced state change bypasses the exit
					// flushing that would otherwise run them.
					foreach (DefenseWindow refDef in this.currAnimInfo.uncheckedDef) {
						if (refDef.msgStyle == MsgStyle.ForceAlways)
						{
							this.UseDefense (refDef.defenseType);
							this.currAnimInfo.Check(refDef);
						}
					}
					
					if (!IsHidden())
					foreach (EffectWindow refEff in this.currAnimInfo.uncheckedEff)
					{
						if (refEff.effPrefab != null && refEff.msgStyle == MsgStyle.ForceAlways
						    && MeetsConditions(refEff.conditions))
						{
							if (refEff.effParent != null)
							{
								SpawnEffect(refEff.effPrefab, refEff.position, refEff.effPrefab.transform.rotation*refEff.rotation, refEff.effParent, refEff.setOrigen);
							}
							else
							{
								SpawnEffect(refEff.effPrefab, (GetRefTransform().position + GetRefTransform().TransformDirection(refEff.position)),
								            (refEff.ignoreCasterRotation)? refEff.effPrefab.transform.rotation*refEff.rotation : GetRefTransform().rotation*refEff.effPrefab.transform.rotation*refEff.rotation, null, refEff.setOrigen);
							}
							this.currAnimInfo.Check(refEff);
						}
					}
					if (!IsHidden())
					foreach (SoundAnimWindow refSound in this.currAnimInfo.uncheckedSound)
					{
						if (refSound.msgStyle == MsgStyle.ForceAlways)
						{
							float pitch = refSound.fPitchRange > 0 ? refSound.fPitchBase + UnityEngine.Random.Range(-1f, 1f) * refSound.fPitchRange : refSound.fPitchBase;
							PlaySound(refSound.acSound, refSound.fVolume, pitch);
							this.currAnimInfo.Check(refSound);
						}
					}
					foreach (MessageAnimWindow refMsg in this.currAnimInfo.uncheckedMsg)
					{
						if (refMsg.iFrame >= 0  && refMsg.msgStyle == MsgStyle.ForceAlways)
						{
							this.gameObject.SendMessage(refMsg.strMessage);
							this.currAnimInfo.Check(refMsg);
						}
					}
					this.TurnOffWeapons();
					// All hit cubes are already off at this point, so no attack carries over into
					// the transformation state.
					this.Transformation(forcedAnim, kiCost, zeonCost);
				}
				else 
				{
					this.PlayBlockedSound();
					this.NotEnoughVisuals(forcedAnim);
				}
			}
			
			// Comando de habilidade
			int skillButton = 0;
			// skillButton counts every slot, null ones included, so slot positions stay aligned
			// with skillCmd.
			foreach( SkillWindow skillWnd in currAnimInfo.assignedSkills)
			{
				if (skillWnd != null && tempoEmSegundos >= skillWnd.frameRange.onFrame && tempoEmSegundos <= skillWnd.frameRange.offFrame &&
				    this.commandController.IsCommand(skillCmd[skillButton]) && !string.IsNullOrEmpty(skillWnd.condition) && gameObject.activeSelf )
				{
					if (deathState && !string.IsNullOrEmpty(skillWnd.deathAnim) && this.meetsRequeriments(skillWnd.deathAnim, 0, 0))
					{
						SetConditionState("deathskill", deathState);
						SetConditionState(skillWnd.condition, true);
						this.SetLastCondition(skillWnd.condition);
						pressedSkill = skillButton;
					}
					else if (string.IsNullOrEmpty(skillWnd.nextAnim) || this.meetsRequeriments(skillWnd.nextAnim, 0, 0))
					{
						// Outside the death-anim branch, the DLC build sets deathskill only if the
						// character is in death state and the subclass accepts the death-bar
						// requirement.
						if(pData.IsDlc)
							SetConditionState("deathskill", deathState && this.meetsDeathbarRequeriments(skillWnd.nextAnim) );
						SetConditionState(skillWnd.condition, true);
						this.SetLastCondition(skillWnd.condition);
						pressedSkill = skillButton;
					}
					else
					{
						// aquele som pra falar que tá sem ki
						this.PlayBlockedSound();
						NotEnoughVisuals(skillWnd.nextAnim);
					}
				}
				skillButton++;
			}
			
			// Gasta ki ou zeon na hora especificada
			if (!currAnimInfo.triggeredCostsAndCd() && tempoEmSegundos >= this.currAnimInfo.frameTrigger)
			{
				currAnimInfo.ApplyCooldown();
				this.ConsumeCosts(KiCost(currAnimInfo), ZeonCost(currAnimInfo));
			}

			// Remembered so the next animation change can tell whether both frames belonged to a
			// transition.
			this.wasInTransition = currTransition;
			this.lastAnimTime = tempoEmSegundos;
		}
	}

	// Definição do custo em ki (reduzido por skills ou leveling)
	protected int KiCost(AnimInfo refAnim)
	{
		// Only nonzero costs are reduced. For example, ki 30 with the reducing sphere at level 2
		// costs reducedCosts[1].
		if (refAnim.ki > 0 && refAnim.costReducedBy != SkillEnum.NoSkill )
		{
			int nivel = pData.FindSphere(refAnim.costReducedBy).nivel;
			if ( nivel > 0 )
				return refAnim.reducedCosts[nivel - 1];
			else
				return refAnim.ki;
		}
		return refAnim.ki;
	}

	// Definição do custo em ziun (reduzido por skills ou leveling)
	protected int ZeonCost(AnimInfo refAnim)
	{
		// Reads the same reducedCosts table as KiCost, so one table serves whichever cost the
		// animation has.
		if (refAnim.zeon > 0 && refAnim.costReducedBy != SkillEnum.NoSkill)
		{
			int nivel = pData.FindSphere(refAnim.costReducedBy).nivel;
			if (nivel > 0)
				return refAnim.reducedCosts[nivel - 1];
			else
				return refAnim.zeon;
		}
		return refAnim.zeon;
	}

	protected virtual void NotEnoughVisuals(string nextAnim)
	{}

	private void PlayBlockedSound()
	{
		// Throttled so repeated blocked inputs play the sound at most once every 0.2 s.
		if( this.skillBlockedSound != null && Time.time > (lastBlockedSound + 0.2f))
		{
			lastBlockedSound = Time.time;
			PlaySound(this.skillBlockedSound, 1, 1);
		}
	}

	private void SetLastCondition(string condition)
	{
		Array.Resize(ref this.lastCondition, this.lastCondition.Length + 1);
		this.lastCondition[this.lastCondition.Length - 1] = condition;
	}

	/// <summary>
	/// Removes only the first match, swapping the last entry into its slot; for example [a,b,c]
	/// minus a becomes [c,b], so order is not kept.
	/// </summary>
	private void RemoveLastCondition(string condition)
	{
		int i = 0;
		foreach (string lastCond in this.lastCondition)
		{
			if (lastCond == condition )
			{
				this.lastCondition[i] = this.lastCondition[this.lastCondition.Length - 1];
				Array.Resize(ref this.lastCondition, this.lastCondition.Length - 1);
				break;
			}
			i++;
		}
	}

	/// <summary>
	/// Only layer 0 of the Animator is inspected, here and in both overloads below.
	/// </summary>
	public static bool isInState (Animator anim, string stateName)
	{
		return anim.GetCurrentAnimatorStateInfo(0).IsName (stateName);
	}
	public bool isInState (string stateName)
	{
		return animator.GetCurrentAnimatorStateInfo(0).IsName (stateName);
	}
	public bool isInState (string[] stateNames)
	{
		AnimatorStateInfo lastAnimState = animator.GetCurrentAnimatorStateInfo(0);
		foreach (string anim in stateNames) {
			if (lastAnimState.IsName (anim))
				return true;
		}
		return false;
	}
	private bool IsHurtAnim( string animName )
	{
		// The two built-in hurt names always count, along with any name listed in hurtConditions.
		if (animName == "hardhurt" || animName == "minorhurt")
			return true;
		foreach (string hurtAnimName in hurtConditions) {
			if (hurtAnimName == animName)
				return true;
		}
		return false;
	}

	// Muda os ataques possíveis na animação atual, reseta rotação, altura
	// adiciona poderes e modificadores de acordo com a habilidade
	protected virtual void setNewAnimationValues(string newAnim, bool useTransitionInfo)
	{
		newAnimForced = string.Empty;
		forceOnLoop = false;
		// reset rotation
		this.allowsRotation = false;
		this.autoRotates = false;

		if (currAnimInfo != null)
		{
			foreach (DefenseWindow refDef in this.currAnimInfo.uncheckedDef) {
				// ForceAlways windows always fire on exit. ForceIfNoHurt windows fire unless the
				// new animation is a hurt one, or both this change and the previous frame came
				// from a transition.
				if ((refDef.msgStyle == MsgStyle.ForceIfNoHurt && !IsHurtAnim(newAnim) && !(wasInTransition && useTransitionInfo)) ||
				    refDef.msgStyle == MsgStyle.ForceAlways)
				{
					this.UseDefense (refDef.defenseType);
					this.currAnimInfo.Check(refDef);
				}
			}
			if (!IsHidden())
			foreach (EffectWindow refEff in this.currAnimInfo.uncheckedEff) {
				if (refEff.effPrefab != null)
				{
					if ((refEff.msgStyle == MsgStyle.ForceIfNoHurt && !IsHurtAnim(newAnim) && !(wasInTransition && useTransitionInfo))  ||
					    refEff.msgStyle == MsgStyle.ForceAlways)
					{
						if (MeetsConditions(refEff.conditions)){
							if (refEff.effParent != null)
							{
								SpawnEffect(refEff.effPrefab, refEff.position, refEff.effPrefab.transform.rotation*refEff.rotation, refEff.effParent, refEff.setOrigen);
							}
							else
							{
								SpawnEffect(refEff.effPrefab, (GetRefTransform().position + GetRefTransform().TransformDirection(refEff.position)),
								            (refEff.ignoreCasterRotation)? refEff.effPrefab.transform.rotation*refEff.rotation : GetRefTransform().rotation*refEff.effPrefab.transform.rotation*refEff.rotation, null, refEff.setOrigen);
							}
							this.currAnimInfo.Check(refEff);
						}
					}
				}
			}
			if (!IsHidden())
			foreach (SoundAnimWindow refSound in this.currAnimInfo.uncheckedSound)
			{
				if ((refSound.msgStyle == MsgStyle.ForceIfNoHurt && !IsHurtAnim(newAnim) && !(wasInTransition && useTransitionInfo)) ||
				    refSound.msgStyle == MsgStyle.ForceAlways)
				{
					float pitch = refSound.fPitchRange > 0 ? refSound.fPitchBase + UnityEngine.Random.Range(-1f, 1f) * refSound.fPitchRange : refSound.fPitchBase;
					PlaySound(refSound.acSound, refSound.fVolume, pitch);
					this.currAnimInfo.Check(refSound);
				}
			}
			foreach (MessageAnimWindow refMsg in this.currAnimInfo.uncheckedMsg)
			{
				if (refMsg.iFrame >= 0)
				{
					if ((refMsg.msgStyle == MsgStyle.ForceIfNoHurt && !IsHurtAnim(newAnim) && !(wasInTransition && useTransitionInfo)) ||
					    refMsg.msgStyle == MsgStyle.ForceAlways)
					{
						this.gameObject.SendMessage(refMsg.strMessage);
						this.currAnimInfo.Check(refMsg);
					}
				}
			}
			//Desliga ataques
			foreach (HitWindow refWnd in this.currAnimInfo.arrHitWnds)
			{
				if (refWnd.gobjWeapon == null)
					continue;
				// Cubes not kept for newAnim are switched off. A kept cube with no NextAttackInfo
				// for newAnim stays active untouched.
				if (!refWnd.KeepCube(newAnim))
				{
					refWnd.gobjWeapon.SetActive(false);
				}
				else if (refWnd.NextAttackInfo(newAnim) != null)
				{
					AttackInfo refInfo = refWnd.gobjWeapon.GetComponent<AttackInfo>();
					bool fadeOut = true;
					
					// The keeper's AttackInfo inherits the enemies already hit, so the follow-up
					// does not hit them again. The cube stays on only if the keeper's AttackInfo
					// is the cube's own component.
					foreach (CubeKeeper currCube in refWnd.keepCubeOn)
					{
						if (currCube.animName == newAnim && currCube.weaponInfo != null)
						{
							currCube.weaponInfo.keepEnemiesOnActive = refInfo != null;
							if (currCube.weaponInfo == refInfo)
								fadeOut = false;
							if (refInfo != null)
								currCube.weaponInfo.CopyEnemiesHit(refInfo.GetEnemiesHit());
						}
					}

					if (fadeOut)
						refWnd.gobjWeapon.SetActive(false);
				}
			}
		}		

		// Looked up before currAnimInfo is replaced, because the loop below still needs the old
		// animation's combo windows.
		AnimInfo temp = FindListItem(newAnim);
		//Remove Conditions of the combos that lead to the new animation.
		if (currAnimInfo != null )
			foreach (CancelComboWindow refCmb in this.currAnimInfo.arrComboWnds)
			{
				if (refCmb.nextAnim == newAnim)
				{
					for (int i = 0; i < this.lastCondition.Length; i++)
					{
						if (refCmb.sCancelCondition == lastCondition[i])
						{
							// RemoveAnimCondition swaps the last entry into slot i and shrinks the
							// array, so i is stepped back to test the swapped-in entry; [x,y,z]
							// minus x leaves [z,y] with z re-examined at 0.
							RemoveAnimCondition(lastCondition[i]);
							i--;
						}
					}
				}
			}
		// During a transition the incoming clip is measured, otherwise the current one. If that
		// yields no clip or length 0 the other side is tried, and clipTime may still end at 0.
		AnimatorClipInfo[] useClipInfo = useTransitionInfo? animator.GetNextAnimatorClipInfo(0) : animator.GetCurrentAnimatorClipInfo(0);
		clipTime = useClipInfo.Length > 0 && useClipInfo[0].clip != null ? useClipInfo[0].clip.length : 0;
		if ( clipTime == 0 )
		{
			useClipInfo = useTransitionInfo? animator.GetCurrentAnimatorClipInfo(0) : animator.GetNextAnimatorClipInfo(0);
			clipTime = useClipInfo.Length > 0 && useClipInfo[0].clip != null ? useClipInfo[0].clip.length : 0;
		}
		currAnimInfo = temp;
		// Spent conditions are dropped only after currAnimInfo changes, since the hurt rules
		// compare each recorded condition against the animation now entered.
		lastCondition = CheckLastConditions(newAnim);
		

		// Reset time in the last animation clip length for possible
		// abrupt change in animation
		lastAnimTime = -1;
		speedRangeUsed = 0;

		if (currAnimInfo != null)
		{
			// Root motion handling
			ApplyRootMotion(currAnimInfo.bRootMotion);
			currAnimInfo.SetUncheckeds();
			this.FaceTarget(currAnimInfo.facesAtStart, currAnimInfo.hasRangedFacing );
			speedRangeUsed = UnityEngine.Random.Range(-1f, 1f) * currAnimInfo.fAnimSpRange;
			autoRotates = currAnimInfo.autoRotates;
			SetGravity(currAnimInfo.blockGravity);
			// The DLC build resets loop state for every loop animation; otherwise only animations
			// named in chargedConditions reset, and they always end on button release.
			if (pData.IsDlc)
			{
				maxLoopsReached = false;
				if (currAnimInfo.isLoop)
				{
					ResetLoopState(pressedSkill, currAnimInfo.terminateWhenButtonRelease);
				}
			}
			else 
			{
				foreach (string chargedCond in chargedConditions)
				{
					if (chargedCond == newAnim)
					{
						ResetLoopState(pressedSkill, true);
					}
				}
			}
		}
		// In the normal path lastAnim still holds the animation being left; in the forceOnLoop
		// re-entry both names are equal.
		previousAnim = lastAnim;
	}

	private void SetGravity(bool gravityState)
	{
		blockGravity = gravityState;
	}
	private void BlockGravity()
	{
		SetGravity(true);
	}
	private void UnblockGravity()
	{
		SetGravity(false);
	}

	protected virtual bool CheckCurrAnimResources()
	{
		return false;
	}

	// Desativa root motion para gerenciar o movimento manualmente para evitar
	// algumas bugiganguices na física
	protected virtual void ApplyRootMotion(bool bRoot)
	{
		this.animator.applyRootMotion = bRoot;
	}

	protected virtual bool IsFlying()
	{
		return false;
	}

	// Paraliza o som e efeito da animação atual
	public void CancelCurrAnimEffectsAndSounds()
	{
		if (currAnimInfo != null && !IsHidden() )
		{
			foreach (EffectWindow refEff in this.currAnimInfo.uncheckedEff) {
				if (refEff.effPrefab != null)
				{
					if ((refEff.msgStyle == MsgStyle.ForceIfNoHurt || refEff.msgStyle == MsgStyle.ForceAlways) )
					{
						if (MeetsConditions(refEff.conditions)){
							if (refEff.effParent != null)
							{
								SpawnEffect(refEff.effPrefab, refEff.position, refEff.effPrefab.transform.rotation*refEff.rotation, refEff.effParent, refEff.setOrigen);
							}
							else
							{
								SpawnEffect(refEff.effPrefab, (GetRefTransform().position + GetRefTransform().TransformDirection(refEff.position)),
								            (refEff.ignoreCasterRotation)? refEff.effPrefab.transform.rotation*refEff.rotation : GetRefTransform().rotation*refEff.effPrefab.transform.rotation*refEff.rotation, null, refEff.setOrigen);
							}
							this.currAnimInfo.Check(refEff);
						}
					}
				}
			}
			foreach (SoundAnimWindow refSound in this.currAnimInfo.uncheckedSound)
			{
				if (refSound.msgStyle == MsgStyle.ForceIfNoHurt || refSound.msgStyle == MsgStyle.ForceAlways)
				{
					float pitch = refSound.fPitchRange > 0 ? refSound.fPitchBase + UnityEngine.Random.Range(-1f, 1f) * refSound.fPitchRange : refSound.fPitchBase;
					PlaySound(refSound.acSound, refSound.fVolume, pitch);
					this.currAnimInfo.Check(refSound);
				}
			}
		}
	}

	// Cancela condições caso seja uma melhoria de algum ataque mais simples
	protected virtual string[] CheckLastConditions(string newAnim)
	{
		string[] newConditions = new string[0];
		foreach (string condition in this.lastCondition)
		{
			string currCondition = condition;
			if (condition == "minorhurt" && !IsFlying() && !animator.GetBool("grounded"))
			{
				currCondition = "hardhurt";
				this.SetConditionState(condition, false);
				this.SetConditionState(currCondition, true);
			}
			bool keep = HurtConditions(currCondition, newAnim);
			if (!string.IsNullOrEmpty(currCondition) && !keep )
				this.SetConditionState(currCondition, false);
			else if( keep )
			{
				Array.Resize(ref newConditions, newConditions.Length + 1);
				newConditions[newConditions.Length - 1] = currCondition;
			}
		}
		return newConditions;
	}


	/// <summary>
	/// Decides whether a recorded hurt condition stays raised after entering newAnim. A hurt
	/// condition ends once its own animation starts; for example, a recorded hardhurt is kept while
	/// "run" plays and dropped when "hardhurt" is entered.
	/// </summary>
	protected virtual bool HurtConditions(string markedCondition, string newAnim )
	{
		// if current hard hurt is minorHurt, pretend it is not hard hurt :D
		if (newAnim == "hardhurt" && markedCondition == "minorhurt")
			return false;

		// Hurt anims are exclusive, when one appear the other can only appear if
		// a new hard hurt animation is made or the new animation
		// is a minor hurt and the Animator is in the ground
		// turn off minor/hard hurt after jumping.
		bool keep = (markedCondition == "hardhurt" && newAnim != "hardhurt" ) ||
			(markedCondition == "minorhurt" && newAnim != "minorhurt" && (animator.GetBool("grounded") || IsFlying() )) ||
				((!IsFlying() && markedCondition == "minorhurt" && newAnim != "hardhurt" && !animator.GetBool("grounded" )));
		

		// Custom hurt names follow the same rule: they are kept until the animation with that name
		// starts.
		foreach (string hurtCndtion in hurtConditions)
		{
			keep |= (markedCondition == hurtCndtion && newAnim != hurtCndtion);
		}

		return keep;
	}

	protected virtual bool meetsDeathbarRequeriments(string animRef)
	{
		return false;
	}
	// Used for combo transformation
	protected virtual float getComboMult()
	{
		return 1;
	}

	/// <summary>
	/// Maps each defense type onto CommandController state; QuitarTodo resets invulnerability,
	/// accumulation and parry, and makes the character interruptible again.
	/// </summary>
	protected virtual void UseDefense(DefenseType def)
	{
		switch (def)
		{
			case DefenseType.Vulnerable:
			{
				commandController.SetInvulnerable(false);
				break;
			}
			case DefenseType.Invulnerable:
			{
				commandController.SetInvulnerable(true);
				break;
			}
			case DefenseType.Imparable:
			{
				commandController.SetIninterruptible();
				break;
			}
			case DefenseType.Parable:
			{
				commandController.SetInterruptible();
				break;
			}
			case DefenseType.Acumulacion:
			{
				commandController.SetAcumulacion(true);
				break;
			}
			case DefenseType.NoAcumulacion:
			{
				commandController.SetAcumulacion(false);
				break;
			}
			case DefenseType.Parada:
			{
				commandController.SetParry(true);
				break;
			}
			case DefenseType.NoParada:
			{
				commandController.SetParry(false);
				break;
			}
			case DefenseType.QuitarTodo:
			{
				commandController.SetAcumulacion(false);
				commandController.SetInvulnerable(false);
				commandController.SetParry(false);
				commandController.SetInterruptible();
				break;
			}
			case DefenseType.SoloBearer:
			{
				commandController.AffectedByBearer();
				break;
			}
			case DefenseType.SoloErgo:
			{
				commandController.AffectedByErgo();
				break;
			}
			case DefenseType.SoloRandom:
			{
				commandController.AffectedByRandom();
				break;
			}
			case DefenseType.SoloAmbos:
			{
				commandController.AffectedByBoth();
				break;
			}
			case DefenseType.Breakable:
			{
				commandController.SetBreakable(true);
				break;
			}
			case DefenseType.Unbreakable:
			{
					commandController.SetBreakable(false);
				break;
			}
			case DefenseType.Bloquea:
			{
				commandController.SetBlock(true);
				break;
			}
			case DefenseType.NoBloquea:
			{
				commandController.SetBlock(false);
				break;
			}
		}
	}

	/// <summary>
	/// Combo windows are searched before skill slots, and the first match decides, so a combo
	/// sharing a condition with a skill hides the skill.
	/// </summary>
	protected bool startsOnFrame0( string condition, AnimInfo checkAnimInfo )
	{
		foreach (CancelComboWindow refCombo in checkAnimInfo.arrComboWnds)
		{
			if (condition == refCombo.sCancelCondition)
			{
				return refCombo.iOnFrame == 0;
			}
		}
		if (checkAnimInfo.assignedSkills != null)
		foreach( SkillWindow refSkillW in checkAnimInfo.assignedSkills )
		{
			if( refSkillW != null && condition == refSkillW.condition )
			{
				return refSkillW.frameRange.onFrame == 0;
			}
		}
		return false;
	}

	/// <summary>
	/// Carries a command from currAnimInfo into checkAnimInfo. A combo condition re-raises every
	/// combo in the target with the same command that opens at frame 0, and a skill condition
	/// re-raises the target's skill in the same slot if it opens at 0. Raised names are appended to
	/// newConditions.
	/// </summary>
	protected bool commandFromBefore( string condition, AnimInfo checkAnimInfo, ref string[] newConditions )
	{
		bool changed = false;
		foreach (CancelComboWindow refLastCombo in this.currAnimInfo.arrComboWnds)
		{
			if (condition == refLastCombo.sCancelCondition)
			{
				foreach (CancelComboWindow refCheckCombo in checkAnimInfo.arrComboWnds)
				{
					if (refLastCombo.command == refCheckCombo.command && refCheckCombo.iOnFrame == 0)
					{
						this.SetConditionState(refCheckCombo.sCancelCondition, true);
						Array.Resize(ref newConditions, newConditions.Length + 1);
						newConditions[newConditions.Length - 1] = refCheckCombo.sCancelCondition;
						changed = true;
					}
				}
			}
		}
		if (this.currAnimInfo.assignedSkills != null && checkAnimInfo.assignedSkills != null)
		for (int skillButton = 0; skillButton < this.currAnimInfo.assignedSkills.Length; skillButton++)
		{
			SkillWindow lastSkillWnd = this.currAnimInfo.assignedSkills[skillButton];
			if (lastSkillWnd != null && condition == lastSkillWnd.condition)
			{
				if (checkAnimInfo.assignedSkills.Length > skillButton)
				{
					SkillWindow skillWnd = checkAnimInfo.assignedSkills[skillButton];
					if (skillWnd != null && skillWnd.frameRange.onFrame == 0)
					{
						this.SetConditionState(skillWnd.condition, true);
						Array.Resize(ref newConditions, newConditions.Length + 1);
						newConditions[newConditions.Length - 1] = skillWnd.condition;
						changed = true;
					}
				}
			}
		}
		return changed;
	}

	// Faz a animação do jump
	protected virtual void ApplyGravity()
	{
		// Apply gravity - _controller.isGrounded pode ser a melhor opção, mas há
		// certos bugs em slidings.
		if ((bool)this.charController)
		{
			// For example gravity 60 at deltaTime 0.02 removes 1.2 per frame; the clamp below
			// never lets the fall exceed maxFallSpeed.
			this.verticalSpeed -= (this.gravity * Time.deltaTime);
			if ( this.jumpState == JumpState.GoingUp )
			{
				// In the GoingUp state the speed is replaced by jumpSpeed every frame; a ceiling
				// contact switches to GoingDown with minVerticalSpeed instead.
				this.verticalSpeed = this.jumpSpeed;
				// Teste para impedir pulos no teto - funciona
				
				if (this.IsTouchingCeiling)
				{
					this.jumpState = JumpState.GoingDown;
					this.verticalSpeed = minVerticalSpeed;
				}
			}
			// Se já terminou o pulo (charController.isGrounded == true),
			// mudar estado para Grounded
			else if (this.charController.isGrounded)
			{
				this.verticalSpeed = minVerticalSpeed;
				this.jumpState = JumpState.Grounded;
			}
			
			// Blocking overrides every state and holds the speed at minVerticalSpeed.
			if (blockGravity )
			{
				this.verticalSpeed = minVerticalSpeed;
			}
			// Ajusta queda para velocidade máxima;
			Vector3 jumpVelocity = new Vector3(0, Mathf.Max(-this.maxFallSpeed, this.verticalSpeed), 0);
			
			if (jumpVelocity.y < 0 && this.gravityMult != 1)
			{
				// Gravidade alterada apenas quando queda - SlowFall
				jumpVelocity *= this.gravityMult;
				// The scaled fall is blended in from 0.05 over 0.5 s. Velocity -10 with mult 0.15
				// gives -1.5, and 0.25 s after the change the result is about -0.725; Lerp clamps,
				// so the full value holds after 0.5 s.
				float veloc = Mathf.Lerp(0.05f, jumpVelocity.y, (Time.time - alteredGravityAt)/ 0.5f );
				jumpVelocity.y = veloc;
			}
			// Aplica push do inimigo
			jumpVelocity += this.pushMov;
			
			// Way better to use Time.smoothDelta time but game
			// is having dificulties in dealing with lags... (Thus
			// kicking you on unknown locations sometimes O.O)
			float time = Time.deltaTime;
			
			if (charController.enabled)
				this.collisionFlags = charController.Move(jumpVelocity * time);
			// Push and its source are cleared even when the controller is disabled, so a push
			// lasts exactly one frame.
			this.pushMov = Vector3.zero;
			this.pushRef = null;
		}
	}

	// Empurra o player para o local que o inimigo quer
	public void PushPosition(Vector3 desplazamiento)
	{
		if (!bigBoy)
		{
		if (this.pushMov == Vector3.zero)
			this.pushMov = desplazamiento;
		else
		{
			if (Mathf.Abs(this.pushMov.x) < Mathf.Abs(desplazamiento.x))
				this.pushMov.x = desplazamiento.x;
			if (Mathf.Abs(this.pushMov.z) < Mathf.Abs(desplazamiento.z))
				this.pushMov.z = desplazamiento.z;
		}
		}
	}

	private void ForceDown()
	{
		this.jumpState = JumpState.GoingDown;
	}

	public void TurnOffWeapons()
	{
		if (this.currAnimInfo != null)
			foreach (HitWindow refWnd in this.currAnimInfo.arrHitWnds)
				if (refWnd.gobjWeapon != null)
					refWnd.gobjWeapon.SetActive(false);
	}

	// Enfim o push
	public void PushPosition(Vector3 desplazamiento, GameObject fromHere)
	{
		if (!bigBoy)
		{
			PushPosition (desplazamiento);
			this.pushRef = fromHere;
		}
	}

	/// <summary>
	/// Linear search by name; returns null for an unknown name or a null array.
	/// </summary>
	public AnimInfo FindListItem(string sName)
	{
		if( arrAnimInfo != null )
		foreach (AnimInfo info in this.arrAnimInfo)
		{
			if (info.name == sName)
			{
				return info;
			}
		}
		return null;
	}

	float getAnimFrameRate()
	{
		// Frame rate of the first current clip, or 30 when no clip is playing.
		foreach( AnimatorClipInfo refClipInfo in animator.GetCurrentAnimatorClipInfo(0))
		{
			return refClipInfo.clip.frameRate;
		}
		return 30f;
	}

	AnimationClip getCurrClip()
	{
		foreach( AnimatorClipInfo refClipInfo in animator.GetCurrentAnimatorClipInfo(0))
		{
			return refClipInfo.clip;
		}
		return null;
	}

	/// <summary>
	/// The current clip wins. The incoming clip is used only when no current clip exists during a
	/// transition; otherwise lastAnim is returned, so CheckAnim sees no change.
	/// </summary>
	string getCurrAnim( out bool returnedTransition )
	{
		foreach( AnimatorClipInfo refClipInfo in animator.GetCurrentAnimatorClipInfo(0))
		{
			returnedTransition = false;
			return refClipInfo.clip.name;
		}

			if (animator.IsInTransition(0))
			{
				foreach( AnimatorClipInfo refClipInfo in animator.GetNextAnimatorClipInfo(0))
				{
				returnedTransition = true;
				return refClipInfo.clip.name;
				}
			}

		returnedTransition = false;
		return lastAnim;
	}

	// Remove um item do animationArray
	public void Remove(string animName)
	{
		this.arrAnimInfo = ListRemove(this.arrAnimInfo, FindListItem(animName));
	}

	/// <summary>
	/// Copies around the removed slot; removing index 1 from four entries copies index 0, then
	/// indexes 2–3 into 1–2. A null, empty or unmatched input returns the same array.
	/// </summary>
	protected AnimInfo[] ListRemove(AnimInfo[] arrSrc, AnimInfo removeInfo)
	{
		int currLength = arrSrc != null ? arrSrc.Length : 0;

		if (currLength == 0) return arrSrc;

		AnimInfo[] arrNewSrc = new AnimInfo[currLength - 1];
		int pos = Array.IndexOf(arrSrc, removeInfo);
		if (pos == -1)
			return arrSrc;
		Array.Copy(arrSrc, 0, arrNewSrc, 0, pos);
		Array.Copy(arrSrc, pos + 1, arrNewSrc, pos, currLength - (pos + 1));

		return arrNewSrc;
	}

	/// <summary>
	/// Returns the existing entry for the name, or appends a new AnimInfo to arrAnimInfo and
	/// returns it.
	/// </summary>
	public AnimInfo ObtainOrCreateAnimInfo(string animName)
	{
		foreach (AnimInfo info in this.arrAnimInfo)
		{
			if (info.name == animName)
			{
				return info;
			}
		}
		// cria nova animação
		AnimInfo temp = new AnimInfo(animName);
		this.arrAnimInfo = ListAdd(this.arrAnimInfo, temp);
		return temp;
	}

	protected AnimInfo[] ListAdd(AnimInfo[] arrSrc, AnimInfo newInfo)
	{
		int currLength = arrSrc != null ? arrSrc.Length : 0;
		// Array.Resize on a null reference creates a new one-element array, so the first add needs
		// no special case.
		Array.Resize(ref arrSrc, currLength + 1);
		arrSrc[currLength] = newInfo;
		return arrSrc;
	}

	// Pega o estado da animação atual
	public AnimatorStateInfo getCurrAnimState(bool getFromTransition)
	{
		// The incoming state is returned only if a transition is really running; otherwise the
		// current state is returned.
		if (getFromTransition && animator.IsInTransition(0))
			return animator.GetNextAnimatorStateInfo(0);
		return animator.GetCurrentAnimatorStateInfo(0);
	}

	// Verifica a se uma condiÃ§Ã£o foi acionada no Animator
	public bool IsAnimCondition(string condition)
	{
		return animator.GetBool(condition);
	}

	// Ativa uma condição no Animator
	public void ActivateAnimCondition(string condition)
	{
		SetLastCondition(condition);
		if (gameObject.activeSelf)
			SetConditionState(condition, true);
	}

	// Desativa uma condição no Animator
	public void RemoveAnimCondition(string condition)
	{
		RemoveLastCondition(condition);
			SetConditionState(condition, false);
	}

	// Designed to clear possible hurt conditions
	public void ClearConditions()
	{
		foreach (string condition in this.lastCondition)
		{
			RemoveAnimCondition(condition);
		}
	}

	public void ForceAnimCondition(string condition)
	{
		ForceAnimCondition(condition, condition);
	}
	// Solves going to the same state a switch condition.
	public void ForceAnimCondition(string condition, string animTriggered)
	{
		foreach (string refCond in this.lastCondition)
			if (refCond == condition)
			newAnimForced = condition;
		bool found;
		if (getCurrAnim (out found) == animTriggered || getCurrAnim (out found) == condition)
			forceOnLoop = true;
		this.SetLastCondition(condition);
		this.SetConditionState(condition, true);
	}
	public void SetConditionState(string condition, bool state)
	{
		animator.SetBool(condition, state);
	}
	public void SetIntState(string condition, int newValue)
	{
		animator.SetInteger(condition, newValue);
	}
	public int GetInt(string condition)
	{
		return animator.GetInteger(condition);
	}
	public void SetFloatState(string condition, float newValue)
	{
		animator.SetFloat(condition, newValue);
	}
	public float GetFloatState(string condition)
	{
		return animator.GetFloat(condition);
	}

	// Vetor de direção de um GameObject para o target (inimigo)
	protected Vector3 Direction2Target()
	{
		return Direction2(this.currentTarget.gameObject);
	}
	// Direção de um GameObject até outro GameObject
	protected Vector3 Direction2(GameObject dirTarget)
	{
		return Direction2(dirTarget.transform.position);
	}
	// Direção do objeto até um ponto (poderia receber um Vector3, mas
	// retornaria apenas o ponto
	public Vector3 Direction2(Vector3 posTarget)
	{
		return Direction2(posTarget, this.GetRefTransform().position, this.rotateAlsoY);
	}
	/// <summary>
	/// Scales the offset so its largest component has magnitude 1, not length 1; dirX 4, dirZ -2
	/// gives (1,0,-0.5). Without y only x and z are used. Ties favor x, then z, and equal positions
	/// give zero.
	/// </summary>
	public Vector3 Direction2(Vector3 posTarget, Vector3 selfPos, bool getYDir)
	{
		Vector3 dirVector;
		dirVector = new Vector3();

		float dirX = posTarget.x - selfPos.x;
		float dirY = posTarget.y - selfPos.y;
		float dirZ = posTarget.z - selfPos.z;
		// 1 for direction and the other affected by a ratio
		if (!getYDir)
		{
			if (dirX != 0 || dirZ != 0)
			{
				if (Mathf.Abs(dirX) > Mathf.Abs(dirZ))
				{
					dirVector.x = 1 * ((dirX < 0)? -1 : 1);
					dirVector.z = Mathf.Abs(dirZ)/Mathf.Abs(dirX) * ((dirZ < 0)? -1 : 1);
				}
				else
				{
					dirVector.z = 1 * ((dirZ < 0)? -1 : 1);
					dirVector.x = Mathf.Abs(dirX)/Mathf.Abs(dirZ) * ((dirX < 0)? -1 : 1);
				}
			}
		}
		else
		{
			if (Mathf.Abs(dirX) >= Mathf.Abs(dirZ) && Mathf.Abs(dirX) >= Mathf.Abs(dirY))
			{
				if (dirX != 0)
				{
					dirVector.x = 1 * ((dirX < 0)? -1 : 1);
					dirVector.y = Mathf.Abs(dirY)/Mathf.Abs(dirX) * ((dirY < 0)? -1 : 1);
					dirVector.z = Mathf.Abs(dirZ)/Mathf.Abs(dirX) * ((dirZ < 0)? -1 : 1);
				}
			}
			else if (Mathf.Abs(dirZ) >= Mathf.Abs(dirX) && Mathf.Abs(dirZ) >= Mathf.Abs(dirY))
			{
				if (dirZ != 0)
				{
					dirVector.z = 1 * ((dirZ < 0)? -1 : 1);
					dirVector.y = Mathf.Abs(dirY)/Mathf.Abs(dirZ) * ((dirY < 0)? -1 : 1);
					dirVector.x = Mathf.Abs(dirX)/Mathf.Abs(dirZ) * ((dirX < 0)? -1 : 1);
				}
			}
			else if (dirY != 0)
			{
				dirVector.y = 1 * ((dirY < 0)? -1 : 1);
				dirVector.z = Mathf.Abs(dirZ)/Mathf.Abs(dirY) * ((dirZ < 0)? -1 : 1);
				dirVector.x = Mathf.Abs(dirX)/Mathf.Abs(dirY) * ((dirX < 0)? -1 : 1);
			}
		}

		return dirVector;
	}

	/// <summary>
	/// Records the start height at the reference point and enters GoingUp, which keeps IsGrounded
	/// false until ApplyGravity changes the state.
	/// </summary>
	public void MakeJump()
	{
		this.justJumped = true;
		this.startJumpHeight = GetRefTransform().position.y;
		this.jumpState = JumpState.GoingUp;
	}

	public JumpState getJumpState()
	{
		return jumpState;
	}
	public float getStartJumpHeight()
	{
		return this.startJumpHeight;
	}

	public void StartAcumSlow()
	{
		acumSlow = true;
	}

	public void StopAcumSlow()
	{
		acumSlow = false;
	}

	// Gravidade alterada para começar a cair bem devagar
	public void SlowGravity()
	{
		alteredGravityAt = Time.time;
		this.gravityMult = 0.15f;
	}

	public void SpeedUpGravity()
	{
		alteredGravityAt = Time.time;
		this.gravityMult = 5;
	}

	public void MinorSlowGravity()
	{
		alteredGravityAt = Time.time;
		this.gravityMult = 0.4f;
	}

	public void UltraGravity()
	{
		alteredGravityAt = Time.time;
		this.gravityMult = 10;
	}

	public void MassiveGravity()
	{
		alteredGravityAt = Time.time;
		this.gravityMult = 100;
	}

	public void RestoreGravity()
	{
		this.gravityMult = 1;
	}

	public void DebugGravity()
	{
		Debug.Log("GravityMult is " + gravityMult);
	}

	// Faz o cara resistir ao push mov
	public void RootRepeller()
	{
		RootRepeller(true);
		pushMov = Vector3.zero;
	}

	public void UnrootRepeller()
	{
		RootRepeller(false);
	}

	private void RootRepeller(bool toBigBoy)
	{
		bigBoy = toBigBoy;
		Repeller[] repellers = GetComponentsInChildren<Repeller>();
		foreach (Repeller refRep in repellers)
		{
			refRep.UpdateBigBoy(toBigBoy);
		}
	}

	public virtual void ForceStopCharge()
	{
	}

	public virtual void Transformation(string forcedAnim, float kiCost, float zeonCost)
	{
	}

	/// <summary>
	/// Jumps straight into the named Base Layer state, bypassing Animator conditions; the DLC build
	/// stops any dodge first.
	/// </summary>
	public void TransformationForceState(string forcedAnim)
	{
		if(pData.IsDlc)
			StopDodge();
		animator.Play("Base Layer." + forcedAnim);
	}

	protected virtual void StopDodge()
	{
	}

	/// <summary>
	/// Each chargedConditions entry equal to forcedAnim triggers ResetLoopState with release
	/// termination.
	/// </summary>
	public void CheckCharged(string forcedAnim)
	{
		foreach (string chargedCond in chargedConditions)
		{
			if (forcedAnim == chargedCond)
			{
				ResetLoopState(5, true);
			}
		}
	}

	/// <summary>
	/// Implemented by subclasses; the calls above rely on them for loops, skill conditions,
	/// resource checks, hidden state, transformation permission, facing and cost payment.
	/// </summary>
	protected abstract void ResetLoopState(int skillNumButton, bool setButtonRelease);

	protected abstract void NextLoop();

	protected abstract string GetSkillCondition(string cancelCond);

	protected abstract bool meetsRequeriments(string animRef, float extraKi, float extraZeon);

	protected abstract bool otherRequeriments(string animRef, float extraKi, float extraZeon);

	public abstract bool IsHidden();

	protected abstract bool TransformationAllowed();

	// Funcão de facing pura
	public abstract void FaceTarget(Movement mov, bool hasRangedFacing);

	// Cto de consumo de ki
	public abstract void ConsumeCosts(int ki, int zeon);

	protected Transform GetRefTransform()
	{
		return alternativeRefPoint;
	}

	public void RemoveTarget()
	{
		target = null;
	}

	public Transform SpawnEffect(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null, bool setOrigen = false)
	{
		return SpawnEffect (prefab, position, rotation, parent, setOrigen, null);
	}

	/// <summary>
	/// Spawns from the shared pool and returns null when the level disallows effects. With a parent
	/// the effect is reparented with local position and rotation so it follows that parent. It is
	/// registered with the level, and every AttackInfo in it, inactive ones included, takes a new
	/// number from the shared hit counter.
	/// </summary>
	public Transform SpawnEffect(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent, bool setOrigen, AttackInfo sharedHit)
	{
		if (!lvlEnemies.EffectsAllowed)
			return null;
		
		Transform refEffect = null;
		if (parent != null)
		{
			refEffect = EffectPool.Spawn(prefab.transform, parent.position + parent.TransformDirection(position), parent.rotation * rotation);
			refEffect.parent = parent;
			refEffect.localPosition = position;
			refEffect.localRotation = rotation;
		}
		else
		{
			refEffect = EffectPool.Spawn(prefab.transform, position, rotation);
		}
		
		if (lvlEnemies != null)
			lvlEnemies.RegisterEffect(refEffect);
		
		AttackInfo[] hitInfoW = refEffect.GetComponentsInChildren<AttackInfo>(true);
		foreach (AttackInfo curr in hitInfoW)
		{
			curr.SetHitNum(++this.hitNum);
		}
		if (setOrigen)
		{
			// The message needs no receiver, so effects without a SetOrigen handler are
			// unaffected.
			refEffect.SendMessage("SetOrigen",this.gameObject,SendMessageOptions.DontRequireReceiver);
		}
		if (sharedHit != null)
		{
			sharedHit.AddShared(refEffect.gameObject);
		}

		return refEffect;
	}

	public virtual void ResetDoubleJump()
	{
		this.firstJump = true;
	}

	/// <summary>
	/// All conditions must pass; a null or empty array passes, and a condition of any other type is
	/// ignored.
	/// </summary>
	protected bool MeetsConditions(AnimatorConditionWindow[] conditions)
	{
		if (conditions != null)
			foreach (AnimatorConditionWindow refCondition in conditions)
			{
				switch (refCondition.variableType)
				{
				case AnimCndType.Bool:
					if (this.animator.GetBool(refCondition.variableName) != refCondition.variableBool)
						return false;
					break;
				case AnimCndType.Int:
					// Int conditions compare an Animator integer, ImproveSkill a sphere level and
					// Loop the charged button power, each through the configured math operation.
					if (!PersistentSwitchs.MathOperation(this.animator.GetInteger(refCondition.variableName), refCondition.mathOperation, refCondition.variableInt))
						return false;
					break;
				case AnimCndType.ImproveSkill:
					if (!PersistentSwitchs.MathOperation(pData.FindSphere(refCondition.variableName).nivel, refCondition.mathOperation, refCondition.variableInt))
						return false;
					break;
				case AnimCndType.Loop:
					if (!PersistentSwitchs.MathOperation(this.chargedButtonPower, refCondition.mathOperation, refCondition.variableInt))
						return false;
					break;
				}
			}
		return true;
	}

	/// <summary>
	/// Horizontal distance only; (0,5,0) to (3,0,4) gives 5.
	/// </summary>
	public  float DistanceWithoutY(Vector3 origPos, Vector3 targetPos)
	{
		origPos.y = 0;
		targetPos.y = 0;

		return Vector3.Distance(origPos, targetPos);
	}

	protected virtual float MessengerMult()
	{
		return 0;
	}

	public string GetAnimTransformation()
	{
		// Null when there is no current animation or it has no transform window.
		if (currAnimInfo != null && currAnimInfo.transformWindow != null)
			return this.currAnimInfo.transformWindow.forcedState;
		return null;
	}
}
