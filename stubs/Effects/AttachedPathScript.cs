/* Stand-in of the terrain road/path tool's AttachedPathScript: it keeps the path object and the
 * terrain it belongs to. The tool builds its road mesh in the editor; here NewPath builds nothing. */
using UnityEngine;

public class AttachedPathScript : MonoBehaviour
{
	public GameObject pathMesh;
	public GameObject parentTerrain;

	public void NewPath() {
	}
}
