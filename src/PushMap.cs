/*
 * Holds straight path segments, drawn as green gizmos, along which a pushed object may travel.
 * IsInPath accepts a position inside a segment's x/z bounding box that also passes a line test.
 * GetAllowedRotation turns an object to face along the first segment whose box holds its position.
 */
using UnityEngine;

/// <summary>
/// Push map.
/// </summary>
public class PushMap : MonoBehaviour {

	public PushDirection[] allowedPaths;
	public float distanceMove = 2;



	public bool IsInPath(Vector3 pos){
		foreach(PushDirection pd in allowedPaths){
			float mov = GetLineSlope(pd.fromPosition, pd.toPosition);
			// An infinite slope means the segment runs along z only, so only the bounding box
			// check below remains.
			bool isInPath = mov == Mathf.NegativeInfinity || mov == Mathf.Infinity;
			if(!isInPath){
				float minx = Mathf.Min(pd.fromPosition.x, pd.toPosition.x);
				float maxx = Mathf.Max(pd.fromPosition.x, pd.toPosition.x);
				if(minx != maxx){
					float havex = maxx - minx;
					// The position is normalised to 0..1 along each axis of the segment, and it
					// passes when the two fractions differ by less than 1. For (0,0,0) to (4,0,2),
					// the position (2,0,1) gives 0.5 and 0.5.
					float currx = (pos.x - minx)/havex;
					
					float minz = Mathf.Min(pd.fromPosition.z, pd.toPosition.z);
					float maxz = Mathf.Max(pd.fromPosition.z, pd.toPosition.z);
					float havez = maxz - minz;
					if(havez > 0){
						float currz = (pos.z - minz)/havez;
						isInPath = Mathf.Abs(currx - currz) < 1;
					}else{
						isInPath = true;
					}
				}else{
					isInPath = true;
				}
			}
			if(isInPath){
				if(pos.z >= Mathf.Min(pd.fromPosition.z, pd.toPosition.z) &&
				   pos.z <= Mathf.Max(pd.fromPosition.z, pd.toPosition.z) &&
				   pos.x >= Mathf.Min(pd.fromPosition.x, pd.toPosition.x) &&
				   pos.x <= Mathf.Max(pd.fromPosition.x, pd.toPosition.x)){
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first segment whose x/z box contains pos, without IsInPath's line test, or null
	/// when none does.
	/// </summary>
	PushDirection GetPath(Vector3 pos){
		foreach(PushDirection pd in allowedPaths){
			if(pos.z >= Mathf.Min(pd.fromPosition.z, pd.toPosition.z) &&
			   pos.z <= Mathf.Max(pd.fromPosition.z, pd.toPosition.z) &&
			   pos.x >= Mathf.Min(pd.fromPosition.x, pd.toPosition.x) &&
			   pos.x <= Mathf.Max(pd.fromPosition.x, pd.toPosition.x)){
				return pd;
			}
		}
		return null;
	}

	//		Devuelve la rotacion permitida si es que se encuentra en el pushmap
	//		Si no, devuelve la rotación actual
	public Quaternion GetAllowedRotation(Transform pushTransform){
		Vector3 pos = pushTransform.position;
		PushDirection pd = GetPath(pos);
		Quaternion returnQuat = pushTransform.rotation;
		if(pd != null){
			// A throwaway object measures the from-to heading with LookAt, and Destroy takes
			// effect at the end of the frame.
			GameObject aux = new GameObject("Tmp");

			aux.transform.position = pd.fromPosition;
			aux.transform.LookAt(pd.toPosition);
			returnQuat = aux.transform.rotation;

			Destroy(aux);
		}
		return returnQuat;
	}

	float GetLineSlope(Vector3 pointA, Vector3 pointB){
		float distx = pointA.x - pointB.x;
		float distz = pointA.z - pointB.z;
		return distz/distx;
	}

	void OnDrawGizmos(){
		Gizmos.color = Color.green;
		foreach(PushDirection pD in allowedPaths){
			Gizmos.DrawLine(pD.fromPosition, pD.toPosition);
		}
	}
}



[System.Serializable]
public class PushDirection{
	public Vector3 fromPosition;
	public Vector3 toPosition;
}
