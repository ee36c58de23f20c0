// Plain stand-in for Steam (Steamworks.NET): SteamUser and SteamFriends, the one local signed-in user.
namespace Steamworks
{
	public static class SteamUser
	{
		public static CSteamID GetSteamID()
		{
			return new CSteamID(SteamSession.AccountID);
		}
	}

	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			return SteamSession.PersonaName;
		}
	}
}
