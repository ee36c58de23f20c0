// Plain stand-in for Steam (Steamworks.NET): the id and handle types, result codes and constants.
using System;

namespace Steamworks
{
	public static class Constants
	{
		public const int STEAM_INPUT_MAX_CONTROLLERS = 16;
	}

	public enum EResult
	{
		k_EResultNone = 0,
		k_EResultOK = 1,
		k_EResultFail = 2,
		k_EResultInvalidParam = 8,
		k_EResultFileNotFound = 9,
		k_EResultAccessDenied = 15,
		k_EResultIOFailure
	}

	public enum ESteamInputType
	{
		k_ESteamInputType_Unknown,
		k_ESteamInputType_SteamController,
		k_ESteamInputType_XBox360Controller,
		k_ESteamInputType_XBoxOneController,
		k_ESteamInputType_GenericXInput,
		k_ESteamInputType_PS4Controller,
		k_ESteamInputType_AppleMFiController,
		k_ESteamInputType_AndroidController,
		k_ESteamInputType_SwitchJoyConPair,
		k_ESteamInputType_SwitchJoyConSingle,
		k_ESteamInputType_SwitchProController,
		k_ESteamInputType_MobileTouch,
		k_ESteamInputType_PS3Controller,
		k_ESteamInputType_PS5Controller,
		k_ESteamInputType_SteamDeckController
	}

	/// <summary>The 32-bit account part of a Steam id.</summary>
	public struct AccountID_t : IEquatable<AccountID_t>
	{
		public uint m_AccountID;

		public AccountID_t(uint value)
		{
			m_AccountID = value;
		}

		public bool Equals(AccountID_t other) => m_AccountID == other.m_AccountID;
		public override bool Equals(object other) => other is AccountID_t id && Equals(id);
		public override int GetHashCode() => m_AccountID.GetHashCode();
		public override string ToString() => m_AccountID.ToString();
		public static bool operator ==(AccountID_t a, AccountID_t b) => a.Equals(b);
		public static bool operator !=(AccountID_t a, AccountID_t b) => !a.Equals(b);
	}

	/// <summary>A 64-bit Steam id: universe, account type and instance above the account id.</summary>
	public struct CSteamID : IEquatable<CSteamID>
	{
		// Public universe, individual account, desktop instance.
		private const ulong IndividualPublicBase = (1UL << 56) | (1UL << 52) | (1UL << 32);

		public ulong m_SteamID;

		public CSteamID(ulong steamID)
		{
			m_SteamID = steamID;
		}

		public CSteamID(AccountID_t accountID)
		{
			m_SteamID = accountID.m_AccountID == 0 ? 0 : IndividualPublicBase | accountID.m_AccountID;
		}

		public AccountID_t GetAccountID() => new AccountID_t((uint)(m_SteamID & 0xFFFFFFFFUL));

		/// <summary>
		/// Steamworks.NET's CSteamID also defines == and != operators; this stub defines neither,
		/// so CSteamID values can be compared only through Equals.
		/// </summary>
		public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
		public override bool Equals(object other) => other is CSteamID id && Equals(id);
		public override int GetHashCode() => m_SteamID.GetHashCode();
		public override string ToString() => m_SteamID.ToString();
	}

	public struct AppId_t : IEquatable<AppId_t>
	{
		public uint m_AppId;

		public AppId_t(uint value)
		{
			m_AppId = value;
		}

		public bool Equals(AppId_t other) => m_AppId == other.m_AppId;
		public override bool Equals(object other) => other is AppId_t id && Equals(id);
		public override int GetHashCode() => m_AppId.GetHashCode();
		public override string ToString() => m_AppId.ToString();
	}

	/// <summary>A game id; for a plain Steam app it is the app id.</summary>
	public struct CGameID
	{
		public ulong m_GameID;

		public CGameID(AppId_t appId)
		{
			m_GameID = appId.m_AppId;
		}

		public static explicit operator ulong(CGameID gameID) => gameID.m_GameID;
		public override string ToString() => m_GameID.ToString();
	}

	public struct InputHandle_t : IEquatable<InputHandle_t>
	{
		public ulong m_InputHandle;

		public bool Equals(InputHandle_t other) => m_InputHandle == other.m_InputHandle;
		public override bool Equals(object other) => other is InputHandle_t handle && Equals(handle);
		public override int GetHashCode() => m_InputHandle.GetHashCode();
	}

	/// <summary>The handle of an asynchronous call whose result a CallResult waits for; 0 is invalid.</summary>
	public struct SteamAPICall_t : IEquatable<SteamAPICall_t>
	{
		public ulong m_SteamAPICall;

		public SteamAPICall_t(ulong value)
		{
			m_SteamAPICall = value;
		}

		/// <summary>
		/// Unlike Steamworks.NET, this stub has no == operator or Invalid field for SteamAPICall_t;
		/// an invalid handle is one whose m_SteamAPICall is 0.
		/// </summary>
		public bool Equals(SteamAPICall_t other) => m_SteamAPICall == other.m_SteamAPICall;
		public override bool Equals(object other) => other is SteamAPICall_t call && Equals(call);
		public override int GetHashCode() => m_SteamAPICall.GetHashCode();
	}
}
