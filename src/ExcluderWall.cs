/*
 * Raises a wall while the player stays in the trigger in an animator state outside an allowed
 * list, and lowers it once they are back in an allowed state. hardHurtCanPass adds the hard hurt
 * state to the list and sets a different layer on enemiesWall. When a pusher is set, raising the
 * wall first enables the pusher for one frame.
 */
using UnityEngine;
using System.Collections;

public class ExcluderWall : MonoBehaviour {

	public GameObject wall;
	public GameObject enemiesWall;
	public bool hardHurtCanPass;
	public bool activateOnlyGrounded;
	public GameObject pusher;

	private LevelEnemies lvlEnemies;
	private bool state = false;

	protected string[] allowedStates;

	/// <summary>
	/// Looked up on every access, so it always follows whatever object LevelEnemies reports as the
	/// player.
	/// </summary>
	protected PlayerAnimationController pCtrl { get { return lvlEnemies.PlayerGObj.GetComponent<PlayerAnimationController>(); } }

	void Start () {
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		// The two state lists differ only in Base Layer.hardhurt.
		if( hardHurtCanPass ) {
			if( enemiesWall != null ) {
				enemiesWall.layer = (int)CollisionLayers.TangibleEnemiesWall;
			}
			allowedStates = new string[]{ "Base Layer.IdleRun", "Base Layer.fly", "Base Layer.Subida", "Base Layer.Caida", "Base Layer.Bajada", "Base Layer.Bajada2", "Base Layer.Caida2", "Base Layer.doublejump", "Base Layer.jump", "Base Layer.subida", "Base Layer.bajada", "Base Layer.hardhurt", "Base Layer.diveattackbegin", "Base Layer.diveattackloop", "Base Layer.diveattackend", "Base Layer.diveattackland", "Base Layer.healbegin", "Base Layer.healloop", "Base Layer.healloop 0", "Base Layer.healend", "Base Layer.beam3", "Base Layer.beam3end", "Base Layer.buffspellbegin", "Base Layer.buffspellloop", "Base Layer.buffspellloop 0", "Base Layer.buffspellend", "Base Layer.powerup", "Base Layer.beam2", "Base Layer.beam2loop", "Base Layer.beam2end", "Base Layer.groundattack", "Base Layer.strongattack", "Base Layer.beam", "Base Layer.beamend", "Base Layer.powerup2begin", "Base Layer.powerup2loop", "Base Layer.powerup2end", "Base Layer.chargeup", "Base Layer.void", "Base Layer.ultimate", "Base Layer.ultimateloop", "Base Layer.ultimateend", "Base Layer.ultimateendmirror", "Base Layer.beamattack2"};
		} else {
			if( enemiesWall != null ) {
				enemiesWall.layer = (int)CollisionLayers.AllEnemiesWall;
			}
			allowedStates = new string[]{ "Base Layer.IdleRun", "Base Layer.fly", "Base Layer.Subida", "Base Layer.Caida", "Base Layer.Bajada", "Base Layer.Bajada2", "Base Layer.Caida2", "Base Layer.doublejump", "Base Layer.jump", "Base Layer.subida", "Base Layer.bajada", "Base Layer.diveattackbegin", "Base Layer.diveattackloop", "Base Layer.diveattackend", "Base Layer.diveattackland", "Base Layer.healbegin", "Base Layer.healloop", "Base Layer.healloop 0", "Base Layer.healend", "Base Layer.beam3", "Base Layer.beam3end", "Base Layer.buffspellbegin", "Base Layer.buffspellloop", "Base Layer.buffspellloop 0", "Base Layer.buffspellend", "Base Layer.powerup", "Base Layer.beam2", "Base Layer.beam2loop", "Base Layer.beam2end", "Base Layer.groundattack", "Base Layer.strongattack", "Base Layer.beam", "Base Layer.beamend", "Base Layer.powerup2begin", "Base Layer.powerup2loop", "Base Layer.powerup2end", "Base Layer.chargeup", "Base Layer.void", "Base Layer.ultimate", "Base Layer.ultimateloop", "Base Layer.ultimateend", "Base Layer.ultimateendmirror", "Base Layer.beamattack2"};
		}
		// The wall starts lowered, which matches the initial state of false.
		wall.SetActive(false);
	}

	void OnTriggerStay (Collider other) {
		if( other.CompareTag("Player") && allowedStates != null && allowedStates.Length > 0 ) {
			// With activateOnlyGrounded, a player who is not Grounded always gets the wall
			// lowered. Otherwise the wall is up whenever the current state is not in
			// allowedStates.
			ChangeState( !( activateOnlyGrounded && pCtrl.getJumpState() != JumpState.Grounded ) && !pCtrl.isInState( allowedStates ) );
		}
	}

	void ChangeState(bool newState) {
		// Acts only on a change, so the trigger calls on every frame do nothing while the state
		// holds.
		if( newState != state ) {
			if( newState && pusher != null ){
				// state is set before the coroutine starts, so the next trigger frame does not
				// start a second pusher run.
				state = newState;
				StartCoroutine(PusherCoro());
			} else {
				wall.SetActive(state = newState);
			}
		}
	}

	IEnumerator PusherCoro() {
		// The pusher is on for one frame before the wall appears, then switched off. The wall
		// takes state at that moment, so a drop in between keeps it lowered.
		pusher.SetActive(true);
		yield return 0;
		wall.SetActive(state);
		pusher.SetActive(false);
	}

	/// <summary>
	/// Marks the wall position in the editor with the excluder icon.
	/// </summary>
	void OnDrawGizmos() {
		if( wall != null ) {
			Gizmos.DrawIcon(wall.transform.position, "excluder.psd");
		}
	}
}
