using System;
using System.IO;
using Reptile;
using TMPro;
using UnityEngine;
using Xunit;

namespace Reptile.Tests
{
    /// <summary>The language switch of the options' game tab: the localizer, the labels and their fonts.</summary>
    public class LanguageTests : IDisposable
    {
        private readonly GameSession game = new GameSession();

        public void Dispose()
        {
            game.Dispose();
        }

        [Fact]
        public void ApplyingAnotherLanguageRefillsTheLabelsWithItsTextsAndFonts()
        {
            OptionsMenuGameTab tab = MenuTests.OpenTab<OptionsMenuGameTab>(game, 0);
            string german = Path.Combine(game.Data, "StreamingAssets", "Localization", "German.fods");
            File.WriteAllText(german, File.ReadAllText(german).Replace(">Camera sensitivity<", ">Kameraempfindlichkeit<"));
            TMP_Text label = GameObject.Find("cameraControlSensitivitySlider").GetComponentInChildren<TMP_Text>();
            Assert.Equal("Camera sensitivity", label.text);
            Assert.Equal("FontEnglish", label.font.name);

            // Language row (the platform's English, French, German, Japanese): the picked language waits for Apply.
            MenuTests.Press(game, "-UIVertical", "-UIVertical", "-UIVertical", "UIHorizontal", "UIHorizontal");
            Assert.Equal(SystemLanguage.English, Core.Instance.Localizer.Language);
            Assert.Equal("Camera sensitivity", label.text);
            // The tab hides its frame-rate-lock row: Apply is next, in the picked language.
            MenuTests.Press(game, "-UIVertical");
            Assert.Equal("applyLanguageButton", MenuTests.Selected);
            Assert.StartsWith("Anwenden", GameObject.Find("applyLanguageButton").GetComponentInChildren<TMP_Text>().text);
            MenuTests.Press(game, "UISubmit");

            Assert.Equal(SystemLanguage.German, Core.Instance.Localizer.Language);
            Assert.Equal(SystemLanguage.German, GameSession.Saves.Settings.gameplaySettings.currentLanguage);
            Assert.Equal("Kameraempfindlichkeit", label.text);
            Assert.Equal("FontGerman", label.font.name);
        }
    }
}
