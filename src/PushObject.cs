/*
 * Makes an object pushable along four local axes. Push and UnPush move it one step at a time along
 * the allowed axis nearest the player's bearing, away from or toward the player, and carry the
 * player along while the player holds it. Each call sets a keep flag, so steps repeat only while
 * the caller keeps calling every frame. Movement can be limited by a PushMap or blocked by
 * raycasts against scenery. Ending a step near initPosWithSwitch raises a persistent switch that
 * chooses the starting position on later loads.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Push object.
/// Para hacer que un objeto sea pusheable, se usa esta clase.
/// </summary>
public class PushObject : MonoBehaviour {

	//		Mapa de recorrido del objeto (no obligatorio)
	public PushMap movementMap;



	#region private
	private bool moving;		//empieza como estático
	private bool fadingOutSound;		//si no han do click en mucho tiempo, hago un fading out al movementSound
	private float playerDistance;
	private bool keepPushing, keepUnpushing;
	private LevelEnemies lvlEnemies;
	private PersistentData pData;
	#endregion

	public float pushDuration = 1.5f;
	public float distanceMoveWithoutMap = 2;
	public bool blockedByScenario = true;
	public AudioClip movementSound;

	public bool canPushForward = true, canPushRight = true, canPushLeft = true, canPushBack = true;
	public Vector3 forward = Vector3.forward, right = Vector3.right;

	public GameObject[] sendMessageOnPush;
	public E_PSwitchs pushSwitch = E_PSwitchs.PS_NULL;
	public int pushSwitchValue = 1;
	public bool activateSwitchByProximity = true;
	
	public LayerMask raycastLayer;

	public Vector3 initPosWithoutSwitch;
	public Vector3 initPosWithSwitch;
	private Vector3 size = Vector3.zero;

	void Start(){
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		pData = PersistentData.FindPersistenData();
		// The AudioSource must exist; it plays movementSound on loop while steps run.
		GetComponent<AudioSource>().clip = movementSound;
		GetComponent<AudioSource>().loop = true;

		MeshFilter meshF = GetComponent(typeof(MeshFilter)) as MeshFilter;
		Mesh mesh = meshF != null ? meshF.sharedMesh : null;
		if(mesh != null){
			Vector3 aux = mesh.bounds.size;
			size = new Vector3(
				aux.x * transform.localScale.x, 
				aux.y * transform.localScale.y, 
				aux.z * transform.localScale.z
				);
		}else if(GetComponent<Collider>() != null){
			Vector3 aux = GetComponent<Collider>().bounds.size;
			size = new Vector3(
				aux.x * transform.localScale.x, 
				aux.y * transform.localScale.y, 
				aux.z * transform.localScale.z
				);
		}else{
			// With neither a mesh nor a collider, size stays zero: the placement below is skipped,
			// and steps never check scenery or the path.
			return;
		}

		//revisa si ha sido empujado y esta en la posicion correcta
		if(pushSwitch != E_PSwitchs.PS_NULL){
			// Restores a pushed block's position on load.
			if(pData.Switchs.GreaterThan(pushSwitch, pushSwitchValue)){
				transform.position = initPosWithSwitch;
			}else{
				transform.position = initPosWithoutSwitch;
			}
		}

		if(movementMap && !movementMap.IsInPath(transform.position)){
			// Snaps the rotation to the heading of the first segment that contains the position.
			transform.rotation = movementMap.GetAllowedRotation(transform);
		}
	}

	public bool IsMoving{
		get{ return moving; }
	}

	/// <summary>
	/// Devuelve el destino al que se debe mover el player al empujarlo
	/// </summary>
	/// <returns>The player move position.</returns>
	public Vector3 GetPlayerMovePosition(){
		// The distance is half a unit beyond the wider footprint, so a size of 2 by 3 gives 3.5.
		// It is also stored in playerDistance for the raycasts in getPushDirection and UnPushMe.
		float maxSize = size.x > size.z ? size.x : size.z;
		maxSize += .5f;			//le pongo medio de extra porque parece más natural así
		playerDistance = maxSize;

		// Negated so the point lies on the side opposite the push, where the player must stand.
		Vector3 push = getPushDirection(getNormalizedDirection()) * -1;

		return transform.position + (push * maxSize);
	}

	Vector3 getNormalizedDirection(){
		Vector3 norm = transform.position;

		if(lvlEnemies == null){
			lvlEnemies = LevelEnemies.GetLevelEnemies();
		}
		norm.y = lvlEnemies.PlayerGObj.transform.position.y;

		norm -= lvlEnemies.PlayerGObj.transform.position;
		// Flattened to x/z and normalised, pointing from the player to the object.
		norm.y = 0;
		norm.Normalize();
		return norm;
	}
	
	public void UnPush(){
		keepUnpushing = true;
		// While a step runs, this only keeps the loop going, and the coroutine clears the flag
		// after each frame.
		if(!moving){
			moving = true;
			Vector3 direction = getNormalizedDirection();
			direction = getPushDirection(direction) * -1;
			StartCoroutine(UnPushMe(direction));
		}
	}

	public void Push(){
		keepPushing = true;
		if(!moving){
			moving = true;
			Vector3 direction = getNormalizedDirection();
			direction = getPushDirection(direction);
			StartCoroutine(PushMe(direction));
		}
	}

	public int getPressedDirection(Vector3 pressedDirection){
		//		obtengo la dirección a la que me mandaron a empujar
		Vector3 closerDirection = new Vector3();
		float minDist = Mathf.Infinity;
		Vector3[] directions = getDirections();	//los tengo en el object space
		foreach(Vector3 dir in directions){
			float d = Vector3.Distance(pressedDirection, dir);
			if(d < minDist){
				minDist = d;
				closerDirection = dir;
			}
		}
		

		Vector3 normDirection = getPushDirection(getNormalizedDirection());
		int direction = -1;
		// Unity's Vector3 == is approximate, so axes built from the same transform compare equal.
		// The result is 0 for push, 1 for pulling back and -1 for neither.
		if(closerDirection == normDirection){
			direction = 0;		//0 push, 1 leave, -1 none
		}else if(closerDirection == normDirection * -1){
			direction = 1;
		}
		return direction;
	}



	Vector3 getPushDirection(Vector3 playerDirection){
		Vector3 closerDirection = new Vector3();
		float minDist = Mathf.Infinity;
		Vector3[] directions = getDirections();	//los tengo en el object space
		foreach(Vector3 dir in directions){
			float d = Vector3.Distance(playerDirection, dir);
			if(d < minDist){
				RaycastHit hit;
				// Skips an axis when scenery lies behind the object on that side within
				// playerDistance, where the player would stand. If every axis is skipped, the zero
				// vector is returned. Ties keep the earlier axis.
				if(!blockedByScenario || !Physics.Raycast(transform.position, -dir, out hit, playerDistance, raycastLayer)){
					minDist = d;
					closerDirection = dir;
				}
			}
		}
		return closerDirection;
	}

	Vector3[] getDirections(){
		int dirs = 0;
		if(canPushBack)dirs++;
		if(canPushRight)dirs++;
		if(canPushLeft)dirs++;
		if(canPushForward)dirs++;
		Vector3[] directions = new Vector3[dirs];
		int dirNum = 0;
		// The order left, right, forward, back decides ties in the nearest-axis searches.
		if(canPushLeft){
			directions[dirNum++] = transform.TransformDirection(-right);
		}
		if(canPushRight){
			directions[dirNum++] = transform.TransformDirection(right);
		}
		if(canPushForward){
			directions[dirNum++] = transform.TransformDirection(forward);
		}
		if(canPushBack){
			directions[dirNum++] = transform.TransformDirection(-forward);
		}
		return directions;
	}

	bool AvailableDirection(Vector3 dir){
		Vector3[] avDir = getDirections();
		for(int i = 0; i < avDir.Length; i++){
			// A zero direction from getPushDirection matches no axis while forward and right are
			// non-zero, so that step counts as blocked.
			if(avDir[i] == dir){
				return true;
			}
		}
		return false;
	}

	IEnumerator PushMe(Vector3 direction){
		do{
			float distMove = movementMap ? movementMap.distanceMove : distanceMoveWithoutMap;
			Vector3 origPos = transform.position;
			Vector3 destiny = origPos + (distMove * direction);
			// Starting 0.01 s in the past makes the first frame's fraction positive.
			float startTime = Time.time - 0.01f;
			bool canMoveThere = AvailableDirection(direction);
			if(canMoveThere && size != Vector3.zero){
				RaycastHit hit;
				// Looks ahead the step length plus half the width on x.
				if(blockedByScenario && Physics.Raycast(transform.position, direction, out hit, distMove+ size.x / 2, raycastLayer)){
					canMoveThere = false;
				}
				if(movementMap && !movementMap.IsInPath(transform.position + (direction * distMove))){
					canMoveThere = false;
				}
			}
			if(canMoveThere){
				AudioSource audio = GetComponent<AudioSource>();
				if(!audio.isPlaying || fadingOutSound){
					StopCoroutine("FadeOutSound");
					fadingOutSound = false;
					// Restarts the loop at the full sfx level when it is not playing.
					audio.volume = GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes;
					audio.Play();
				}
				while(transform.position != destiny){
					float lerp = (Time.time - startTime)/pushDuration;
					if(lerp > 1){
						lerp = 1;
					}
					Vector3 newDest = Vector3.Lerp(origPos, destiny, lerp);
					if(lvlEnemies.playerInfo.IsMovingObject(this)){
						// Moves the player by the same offset, so the two keep their spacing.
						lvlEnemies.PlayerGObj.transform.position += newDest - transform.position;
					}
					transform.position = newDest;
					if(transform.position != destiny){
						yield return 0;
						// The flag is cleared only after a yield, so a Push during the step
						// decides whether another step follows.
						keepPushing = false;
					}
				}
				// The step has ended within one step length of initPosWithSwitch.
				if(activateSwitchByProximity && Vector3.Distance(destiny, initPosWithSwitch) < distMove){
					ActivateSwitch();
				}
			}else{
				yield return new WaitForSeconds(pushDuration);
				// A blocked step waits pushDuration and always ends the loop.
				keepPushing = false;
			}
			SendFinishMessage ();
		}while(keepPushing);
		moving = false;
		// Waits one frame before fading, so a Push that starts a new step in the meantime prevents
		// the fade.
		yield return 0;
		if(!moving){
			StartCoroutine("FadeOutSound");
		}
	}

	IEnumerator UnPushMe(Vector3 direction){
		do{
			float distMove = movementMap ? movementMap.distanceMove : distanceMoveWithoutMap;
			Vector3 origPos = transform.position;
			Vector3 destiny = origPos + (distMove * direction);
			float startTime = Time.time - 0.01f;
			bool canMoveThere = AvailableDirection(direction);
			if(canMoveThere && size != Vector3.zero){
				RaycastHit hit;
				// Pulling moves toward the player, so the look-ahead covers the player's distance
				// plus the step.
				if(blockedByScenario && Physics.Raycast(transform.position, direction, out hit, playerDistance+distMove, raycastLayer)){
					canMoveThere = false;
				}
				if(movementMap && !movementMap.IsInPath(transform.position + (direction * distMove))){
					canMoveThere = false;
				}
			}
			if(canMoveThere){
				AudioSource audio = GetComponent<AudioSource>();
				if(!audio.isPlaying || fadingOutSound){
					StopCoroutine("FadeOutSound");
					fadingOutSound = false;
					audio.volume = GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes;
					audio.Play();
				}
				while(transform.position != destiny){
					float lerp = (Time.time - startTime)/pushDuration;
					if(lerp > 1){
						lerp = 1;
					}
					Vector3 newDest = Vector3.Lerp(origPos, destiny, lerp);
					if(lvlEnemies.playerInfo.IsMovingObject(this)){
						lvlEnemies.PlayerGObj.transform.position += newDest - transform.position;
					}
					transform.position = newDest;
					if(transform.position != destiny){
						yield return 0;
						keepUnpushing = false;
					}
				}
				if(activateSwitchByProximity && Vector3.Distance(destiny, initPosWithSwitch) < distMove){
					ActivateSwitch();
				}
			}else{
				yield return new WaitForSeconds(pushDuration);
				keepUnpushing = false;
			}
			SendFinishMessage ();
		}while(keepUnpushing);

		moving = false;
		yield return 0;
		if(!moving){
			StartCoroutine("FadeOutSound");
		}
	}

	private void SendFinishMessage(){
		foreach(GameObject go in sendMessageOnPush){
			go.SendMessage("PushFinishedMsg");
		}
	}

	private void ActivateSwitch(){
		if(pushSwitch != E_PSwitchs.PS_NULL && !pData.Switchs.GreaterThan(pushSwitch, pushSwitchValue)){
			// Only raises the switch; when GreaterThan is already true, the switch is left as it
			// is.
			pData.Switchs.IncreaseUpTo(pushSwitch, pushSwitchValue);
		}
	}

	IEnumerator FadeOutSound(){
		float startTime = Time.time;
		float fadeDuration = 0.5f;
		fadingOutSound = true;
		AudioSource audio = GetComponent<AudioSource>();
		do{
			// Fades from the raw SfxVolume over half a second and stops early if a new step
			// starts. The sound is then stopped only if the object is still idle.
			audio.volume = Mathf.Lerp(GameConfig.Instance.SfxVolume, 0, (Time.time - startTime)/fadeDuration);
			yield return 0;
		}while(Time.time < (startTime + fadeDuration) && !moving);
		if(!moving){
			audio.Stop();
			fadingOutSound = false;
		}
	}

	void OnDrawGizmos(){
		Gizmos.color = Color.blue;
		Gizmos.DrawLine(transform.position, transform.position + transform.TransformDirection(forward));
		Gizmos.color = Color.red;
		Gizmos.DrawLine(transform.position, transform.position + transform.TransformDirection(right));
	}

	public bool ReachablePush(){
		if(lvlEnemies == null){			//por orden de ejecución, que me copio??
			// Start may not have run yet when this is called, so it is run here to fetch the
			// references and size.
			Start();
		}
		Vector3 pos = GetPlayerMovePosition();
		pos.y = lvlEnemies.PlayerGObj.transform.position.y;
		
		// True when nothing on raycastLayer lies between the player, raised by one unit, and the
		// standing point at the player's height.
		return (!Physics.Raycast(lvlEnemies.PlayerGObj.transform.position + Vector3.up, pos - lvlEnemies.PlayerGObj.transform.position, Vector3.Distance(lvlEnemies.PlayerGObj.transform.position, pos), raycastLayer.value));
	}
}
