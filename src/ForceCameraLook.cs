/*
 * Sets target as the forced secondary camera target on start, or this object if none is set, and
 * hard-locks the mouse camera.
 */
using UnityEngine;

public class ForceCameraLook : MonoBehaviour
{
	public Transform target;

	private MouseCamera mouseCam;
	private LevelEnemies lvlEnemies;

	void Start ()
	{
		mouseCam = MouseCamera.GetMouseCamera();
		lvlEnemies = LevelEnemies.GetLevelEnemies();

		if(target == null)
		{
			this.target = transform;
		}

		lvlEnemies.forcedSecondaryCamTarget = target;
		mouseCam.HardLock(true);
	}
}
