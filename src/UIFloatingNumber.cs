/*
 * A damage number on the HUD. Each frame it is placed over target (plus offset) as the main camera
 * sees it, rising as it ages and fading out over the second half of its life; critical numbers
 * last longer. It stands still while the level is paused. At the end it destroys itself and, if
 * it is still affectedChar's latest number, clears that reference.
 */
using UnityEngine;

public class UIFloatingNumber : MonoBehaviour {

	public Transform target;
	public Vector3 offset;
	public CharacterAttributes affectedChar;
	public bool isCrit;

	public float duration = 1f;
	public float critDuration = 1.5f;
	/// <summary>
	/// Local HUD units risen per second.
	/// </summary>
	public float riseSpeed = 40f;

	private LevelEnemies lvlEnemies;
	private UILabel label;
	private Camera guiCamera;
	private float age;
	private Vector3 lastTargetPos;

	public void SetLevelEnemies(LevelEnemies newLvlEnemies)
	{
		lvlEnemies = newLvlEnemies;
	}

	void LateUpdate()
	{
		if(lvlEnemies != null && lvlEnemies.IsPaused)
		{
			return;
		}
		if(label == null)
		{
			label = GetComponent<UILabel>();
			TextManager txtMgr = TextManager.FindTextManager();
			guiCamera = txtMgr != null ? txtMgr.guiCam : null;
		}

		age += Time.deltaTime;
		float life = isCrit ? critDuration : duration;
		if(age >= life)
		{
			Finish();
			return;
		}

		// A target destroyed meanwhile leaves the number where it last was.
		if(target != null)
		{
			lastTargetPos = target.position + offset;
		}
		Camera baseCamera = Camera.main;
		if(baseCamera != null && guiCamera != null)
		{
			transform.position = guiCamera.ViewportToWorldPoint(baseCamera.WorldToViewportPoint(lastTargetPos));
			Vector3 localPos = transform.localPosition;
			localPos.y += riseSpeed * age;
			localPos.z = 0f;
			transform.localPosition = localPos;
		}
		if(label != null)
		{
			label.alpha = Mathf.Clamp(2f * (1f - age / life), 0f, 1f);
		}
	}

	void Finish()
	{
		if(affectedChar != null && affectedChar.currDmgNumber == this)
		{
			affectedChar.currDmgNumber = null;
		}
		Destroy(gameObject);
	}
}
