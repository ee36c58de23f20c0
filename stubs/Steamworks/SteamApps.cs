// Plain stand-in for Steam (Steamworks.NET): SteamApps DLC ownership, SteamUtils app id and SteamInput (the controllers the host or a test connects).
using System;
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

	/// <summary>The Steam Input controllers the host or a test connected, each with its handle, type and gamepad index.</summary>
	public static class SteamInput
	{
		private static readonly List<(InputHandle_t handle, ESteamInputType type, int gamepadIndex)> controllers =
			new List<(InputHandle_t, ESteamInputType, int)>();
		private static ulong lastHandle;

		/// <summary>For the host and tests: a controller of this type is connected as the given gamepad (the Rewired joystick id).</summary>
		public static InputHandle_t ConnectController(ESteamInputType type, int gamepadIndex)
		{
			lock (controllers)
			{
				InputHandle_t handle = new InputHandle_t { m_InputHandle = ++lastHandle };
				controllers.Add((handle, type, gamepadIndex));
				return handle;
			}
		}

		public static void DisconnectController(InputHandle_t handle)
		{
			lock (controllers)
				controllers.RemoveAll(c => c.handle.Equals(handle));
		}

		public static void RunFrame()
		{
		}

		/// <summary>Fills handlesOut with the connected controllers' handles; returns how many it holds.</summary>
		public static int GetConnectedControllers(InputHandle_t[] handlesOut)
		{
			lock (controllers)
			{
				int count = Math.Min(controllers.Count, handlesOut.Length);
				for (int i = 0; i < count; i++)
					handlesOut[i] = controllers[i].handle;
				return count;
			}
		}

		/// <summary>The controller's gamepad index, -1 for a handle not connected.</summary>
		public static int GetGamepadIndexForController(InputHandle_t ulControllerHandle)
		{
			lock (controllers)
			{
				int i = controllers.FindIndex(c => c.handle.Equals(ulControllerHandle));
				return i < 0 ? -1 : controllers[i].gamepadIndex;
			}
		}

		public static ESteamInputType GetInputTypeForHandle(InputHandle_t inputHandle)
		{
			lock (controllers)
			{
				int i = controllers.FindIndex(c => c.handle.Equals(inputHandle));
				return i < 0 ? ESteamInputType.k_ESteamInputType_Unknown : controllers[i].type;
			}
		}

		internal static void Clear()
		{
			lock (controllers)
				controllers.Clear();
		}
	}
}
