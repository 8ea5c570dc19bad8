/// <summary>
/// Minimap.
/// Clase que se encarga de mover el mapa con el personaje como referencia (siempre está centrado en él)
/// </summary>
using UnityEngine;

public class Minimap : MonoBehaviour {

	//		Textura del mapa
	public Transform mapTexture;

	//		Flecha que indica la posición del player en el mapa
	public Transform playerArrow;

	public Transform enemyMark;
	
	private LevelEnemies lvlEnemies;
	
	//		Coordinadass del mapa sin posición del player
	private Vector3 zeroCoords = Vector3.zero;

	//		Bool que dice si mover el mapa en update o no
	public bool update = true;

	void Start () {
		// Records the map's starting position. Every frame the map is placed at this point minus
		// the player's x and z, so a player at (10, 3, 5) puts it at zeroCoords - (10, 0, 5) and
		// height is ignored.
		zeroCoords = mapTexture.transform.position;
		lvlEnemies = LevelEnemies.GetLevelEnemies();
	}

	void Update () {
		if(update){
			Transform playerTransform = lvlEnemies.PlayerGObj.transform;

			//		Roto el ícono del player
			Quaternion rotation = playerTransform.rotation;
			// The player's yaw becomes the arrow's z roll, mirrored: a yaw of 90 gives 270.
			rotation.eulerAngles = new Vector3(0, 0, 360 - playerTransform.rotation.eulerAngles.y);
			playerArrow.localRotation = rotation;

			//		Muevo la textura
			mapTexture.position = zeroCoords - new Vector3(playerTransform.position.x, 0, playerTransform.position.z);
		}
	}
}
