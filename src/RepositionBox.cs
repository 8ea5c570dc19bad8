/*
 * Marks a box-shaped trigger zone that tells enemies which way to shift. On entry it sends the
 * zone's direction to the enemy in a MsgRepositionBox message, and on exit it sends NULL to cancel
 * it. The enemy decides what to do, and objects with no receiver are ignored.
 */
using UnityEngine;

//Caja de reposición para forzar movimiento a izq o der
[RequireComponent(typeof(Collider))]
public class RepositionBox : MonoBehaviour {
	public enum RepositionType {
		NULL,
		LEFT,
		RIGHT,
		UP,
		DOWN,
	}
	public RepositionType eRepositionType = RepositionType.NULL;

	public Color gizmoColor;

	/// <summary>
	/// Forces the required collider into trigger mode, so enemies pass through it and raise enter
	/// and exit events instead of colliding.
	/// </summary>
	public void Start () {
		gameObject.GetComponent<Collider>().isTrigger = true;
	}
	
	//Interfaz con el extraño caso del ataque en el tunel barril
	public class MsgParam {
		/// <summary>
		/// Carries a direction as an object. Nothing in this class creates one.
		/// </summary>
		public RepositionBox.RepositionType type;
		public MsgParam(RepositionBox.RepositionType init) {
			type = init;
		}
	}

	//Si entra un enemigo le manda un mensaje y le pasa el tipo para
	//que sea él el que actue en consecuencia
	void OnTriggerEnter(Collider other) {
		if(!other.CompareTag("Enemy"))
			return;

		//Envio el mensaje
		other.gameObject.SendMessage("MsgRepositionBox", eRepositionType, SendMessageOptions.DontRequireReceiver);
	}


	/// <summary>
	/// Sending NULL on exit clears the direction the enemy got on entry.
	/// </summary>
	void OnTriggerExit(Collider other) {
		if(!other.CompareTag("Enemy"))
			return;

		//Envio el mensaje
		other.gameObject.SendMessage("MsgRepositionBox", RepositionType.NULL, SendMessageOptions.DontRequireReceiver);
	}


	/// <summary>
	/// Only NULL, RIGHT and LEFT get an icon; UP and DOWN show just the cube.
	/// </summary>
	void OnDrawGizmosSelected() {
		if (eRepositionType == RepositionType.NULL) {
			Gizmos.DrawIcon (transform.position, "zona cerrada prohibido.psd");
		} else if (eRepositionType == RepositionType.RIGHT) {
			Gizmos.DrawIcon (transform.position, "zona cerrada derecha.psd");
		} else if (eRepositionType == RepositionType.LEFT) {
			Gizmos.DrawIcon (transform.position, "zona cerrada izquierda.psd");
		}

		// With the object's matrix, the unit cube at the origin takes the box's position, rotation
		// and scale. The matrix is reset afterwards so later gizmos are not affected.
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = gizmoColor;
		Gizmos.DrawCube (Vector3.zero, Vector3.one);

		Gizmos.matrix = Matrix4x4.identity;
	}
}
