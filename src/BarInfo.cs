/*
 * Keeps an NGUI health bar over one enemy: SetEnemy fills it once, setBarHP receives later health
 * values, and Update calls Reposition every frame. Reposition projects the enemy's bar anchor
 * through the main camera into viewport space, toggles the child widgets, then places and scales
 * the bar through the GUI camera. When health drops, the red trail keeps the old fill and
 * DropBarValue fades it; unless the bar is always shown, it then waits, fades the whole bar and
 * calls TurnOff. dropingAt, lastValue and inCoro are shared by setBarHP, the coroutine, SetLocked
 * and TurnOff, and targeting the enemy cancels the fade.
 */
using UnityEngine;
using System.Collections;

public class BarInfo : MonoBehaviour {
	
	private bool isVisible, alwaysVisible;
	public bool hidden;
	public EnemyAttributes target;
	public UILabel name, level;
	public UISprite normalBar, redBar, backBar;
	public UIPanel panelBars;
	private LevelEnemies lvlEnemies;
	private Camera baseCamera, guiCamera;
	/// <summary>
	/// Starts in the past, so the first hit uses firstWait and TurnOff's check (-3 + 2 = -1 &lt;
	/// Time.time) passes at once.
	/// </summary>
	private float dropingAt = -3f;
	private bool inCoro = true;
	private float lastValue = 1f;
	/// <summary>
	/// Time to wait after receive bar request and turn off from hover
	/// </summary>
	private float firstWait = 1f;
	private float extraWait = 0.7f;
	private float timeToTurnOff = 2f;
	private float timeToDropAlpha = 0.75f;
	private float maxScale = 0.4f, minScale = 0.1f;

	// Use this for initialization
	void Start () {
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		if (baseCamera == null)
			baseCamera = Camera.main;
		if (!alwaysVisible) {
			SetVisible(false, true);
			TurnOff();
		}
	}
	
	public void SetEnemy(EnemyAttributes enemy, Camera guiCam) {
		// SetEnemy can run before Start, so Start is called here to get lvlEnemies and the main
		// camera.
		if (lvlEnemies == null)
			Start();
		target = enemy;
		name.text = TextManager.Translate(enemy.name);
		name.color = lvlEnemies.enemiesTextColor;
		UpdateLevel();
		redBar.fillAmount = normalBar.fillAmount = enemy.Clamped01Health;
		guiCamera = guiCam;
		if (guiCamera != null && baseCamera != null) {
			transform.position = guiCamera.ViewportToWorldPoint(baseCamera.WorldToViewportPoint(target.selfBarRef.position + target.selfBarOffset));
		}
		// Setting alwaysVisible makes later DropBarValue runs stop after restoring the trail,
		// skipping the turn-off phase.
		if (enemy != null && enemy.minibarAlwaysShown) {
			alwaysVisible = true;
			SetVisible(true, false);
			setBarHP(target.Clamped01Health);
			if (!gameObject.activeSelf)
				gameObject.SetActive(true);
		}
	}

	void SetVisible(bool newState, bool force) {
		if (newState != isVisible || force) {
			isVisible = newState;
			for (int i = 0; i < transform.childCount; i++) {
				NGUITools.SetActive(transform.GetChild(i).gameObject, newState);
			}

		}
	}
	
	public void setBarHP(float percent) {
		if (percent != normalBar.fillAmount) {
			if (!gameObject.activeSelf)
				gameObject.SetActive(true);
			normalBar.fillAmount = percent;
			// Healing lifts the red trail along with the fill, so the trail never sits below it.
			if (redBar.fillAmount < percent) {
				redBar.fillAmount = percent;
			} else if (dropingAt > Time.time && lastValue > percent) {
				StopCoroutine("DropBarValue");
				dropingAt = Time.time + extraWait;
				SetAlpha(1f);
				if (gameObject.activeInHierarchy)
					StartCoroutine("DropBarValue");
			} else if (lastValue > percent) {
				StopCoroutine("DropBarValue");
				dropingAt = Time.time + firstWait;
				SetAlpha(1f);
				if (gameObject.activeInHierarchy)
					StartCoroutine("DropBarValue");
			}
			lastValue = percent;
		}
	}

	IEnumerator DropBarValue() {
		inCoro = false;
		Color barColor = redBar.color;
		float startTime = Time.time;
		while (Time.time < dropingAt) {
			// Alpha falls linearly from 1 at startTime to 0 at dropingAt.
			barColor.a = Mathf.Lerp(1, 0, (Time.time - startTime) / (dropingAt - startTime));
			redBar.color = barColor;
			yield return 0;
		}
		redBar.fillAmount = normalBar.fillAmount;
		barColor.a = 1;
		redBar.color = barColor;
		inCoro = true;
		if (!alwaysVisible) {
			// Waits 1.25 s, so with the 0.75 s fade the bar is gone about timeToTurnOff after the
			// trail ends, the interval TurnOff checks.
			yield return new WaitForSeconds(timeToTurnOff - timeToDropAlpha);
			if (!IsTargeted()) {
				startTime = Time.time;
				// Targeting the enemy mid-fade ends the loop, and SetLocked restores full alpha.
				while (Time.time < startTime + timeToDropAlpha && !IsTargeted()) {
					SetAlpha(Mathf.Lerp(1, 0, (Time.time - startTime) / timeToDropAlpha));
					yield return 0;
				}
				if (!IsTargeted()) {
					TurnOff();
				} else
					SetLocked();
			}
		}
		inCoro = false;
	}

	public void ChangeLanguage() {
		if (target != null) {
			name.text = TextManager.Translate(target.name);
		}
	}

	public void TurnOff() {
		// Deactivates only when the enemy is untargeted and more than timeToTurnOff has passed
		// since the trail finished.
		if (!IsTargeted() && Time.time > dropingAt + timeToTurnOff)
			ForceOff();
	}
	
	public void ForceOff() {
		gameObject.SetActive(false);
		redBar.fillAmount = normalBar.fillAmount;
		SetAlpha(1f);
	}

	bool IsTargeted() {
		if (lvlEnemies == null)
			Start();
		if (target == null || target.IsDead)
			return false;
		// Targeting any of the enemy's weak spots counts as targeting the enemy.
		foreach (WeakSpot weakSpot in target.weakSpots)
			if (weakSpot != null && lvlEnemies.GetTarget() == weakSpot.transform) {
				return true;
			}
		return lvlEnemies.GetTarget() == target.transform;
	}

	float DistanceWithoutY(Vector3 target1, Vector3 target2) {
		return Vector3.Distance(new Vector3(target1.x, 0, target1.z), new Vector3(target2.x, 0, target2.z));
	}

	void SetAlpha(float newAlpha) {
		Color tempColor = name.color;
		tempColor.a = newAlpha;
		name.color = tempColor;
		tempColor = level.color;
		tempColor.a = newAlpha;
		level.color = tempColor;
		tempColor = normalBar.color;
		tempColor.a = newAlpha;
		normalBar.color = tempColor;
		tempColor = redBar.color;
		// The red trail is hidden entirely during any partial fade.
		tempColor.a = (newAlpha < 1) ? 0 : newAlpha;
		redBar.color = tempColor;
		tempColor = backBar.color;
		tempColor.a = newAlpha;
		backBar.color = tempColor;
	}

	public void SetLocked() {
		// inCoro is true from the coroutine's turn-off phase until it ends, and also at startup;
		// only then is the coroutine stopped and alpha reset.
		if (inCoro) {
			StopCoroutine("DropBarValue");
			SetAlpha(1f);
			inCoro = false;
		}
		Reposition();
	}
	
	public void Reposition() {
		if (target != null) {
			if (baseCamera == null || lvlEnemies == null)
				Start();
			// The offset is rotated by selfBarRef, so the anchor turns with the enemy.
			Vector3 targetScreenPos = baseCamera.WorldToViewportPoint(target.selfBarRef.position + target.selfBarRef.TransformDirection(target.selfBarOffset));
			// Shown only when the anchor is in front of a perspective camera (orthographic always
			// passes), strictly inside the viewport, the enemy is active, and hidden is false.
			SetVisible((baseCamera.orthographic || targetScreenPos.z > 0) &&						// Object in front of camera
			targetScreenPos.x > 0 && targetScreenPos.x < 1 &&		// Object in visibile screenspace
			targetScreenPos.y > 0 && targetScreenPos.y < 1 &&	// Object in visibile screenspace
								target.gameObject.activeSelf && !hidden,
								false);					// If active
			if (isVisible) {
				transform.position = guiCamera.ViewportToWorldPoint(targetScreenPos);
				Vector3 tempPos;
				tempPos = transform.localPosition;
				// Floors the local x and y to whole units and zeroes z.
				tempPos.x = Mathf.FloorToInt(tempPos.x);
				tempPos.y = Mathf.FloorToInt(tempPos.y);
				tempPos.z = 0f;
				transform.localPosition = tempPos;
				// Scale goes from maxScale at distance 0 to minScale at 40 units or more; e.g. 20
				// units gives 0.25.
				transform.localScale = Vector3.one * Mathf.Lerp(maxScale, minScale, Vector3.Distance(target.selfBarRef.position, baseCamera.transform.position) / 40f);
			}
		} else {
			// Once the target is gone, a bar that has a GUI camera destroys itself.
			if (guiCamera != null)
				Destroy(gameObject);
		}
	}

	public void UpdateLevel() {
		if (target != null)
			level.text = target.GetLevel >= 0? target.GetLevel.ToString() : "?";
	}
	
	// Update is called once per frame
	void Update () {
		Reposition();
	}
}
