// Plain stand-in for Steam (Steamworks.NET): SteamAPI start, callback pump and shutdown, and the signed-in session.
using System;

namespace Steamworks
{
	public static class SteamAPI
	{
		/// <summary>
		/// Signs in the one local user of this machine. Settings, read from the environment: STEAM_PERSONA_NAME
		/// (default: the machine's user name), STEAM_ACCOUNT_ID (default: derived from the persona name) and
		/// SteamAppId (default 0).
		/// </summary>
		public static bool Init()
		{
			SteamSession.Start(
				Environment.GetEnvironmentVariable("STEAM_PERSONA_NAME") ?? Environment.UserName,
				Environment.GetEnvironmentVariable("STEAM_ACCOUNT_ID"),
				Environment.GetEnvironmentVariable("SteamAppId"));
			return true;
		}

		/// <summary>Hands every posted callback and every finished call result to its handlers, on the calling thread.</summary>
		public static void RunCallbacks()
		{
			CallbackDispatcher.Run();
		}

		/// <summary>Signs out; drops the handlers, pending callbacks, stats, DLC marks and Steam Input controllers of the session.</summary>
		public static void Shutdown()
		{
			SteamSession.Stop();
			CallbackDispatcher.Clear();
			SteamUserStats.Clear();
			SteamApps.Clear();
			SteamInput.Clear();
		}

		/// <summary>The stand-in keeps no per-thread memory, so there is nothing to release.</summary>
		public static void ReleaseCurrentThreadMemory()
		{
		}
	}

	internal static class SteamSession
	{
		public static bool IsLoggedOn { get; private set; }
		public static string PersonaName { get; private set; } = string.Empty;
		public static AccountID_t AccountID { get; private set; }
		public static AppId_t AppID { get; private set; }

		public static void Start(string personaName, string accountID, string appID)
		{
			PersonaName = personaName;
			AccountID = new AccountID_t(uint.TryParse(accountID, out uint id) ? id : Hash(personaName));
			AppID = new AppId_t(uint.TryParse(appID, out uint app) ? app : 0);
			IsLoggedOn = true;
		}

		public static void Stop()
		{
			IsLoggedOn = false;
			PersonaName = string.Empty;
			AccountID = default;
		}

		// FNV-1a of the name, never 0 (0 is no account).
		private static uint Hash(string name)
		{
			uint hash = 2166136261;
			foreach (char c in name)
				hash = (hash ^ c) * 16777619;
			return hash == 0 ? 1 : hash;
		}
	}
}
