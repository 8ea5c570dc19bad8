/*
 * Swaps the player's animator controller for newAnimator, either at Start or when ForceUse is
 * called. It can also turn off the weapon, and can force a secondary camera target with a 3-unit
 * camera distance. RestoreAndDestroy undoes all of this. When candado is set, it also activates
 * that switch so that Awake removes the object on later loads.
 */
using UnityEngine;

public class AnimatorChanger : MonoBehaviour {
	public RuntimeAnimatorController newAnimator;
	RuntimeAnimatorController oldAnimator;
	public bool turnOffWeapon = false;
	public Transform forceCamTarget = null;

	public E_PSwitchs candado = E_PSwitchs.PS_NULL;
	public TriggerMode triggerMode = TriggerMode.Start;

	Animator player;
	PersistentSwitchs switchs;

	MouseCamera mouseCam;
	float origDistance = 6f;


	void Awake () {
		// switchs is fetched only when candado is set, and RestoreAndDestroy uses it only under
		// the same condition.
		if (candado != E_PSwitchs.PS_NULL) {
			switchs = PersistentData.FindPersistenData().Switchs;
			if (switchs.IsActive(candado)) {
				Destroy(this.gameObject);
			}
		}

		mouseCam = MouseCamera.GetMouseCamera();
	}


	void Start () {
		var lvlEnemies = LevelEnemies.GetLevelEnemies();
		var playerGObj = lvlEnemies.PlayerGObj;
		player = playerGObj.GetComponent<Animator>();
		// Cached in Start, before any swap, so RestoreAndDestroy can put back the controller the
		// player had.
		oldAnimator = player.runtimeAnimatorController;

		if (triggerMode == TriggerMode.Start) {
			ForceUse();
		}
	}

	void ForceUse () {
		player.runtimeAnimatorController = newAnimator;
		if (turnOffWeapon) {
			player.GetComponent<PlayerBehaviour>().TurnOffWeapon();
		}
		if (forceCamTarget != null) {
			LevelEnemies.GetLevelEnemies().forcedSecondaryCamTarget = forceCamTarget;
			mouseCam.SetCameraDistance(3f);
		}
	}


	public void RestoreAndDestroy () {
		player.runtimeAnimatorController = oldAnimator;
		if (turnOffWeapon) {
			player.GetComponent<PlayerBehaviour>().TurnOnWeapon();
		}
		// por si pilla un arma de un personaje no abierto
		player.GetComponent<PlayerAnimationController>().UpdateSlashAmount();

		if (candado != E_PSwitchs.PS_NULL) {
			switchs.Active(candado);
		}

		if (forceCamTarget != null) {
			LevelEnemies.GetLevelEnemies().forcedSecondaryCamTarget = null;
			// The camera distance goes back to a fixed 6, not to the value it had before ForceUse.
			mouseCam.OrigDistance = origDistance;
			mouseCam.SetCameraDistance(mouseCam.OrigDistance);
		}

		Destroy(this.gameObject);
	}
}
