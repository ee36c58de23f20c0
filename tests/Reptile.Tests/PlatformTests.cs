/*
 * Boots the game and checks which platform pieces it sets up. The Steam user's login and logout
 * values are compared against Steamworks' own answers, and the debug menu and the GOG Galaxy
 * manager must stay absent. Each test owns its session in a using block, so the game is torn down
 * even when an assertion fails.
 */
using Steamworks;
using UnityEngine;
using Xunit;

namespace Reptile.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void TheSteamPlatformLogsInTheSteamUserAndLogsOutToNoAccount()
        {
            using (GameSession session = new GameSession())
            {
                session.Boot();
                // The user is fetched before login, so the same object is shown to change state on
                // login and again on logout.
                AUser user = Core.Instance.Platform.User;
                Assert.IsType<PlatformSteam>(Core.Instance.Platform);
                session.Login();

                Assert.True(user.IsLoggedIn);
                Assert.Equal(SteamFriends.GetPersonaName(), user.UserName);
                Assert.Equal(SteamUser.GetSteamID().GetAccountID().ToString(), user.UserIdentifier);
                user.LogOut();
                Assert.False(user.IsLoggedIn);
                Assert.Equal(UserSteam.NO_ACCOUNT_ID.ToString(), user.UserIdentifier);
            }
        }

        [Fact]
        public void TheDebugMenuAndTheOtherPlatformsPiecesStayInert()
        {
            using (GameSession session = new GameSession())
            {
                session.Boot();
                Assert.IsType<GameDebugDummy>(Core.Instance.gameDebug);
                Assert.Null(Core.Instance.UIManager.InstantiateDebugMenuUI());
                Assert.Empty(Object.FindObjectsOfType<GogGalaxyManager>());
            }
        }
    }
}
