/*
 * Checks that the music follows the game from the main menu to the prelude and then into two
 * stages, each test driving one GameSession that it disposes afterwards. GoTo leaves the current
 * stage for the target and waits until that stage is loaded and the host has settled. WaitForTrack
 * then polls the music audio source until the named clip is playing, matching tracks only by clip
 * name.
 */
using System;
using Reptile;
using UnityEngine;
using Xunit;

namespace Reptile.Tests
{
    /// <summary>Music through the audio manager's player and library, as the menus and stages start it.</summary>
    public class MusicTests : IDisposable
    {
        private readonly GameSession game = new GameSession();

        public void Dispose()
        {
            game.Dispose();
        }

        private static AudioSource Music => Core.Instance.musicAudioSource;

        private void WaitForTrack(string name)
        {
            // The failure message pairs the expected name with the clip actually loaded, so a
            // timeout shows which track played instead.
            Assert.True(game.Wait(() => Music.isPlaying && Music.clip != null && Music.clip.name == name, 60), name + " / " + Music.clip?.name);
        }

        private void GoTo(Stage stage)
        {
            Core.Instance.BaseModule.StageManager.ExitCurrentStage(stage);
            Assert.True(game.Wait(() => Core.Instance.BaseModule.CurrentStage == stage && !Core.Instance.BaseModule.IsLoading && Host.GameHost.IsSettled(), 15), Core.Instance.BaseModule.CurrentStage + " " + Core.Instance.BaseModule.IsLoading + " " + Host.GameHost.Screen());
        }

        [Fact]
        public void TheMenuTrackGivesWayToEachStagesTrack()
        {
            MenuTests.ToMainMenu(game);
            WaitForTrack(MusicTrackID.MainMenu_Music.ToString());
            MenuTests.Press(game, "UISubmit", "UISubmit");
            WaitForTrack(MusicTrackID.Prelude_Music.ToString());

            GoTo(Stage.square);
            // The square plays the track of the story's current chapter, so the expected clip name
            // is "Chapter_" followed by that chapter rather than a fixed track ID.
            string chapter = "Chapter_" + Story.GetCurrentObjectiveInfo().chapter;
            WaitForTrack(chapter);

            GoTo(Stage.hideout);
            WaitForTrack(MusicTrackID.Hideout_Mixtape.ToString());
        }
    }
}
