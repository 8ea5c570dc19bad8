/*
 * Defines the shared enemy brain: it parses behaviour trees from text assets that start with '#',
 * stores them through pData, and runs the active tree from IALoop at an interval chosen by
 * difficulty. Incoming damage goes either into a regenerating magic shield or into
 * enemyAttributes, and health thresholds then trigger one-shot speech cutscenes and messages sent
 * by name. Death runs DropSoulsNDie, then the subclass's OnDeath; despawning runs DespawnCoro,
 * then an optional respawn through the sub-wave. Awake must run before Start, because it can swap
 * treeAsset for the New Game Plus tree before loadIAInfo parses it. Teleports, summons, trails and
 * player status effects are helpers that the tree's actions or SendMessage call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/**
 * This class is the base class for the generic
 * IAs and Combat Actions.
 * 
 * */
public abstract class IA : CommandController {

	[Header("Defensa")]
	[Range(0f, 1f)]
	public float counterChance;
	/// <summary>
	/// Maximum shield points. Start fills currentMShield to this value and RestoreMagicShield
	/// refills it; magical hits drain the shield instead of health while it is above zero.
	/// </summary>
	public float magicShield;
	/// <summary>
	/// Seconds from the shield breaking until the pre-effects warning; magicShieldPostWarningWait
	/// adds more seconds before the refill.
	/// </summary>
	public float magicShieldRestoreIn = 6f;
	public float magicShieldPostWarningWait = 0f;
	public bool showMShieldDmg = false;
	
	/// <summary>
	/// Remaining shield points; it can go below zero, and a magical hit only reaches health once
	/// this is zero or less.
	/// </summary>
	protected float currentMShield;

	public bool softShakeOnHit = false;

	/// <summary>
	/// Tree that EvaluateTree runs; RestoreMainIA, SetSecondaryIA and LoadFromStream replace it.
	/// </summary>
	private IANode rootNode;

	[Header("IAs")]
	public TextAsset treeAsset;
	public TextAsset[] secondaryTrees;
	public TextAsset newGamePlusTree;
	/// <summary>
	/// For each secondary tree, its number in pData's store; loadIAInfo grows it to the length of
	/// secondaryTrees and fills new slots with -1.
	/// </summary>
	private int[] secondaryIaNums;
	public bool canBeLockedOnFade = false;
	public Collider[] collActivators;

	public float ignoredNearTpDist = 0;

	[HideInInspector]
	public int LinkRandomNumber;
	[HideInInspector]
	public int LinkRandomExplored;

	/// <summary>
	/// Seconds between tree evaluations; Start replaces it with the difficulty entry when that
	/// entry is positive.
	/// </summary>
	public float fEvaluatePeriod = 1.0f;

	/// <summary>
	/// IALoop waits the larger of this and fEvaluatePeriod, so a sleep can only lengthen the gap.
	/// </summary>
	[HideInInspector]
	public float fSleepTime;

	/// <summary>
	/// Indexed by difficulty level (EASY is 0); a zero entry keeps the default fEvaluatePeriod.
	/// </summary>
	public float[] EvaluateByDifficulty = new float[4];

	/// <summary>
	/// Components from Direction2Player multiplied by the Movement value; SetDirection hands them
	/// to the animator.
	/// </summary>
	[HideInInspector]
	public float fDirection;
	[HideInInspector]
	public float fZDirection;

	[HideInInspector]
	public EnemyAttributes enemyAttributes;

	protected EnemyAnimationController animController;
	
	[HideInInspector]
	public CharacterController charCtrl;

	protected bool bInAction = false;

	[Header("Death Info")]
	public DeathEffect deathEffect;
	public GameObject deathParticle;
	public Transform deathPartPos;
	public float deathEffectWait = 0.2f;
	public float deathEffectSpeed = -2.5f;
	public float afterEffectDeathIn = 0.2f;
	public float deathPartWait = 0.1f;
	public bool summonOnDeath;

	[HideInInspector]
	public bool deathSummonDone;

	[Header("Summon")]
	public GameObject[] summonPrefabs;
	public Vector3[] summonOffset;
	public Transform[] summonBone;
	public float summonIn;

	[Header("Spawn Info")]
	public DeathEffect spawnEffect;
	public DeathEffect despawnEffect;
	public float spawnEffectSpeed = 1f;
	public float despawnEffectSpeed = 1f;

	[Header("Actions By HP")]
	public string[] hpPercentAction;
	[Range(0f, 1f)]
	public float[] hpPercentToAction;

	public GameObject[] trailGob;
	
	/// <summary>
	/// Speech areas in step with hpPercentToTalk; slot 0 also serves the random chatter in Talk().
	/// </summary>
	public InteractArea[] combatTalk = new InteractArea[1];

	[Range(0f, 1f)]
	public float[] hpPercentToTalk = new float[0];
	[Range(0f, 1f)]
	public float talkChance = 0.05f;
	
	protected InteractArea lastTalk = null;
	/// <summary>
	/// Starts at minus infinity so the four-second cooldown in Talk never blocks the first speech.
	/// </summary>
	protected float lastTalkAt = -Mathf.Infinity;

	[Header("Fade")]
	public bool untargetOnTp = true;

	[Header("Distances")]
	public float farFromStartDistance = 20f;
	public float[] distances = new float[]{2.5f, 5f, 8f, 10f};

	[Header("Other")]
	public CollisionLayers tangibleLayer = CollisionLayers.Tangible;
	public CollisionLayers intangibleLayer = CollisionLayers.Intangible;

	/// <summary>
	/// Looks up lvlEnemies on first use, so target works even before anything else has set it.
	/// </summary>
	public GameObject target {
		get {
			if (lvlEnemies == null) {
				lvlEnemies = LevelEnemies.GetLevelEnemies();
			}
			return lvlEnemies.PlayerGObj;
		}
	}

	protected TeleportPlace tpPlace;
	/// <summary>
	/// tpValue is passed to every teleport-point query; lastTpPoint remembers the index
	/// TeleportAnother chose, so the next query can avoid it.
	/// </summary>
	protected int tpValue = -1;
	protected int lastTpPoint = -1;

	protected bool shouldRespawn;

	/// <summary>
	/// Above zero once the death sequence has begun; DropSoulsNDie uses it to run only once.
	/// </summary>
	protected int droppingSouls;

	/// <summary>
	/// Renderers switched off by HideMesh, kept so RestoreMesh turns back on exactly those.
	/// </summary>
	private SkinnedMeshRenderer[] hiddenMeshes = new SkinnedMeshRenderer[0];

	/// <summary>
	/// Set once a tree has been parsed, so loadIAInfo does not parse the main asset twice.
	/// </summary>
	protected bool loadedIA;

	public abstract bool DoAction(int iAction);
	public abstract bool CheckCondition(int iCondition);
	public abstract void StopMovement();
	public abstract IEnumerator OnDeath();

	public IANode RootNode {
		get { return rootNode; }
	}

	/// <summary>
	/// Starts with an empty node so EvaluateTree has a tree to walk before any asset is loaded.
	/// </summary>
	public IA() {
		rootNode = new IANode(string.Empty, string.Empty);
	}

	public void EvaluateTree() {
		if (rootNode != null) {
			rootNode.EvaluateNode(this);
		}
	}

	/// <summary>
	/// A negative index reparses the main tree; if no secondary tree is found, the current tree
	/// stays in place.
	/// </summary>
	public void SetSecondaryIA (int i) {
		if (i < 0) {
			RestoreMainIA ();
		} else {
			//We're going to force us out from curently loadding IAs
			IANode ia = GetSecondaryIA (i);
			if (ia != null) {
				rootNode = ia;
				loadedIA = true;
			}
		}
	}

	/// <summary>
	/// These take no arguments, so they can be reached by name through SendMessage, for example
	/// from the hpPercentAction entries.
	/// </summary>
	void SetSecondaryIA0 () { SetSecondaryIA(0); }
	void SetSecondaryIA1 () { SetSecondaryIA(1); }
	void SetSecondaryIA2 () { SetSecondaryIA(2); }
	void SetSecondaryIA3 () { SetSecondaryIA(3); }
	void SetSecondaryIA4 () { SetSecondaryIA(4); }
	void SetSecondaryIA5 () { SetSecondaryIA(5); }

	/// <summary>
	/// Parses treeAsset's bytes into a new rootNode; with no asset, nothing changes and loadedIA
	/// stays as it was.
	/// </summary>
	public void RestoreMainIA () {
		if (treeAsset != null) {
			MemoryStream mStream = new MemoryStream (treeAsset.bytes);
			StreamReader sReader = new StreamReader (mStream);

			LoadFromStream (sReader);

			sReader.Close ();
			mStream.Close ();
			loadedIA = true;
		}
	}

	/// <summary>
	/// When the array exists and slot num holds an asset, this parses a fresh tree from that asset
	/// on every call; otherwise it fetches the tree stored in pData under secondaryIaNums[num]. An
	/// index past either array throws.
	/// </summary>
	IANode GetSecondaryIA (int num) {//num starts by 0
		if (secondaryTrees != null) {
			IANode ia = null;
			if (ia == null && secondaryTrees[num] != null) {
				MemoryStream mStream = new MemoryStream (secondaryTrees[num].bytes);
				StreamReader sReader = new StreamReader (mStream);
				
				IANode secondaryIA = LoadSecondaryFromStream (sReader);
				
				sReader.Close ();
				mStream.Close ();
				return secondaryIA;
			}
		}
		return pData.GetIA(secondaryIaNums [num]);
	}
	/// <summary>
	/// Stores the tree in pData and returns its number; the callers in this class ignore that
	/// number.
	/// </summary>
	int SetIA (IANode bTree) {
		return pData.SetIA (bTree);
	}

	/// <summary>
	/// Gets pData, parses the main tree unless one is already loaded, and registers it; then sizes
	/// secondaryIaNums and loads every secondary tree.
	/// </summary>
	public void loadIAInfo() {
		if (pData == null) {
			pData = PersistentData.FindPersistenData ();
		}

		IANode ia = null;
		if (ia != null) {
			rootNode = ia;
		}
		//If it's not null, we shouldn't load it again
		else if (treeAsset != null) {
			//Check again if the IA is still not loaded
			if (!loadedIA) {
				RestoreMainIA ();
			}
			// Registers rootNode even when it was loaded earlier, for example by SetSecondaryIA.
			SetIA(rootNode);
		}

		if (secondaryTrees != null) {
			for (int i = 0; i < secondaryTrees.Length; i++) {
				if (secondaryIaNums == null) {
					secondaryIaNums = new int[0];//Avoid crash
				}
				// Grows the array one slot at a time, so each new slot starts at -1 and existing
				// numbers are kept.
				if (secondaryIaNums.Length < i + 1) {//If it doesn't exists, we crate a new value
					System.Array.Resize (ref secondaryIaNums, i + 1);
					secondaryIaNums [i] = -1;
				}
				ia = GetSecondaryIA (i);

				if (ia == null && secondaryTrees[i] != null) {

					MemoryStream mStream = new MemoryStream (secondaryTrees[i].bytes);
					StreamReader sReader = new StreamReader (mStream);
					
					IANode secondaryIA = LoadSecondaryFromStream (sReader);

					sReader.Close ();
					mStream.Close ();
					SetIA(secondaryIA);
				}
			}
		}
	}

	public int droppingSoulsState {
		get { return droppingSouls; }
		set { droppingSouls = value; }
	}

	public bool isDroppingSouls {
		get { return droppingSouls > 0; }
		// Maps true to 1 and false to 0, so isDroppingSouls and droppingSoulsState share one
		// counter.
		set { droppingSoulsState = (value) ? 1 : 0; }
	}

	/// <summary>
	/// Plays the death effect at deathEffectSpeed; any other enum value plays nothing. With the
	/// negative default speed, Fade takes the fade-out branch of the override below.
	/// </summary>
	protected void UseDeathEffect() {
		switch (deathEffect) {
		case DeathEffect.Fade:
			Fade (deathEffectSpeed);
			break;
		case DeathEffect.Dissolve:
			Dissolve (deathEffectSpeed, false);
			break;
		case DeathEffect.Rim:
			Rim (deathEffectSpeed);
			break;
		}
	}

	protected void UseDespawnEffect() {
		switch (despawnEffect) {
		case DeathEffect.Fade:
			Fade (despawnEffectSpeed);
			break;
		case DeathEffect.Dissolve:
			Dissolve (despawnEffectSpeed, false);
			break;
		case DeathEffect.Rim:
			Rim (despawnEffectSpeed);
			break;
		}
	}

	protected override void ActivateAnimCondition(string condition) {
		animController.ActivateAnimCondition(condition);
	}
	protected override AnimationController GetAnimController() {
		return animController;
	}

	/// <summary>
	/// Caches the components the rest of the class reads. It swaps in the New Game Plus tree here
	/// because Start parses treeAsset through loadIAInfo, so a later swap would not take effect.
	/// </summary>
	void Awake() {
		animController = GetComponent<EnemyAnimationController>();
		charCtrl = GetComponent<CharacterController>();
		enemyAttributes = GetComponent<EnemyAttributes>();
		if (pData == null) {
			pData = PersistentData.FindPersistenData();
		}
		if (pData.IsNewGamePlus && newGamePlusTree != null) {
			treeAsset = newGamePlusTree;
		}
		AwakeSon ();
	}

	protected virtual void AwakeSon () {}

	public override void Start ()
	{
		base.Start ();
		//Load the info
		int a = (int)pData.getDificultyLevel();

		if (EvaluateByDifficulty[a] > 0) {
			fEvaluatePeriod = EvaluateByDifficulty[a];
		}
		loadIAInfo ();
		// Swaps each threshold with any earlier, larger one and moves the combatTalk entry along
		// with it, so each speech stays paired with its threshold; for example, {0.5, 0.2} becomes
		// {0.2, 0.5}.
		if (hpPercentToTalk.Length > 0) {
			for (int i = 0; i < hpPercentToTalk.Length; i++) {
				for (int j = 0; j < i; j++) {
					if (hpPercentToTalk [i] < hpPercentToTalk [j]) {
						//Interchange
						float tempPercent = hpPercentToTalk [i];
						InteractArea tempTalk = combatTalk [i];
						
						hpPercentToTalk [i] = hpPercentToTalk [j];
						combatTalk [i] = combatTalk [j];
						
						hpPercentToTalk [j] = tempPercent;
						combatTalk [j] = tempTalk;
					}
				}
			}
		}
		// Same swapping for the action thresholds, keeping each message name with its percentage.
		if (hpPercentToAction.Length > 0) {
			for (int i = 0; i < hpPercentToAction.Length; i++) {
				for (int j = 0; j < i; j++) {
					if (hpPercentToAction [i] < hpPercentToAction [j]) {
						//Interchange
						float tempPercent = hpPercentToAction [i];
						string tempAction = hpPercentAction [i];
						
						hpPercentToAction [i] = hpPercentToAction [j];
						hpPercentAction [i] = hpPercentAction [j];
						
						hpPercentToAction [j] = tempPercent;
						hpPercentAction [j] = tempAction;
					}
				}
			}
		}
		trailoff ();
		// The shield starts full; trails were switched off just above, so they don't emit until
		// trailon.
		currentMShield = magicShield;
	}
	
	/// <summary>
	/// Stops any running loop first so that only one IALoop runs; both calls use the string form
	/// because StopCoroutine by name only stops coroutines started by name.
	/// </summary>
	public void StartIALoop() {
		StopCoroutine("IALoop");
		StartCoroutine("IALoop");
	}
	
	/// <summary>
	/// Skips one frame first, then evaluates only while CanControl; the tree still ticks on
	/// schedule while control is off, but does nothing. For example, a period of 1 and a sleep of 3
	/// give a 3-second wait.
	/// </summary>
	public IEnumerator IALoop() {
		yield return 0;//To ensure it's started

		while (true) {
			if (CanControl) {
				EvaluateTree();
			}
			float fWait = (fEvaluatePeriod > fSleepTime) ? fEvaluatePeriod : fSleepTime;	
			yield return new WaitForSeconds(fWait);
		}
	}

	public void SaveToFile(string fileName) {
		StreamWriter sr = new StreamWriter(fileName);
		
		// ParseNode is given the writer here and writes the tree out.
		rootNode.ParseNode(sr);
		
		sr.Close();
	}
	
	public void LoadFromFile(string fileName) {
		StreamReader sr = new StreamReader(fileName);
		
		try {
			LoadFromStream (sr);
		} catch {
			sr.Close();
			throw;
		}
		
		sr.Close();
	}

	/// <summary>
	/// The first character must be '#'; it is consumed before parsing, and the old tree is kept if
	/// this check throws.
	/// </summary>
	public void LoadFromStream(StreamReader sr) {
		if (sr.Read() != ((int)'#'))
			throw new System.NotSupportedException();
		
		rootNode = new IANode(string.Empty, string.Empty);
		rootNode.ParseNode(sr);
	}

	/// <summary>
	/// Same format check as LoadFromStream, but it returns the tree and leaves rootNode alone.
	/// </summary>
	public IANode LoadSecondaryFromStream(StreamReader sr) {
		if (sr.Read() != ((int)'#'))
			throw new System.NotSupportedException();
		
		IANode sNode = new IANode(string.Empty, string.Empty);
		sNode.ParseNode(sr);
		return sNode;
	}

	protected void UpdateDirections() {
		UpdateDirections (Movement.Towards);
	}

	/// <summary>
	/// The enum's integer value scales both components, so the sign of the Movement value sets
	/// whether the enemy faces towards the player or away.
	/// </summary>
	protected void UpdateDirections (Movement direction) {
		Vector2 vDirection = Direction2Player();
		fDirection = vDirection.x * (int) direction;
		fZDirection = vDirection.y * (int) direction;
	}

	protected void SetDirection() {
		SetDirection(Movement.Towards);
	}

	public string GetCurrentAnim() {
		return animController.GetAnimName();
	}
	
	public string GetLastAnim() {
		return animController.GetLastAnim();
	}

	protected void SetDirection(Movement movDir) {
		animController.SetDirection(new Vector3(fDirection, 0f, fZDirection), movDir);
	}
	
	/// <summary>
	/// Puts the enemy at the player's height first, so only horizontal distance counts; for
	/// example, enemy (0,5,0) and player (3,0,4) give 5.
	/// </summary>
	public float Distance2Player() {
		Vector3 auxVector = new Vector3(transform.position.x, target.transform.position.y, transform.position.z);
		float fDistance = Vector3.Distance(auxVector, target.transform.position);
		return Mathf.Abs(fDistance);
	}
	
	public bool EnemyInDistance(float distance) {
		return lvlEnemies.EnemyInDistance(gameObject, distance);
	}

	/// <summary>
	/// Scales the offset so the larger axis becomes ±1 and the other becomes the ratio; for
	/// example, dx 4 and dz -2 give (1, -0.5).
	/// </summary>
	public virtual Vector2 Direction2Player() {
		Vector2 vDirection;//No funciona si distanciaX o distanciaY son 0
		vDirection = new Vector2();
		float distanceX = target.transform.position.x - gameObject.transform.position.x;
		float distanceZ = target.transform.position.z - gameObject.transform.position.z;
		if (distanceX != 0 && distanceZ != 0)
		{
			if (Mathf.Abs(distanceX) > Mathf.Abs(distanceZ))
			{
				vDirection.x = 1 * ((distanceX < 0) ? -1 : 1);
				vDirection.y = ((Mathf.Abs(distanceZ) / Mathf.Abs(distanceX))  * ((distanceZ < 0) ? -1 : 1));
			}
			else
			{
				vDirection.y = 1 * ((distanceZ < 0) ? -1 : 1);
				vDirection.x = ((Mathf.Abs(distanceX) / Mathf.Abs(distanceZ))  * ((distanceX < 0) ? -1 : 1));
			}
		}
		return vDirection;
	}

	public Vector3 Direction3Player()
	{
		Vector2 v2Dir = Direction2Player ();
		return new Vector3(v2Dir.x, 0f, v2Dir.y);
	}

	/// <summary>
	/// Point just past the controller's largest horizontal size, plus 0.5, in the player's
	/// direction and raised 1.75. The direction is not unit length: a size of 1 by 2 gives 2.5, and
	/// a direction of (1,0,0.5) gives an offset of (2.5, 1.75, 1.25).
	/// </summary>
	public Vector3 GetPlayerMovePosition() {
		Vector3 vDirection = Direction3Player();

		Vector3 collSize = charCtrl.bounds.size;

		float distance = collSize.x > collSize.z ? collSize.x : collSize.z;
		distance += 0.5f;

		return transform.position + new Vector3(0, 1.75f, 0) + (vDirection * distance);
	}
	public override void SetInvulnerable(bool b) {
		enemyAttributes.bIsInvulnerable = b;
	}

	public override bool IsInvulnerable() {
		return enemyAttributes.bIsInvulnerable;
	}

	public bool CollideWithEnemies {
		set {
			// Making a dead enemy solid again is ignored; turning collision off always applies,
			// and it updates the layer and every activator collider together.
			if ((value && !enemyAttributes.IsDead) || !value) {
				enemyAttributes.HasCollision = value;
				gameObject.layer = value ? (int)tangibleLayer : (int)intangibleLayer;
				//Cambiar las capas de todos los cills activadores
				foreach (Collider c in collActivators) {
					c.enabled = value;
				}
			}
		}
	}

	public virtual void Tangible() {
		CollideWithEnemies = true;
	}

	public virtual void Intangible() {
		CollideWithEnemies = false;
	}
	
	/// <summary>
	/// While the shield is up, a magical hit goes wholly into the shield, even if it is larger than
	/// what remains. For example, a shield of 30 hit for 50 drops to -20 and health is untouched.
	/// Later magical hits reach health until the refill, so only one restore runs per break.
	/// </summary>
	protected override void ApplyDamage2(DamageInfo dmInfo) {
		if (dmInfo.damageType == DamageType.MAGICAL && currentMShield > 0) {
			//If it's magical, check magic shield
			float critMult = enemyAttributes.GetCritMult(dmInfo, true);
			int damage = enemyAttributes.CalculateTotalDamage(dmInfo, critMult);

			if (critMult > 1f) {
				enemyAttributes.CritAction (dmInfo, damage, true);
			}
			currentMShield -= damage;
			if (showMShieldDmg) {
				enemyAttributes.ShowDamage(true, dmInfo, damage, critMult);
			}
			if (currentMShield <= 0) {
				StartCoroutine(RestoreMagicShield());
			}
		} else {
			// Speech and health actions are checked only if this hit left the enemy alive.
			enemyAttributes.ApplyDamage2 (dmInfo);
			if (!IsDead()) {
				CheckTalk ();
				CheckAction ();
			}
		}
	}

	protected override void BlockAttack(DamageInfo dmInfo){
		ForceAnimCondition ("block", "parry");
		enemyAttributes.ComboDeathBar (dmInfo);
	}

	/// <summary>
	/// Plays the speech of the first slot whose threshold is above current health; for example,
	/// thresholds {0.25, 0.5} at health 0.4 pick slot 1.
	/// </summary>
	protected void CheckTalk () {
		if (hpPercentToTalk.Length > 0) {
			for (int i = 0; i < hpPercentToTalk.Length; i++) {
				if (hpPercentToTalk[i] > enemyAttributes.Clamped01Health) {
					Talk (i);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Walks from the last threshold down and sends each passed entry's message. It then cuts the
	/// array to length i, so that entry and every later one can never fire again; for example,
	/// {0.3, 0.6} at health 0.5 fires slot 1 and leaves {0.3}.
	/// </summary>
	protected void CheckAction() {
		if (hpPercentAction.Length > 0) { //Reverse
			for (int i = hpPercentToAction.Length - 1; i >= 0; i--) {
				if (hpPercentToAction[i] > enemyAttributes.Clamped01Health) {
					SendMessage (hpPercentAction[i]);
					System.Array.Resize<float> (ref hpPercentToAction, i);//Cut the last values
				}
			}
		}
	}

	protected virtual void MagicShieldEffects(bool b) {}
	protected virtual void MagicShieldPreEffects(bool b) {}

	/// <summary>
	/// Breaks the shield visuals, waits, shows the warning, waits again, then refills; the shield
	/// is refilled even after death, but the effects are not turned back on.
	/// </summary>
	IEnumerator RestoreMagicShield() {
		MagicShieldEffects (false);
		yield return new WaitForSeconds (magicShieldRestoreIn);
		MagicShieldPreEffects (true);
		yield return new WaitForSeconds (magicShieldPostWarningWait);
		currentMShield = magicShield;
		if (!enemyAttributes.IsDead) {
			MagicShieldEffects(true);
		}
	}

	public void selfdestroy() {
		GameObject.Destroy(this.gameObject);
	}

	/// <summary>
	/// The guard makes this run once. The summon runs alongside, while particles and soul drops are
	/// awaited in order; a suicide skips the souls. OnDeath starts last.
	/// </summary>
	protected IEnumerator DropSoulsNDie() {
		if (!isDroppingSouls) {
			isDroppingSouls = true;
			if (summonOnDeath) {
				StartCoroutine(DeathSummon());
			}
			if (deathParticle != null) {
				yield return StartCoroutine(InstantiateDeathParticles());
			}
			if (!enemyAttributes.suicided) {
				yield return StartCoroutine(enemyAttributes.DroppingSouls());
			}
			enemyAttributes.DestroyWaterParticles();
			StartCoroutine(OnDeath());
		}
	}

	/// <summary>
	/// summonOffset needs an entry for every prefab; a missing bone falls back to the enemy's own
	/// transform.
	/// </summary>
	protected IEnumerator DeathSummon () {
		yield return new WaitForSeconds (summonIn);
		//Instantiate the summons
		for (int i = 0; i < summonPrefabs.Length; i++) {
			SummonAt(i, summonOffset[i], (summonBone.Length > i) ? summonBone[i] : transform);
		}

		deathSummonDone = true;
	}

	public virtual IEnumerator InstantiateDeathParticles() {
		yield return new WaitForSeconds(deathPartWait);
		if (deathPartPos != null) {
			Instantiate(deathParticle, deathPartPos.position, transform.rotation * deathParticle.transform.rotation);
		} else {
			// The controller center is local, so it is scaled by each axis of localScale before
			// being added to the world position.
			Vector3 center = charCtrl.center;
			if (transform.localScale != Vector3.one) {
				center.x *= transform.localScale.x;
				center.y *= transform.localScale.y;
				center.z *= transform.localScale.z;
			}
			Instantiate(deathParticle, transform.position + center, transform.rotation * deathParticle.transform.rotation);
		}
	}

	/// <summary>
	/// After a hit, recomputes the direction to the player and turns to face it.
	/// </summary>
	protected override void Reencararse (DamageInfo dmgInfo){
		UpdateDirections();
		SetDirection();
	}

	public override bool IsDead() {
		return enemyAttributes.IsDead;
	}

	#region Metodos de SlowEffect

	protected override void StartAcumSlow() {
		if (animController) {
			animController.StartAcumSlow();
		}
	}

	protected override void StopAcumSlow() {
		if (animController) {
			animController.StopAcumSlow();
		}
	}
	
	#endregion
	#region Trail

	public void trailon() {
		foreach (GameObject trail in trailGob) {
			// Only non-null, active trails get the message.
			if (trail != null && trail.activeSelf) {
				trail.SendMessage("SetEmit", true);
			}
		}
	}

	public void trailoff() {
		foreach (GameObject trail in trailGob) {
			if (trail != null  && trail.activeSelf) {
				trail.SendMessage("SetEmit", false);
			}
		}
	}

	#endregion
	#region TP Points
	
	protected virtual TeleportPlace DefaultTpPlace() {
		return TeleportPlace.None;
	}

	/// <summary>
	/// Resets tpPlace to its default even when no move happens; Vector3.zero stands for no point
	/// found, and the enemy stays put.
	/// </summary>
	protected void TeleportTo(Vector3 destination) {
		tpPlace = DefaultTpPlace ();
		if (destination != Vector3.zero) {
			if (untargetOnTp && IsTargeted()) {
				lvlEnemies.Untarget(transform);
			}
			transform.position = destination;
		}
	}

	protected virtual void TeleportToPlace() {
		switch (tpPlace) {
		case TeleportPlace.RandomPoint:
			TeleportRandom();
			break;
		case TeleportPlace.NearestPoint:
			TeleportNearest();
			break;
		case TeleportPlace.FarestPoint:
			TeleportFarest();
			break;
		case TeleportPlace.Closest2Player:
			TeleportNearest2Player();
			break;
		case TeleportPlace.Farest2Player:
			TeleportFarest2Player();
			break;
		case TeleportPlace.Special:
			TeleportSpecial();
			break;
		case TeleportPlace.Another:
			TeleportAnother();
			break;
		}
		// Runs after every choice, including None, so the animator's base height follows the new
		// position.
		animController.SetInitialY ();
	}

	protected virtual void TeleportAnother() {
		// Stores the chosen point so the next call passes it back as the previous one.
		lastTpPoint = lvlEnemies.AnotherTpPoint (lastTpPoint, GetWave (), tpValue);
		TeleportTo (lvlEnemies.GetAnotherPointPos(lastTpPoint, GetWave ()));
	}

	protected virtual void TeleportRandom() {
		TeleportTo(lvlEnemies.RandomTpPoint(GetWave (), tpValue));
	}
	
	protected virtual void TeleportNearest() {
		TeleportTo(lvlEnemies.NearestTpPoint(transform, GetWave (), tpValue, ignoredNearTpDist));
	}
	
	protected virtual void TeleportFarest() {
		TeleportTo(lvlEnemies.FarestTpPoint(transform, GetWave (), tpValue));
	}
	
	protected virtual void TeleportNearest2Player() {
		TeleportTo(lvlEnemies.NearestTpPoint(target.transform, GetWave (), tpValue, ignoredNearTpDist));
	}
	
	protected virtual void TeleportFarest2Player() {
		TeleportTo(lvlEnemies.FarestTpPoint(target.transform, GetWave (), tpValue));
	}

	protected virtual void TeleportSpecial() {
		TeleportRandom();
	}

	/// <summary>
	/// Null when the enemy belongs to no sub-wave; the teleport queries and wave checks receive
	/// that null.
	/// </summary>
	protected virtual EnemiesWave GetWave() {
		if (enemyAttributes.SubWave != null) {
			return enemyAttributes.SubWave.GetWave;
		} else {
			return null;
		}
	}

	#endregion
	#region Mierdas de Editor

	/// <summary>
	/// Draws one wire ring per distance, each less red by 0.2: four rings get red values 1, 0.8,
	/// 0.6 and 0.4.
	/// </summary>
	public void OnDrawGizmos() {
		Vector3 pos = transform.position;
		Color c = Color.red;
		for (int i = 0; i < distances.Length; i++) {
			Gizmos.color = c;
			Gizmos.DrawWireSphere (pos, distances [i]);
			c.r -= 0.2f;
		}
	}

	#endregion
	#region Heredados

	protected override void OnHit () {
		base.OnHit ();
	}

	protected override void OnHitEffects(DamageInfo dmInfo) {
		// Flashes the rim at speed 10 on every hit, and shakes the camera only if softShakeOnHit
		// is set.
		Rim (10f);
		if (softShakeOnHit) {
			SoftShakeCamera();
		}
	}
	
	protected override void StartDead() {
		//Untarget me before talking: lastTalk
		lvlEnemies.Untarget (transform);
		if (enemyAttributes.minibarRef != null) {
			enemyAttributes.minibarRef.gameObject.SetActive(false);//Disable the bar
		}
		// The wave check runs after the untarget call, before any speech is stopped.
		CheckLastEnemy ();

		if (lastTalk != null) {
			lastTalk.ForceStop();
		}
	}

	protected virtual void CheckLastEnemy () {
		//Check if it's the last wave enemy
		bool waveFinished = enemyAttributes.SubWave != null ? 
							lvlEnemies.CheckFinishedWaves(GetWave()) : false;
		if (waveFinished) {
			if (lvlEnemies.PlayWaveSound(GetWave())) {
				target.SendMessage("PlayEndWaveSound", lvlEnemies.GetEndWaveSound());
			}
			if (lvlEnemies.SlowAtWaveEnd(GetWave())) {
				lvlEnemies.PauseAndRestore ();
			}
		}
	}

	/// <summary>
	/// Marks the attributes dead, then runs the same cleanup as a normal death.
	/// </summary>
	public virtual void EnvironmentDeath() {
		//Override this!
		enemyAttributes.OnDeath ();
		StartDead();
	}

	protected override bool InvulnerableToProjectiles() {
		return enemyAttributes.invulnerableToProjectiles;
	}

	#endregion

	#region RESPAWN!
	protected void RespawnMe(){
		StartCoroutine (RespawnCoro());
	}

	protected virtual void InstantDespawn() {
		bInAction = true;
		// Clears shouldRespawn so RespawnCoro removes the enemy without asking the sub-wave for a
		// replacement.
		shouldRespawn = false;
		animController.TransformationForceState("despawn");
	}

	/// <summary>
	/// Waits for the whole despawn, then respawns through the sub-wave only if shouldRespawn is
	/// set; the enemy is removed from lvlEnemies either way.
	/// </summary>
	IEnumerator RespawnCoro(){
		//Destroy/Despawn:
		yield return StartCoroutine (DespawnCoro());

		if (enemyAttributes != null && enemyAttributes.SubWave != null && shouldRespawn) {
			enemyAttributes.SubWave.Respawn (enemyAttributes);
		}
		lvlEnemies.RemoveEnemy (this.gameObject);
	}

	/// <summary>
	/// Makes the enemy inert and unlockable first. It then waits for any running fade or dissolve
	/// so the despawn effect doesn't start on top of it, and finally waits for the despawn effect
	/// itself to end.
	/// </summary>
	protected virtual IEnumerator DespawnCoro() {
		//Go untargetable and so
		SetInvulnerable(true);

		bInAction = true;
		CanControl = false;
		CollideWithEnemies = false;
		tag = "Untagged";//No targeteable, ni con el random ni nah

		enemyAttributes.RemoveBoss ();

		//Turn off trails
		foreach (GameObject g in trailGob) 
			if (g != null)
				g.SendMessage ("DestroyThis", SendMessageOptions.DontRequireReceiver);
		
		while (IsFading() || IsDissolving()) {
			yield return 0;
		}
		//Despawn. Use despawnEffect:
		UseDespawnEffect ();
		yield return new WaitForSeconds(afterEffectDeathIn);
		while (IsFading() || IsDissolving()) {
			yield return 0;
		}
	}
	#endregion
	#region Respawn

	/// <summary>
	/// Climbs parents recursively and returns the root of the hierarchy; a transform with no parent
	/// returns itself.
	/// </summary>
	protected Transform GetParent (Transform son) {
		if (son.parent != null) {
			return GetParent(son.parent);
		}
		return son;
	}

	/// <summary>
	/// Counts as targeted when the lock-on points at this transform or at any of its weak spots.
	/// </summary>
	protected bool IsTargeted() {
		if (lvlEnemies == null) {
			lvlEnemies = LevelEnemies.GetLevelEnemies ();
		}
		Transform targeted = lvlEnemies.GetTarget();
		if (targeted == transform) {
			return true;
		}
		foreach (WeakSpot w in weakSpots) {
			if (targeted == w.transform) {
				return true;
			}
		}
		return false;
	}

	protected override void Fade(float speed, bool onlyIfSameStart) {
		base.Fade (speed, onlyIfSameStart);
		// A negative speed means fading out: the enemy becomes unlockable, or the lock-on marker
		// is hidden. A positive speed undoes these changes; the untarget happens only on the way
		// out.
		if (speed < 0f) {
			if (!canBeLockedOnFade) {
				enemyAttributes.canBeLocked = false;
			} else if (IsTargeted()) {
				lvlEnemies.HideLockOn();
			}
			if (untargetOnTp && IsTargeted()) {
				lvlEnemies.Untarget(transform);
			}
			if (enemyAttributes.hideBarOnFade) {
				enemyAttributes.HideMinibar(true);
			}
		} else {
			if (!canBeLockedOnFade) {
				enemyAttributes.canBeLocked = true;
			} else if (IsTargeted()) {
				lvlEnemies.RestoreLockOn();
			}
			if (enemyAttributes.hideBarOnFade) {
				enemyAttributes.HideMinibar(false);
			}
		}
	}

	/// <summary>
	/// Sets suicided before KillMe, so DropSoulsNDie skips the soul drop for this death.
	/// </summary>
	protected void Kamikaze() {
		//We suicide!
		if (!enemyAttributes.IsDead) {
			enemyAttributes.suicided = true;
			KillMe();
			enemyAttributes.RemoveBossNow();
		}
	}

	protected void SetUntargetable () {
		//We untarget us
		enemyAttributes.canBeLocked = false;
		lvlEnemies.Untarget (transform);
	}
	public void SetTargetable () {
		enemyAttributes.canBeLocked = true;
	}

	/// <summary>
	/// Same choice as the death effect, but at spawnEffectSpeed, and Dissolve gets true here where
	/// the death and despawn effects pass false.
	/// </summary>
	protected void SpawnEffect () {
		switch (spawnEffect) {
		case DeathEffect.Fade:
			Fade (spawnEffectSpeed, false);
			break;
		case DeathEffect.Dissolve:
			Dissolve (spawnEffectSpeed, true);
			break;
		case DeathEffect.Rim:
			Rim (spawnEffectSpeed);
			break;
		}
	}

	#endregion
	#region ClaveLuz

	void Talk () {
		Talk (-1);
	}
	
	/// <summary>
	/// Enforces a four-second gap between lines. A threshold speech plays once, and its slot is
	/// nulled afterwards. The random path uses only slot 0 and passes with probability talkChance;
	/// for example, 0.05 gives a 5% chance per call.
	/// </summary>
	void Talk (int fromDamage) {
		float restHablar = 4f;//Silencio entre rozar vale?
		if (!IsDead()) {
			if (fromDamage >= 0 && combatTalk[fromDamage] != null && lastTalkAt + restHablar < Time.time) {
				lastTalkAt = Time.time;
				combatTalk [fromDamage].ActivateCutscene();
				lastTalk = combatTalk [fromDamage];
				System.Array.Resize<float> (ref hpPercentToTalk, fromDamage);
				combatTalk[fromDamage] = null;
			} else if (fromDamage == -1 && combatTalk.Length > 0 && combatTalk[0] != null 
			           && lastTalkAt + restHablar < Time.time && talkChance > Random.Range(0f, 1f)) {
				lastTalkAt = Time.time;
				combatTalk [0].ActivateCutscene();
				lastTalk = combatTalk [0];
			}
		}
	}
	
	/// <summary>
	/// False when lvlEnemies is unset; the status methods below then go on to use lvlEnemies.
	/// </summary>
	private bool PlayerImmuneToAlteredStates {
		get {return lvlEnemies != null && lvlEnemies.PlayerImmuneToAlteredStates;}
	}

	/// <summary>
	/// Each status effect restarts its coroutine by name, so reapplying it resets the timer instead
	/// of stacking a second copy.
	/// </summary>
	void ConfusePlayer () {
		if (!PlayerImmuneToAlteredStates) {
			lvlEnemies.StopCoroutine("ConfusionCoroutine");
			lvlEnemies.StartCoroutine("ConfusionCoroutine");
		}
	}

	void PoisonPlayer () {
		if (!PlayerImmuneToAlteredStates) {
			lvlEnemies.StopCoroutine("HPPoisonCoro");
			lvlEnemies.StartCoroutine ("HPPoisonCoro");
		}
	}
	
	void KiPoisonPlayer () {
		if (!PlayerImmuneToAlteredStates) {
			lvlEnemies.StopCoroutine("KiPoisonCoro");
			lvlEnemies.StartCoroutine ("KiPoisonCoro");
		}
	}

	void ZeonPoisonPlayer () {
		if (!PlayerImmuneToAlteredStates) {
			lvlEnemies.StopCoroutine("ZeonPoisonCoro");
			lvlEnemies.StartCoroutine ("ZeonPoisonCoro");
		}
	}
	
	void SealPlayer () {
		if (!PlayerImmuneToAlteredStates) {
			lvlEnemies.StopCoroutine("SealedCoroutine");
			lvlEnemies.StartCoroutine ("SealedCoroutine");
		}
	}

	void InvertCamera10() {
		if (!PlayerImmuneToAlteredStates) {
			mouseCam.StopCoroutine("InvertCoro");
			// Sets the duration before restarting, because InvertCoro is started fresh and reads
			// invertTime.
			mouseCam.invertTime = 5f;
			mouseCam.StartCoroutine("InvertCoro");
		}
	}

	void InvertCamera20() {
		if (!PlayerImmuneToAlteredStates) {
			mouseCam.StopCoroutine("InvertCoro");
			mouseCam.invertTime = 10f;
			mouseCam.StartCoroutine("InvertCoro");
		}
	}

	/// <summary>
	/// Stops any timed inversion and inverts the camera until RestoreInvertCamera runs; that
	/// restore skips the immunity check, so it can always undo the inversion.
	/// </summary>
	void InvertCamera() {
		if (!PlayerImmuneToAlteredStates) {
			mouseCam.StopCoroutine("InvertCoro");
			mouseCam.InverseCamera(true);
		}
	}
	
	void RestoreInvertCamera() {
		mouseCam.StopCoroutine("InvertCoro");
		mouseCam.InverseCamera(false);
	}

	public virtual void HideMesh () {
		SkinnedMeshRenderer[] smr = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (SkinnedMeshRenderer s in smr) {
			s.enabled = false;
			// Grows the array by one for each renderer; calling HideMesh twice lists renderers
			// twice, and RestoreMesh simply enables them again.
			System.Array.Resize<SkinnedMeshRenderer>(ref hiddenMeshes, hiddenMeshes.Length + 1);
			hiddenMeshes[hiddenMeshes.Length - 1] = s;
		}
	}

	public virtual void RestoreMesh () {
		foreach (SkinnedMeshRenderer s in hiddenMeshes) {
			s.enabled = true;
		}
		hiddenMeshes = new SkinnedMeshRenderer[0];
	}
	
	#endregion

	#region Invocations

	/// <summary>
	/// TransformDirection turns the offset by the bone's rotation, so the offset follows the bone's
	/// facing. The new enemy joins the same sub-wave, if there is one, and always joins lvlEnemies.
	/// </summary>
	protected GameObject SummonAt (int summonIndex, Vector3 summonPos, Transform boneRef) {
		GameObject aux = Instantiate (summonPrefabs[summonIndex],
		                              boneRef.position + boneRef.TransformDirection(summonPos), 
		                              transform.rotation);
		if (enemyAttributes.SubWave != null) {
			enemyAttributes.SubWave.SummonEnemy (aux.GetComponent<EnemyAttributes>());
		}

		lvlEnemies.AddEnemy (aux, enemyAttributes.SubWave);

		return aux;
	}

	#endregion

	#region Ghosts
	
	void GhostLayer () {
		// Moves the enemy onto the Ghost layer, replacing whatever layer CollideWithEnemies
		// set.
		gameObject.layer = (int) CollisionLayers.Ghost;
	}
	
	#endregion
}
