/*
 * User implementation backed by Steam. The default ID comes from the signed-in account ID and
 * persona name, and login only marks the user logged in and sets up the default video options.
 * Logout swaps in an ID with account 0 and an empty name. Applying user settings also applies
 * video settings, and the language is read from the saved gameplay settings.
 */
using System.Collections;
using Steamworks;
using UnityEngine;

namespace Reptile
{
    public class UserSteam : AUser
    {
        public static readonly AccountID_t NO_ACCOUNT_ID = new AccountID_t(0);

        public UserSteam()
        {
            videoSettingsManager = new VideoSettingsManager();
        }

        protected override IUserId GetDefaultUserID()
        {
            // Stores the new ID in userId as well as returning it.
            userId = new UserIdSteam(SteamUser.GetSteamID().GetAccountID(), SteamFriends.GetPersonaName());
            return userId;
        }

        protected override IEnumerator LoginUserASync()
        {
            isLoggedIn = true;
            videoSettingsManager.Init(VideoSettingsManager.GetDefaultAvailableVideoOptions());
            yield break;
        }

        protected override void LogoutUser()
        {
            isLoggedIn = false;
            userId = new UserIdSteam(NO_ACCOUNT_ID, string.Empty);
        }

        public override void SetUserSettings()
        {
            base.SetUserSettings();
            SetUserVideoSettings();
        }

        public override SystemLanguage GetUserLanguage()
        {
            return saveManager.Settings.gameplaySettings.currentLanguage;
        }
    }
}
