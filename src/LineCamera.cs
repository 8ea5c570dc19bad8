/*
 * Swaps the main AutoCamera for a separate rail camera while the player is inside a box around
 * this object and between the rail ends. Start spawns the rail camera from cameraPrefab and keeps
 * it inactive. LateUpdate switches cameras once on entry and back once on leaving, guarded by
 * movedCamera. startPos and finalPos are offsets from this transform.
 */
using UnityEngine;

public class LineCamera : MonoBehaviour {

    public float alturaJugador = 1.5f;
    private AutoCamera cam;
    private LevelEnemies lvlEnemies;
    public Vector3 startPos, finalPos;
    public GameObject cameraPrefab;
    private GameObject camera;
    private bool movedCamera;

    void Start()
    {
	cam = Camera.main.GetComponent<AutoCamera>();
	lvlEnemies = LevelEnemies.GetLevelEnemies();
	camera = Instantiate(cameraPrefab) as GameObject;
	camera.transform.position = startPos;
	camera.AddComponent<Camera>();

	camera.SetActive(false);
    }

    void LateUpdate()
    {
	if(playerIsInCoords())
	{
	    if(!movedCamera)
	    {
		movedCamera = true;
		cam.RestorePosition();
		cam.gameObject.SetActive(false);
		camera.SetActive(true);
	    }
	    // The rail fraction is the player's distance from the rail start divided by the rail
	    // length. On a 20-unit rail, a player 5 units from the start puts the camera a quarter of
	    // the way along.
	    camera.transform.position = Vector3.Lerp(startPos + transform.position, finalPos + transform.position, (Vector3.Distance(startPos + transform.position, lvlEnemies.PlayerGObj.transform.position) / Vector3.Distance(startPos, finalPos)));
	    camera.transform.LookAt(lvlEnemies.PlayerGObj.transform.position + new Vector3(0, alturaJugador, 0));
	}
	else if(movedCamera)
	{
	    movedCamera = false;
	    cam.gameObject.SetActive(true);
	    cam.RestorePosition();
	    camera.SetActive(false);
	}
    }

    bool playerIsInCoords()
    {
	// The box is the position ± localScale on each axis, so the scale acts as a half-size. The
	// player, placed at the rails' mid-height, must also be closer to each end than the rail is
	// long.
	Vector3 allPos = new Vector3(lvlEnemies.PlayerGObj.transform.position.x, (startPos.y + finalPos.y + (transform.position.y * 2)) / 2, lvlEnemies.PlayerGObj.transform.position.z);
	float tDist = Vector3.Distance(allPos, startPos + transform.position);
	float tDist2 = Vector3.Distance(allPos, finalPos + transform.position);
	float dist = Vector3.Distance(finalPos, startPos);
	return lvlEnemies.PlayerGObj.transform.position.x < transform.position.x + transform.localScale.x && lvlEnemies.PlayerGObj.transform.position.x > transform.position.x - transform.localScale.x && lvlEnemies.PlayerGObj.transform.position.y < transform.position.y + transform.localScale.y && lvlEnemies.PlayerGObj.transform.position.y > transform.position.y - transform.localScale.y && lvlEnemies.PlayerGObj.transform.position.z < transform.position.z + transform.localScale.z && lvlEnemies.PlayerGObj.transform.position.z > transform.position.z - transform.localScale.z && tDist < dist && tDist2 < dist;
    }

    void OnDrawGizmos()
    {
	Gizmos.color = Color.green;
	Gizmos.DrawSphere(startPos + transform.position, 1);
	Gizmos.color = Color.red;
	Gizmos.DrawSphere(finalPos + transform.position, 1);
    }
}
