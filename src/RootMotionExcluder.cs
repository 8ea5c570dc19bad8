/*
 * A trigger zone that adds its stop type to the player's RootMotion while the player object is
 * inside and removes it on exit, blocking root motion in one or both x directions. The player is
 * found once by tag in Start, and only that object's own collider counts, not a child's.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class RootMotionExcluder : MonoBehaviour {

	/// <summary>
	/// Тип excluder
	/// </summary>
	public RootMotion.RootMotionStopType eStopType = RootMotion.RootMotionStopType.BOTH;
	public Color gizmoColor;
	
	/// <summary>
	/// Соответствующий плейер
	/// </summary>
	protected RootMotion rootMotionPlayer;
	
	/// <summary>
	/// Типовой старт
	/// </summary>
	
	public void Start()
	{
		rootMotionPlayer = GameObject.FindWithTag("Player").GetComponent(typeof(RootMotion)) as RootMotion;
	}
	
	
	/// <summary>
	/// Наступление кого-либо из плеера.
	/// </summary>
	/// <param name="other">
	/// присоединяемый объект
	/// </param>
	
	void OnTriggerEnter(Collider other) 
	{
		if( other.gameObject == rootMotionPlayer.gameObject )
		{
			rootMotionPlayer.EnterExcluder(eStopType);
		}
	}
	
	
	/// <summary>
	/// Выход любого объекта
	/// </summary>
	/// <param name="other">
	/// Покинувший объект
	/// </param>
	
	void OnTriggerExit(Collider other) 
	{
		if( other.gameObject == rootMotionPlayer.gameObject )
		{
			rootMotionPlayer.ExitExcluder(eStopType);
		}
	}
	
	void OnDrawGizmosSelected()
	{
		if(eStopType == RootMotion.RootMotionStopType.BOTH)
			Gizmos.DrawIcon(transform.position, "rootMotionExcluder_both.psd");
		else if(eStopType == RootMotion.RootMotionStopType.RIGHT)
			Gizmos.DrawIcon(transform.position, "rootMotionExcluder_right.psd");
		else if(eStopType == RootMotion.RootMotionStopType.LEFT)
			Gizmos.DrawIcon(transform.position, "rootMotionExcluder_left.psd");
		// The cube is drawn in the object's local space, so it appears as a unit box scaled and
		// rotated like the transform; the matrix is reset afterwards.
		Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = gizmoColor;
        Gizmos.DrawCube(Vector3.zero, Vector3.one);
        Gizmos.matrix = Matrix4x4.identity;
	}
}
