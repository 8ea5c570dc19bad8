/* Stand-in of Steamworks.NET: the Steam client's entry points (SteamAPI, Packsize, DllCheck), the id
 * and handle structs, result enums, the overlay callback struct and Callback<T>, as src/ uses them.
 * The client always runs, asks for no relaunch (the host started the program) and initialises;
 * callbacks are registered but never raised by the stand-in. */
using System.Text;

namespace Steamworks
{
	public static class SteamAPI
	{
		public static bool IsSteamRunning() { return true; }

		/// <summary>No relaunch through Steam is asked for: the program was started by its host.</summary>
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID) { return false; }

		public static bool Init() { return true; }

		public static void RunCallbacks() { }

		public static void Shutdown() { }
	}

	public static class Packsize
	{
		public static bool Test() { return true; }
	}

	public static class DllCheck
	{
		public static bool Test() { return true; }
	}

	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint value) { m_AppId = value; }

		public static explicit operator AppId_t(uint value) { return new AppId_t(value); }
	}

	public struct CSteamID
	{
		public ulong m_SteamID;

		public CSteamID(ulong id) { m_SteamID = id; }
	}

	public struct HAuthTicket
	{
		public static readonly HAuthTicket Invalid = new HAuthTicket(0);

		public uint m_HAuthTicket;

		public HAuthTicket(uint value) { m_HAuthTicket = value; }

		public static bool operator ==(HAuthTicket x, HAuthTicket y) { return x.m_HAuthTicket == y.m_HAuthTicket; }

		public static bool operator !=(HAuthTicket x, HAuthTicket y) { return !(x == y); }

		public override bool Equals(object other) { return other is HAuthTicket && this == (HAuthTicket)other; }

		public override int GetHashCode() { return m_HAuthTicket.GetHashCode(); }
	}

	public enum EUserHasLicenseForAppResult
	{
		k_EUserHasLicenseResultHasLicense = 0,
		k_EUserHasLicenseResultDoesNotHaveLicense = 1,
	}

	public enum EBeginAuthSessionResult
	{
		k_EBeginAuthSessionResultOK = 0,
		k_EBeginAuthSessionResultInvalidTicket = 1,
	}

	/// <summary>Sent when the Steam overlay opens (m_bActive 1) or closes (0).</summary>
	public struct GameOverlayActivated_t
	{
		public byte m_bActive;
	}

	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	/// <summary>A registered handler for callbacks of type T; the stand-in never raises one by itself.</summary>
	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		internal readonly DispatchDelegate func;

		private Callback(DispatchDelegate func) { this.func = func; }

		public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(func); }
	}
}
