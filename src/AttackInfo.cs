/*
 * Gives a trigger volume the ability to damage characters whose tag matches, at most once each
 * until its hit list is reset. Awake or ActiveWeapon builds the DamageInfo and folds in the forced
 * effects. OnTriggerEnter then checks the tag, earlier hits and dodging, stamps the hit point and
 * direction, records the target, sends ApplyDamage and plays the explosion, Kame stop and bloom.
 * Volumes linked through AddShared or AddSharedRef copy each other's hits, so a technique made of
 * several volumes damages a target only once. Destruction goes through DestroyThis, which can wait
 * and take the top parent with it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Clase que se añade a objetos que hacen repetidamente daño (i.e. KameCubeSphere)
/// </summary>
public class AttackInfo : MonoBehaviour
{
    /// <summary>
    /// Tag de los objetos que recibiran daño
    /// </summary>
    public string Tag;
    /// <summary>
    /// Daño de la técnica (i.e. = 10)
    /// </summary>
    public float Damage = 0f;
    /// <summary>
    /// Cuantas hits combo da.
    /// </summary>
    public int comboScore = 0;
    /// <summary>
    /// Tipo de daño (intensidad de derribo)
    /// </summary>
    public AttackType AttackType = AttackType.SOFT;
    /// <summary>
    /// Tipo de daño
    /// </summary>
    public DamageType damageType = DamageType.PHYSICAL;
    /// <summary>
    /// Si se destruye tras el golpe
    /// </summary>
    public bool removeAfterDamage = false;
    /// <summary>
    /// Gameobject padre de la técnica
    /// </summary>
    public GameObject manualParent;
    /// <summary>
    /// Se destruye en caso de chocarse con un muro.
    /// </summary>
    public bool diesOnWallHit;
    /// <summary>
    /// Efecto de explosión al impactar.
    /// </summary>
    public GameObject onHitExplosion;
    /// <summary>
    /// Si el origen en la explosión es heredado.
    /// </summary>
    public bool origenOnExplosionToo;
    /// <summary>
    /// Uso la rotación de este objeto para orientar la explosión.
    /// </summary>
    public Transform explosionUsesRotation;
    /// <summary>
    /// Copied into the DamageInfo on Awake and on every ActiveWeapon call, so a DamageInfo passed
    /// in always ends up carrying this volume's effect objects.
    /// </summary>
    public GameObject alternativeHitEffect;
    public GameObject invulnerableHitEffect;
    /// <summary>
    /// Deten cualquier rotación o movimiento de Kame raycast.
    /// </summary>
    public Kame stopKameOnHit;
    /// <summary>
    /// Resplandor que se muestra al hacer el golpe.
    /// </summary>
    public BloomFaderInfo bloomOnHit;
    /// <summary>
    /// El PushStyle es un enum que define el tipo de push-back que recibirán los personajes que reciban golpes con este daño activado.
    /// </summary>
    public AttackInfo.PushStyle pushStyle;
    /// <summary>
    /// Si el ataque aplica daño, solo si el receptor está tocando el suelo.
    /// </summary>
    public bool onlyGrounded;
    /// <summary>
    /// Si está activado el daño debería atravesar negaciones de daño (dodge,etc)
    /// </summary>
    public bool ignoresDodging;
    /// <summary>
    /// Zero or more makes DestroyThis disable the collider and destroy the top object from
    /// GetParentGob after this many seconds; a negative value destroys only this object at once.
    /// </summary>
    public float removesAlsoParent = -1;
    /// <summary>
    /// Sent upwards with the hit collider as argument after each accepted hit; an empty string
    /// skips it, and a missing receiver is not an error.
    /// </summary>
    public string OnHitSelfMessage = string.Empty;//se le envia al padre
    public Vector3 offsetHit = Vector3.zero; 
    /// <summary>
    /// Seconds after the last hit at which the next trigger entry clears the hit list; a negative
    /// value never clears by time. With 0.5 and a hit at 10.0, an entry at 10.5 or later resets, so
    /// the same target can be damaged again.
    /// </summary>
    public float resetHitsEvery = -1;
    /// <summary>
    /// Reduce el daño que este ataque hace a los enemigos.
    /// </summary>
    public bool reducedToEnemies;
    /// <summary>
    /// Forzar ataques para que se consideran poison de forma permanente.
    /// </summary>
    public bool forceHpPoison;
    /// <summary>
    /// Like forceHpPoison, these only switch effects on: they are ORed into the DamageInfo and
    /// never clear a flag it already has.
    /// </summary>
    public bool forceKiPoison;
    public bool forceZeonPoison;
    /// <summary>
    /// Forzar el efecto confuso.
    /// </summary>
    public bool forceConfuses;
    public bool forceSeals;
    public bool forceDelayedBomb;
    /// <summary>
    /// Mareo mínimo que aplica el ataque.
    /// </summary>
    public float forceDizzy;
    /// <summary>
    /// Objetos ignorados (partes del propio personaje).
    /// </summary>
    public GameObject[] ignoredSelfParts;
    /// <summary>
    /// Mantiene los enemigos afectados cada vez que se activa el kame
    /// </summary>
    public bool keepEnemiesOnActive = false;

    /// <summary>
    /// Targets already damaged since the last reset, plus ignoredSelfParts; alreadyHit scans it
    /// linearly.
    /// </summary>
    private GameObject[] enemiesHit;

    /// <summary>
    /// La información sobre el ataque.
    /// </summary>
    private DamageInfo _damageInfo;
    /// <summary>
    /// LevelEnemies para remover la cuenta de efectos activados.
    /// </summary>
    private LevelEnemies lvlEnemies;
    private GameObject origen;

    /// <summary>
    /// Time of the last accepted hit, -1 until the first one, which keeps the resetHitsEvery timer
    /// idle.
    /// </summary>
    private float hitAt = -1f;
    /// <summary>
    /// -1 means unset; SetHitNum may store it before Awake builds the DamageInfo, and Awake then
    /// applies it.
    /// </summary>
    private int hitNum = -1;
    /// <summary>
    /// Other volumes of the same technique; each accepted hit is also recorded in their lists, and
    /// ResetHits drops every link.
    /// </summary>
    private List<AttackInfo> sharedAttacks = new List<AttackInfo>();

    public enum PushStyle
    {
        Directional,
        Area
    }

    void Awake()
    {
        // Keeps a DamageInfo already given by ActiveWeapon before Awake; otherwise builds one from
        // the inspector fields.
        if (_damageInfo == null)
        {
            _damageInfo = new DamageInfo(Damage, AttackType, damageType);
        }
        _damageInfo.alternativeHitEffect = alternativeHitEffect;
        _damageInfo.invulnerableHitEffect = invulnerableHitEffect;
        _damageInfo.onlyGrounded = onlyGrounded;
        _damageInfo.ignoresDodging = ignoresDodging;
        _damageInfo.hpPoison = _damageInfo.hpPoison || forceHpPoison;
        _damageInfo.kiPoison = _damageInfo.kiPoison || forceKiPoison;
        _damageInfo.zeonPoison = _damageInfo.zeonPoison || forceZeonPoison;
        _damageInfo.confuses = _damageInfo.confuses || forceConfuses;
        _damageInfo.seals = _damageInfo.seals || forceSeals;
        _damageInfo.delayedBomb = _damageInfo.delayedBomb || forceDelayedBomb;
        // dizzy takes the larger value, so forceDizzy is a floor: 0.3 against an incoming 0.5
        // keeps 0.5.
        _damageInfo.dizzy = Mathf.Max(_damageInfo.dizzy, forceDizzy);
        if (hitNum > -1)
        {
            SetHitNum(hitNum);
        }
        if (enemiesHit == null)
        {
            ResetHits();
        }
        lvlEnemies = LevelEnemies.GetLevelEnemies();
    }

    /// <summary>
    /// Clearing the flag means the first ActiveWeapon after a re-enable always starts with a fresh
    /// hit list.
    /// </summary>
    void OnDisable() {
        keepEnemiesOnActive = false;
    }

    private bool alreadyHit(GameObject newHit)
    {
        foreach (GameObject enemy in enemiesHit)
        {
            if (enemy == newHit)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adopts the caller's DamageInfo object and writes this volume's settings into it, so the
    /// caller's instance is changed too; Damage mirrors its value.
    /// </summary>
    public void ActiveWeapon(DamageInfo damageInfo)
    {
        _damageInfo = damageInfo;
        _damageInfo.alternativeHitEffect = alternativeHitEffect;
        _damageInfo.invulnerableHitEffect = invulnerableHitEffect;
        _damageInfo.onlyGrounded = onlyGrounded;
        _damageInfo.ignoresDodging = ignoresDodging;
        _damageInfo.hpPoison = _damageInfo.hpPoison || forceHpPoison;
        _damageInfo.kiPoison = _damageInfo.kiPoison || forceKiPoison;
        _damageInfo.zeonPoison = _damageInfo.zeonPoison || forceZeonPoison;
        _damageInfo.confuses = _damageInfo.confuses || forceConfuses;
        _damageInfo.seals = _damageInfo.seals || forceSeals;
        _damageInfo.delayedBomb = _damageInfo.delayedBomb || forceDelayedBomb;
        _damageInfo.dizzy = Mathf.Max(_damageInfo.dizzy, forceDizzy);
        Damage = damageInfo.Damage;
        // With keepEnemiesOnActive set, targets hit during the previous activation stay immune in
        // this one.
        if(!keepEnemiesOnActive){
            ResetHits();
        }
    }

    /// <summary>
    /// Empties the hit list and the shared links, then re-adds ignoredSelfParts so the attacker's
    /// own parts are never damaged; null entries are skipped by AddHitEnemyToSharedAndSelf.
    /// </summary>
    public void ResetHits()
    {
        enemiesHit = new GameObject[]{};
        if (sharedAttacks.Count > 0)
        {
            sharedAttacks.Clear();
        }
        foreach (GameObject ignoredSelfPart in ignoredSelfParts)
        {
            AddHitEnemyToSharedAndSelf(ignoredSelfPart);
        }
    }

    public void SetOrigen(GameObject origenGob) {
        origen = origenGob;
    }

    GameObject GetOrigen() {
        return origen != null? origen: gameObject;
    }

    void OnTriggerEnter(Collider other)
    {
        // The reset is checked before the tag test, so any trigger entry, even a wall, can restart
        // the hit list.
        if (resetHitsEvery >= 0 && hitAt != -1 && Time.time >= hitAt + resetHitsEvery) {
            ResetHits();
        }
        // Accepts a collider tagged as Tag or "Both"; a Tag of "Both" also accepts "Player" and
        // "Enemy".
        if ((other.CompareTag(Tag) || other.CompareTag("Both") || (Tag == "Both" && (other.CompareTag("Player") || other.CompareTag("Enemy"))))
            && !alreadyHit(other.gameObject))
        {
            PlayerAttributes otherPlayerAttributes = other.GetComponent<PlayerAttributes>();
            // A dodging target is neither damaged nor recorded, so it can still be hit on a later
            // entry; damage that ignores dodging or has bApplyAlways set hits it anyway.
            bool isDodgingAttack = otherPlayerAttributes != null && otherPlayerAttributes.IsDodging;
            bool canIgnoresDodging = _damageInfo.ignoresDodging || _damageInfo.bApplyAlways;
            if (!isDodgingAttack || canIgnoresDodging)
            {
                if (comboScore > 0) {
                    _damageInfo.comboScore = comboScore;
                }
                _damageInfo.cubeHit = gameObject;
                _damageInfo.hitPoint = other.ClosestPointOnBounds(transform.position) + offsetHit;
                // Directional pushes along the origin's forward on every hit; Area only sets the
                // sender when the DamageInfo has none, so the first sender found stays for later
                // hits.
                if (pushStyle == PushStyle.Directional) {
                    _damageInfo.hitDirection = GetOrigen().transform.forward;
                }else if (_damageInfo.gobjSender == null) {
                    _damageInfo.gobjSender = GetOrigen();
                }
                _damageInfo.reducedDmg = reducedToEnemies;
                // The target is recorded here and in every active shared volume before ApplyDamage
                // is sent.
                AddHitEnemyToSharedAndSelf(other.gameObject);
                hitAt = Time.time;
                other.SendMessage("ApplyDamage", _damageInfo);
                HitExplosion();
                if (stopKameOnHit != null)
                {
                    stopKameOnHit.BlockMovementAndRotation();
                }
                BloomEffect();
                if (! string.IsNullOrEmpty(OnHitSelfMessage)) {
                    SendMessageUpwards(OnHitSelfMessage, other, SendMessageOptions.DontRequireReceiver);
                }
                if (removeAfterDamage)
                {
                    DestroyThis();
                }
            }
        }else if(!other.CompareTag("Player") && ! other.CompareTag("Enemy") && !other.CompareTag("Both")
        && diesOnWallHit && other.name != "Repeller") {
            // Reached for colliders not tagged Player, Enemy or Both, other than one named
            // Repeller, when diesOnWallHit is set.
            SelfDestroy();
        }
    }

    /// <summary>
    /// Spawns onHitExplosion at this volume's position, turned by the prefab rotation times
    /// explosionUsesRotation's rotation when one is given.
    /// </summary>
    void HitExplosion() {
        if(onHitExplosion){
            if (origenOnExplosionToo){
                GameObject onHitExplosionInstance = 
                Instantiate(onHitExplosion, transform.position, explosionUsesRotation != null? onHitExplosion.transform.rotation*explosionUsesRotation.rotation: onHitExplosion.transform.rotation)  as GameObject;
                // Passes the stored origen field, which can be null, not the fallback from
                // GetOrigen.
                onHitExplosionInstance.SendMessage("SetOrigen", origen);
            }else{
                Instantiate(onHitExplosion, transform.position, explosionUsesRotation != null? onHitExplosion.transform.rotation*explosionUsesRotation.rotation: onHitExplosion.transform.rotation);
            }
        }
    }

    public void SelfDestroy() {//Usado por kame raycast, por si choca con la pared.
        HitExplosion();
        if (stopKameOnHit != null)
        {
            stopKameOnHit.BlockMovementAndRotation();
        }
        BloomEffect();
        DestroyThis();
    }

    private void BloomEffect()
    {
        if (bloomOnHit.useBloom)
        {
            // Clearing useBloom limits the fade to one until something sets it again; without a
            // camera or Bloom component the fade is simply dropped.
            bloomOnHit.useBloom = false;
            MouseCamera mc = MouseCamera.GetMouseCamera();
            if (mc != null)
            {
                Bloom _bloom = mc.GetComponent<Bloom>();
                if (_bloom != null)
                {
                    _bloom.ArtisticFadeInAndOut(bloomOnHit.increaseSpeed, bloomOnHit.pause, bloomOnHit.decreaseSpeed, bloomOnHit.intensity, bloomOnHit.threshold, bloomOnHit.color);
                }
            }
        }
    }

    void DestroyThis() {
        if(removesAlsoParent >= 0){
            // Turning the collider off stops further hits during the wait.
            GetComponent<Collider>().enabled = false;
            StartCoroutine(DestroyIn(GetParentGob(gameObject), removesAlsoParent));
        }else{
            if (lvlEnemies != null)
            {
                lvlEnemies.RemoveEffect(transform);
            }
            Destroy(gameObject);
        }
    }

    IEnumerator DestroyIn(GameObject target, float waitTime) {
        yield return new WaitForSeconds(waitTime);
        if (lvlEnemies != null)
        {
            lvlEnemies.RemoveEffect(target != null? target.transform: null);
        }
        Destroy(target);
    }

    GameObject GetParentGob(GameObject son) {
        if (manualParent != null)
        {
            return manualParent;
        }else{
            Transform parent = son.transform.parent;
            // Climbs while the parent exists and is not on layer 8. For A (layer 8) > B > C with C
            // calling, C's parent B passes and B's parent A fails, so B is returned; a root object
            // returns itself.
            return parent != null && parent.gameObject.layer != 8? GetParentGob(parent.gameObject): son;
        }
    }

    public GameObject[] GetEnemiesHit() {
        return enemiesHit;
    }

    /// <summary>
    /// Adopts the given array itself, not a copy, but AddHitEnemy replaces the array on each add,
    /// so later hits reach other volumes only through the shared list.
    /// </summary>
    public void CopyEnemiesHit(GameObject[] refEnemiesHit) {
        if (refEnemiesHit != null)
        {
            enemiesHit = refEnemiesHit;
        }else{
            enemiesHit = new GameObject[]{};
        }
    }

    void DestroyKaiser(Collider other)
    {
        GameObject parent = GetParentGob(gameObject);
        parent.SendMessage("DestroyKaiser", SendMessageOptions.DontRequireReceiver);
    }

    public void SetHitNum(int newHitNum)
    {
        hitNum = newHitNum;
        if (_damageInfo != null)
        {
            _damageInfo.hitNum = newHitNum;
        }
    }

    /// <summary>
    /// Links every AttackInfo under effectRef, inactive ones included, starting each from this
    /// volume's current hits.
    /// </summary>
    public void AddShared(GameObject effectRef)
    {
        foreach (AttackInfo child in effectRef.GetComponentsInChildren<AttackInfo>(true))
        {
            child.CopyEnemiesHit(GetEnemiesHit());
            AddSharedRef(child, true);
        }
    }

    public void AddSharedRefAlsoOnShared(AttackInfo newSharedCube) {
        AddSharedRef(newSharedCube, true);
    }

    /// <summary>
    /// Links both ways, and the Contains check ends the mutual calls. With addAlsoOnShared, every
    /// volume already linked here is also linked to the newcomer, so linking A to B and then to C
    /// leaves all three linked to each other.
    /// </summary>
    public void AddSharedRef(AttackInfo newSharedCube, bool addAlsoOnShared) {
        if (newSharedCube != this && !sharedAttacks.Contains(newSharedCube))
        {
            sharedAttacks.Add(newSharedCube);
            newSharedCube.AddSharedRef(this, false);
            if (addAlsoOnShared) {
                foreach(AttackInfo otherSharedCube in sharedAttacks) {
                    otherSharedCube.AddSharedRef(newSharedCube, false);
                    newSharedCube.AddSharedRef(otherSharedCube, false);
                }
            }
        }
    }

    public void AddHitEnemy(GameObject enemy) {
            System.Array.Resize(ref enemiesHit, enemiesHit.Length + 1);
            enemiesHit[enemiesHit.Length - 1] = enemy;
    }

    public void AddHitEnemyToSharedAndSelf(GameObject enemy) {
        if(enemy != null) {
            AddHitEnemy(enemy);
            foreach(AttackInfo otherSharedCube in sharedAttacks) {
                // Destroyed or inactive shared volumes are skipped and so do not learn about this
                // hit.
                if (otherSharedCube != null && otherSharedCube.gameObject.activeSelf)
                {
                    otherSharedCube.AddHitEnemy(enemy);
                }
            }
        }
    }
}
