/*
 * Steam backend for achievements. PlatformInit registers stat callbacks and requests the user's
 * current stats. When those stats arrive for this game, UpdateAchievementStates merges Steam and
 * local unlock flags in both directions. Unlocks call SetAchievement and then retry StoreStats in
 * a coroutine, and retrieval reads Steam's cached state synchronously.
 */
using System.Collections;
using Steamworks;
using UnityEngine;

namespace Reptile
{
    public class AchievementsSteam : Achievements
    {
        private CGameID gameID;
        protected Callback<UserStatsReceived_t> userStatsReceived;
        protected Callback<UserStatsStored_t> userStatsStored;
        protected Callback<UserAchievementStored_t> userAchievementStored;

        public override void PlatformInit(AUser user)
        {
            gameID = new CGameID(SteamUtils.GetAppID());
            userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            userAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
            SteamUserStats.RequestCurrentStats();
        }

        public override void PlatformRetrieveAchievement(AchievementType type, RetrieveAchievementCallback retrieveCallback)
        {
            bool retrievedAchievement = false;
            // GetAchievement reads the locally cached Steam stats, so the callback fires before
            // this method returns and asyncState is marked complete at once.
            SteamUserStats.GetAchievement(achievementLibrary.GetAchievement((int)type).SteamAPIName, out retrievedAchievement);
            retrieveCallback(type, retrievedAchievement);
            asyncState = AsyncState.TaskComplete;
        }

        public override void PlatformRefreshAchievementsCacheThroughServer(RefreshAchievementsCacheThroughServer refreshCallback)
        {
            // Reports the cache as current without contacting the server.
            refreshCallback(true);
        }

        public override void PlatformUnlockAchievement(AchievementType type)
        {
            SteamUserStats.SetAchievement(achievementLibrary.GetAchievement((int)type).SteamAPIName);
            Core.Instance.StartCoroutine(StoreStatsRoutine());
        }

        private IEnumerator StoreStatsRoutine()
        {
            // One immediate attempt plus up to 10 retries two seconds apart gives at most 11
            // StoreStats calls over about 20 seconds, stopping at the first success.
            int retries = 0;
            bool didStore = SteamUserStats.StoreStats();

            while (didStore == false && retries < 10) // 10 retries should be more than enough
            {
                yield return new WaitForSeconds(2f);
                didStore = SteamUserStats.StoreStats();
                retries++;
            }
        }

        private void OnUserStatsReceived(UserStatsReceived_t callback)
        {
            // Ignores stats reported for other app IDs and failed requests.
            if ((ulong)gameID != callback.m_nGameID)
                return;

            if (callback.m_eResult != EResult.k_EResultOK)
                return;

            UpdateAchievementStates();
        }

        private void UpdateAchievementStates()
        {
            Achievement[] libraryAchievements = achievementLibrary.Achievements;
            for (int i = 0; i < libraryAchievements.Length; i++)
            {
                var achievement = libraryAchievements[i];
                var achievementID = achievement.SteamAPIName;
                // Entries without a Steam name are skipped and keep their local flag.
                if (achievementID != null && !achievementID.Equals(string.Empty))
                {
                    bool achievementUnlocked = false;
                    SteamUserStats.GetAchievement(achievementID, out achievementUnlocked);
                    // Computed before the local flag is touched: it is true only when Steam
                    // reports the achievement locked but the local flag says unlocked.
                    bool wasUnlocked = achievementUnlocked == false && achievement.IsUnlocked;
                    if (achievementUnlocked)
                    {
                        achievement.UnlockAchievement();
                    }
                    // Relies on library position i equalling the enum value. If Steam reports
                    // locked but the local flag is unlocked, the unlock is sent again; if Steam
                    // reports unlocked but the local flag is locked, only the local flag is set.
                    if (wasUnlocked)
                    {
                        // after fetching from server, in case that achievement was already unlocked we unlock it here
                        // this could happen when unlocking the achievement was not commited to steam before closing the game
                        // but was saved in savefile
                        UnlockAchievement((AchievementType)i);
                    }
                }
            }
        }

        private void OnAchievementStored(UserAchievementStored_t callback)
        {
        }

        public override void PlatformClearAchievements()
        {
            foreach(var achievement in achievementLibrary.Achievements)
            {
                // Skips entries without a Steam name, then stores once after all the clears.
                if(achievement.SteamAPIName != null && !achievement.SteamAPIName.Equals(string.Empty))
                {
                    SteamUserStats.ClearAchievement(achievement.SteamAPIName);
                }
            }
            SteamUserStats.StoreStats();
        }
    }
}
