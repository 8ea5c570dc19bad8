/* Stand-in of Amplify Motion (motion blur): the camera effect component and its quality levels.
 * It keeps the quality set on it and draws nothing. */
namespace AmplifyMotion
{
	public enum Quality
	{
		Standard,
		SoftEdge_SM3
	}
}

public class AmplifyMotionEffect : UnityEngine.MonoBehaviour
{
	public AmplifyMotion.Quality QualityLevel = AmplifyMotion.Quality.Standard;
}
