/*
 * Sets animator bool parameters from the public SetBool call, from the player entering or leaving
 * the trigger, or from ForceEnter and ForceExit. Once blocked, every later change is ignored, and
 * nothing here clears the block.
 */
using UnityEngine;

public class AnimatorSetBool : MonoBehaviour {

	public Animator animator;
	public string condition = string.Empty;
	public bool conditionMsgState = true;

	public string onTriggerEnterCondition = string.Empty;
	public bool conditionEnterState = true;

	public string onTriggerExitCondition = string.Empty;
	public bool conditionExitState = true;

	public bool blockAfterConversation = false;

	bool blocked = false;

	void Awake () {
		if (animator == null) {
			animator = GetComponent<Animator>();
		}
	}


	public void SetBool () {
		// Blocks only if the set actually happened, so an empty condition or a missing animator
		// leaves it unblocked.
		if (SetBool(condition, conditionMsgState) && blockAfterConversation) {
			blocked = true;
		}
	}


	//Devuelve true si lo modifica
	bool SetBool ( string cond , bool state ) {
		// Returns true only for a non-empty condition on an existing animator while unblocked.
		if (!string.IsNullOrEmpty(cond) && blocked == false && animator != null) {
			animator.SetBool( cond , state );
			return true;
		}
		return false;
	}


	void OnTriggerEnter ( Collider other ) {
		if (other.tag == "Player") {
			ForceEnter();
		}
	}


	void OnTriggerExit ( Collider other ) {
		if (other.tag == "Player") {
			ForceExit();
		}
	}


	public void ForceExit () {
		SetBool(onTriggerExitCondition, conditionExitState);
	}


	public void ForceEnter () {
		SetBool(onTriggerEnterCondition, conditionEnterState);
	}

	//Funcion extraña para forzar
	public void ExitAndBlock () {
		// The exit state is applied before blocking, because the block would stop it.
		ForceExit();
		blocked = true;
	}
}
