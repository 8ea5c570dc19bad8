/*
 * Forwards calls to a ConstructPuzzle. Awake sets the puzzle up, and ActiveCubeAnim starts the
 * cube cutscene and animation only when the cube animation is not already playing.
 */
using UnityEngine;
using cakeslice;

public class ConstructPuzzleManager : MonoBehaviour {

	public ConstructPuzzle puzzle;
	public InteractArea cubeCutscene;
	public GameObject particles;

	void Awake () {
		puzzle.InitializeValues ();
		puzzle.HighlightPath ();
		puzzle.CheckCubeAnim();
	}

	void Start () {
		OutlineEffect.Instance.updateOutlines = false;
	}


	void PickupActivate(){
		puzzle.PickupActivate ();
	}
	
	
	void ActiveCubeAnim(){
		if( !puzzle.cubeAnim.IsPlaying ){
			if( cubeCutscene != null ){
				cubeCutscene.ActivateCutscene();
			}
			puzzle.ActiveCubeAnim();
		}
		// Particles are switched off on every call, even when the animation was already running.
		if( particles != null ){
			particles.SetActive(false);
		}
	}
}
