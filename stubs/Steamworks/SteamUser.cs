/* Stand-in of Steamworks.NET: SteamUser. The licence check stays in force: the user never has a
 * licence for the app, auth session tickets are invalid and empty, and auth sessions fail. */
namespace Steamworks
{
	public static class SteamUser
	{
		public static CSteamID GetSteamID() { return new CSteamID(); }

		public static EUserHasLicenseForAppResult UserHasLicenseForApp(CSteamID steamID, AppId_t appID) {
			return EUserHasLicenseForAppResult.k_EUserHasLicenseResultDoesNotHaveLicense;
		}

		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket) {
			pcbTicket = 0;
			return HAuthTicket.Invalid;
		}

		public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID) {
			return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
		}
	}
}
