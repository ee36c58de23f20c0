/*
 * Drives a stage's lifetime. SetupStage builds character visuals, the story manager, the world and
 * wanted managers and the map in a fixed order, applies saved stage progress, restores input and
 * audio, then raises OnStageInitialized and hooks a camera post-render callback.
 * ExtendLoadingScreen, run as a coroutine, holds the loading screen until the player's sequence
 * starts or time runs out, then starts music and raises OnStagePostInitialization. Exiting records
 * the music position in baseModule so StartMusicForStage can resume the same track on the next
 * stage, then saves and switches stage. Dispose undoes setup and removes the static event
 * handlers.
 */
using Reptile.Phone;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
    public class StageManager
    {
        // ================================================================================================================

        public delegate void OnStageInitializedDelegate();
        /// <summary>
        /// Raised at the end of SetupStage, once world, story, map, input and audio are ready.
        /// </summary>
        public static event OnStageInitializedDelegate OnStageInitialized;
        /// <summary>
        /// Raised by DoStagePostInitialization, which runs only at the end of an
        /// ExtendLoadingScreen with a nonzero duration.
        /// </summary>
        public static event OnStageInitializedDelegate OnStagePostInitialization;

        public PlayableDirector introSequence;

        // ================================================================================================================
        private const int NO_GRAFFITISPOT_FOUND_INDEX = -1;
        private readonly int[] MENU_CONTROLLER_MAPS = { 1 };

        private SaveManager saveManager;
        private BaseModule baseModule;
        private WorldHandler worldHandler;
        private WantedManager wantedManager;
        private Assets assets;
        internal StoryManager storyManager;
        private GameInput gameInput;
        private ChapterMusic chapterMusic;
        private Achievements achievements;
        private CharacterConstructor characterConstructor;

        /// <summary>
        /// Progress for the stage being set up, cached by LoadStageProgress and handed to each
        /// progressable in ApplyLoadedStageProgress.
        /// </summary>
        private StageProgress currentStageProgress;
        private IMusicLibraryPlayer musicLibraryPlayer;
        private IMusicPlayer musicPlayer;
        private GamePrefabLoader gamePrefabLoader;
        private ADownloadableContent downloadableContent;

        /// <summary>
        /// True only while ExtendLoadingScreen runs, since it stores its duration here and resets
        /// it to zero when it ends; IsPauseMenuAllowed refuses the menu during that time.
        /// </summary>
        public bool IsExtendingLoadingScreen => maximalExtendLoadingScreenSeconds > 0.0f;
        public bool IsPlayerInSequence => worldHandler.GetCurrentPlayer().sequenceState == SequenceState.IN_SEQUENCE;

        /// <summary>
        /// Fraction of the extension elapsed, from 0 to 1, read by
        /// GetExtendedLoadingScreenProgress; it keeps its last value after the extension ends.
        /// </summary>
        private float currentExtendLoadingScreenProgress;
        private float maximalExtendLoadingScreenSeconds;

        public StageManager(SaveManager saveManager, BaseModule baseModule, Assets assets, GameInput gameInput,
            ChapterMusic chapterMusic, Achievements achievements, ADownloadableContent downloadableContent)
        {
            this.saveManager = saveManager;
            this.baseModule = baseModule;
            this.assets = assets;
            this.gameInput = gameInput;
            this.chapterMusic = chapterMusic;
            this.achievements = achievements;
            this.downloadableContent = downloadableContent;

            musicLibraryPlayer = Core.Instance.AudioManager.MusicLibraryPlayer;
            musicPlayer = Core.Instance.AudioManager.MusicPlayer;

            // The event is static and keeps a reference to this instance until Dispose
            // unsubscribes.
            Player.OnExitTriggerHit += OnExitTriggerHit;
        }

        /// <summary>
        /// Expects SetupStage to have run, since gamePrefabLoader and worldHandler are assigned
        /// there.
        /// </summary>
        public void Dispose()
        {
            if (characterConstructor != null)
            {
                characterConstructor.Dispose();
            }

            musicPlayer.ForcePaused();
            musicPlayer.Clear();

            if (Mapcontroller.Instance != null)
            {
                Mapcontroller.Instance.DisposeMap();
            }

            gamePrefabLoader.Dispose();
            worldHandler.StopUpdatingWorld();

            saveManager = null;
            baseModule = null;
            worldHandler = null;
            characterConstructor = null;
            musicLibraryPlayer = null;
            musicPlayer = null;
            storyManager = null;

            Player.OnExitTriggerHit -= OnExitTriggerHit;
            Camera.onPostRender -= OnPostRender;
        }

        public IEnumerator ExtendLoadingScreen(float maximalExtendLoadingScreenSeconds)
        {
            // A zero duration ends at once and skips DoStagePostInitialization, so neither the
            // music start nor OnStagePostInitialization happens here in that case.
            if (maximalExtendLoadingScreenSeconds == 0.0f)
            {
                yield break;
            }

            this.maximalExtendLoadingScreenSeconds = maximalExtendLoadingScreenSeconds;

            // Uses realtimeSinceStartup so changes to the time scale don't stretch the wait.
            float startTime = Time.realtimeSinceStartup;
            float currentTime = startTime;
            float endTime = startTime + maximalExtendLoadingScreenSeconds;
            Player player = worldHandler.GetCurrentPlayer();
            // Time only advances in the NONE state: in BEGINNING progress is pinned to 1 and the
            // loop keeps waiting without moving currentTime, and IN_SEQUENCE breaks out early.
            // Example: with 4 seconds and NONE throughout, after 1 second progress is 0.25 and the
            // loop ends once 4 seconds have passed.
            while (currentTime < endTime)
            {
                if (player.sequenceState == SequenceState.NONE)
                {
                    currentTime = Time.realtimeSinceStartup;
                    currentExtendLoadingScreenProgress = (currentTime - startTime) / maximalExtendLoadingScreenSeconds;
                }
                else if (player.sequenceState == SequenceState.BEGINNING)
                {
                    currentExtendLoadingScreenProgress = 1.0f;
                }
                else if (player.sequenceState == SequenceState.IN_SEQUENCE)
                {
                    break;
                }

                yield return null;
            }

            // Music and the post-initialization event wait until the extension is over; the
            // duration is then cleared so IsExtendingLoadingScreen turns false.
            DoStagePostInitialization();
            this.maximalExtendLoadingScreenSeconds = 0.0f;
        }

        public float GetExtendedLoadingScreenProgress()
        {
            return currentExtendLoadingScreenProgress;
        }

        /// <summary>
        /// Handler for the static exit event; the transition decides what happens and is given this
        /// manager to call back into.
        /// </summary>
        public void OnExitTriggerHit(Player player, StageTransition exit)
        {
            exit.PlayerHitTrigger(player, this);
        }

        /// <summary>
        /// Order matters: the loaders and characterConstructor come first because SetupWorldHandler
        /// passes the constructor to the world; stage progress is loaded before the world is built
        /// and applied only after scene objects are registered; storyManager.Init and the map use
        /// the registered objects and the spawned player, so they follow SetupWorldHandler.
        /// </summary>
        public void SetupStage(Stage prevStage, Stage newStage, DownloadableContentItem characterDownloadableContent)
        {
            var characterLoader = assets.GetAssetsLoader<CharacterLoader>();
            var modelLoader = assets.GetAssetsLoader<MoveStyleLoader>();
            gamePrefabLoader = assets.GetAssetsLoader<GamePrefabLoader>();
            characterConstructor = new CharacterConstructor(characterLoader, modelLoader);

            characterConstructor.ConstructAllCharacterVisuals();

            storyManager = new StoryManager();

            LoadStageProgress(newStage);

            SetupWorldHandler(gamePrefabLoader.WorldHandlerPrefab, gamePrefabLoader.WantedManagerPrefab, newStage,
                prevStage, characterDownloadableContent);

            ApplyLoadedStageProgress();

            storyManager.Init(newStage);
            InitializeMapController(gamePrefabLoader.MapControllerPrefab, newStage);

            // Input is restored after the player exists, since the chosen maps depend on the
            // current player's graffiti game state.
            RestoreCurrentPlayerInput();
            Core.Instance.AudioManager.SetStageAudio(newStage);

            Core.Instance.AudioManager.ResetTemporaryVolumes();

            if (OnStageInitialized != null)
            {
                OnStageInitialized();
            }

            // Removed again in Dispose; see OnPostRender.
            Camera.onPostRender += OnPostRender;
        }

        public void SetStoryObjective(Story.ObjectiveID newObjective)
        {
            storyManager.SetStoryObjective(newObjective);
        }

        /// <summary>
        /// A sequence transition, a missing world or an extended loading screen each deny the menu;
        /// a world with no player assigned yet allows it.
        /// </summary>
        public bool IsPauseMenuAllowed()
        {
            if (SequenceHandler.instance.IsInSequenceTransition())
            {
                return false;
            }

            if (worldHandler == null)
            {
                return false;
            }

            if (IsExtendingLoadingScreen)
            {
                return false;
            }

            Player player = worldHandler.GetCurrentPlayer();

            // check if player is assigned yet
            if (player != null)
            {
                return IsPlayerAllowingPauseMenu(player);
            }

            return true;
        }

        private bool IsPlayerAllowingPauseMenu(Player player)
        {
            // No current ability counts as allowing the menu.
            if (player.ability == null)
            {
                return true;
            }

            // Players in certain abilities don't want to be able to trigger the menu
            return !player.ability.Equals(player.dieAbility)
                && !player.ability.Equals(player.danceAbility);
        }

        /// <summary>
        /// Builds the world and wanted manager from prefabs, registers scene objects, spawns the
        /// human player at the chosen spawner and initialises the world, then applies the saved
        /// outfit and move style for the resolved character and places the player.
        /// </summary>
        private void SetupWorldHandler(GameObject worldHandlerPrefab, GameObject wantedManagerPrefab, Stage newStage,
            Stage prevStage, DownloadableContentItem characterDownloadableContent)
        {
            CreateWorldHandler(worldHandlerPrefab);
            CreateWantedManager(wantedManagerPrefab);

            worldHandler.RegisterAllSceneObjects();

            var character = GetPlayerCharacter(characterDownloadableContent);

            // Custom player spawner
            PlayerSpawner playerSpawner = worldHandler.GetPlayerSpawnPoint(newStage, prevStage, saveManager);
            // The entry spawner is marked reached and remembered on the world handler as the stage
            // entry point.
            playerSpawner.isReached = true;
            worldHandler.stageEntrySpawner = playerSpawner;

            var player = worldHandler.CreateHumanPlayerAt(playerSpawner.transform);

            var graffitiLoader = assets.GetAssetsLoader<GraffitiLoader>();
            worldHandler.RegisterPlayer(player);
            worldHandler.Init(characterConstructor, graffitiLoader.GraffitiArtInfo, storyManager, saveManager);

            // get moveStyle from character progress
            CharacterProgress characterProgress = saveManager.CurrentSaveSlot.GetCharacterProgress(character);
            MoveStyle moveStyle = characterProgress.moveStyle;

            // Prelude always uses inline skates, whatever move style the save holds for the
            // character.
            if (newStage == Stage.Prelude)
            {
                moveStyle = MoveStyle.INLINE;
            }

            worldHandler.InitPlayerObject(player, character, characterProgress.outfit, moveStyle, Crew.PLAYERS);

            worldHandler.PlaceCurrentPlayerAt(playerSpawner.transform, true);

            worldHandler.SetNPCAvailabilityBasedOnPlayer();
            worldHandler.SetNPCVisuals();

            wantedManager.Init();
        }

        private void CreateWorldHandler(GameObject worldHandlerPrefab)
        {
            // GetComponent returns null if the prefab has no WorldHandler; the rest of setup
            // relies on it being there.
            worldHandler = UnityEngine.Object.Instantiate(worldHandlerPrefab).GetComponent<WorldHandler>();
        }

        private void CreateWantedManager(GameObject wantedManagerPrefab)
        {
            wantedManager = UnityEngine.Object.Instantiate(wantedManagerPrefab).GetComponent<WantedManager>();
        }

        public void RestartStage()
        {
            // Reloads by exiting to the current stage while naming it as the previous stage for
            // spawner selection; the exit still waits for the end of the frame.
            Stage currentStage = Utility.GetCurrentStage();
            ExitCurrentStage(currentStage, currentStage);
        }

        /// <summary>
        /// After waiting for the end of the frame, exits out of the current stage
        /// </summary>
        public void ExitCurrentStage(Stage nextStage, Stage prevStageSpecifiedForSpawner = Stage.NONE)
        {
            // Runs on baseModule because this class is not a MonoBehaviour and cannot start
            // coroutines itself.
            baseModule.StartCoroutine(ExitCurrentStageAtEndOfFrame(nextStage, prevStageSpecifiedForSpawner));
        }

        /// <summary>
        /// Exits out of the current stage
        /// </summary>
        public void ExitCurrentStageImmediately(Stage nextStage, Stage prevStageSpecifiedForSpawner = Stage.NONE)
        {
            // The save slot points at the destination before SaveBeforeStageExit, so the saved
            // stage is the one being entered.
            saveManager.CurrentSaveSlot.CurrentStage = nextStage;

            // Save musicplayer progress.
            baseModule.lastPlayingSongOnStageExistStageID = nextStage;
            // The stage stored is the destination, so StartMusicForStage resumes from these
            // samples only for that stage. Example: leaving for hideout at sample 88200 and later
            // starting hideout music with 0 samples resumes at 88200.
            baseModule.lastPlayingSongOnStageExistSamples = musicPlayer.CurrentTrackSamples;
            // The track's instance ID lets GetCurrentNonChapterTrackToPlay find the same
            // unlockable again after the switch.
            baseModule.lastPlayingSongOnStageExistInstanceID = musicPlayer.GetMusicTrack(musicPlayer.CurrentTrackIndex).GetInstanceID();

            baseModule.SaveBeforeStageExit();

            // Stage.NONE means no previous stage was given, so the one-argument SwitchStage
            // overload is used.
            if (prevStageSpecifiedForSpawner == Stage.NONE)
            {
                baseModule.SwitchStage(nextStage);
            }
            else
            {
                baseModule.SwitchStage(nextStage, prevStageSpecifiedForSpawner);
            }
        }

        public void RestoreCurrentPlayerInput()
        {
            // The maps are chosen before all maps are disabled, then only that gameplay set is
            // enabled again.
            int[] playerInput = GetPlayerCurrentInputMaps();
            gameInput.DisableAllControllerMaps();
            gameInput.EnableControllerMaps(playerInput);
        }

        public void RestorePlayerInputFromPause()
        {
            Player player = worldHandler.GetCurrentPlayer();

            int[] inputMaps;

            // During sequences, sequence transitions or character selection the menu maps are
            // restored instead of the gameplay ones.
            if (SequenceHandler.instance.IsInSequence() || SequenceHandler.instance.IsInSequenceTransition() ||
                player.IsSelectingCharacter)
            {
                inputMaps = BaseModule.MENU_INPUT_MAPS;
            }
            else
            {
                inputMaps = GetPlayerCurrentInputMaps();
            }

            gameInput.DisableAllControllerMaps();
            gameInput.EnableControllerMaps(inputMaps);
        }

        public void CheckUniqueGraffitiAchievement()
        {
            // Skips all work on platforms without achievements or once the achievement is already
            // unlocked.
            if (!Core.Instance.Platform.HasAchievementsSupport)
            {
                return;
            }

            if (achievements.HasUnlockedAchievement(AchievementType.StateOfTheArt))
            {
                return;
            }

            // A copy, so removing story spots doesn't alter the scene register's list.
            List<GraffitiSpot> stageGraffitiSpots = new List<GraffitiSpot>(worldHandler.SceneObjectsRegister.grafSpots);

            // exclude all story spots (for more reliable check)
            for (int i = stageGraffitiSpots.Count - 1; i >= 0; i--)
            {
                // The loop runs backward so a removal doesn't shift entries still to be checked.
                if (stageGraffitiSpots[i] is GraffitiSpotFinisher)
                {
                    stageGraffitiSpots.Remove(stageGraffitiSpots[i]);
                }
            }

            // check if all spots are graffitied
            for (int currentIndex = 0; currentIndex < stageGraffitiSpots.Count; currentIndex++)
            {
                var currentGraffitiSpot = stageGraffitiSpots[currentIndex];
                // Any spot not claimed by a playable crew ends the check with no achievement.
                if (!currentGraffitiSpot.ClaimedByPlayableCrew())
                {
                    return;
                }

                // check all graffiti spots if they have the same graffiti, if they do, no achievement
                if (stageGraffitiSpots.FindIndex(listGraffitiSpot =>
                        FindUniqueGraffiti(listGraffitiSpot, stageGraffitiSpots[currentIndex])) >
                    NO_GRAFFITISPOT_FOUND_INDEX)
                {
                    // Reached when FindIndex finds another spot whose top graffiti has the same
                    // title. Example: titles A, B, A match at index 2 while checking index 0, so
                    // no achievement. Every spot is compared with all others, so the work grows
                    // with the square of the spot count.
                    return;
                }
            }

            // all stage graffiti spots are filled and unique
            achievements.UnlockAchievement(AchievementType.StateOfTheArt);
        }

        /// <summary>
        /// Returns true for a duplicate: two different spots whose top art has equal titles.
        /// Missing art on either side, or a spot compared with itself, gives false.
        /// </summary>
        private bool FindUniqueGraffiti(GraffitiSpot graffitiSpot, GraffitiSpot compareTo)
        {
            if (graffitiSpot.topGraffitiArt == null)
            {
                return false;
            }

            if (compareTo.topGraffitiArt == null)
            {
                return false;
            }

            if (graffitiSpot.Equals(compareTo))
            {
                return false;
            }

            return graffitiSpot.topGraffitiArt.title.Equals(compareTo.topGraffitiArt.title);
        }

        /// <summary>
        /// Tracks are compared by AudioClip. No current track or a different clip clears the queue,
        /// makes the given track current and plays it from playbackSamples; the same clip while
        /// paused keeps only the current track and plays from playbackSamples; the same clip
        /// already playing is left alone.
        /// </summary>
        internal void StartOrContinueStageTrack(MusicTrack musicTrack, int playbackSamples)
        {
            MusicTrack currentTrack = musicPlayer.GetMusicTrack(musicPlayer.CurrentTrackIndex);
            if (currentTrack == null || currentTrack.AudioClip != musicTrack.AudioClip)
            {
                // Okay there was not a music track here.
                musicPlayer.Clear();
                musicPlayer.AddAndBufferAsCurrentTrack(musicTrack);
                musicPlayer.PlayFrom(0, playbackSamples);
            }
            else
            {
                // Check if the music is playing, if not, play it with the given sample. (LoadingScreen/Fade)
                if (!musicPlayer.IsPlaying)
                {
                    musicPlayer.ClearExceptCurrentTrack();
                    musicPlayer.PlayFrom(0, playbackSamples);
                }
            }
        }

        /// <summary>
        /// A playbackSamples of 0 means no explicit position: if the stage equals the one stored at
        /// the last stage exit, the saved position is used instead.
        /// </summary>
        internal void StartMusicForStage(Stage stageID, MusicTrackID trackID, int playbackSamples)
        {
            if (baseModule.lastPlayingSongOnStageExistStageID == stageID && playbackSamples == 0)
            {
                playbackSamples = baseModule.lastPlayingSongOnStageExistSamples;
            }

            MusicTrack musicTrack = musicLibraryPlayer.GetMusicTrackByID(trackID);
            StartOrContinueStageTrack(musicTrack, playbackSamples);
        }

        /// <summary>
        /// Looks among the phone music app's unlockables for the track playing at the last stage
        /// exit, by instance ID. It is returned only if it is a MusicTrack and not chapter music,
        /// and then, if playbackSamples is 0, playbackSamplesToPlay gets the saved position;
        /// otherwise it returns null and leaves playbackSamplesToPlay unchanged.
        /// </summary>
        private MusicTrack GetCurrentNonChapterTrackToPlay(int playbackSamples, ref int playbackSamplesToPlay)
        {
            MusicTrack currentNonChapterTrackToPlay = null;

            Player player = worldHandler.GetCurrentPlayer();

            // Unity's object test: a missing or destroyed player skips the search.
            if (player)
            {
                AUnlockable[] unlockables =
                    player.phone.GetAppInstance<AppMusicPlayer>().Unlockables;

                if (unlockables != null)
                {
                    // First, Find The Actual Track that is being played.
                    MusicTrack musicTrackToPlay = null;
                    for (int i = 0; i < unlockables.Length; i++)
                    {
                        if (unlockables[i].GetInstanceID() == baseModule.lastPlayingSongOnStageExistInstanceID)
                        {
                            // The as cast yields null when the match isn't a MusicTrack, which the
                            // check below treats as not found.
                            musicTrackToPlay = unlockables[i] as MusicTrack;
                            break;
                        }
                    }

                    // If it finds one, and it's not a chapter music.
                    if (musicTrackToPlay && !chapterMusic.IsChapterMusic(musicTrackToPlay))
                    {
                        currentNonChapterTrackToPlay = musicTrackToPlay;

                        if (playbackSamples == 0)
                        {
                            playbackSamplesToPlay = baseModule.lastPlayingSongOnStageExistSamples;
                        }
                    }
                }
            }

            return currentNonChapterTrackToPlay;
        }

        private void StartMusicForStage(Stage stage, int playbackSamples = 0)
        {
            // Prelude plays its fixed track and returns before the queue refresh at the end.
            if (stage == Stage.Prelude)
            {
                StartMusicForStage(stage, MusicTrackID.Prelude_Music, playbackSamples);

                return;
            }

            int playbackSamplesToPlay = playbackSamples;
            MusicTrack currentNonChapterTrackToPlay =
                GetCurrentNonChapterTrackToPlay(playbackSamples, ref playbackSamplesToPlay);

            // The hideout always plays its mixtape, though a found non-chapter track is still
            // passed to the queue refresh.
            if (stage == Stage.hideout)
            {
                StartMusicForStage(stage, MusicTrackID.Hideout_Mixtape, playbackSamples);
            }
            else
            {
                // Without a resumable non-chapter track, the chapter music for the current
                // objective's chapter plays, resuming at the saved samples only if it is the same
                // track instance playing at exit and no position was given.
                if (currentNonChapterTrackToPlay == null)
                {
                    Story.ObjectiveInfo objectiveInfo = Story.GetCurrentObjectiveInfo();
                    currentNonChapterTrackToPlay = chapterMusic.GetChapterMusic(objectiveInfo.chapter);
                    if (currentNonChapterTrackToPlay.GetInstanceID() ==
                        baseModule.lastPlayingSongOnStageExistInstanceID && playbackSamples == 0)
                    {
                        playbackSamplesToPlay = baseModule.lastPlayingSongOnStageExistSamples;
                    }
                }

                StartOrContinueStageTrack(currentNonChapterTrackToPlay, playbackSamplesToPlay);
            }

            // For the hideout this is the found track or null; elsewhere it is the track just
            // started.
            musicPlayer.RefreshMusicQueueForStage(chapterMusic, currentNonChapterTrackToPlay, stage);
        }

        public void StartMusic(int playbackSamples = 0)
        {
            Stage stage = baseModule.CurrentStage;
            StartMusicForStage(stage, playbackSamples);
        }

        // ================================================================================================================

        private IEnumerator ExitCurrentStageAtEndOfFrame(Stage nextStage, Stage prevStageSpecifiedForSpawner = Stage.NONE)
        {
            // Waiting lets the current frame finish rendering before the stage switch starts.
            yield return new WaitForEndOfFrame();

            ExitCurrentStageImmediately(nextStage, prevStageSpecifiedForSpawner);
        }

        private void LoadStageProgress(Stage newStage)
        {
            // The save slot's current stage and stage progress are switched to the new stage
            // before its progress is read.
            saveManager.CurrentSaveSlot.CurrentStage = newStage;
            saveManager.CurrentSaveSlot.SetCurrentStageProgress(newStage);
            currentStageProgress = saveManager.CurrentSaveSlot.GetStageProgress(newStage);
        }

        private void ApplyLoadedStageProgress()
        {
            // Runs after scene objects are registered, so each progressable in the scene receives
            // the loaded progress.
            List<AProgressable> allProgressables = worldHandler.GetAllProgressablesInScene();
            for (int i = 0; i < allProgressables.Count; i++)
            {
                allProgressables[i].InitProgressable(currentStageProgress);
            }

            // A first visit writes the save slot right away; later visits don't save here.
            if (currentStageProgress.IsFirstVisitToStage)
            {
                saveManager.SaveCurrentSaveSlot();
            }
        }

        private Characters GetPlayerCharacter(DownloadableContentItem characterDownloadableContent)
        {
            Characters character = saveManager.CurrentSaveSlot.currentCharacter;

            // If the given downloadable content isn't unlocked, the skate and robot characters are
            // replaced; any other saved character is kept.
            if (!downloadableContent.IsDownloadableContentUnlocked(characterDownloadableContent))
            {
                if (character == Characters.skate || character == Characters.robot)
                {
                    // Swap to a base character
                    character = Characters.metalHead;
                }
            }

            return character;
        }

        /// <summary>
        /// Called for every camera after it renders; cameras with no command buffers return before
        /// any array is fetched. Only the first BeforeReflections buffer named Easy Decals is
        /// removed per call.
        /// </summary>
        private void OnPostRender(Camera camera)
        {
            if (camera.commandBufferCount <= 0)
            {
                return;
            }

            UnityEngine.Rendering.CommandBuffer[] buffers =
                camera.GetCommandBuffers(UnityEngine.Rendering.CameraEvent.BeforeReflections);

            for (int i = 0; i < buffers.Length; i++)
            {
                // This is to make decals work when using the Easy Decal package.
                if (buffers[i].name.Equals("Easy Decals"))
                {
                    camera.RemoveCommandBuffer(UnityEngine.Rendering.CameraEvent.BeforeReflections, buffers[i]);
                    return;
                }
            }
        }

        /// <summary>
        /// The prefab is instantiated and then reached through Mapcontroller.Instance; the new
        /// stage's map is set up with the current player and story manager before pins, the
        /// controller and objective pins, in that order.
        /// </summary>
        private void InitializeMapController(GameObject mapControllerPrefab, Stage newStage)
        {
            UnityEngine.Object.Instantiate(mapControllerPrefab);
            Mapcontroller.Instance.InitMap(Mapcontroller.Instance.GetMap(newStage), WorldHandler.instance.GetCurrentPlayer(), storyManager);
            Mapcontroller.Instance.CreatePins();
            Mapcontroller.Instance.InitController();
            Mapcontroller.Instance.UpdateObjectivePins();
        }

        private int[] GetPlayerCurrentInputMaps()
        {
            // The graffiti game uses its own input map set; otherwise the normal in-game maps
            // apply.
            if (worldHandler.GetCurrentPlayer().inGraffitiGame)
            {
                return BaseModule.IN_GAME_GRAFFITI_INPUT_MAPS;
            }
            else
            {
                return BaseModule.IN_GAME_INPUT_MAPS;
            }
        }

        private void DoStagePostInitialization()
        {
            // Music starts only if nothing is already playing, so a track continued through the
            // loading screen isn't restarted.
            if (!musicPlayer.IsPlaying)
            {
                StartMusicForStage(baseModule.CurrentStage);
            }

            if (OnStagePostInitialization != null)
            {
                OnStagePostInitialization();
            }
        }
    }
}
