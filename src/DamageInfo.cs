/*
 * Describes one attack's damage as it is passed between objects: amount, attack and damage kind,
 * sender, hit geometry, status flags and hit effects. The shorter constructors chain down to the
 * full one. Omitted arguments default to PHYSICAL damage, bApplyAlways false and hit point
 * Vector3.forward, and the parameterless form gives 10 SOFT damage. The copy constructor
 * duplicates the values into a new instance. The enums after the class are the attack,
 * body-position and damage kinds used here and by AnimInfo.
 */
using UnityEngine;
using System;

[Serializable]
public class DamageInfo
{

	public float Damage;
	public int comboScore;
	
	public AttackType attackType;
	public DamageType damageType; 


	public GameObject gobjSender;
	public GameObject cubeHit;
	public bool bApplyAlways; // El da&ntilde;o siempre se asigna (Evita que se compruebe la Animaci&oacute;n)
	public bool onlyGrounded;
	public bool ignoresDodging;
	

	[HideInInspector]
	public Vector3 hitPoint;
	[HideInInspector]
	public WeakSpot fromWeakPoint;
	[HideInInspector]
	public Vector3 hitDirection;

	public GameObject alternativeHitEffect; // Cuanda es un ataque de bloqueo, aparecerá por ejemplo un flash de bloque en lugar de salpicado de sangre.
	public GameObject invulnerableHitEffect;

	[HideInInspector]
	public bool reducedDmg; // El Daño final que se aplica no se puede reducir, utilizado para algunos immuneAgainst del tipo reducedTo
	public bool hpPoison;
	public bool kiPoison; // Denota si el ataque es de kiPoison. Un ataque puede ser de kiPoison y causar daño hp a la vez.
	public bool zeonPoison; // Denota si el ataque es de Zeon Poison. Es independiente de kiPoison y de daño HP sólo.
	public bool confuses;
	public bool seals;
	public bool delayedBomb;
	
	public float dizzy;
	public int hitNum; // Número de golpes que lleva este ataque. (Mínimo 1)
	public float messengerMult = 0; // Indica que hay que aumentar el daño total en la proporciom correspodiente para realizar rmensajeria. 0 = No aumentamos el da&ntilde;o	
	public bool showsDamage = true;

	/// <summary>
	/// Sets only these fields and hitPoint; the rest keep their field defaults, such as showsDamage
	/// true and messengerMult 0.
	/// </summary>
	public DamageInfo(float Damage, AttackType attackType, DamageType damageType, bool ApplyAlways, Vector3 HitPoint)
	{
		this.Damage = Damage;		
		this.attackType = attackType;
		this.damageType = damageType;
		this.bApplyAlways = ApplyAlways;
		hitPoint = HitPoint;
	}

	public DamageInfo(float Damage, AttackType attackType, DamageType damageType, bool ApplyAlways) : this(Damage, attackType, damageType, ApplyAlways, Vector3.forward){}
	public DamageInfo(float Damage, AttackType attackType, DamageType damageType) : this(Damage, attackType, damageType, false){}
	public DamageInfo(float Damage, AttackType attackType) : this(Damage, attackType, DamageType.PHYSICAL){}

	/// <summary>
	/// Copies field by field, so later changes to the copy do not touch the source; the GameObject
	/// fields still refer to the same objects.
	/// </summary>
	public DamageInfo(ref DamageInfo copia)
	{
		Damage = copia.Damage;
		attackType = copia.attackType;
		damageType = copia.damageType;
		bApplyAlways = copia.bApplyAlways;
		onlyGrounded = copia.onlyGrounded;
		ignoresDodging = copia.ignoresDodging;
		alternativeHitEffect = copia.alternativeHitEffect;
		invulnerableHitEffect = copia.invulnerableHitEffect;			
		hpPoison = copia.hpPoison;
		kiPoison = copia.kiPoison;
		zeonPoison = copia.zeonPoison;
		confuses = copia.confuses;
		seals = copia.seals;
		delayedBomb = copia.delayedBomb;
		dizzy = copia.dizzy;
		hitPoint = copia.hitPoint;
		hitDirection = copia.hitDirection;
		gobjSender = copia.gobjSender;
		fromWeakPoint = copia.fromWeakPoint;
		cubeHit = copia.cubeHit;		
		reducedDmg = copia.reducedDmg;
		showsDamage = copia.showsDamage;
		hitNum = copia.hitNum;
		messengerMult = copia.messengerMult;
		comboScore = copia.comboScore;

	}

	/// <summary>
	/// Goes through the whole chain: 10 damage, SOFT, PHYSICAL, bApplyAlways false, hitPoint
	/// Vector3.forward.
	/// </summary>
	public DamageInfo() : this(10, AttackType.SOFT){}
}
