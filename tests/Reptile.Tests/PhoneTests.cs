using System;
using System.IO;
using Reptile.Phone;
using Host;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Reptile.Tests
{
    /// <summary>The phone the player carries in a new game, driven by the arrow keys as the player drives it.</summary>
    public class PhoneTests
    {
        /// <summary>A new game with the phone unlocked, as the story unlocks it after the prelude; the stage also holds what build makes in it.</summary>
        private static Phone.Phone Start(GameSession game, Action<Stage> build = null)
        {
            Player player = game.NewGame(build);
            player.LockPhone(false);
            // The phone starts by closing: it takes input once its screen is off.
            Assert.True(game.Wait(() => !Screen(player.phone).activeSelf));
            return player.phone;
        }

        private static GameObject Screen(Phone.Phone phone) => phone.GetAppInstance<AppHomeScreen>().transform.parent.gameObject;

        /// <summary>Presses the arrow key for one frame; the phone reads its release on the next.</summary>
        private static void Tap(GameSession game, KeyCode key)
        {
            ReInput.controllers.Keyboard.Press(key);
            game.Host.Step(3);
        }

        /// <summary>Holds the arrow key down for the given frames, then lets go.</summary>
        private static void Hold(GameSession game, KeyCode key, int frames)
        {
            ReInput.controllers.Keyboard.SetKey(key, true);
            game.Host.Step(frames);
            ReInput.controllers.Keyboard.SetKey(key, false);
            game.Host.Step(2);
        }

        private static T Open<T>(GameSession game, Phone.Phone phone) where T : App
        {
            Tap(game, KeyCode.UpArrow);
            Assert.True(game.Wait(() => phone.IsOn));
            phone.OpenApp(typeof(T));
            return phone.GetAppInstance<T>();
        }

        [Fact]
        public void ThePhoneOpensToTheHomeScreenOpensTheChosenAppAndCloses()
        {
            using GameSession game = new GameSession();
            Phone.Phone phone = Start(game);
            Assert.False(phone.IsOn);

            Tap(game, KeyCode.UpArrow);
            Assert.True(game.Wait(() => phone.IsOn));
            Assert.True(phone.IsUsingMinimap);

            // The second icon is the music player: down picks it, releasing right opens it.
            Tap(game, KeyCode.DownArrow);
            Tap(game, KeyCode.RightArrow);
            Assert.True(phone.GetAppInstance<AppMusicPlayer>().gameObject.activeSelf);
            Assert.False(phone.IsUsingMinimap);

            // Left goes back home; holding it a quarter second closes the phone.
            Tap(game, KeyCode.LeftArrow);
            Assert.True(phone.IsUsingMinimap);
            Hold(game, KeyCode.LeftArrow, 20);
            Assert.True(game.Wait(() => !phone.IsOn && !Screen(phone).activeSelf));
        }

        [Fact]
        public void TheMusicPlayerListsTheUnlockedTracksPlaysTheChosenOneShufflesAndSkips()
        {
            using GameSession game = new GameSession();
            Phone.Phone phone = Start(game);
            AppMusicPlayer app = phone.GetAppInstance<AppMusicPlayer>();
            for (int i = 0; i < 6; i++)
            {
                Core.Instance.Platform.User.GetUnlockableSaveDataFor(app.Unlockables[i]).IsUnlocked = true;
            }
            // A stage's music queues its chapter track, then every unlocked one.
            IMusicPlayer music = app.GameMusicPlayer;
            Assert.True(game.Wait(() => music.IsPlaying));
            music.RefreshMusicQueueForStage(Core.Instance.chapterMusic, null, Stage.square);
            Assert.Equal(7, music.AmountOfTracks);
            Open<AppMusicPlayer>(game, phone);

            // Five rows down the list has scrolled by one; releasing right plays the sixth track.
            for (int i = 0; i < 5; i++)
            {
                Tap(game, KeyCode.DownArrow);
            }
            Tap(game, KeyCode.RightArrow);
            Assert.Equal(5, music.CurrentTrackIndex);
            Assert.Same(app.Unlockables[4], music.GetMusicTrack(5));
            Assert.True(Core.Instance.Platform.User.GetUnlockableSaveDataFor(app.Unlockables[4]).HasSeen);
            Assert.True(game.Wait(() => Core.Instance.musicAudioSource.isPlaying && Core.Instance.musicAudioSource.clip == ((MusicTrack)app.Unlockables[4]).AudioClip));

            // A notification of the track in row four moves the scrolled list there.
            app.OpenContent(music.GetMusicTrack(3), true);
            Tap(game, KeyCode.RightArrow);
            Assert.Equal(3, music.CurrentTrackIndex);

            // Up to the top row and once more: the shuffle control, which right turns on.
            for (int i = 0; i < 4; i++)
            {
                Tap(game, KeyCode.UpArrow);
            }
            Tap(game, KeyCode.RightArrow);
            Assert.True(music.GetShuffle());

            // At the end of the track the player goes on to another one.
            Assert.True(game.Wait(() => Core.Instance.musicAudioSource.clip == music.GetMusicTrack(3).AudioClip));
            Core.Instance.musicAudioSource.time = music.GetMusicTrack(3).AudioClip.length - 0.05f;
            Assert.True(game.Wait(() => music.CurrentTrackIndex != 3 && Core.Instance.musicAudioSource.isPlaying));
        }

        private static UnlockableSaveData SaveData(AUnlockable unlockable) => Core.Instance.Platform.User.GetUnlockableSaveDataFor(unlockable);

        [Fact]
        public void TheGraffitiAppListsTheUnlockedGraffitiAndMovesToOne()
        {
            using GameSession game = new GameSession();
            Phone.Phone phone = Start(game);
            AppGraffiti app = phone.GetAppInstance<AppGraffiti>();
            for (int i = 0; i < 7; i++)
            {
                SaveData(app.Unlockables[i]).IsUnlocked = true;
            }
            Open<AppGraffiti>(game, phone);
            Assert.Equal(7, app.GraffitiArt.Count);
            Assert.DoesNotContain(app.Unlockables[7], app.GraffitiArt);

            // Two rows down, releasing right opens the third graffiti and marks it seen.
            Tap(game, KeyCode.DownArrow);
            Tap(game, KeyCode.DownArrow);
            Tap(game, KeyCode.RightArrow);
            Assert.True(SaveData(app.GraffitiArt[2]).HasSeen);
            Assert.False(SaveData(app.GraffitiArt[1]).HasSeen);

            // A notification of the last one moves the list to it, past the rows shown.
            Tap(game, KeyCode.LeftArrow);
            app.OpenContent(app.GraffitiArt[6], true);
            Assert.True(SaveData(app.GraffitiArt[6]).HasSeen);
            Assert.False(SaveData(app.GraffitiArt[5]).HasSeen);
        }

        [Fact]
        public void ANewEmailIsShownUnreadThenReadWhenItsNotificationIsOpened()
        {
            using GameSession game = new GameSession();
            Phone.Phone phone = Start(game);
            AppEmail app = phone.GetAppInstance<AppEmail>();
            EmailMessage email = (EmailMessage)app.Unlockables[0];
            SaveData(email).IsUnlocked = true;

            // The story sends the mail; the closed phone pops up and right opens it.
            app.PushNotification(email);
            game.Host.Step(60);
            Assert.False(SaveData(email).HasSeen);
            Tap(game, KeyCode.RightArrow);
            Assert.True(game.Wait(() => phone.IsOn && SaveData(email).HasSeen));
            Assert.Same(email, Assert.Single(app.Emails));
            Assert.True(app.gameObject.activeInHierarchy);
        }

        [Fact]
        public void TheFortuneAppCracksOneCookieADayAndKeepsIt()
        {
            using GameSession game = new GameSession();
            Phone.Phone phone = Start(game);
            AppFortune app = Open<AppFortune>(game, phone);

            // The first button cracks the cookie: the day and the fortune are kept in the slot.
            game.Host.Step(15);
            Tap(game, KeyCode.RightArrow);
            SaveSlotData slot = Core.Instance.SaveManager.CurrentSaveSlot;
            Assert.True(game.Wait(() => slot.fortuneLastCrack.Date == DateTime.Now.Date));
            Assert.Equal(!slot.lastFortuneWasRare, SaveData(app.Unlockables[slot.lastFortune]).IsUnlocked);

            // A second cookie the same day is refused.
            Array.ForEach(app.Unlockables, f => SaveData(f).IsUnlocked = false);
            app.ShowFortune();
            game.Host.Step(5);
            Assert.DoesNotContain(app.Unlockables, f => SaveData(f).IsUnlocked);
        }

        [Fact]
        public void TheCameraTakesAPhotoThatThePhotosAppListsAndDeletes()
        {
            using GameSession game = new GameSession();
            Phone.Phone phone = Start(game);
            Open<AppCamera>(game, phone);

            // Releasing right shoots: the frame is written to the (flat) cloud storage.
            Tap(game, KeyCode.RightArrow);
            string cloud = Path.GetDirectoryName(game.CloudFile("photo"));
            Assert.True(game.Wait(() => Directory.GetFiles(cloud, "*.png").Length == 1));

            // The album lists it and selects it; Delete asks, Enter says yes.
            Tap(game, KeyCode.LeftArrow);
            phone.OpenApp(typeof(AppPhotos));
            Transform album = phone.GetAppInstance<AppPhotos>().transform.Find("PhotosAlbumMenu");
            TextMeshProUGUI count = album.Find("photoCountDisplayText").GetComponent<TextMeshProUGUI>();
            Image thumbnail = album.Find("Photos/Photo0/thumbnailImage").GetComponent<Image>();
            Assert.True(game.Wait(() => thumbnail.enabled && count.text == "1/50"));
            ReInput.controllers.Keyboard.Press(KeyCode.Delete);
            game.Host.Step(3);
            ReInput.controllers.Keyboard.Press(KeyCode.Return);
            Assert.True(game.Wait(() => count.text == "0/50" && !thumbnail.enabled));
            Assert.Empty(Directory.GetFiles(cloud, "*.png"));
        }

        [Fact]
        public void TheBombEaterRunsARoundUntilABombAndKeepsTheHighScore()
        {
            using GameSession game = new GameSession();
            Phone.Phone phone = Start(game);
            AppBombEater app = Open<AppBombEater>(game, phone);
            Transform content = app.transform.Find("GameScreen/Content");
            RectTransform player = (RectTransform)content.Find("Player");
            TextMeshProUGUI score = app.transform.Find("currentScoreField").GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI best = app.transform.Find("highScoreFieldGameOver").GetComponent<TextMeshProUGUI>();
            GameObject gameOver = app.transform.Find("gameoverScreen").gameObject;

            // Right starts a round and held rushes it; coins and bombs come at random, and the player steers into the first bomb.
            game.Host.Step(15);
            ReInput.controllers.Keyboard.SetKey(KeyCode.RightArrow, true);
            Assert.True(game.Wait(() =>
            {
                RectTransform bomb = Array.Find(content.GetComponentsInChildren<RectTransform>(), b => b.name == "Bomb(Clone)" && b.anchoredPosition.x > player.anchoredPosition.x);
                if (bomb != null && Mathf.Abs(bomb.anchoredPosition.y - player.anchoredPosition.y) > 1f)
                {
                    Tap(game, bomb.anchoredPosition.y > player.anchoredPosition.y ? KeyCode.UpArrow : KeyCode.DownArrow);
                }
                return gameOver.activeSelf;
            }, 60));
            ReInput.controllers.Keyboard.SetKey(KeyCode.RightArrow, false);

            // The round's score (as last shown) is kept as the slot's best and shown on the game-over screen.
            Assert.Equal(score.text, Core.Instance.SaveManager.CurrentSaveSlot.bombEaterHighscore.ToString("000000"));
            Assert.Equal(score.text, best.text);
        }

        [Fact]
        public void TheMapOnTheHomeScreenShowsThePlayersPinAndTheObjectivesPin()
        {
            using GameSession game = new GameSession();
            Phone.Phone phone = Start(game, stage =>
            {
                // The player comes in away from the origin; the stage holds a target of the current story objective.
                GameObject.Find("PlayerSpawner").transform.position = new Vector3(12f, 0f, -7f);
                GraffitiSpot target = Serialized.Set(Serialized.FillData(new GameObject("Target").AddComponent<GraffitiSpot>()), "uid", "spot-target");
                target.transform.position = new Vector3(40f, 2f, 25f);
                target.beTargetForObjective = Story.GetCurrentObjectiveInfo().id;
            });
            Tap(game, KeyCode.UpArrow);
            Assert.True(game.Wait(() => phone.IsUsingMinimap));

            // The player's pin follows the player (falling, with no ground under the stage); the objective's pin stands on the target.
            Mapcontroller map = Mapcontroller.Instance;
            Assert.Equal(WorldHandler.instance.GetCurrentPlayer().transform.position, map.transform.Find("m_PlayerIndicator").localPosition);
            MapPin pin = Assert.Single(map.GetComponentsInChildren<MapPin>());
            Assert.Equal(new Vector3(40f, 2f, 25f), pin.transform.localPosition);
        }
    }
}
