/* Stand-in of the Unity engine: the hooks between the frame loop (this branch) and the physics and input
   stand-ins. EngineLoop calls Physics.FixedStep() after each FixedUpdate step and Input.FrameEnd() at the
   end of each frame; the physics stand-in implements the partial methods. */
namespace UnityEngine
{
	public static partial class Physics { static partial void OnFixedStep(); internal static void FixedStep() { OnFixedStep(); } }
	public static partial class Input { static partial void OnFrameEnd(); internal static void FrameEnd() { OnFrameEnd(); } }
	public static partial class PlayerPrefs { static partial void OnPathChanged(); }
}
