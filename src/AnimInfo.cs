/*
 * Holds the per-animation data of a character: frame windows for hits, cancels, sounds, messages,
 * effects, defenses, rotation, skills and transformation, plus energy costs, cooldown and loop
 * settings. The small window classes are plain serializable records. AnimInfo owns arrays of them
 * and grows or shrinks those arrays by reallocating, so an array reference taken before an add or
 * remove can go stale. At the start of a run, SetUncheckeds copies the sound, message, effect and
 * defense windows into pending arrays, and each Check call drops the window it is given so that
 * window is handled once per run. ApplyCooldown records when the animation can be used again, and
 * ReadyIn reports the time left.
 */
using UnityEngine;
using System;

/// <summary>
/// One condition attached to an EffectWindow; GetImproveSkillCondition reads the variableType and
/// variableName of these entries.
/// </summary>
[Serializable]
public class AnimatorConditionWindow
{
	public AnimCndType variableType;
	public string variableName = string.Empty;
	public bool variableBool = true;
	public SwitchValue mathOperation;
	public int variableInt;
}

/// <summary>
/// fVolume starts at 1 and fPitchRange at 0; the constructor sets only the clip.
/// </summary>
[Serializable]
public class SoundAnimWindow
{	
	public AudioClip acSound;	
	public MsgStyle msgStyle;
	public float fVolume = 1.0f;
	public float fPitchBase = 1.0f;
	public float fPitchRange = 0.0f;
	/// <summary>
	/// Unlike the other windows, iFrame is not given -1 here and starts at 0.
	/// </summary>
	public float iFrame;
	
	public SoundAnimWindow(AudioClip ac){
		acSound = ac;
	}
}

/// <summary>
/// iFrame stays -1 until the constructor runs; the int frame passed in is stored as a float.
/// </summary>
[Serializable]
public class MessageAnimWindow
{
	public string strMessage;
	public MsgStyle msgStyle;
	public float iFrame = -1;

	public MessageAnimWindow(int OnFrame, string message, MsgStyle newMsgStyle)
	{
		iFrame = OnFrame;
		strMessage = message;				
		msgStyle = newMsgStyle;					
	}
}

[Serializable]
public class EffectWindow
{
	public GameObject effPrefab;
	public Transform effParent;
	public Vector3 position;
	public Quaternion rotation;
	public bool ignoreCasterRotation;
	public float iFrame = -1;	
	public MsgStyle msgStyle;
	public AnimatorConditionWindow[] conditions;
	public bool setOrigen;
	// Todos los efectos que tengan el mismo sharedHit pondrán su respectivo daño en el mismo golpe.
	public AttackInfo sharedHit;

	/// <summary>
	/// Resets conditions to null and both flags to false, so the conditions array is only created
	/// later, by AddCondition or AddSkillCondition.
	/// </summary>
	public EffectWindow(int OnFrame, GameObject effPrefab, Transform parent, Vector3 pos, Quaternion rot, MsgStyle newMsgStyle, AttackInfo newSharedHit)
	{			

		iFrame = OnFrame;
		this.effPrefab = effPrefab;		
		position = pos;
		rotation = rot;		
		msgStyle = newMsgStyle;		
		effParent = parent;
		conditions = null;
		ignoreCasterRotation = setOrigen = false;
		sharedHit = newSharedHit;
	}
	
	/// <summary>
	/// Grows conditions by one slot. Array.Resize fills an added reference slot with null, so the
	/// caller has to assign the new entry.
	/// </summary>
	public void AddCondition()
	{
		if (conditions == null)
			conditions = new AnimatorConditionWindow[0];

		Array.Resize(ref conditions, conditions.Length + 1);
	}

	/// <summary>
	/// Appends a slot, then writes the skill name into the new last element, creating that element
	/// if it is null. Starting from null, the array becomes length 1 and element 0 holds an
	/// ImproveSkill condition. Existing conditions are kept as they are.
	/// </summary>
	public void AddSkillCondition(string skillName)
	{
		if (conditions == null)
			conditions = new AnimatorConditionWindow[0];

		Array.Resize(ref conditions, conditions.Length + 1);

		int last = conditions.Length - 1;

		if (conditions[last] == null)
		{
			conditions[last] = new AnimatorConditionWindow();

		}

		conditions[last].variableType = AnimCndType.ImproveSkill;
		conditions[last].variableName = skillName;

	}
	
	/// <summary>
	/// Moves the last element into slot i, then shrinks by one, so order is not kept: removing
	/// index 0 of [A,B,C] gives [C,B].
	/// </summary>
	public void RemoveCondition(int i)
	{
		conditions[i] = conditions[conditions.Length - 1];
		
		Array.Resize(ref conditions, conditions.Length - 1);
	}
	
	/// <summary>
	/// Returns the variableName of the first ImproveSkill condition. With no conditions or no
	/// match, it returns the name of ImproveSkill.None, since adding an enum to a string gives its
	/// name.
	/// </summary>
	public string GetImproveSkillCondition()
	{
		if (conditions == null)
			return (string.Empty + ImproveSkill.None);
		
		foreach (AnimatorConditionWindow cnd in conditions)
		{
			if (cnd.variableType == AnimCndType.ImproveSkill)
				return cnd.variableName;
		}
		
		return (string.Empty + ImproveSkill.None);
	}
}

/// <summary>
/// onFrame stays -1 with the parameterless constructor; the other constructor stores the int frame
/// as a float.
/// </summary>
[Serializable]
public class DefenseWindow
{
	public DefenseType defenseType;
	public float onFrame = -1;
	public MsgStyle msgStyle;

	public DefenseWindow(DefenseType defType, int OnFrame)
	{
		defenseType = defType;
		onFrame = OnFrame;
	}
	public DefenseWindow()
	{
		onFrame = -1;
	}
}

// Establecido mediante llamadas a skillUsage
[Serializable]
public class SkillWindow
{		
	/// <summary>
	/// Hidden in the inspector; both constructors make sure it is not null.
	/// </summary>
	[HideInInspector]
	public FrameRange frameRange;
	public string condition =  string.Empty; // La comprobaci\xF3n se hace con algo del estilo IsName(...), EnergyAvailable(...), todo y con su correspondiente condici\xF3n negada...
	// Si es default o "" entonces se evalua cada frame.
	public string nextAnim = string.Empty; // Si es null entonces todas las animaciones estan permitidas.
	public string deathAnim = string.Empty; // Si se especifica y si la habilidad es a coste 0 entonces provocará la muerte de skillUsage


	public SkillWindow()
	{
		frameRange = new FrameRange();
	}

	/// <summary>
	/// Copies condition and nextAnim and builds a new FrameRange, so the two windows never share
	/// one; deathAnim keeps its empty default. A null source gives an empty window with an unset
	/// range.
	/// </summary>
	public SkillWindow(SkillWindow refWnd)
	{
		if (refWnd != null)
		{
			condition = refWnd.condition;
			nextAnim = refWnd.nextAnim;
			frameRange = new FrameRange(refWnd.frameRange);
		}
		else
		{
			frameRange = new FrameRange();
		}
	}
}
/// <summary>
/// The constructor only makes frameRange non-null; the costs, forcedState and sphereReq keep their
/// field defaults.
/// </summary>
[Serializable]
public class TransformWindow
{
	public float kiCost;
	public float zeonCost;

	public string forcedState = string.Empty;

	public FrameRange frameRange;
	public ImproveSkill sphereReq;

	public TransformWindow()
	{
		frameRange = new FrameRange();
	}



}
[Serializable]
public class HitWindow
{
	// Establecido desde skillUsage

	
	public FrameRange[] frameRange;
	public GameObject gobjWeapon; // Gameobject que ataca.(Arma)		
	public AttackInfo sharedHit;	
	public ImproveSkill skillReq;
	public int skillLvlReq;	
	public bool refreshWeapon = false; // Utilizado para indicar que es necesario restaurar los daños base del arma. (Tras usar el keep you cube, volver a establecer los daños)
	// Efectos gr&aacute;ficos de fin de animaci&oacute;n.
	// Establecer el array y el indicador de animaci&oacute;n objetivo.
	// Utilizado para el arma Destructo The King Cube, el cual al final de la animación seguirá importando, ignorando cualquier FrameRange. próximos hits
	public CubeKeeper[] keepCubeOn;
	// Da&ntilde;o que provoca.
	// Guarda la cantidad de da&ntilde;o normal y el indicador de si es absorbible por shield.
	// Depende de la armadura.
	// Indica si el arma es perforante, no absorvible por el shield y si interrumpe a otro hit.
	public DamageInfo damageInfo;

	/// <summary>
	/// Leaves frameRange with one null slot and keepCubeOn empty, so KeepCube and NextAttackInfo
	/// can loop right away.
	/// </summary>
	public HitWindow(GameObject gobjWeapon, DamageInfo damageInfo)
	{
		this.frameRange = new FrameRange[1];
		this.gobjWeapon = gobjWeapon;
		this.damageInfo = damageInfo;
		keepCubeOn = new CubeKeeper[0]; 		
	}
	/// <summary>
	/// True when any CubeKeeper has exactly this animName; string == compares ordinally.
	/// </summary>
	public bool KeepCube(string keepAnim)
	{
		foreach (CubeKeeper cb in keepCubeOn)
		{
			if (cb.animName == keepAnim)
				return true;
		}

		return false;
	}


	/// <summary>
	/// Same search as KeepCube, but returns the weaponInfo of the first match, or null when there
	/// is none.
	/// </summary>
	public AttackInfo NextAttackInfo(string keepAnim)
	{
		foreach (CubeKeeper cb in keepCubeOn)
		{
			if (cb.animName == keepAnim)
				return cb.weaponInfo;
		}

		return null;
	}

	/// <summary>
	/// The new last slot is null, and frameRange must already exist because its Length is read.
	/// </summary>
	public void AddFrameRange()
	{
		Array.Resize(ref frameRange, frameRange.Length + 1);
	}

	/// <summary>
	/// Never leaves the array empty: a null array or one with at most one entry becomes a single
	/// null slot. Otherwise the entry found by reference is dropped and the rest close up. For
	/// length 3 and index 1, element 0 is copied, then one element goes from index 2 to index 1.
	/// </summary>
	public void RemoveFrameRange(FrameRange removeInfo)
	{
		if (frameRange == null || frameRange.Length <= 1)
		{
			frameRange = new FrameRange[1];
		}
		else
		{
			FrameRange[] newList = new FrameRange[frameRange.Length - 1];

			int indexFound = Array.IndexOf(frameRange, removeInfo);

			Array.Copy(frameRange, 0, newList, 0, indexFound);
			Array.Copy(frameRange, indexFound + 1, newList, indexFound, frameRange.Length - (indexFound + 1));

			frameRange = newList;
		}
	}
	
	/// <summary>
	/// Creates the array when missing; the new slot is null.
	/// </summary>
	public void AddKeepCube()
	{
		if (keepCubeOn == null)
			keepCubeOn = new CubeKeeper[0];
		
		Array.Resize(ref keepCubeOn, keepCubeOn.Length + 1); 
	}
	
	/// <summary>
	/// With one or no entries the array becomes empty, unlike frameRange, which keeps one slot.
	/// Otherwise it uses the same close-up copy as RemoveFrameRange.
	/// </summary>
	public void RemoveKeepCube(CubeKeeper removeInfo)
	{
		if (keepCubeOn.Length <= 1)
		{
			keepCubeOn = new CubeKeeper[0];
		}
		else
		{
			CubeKeeper[] newList = new CubeKeeper[keepCubeOn.Length - 1];
			
			int indexFound = Array.IndexOf(keepCubeOn, removeInfo);
			
			Array.Copy(keepCubeOn, 0, newList, 0, indexFound);
			Array.Copy(keepCubeOn, indexFound + 1, newList, indexFound, keepCubeOn.Length - (indexFound + 1));
			
			keepCubeOn = newList;
		}
	}
}
/// <summary>
/// -1 at both ends marks a range not yet set; the copy constructor needs a non-null source.
/// </summary>
[Serializable]
public class FrameRange
{
	public float onFrame = -1;
	public float offFrame = -1;

	public FrameRange() { onFrame = -1; offFrame = -1; }
	public FrameRange(float onFrame, float offFrame) { this.onFrame = onFrame; this.offFrame = offFrame; }
	public FrameRange(FrameRange rangeRef){ onFrame = rangeRef.onFrame; offFrame = rangeRef.offFrame; }
}

/// <summary>
/// Pairs an animation name with the AttackInfo that NextAttackInfo returns for it.
/// </summary>
[Serializable]
public class CubeKeeper
{
	public string animName = string.Empty;
	public AttackInfo weaponInfo;

	public CubeKeeper() { animName = string.Empty; weaponInfo = null; }
}

[Serializable]
public class AnimInfo
{		
	public string name = string.Empty;
	public bool canBeSealed = true;
	
	public AnimPosition animPos;
	
	public bool bRootMotion;
	
	/// <summary>
	/// allowsRotation and rotationSpeed are parallel arrays: rotationSpeed[i] belongs to range i,
	/// and AddRotationWindow and RemoveRotationWindow keep them in step.
	/// </summary>
	public FrameRange[] allowsRotation;
	public float[] rotationSpeed;
	public bool autoRotates;
	public bool allowsInputMovement;
	
	public bool isLoop; // Si una animaci&oacute;n es de tipo loop, hasta no finalizar todas las posibles interacciones no se bloquear&aacute; la capa.	
	public int loopNums; // Número de ciclos posibles que tendrá. Si se supera esa cantidad entonces finalizará la capa default.
	public bool terminateAtMaxLoops;
	public bool terminateLoopIfNoResources;
	public bool terminateWhenButtonRelease;
	
	public bool blockGravity;
	
	public int ki; // Con el trigger supondr&aacute; un cost de ki. Ser&aacute; reintegro si la continuar se interrumpe
	public int zeon; // Cost de zeon.	
	public ImproveSkill costReducedBy;
	public bool ignoreCosts;
	public bool mandatoryDeathCost;
	public int[] reducedCosts;
	/// <summary>
	/// cd is in seconds because it is added to Time.time. cdReadyAt starts at -1, so ReadyIn is
	/// negative before the first ApplyCooldown.
	/// </summary>
	public float cd;
	protected float cdReadyAt = -1;
	public float frameTrigger; // 0 Para la animaci&oacute;n, no frames
	/// <summary>
	/// Set by ApplyCooldown, cleared by SetUncheckeds, read through triggeredCostsAndCd.
	/// </summary>
	protected bool triggeredCd;

	public HitWindow[] arrHitWnds = new HitWindow[0];
	public CancelComboWindow[] arrComboWnds = new CancelComboWindow[0];
	public SoundAnimWindow[] arrSoundWnds = new SoundAnimWindow[0];
	/// <summary>
	/// The unchecked arrays are per-run working copies that SetUncheckeds fills and Check shrinks;
	/// the arr arrays hold the windows as authored.
	/// </summary>
	public SoundAnimWindow[] uncheckedSound = new SoundAnimWindow[0];
	public MessageAnimWindow[] arrMsgWnds = new MessageAnimWindow[0];
	public MessageAnimWindow[] uncheckedMsg = new MessageAnimWindow[0];
	/// <summary>
	/// Has no field initializer; the constructor creates it empty.
	/// </summary>
	public EffectWindow[] arrEffWnds;
	public EffectWindow[] uncheckedEff = new EffectWindow[0];
	public DefenseWindow[] arrDefWnds = new DefenseWindow[0];
	public DefenseWindow[] uncheckedDef = new DefenseWindow[0];		
	public float fAnimSpeed = 1.0f;
	public Movement facesAtStart;
	public bool hasRangedFacing;

	public TransformWindow transformWindow;

	public SkillWindow[] allowedSkills;
	public SkillWindow[] assignedSkills;

	public float fAnimSpRange;
	public ImproveSkill skillSpeed;
	public float[] skillSpeeds;


	
	/// <summary>
	/// Every array built here ends empty: arrComboWnds is made with one slot, then ClearComboWnds
	/// shrinks it to zero. The message and sound arrays keep their field initializers.
	/// </summary>
	public AnimInfo(string sName)
	{			
		name = sName;		
		arrHitWnds = new HitWindow[0];
		arrComboWnds = new CancelComboWindow[1];		
		arrEffWnds = new EffectWindow[0];
		allowsRotation = new FrameRange[0];
		rotationSpeed = new float[0];
		arrDefWnds = new DefenseWindow[0];
		ClearComboWnds();
	}

	public void AddMessageWindow(MessageAnimWindow newWnd)
	{
		arrMsgWnds = ListAdd(arrMsgWnds, newWnd);
	}
	
	/// <summary>
	/// Shifts later entries down one place, keeping order, then drops the last slot: removing index
	/// 1 from [A,B,C] gives [A,C].
	/// </summary>
	public void RemoveMessageWindow(int destroyPos)
	{
		for (int i = destroyPos; i < arrMsgWnds.Length; i++)
		{
			if (arrMsgWnds.Length > (i + 1))
				arrMsgWnds[i] = arrMsgWnds[i+1];
		}

		Array.Resize(ref arrMsgWnds, arrMsgWnds.Length - 1);
	}

	/// <summary>
	/// The same order-keeping shift as RemoveMessageWindow, applied to the sound windows.
	/// </summary>
	public void RemoveSoundWindow(int destroyPos)
	{
		for (int i = destroyPos; i < arrSoundWnds.Length; i++)
		{
			if (arrSoundWnds.Length > (i + 1))
				arrSoundWnds[i] = arrSoundWnds[i+1];
		}
		
		Array.Resize(ref arrSoundWnds, arrSoundWnds.Length - 1);
	}
	
	/// <summary>
	/// Drops the last entry by resizing to length minus one.
	/// </summary>
	public void RemoveLastMessageWindow()
	{
		int arrLen = arrMsgWnds.Length;
		
		Array.Resize(ref arrMsgWnds, arrLen - 1);
	}
	
	public void ClearMessageWnds()
	{
		Array.Resize(ref arrMsgWnds, 0);
	}

	public void AddSoundWindow(SoundAnimWindow newWnd)
	{
		arrSoundWnds = ListAdd(arrSoundWnds, newWnd);
	}
	
	public void RemoveLastSoundWindow()
	{
		int arrLen = arrSoundWnds.Length;
		
		Array.Resize(ref arrSoundWnds, arrLen - 1);
	}
	
	public void ClearSoundWnds()
	{
		Array.Resize(ref arrSoundWnds, 0);
	}

	public void AddCancelWindow(CancelComboWindow newWnd)
	{
		arrComboWnds = ListAdd(arrComboWnds, newWnd);
	}
	
	/// <summary>
	/// Matches by reference through ListRemove; a window that is not in the array leaves it
	/// unchanged.
	/// </summary>
	public void RemoveCancelWindow(CancelComboWindow removeWnd)
	{
		arrComboWnds = ListRemove(arrComboWnds, removeWnd);
	}
	
	public void RemoveLastCancelWindow()
	{
		int arrLen = arrComboWnds.Length;
		
		Array.Resize(ref arrComboWnds, arrLen - 1);
	}
	
	public void ClearComboWnds()
	{
		Array.Resize(ref arrComboWnds, 0);
	}

	public void AddEffectWindow(EffectWindow newWnd)
	{
		arrEffWnds = ListAdd(arrEffWnds, newWnd);
	}

	public void RemoveEffectWindow(EffectWindow removeWnd)
	{
		arrEffWnds = ListRemove(arrEffWnds, removeWnd);
	}

	public void AddHitWindow(HitWindow newWnd)
	{
		arrHitWnds = ListAdd(arrHitWnds, newWnd);
	}

	public void RemoveHitWindow(HitWindow removeWnd)
	{
		arrHitWnds = ListRemove(arrHitWnds, removeWnd);
	}

	public void AddDefenseWindow(DefenseWindow newWnd)
	{
		arrDefWnds = ListAdd(arrDefWnds, newWnd);
	}
	
	public void RemoveDefenseWindow(DefenseWindow removeWnd)
	{
		arrDefWnds = ListRemove(arrDefWnds, removeWnd);
	}

	/// <summary>
	/// Takes the array by ref so the caller's field is replaced. A null array counts as empty, and
	/// the new entry is a fresh unset range (-1, -1).
	/// </summary>
	public void AddFrameRange(ref FrameRange[] arrSrc)
	{
		int frLen = (arrSrc != null) ? arrSrc.Length : 0;

		Array.Resize(ref arrSrc, frLen + 1);

		arrSrc[frLen] = new FrameRange(); 
	}

	/// <summary>
	/// Returns with no change when the array is null or empty, or when the range is not found by
	/// reference. Otherwise it stores a copy one shorter that leaves that range out.
	/// </summary>
	public void RemoveFrameRange(ref FrameRange[] arrSrc, FrameRange removeInfo)
	{
		int frLen = (arrSrc != null) ? arrSrc.Length : 0;

		if (frLen == 0)
			return;

		FrameRange[] newList = new FrameRange[frLen - 1];
		
		int indexFound = Array.IndexOf(arrSrc, removeInfo);
		
		if (indexFound == -1)
			return;

		Array.Copy(arrSrc, 0, newList, 0, indexFound);
		Array.Copy(arrSrc, indexFound + 1, newList, indexFound, frLen - (indexFound + 1));
		
		arrSrc = newList;
	}

	/// <summary>
	/// Appends 1, which becomes the starting speed of a rotation window added by AddRotationWindow.
	/// </summary>
	public void AddFloat(ref float[] arrSrc)
	{
		int frLen = (arrSrc != null) ? arrSrc.Length : 0;
		
		Array.Resize(ref arrSrc, frLen + 1);
		
		arrSrc[frLen] = 1;
	}

	/// <summary>
	/// Removes by index and returns with no change when the array is empty or iPos is past the end.
	/// </summary>
	public void RemoveFloat(ref float[] arrSrc, int iPos)
	{
		int frLen = (arrSrc != null) ? arrSrc.Length : 0;
		
		if (frLen == 0)
			return;
		
		float[] newList = new float[frLen - 1];

		if (iPos >= arrSrc.Length)
			return;
		
		Array.Copy(arrSrc, 0, newList, 0, iPos);
		Array.Copy(arrSrc, iPos + 1, newList, iPos, frLen - (iPos + 1));
		
		arrSrc = newList;
	}

	/// <summary>
	/// Adds a range and a speed together so both parallel arrays keep the same length.
	/// </summary>
	public void AddRotationWindow()
	{
		AddFrameRange(ref allowsRotation);
		AddFloat(ref rotationSpeed);
	}
	
	/// <summary>
	/// Removes the range and the speed at the same index; pos has to be valid for allowsRotation,
	/// because it is read before anything else.
	/// </summary>
	public void RemoveRotationWindow(int pos)
	{
		RemoveFrameRange(ref allowsRotation, allowsRotation[pos]);
		RemoveFloat(ref rotationSpeed, pos);
	}
	
	//-------------------------------
	//
	// Array handling
	//
	//-------------------------------
	protected EffectWindow[] ListAdd(EffectWindow[] arrSrc, EffectWindow newInfo)
	{
		// Each ListAdd overload treats null as empty, grows by one, puts the new item last and
		// returns the array for the caller to store.
		int frLen = (arrSrc != null) ? arrSrc.Length : 0;
		
		Array.Resize(ref arrSrc, frLen + 1);
		
		arrSrc[frLen] = newInfo;
		
		return arrSrc;
	}
	
	protected HitWindow[] ListAdd(HitWindow[] arrSrc, HitWindow newInfo)
	{
		int frLen = (arrSrc != null) ? arrSrc.Length : 0;
		
		Array.Resize(ref arrSrc, frLen + 1);
		
		arrSrc[frLen] = newInfo;
		
		return arrSrc;
	}

	protected CancelComboWindow[] ListAdd(CancelComboWindow[] arrSrc, CancelComboWindow newInfo)
	{
		int frLen = (arrSrc != null) ? arrSrc.Length : 0;
		
		Array.Resize(ref arrSrc, frLen + 1);
		
		arrSrc[frLen] = newInfo;
		
		return arrSrc;
	}

	protected DefenseWindow[] ListAdd(DefenseWindow[] arrSrc, DefenseWindow newInfo)
	{
		int frLen = (arrSrc != null) ? arrSrc.Length : 0;
		
		Array.Resize(ref arrSrc, frLen + 1);
		
		arrSrc[frLen] = newInfo;
		
		return arrSrc;
	}

	/// <summary>
	/// Each ListRemove overload returns the input itself when it is null, empty or lacks the item,
	/// and otherwise returns a new array one shorter with the rest in order. For length 4 and the
	/// item at index 2, elements 0–1 are copied, then one element goes from index 3 to index 2.
	/// </summary>
	protected CancelComboWindow[] ListRemove(CancelComboWindow[] arrSrc, CancelComboWindow removeInfo)
	{
		int frLen = (arrSrc != null) ? arrSrc.Length : 0;
		
		if (frLen == 0)
			return arrSrc;
		
		CancelComboWindow[] newList = new CancelComboWindow[frLen - 1];
		
		int indexFound = Array.IndexOf(arrSrc, removeInfo);
		
		if (indexFound == -1)
			return arrSrc;
		
		Array.Copy(arrSrc, 0, newList, 0, indexFound);
		Array.Copy(arrSrc, indexFound + 1, newList, indexFound, frLen - (indexFound + 1));
		
		return newList;
	}

	protected EffectWindow[] ListRemove(EffectWindow[] arrSrc, EffectWindow removeInfo)
	{
		int frLen = (arrSrc != null) ? arrSrc.Length : 0;
		
		if (frLen == 0)
			return arrSrc;
		
		EffectWindow[] newList = new EffectWindow[frLen - 1];
		
		int indexFound = Array.IndexOf(arrSrc, removeInfo);
		
		if (indexFound == -1)
			return arrSrc;
		
		Array.Copy(arrSrc, 0, newList, 0, indexFound);
		Array.Copy(arrSrc, indexFound + 1, newList, indexFound, frLen - (indexFound + 1));
		
		return newList;
	}

	protected HitWindow[] ListRemove(HitWindow[] arrSrc, HitWindow removeInfo)
	{
		int frLen = (arrSrc != null) ? arrSrc.Length : 0;
		
		if (frLen == 0)
			return arrSrc;
		
		HitWindow[] newList = new HitWindow[frLen - 1];
		
		int indexFound = Array.IndexOf(arrSrc, removeInfo);
		
		if (indexFound == -1)
			return arrSrc;
		
		Array.Copy(arrSrc, 0, newList, 0, indexFound);
		Array.Copy(arrSrc, indexFound + 1, newList, indexFound, frLen - (indexFound + 1));
		
		return newList;
	}

	protected DefenseWindow[] ListRemove(DefenseWindow[] arrSrc, DefenseWindow removeInfo)
	{
		int frLen = (arrSrc != null) ? arrSrc.Length : 0;
		
		if (frLen == 0)
			return arrSrc;
		
		DefenseWindow[] newList = new DefenseWindow[frLen - 1];
		
		int indexFound = Array.IndexOf(arrSrc, removeInfo);

		if (indexFound == -1)
			return arrSrc;

		Array.Copy(arrSrc, 0, newList, 0, indexFound);
		Array.Copy(arrSrc, indexFound + 1, newList, indexFound, frLen - (indexFound + 1));
		
		return newList;
	}

	protected SoundAnimWindow[] ListAdd(SoundAnimWindow[] arrSrc, SoundAnimWindow newInfo)
	{
		int frLen = (arrSrc != null) ? arrSrc.Length : 0;
		
		Array.Resize(ref arrSrc, frLen + 1);
		
		arrSrc[frLen] = newInfo;
		
		return arrSrc;
	}

	protected MessageAnimWindow[] ListAdd(MessageAnimWindow[] arrSrc, MessageAnimWindow newInfo)
	{
		int frLen = (arrSrc != null) ? arrSrc.Length : 0;
		
		Array.Resize(ref arrSrc, frLen + 1);
		
		arrSrc[frLen] = newInfo;
		
		return arrSrc;
	}
	
	/// <summary>
	/// Tells whether ApplyCooldown has run since the last SetUncheckeds.
	/// </summary>
	public bool triggeredCostsAndCd()
	{
		return triggeredCd;
	}

	/// <summary>
	/// With cd 3 at Time.time 10, cdReadyAt becomes 13.
	/// </summary>
	public void ApplyCooldown()
	{
		triggeredCd = true;
		cdReadyAt = Time.time + cd;
	}

	/// <summary>
	/// Seconds left until ready; zero or negative means ready. With cdReadyAt 13 at time 11.5, it
	/// returns 1.5.
	/// </summary>
	public float ReadyIn()
	{
		return (cdReadyAt - Time.time);
	}
	
	/// <summary>
	/// Takes the window out of the pending sounds by reference, moving the last entry into its
	/// slot, so order is not kept; a window that is not pending is ignored. The next three
	/// overloads do the same for messages, effects and defenses.
	/// </summary>
	public void Check(SoundAnimWindow wnd)
	{
		for (int i = 0; i < uncheckedSound.Length; i++)
		{
			if (wnd == uncheckedSound[i])
			{
				uncheckedSound[i] = uncheckedSound[uncheckedSound.Length - 1];
								
				Array.Resize(ref uncheckedSound, uncheckedSound.Length - 1);
				
				break;
			}
		}
	}
	
	public void Check(MessageAnimWindow wnd)
	{
		for (int i = 0; i < uncheckedMsg.Length; i++)
		{
			if (wnd == uncheckedMsg[i])
			{
				uncheckedMsg[i] = uncheckedMsg[uncheckedMsg.Length - 1];
				
				Array.Resize(ref uncheckedMsg, uncheckedMsg.Length - 1);
				
				break;
			}
		}
	}
	
	public void Check(EffectWindow wnd)
	{
		for (int i = 0; i < uncheckedEff.Length; i++)
		{
			if (wnd == uncheckedEff[i])
			{
				uncheckedEff[i] = uncheckedEff[uncheckedEff.Length - 1];
				
				Array.Resize(ref uncheckedEff, uncheckedEff.Length - 1);
				
				break;
			}
		}
	}
	
	public void Check(DefenseWindow wnd)
	{
		for (int i = 0; i < uncheckedDef.Length; i++)
		{
			if (wnd == uncheckedDef[i])
			{
				uncheckedDef[i] = uncheckedDef[uncheckedDef.Length - 1];
				
				Array.Resize(ref uncheckedDef, uncheckedDef.Length - 1);
				
				break;
			}
		}
	}

	/// <summary>
	/// Resets per-run state: it clears triggeredCd and refills each pending array, element by
	/// element, with every authored window. It reuses the pending array when the lengths match and
	/// allocates a new one when they don't.
	/// </summary>
	public void SetUncheckeds()
	{	
		triggeredCd = false;
		
		if (uncheckedSound.Length != arrSoundWnds.Length)
		{
			uncheckedSound = new SoundAnimWindow[arrSoundWnds.Length];
		}
		
		for (int i = 0; i < arrSoundWnds.Length; i++)
		{
			uncheckedSound[i] = arrSoundWnds[i];
		}
		
		if (uncheckedMsg.Length != arrMsgWnds.Length)
		{
			uncheckedMsg = new MessageAnimWindow[arrMsgWnds.Length];
		}
		
		for (int i = 0; i < arrMsgWnds.Length; i++)
		{
			uncheckedMsg[i] = arrMsgWnds[i];
		}
		
		if (uncheckedEff.Length != arrEffWnds.Length)
		{
			uncheckedEff = new EffectWindow[arrEffWnds.Length];
		}
		
		for (int i = 0; i < arrEffWnds.Length; i++)
		{
			uncheckedEff[i] = arrEffWnds[i];
		}
		
		if (uncheckedDef.Length != arrDefWnds.Length)
		{
			uncheckedDef = new DefenseWindow[arrDefWnds.Length];
		}
		
		for (int i = 0; i < arrDefWnds.Length; i++)
		{
			uncheckedDef[i] = arrDefWnds[i];
		}
	}
}
