/* Stand-in of Steamworks.NET: SteamUserStats, keeping the user's stats and achievements in memory
 * for the life of the process. Storing and requesting always succeed. */
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUserStats
	{
		private static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
		private static readonly HashSet<string> achieved = new HashSet<string>();

		public static bool RequestCurrentStats() { return true; }

		public static bool StoreStats() { return true; }

		public static bool SetStat(string pchName, int nData) {
			stats[pchName] = nData;
			return true;
		}

		public static bool SetAchievement(string pchName) {
			achieved.Add(pchName);
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved) {
			pbAchieved = achieved.Contains(pchName);
			return true;
		}
	}
}
