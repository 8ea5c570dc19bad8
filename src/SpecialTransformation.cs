/*
 * Swaps the player between the bearer and ergo forms when the transformation key is pressed, but
 * only after the cooldown has run out, while the player has control and while the game is not
 * paused. Update reads the key and stamps the cooldown, then ChangePlayer runs as a coroutine. It
 * freezes enemies and input, fades out and flips the form through LevelEnemies, toggles the edge
 * and vignette effects, and moves the player and every MalachiIA to one shared random spawn index.
 * It then fades back in and gives enemies and control back. The Instant*Scene methods set the
 * screen effects for a form without the swap sequence.
 */
using UnityEngine;
using System.Collections;
using System;

public class SpecialTransformation : MonoBehaviour {

	private PersistentData pData;

	public UnityEngine.Transform[] bearerPos;
	public UnityEngine.Transform[] ergoPos;
	public MalachiIA[] notifyChange;
	public PP_SobelEdge sobelEdge;
	public PP_Vignette vignette;
	public UnityEngine.Animation cooldownVisual;
	public UnityEngine.GameObject beamFinisher;

	public float cooldown = 15;
	public float fadeDuration = 1;
	/// <summary>
	/// Starts far in the past so the first press always clears the cooldown test; for example, with
	/// cooldown 15 and Time.time 2, the test is 2 &gt; -1000 + 15.
	/// </summary>
	private float lastTransformation = -1000;

	LevelEnemies lvlEnemies;
	MouseCamera cam;

	void Start () {
		pData = PersistentData.FindPersistenData ();
		lvlEnemies = LevelEnemies.GetLevelEnemies ();
		lvlEnemies.BlockTransformation ();
		cam = MouseCamera.GetMouseCamera ();
	}

	void Update () {
		if (pData.GetKey ("transformation", PressStyle.DOWN)) { //change alt form
			if (Time.time > lastTransformation + cooldown && lvlEnemies.playerHasControl && !lvlEnemies.IsPaused) {
				lastTransformation = Time.time;
				cooldownVisual.Stop ();
				cooldownVisual.Play ();
				lvlEnemies.PauseEnemies ();
				lvlEnemies.StopControl ();
				lvlEnemies.DisablePause ();
				StartCoroutine(ChangePlayer ());
			}
		}
	}

	IEnumerator ChangePlayer () {
		beamFinisher.SetActive (true);
		yield return StartCoroutine (lvlEnemies.MalachiArtisticFade (fadeDuration, pData.usingBearer));

		// Everything after this branch reads usingBearer as the new form: the screen effects, the
		// spawn list and the MalachiIA calls all depend on it.
		if (pData.usingBearer) {
			lvlEnemies.ForceErgo ();
		} else {
			lvlEnemies.ForceBearer ();
		}

		sobelEdge.enabled = !pData.usingBearer;
		vignette.enabled = !pData.usingBearer;

		cam.BackCamOnce ();
			
		// Random.Range with int bounds excludes the maximum, so 4 spawn points give randomPos 0 to
		// 3; the list for the new form must hold at least one entry for the indexing below.
		int randomPos = UnityEngine.Random.Range (0, pData.usingBearer ? bearerPos.Length : ergoPos.Length);
		foreach (MalachiIA mlc in notifyChange) {
			mlc.tpPos = randomPos;
			if (pData.usingBearer) {
				mlc.ForceBearer ();
			} else {
				mlc.ForceErgo ();
			}
		}
		lvlEnemies.PlayerGObj.transform.position = (pData.usingBearer ? bearerPos : ergoPos) [randomPos].position;
		lvlEnemies.PlayerGObj.transform.rotation = (pData.usingBearer ? bearerPos : ergoPos) [randomPos].rotation;

		// The negated duration is the second half of the fade pair, and it completes before
		// enemies and control are handed back.
		yield return StartCoroutine (lvlEnemies.MalachiArtisticFade (-fadeDuration, pData.usingBearer));
		beamFinisher.SetActive (false);
		lvlEnemies.ReanimeEnemies ();
		lvlEnemies.RestoreControl ();
	}

	public void TransformationOn () {
		cooldownVisual.gameObject.SetActive (true);
		notifyChange [0].ReloadBar ();
	}

	public void TransformationOff () {
		cooldownVisual.gameObject.SetActive (false);
	}

	public void InstantErgoScene () {
		SetScene (false);
	}

	public void InstantBearerScene () {
		SetScene (true);
	}

	public void InstantCurrentScene () {
		foreach(MalachiIA mlc in notifyChange){
			mlc.HideIfNotActive ();
		}
		SetScene (pData.usingBearer);
	}

	void SetScene (bool bearerScene) {
		sobelEdge.enabled = !bearerScene;
		vignette.enabled = !bearerScene;
		lvlEnemies.MalachiArtisticFade (0.0001f, bearerScene);
	}

	IEnumerator RestoreMalachi () {
		yield return StartCoroutine (lvlEnemies.MalachiArtisticFade (fadeDuration, pData.usingBearer));

		sobelEdge.enabled = !pData.usingBearer;
		vignette.enabled = !pData.usingBearer;

		foreach (MalachiIA mlc in notifyChange) {
			mlc.HideIfNotActive ();
		}

		yield return StartCoroutine (lvlEnemies.MalachiArtisticFade (-fadeDuration, pData.usingBearer));
	}
}
