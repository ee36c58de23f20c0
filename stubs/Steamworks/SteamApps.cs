// Plain stand-in for Steam (Steamworks.NET): SteamApps DLC ownership, SteamUtils app id and SteamInput (no Steam controllers).
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamApps
	{
		private static readonly HashSet<AppId_t> ownedDlc = new HashSet<AppId_t>();

		/// <summary>No DLC is owned unless a test marked it with MarkDlcOwnedForTest.</summary>
		public static bool BIsDlcInstalled(AppId_t appID)
		{
			lock (ownedDlc)
				return SteamSession.IsLoggedOn && ownedDlc.Contains(appID);
		}

		/// <summary>For tests only: the signed-in user owns this DLC until SteamAPI.Shutdown.</summary>
		public static void MarkDlcOwnedForTest(AppId_t appID)
		{
			lock (ownedDlc)
				ownedDlc.Add(appID);
		}

		internal static void Clear()
		{
			lock (ownedDlc)
				ownedDlc.Clear();
		}
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID()
		{
			return SteamSession.AppID;
		}
	}

	/// <summary>No Steam Input controllers are connected to this machine.</summary>
	public static class SteamInput
	{
		public static void RunFrame()
		{
		}

		public static int GetConnectedControllers(InputHandle_t[] handlesOut)
		{
			return 0;
		}

		public static int GetGamepadIndexForController(InputHandle_t ulControllerHandle)
		{
			return -1;
		}

		public static ESteamInputType GetInputTypeForHandle(InputHandle_t inputHandle)
		{
			return ESteamInputType.k_ESteamInputType_Unknown;
		}
	}
}
