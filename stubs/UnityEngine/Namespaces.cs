/* Stand-in of the Unity engine: namespaces the scripts import without using anything from them. */
namespace UnityEngine.SceneManagement
{
	internal static class Placeholder { }
}

namespace UnityEngine.UI
{
	internal static class Placeholder { }
}
