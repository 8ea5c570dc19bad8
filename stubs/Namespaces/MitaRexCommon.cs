/* Stand-in of the MitaRexCommon namespace, which src/ imports but takes nothing from. A namespace
 * with no type does not reach another assembly, so it holds one internal placeholder. */
namespace MitaRexCommon
{
	internal static class Placeholder
	{
	}
}
