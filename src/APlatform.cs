/*
 * Abstract platform layer that owns storage, user, achievements, error handling and downloadable
 * content, which the concrete platform, such as PlatformSteam, creates. Init wires them in order:
 * achievements get the save manager and library, downloadable content gets its library, and then
 * the user receives both of them along with the rest. That order means achievements and content
 * must be ready before the user is set up. Update checks the storage state, and Dispose releases
 * the subsystems.
 */
using System;
using UnityEngine;
using Rewired.Integration.UnityUI;
using Rewired;
using UnityEngine.Diagnostics;

namespace Reptile
{
    public abstract class APlatform
    {
        protected string platformName = string.Empty;
        protected Guid platformDefaultControllerGuid = Guid.Empty;
        protected Achievements achievements;
        protected AStorage storage;
        protected AUser user;
        protected AErrorHandler errorHandler;
        protected PlatformData platformData;
        protected ADownloadableContent downloadableContent;

        public AStorage Storage { get { return storage; } }
        public AUser User { get { return user; } }
        public Achievements Achievements { get { return achievements; } }
        public AErrorHandler ErrorHandler {
            get 
            {
                // Built on first access when the subclass has not supplied one.
                if(errorHandler == null)
                {
                    errorHandler = new RegularErrorHandler(Core.Instance.errorQueuePrefab, storage);
                }
                return errorHandler;
            }
        }
        public ADownloadableContent DownloadableContent { get { return downloadableContent; } }

        public string PlatformName { get { return platformName; } }
        public Guid PlatformDefaultControllerGuid { get { return platformDefaultControllerGuid; } }
        public ControllerType PlatformDefaultControllerType { get { return platformData.defaultControllerType; } }

        /// <summary>
        /// A subclass that leaves achievements null opts out of them; Init checks this flag and
        /// Dispose uses a null-conditional call.
        /// </summary>
        public bool HasAchievementsSupport { get { return achievements != null; } }

        public virtual void Init(SaveManager saveManager, RewiredStandaloneInputModule rewiredStandAloneInputModule, PlatformData platformData,
            GameInput gameInput, UIManager uiManager, AudioManager audioManager, IGameTextLocalizer localizer, AchievementLibrary achievementLibrary, DownloadableContentLibrary downloadableContentLibrary)
        {
            this.platformData = platformData;
            // The Guid string constructor throws if platformData holds a malformed identifier.
            platformDefaultControllerGuid = new Guid(platformData.defaultControllerGuid);
            if (HasAchievementsSupport)
            {
                achievements.InitAchievements(saveManager, achievementLibrary);
            }

            downloadableContent.Init(downloadableContentLibrary);
            user.InitUser(saveManager, storage, gameInput, errorHandler, uiManager, audioManager, localizer, achievements, downloadableContent);
            SetRewiredEventSystemParameters(rewiredStandAloneInputModule);

        }

        public virtual void Update()
        {
            // Storage that is still alive but no longer allowed to do file operations forces a
            // fatal crash; a disposed storage is exempt from this check.
            if (!storage.IsAllowedToDoFileOperations && !storage.IsDisposed)
            {
                Utils.ForceCrash(ForcedCrashCategory.FatalError);
            }
        }

        /// <summary>
        /// Always returns the Steam implementation.
        /// </summary>
        public static APlatform CreatePlatformInstance()
        {
            return new PlatformSteam();
        }

        public AGameDebug CreateDebugInstanceForPlatform(BaseModule baseModule, SaveManager saveManager, GameInput gameInput, UIManager uIManager)
        {
            return new GameDebugDummy(baseModule, saveManager, gameInput, uIManager);
        }

        public virtual void Dispose()
        {
            // Storage, achievements and the error handler are disposed before their references are
            // dropped; achievements may be null here.
            storage.Dispose();
            achievements?.Dispose();
            errorHandler.Dispose();

            errorHandler = null;
            storage = null;
            user = null;
            achievements = null;
        }

        protected abstract void SetRewiredEventSystemParameters(RewiredStandaloneInputModule rewiredStandaloneInputModule);
        public abstract void HandleExceptionInGame(Exception exception);
        
    }
}
