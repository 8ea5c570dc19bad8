/*
 * Breaks an object apart in stages. Damage wears down a per-piece life and a whole-object life,
 * and each time the piece life runs out, the next entry of trozos becomes a loose physics fragment
 * pushed by an explosion force. Once every piece is loose, the colliders go off, the persistent
 * switch is set, and DropSouls spawns experience and pickups, waits for the fragments, sends
 * messages and destroys the object. fractureIndx counts loose pieces, and once it reaches
 * trozos.Length further damage does nothing.
 */
using UnityEngine;
using System.Collections;

public class FractureTrigger : MonoBehaviour
{
	public SoulScript healthPrefab;
	public SoulScript kiPrefab;
	public SoulScript zeonPrefab;
	public SoulScript expPrefab;
	public int experiencia = 0;
	public Vector2 fHealthFactor;
	public Vector2 fKiFactor;
	public Vector2 fZeonFactor;
	public Vector2 fExpFactor;
	public DropInfo[] allDrops;
	public string[] affectedBy;
	public GameObject defaultAnimObj;
	public GameObject impactParticleObj;
	public GameObject destroyedParticle;
	public bool particleAtHitpoint = false;
	public Vector3 vParticleOffset = Vector3.zero;
	public GameObject blockCollider;
	public GameObject[] trozos;
	public bool trozosUsanBoxCollider = false;
	public float particleRandom;
	public bool breaksOnJump = false;
	public float massTrozo = 0.4f;
	public int nParticles = 3;
	public float trozoLife = 100;
	public float fullLife = 120;
	public float fForce = 150;
	public float fRadius = 100f;
	public float fRandom = 0;
	public Vector3 vOffsetExplosion = Vector3.zero;
	public float blendSpeed = 0.6f;
	public Material matBlend;
	public Material[] matsBlend;
	public AudioClip soundHit;
	public AudioClip soundDestroy;
	public AudioClip[] randomDestroySounds;
	public float randomPitch;
	public PhysicMaterial pMaterial;
	public GameObject preTargetMsg;
	public GameObject targetMsg;
	public CollisionLayers trozosLayer = CollisionLayers.TangibleEnemiesWall;

	public E_PSwitchs persistentSwitch = E_PSwitchs.PS_NULL;
	public string msgPreDestroy = string.Empty;
	public string msgOnDestroy = string.Empty;
	
	protected float currLife = 0;
	protected int fractureIndx = 0;
	private PersistentSwitchs pSwitchsInstance;
	private PersistentData pData;

	protected LevelEnemies lvlEnemies;
	
	void Start()
	{
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		currLife = trozoLife;
		fractureIndx = 0;
		
		// When any random destroy sounds are set, one is picked once per instance and replaces
		// soundDestroy.
		if(randomDestroySounds.Length > 0)
		{
			soundDestroy = randomDestroySounds[Random.Range(0, randomDestroySounds.Length)];
		}
		pData = PersistentData.FindPersistenData();
		pSwitchsInstance = pData.Switchs;
		// Already broken in saved progress: every piece and the blocker are hidden, and the loop
		// header sets fractureIndx to trozos.Length, so ApplyDamage returns at once.
		if(pSwitchsInstance.IsActive(persistentSwitch))
		{
			for(int i = fractureIndx = trozos.Length; i > 0; i--)
			{
				trozos[i-1].SetActive(false);
			}
			blockCollider.SetActive(false);
		}
	}
	
	public void aplastamiento()
	{
		if(breaksOnJump)
			BreakIt();
	}
	/// <summary>
	/// Deals exactly the remaining fullLife, which drives fullLife to zero, so one call frees every
	/// remaining piece if IsAffected accepts it.
	/// </summary>
	public void BreakIt()
	{
		ApplyDamage(new DamageInfo(fullLife, AttackType.BREAKER));
	}
	/// <summary>
	/// With no affectedBy prefixes or no cubeHit, every hit counts. Otherwise the hit cube's name
	/// or its parent's name must start with a prefix; the prefix Hammer accepts a cube named
	/// HammerTip.
	/// </summary>
	bool IsAffected(DamageInfo info)
	{
		if(affectedBy.Length == 0 || info.cubeHit == null)
			return true;
		
		foreach(string tag in affectedBy)
		{
			if(info.cubeHit.transform.name.StartsWith(tag)
				|| (info.cubeHit.transform.parent != null
					&& info.cubeHit.transform.parent.name.StartsWith(tag)))
			{
				return true;
			}
		}
		return false;
	}
	public void ApplyDamage(DamageInfo info)
	{
		if(fractureIndx >= trozos.Length || !IsAffected(info))
			return;
			
		if(defaultAnimObj != null)
			defaultAnimObj.GetComponent<Animation>().Play();
			
		fullLife -= info.Damage;
		currLife -= info.Damage;
		// Frees pieces until piece life is positive again, carrying any excess damage over, and
		// once fullLife is spent it keeps going to the last piece. With trozoLife 100 and fullLife
		// 120, a 30 hit leaves 70 and 90 and frees nothing. A 250 hit gives -150, then -50 and 50
		// while two pieces come loose, and because fullLife is now -130 the rest follow.
		while(currLife <= 0 || fullLife <= 0)
		{
			currLife = trozoLife + currLife;
		
			GameObject grieta = trozos[fractureIndx++];
			
			GameObject collided = grieta;
			// The Rigidbody goes on the piece itself, but its collider may sit on a child, so
			// collided tracks the object whose layer is set later.
			Rigidbody _rb = (Rigidbody)grieta.AddComponent(typeof(Rigidbody));
			
			if(!trozosUsanBoxCollider && grieta.GetComponent<BoxCollider>() == null)
			{
				MeshCollider _m = grieta.GetComponent<MeshCollider>();
				if(_m == null)
				{
					Transform childCollider = new GameObject("Fragment Collider").transform;
					childCollider.parent = grieta.transform;
					childCollider.localPosition = Vector3.zero;
					childCollider.localRotation = Quaternion.identity;
					childCollider.localScale = new Vector3(1f, 1f, 1f);
					_m = (MeshCollider)childCollider.gameObject.AddComponent(typeof(MeshCollider));
					_m.sharedMesh = grieta.GetComponent<MeshFilter>().mesh;
					collided = childCollider.gameObject;
				}
				_m.convex = true;
				_m.material = pMaterial;
				if(!_m.enabled)
					_m.enabled = true;
				Physics.IgnoreCollision(_m, blockCollider.GetComponent<Collider>(), true);
			}
			else
			{
				// Without a box on the piece, a child collider is built whose box covers the mesh
				// bounds grown to include the local origin.
				BoxCollider box = grieta.GetComponent<BoxCollider>();
				if(box == null)
				{
					Transform childCollider = new GameObject("Fragment Collider").transform;
					childCollider.parent = grieta.transform;
					childCollider.localPosition = Vector3.zero;
					childCollider.localRotation = Quaternion.identity;
					childCollider.localScale = new Vector3(1f, 1f, 1f);
					box = (BoxCollider)childCollider.gameObject.AddComponent(typeof(BoxCollider));
					Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
					bounds.Encapsulate(grieta.GetComponent<MeshFilter>().sharedMesh.bounds);
					box.center = bounds.center;
					box.size = bounds.size;
					collided = childCollider.gameObject;
				}
				box.material = pMaterial;
				if(!box.enabled)
					box.enabled = true;
				// The fragment never collides with blockCollider, which must carry a Collider.
				Physics.IgnoreCollision(box, blockCollider.GetComponent<Collider>(), true);
			}
			
			MaterialFader blend = null;
			// A zero blendSpeed skips fading. Otherwise a self-destructing MaterialFader gets
			// matsBlend when any are set, else the single matBlend.
			if(blendSpeed != 0)
			{
				blend = (MaterialFader)grieta.AddComponent(typeof(MaterialFader));
				blend.SetRenderer(grieta.GetComponent<Renderer>());
				
				if(matsBlend.Length > 0)
				{
					blend.matBlend = new Material[matsBlend.Length];
					for(int i = 0; i < matsBlend.Length; i++)
					{
						blend.matBlend[i] = matsBlend[i];
					}
				}
				else
				{
					blend.matBlend = new Material[1];
					blend.matBlend[0] = matBlend;
				}
				blend.bSelfDestruct = true;
			}
			
			_rb.isKinematic = false;
			_rb.mass = massTrozo;
			                  
			// The push comes from near the piece: its position moved randomly by up to fRandom,
			// plus the world offset vOffsetExplosion.
			_rb.AddExplosionForce(fForce, vOffsetExplosion + (_rb.transform.position + Random.insideUnitSphere * fRandom), fRadius);
			
			if(blendSpeed != 0)
				blend.Fade(-blendSpeed);
				
			collided.layer = (int)trozosLayer;
				
			// Last piece freed: the object's collider and blocker go off, the break is recorded,
			// and the loop stops even if life is still negative.
			if(fractureIndx >= trozos.Length)
			{
				if((bool)GetComponent<Collider>())
				{
					GetComponent<Collider>().enabled = false;
				}
				if((bool)blockCollider)
				{
					blockCollider.SetActive(false);
				}
				
				StartCoroutine(DropSouls());
				
				pSwitchsInstance.Active(persistentSwitch);
				break;
			}
		}
		// Pitch varies by up to randomPitch either way; the destroy sound plays once the last
		// piece is loose, otherwise the hit sound.
		GetComponent<AudioSource>().pitch = 1f + Random.Range(-randomPitch, randomPitch);
		GetComponent<AudioSource>().PlayOneShot(fractureIndx >= trozos.Length ? soundDestroy : soundHit, GameConfig.Instance.SfxVolume);
		if(impactParticleObj != null)
		{
			for(int i = 0; i < nParticles; i++) 
			{
				// Each of the nParticles copies is placed at the hit point or the object, then
				// shifted by a random offset within particleRandom plus vParticleOffset.
				Vector3 particleOffset = Random.insideUnitSphere * particleRandom;
				GameObject part = fractureIndx >= trozos.Length ? destroyedParticle : impactParticleObj;
				if(part != null)
				{
					GameObject temp = (GameObject) Instantiate(part);
					temp.transform.position = particleAtHitpoint ? info.hitPoint : transform.position;
					temp.transform.localPosition += new Vector3(particleOffset.x, particleOffset.y, particleOffset.z) + vParticleOffset;
				}
			}
		}
	}
	protected IEnumerator DropSouls()
	{
		// Experience is the base amount times the gear multiplier, and it is shown only when above
		// zero.
		float totalExp = experiencia * pData.getGearsMult(MultType.Exp, pData.usingBearer);
		if (totalExp > 0)
			lvlEnemies.ShowExp(totalExp);
		
		if(pData.Exp(totalExp))
		{
		}
	
		float rnd = Random.Range(0f, 100f);
		
		float checkedPercent = 0;
		int item = -1;
		foreach(DropInfo drop in allDrops)
		{
			if(rnd <= drop.dropChance + checkedPercent)
			{
				if(rnd > checkedPercent || checkedPercent == 0)
					item = drop.itemCode;
			}
			
			checkedPercent += drop.dropChance;
		}
		
		if(item != -1)
		{
		}
		
		// Random.Range with ints excludes the upper bound, hence the +1: fHealthFactor (2, 4)
		// drops 2, 3 or 4 health pickups. The four kinds spawn one after another.
		yield return StartCoroutine(DropSpecificSoul(healthPrefab, Random.Range((int)fHealthFactor.x, (int)fHealthFactor.y + 1)));
		yield return StartCoroutine(DropSpecificSoul(kiPrefab, Random.Range((int)fKiFactor.x, (int)fKiFactor.y + 1)));
		yield return StartCoroutine(DropSpecificSoul(zeonPrefab, Random.Range((int)fZeonFactor.x, (int)fZeonFactor.y + 1)));
		yield return StartCoroutine(DropSpecificSoul(expPrefab, Random.Range((int)fExpFactor.x, (int)fExpFactor.y + 1)));


		
		yield return new WaitForSeconds(0.1f);
		
		if(preTargetMsg != null && !string.IsNullOrEmpty(msgPreDestroy))
			preTargetMsg.SendMessage(msgPreDestroy);
		
		// With blendSpeed at or below zero the pieces get a fixed 3 seconds. Otherwise the object
		// waits until every entry of trozos reads null, meaning it has been destroyed.
		if(blendSpeed <= 0f)
		{
			yield return new WaitForSeconds(3f);
		}
		else
		{
			bool trozosVivos = true;
			while(trozosVivos)
			{
				yield return 0;
				trozosVivos = false;
				foreach(GameObject trozo in trozos)
				{
					if(trozo != null)
					{
						trozosVivos = true;
						break;
					}
				}
			}
		}
		if(targetMsg != null && !string.IsNullOrEmpty(msgOnDestroy))
			targetMsg.SendMessage(msgOnDestroy);
		
		// Destroying the object also ends this coroutine, which is why the message goes out first.
		Destroy(gameObject);
	}

	protected IEnumerator DropSpecificSoul(SoulScript prefab, int amount)
	{
		if(prefab != null)
		{
			int i = 0;
			while(i < amount)
			{
				// A random vector within radius 2 is mirrored upward and lifted by 0.25, so each
				// pickup always moves up somewhat. Its speed is then scaled by 0.25 times a factor
				// between 0.2 and 1.2.
				Vector3 vDirection = Random.insideUnitSphere * 2f; 
				if(vDirection.y < 0f) vDirection.y = -vDirection.y;
				vDirection.y += 0.25f;
	
				Vector3 vDropPosition = transform.position;
				Quaternion rot = Quaternion.identity;
				// Every pickup spawns at this object's centre, 0.01 seconds apart.
				SoulScript dropped = (SoulScript)Instantiate(prefab, vDropPosition, rot);
				dropped.SetUp();
				dropped.initVel = vDirection * 0.25f * (Random.value + 0.2f);
				yield return new WaitForSeconds(0.01f);
				i++;
			}
		}
	}
}
