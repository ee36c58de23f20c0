/*
 * Drives the title, main menu, options tabs, save slots, credits, notifications and popups the way
 * a player would: it presses named actions through the host, then waits on screen text, the
 * selected object, the settings or the settings file. Each test gets its own GameSession, disposed
 * after the test through IDisposable. ToMainMenu, Play, OpenTab, Press and Selected are internal
 * static so other tests can start from the same menus. Press sequences count rows and columns
 * exactly, so changing the order of menu rows or headers breaks them. LeaveOptions deletes the
 * settings file first, so a file that appears again proves leaving wrote it.
 */
using System;
using System.IO;
using Host;
using Reptile;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Reptile.Tests
{
    /// <summary>The options tabs, credits, popups and notifications, driven by the menus' own inputs.</summary>
    public class MenuTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so every test gets a new session and Dispose
        /// closes it.
        /// </summary>
        private readonly GameSession game = new GameSession();

        public void Dispose()
        {
            game.Dispose();
        }

        /// <summary>
        /// The live settings object in the saves, so changes made through the menus show here at
        /// once.
        /// </summary>
        private static SettingsData Settings => GameSession.Saves.Settings;

        internal static void Press(GameSession game, params string[] actions)
        {
            foreach (string action in actions)
            {
                // A press the host doesn't take fails the test, with the action's name as the
                // message.
                Assert.True(game.Host.Press(action), action);
            }
        }

        private void Press(params string[] actions)
        {
            Press(game, actions);
        }

        /// <summary>From the title, a key shows the main menu.</summary>
        internal static void ToMainMenu(GameSession game)
        {
            game.Boot();
            // At the title, a submit opens the main menu; the wait ends when the screen text lists
            // the Play button.
            game.Host.Press("UISubmit");
            Assert.True(game.Wait(() => GameHost.Screen().Contains("PlayButton")));
        }

        /// <summary>The main menu's Play, then the first empty slot: a new game in the start stage.</summary>
        internal static void Play(GameSession game)
        {
            ToMainMenu(game);
            // The first submit picks Play, the second the first empty slot; the longer limit
            // allows for the stage load, and the game must be playing, settled and unpaused.
            Press(game, "UISubmit", "UISubmit");
            // The 60 passed here allows more than Wait's default limit for loading the stage.
            Assert.True(game.Wait(() => Core.Instance.BaseModule.IsPlayingInStage && GameHost.IsSettled() && !Core.Instance.IsCorePaused, 60));
        }

        private T OpenTab<T>(int header) where T : AOptionsMenuTab
        {
            return OpenTab<T>(game, header);
        }

        /// <summary>
        /// Throws if nothing is selected, which fails the test at that point.
        /// </summary>
        internal static string Selected => EventSystem.current.currentSelectedGameObject.name;

        /// <summary>
        /// The main menu's Options button, the tab's header (the shoulder
        /// order: Game, Audio, Video, Input), then down to the tab's first setting.
        /// </summary>
        internal static T OpenTab<T>(GameSession game, int header) where T : AOptionsMenuTab
        {
            ToMainMenu(game);
            // A leading minus presses the negative direction: one row down from Play reaches
            // Options.
            Press(game, "-UIVertical", "UISubmit");
            // Each UIHorizontal moves one header to the right, so header 0 is Game and 3 is Input.
            for (int i = 0; i < header; i++)
            {
                Press(game, "UIHorizontal");
            }
            Press(game, "UISubmit");
            // Found right after the submit, but its first setting may not be shown yet, hence the
            // wait.
            T tab = UnityEngine.Object.FindObjectOfType<T>();
            Assert.True(game.Wait(() => tab.GetFirstFocusGameObject().activeInHierarchy));
            // One more row down selects the tab's first setting; the assertion makes sure
            // navigation really got there.
            Press(game, "-UIVertical");
            Assert.Equal(tab.GetFirstFocusGameObject().name, Selected);
            return tab;
        }

        /// <summary>Back out of the options menu; the tab saves the settings as it closes.</summary>
        private void LeaveOptions()
        {
            string file = game.LocalFile(SaveManager.SETTINGS_FILE_NAME);
            // Pending writes are flushed before the delete, so an earlier save can't bring the
            // file back.
            game.Flush();
            File.Delete(file);
            Press("UICancelOrBack");
            Assert.Equal("OptionsButton", Selected);
            game.Flush();
            // Flushed after leaving, so a file that exists now was written by leaving the tab.
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void GameTabChangesSensitivityInvertAndVibrationAndSavesOnLeaving()
        {
            OpenTab<OptionsMenuGameTab>(0);
            GameplaySettings gameplay = Settings.gameplaySettings;
            Assert.Equal(0.5f, gameplay.aimSensitivity);
            // Right on sensitivity raises it from 0.5 to 0.6, then one row down each time: right
            // turns invert Y on, right turns vibration off.
            Press("UIHorizontal", "-UIVertical", "UIHorizontal", "-UIVertical", "UIHorizontal");
            Assert.Equal(0.6f, gameplay.aimSensitivity);
            Assert.True(gameplay.invertY);
            Assert.False(gameplay.rumble);
            LeaveOptions();
        }

        [Fact]
        public void AudioTabSlidersChangeTheMixerAtOnceAndSaveOnLeaving()
        {
            OpenTab<OptionsMenuAudioTab>(1);
            // Two steps right on the master volume, two rows down to music, one step left: master
            // ends at 0.7 and music at 0.4.
            Press("UIHorizontal", "UIHorizontal", "-UIVertical", "-UIVertical", "-UIHorizontal");
            Assert.Equal(0.7f, Settings.audioSettings.masterVolume, 3);
            Assert.Equal(0.4f, Settings.audioSettings.musicVolume, 3);
            Core.Instance.AudioSubSystem.GetAudioChannel(AudioChannelID.Master).audioMixer.GetFloat("MasterVolume", out float decibel);
            // The mixer holds decibels: 20 × log10(0.7) ≈ −3.10 dB, checked to two decimals, so
            // the slider reaches the mixer without leaving the tab.
            Assert.Equal(20f * MathF.Log10(0.7f), decibel, 2);
            LeaveOptions();
        }

        /// <summary>Video rows: screen mode, resolution, vsync, quality, four advanced, Apply, Reset.</summary>
        [Fact]
        public void VideoTabAppliesQualityAtOnceAndResolutionOnApplyAndSavesOnLeaving()
        {
            OpenTab<OptionsMenuVideoTab>(2);
            int quality = QualitySettings.GetQualityLevel();
            Assert.Equal(1920, Screen.width);
            // Down to resolution and one step right, then down past vsync to quality and one step
            // left: quality changes at once, width stays 1920 until Apply.
            Press("-UIVertical", "UIHorizontal", "-UIVertical", "-UIVertical", "-UIHorizontal");
            Assert.NotEqual(quality, QualitySettings.GetQualityLevel());
            Assert.Equal(1920, Screen.width);
            // Five rows down from quality (row 4) pass the four advanced rows and land on Apply
            // (row 9).
            Press("-UIVertical", "-UIVertical", "-UIVertical", "-UIVertical", "-UIVertical");
            Assert.Equal(nameof(OptionsMenuVideoTab.ApplyVideoSettings), Selected);
            Press("UISubmit");
            // Apply puts the chosen resolution into effect: the width becomes 1280.
            Assert.Equal(1280, Screen.width);
            // Read again after Apply, so the checks below compare with the level actually applied.
            quality = QualitySettings.GetQualityLevel();
            LeaveOptions();
            // Applied values survive leaving and are what gets saved.
            Assert.Equal(quality, QualitySettings.GetQualityLevel());
            Assert.Equal(1280, Settings.videoSettings.ResolutionWidth);
            Assert.Equal(quality, Settings.videoSettings.qualityPreset);
        }

        [Fact]
        public void VideoChangesNotAppliedAreRevertedOnLeaving()
        {
            OpenTab<OptionsMenuVideoTab>(2);
            int quality = QualitySettings.GetQualityLevel();
            // Three rows down from the screen mode reach quality; one step left lowers it with no
            // Apply after.
            Press("-UIVertical", "-UIVertical", "-UIVertical", "-UIHorizontal");
            Assert.NotEqual(quality, QualitySettings.GetQualityLevel());
            LeaveOptions();
            // Leaving without Apply restores the earlier quality level, both live and in the saved
            // preset.
            Assert.Equal(quality, QualitySettings.GetQualityLevel());
            Assert.Equal(quality, Settings.videoSettings.qualityPreset);
        }

        /// <summary>The screen mode is the video tab's first row, Apply its ninth.</summary>
        [Fact]
        public void AScreenModeAppliedIsKeptAtTheNextStart()
        {
            OpenTab<OptionsMenuVideoTab>(2);
            Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
            // One step right on the screen mode, eight rows down from row 1 to Apply on row 9,
            // then submit.
            Press("UIHorizontal", "-UIVertical", "-UIVertical", "-UIVertical", "-UIVertical", "-UIVertical", "-UIVertical", "-UIVertical", "-UIVertical", "UISubmit");
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            LeaveOptions();

            // The next start opens the window as the last run left it, and the tab shows that mode.
            OpenTab<OptionsMenuVideoTab>(2);
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            // The first selected row is the screen mode row, so its option text shows the mode the
            // window opened in.
            Assert.Equal("Windowed", EventSystem.current.currentSelectedGameObject.transform.Find("optionText").GetComponent<TMPro.TMP_Text>().text);
        }

        /// <summary>Each slot has a delete button beside it, which asks first: Cancel keeps the slot, Delete empties it.</summary>
        [Fact]
        public void ASlotDeletedThroughItsButtonAndThePopupIsEmptyAtTheNextStart()
        {
            // The slot is created and flushed before the main menu opens, so the menu reads an
            // occupied slot from storage.
            game.Boot();
            game.Login();
            GameSession.Saves.CreateNewSaveSlot(0);
            game.Flush();
            ToMainMenu(game);
            // Play, right to the slot's delete button, submit: the popup opens with Delete as its
            // first option.
            Press("UISubmit", "UIHorizontal", "UISubmit");
            Assert.StartsWith("[mainMenu] Option1: Delete", GameHost.Screen());
            // Right to Cancel and submit: the popup closes and the slot still shows its chapter.
            Press("UIHorizontal", "UISubmit");
            Assert.StartsWith("[mainMenu] Slot0: Chapter", GameHost.Screen());
            // Right to the delete button again, submit, then submit on Delete; emptying may take a
            // few frames, hence the wait.
            Press("UIHorizontal", "UISubmit", "UISubmit");
            Assert.True(game.Wait(() => GameHost.Screen().StartsWith("[mainMenu] Slot0: Empty slot")));

            // The menu is entered again and the save system queried directly, so the empty slot
            // isn't only on screen.
            ToMainMenu(game);
            Press("UISubmit");
            Assert.StartsWith("[mainMenu] Slot0: Empty slot", GameHost.Screen());
            Assert.False(GameSession.Saves.IsSaveSlotOccupied(0));
        }

        private static ActionElementMap KeyboardBinding(int action)
        {
            // The first element map with the action in player 0's keyboard in-game map; the row
            // labels and the saved bindings are checked against it.
            return ReInput.players.GetPlayer(0).controllers.maps.GetMap(ControllerType.Keyboard, 0, (int)ControllerMapID.InGame, 0)
                .GetFirstElementMapWithAction(action);
        }

        /// <summary>Submits the selected input row, then presses the key the action is to take.</summary>
        private TMPro.TMP_Text Rebind(KeyCode key)
        {
            InputSelectionRowController row = EventSystem.current.currentSelectedGameObject.GetComponent<InputSelectionRowController>();
            TMPro.TMP_Text label = row.transform.Find("KeyboardMouse").GetComponent<TMPro.TMP_Text>();
            Press("UISubmit");
            // Listening starts a frame after the row's delayed click.
            game.Host.Step(5);
            Assert.NotEqual(KeyboardBinding(row.InputActionId).elementIdentifierName, label.text);
            ReInput.controllers.Keyboard.Press(key);
            // Settling lets the row take the key and write the new binding before it is read back.
            game.Host.Settle();
            Assert.Equal(key, KeyboardBinding(row.InputActionId).keyCode);
            return label;
        }

        /// <summary>Input rows: Jump, Boost, Spray, then Reset.</summary>
        [Fact]
        public void InputTabRebindsAnActionByTheKeyPressedAndSavesOnLeaving()
        {
            OpenTab<OptionsMenuInputTab>(3);
            Assert.Equal(KeyCode.Space, KeyboardBinding(RewiredConsts.Action.Jump).keyCode);
            // Jump is the first row; after the rebind its label shows the new key's name.
            Assert.Equal("K", Rebind(KeyCode.K).text);
            LeaveOptions();
            Assert.Equal(KeyCode.K, KeyboardBinding(RewiredConsts.Action.Jump).keyCode);
        }

        [Fact]
        public void AConflictingBindingIsFlaggedAndLeavingRestoresTheSavedMaps()
        {
            OpenTab<OptionsMenuInputTab>(3);
            // LeftShift is already Boost's key, so the label shows the conflict instead of a key
            // name.
            Assert.Equal("Conflict", Rebind(KeyCode.LeftShift).text);
            LeaveOptions();
            // Leaving with a conflict puts the saved maps back: Jump is on Space again and Boost
            // keeps LeftShift.
            Assert.Equal(KeyCode.Space, KeyboardBinding(RewiredConsts.Action.Jump).keyCode);
            Assert.Equal(KeyCode.LeftShift, KeyboardBinding(RewiredConsts.Action.Boost).keyCode);
        }

        [Fact]
        public void CreditsShowTheSheetsEntriesThenReturnToTheHideout()
        {
            Play(game);
            // The credits replace the stage, so no WorldHandler exists while they play.
            Core.Instance.BaseModule.GoToCreditsFromStage();
            CreditsManager credits = null;
            Assert.True(game.Wait(() => (credits = UnityEngine.Object.FindObjectOfType<CreditsManager>()) != null));
            Assert.Null(WorldHandler.instance);
            Assert.True(game.Wait(() => credits.textBox.gameObject.activeSelf));
            Assert.Contains("Made with", credits.textBox.text);
            Assert.Contains("Everyone who helped", credits.textBox.text);
            // Waits until the text box shows the last entry.
            Assert.True(game.Wait(() => credits.textBox.text == "And you, for playing"));
            // The rest of the video, sought to its last frame rather than sat through.
            credits.videoPlayer.frame = (long)credits.videoPlayer.frameCount - 1;
            // The end of the video returns to the hideout; the wait also needs loading done and a
            // player present, with the longer limit for the load.
            Assert.True(game.Wait(() => Core.Instance.BaseModule.CurrentStage == Stage.hideout && !Core.Instance.BaseModule.IsLoading
                && WorldHandler.instance != null && WorldHandler.instance.GetCurrentPlayer() != null, 60));
            Assert.Null(UnityEngine.Object.FindObjectOfType<CreditsManager>());
        }

        /// <summary>
        /// Whether the keyboard's in-game map is on, which tells whether gameplay input gets
        /// through.
        /// </summary>
        private static bool InGameMapEnabled => ReInput.players.GetPlayer(0).controllers.maps.GetMap(ControllerType.Keyboard, 0, (int)ControllerMapID.InGame, 0).enabled;

        [Fact]
        public void ANotificationAndAPopupTakeInputUntilDismissed()
        {
            Play(game);
            UIManager ui = Core.Instance.UIManager;
            Assert.True(InGameMapEnabled);
            // The notification takes over input: a menu is showing and the in-game map is off
            // until AcceptMenu dismisses it and turns the map back on.
            ui.ShowNotification("NOTIFICATION_JOIN", "Red");
            game.Host.Settle();
            Assert.Equal("Red joined the crew!", UnityEngine.Object.FindObjectOfType<GameNotificationUI>().messageText.text);
            Assert.True(ui.IsShowingAnyMenu);
            Assert.False(InGameMapEnabled);
            Press("AcceptMenu");
            Assert.False(ui.IsShowingAnyMenu);
            Assert.True(InGameMapEnabled);

            int answered = 0;
            // The callbacks record which button answered: 1 for the first, 2 for the second.
            ui.Overlay.ShowPopup("SAVESLOT_DELETE_MSG", UIPopup.UI_POPUP_BUTTON_OK_LOCALIZATION_KEY, UIPopup.UI_POPUP_BUTTON_CANCEL_LOCALIZATION_KEY,
                () => answered = 1, () => answered = 2);
            game.Host.Settle();
            Assert.True(Core.Instance.BaseModule.IsInGamePaused);
            // The popup opens with its first button selected; right then submit picks the second,
            // so answered becomes 2.
            Assert.Equal("Option1", Selected);
            Press("UIHorizontal", "UISubmit");
            Assert.Equal(2, answered);
            Assert.False(ui.Overlay.popup.IsEnabled);
            // The answered button's press gives the menus' navigation back.
            game.Host.Step(120);
            Assert.True(EventSystem.current.sendNavigationEvents);
            Assert.False(Core.Instance.BaseModule.IsInGamePaused);
            Assert.True(InGameMapEnabled);
        }
    }
}
