/*
 * Holds one platform user's session. InitUser stores the shared services, sets a default user id
 * and builds the chain of save-data loaders. LoginASync runs the platform login; on success it
 * refreshes the id, prepares platform storage for that user and checks downloadable content
 * licences. LoadUserSaveData then runs the loaders in array order and logs out on the first
 * failure. LogOut clears storage and content, ends the platform session, resets achievements and
 * all save data, and re-applies video settings from the reset values.
 */
using System.Collections;
using UnityEngine;

namespace Reptile
{
    public abstract class AUser
    {
        /// <summary>
        /// Four fixed loaders plus the optional achievements cache loader; DetermineLoaderCount
        /// subtracts one when achievements aren't supported.
        /// </summary>
        private const int USER_SAVE_DATA_LOADER_COUNT = 5;

        protected SaveManager saveManager;
        protected IUserId userId;
        
        /// <summary>
        /// LoginASync reads this after LoginUserASync finishes, so the login coroutine has to set
        /// it; LogOut clears it.
        /// </summary>
        internal bool isLoggedIn;

        protected VideoSettingsManager videoSettingsManager;
        
        protected AudioManager audioManager;
        protected AStorage storage;
        protected IGameTextLocalizer localizer;
        protected ADownloadableContent downloadableContent;
        
        private GameInput gameInput;
        private AErrorHandler errorHandler;
        private UIManager uIManager;

        private IUserSaveDataLoader[] userSaveDataLoaders;
        private Achievements achievements;

        public abstract SystemLanguage GetUserLanguage();

        protected abstract IEnumerator LoginUserASync();
        protected abstract void LogoutUser();

        protected abstract IUserId GetDefaultUserID();

        public void InitUser(SaveManager saveManager, AStorage storage, GameInput gameInput, AErrorHandler errorHandler, UIManager uIManager, AudioManager audioManager, IGameTextLocalizer localizer,  Achievements achievements, ADownloadableContent downloadableContent)
        {
            this.saveManager = saveManager;
            this.storage = storage;
            this.gameInput = gameInput;
            this.errorHandler = errorHandler;
            this.uIManager = uIManager;
            this.audioManager = audioManager;
            this.localizer = localizer;
            this.achievements = achievements;
            this.downloadableContent = downloadableContent;

            // Sets an id before any login, so the id-based properties can be read early;
            // HandleLoginSucces asks for the id again after login.
            userId = GetDefaultUserID();
            
            CreateUserSaveDataLoaders();
        }

        public bool IsLoggedIn => isLoggedIn;

        public string UserName => userId.UserName;

        public string UserIdentifier => userId.Identifier.ToString();

        public IUserId UserId => userId;
        public VideoSettingsManager VideoSettingsManager => videoSettingsManager;

        /// <summary>
        /// Waits for the platform login. Only if isLoggedIn is then true does it refresh the user
        /// id, initialize platform save storage and wait for the licence check.
        /// </summary>
        public IEnumerator LoginASync()
        {
            yield return LoginUserASync();

            if (isLoggedIn)
            {
                HandleLoginSucces();
                yield return downloadableContent.CheckDownloadableContentLicenses();
            }
        }

        /// <summary>
        /// Clears the platform save data for the current id first, then downloadable content, the
        /// platform session and finally the in-memory save data.
        /// </summary>
        public void LogOut()
        {
            storage.PlatformClearUserSaveData(userId);
            downloadableContent.ClearDownloadableContent();
            LogoutUser();
            
            ResetUser();
            isLoggedIn = false;
        }

        public virtual void SetUserSettings()
        {
            SetUserAudioSettings();
            SetUserInputSettings();
            SetUserGameSettings();
        }

        /// <summary>
        /// Looks up the current slot's record by the unlockable's Uid; for default unlockables,
        /// IsUnlocked is set to true on the returned record.
        /// </summary>
        public UnlockableSaveData GetUnlockableSaveDataFor(AUnlockable unlockable)
        {
            UnlockableSaveData saveData = saveManager.CurrentSaveSlot.GetUnlockableDataByUid(unlockable.Uid);
            if (unlockable.IsDefault)
            {
                saveData.IsUnlocked = true;
            }

            return saveData;
        }

        /// <summary>
        /// Runs the loaders strictly one after another and resets each one's success flag first.
        /// The first loader that reports failure logs the user out and ends the chain, so later
        /// loaders don't run. For example, with achievements unsupported the steps are settings,
        /// save slots, slot settings and player stats.
        /// </summary>
        public IEnumerator LoadUserSaveData()
        {
            for (int i = 0; i < userSaveDataLoaders.Length; i++)
            {
                userSaveDataLoaders[i].ResetLoader();
                yield return userSaveDataLoaders[i].LoadSaveDataASync();

                if (!userSaveDataLoaders[i].IsSuccess)
                {
                    LogOut();
                    yield break;
                }
            }
        }

        protected virtual void ResetUser()
        {
            if (achievements != null)
            {
                achievements.ResetAchievementLibrary();
            }
            
            ResetUserSaveData();
        }
        
        protected void SetUserVideoSettings()
        {
            if (videoSettingsManager != null)
            {
                videoSettingsManager.InitializeVideoSettings(saveManager.Settings.videoSettings);
            }
        }
        
        protected virtual void SetUserGameSettings()
        {
            localizer.UpdateLocalization(GetUserLanguage());
        }

        /// <summary>
        /// Index order is load order. The achievements cache loader at index 4 exists only when
        /// DetermineLoaderCount returned 5.
        /// </summary>
        private void CreateUserSaveDataLoaders()
        {
            int userSaveDataLoaderCount = DetermineLoaderCount();
            
            userSaveDataLoaders = new IUserSaveDataLoader[userSaveDataLoaderCount];
            
            userSaveDataLoaders[0] = new UserSettingsSaveDataLoader(saveManager, storage, errorHandler, uIManager, this, localizer);
            userSaveDataLoaders[1] = new UserSaveSlotSaveDataLoader(saveManager, storage, errorHandler, uIManager, localizer);
            userSaveDataLoaders[2] = new UserSaveSlotSettingsDataLoader(saveManager, storage, errorHandler, uIManager, localizer);
            userSaveDataLoaders[3] = new UserPlayerStatsLoader(saveManager, storage, errorHandler, uIManager, localizer);

            if (Core.Instance.Platform.HasAchievementsSupport)
            {
                userSaveDataLoaders[4] = new UserAchievementsCacheLoader(saveManager, storage, errorHandler, uIManager, localizer);
            }
        }

        private int DetermineLoaderCount()
        {
            int userSaveDataLoaderCount = USER_SAVE_DATA_LOADER_COUNT;
            if (!Core.Instance.Platform.HasAchievementsSupport)
            {
                userSaveDataLoaderCount--;
            }

            return userSaveDataLoaderCount;
        }
        
        private void HandleLoginSucces()
        {
            userId = GetDefaultUserID();
            InitializeUserData();
        }
        
        /// <summary>
        /// If the platform can't prepare save storage for this user, the user is logged out at
        /// once.
        /// </summary>
        private void InitializeUserData()
        {
            bool isSuccess = storage.PlatformInitUserSaveData(userId);

            if (!isSuccess)
            {
                LogOut();
                return;
            }
        }

        /// <summary>
        /// Resets every save category, then re-applies video settings so the display matches the
        /// reset values.
        /// </summary>
        private void ResetUserSaveData()
        {
            saveManager.ResetSettings();
            saveManager.ResetSaveSlotSettings();
            saveManager.ResetSaveSlots();
            saveManager.ResetPlayerStats();
            saveManager.ResetAchievementsCache();
            
            SetUserVideoSettings();
        }

        private void SetUserAudioSettings()
        {
            audioManager.SetAudioSettings(saveManager.Settings.audioSettings);
        }

        private void SetUserInputSettings()
        {
            gameInput.ApplyInputSettings(saveManager.Settings.inputSettings);
        }
    }
}
