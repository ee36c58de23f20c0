// Plain stand-in for Steam (Steamworks.NET): SteamUserStats, the achievements of the signed-in user, kept in memory.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUserStats
	{
		private static readonly object sync = new object();
		private static readonly HashSet<string> achieved = new HashSet<string>();
		private static readonly List<string> unlockedSinceStore = new List<string>();
		private static bool statsReceived;

		/// <summary>Loads the user's stats; UserStatsReceived_t follows on the next SteamAPI.RunCallbacks.</summary>
		public static bool RequestCurrentStats()
		{
			if (!SteamSession.IsLoggedOn)
				return false;
			lock (sync)
				statsReceived = true;
			CallbackDispatcher.Post(new UserStatsReceived_t
			{
				m_nGameID = (ulong)new CGameID(SteamSession.AppID),
				m_eResult = EResult.k_EResultOK,
				m_steamIDUser = SteamUser.GetSteamID()
			});
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			lock (sync)
			{
				pbAchieved = achieved.Contains(pchName);
				return statsReceived && !string.IsNullOrEmpty(pchName);
			}
		}

		public static bool SetAchievement(string pchName)
		{
			lock (sync)
			{
				if (!statsReceived || string.IsNullOrEmpty(pchName))
					return false;
				if (achieved.Add(pchName))
					unlockedSinceStore.Add(pchName);
				return true;
			}
		}

		public static bool ClearAchievement(string pchName)
		{
			lock (sync)
			{
				if (!statsReceived || string.IsNullOrEmpty(pchName))
					return false;
				achieved.Remove(pchName);
				unlockedSinceStore.Remove(pchName);
				return true;
			}
		}

		/// <summary>
		/// Stores the changes; UserStatsStored_t and one UserAchievementStored_t per achievement unlocked since the
		/// last store follow on the next SteamAPI.RunCallbacks.
		/// </summary>
		public static bool StoreStats()
		{
			ulong gameID = (ulong)new CGameID(SteamSession.AppID);
			lock (sync)
			{
				if (!statsReceived || !SteamSession.IsLoggedOn)
					return false;
				CallbackDispatcher.Post(new UserStatsStored_t { m_nGameID = gameID, m_eResult = EResult.k_EResultOK });
				foreach (string name in unlockedSinceStore)
					CallbackDispatcher.Post(new UserAchievementStored_t { m_nGameID = gameID, m_rgchAchievementName = name });
				unlockedSinceStore.Clear();
				return true;
			}
		}

		internal static void Clear()
		{
			lock (sync)
			{
				achieved.Clear();
				unlockedSinceStore.Clear();
				statsReceived = false;
			}
		}
	}
}
