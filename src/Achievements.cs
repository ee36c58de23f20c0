/*
 * Platform-independent achievement logic over an AchievementLibrary, with abstract Platform hooks
 * for the backend. InitAchievements clears the local unlock flags and waits for BaseModule to
 * exist before subscribing to user login. A successful login runs AchievementsInit, which builds
 * the stat trackers and calls PlatformInit. Unlocking sets the library flag first and then
 * notifies the backend, while retrieval serializes requests through asyncState.
 * HasUnlockedAchievement, UnlockAchievement and RetrieveAchievement reject NONE, NULL and MAX
 * before any index lookup.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Reptile
{
    public abstract class Achievements
    {
        public delegate void RefreshAchievementsCacheThroughServer(bool isUptodate);
        public delegate void RetrieveAchievementCallback(AchievementType type, bool achievementUnlocked);

        public const int Version = 0;

        // Tracks wether a achievement should be unlocked
        AchievementsTracking tracking;
        // Achievements save data
        protected AchievementLibrary achievementLibrary;

        // State indicating wether the platform has an open task like file operations, restoring etc.
        protected AsyncState asyncState;
        protected bool isLocal = false;
        public bool IsLocal { get { return isLocal; } }

        protected SaveManager saveManager;

        // init achievements
        public void InitAchievements(SaveManager saveManager, AchievementLibrary achievementLibrary)
        {
            this.saveManager = saveManager;
            this.achievementLibrary = achievementLibrary;
            // Every achievement starts locked until the backend or gameplay unlocks it.
            ResetAchievementLibrary();

            // Subscription is deferred to a coroutine because BaseModule may not exist yet when
            // this runs.
            Core.Instance.StartCoroutine(WaitForUserLogin());
        }

        public void ResetAchievementLibrary()
        {
            achievementLibrary.ResetAchievements();
        }

        public bool HasUnlockedAchievement(AchievementType type)
        {
            // These enum values name no library entry, so they report locked without touching the
            // array.
            if (type == AchievementType.NONE || type == AchievementType.NULL || type == AchievementType.MAX)
            {
                return false;
            }

            int index = (int)type;
            return achievementLibrary.HasUnlockedAchievement(index);
        }

        public bool HasUnlockedAchievement(Achievement achievement)
        {
            // Because this maps through the library, an achievement object outside the list
            // reports locked.
            AchievementType achievementType = achievementLibrary.FindAchievementType(achievement);
            if (achievementType == AchievementType.NULL)
            {
                return false;
            }
            return HasUnlockedAchievement(achievementType);
        }

        private IEnumerator WaitForUserLogin()
        {
            // Polls once per frame until Core has a BaseModule, then subscribes once.
            while (Core.Instance.BaseModule == null)
            {
                yield return null;
            }
            Core.Instance.BaseModule.OnUserLoginFinished += BaseModule_OnUserLoginFinished;
        }

        public virtual void Dispose()
        {
            Core.Instance.BaseModule.OnUserLoginFinished -= BaseModule_OnUserLoginFinished;
        }

        private void BaseModule_OnUserLoginFinished(bool success, AUser user)
        {
            // A failed login leaves the trackers and the backend uninitialized.
            if (!success)
                return;
            AchievementsInit(user);
        }

        // this init method has to be called by every achievement-enabled platform when its ready to go
        public void AchievementsInit(AUser user)
        {
            // reloaded local achievement stats
            tracking = new AchievementsTracking(saveManager.PlayerStats);
            // The trackers created above subscribe to PlayerStats events in their constructors, so
            // each successful login builds a fresh set. Clearing asyncState keeps
            // RetrieveAchievement from waiting on an earlier task.
            asyncState = AsyncState.None;
            PlatformInit(user);
        }

        // unlocks/grants an achievement
        public void UnlockAchievement(AchievementType achievementType)
        {
            if (achievementType == AchievementType.NONE || achievementType == AchievementType.NULL || achievementType == AchievementType.MAX)
            {
                return;
            }
            //Find achievement id by index in the achievement library for the corresponging platform
            int achievementIndex = (int)achievementType;
            // The local flag is set before the backend call, so HasUnlockedAchievement reports
            // true even before the platform has stored the unlock.
            achievementLibrary.GetAchievement(achievementIndex).UnlockAchievement();
            PlatformUnlockAchievement(achievementType);
        }
        public void UnlockAchievement(Achievement achievement)
        {
            AchievementType achievementType = achievementLibrary.FindAchievementType(achievement);
            if (achievementType == AchievementType.NULL)
            {
                return;
            }
            // FindAchievementType has just confirmed this object is in the library, so the flag is
            // set on it directly.
            achievement.UnlockAchievement();
            PlatformUnlockAchievement(achievementType);
        }

        public IEnumerator RetrieveAchievement(AchievementType type, RetrieveAchievementCallback retrieveCallback)
        {
            if (type == AchievementType.NONE || type == AchievementType.NULL || type == AchievementType.MAX)
            {
                yield break;
            }

            // Waits for any earlier request to finish, so only one backend retrieval runs at a
            // time.
            while (asyncState == AsyncState.RunningTask)
            {
                yield return null;
            }
            asyncState = AsyncState.RunningTask;

            PlatformRetrieveAchievement(type, retrieveCallback); // request achievement state from platform backend

            // The backend must move asyncState off RunningTask, as AchievementsSteam does after
            // invoking the callback; the coroutine ends once it does.
            while (asyncState == AsyncState.RunningTask)
            {
                yield return null;
            }
        }

        public AchievementType GetAchievementType(Achievement achievement)
        {
            return achievementLibrary.FindAchievementType(achievement);
        }

        public void ClearAchievements()
        {
            // resets local and remote achievements to the unlocked = false state
            achievementLibrary.ResetAchievements();
            // Local flags are cleared before the backend is told to clear its copy.
            PlatformClearAchievements();
        }

        public StageAchievements GetStageAchievements(Stage stage)
        {
            return achievementLibrary.GetStageAchievements(stage);
        }
        public Stage[] GetStagesWithGraffitiAchievement()
        {
            return achievementLibrary.GetStagesContainingGraffitiAchievements();
        }

        // -------------------------------------------------------------------------
        // platform specific api calls

        public abstract void PlatformInit(AUser user);
        public abstract void PlatformUnlockAchievement(AchievementType type);
        public abstract void PlatformRetrieveAchievement(AchievementType type, RetrieveAchievementCallback retrieveCallback);
        public abstract void PlatformRefreshAchievementsCacheThroughServer(RefreshAchievementsCacheThroughServer refreshCallback);
        public abstract void PlatformClearAchievements();
    }
}
