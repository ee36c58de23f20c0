/*
 * Acts as the single central object that builds every subsystem once the bootstrapper calls
 * StartCore, then drives them each frame through static update events that other objects subscribe
 * to. Update, FixedUpdate and LateUpdate forward to their events only while no pause bit is set,
 * catching exceptions and passing them to the platform handler; debug, platform and always-update
 * work run even while paused. Pausing is a bit set, so several reasons can overlap. On quit or
 * forced pause, save files are flushed synchronously, and a background thread can request a return
 * to the intro, which Update handles on the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using DG.Tweening;
using Steamworks;
using UnityEngine;
using UnityEngine.Audio;

namespace Reptile
{
    /// <summary>
    /// Core object for the game, manages all game subsystems, has some core game logic functions.
    /// </summary>
    public class Core : MonoBehaviour
    {
        public delegate void OnCoreInitializedHandler();
        public delegate void OnUpdateHandler();
        public delegate void OnCoreUpdateHandler();
        public delegate void OnCoreUpdateUnpausedHandler();
        public delegate void OnFixedUpdateHandler();
        public delegate void OnLateUpdateHandler();

        public static event OnCoreInitializedHandler OnCoreInitialized;
        public static event OnUpdateHandler          OnUpdate;
        /// <summary>
        /// Raised every frame, even while paused, before the pausable OnUpdate.
        /// </summary>
        public static event OnUpdateHandler          OnAlwaysUpdate;
        public static event OnFixedUpdateHandler     OnFixedUpdate;
        public static event OnLateUpdateHandler      OnLateUpdate;
        /// <summary>
        /// Raised only on the transition from running to paused, not when another pause reason is
        /// added to an existing pause.
        /// </summary>
        public static event OnCoreUpdateHandler      OnCoreUpdatePaused;
        /// <summary>
        /// Raised only when the last remaining pause reason is cleared.
        /// </summary>
        public static event OnCoreUpdateUnpausedHandler OnCoreUpdateUnPaused;


        /// <summary>
        /// A delegate reacting to the resolution of the game repository being changed by the user (in a windowed state).
        /// </summary>
        /// <param name="newWidth"></param>
        /// <param name="newHeight"></param>
        public delegate void ScreenSizeChangedDelegate(int newWidth, int newHeight);
        /// <summary>
        /// Raised from Update when the screen width or height differs from the values recorded at
        /// the previous check.
        /// </summary>
        public static event ScreenSizeChangedDelegate OnScreenSizeChanged;

        public Assets    Assets      => assets;
        public SaveManager SaveManager => saveManager;
        public AudioManager  AudioManager  => audioManager;
        public UIManager     UIManager     => uiManager;
        public BaseModule    BaseModule    => baseModule;
        public Logger        Logger        => logger;
        public APlatform     Platform      => platform;
        public IGameTextLocalizer Localizer => gameTextLocalizer;
        public IAudioSubSystem AudioSubSystem => audioSubSystem;
        public GameInput     GameInput     => gameInput;
        public bool          IsCoreInitialized  => isCoreInitialized;
        public GameVersion   GameVersion   => gameVersion;
        
        
        /// <summary>
        /// Always returns the frame delta time; the setter accepts an assignment and discards it.
        /// </summary>
        public static float dt
        {
            get => Time.deltaTime;
            set {} // leaving "dt =" here for future me to think about dt being needed to be set to other values for frame advances and slow motions
        }

        [Header("SubSystems")]
        public SceneLibrary      sceneLibrary;
        /// <summary>
        /// StartCore overwrites this with the instance the platform creates, so any value assigned
        /// in the inspector does not survive.
        /// </summary>
        public AGameDebug        gameDebug;
        public SfxLibrary        sfxLibrary;
        public LocalizationData  localizerData;
        public PlatformData      platformData;
        
        public AudioSource musicAudioSource;
        public AudioSource musicBlendingAudioSource;
        public AudioSource gameplaySfxAudioSource;
        public AudioSource uiSfxAudioSource;
        public AudioSource voicesSfxAudioSource;
        public AudioSource[] ambientAudioSources;

        public GameObject errorQueuePrefab;

        public ChapterMusic    chapterMusic;
        public StageAmbience   stageAmbience;

        [Header("Prefabs")]
        [SerializeField] private GameObject uiRootPrefab;
        [SerializeField] private GameObject baseModulePrefab;
        [SerializeField] private GameObject rewiredInputManagerPrefab;
        
        [Header("Libraries")]
        [SerializeField] private MusicLibrary    musicLibrary;

        [Header("Mixer")]
        [SerializeField] private AudioMixer masterAudioMixer;

        [Header("Datasheets")]
        [SerializeField] private GameParameters       gameParameters;
        [SerializeField] private InputControllerGuidData inputControllerGuidData;
        [SerializeField] private AchievementLibrary   achievementLibrary;
        [SerializeField] private DownloadableContentLibrary downloadableContentLibrary;
        
        private APlatform platform;
        private SaveManager saveManager;
        private AudioManager  audioManager;
        private SceneLoader   sceneLoader;
        private Assets assets;
        private UIManager     uiManager;
        private BaseModule    baseModule;
        private Logger        logger;
        private IGameTextLocalizer gameTextLocalizer;
        private IAudioSubSystem audioSubSystem;  //Used when needing direct access to the audio system
        private GameInput gameInput;
        /// <summary>
        /// These subsystems are told to stop their work before the final save on quit; the list is
        /// built after the subsystems exist and cleared on teardown.
        /// </summary>
        private List<IInterruptable> interuptables;

        /// <summary>
        /// Set in Awake by the first Core or found lazily through Instance, and cleared in
        /// OnDestroy by that same object.
        /// </summary>
        private static Core instance;

        /// <summary>
        /// These are the states of a cross-thread handshake: NONE is idle, PREPARING means one side
        /// has claimed the slot, and REQUESTED means a message is ready for the main thread.
        /// </summary>
        private enum ReturnIntroStates
        {
            NONE,
            REQUESTED,
            PREPARING
        }

        private GameVersion gameVersion;

        /// <summary>
        /// This is a 60 fps step of about 0.0167 seconds, passed as the second argument of the
        /// tween library's manual update.
        /// </summary>
        public const float DEFAULT_DT = 1f / 60f;
        private const float TARGET_FRAME_RATE = 60f;
        /// <summary>
        /// Assigning -1 to the target frame rate tells Unity to use the platform's default instead
        /// of a fixed cap.
        /// </summary>
        private const int TARGET_FRAME_RATE_UNLIMITED = -1;
        /// <summary>
        /// This is the upper bound, in seconds, on how long the save wait keeps pumping before
        /// giving up.
        /// </summary>
        private const float MAX_TIME_FOR_SAVING = 15f;

        /// <summary>
        /// Holds a bit field of PauseType flags, and a value equal to PauseType.None means running.
        /// Pausing for two reasons sets both bits, and the core resumes only when both are cleared.
        /// </summary>
        private int corePaused;
        private bool isCoreInitialized = false;
        /// <summary>
        /// Stored as an int rather than the enum so that Interlocked can exchange it atomically.
        /// </summary>
        private int  returnToIntroState = (int) ReturnIntroStates.NONE;
        /// <summary>
        /// Only the thread that won the NONE to PREPARING exchange writes this, and the main thread
        /// reads it only after the state becomes REQUESTED.
        /// </summary>
        private string returnIntroErrorMessage;
        
        public static Core Instance
        {
            get 
            {
                // Falls back to a scene search when the field is unset, such as before Awake has
                // run or after OnDestroy; the result is still null if no Core is loaded.
                if (instance == null) instance = FindObjectOfType<Core>();
                return instance;
            }
        }

        public bool IsCorePaused => corePaused != (int) PauseType.None;

        public void Awake()
        {
            // The logger is created here, before StartCore, so it exists while the bootstrap is
            // still loading scenes.
            logger = new Logger(2000);
            
            if (instance == null || instance == this)
            {
                instance = this;
            }
            else
			{
                //If a single Core already exists, its the master!
                Destroy(gameObject);
			}
        }

        /// <summary>Starts the Core logic and its subsystems.</summary>
        public void StartCore(Assets assets, GameVersion gameVersion)
        {
            // The steps run in this order on purpose: the subsystems must exist before the
            // interruptable list takes references from them. isCoreInitialized becomes true only
            // after everything is built, so OnApplicationPause and the initialized event never see
            // a half-built core.
            this.assets = assets;
            this.gameVersion = gameVersion;
            
            PrintCoreStartUp();
            SetApplicationParameters();
            CreateSubSystems();
            CreateInteruptableList();
            
            // Store back up the current screen size, so that we can check if the size has changed
            currentScreenWidth  = Screen.width;
            currentScreenHeight = Screen.height;
            
            isCoreInitialized = true;
            if(OnCoreInitialized != null)
                OnCoreInitialized.Invoke();
        }

        public void StartGame()
        {
            baseModule.StartGame();
        }
        
        public void StartGameToStage(Stage stage)
        {
            baseModule.StartGameToStage(stage);
        }

        private void PrintCoreStartUp()
        {
            // Stack traces for plain log messages are switched off while the startup lines are
            // printed, and the previous setting is restored afterward.
            var logTypeKey = Application.GetStackTraceLogType(LogType.Log);
            Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);

            Debug.Log("Core.Awake(): Version: " + gameVersion);
            Debug.Log("Core.Awake(): Initial quality setting: " + QualitySettings.names[QualitySettings.GetQualityLevel()]);
            Debug.Log("Core.Awake(): Initial resolution: " + Screen.currentResolution);
            Debug.Log("Core.Awake(): Initial language: " + Application.systemLanguage);
            Debug.Log("Core.Awake(): Platform data loaded: " + platformData.name);

            Application.SetStackTraceLogType(LogType.Log, logTypeKey);
        }

        private void SetApplicationParameters()
        {
            Application.targetFrameRate = TARGET_FRAME_RATE_UNLIMITED;
        }

        /// <summary>Initializes and gets references to subsystems.</summary>
        /// <remarks>Be aware that many of these references are necessary for classes within the same subsystem to
        /// interact with each other. If that is the case, be careful to provide said reference either through the constructor,
        /// or some other method explicitly, do not get the subsystem reference directly, as if we get one class in the subsystem
        /// that might be a problem because right now we can't rely on these objects being initialized in the right order.
        /// So to avoid initialization order issues, don't use the shared Core reference there.</remarks>
        private void CreateSubSystems()
        {
            // Construction follows dependencies: the platform comes first because its storage and
            // error handler go into the save manager, the save manager goes into input, and these
            // feed audio, the localizer and debug. The Init calls come last so that each receives
            // objects that already exist.
            platform = APlatform.CreatePlatformInstance();
            
            // The UI root and the base module are instantiated as children of this object, so they
            // are destroyed along with it.
            uiManager  = Instantiate(uiRootPrefab, transform).GetComponent<UIManager>();
            baseModule = Instantiate(baseModulePrefab, transform).GetComponent<BaseModule>();
            
            saveManager = new SaveManager(platform.Storage, uiManager, platform.ErrorHandler, achievementLibrary);
            
            gameInput = new GameInput(rewiredInputManagerPrefab, saveManager, inputControllerGuidData, platform);
            
            audioSubSystem = new AudioSubSystem(ref masterAudioMixer, assets); //Store reference for finer control
            audioManager = new AudioManager(sfxLibrary, musicLibrary, saveManager.Settings.audioSettings, musicAudioSource, musicBlendingAudioSource, gameplaySfxAudioSource, uiSfxAudioSource, voicesSfxAudioSource, stageAmbience, ambientAudioSources, audioSubSystem);
            
            sceneLoader      = gameObject.AddComponent<SceneLoader>();
            gameTextLocalizer = new TextMeshProGameTextLocalizer(Application.systemLanguage, SystemLanguage.English, localizerData, platformData.languageData, platformData.buttonSpriteData, gameInput);
            // The platform decides which debug implementation to use, and that choice replaces the
            // serialized gameDebug field.
            gameDebug        = platform.CreateDebugInstanceForPlatform(baseModule, saveManager, gameInput, uiManager);

            platform.Init(saveManager, uiManager.uiEventSystemPrefab.GetComponentInChildren<Rewired.Integration.UnityUI.RewiredStandaloneInputModule>(), platformData, gameInput, uiManager, audioManager, gameTextLocalizer, achievementLibrary, downloadableContentLibrary);
            baseModule.Init(assets, sceneLoader, saveManager, uiManager, sceneLibrary, gameParameters, platform.User, gameInput, gameDebug, audioManager, platform.DownloadableContent);
            uiManager.Init(baseModule, gameTextLocalizer, platformData.buttonSpriteData, saveManager, gameInput);
            
            InitializeDoTween();
        }

        private void InitializeDoTween()
        {
            // Tweens that use manual updates are advanced from OnUpdate, so they stop moving
            // whenever the core is paused.
            OnUpdate += () => DOTween.ManualUpdate(dt, DEFAULT_DT);
        }

        private void CreateInteruptableList()
        {
            // The list order is the order InterruptWork is called on quit: storage first, then the
            // error handler, then the save manager.
            interuptables = new List<IInterruptable>();
            interuptables.Add(platform.Storage);
            interuptables.Add(platform.ErrorHandler);
            interuptables.Add(saveManager);
        }

        // Kind of hacky. We might want to come up with a better way to permit access between subsystem in the future
        private void Start()
        {
            audioManager.SetAudioSettings(saveManager.Settings.audioSettings);
        }
        
        /// <summary>
        /// Each frame runs in this order: the screen size check, debug input, the platform, the
        /// always-update event and then the pausable update. The intro request is checked last,
        /// after the frame's updates.
        /// </summary>
        public void Update()
        {
            DetectScreenSizeChange();
            
            gameDebug.Update();
            
            platform.Update();
            
            OnAlwaysUpdate?.Invoke();
            
            if (corePaused == (int) PauseType.None)
            {
                UpdateWithExceptionHandling();
            }

            // Exchanging REQUESTED for PREPARING claims the request so it is handled exactly once,
            // and resetting the state to NONE afterward allows a new request. A thread that calls
            // in during that window sees PREPARING, and its message is dropped.
            if(Interlocked.CompareExchange(ref returnToIntroState, (int)ReturnIntroStates.PREPARING, (int)ReturnIntroStates.REQUESTED) == (int)ReturnIntroStates.REQUESTED)
            {
                baseModule.ShowErrorAndReturnToIntro(returnIntroErrorMessage);
                Interlocked.Exchange(ref returnToIntroState, (int)ReturnIntroStates.NONE);
            }
        }

        private void UpdateWithExceptionHandling()
        {
            // An exception in any subscriber stops the rest of that frame's invocation list.
            // Because it goes to the platform handler instead of being rethrown, the loop carries
            // on next frame.
            try
            {
                SendUpdateEvent();
            }
            catch (Exception exception)
            {
                HandleExceptionInGame(exception);
            }
        }

        public void HandleExceptionInGame(Exception exception)
        {
            platform.HandleExceptionInGame(exception);
        }

        private void SendUpdateEvent()
        {
            if (OnUpdate != null)
            {
                OnUpdate.Invoke();
            }
        }

        public void FixedUpdate()
        {
            // The fixed step is skipped entirely while any pause bit is set.
            if (corePaused != (int) PauseType.None) return;
            
            FixedUpdateWithExceptionHandling();
        }

        private void FixedUpdateWithExceptionHandling()
        {
            try
            {
                SendFixedUpdateEvent();
            }
            catch (Exception exception)
            {
                HandleExceptionInGame(exception);
            }
        }

        private void SendFixedUpdateEvent()
        {
            if (OnFixedUpdate != null)
            {
                OnFixedUpdate.Invoke();
            }
        }

        public void LateUpdate()
        {
            if (corePaused != (int) PauseType.None) return;
            
            LateUpdateWithExceptionHandling();
        }

        private void LateUpdateWithExceptionHandling()
        {
            try
            {
                SendLateUpdateEvent();
                
                // Ambience updates only after the audio manager reports itself initialized. It
                // sits inside the same try, so its exceptions also reach the platform handler.
                if (audioManager != null && audioManager.initialized)
                {
                    audioManager.AmbienceUpdate();
                }
            }
            catch (Exception exception)
            {
                HandleExceptionInGame(exception);
            }
        }

        private void SendLateUpdateEvent()
        {
            if (OnLateUpdate != null)
            {
                OnLateUpdate.Invoke();
            }
        }

        private void OnDestroy()
        {
            // Only the registered instance clears the static field, so destroying a duplicate Core
            // leaves the first one in place.
            if (GetInstanceID() != instance.GetInstanceID()) return;

            instance = null;
        }

        private void OnApplicationPause(bool pause)
        {
            // Ignored until StartCore has finished, because the save and pause path depends on the
            // subsystems.
            if (!isCoreInitialized) return;
            
            if (pause)
            {
                HandleForcedGamePause();
            }
            else
            {
                HandleForcedGameUnpause();
            }
        }

        private void OnApplicationFocus(bool focus)
        {
            if (baseModule == null) return;
            
            if (focus)
            {
                // Mouse state is restored only when focus returns; losing focus does nothing here.
                baseModule.RestoreMouseInputState();
            }
        }
        
        public void HandleForcedGamePause()
        {
            // Saves are flushed synchronously before the Forced bit is set, so the data is written
            // before the application is suspended.
            WriteToSaveFiles();
            PauseCore(PauseType.Forced);
        }

        public void HandleForcedGameUnpause()
        {
            UnPauseCore(PauseType.Forced);
        }

        private void OnApplicationQuit()
        {
            if (instance == null || !isCoreInitialized) return;
            
            HandleApplicationQuit();
        }

        public void HandleApplicationQuit()
        {
            // Subsystems are interrupted before the final save. An exception from either step is
            // logged, and the teardown in finally runs regardless.
            try
            {
                InteruptWorkOnSubSystems();
                WriteToSaveFiles();
            }
            catch (Exception e)
            {
                Debug.Log("Core.HandleApplicationQuit(): Found exception while quitting game: ");
                Debug.LogException(e);
            }
            finally
            {
                DestroySubSystems();
            }
        }

        private void InteruptWorkOnSubSystems()
        {
            if (interuptables == null) return;
            
            foreach (var interuptable in interuptables)
            {
                interuptable.InterruptWork();
            }
        }

        public void WriteToSaveFiles()
        {
            // Does nothing without a logged-in user and permission for file operations. After
            // queuing every save, it blocks the calling thread, pumping Steam callbacks and
            // platform updates, until storage and the save manager all report idle. It throws once
            // 15 seconds pass or file permission is lost, and even that check runs only after one
            // more pump.
            if (platform == null || !platform.User.IsLoggedIn || !platform.Storage.IsAllowedToDoFileOperations) return;
            
            Debug.Log("Flushing save files...");
            SaveAllPlayerFiles();
            
            DateTime endTime = DateTime.Now + TimeSpan.FromSeconds(MAX_TIME_FOR_SAVING);
            DateTime now = DateTime.Now;
            while (platform.Storage.IsAnyTransactionPending || platform.Storage.IsSaving || saveManager.IsSaving)
            {
                bool failedToSaveGame = false;
                if (DateTime.Now > endTime)
                {
                    failedToSaveGame = true;
                }
                
                SteamAPI.RunCallbacks();
                platform.Update();
                
                if (failedToSaveGame || !platform.Storage.IsAllowedToDoFileOperations)
                {
                    throw new Exception("Could not finish saving to safe file, the thread was aborted prematurely!");
                }
            }
        }

        internal void ReturnToIntroFromThread(string errorMessage)
        {
            // Only the first caller while the state is idle gets through: it claims the slot with
            // PREPARING, stores the message and then publishes REQUESTED, so the main thread never
            // reads a half-written message. Any later calls made before the main thread handles
            // the request are ignored.
            if(Interlocked.CompareExchange(ref returnToIntroState, (int) ReturnIntroStates.PREPARING, (int) ReturnIntroStates.NONE) == (int) ReturnIntroStates.NONE)
            {
                returnIntroErrorMessage = errorMessage;
                Interlocked.Exchange(ref returnToIntroState, (int)ReturnIntroStates.REQUESTED);
            }
        }

        internal IEnumerator WaitForSavingToBeDone()
        {
            // Waits the same way WriteToSaveFiles does, but yields a frame between pumps. On
            // timeout or lost permission it simply ends instead of throwing.
            if (platform != null && platform.User.IsLoggedIn && platform.Storage.IsAllowedToDoFileOperations)
            {
                DateTime endTime = DateTime.Now + TimeSpan.FromSeconds(MAX_TIME_FOR_SAVING);
                DateTime now = DateTime.Now;
                while (platform.Storage.IsAnyTransactionPending || platform.Storage.IsSaving || saveManager.IsSaving)
                {
                    bool failedToSaveGame = false;
                    if (DateTime.Now > endTime)
                    {
                        failedToSaveGame = true;
                    }
                    
                    SteamAPI.RunCallbacks();
                    platform.Update();
                    
                    if (failedToSaveGame || !platform.Storage.IsAllowedToDoFileOperations)
                    {
                        // timeout
                        yield break;
                    }
                    
                    yield return null;
                }
            }
        }

        private void SaveAllPlayerFiles()
        {
            // The current slot and its backup are written only when a slot is selected. Settings,
            // slot settings, stats and the achievement cache are written every time.
            if (saveManager.HasCurrentSaveSlot)
            {
                saveManager.SaveCurrentSaveSlotImmediate();
                saveManager.SaveCurrentSaveSlotBackup();
            }
            saveManager.SaveSettings();
            saveManager.SaveSaveSlotsSettings();
            saveManager.SavePlayerStats();
            saveManager.SaveAchievementsCache();
        }

        /// <summary>Cleanups everything from subsystems here.</summary>
        private void DestroySubSystems()
        {
            // Returns immediately if the core never started or has already been torn down, and the
            // flag is reset at the end. The UI manager, scene loader and base module are only
            // dropped here, not disposed.
            if (!isCoreInitialized) return;
            
            platform.Dispose();
            platform = null;
            
            gameDebug.Dispose();
            gameDebug = null;
            
            logger.Dispose();
            logger = null;
            
            assets = null;

            uiManager = null;
            sceneLoader     = null;
            baseModule      = null;
            gameInput.Dispose();
            gameInput = null;

            saveManager.Dispose();
            saveManager = null;

            sceneLibrary = null;

            audioManager.Dispose();
            audioManager = null;
            audioSubSystem.Dispose();
            audioSubSystem = null;

            DestroyInteruptableList();

            isCoreInitialized = false;
        }

        private void DestroyInteruptableList()
        {
            interuptables.Clear();
            interuptables = null;
        }
        
        /// <summary>
        /// Pause the core system, same as pausing the full game.
        /// Using PauseType you can enable a pause for a specific reason, this system is used to track if one occasion would resume the game while another is still active.
        /// </summary>
        public void PauseCore(PauseType pauseType)
        {
            // When already paused, the new reason's bit is ORed in and no event fires. For
            // example, pausing for one reason and then another sets both bits, but only the first
            // call raises OnCoreUpdatePaused.
            if (corePaused != (int) PauseType.None)
            {
                corePaused |= (int) pauseType;
                return;
            }

            corePaused = (int) pauseType;

            if (OnCoreUpdatePaused != null)
            {
                OnCoreUpdatePaused.Invoke();
            }
        }

        public void UnPauseCore(PauseType pauseType)
        {
            if (corePaused == 0) return; //Early out when not paused at all
            // Only the given bit is cleared, and the resumed event fires only when no bits remain.
            // With two reasons set, unpausing one still leaves the core paused.
            corePaused &= ~(int)pauseType;

            if (corePaused != (int) PauseType.None) return;
            
            if (OnCoreUpdateUnPaused != null)
            {
                OnCoreUpdateUnPaused.Invoke();
            }
        }

        public void TogglePauseCore(PauseType pauseType)
        {
            // This checks whether the core is paused for any reason, not the given bit. When
            // paused, it clears pauseType, and the core stays paused if other bits remain.
            if (corePaused != (int) PauseType.None)
            {
                UnPauseCore(pauseType);
            }
            else
            {
                PauseCore(pauseType);
            }
        }

        public void CleanupUpdateEvents()
        {
            // Removes subscribers whose MonoBehaviour target has been destroyed, so the update
            // events stop calling into dead objects.
            CleanupUpdateEvent();
            CleanupFixedUpdateEvent();
            CleanupLateUpdateEvent();
        }

        private void CleanupUpdateEvent()
        {
            if (OnUpdate == null) return;

            OnUpdate = (OnUpdateHandler) RemoveEmptyMonoBehavioursFromEvent(OnUpdate);
        }

        private void CleanupFixedUpdateEvent()
        {
            if (OnFixedUpdate == null) return;

            OnFixedUpdate = (OnFixedUpdateHandler) RemoveEmptyMonoBehavioursFromEvent(OnFixedUpdate);
        }

        private void CleanupLateUpdateEvent()
        {
            if (OnLateUpdate == null) return;

            OnLateUpdate = (OnLateUpdateHandler) RemoveEmptyMonoBehavioursFromEvent(OnLateUpdate);
        }
        
        private MulticastDelegate RemoveEmptyMonoBehavioursFromEvent(MulticastDelegate eventAsDelegate)
        {
            var invocationList = eventAsDelegate.GetInvocationList();
            for (int i = 0; i < invocationList.Length; i++)
            {
                // Static methods and targets that are not MonoBehaviours are left in the list
                // untouched.
                if (!(invocationList[i].Target is MonoBehaviour)) continue;
                
                var target = invocationList[i].Target as MonoBehaviour; //Make sure its not gone already
                // Unity's overloaded == reports destroyed objects as null even though the managed
                // reference is still alive, which is how this check finds them.
                if (target == null ) eventAsDelegate = (MulticastDelegate) Delegate.Remove(eventAsDelegate, invocationList[i]);
            }

            return eventAsDelegate;
        }

        #region Handle Horizontal Screen Changes
        private int currentScreenWidth;
        private int currentScreenHeight;
		
        /// <summary>
        /// Compares the screen against the last recorded size once per frame, starting from the
        /// baseline taken in StartCore.
        /// </summary>
        private void DetectScreenSizeChange()
        {
            //Check if current set values are the same as the just detected values
            if (currentScreenWidth == Screen.width && currentScreenHeight == Screen.height) return;
					
            //If any event listeners are subscribed, send event out
            if (OnScreenSizeChanged != null)
            {
                OnScreenSizeChanged(Screen.width, Screen.height);
            }

            //Update detected screen sizes
            currentScreenWidth  = Screen.width;
            currentScreenHeight = Screen.height;
        }
        #endregion
    }
}
