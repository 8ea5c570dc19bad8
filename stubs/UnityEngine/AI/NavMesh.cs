/* Stand-in of the Unity engine: UnityEngine.AI NavMesh, NavMeshPath and NavMeshPathStatus, plainly:
 * there is no navigation mesh, so CalculatePath always finds the straight path from start to end. */
namespace UnityEngine.AI
{
	public enum NavMeshPathStatus
	{
		PathComplete = 0,
		PathPartial = 1,
		PathInvalid = 2
	}

	public class NavMeshPath
	{
		internal Vector3[] points = new Vector3[0];
		internal NavMeshPathStatus pathStatus = NavMeshPathStatus.PathInvalid;

		public Vector3[] corners { get { return (Vector3[])points.Clone(); } }
		public NavMeshPathStatus status { get { return pathStatus; } }
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.points = new Vector3[] { sourcePosition, targetPosition };
			path.pathStatus = NavMeshPathStatus.PathComplete;
			return true;
		}
	}
}
