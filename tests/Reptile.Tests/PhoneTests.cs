using System;
using System.Collections.Generic;
using System.IO;
using Reptile.Phone;
using Host;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Xunit;

namespace Reptile.Tests
{
    /// <summary>
    /// The phone the player carries in a new game, driven by the arrow keys as the player drives it; the game logs no error
    /// or exception on the way.
    /// </summary>
    public class PhoneTests : IDisposable
    {
        /// <summary>The errors and exceptions the game logs from the stage's loading on.</summary>
        private List<string> errors = new List<string>();

        public void Dispose()
        {
            Assert.Empty(errors);
        }

        /// <summary>A new game with the phone unlocked, as the story unlocks it after the prelude; the stage also holds what build makes in it.</summary>
        private Phone.Phone Start(GameSession game, Action<Stage> build = null)
        {
            Player player = game.NewGame(stage =>
            {
                errors = GameSession.LoggedErrors();
                build?.Invoke(stage);
            });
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

        /// <summary>Opens the phone (or goes back to its home screen), moves down from the chosen icon to the app's and opens it.</summary>
        private static T Open<T>(GameSession game, Phone.Phone phone) where T : App
        {
            Tap(game, phone.IsOn ? KeyCode.LeftArrow : KeyCode.UpArrow);
            Assert.True(game.Wait(() => phone.IsUsingMinimap));
            AppHomeScreen home = phone.GetAppInstance<AppHomeScreen>();
            int icon = Array.FindIndex(Serialized.Get<HomeScreenApp[]>(home, "m_Apps"), a => a.AppName == typeof(T).Name);
            for (int i = Serialized.Get<int>(home, "m_SelectedApp"); i < icon; i++)
            {
                Tap(game, KeyCode.DownArrow);
            }
            Tap(game, KeyCode.RightArrow);
            T app = phone.GetAppInstance<T>();
            Assert.True(app.gameObject.activeInHierarchy);
            return app;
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

            // Left goes back home, where the map camera renders the map that the screen shows; holding Left a quarter second closes the phone.
            Tap(game, KeyCode.LeftArrow);
            Assert.True(phone.IsUsingMinimap);
            Assert.True(Mapcontroller.Instance.Camera.enabled);
            Assert.Same(Mapcontroller.Instance.Camera.targetTexture, phone.GetAppInstance<AppHomeScreen>().transform.Find("m_Map").GetComponent<RawImage>().texture);
            Hold(game, KeyCode.LeftArrow, 20);
            Assert.True(game.Wait(() => !phone.IsOn && !Screen(phone).activeSelf));
            Assert.False(Mapcontroller.Instance.Camera.enabled);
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
            // With the three a new player has (the first of each size), seven.
            for (int i = 1; i < 5; i++)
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

        /// <summary>The story sends a mail (unlocked, then announced) and waits for its notification to show.</summary>
        private static void Send(GameSession game, AppEmail app, EmailMessage email, GameObject notification)
        {
            SaveData(email).IsUnlocked = true;
            app.PushNotification(email);
            Assert.True(game.Wait(() => notification.activeInHierarchy));
            Assert.Equal("Character 0", notification.GetComponentInChildren<TextMeshProUGUI>().text);
            game.Host.Step(60);
            Assert.False(SaveData(email).HasSeen);
        }

        [Fact]
        public void AMailsNotificationShowsOnTheClosedPhoneAndOnTheHomeScreenAndRightOpensTheMail()
        {
            using GameSession game = new GameSession();
            Phone.Phone phone = Start(game);
            AppEmail app = phone.GetAppInstance<AppEmail>();

            // The closed phone pops up with the sender's name; right opens the mail.
            Send(game, app, (EmailMessage)app.Unlockables[0], phone.transform.Find("PhoneClosed/ClosedPhoneCanvas/NotificationSwiperOuter/AppEmail").gameObject);
            Tap(game, KeyCode.RightArrow);
            Assert.True(game.Wait(() => phone.IsOn && SaveData(app.Unlockables[0]).HasSeen));
            Assert.Same(app.Unlockables[0], Assert.Single(app.Emails));
            Assert.True(app.gameObject.activeInHierarchy);

            // On the home screen the next mail drops in at the top of the screen; right opens it.
            Assert.True(game.Wait(() =>
            {
                Tap(game, KeyCode.LeftArrow);
                return phone.IsUsingMinimap;
            }, 5));
            Send(game, app, (EmailMessage)app.Unlockables[1], phone.transform.Find("PhoneOpen/OpenPhoneCanvas/NotificationMainScreen/NotificationSwiperMain/AppEmail").gameObject);
            Tap(game, KeyCode.RightArrow);
            Assert.True(game.Wait(() => SaveData(app.Unlockables[1]).HasSeen && app.gameObject.activeInHierarchy));
            Assert.Equal(2, app.Emails.Count);
        }

        [Fact]
        public void ACallRingsTheClosedPhoneWithTheCallersNameAndIsPickedUpForItsSequence()
        {
            using GameSession game = new GameSession();
            Phone.Phone phone = Start(game, stage =>
            {
                // A story event of the stage: character 5 calls, then the call's sequence plays.
                PlayableDirector sequence = new GameObject("CallSequence").AddComponent<PlayableDirector>();
                sequence.playableAsset = ScriptableObject.CreateInstance<TimelineAsset>();
                sequence.playOnAwake = false;
                ProgressObject call = Serialized.Set(Serialized.FillData(new GameObject("Call").AddComponent<ProgressObject>()), "uid", "progress-call");
                call.sequenceOnTrigger = sequence;
                call.usePhone = 5;
            });
            UnityEngine.Object.FindObjectOfType<ProgressObject>().Trigger();

            GameObject ringing = phone.transform.Find("PhoneClosed/ClosedPhoneCanvas/NotificationSwiperOuter/AppCall").gameObject;
            Assert.True(game.Wait(() => phone.IsBeingCalled && ringing.activeInHierarchy));
            Assert.Equal("Character 5", ringing.GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Equal("Character 5", phone.GetAppInstance<AppCall>().transform.Find("npcName").GetComponent<TextMeshProUGUI>().text);

            // Right picks up: the phone opens on the call for the sequence, and hangs up and closes after it.
            Tap(game, KeyCode.RightArrow);
            Assert.True(game.Wait(() => phone.GetAppInstance<AppCall>().gameObject.activeInHierarchy && !ringing.activeInHierarchy));
            Assert.True(game.Wait(() => !phone.IsOn && WorldHandler.instance.GetCurrentPlayer().sequenceState == SequenceState.NONE));
            Assert.False(phone.IsBeingCalled);
        }

        [Fact]
        public void ANewPlayersGraffitiAreListedAndOneShowsItsStrokeOrder()
        {
            using GameSession game = new GameSession();
            Phone.Phone phone = Start(game);
            AppGraffiti app = Open<AppGraffiti>(game, phone);

            // A new player has a graffiti of each size with a stroke order, listed by size.
            Assert.Equal(new[] { GraffitiSize.M, GraffitiSize.L, GraffitiSize.XL }, app.GraffitiArt.ConvertAll(g => g.Size));
            Assert.All(app.GraffitiArt, g => Assert.True(g.IsDefault));

            // Down to the XL piece and right: its panel draws its six strokes from the middle target, one stripe a stroke and the last one back.
            Tap(game, KeyCode.DownArrow);
            Tap(game, KeyCode.DownArrow);
            Tap(game, KeyCode.RightArrow);
            Transform info = app.transform.Find("InfoPanel");
            Assert.Equal(app.GraffitiArt[2].Title, info.Find("m_TitleLabel").GetComponent<TextMeshProUGUI>().text);
            AnimatedStripe[] stripes = info.Find("Stripes").GetComponentsInChildren<AnimatedStripe>();
            Transform targets = info.Find("TargetsXL");
            Assert.Equal(7, stripes.Length);
            for (int i = 0; i < stripes.Length; i++)
            {
                Assert.Equal(((RectTransform)targets.GetChild(i)).anchoredPosition, stripes[i].RectTransform().anchoredPosition);
            }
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

            // The album lists it and selects it; Delete asks, and No (right of Yes) keeps it.
            Transform album = Open<AppPhotos>(game, phone).transform.Find("PhotosAlbumMenu");
            TextMeshProUGUI count = album.Find("photoCountDisplayText").GetComponent<TextMeshProUGUI>();
            Image thumbnail = album.Find("Photos/Photo0/thumbnailImage").GetComponent<Image>();
            Assert.True(game.Wait(() => thumbnail.enabled && count.text == "1/50"));
            GameObject prompt = album.Find("DeletionPrompt").gameObject;
            ReInput.controllers.Keyboard.Press(KeyCode.Delete);
            game.Host.Step(3);
            string[] options = Array.ConvertAll(prompt.GetComponentsInChildren<TextMeshProMenuButton>(), b => b.GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Equal(new[] { "Yesss", "No" }, options);
            ReInput.controllers.Keyboard.Press(KeyCode.RightArrow);
            game.Host.Step(3);
            ReInput.controllers.Keyboard.Press(KeyCode.Return);
            Assert.True(game.Wait(() => !prompt.activeSelf));
            game.Host.Step(30);
            Assert.Single(Directory.GetFiles(cloud, "*.png"));
            Assert.Equal("1/50", count.text);

            // Asked again, Enter says yes.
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
