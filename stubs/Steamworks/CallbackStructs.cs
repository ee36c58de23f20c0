// Plain stand-in for Steam (Steamworks.NET): the callback and call-result structs.
namespace Steamworks
{
	public struct GameOverlayActivated_t
	{
		public byte m_bActive;
	}

	public struct RemoteStorageFileWriteAsyncComplete_t
	{
		public EResult m_eResult;
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
		public CSteamID m_steamIDUser;
	}

	public struct UserStatsStored_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		/// <summary>
		/// Unlike the Steamworks struct, this stub has no group-achievement flag or progress
		/// counts.
		/// </summary>
		public string m_rgchAchievementName;
	}
}
