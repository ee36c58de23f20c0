/*
 * End-to-end tests that start the game through a GameHost in a new temp data folder, press named
 * input actions and check the focused UI element that GameHost.Screen() prints. The helpers build
 * on one another: Boot starts the host and runs it to the title, ToMainMenu presses submit once on
 * the title, and ToStage submits twice more to start a new game. Assertions read the running game
 * through the Core.Instance singleton. Every test ends with game.Quit, and several then look for
 * save or settings files under the data folder.
 */
using System;
using System.IO;
using System.Reflection;
using Host;
using Reptile;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Reptile.Tests
{
    /// <summary>The start, run as the program runs it: title, login, menus, a new game, pause, errors and quit.</summary>
    public class StartTests
    {
        /// <summary>
        /// This is re-read on every use, so assertions see the Core of the host that is running now
        /// rather than one captured earlier.
        /// </summary>
        private static Core Core => Core.Instance;

        /// <summary>Starts the game in its own temp data folder and runs it to the title.</summary>
        private static GameHost Boot(out string data)
        {
            // A new folder for each boot keeps one test's save and settings files out of another
            // test's file checks, such as SaveSlotWritten.
            data = Directory.CreateTempSubdirectory("reptile-start-").FullName;
            GameHost game = GameHost.Start(data);
            // Callers assert on the title screen right after this returns, so the host is settled
            // first.
            game.Settle();
            return game;
        }

        /// <summary>A key on the title: the game logs in and shows the main menu.</summary>
        private static GameHost ToMainMenu(out string data)
        {
            GameHost game = Boot(out data);
            Assert.True(game.Press("UISubmit"));
            Assert.StartsWith("[mainMenu] PlayButton: Play", GameHost.Screen());
            return game;
        }

        /// <summary>Play, then the first (empty) slot: a new game in the start stage.</summary>
        private static GameHost ToStage(out string data)
        {
            GameHost game = ToMainMenu(out data);
            // The first submit takes the focused Play button; the second takes Slot0, which is
            // empty in a new data folder, so a new game starts in Prelude.
            Assert.True(game.Press("UISubmit"));
            Assert.True(game.Press("UISubmit"));
            Assert.Equal(Stage.Prelude, Core.BaseModule.CurrentStage);
            return game;
        }

        /// <summary>
        /// Searches the data folder and all its subfolders for slot 0's progress file, and is true
        /// on one or more matches wherever the save manager puts it.
        /// </summary>
        private static bool SaveSlotWritten(string data) => Directory.GetFiles(data, "GameProgress0.brp", SearchOption.AllDirectories).Length > 0;

        [Fact]
        public void ColdStartReachesTheSplashWithCoreInitialized()
        {
            GameHost game = Boot(out _);
            Assert.True(Core.IsCoreInitialized);
            // Core's logger keeps what the start logged.
            Assert.Contains(Core.Logger.GetLastEntriesFromBuffer(60), entry => entry.Text.StartsWith("Core.Awake(): Version: "));
            Assert.Equal("intro", SceneManager.GetActiveScene().name);
            Assert.True(Core.Platform.Storage.IsAllowedToDoFileOperations);
            Assert.False(Core.Platform.User.IsLoggedIn);
            Assert.Equal("Press any key", UnityEngine.Object.FindObjectOfType<TMPro.TextMeshProUGUI>().text);
            game.Quit();
        }

        [Fact]
        public void KeyOnTheSplashLogsInLoadsTheUserDataAndShowsTheMainMenuWithItsMusic()
        {
            GameHost game = ToMainMenu(out string data);
            Assert.True(Core.Platform.User.IsLoggedIn);
            Assert.NotNull(Core.SaveManager.Settings);
            Assert.Null(Core.SaveManager.GetSaveSlotData(0));
            // The music is polled through RunUntil, with 2f as its second argument, rather than
            // checked once when the menu appears.
            Assert.True(game.RunUntil(() => Core.musicAudioSource.isPlaying, 2f));
            Assert.Equal(MusicTrackID.MainMenu_Music.ToString(), Core.musicAudioSource.clip.name);
            game.Quit();
            // The settings file is checked only after Quit, in the SAVE_DATA_DIRECTORY subfolder
            // of the data folder.
            Assert.True(File.Exists(Path.Combine(data, SaveManager.SAVE_DATA_DIRECTORY, "GameSettings.brs")));
        }

        [Fact]
        public void NewGameFromTheSaveSlotMenuLoadsTheStartStageWithTheLoadingScreenAndThePlayer()
        {
            GameHost game = ToMainMenu(out string data);
            Assert.True(game.Press("UISubmit"));
            Assert.StartsWith("[mainMenu] Slot0: Empty slot", GameHost.Screen());
            bool loadingShown = false;
            // The action goes straight to Rewired player 0. The RunUntil below ORs the overlay
            // flag into loadingShown on every poll, so a loading screen seen at any point counts
            // even if it is gone once Prelude settles.
            Assert.True(ReInput.players.GetPlayer(0).PressAction("UISubmit"));
            Assert.True(game.RunUntil(() =>
            {
                loadingShown |= Core.UIManager.Overlay.IsShowingLoadingScreen;
                return Core.BaseModule.CurrentStage == Stage.Prelude && GameHost.IsSettled();
            }));
            Assert.True(loadingShown);
            Assert.Equal("Prelude", SceneManager.GetActiveScene().name);
            Assert.NotNull(WorldHandler.instance.GetCurrentPlayer());
            Assert.False(Core.IsCorePaused);
            game.Quit();
            Assert.True(SaveSlotWritten(data));
        }

        [Fact]
        public void ATypedLineHoldsItsActionsForItsFramesAndPrintsThePlayerAndTheHud()
        {
            GameHost game = ToStage(out _);
            Player player = WorldHandler.instance.GetCurrentPlayer();
            Vector3 start = player.transform.position;
            // Program.Input runs the typed line, here MoveVertical for 60 frames, and returns the
            // screen text it prints.
            string screen = Program.Input(game, "MoveVertical 60");
            // About 10 m: a second's run and the stop.
            Assert.InRange(Vector3.Distance(start, player.transform.position), 10f, 12.5f);
            Assert.StartsWith("[Prelude] player at " + player.transform.position + ", no ability", screen);
            Assert.Contains("repLabel: 0", screen);
            // A one-second slide is one trick: its steps add points, not multipliers.
            screen = Program.Input(game, "MoveVertical Slide 60");
            // The trailing ( |$) keeps a tricks count of 1 from also matching 10 or more.
            Assert.Matches("scoreCalcLabel: \\d+ x 1 .*tricksInComboLabel: 1( |$)", screen);
            game.Quit();
        }

        [Fact]
        public void PauseFocusLossAndQuitSave()
        {
            GameHost game = ToStage(out string data);
            // Focus loss followed by pause must pause Core and already have slot 0 written before
            // any quit.
            Engine.SetFocus(false);
            Engine.SetPause(true);
            Assert.True(Core.IsCorePaused);
            Assert.True(SaveSlotWritten(data));
            Engine.SetPause(false);
            Engine.SetFocus(true);
            Assert.False(Core.IsCorePaused);
            // The save file is deleted here, so the check after Quit passes only if quitting
            // writes it again.
            File.Delete(Directory.GetFiles(data, "GameProgress0.brp", SearchOption.AllDirectories)[0]);
            game.Quit();
            Assert.True(game.HasQuit);
            Assert.True(SaveSlotWritten(data));
        }

        [Fact]
        public void AnErrorShowsAPopupThenReturnsToTheIntroLoggedOut()
        {
            GameHost game = ToMainMenu(out _);
            // As the storage thread reports an error it cannot recover from.
            typeof(Core).GetMethod("ReturnToIntroFromThread", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Core, new object[] { "PHOTOS_ERROR_LOAD" });
            game.Settle();
            // The popup's first option takes focus on the main menu, and submitting it goes back
            // to intro with the user logged out.
            Assert.StartsWith("[mainMenu] Option1:", GameHost.Screen());
            Assert.True(game.Press("UISubmit"));
            Assert.True(game.RunUntil(() => SceneManager.GetActiveScene().name == "intro" && GameHost.IsSettled()));
            Assert.False(Core.Platform.User.IsLoggedIn);
            game.Quit();
        }

        [Fact]
        public void PauseMenuPausesResumesAndQuitsToTheMainMenu()
        {
            GameHost game = ToStage(out _);
            Assert.True(game.Press("Pause"));
            Assert.StartsWith("[Prelude] ResumeButton: Resume", GameHost.Screen());
            Assert.True(Core.IsCorePaused);
            Assert.True(game.Press("UISubmit"));
            Assert.False(Core.IsCorePaused);
            Assert.True(game.Press("Pause"));
            // Two presses move focus from Resume down two entries to Quit to menu.
            Assert.True(game.Press("-UIVertical"));
            Assert.True(game.Press("-UIVertical"));
            Assert.StartsWith("[Prelude] QuitButton: Quit to menu", GameHost.Screen());
            Assert.True(game.Press("UISubmit"));
            Assert.StartsWith("[mainMenu] PlayButton: Play", GameHost.Screen());
            // After quitting to the menu there is no current stage.
            Assert.Equal(Stage.NONE, Core.BaseModule.CurrentStage);
            game.Quit();
        }

        [Fact]
        public void MenusNavigateAndGoBack()
        {
            GameHost game = ToMainMenu(out _);
            // From Play, -UIVertical moves focus to Options and UIVertical moves it back to Play.
            // Each UICancelOrBack returns focus to the button that opened the sub-menu.
            Assert.True(game.Press("-UIVertical"));
            Assert.StartsWith("[mainMenu] OptionsButton: Options", GameHost.Screen());
            Assert.True(game.Press("UISubmit"));
            Assert.StartsWith("[mainMenu] OpenTab: Game", GameHost.Screen());
            Assert.True(game.Press("UICancelOrBack"));
            Assert.StartsWith("[mainMenu] OptionsButton: Options", GameHost.Screen());
            Assert.True(game.Press("UIVertical"));
            Assert.True(game.Press("UISubmit"));
            Assert.StartsWith("[mainMenu] Slot0: Empty slot", GameHost.Screen());
            Assert.True(game.Press("UICancelOrBack"));
            Assert.StartsWith("[mainMenu] PlayButton: Play", GameHost.Screen());
            game.Quit();
        }
    }
}
