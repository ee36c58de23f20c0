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
        private readonly GameSession game = new GameSession();

        public void Dispose()
        {
            game.Dispose();
        }

        private static SettingsData Settings => GameSession.Saves.Settings;

        private void Press(params string[] actions)
        {
            foreach (string action in actions)
            {
                Assert.True(game.Host.Press(action), action);
            }
        }

        private static string Selected => EventSystem.current.currentSelectedGameObject.name;

        /// <summary>
        /// From the title: a key, the main menu's Options button, the tab's header (the shoulder
        /// order: Game, Audio, Video, Input), then down to the tab's first setting.
        /// </summary>
        private T OpenTab<T>(int header) where T : AOptionsMenuTab
        {
            game.Boot();
            game.Host.Press("UISubmit");
            Assert.True(game.Wait(() => GameHost.Screen().Contains("PlayButton")));
            Press("-UIVertical", "UISubmit");
            for (int i = 0; i < header; i++)
            {
                Press("UIHorizontal");
            }
            Press("UISubmit");
            T tab = UnityEngine.Object.FindObjectOfType<T>();
            Assert.True(game.Wait(() => tab.GetFirstFocusGameObject().activeInHierarchy));
            Press("-UIVertical");
            Assert.Equal(tab.GetFirstFocusGameObject().name, Selected);
            return tab;
        }

        /// <summary>Back out of the options menu; the tab saves the settings as it closes.</summary>
        private void LeaveOptions()
        {
            string file = game.LocalFile(SaveManager.SETTINGS_FILE_NAME);
            game.Flush();
            File.Delete(file);
            Press("UICancelOrBack");
            Assert.Equal("OptionsButton", Selected);
            game.Flush();
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void GameTabChangesSensitivityInvertAndVibrationAndSavesOnLeaving()
        {
            OpenTab<OptionsMenuGameTab>(0);
            GameplaySettings gameplay = Settings.gameplaySettings;
            Assert.Equal(0.5f, gameplay.aimSensitivity);
            Press("UIHorizontal", "-UIVertical", "UIHorizontal", "-UIVertical", "UIHorizontal");
            Assert.Equal(0.6f, gameplay.aimSensitivity);
            Assert.True(gameplay.invertY);
            Assert.False(gameplay.rumble);
            LeaveOptions();
        }
    }
}
