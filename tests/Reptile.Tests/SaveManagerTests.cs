/*
 * Drives the save manager through real game sessions: boot and login, save, then boot and log in
 * again over the same folders to read everything back. game.Flush waits for queued writes to land
 * before files are checked or the game is rebooted. LocalFile and CloudFile give the paths in the
 * two storage locations. The tests cover first-time user data, save slots and their backups,
 * settings applied at login, recovery from corrupted files, a failed write retried from a popup,
 * and the photo limit.
 */
using System;
using System.IO;
using Reptile;
using Rewired;
using UnityEngine;
using Xunit;

namespace Reptile.Tests
{
    public class SaveManagerTests : IDisposable
    {
        private readonly GameSession game = new GameSession();
        private static SaveManager Saves => GameSession.Saves;

        public void Dispose()
        {
            game.Dispose();
        }

        [Fact]
        public void FirstLoginCreatesTheUserDataAndTheNextLoginReadsItBack()
        {
            // The boot language only seeds new settings: the first login writes German, and the
            // later French boot must not override the saved value.
            game.Boot(SystemLanguage.German);
            game.Login();
            Assert.True(Core.Instance.Platform.User.IsLoggedIn);
            // Settings go to the local folder, while stats and the achievements cache go to the
            // cloud folder. No slot exists until one is created.
            Assert.True(File.Exists(game.LocalFile(SaveManager.SETTINGS_FILE_NAME)));
            Assert.True(File.Exists(game.CloudFile(SaveManager.PLAYER_STATS_FILE_NAME)));
            Assert.True(File.Exists(game.CloudFile(SaveManager.ACHIEVEMENTS_CACHE_FILE_NAME)));
            Assert.False(Saves.HasCurrentSaveSlot);
            SystemLanguage created = Saves.Settings.gameplaySettings.currentLanguage;
            Assert.Equal(SystemLanguage.German, created);

            // One notification carrying 3 must read back as 3 after the reboot, which shows the
            // count survived in the stats file.
            Saves.PlayerStats.photoStats.Notify(PhotoEvent.PHOTO_TAKEN, null, 3);
            Core.Instance.Platform.Achievements.UnlockAchievement((AchievementType)2);
            Saves.SavePlayerStats();
            Saves.SaveAchievementsCache();
            // Flushing before the reboot makes sure the pending writes are on disk when the next
            // session reads the folder.
            game.Flush();

            game.Boot(SystemLanguage.French);
            game.Login();
            Assert.Equal(created, Saves.Settings.gameplaySettings.currentLanguage);
            Assert.Equal(3, Saves.PlayerStats.photoStats.RetrieveStatValue(PhotoEvent.PHOTO_TAKEN));
            Assert.True(Core.Instance.Platform.Achievements.HasUnlockedAchievement((AchievementType)2));

            // The cloud file holds exactly what the serializer wrote, no more.
            MemoryStream written = new MemoryStream();
            // The reloaded stats are serialized again in raw format, so equal bytes also show that
            // the cloud file holds raw data and not compressed data.
            DataSerializerFactory.CreateFormatSerializer(DataSerializerFactory.FormatType.RAW_DATA)
                .Write(written, new SaveTransaction<PlayerStats>(Saves.PlayerStats, "", "", false, DataSerializerFactory.FormatType.RAW_DATA));
            Assert.Equal(written.ToArray(), File.ReadAllBytes(game.CloudFile(SaveManager.PLAYER_STATS_FILE_NAME)));
        }
    
        [Fact]
        public void ASlotIsCreatedPlayedSavedBackedUpFoundAsLastPlayedAndDeleted()
        {
            game.Boot();
            game.Login();
            // Slot 0 is created and flushed first so that it exists on disk. Slot 1 then becomes
            // the current slot and is the one played and saved.
            Saves.CreateNewSaveSlot(0);
            game.Flush();
            Saves.CreateNewSaveSlot(1);
            SaveSlotData slot = Saves.CurrentSaveSlot;
            slot.CurrentStage = Stage.square;
            slot.currentCharacter = Characters.metalHead;
            slot.GetStageProgress(Stage.square).AddRep(40);
            Saves.SaveCurrentSaveSlot();
            // Both the main file and the backup are written; the backup's name adds "_backup" to
            // the slot's file name.
            Saves.SaveCurrentSaveSlotBackup();
            game.Flush();
            Assert.True(File.Exists(game.CloudFile("GameProgress0.brp")));
            Assert.True(File.Exists(game.CloudFile("GameProgress1_backup.brp")));

            game.Boot();
            game.Login();
            // Slot 1, the one saved last, is found as last played, and login has already loaded it
            // as the current slot.
            Assert.Equal(1, Saves.FindLastPlayedSaveSlot().saveSlotId);
            slot = Saves.CurrentSaveSlot;
            Assert.Equal(1, slot.saveSlotId);
            Assert.Equal(Stage.square, slot.CurrentStage);
            Assert.Equal(Characters.metalHead, slot.currentCharacter);
            Assert.Equal(40, slot.GetStageProgress(Stage.square).reputation);

            // Deleting the current slot also clears the current slot and removes both its main and
            // backup files, leaving slot 0 as the last played.
            Saves.DeleteSaveSlot(1);
            game.Flush();
            Assert.False(Saves.HasCurrentSaveSlot);
            Assert.False(Saves.IsSaveSlotOccupied(1));
            Assert.False(File.Exists(game.CloudFile("GameProgress1.brp")));
            Assert.False(File.Exists(game.CloudFile("GameProgress1_backup.brp")));
            Assert.Equal(0, Saves.FindLastPlayedSaveSlot().saveSlotId);
        }
    
        private static Rewired.ControllerMap InGameKeyboardMap()
        {
            // Fetches player 0's keyboard map for the in-game category with layout 0. Each call
            // returns the live map, so after a reboot it shows whatever bindings were loaded.
            return ReInput.players.GetPlayer(0).controllers.maps.GetMap(ControllerType.Keyboard, 0, (int)ControllerMapID.InGame, 0);
        }

        [Fact]
        public void SettingsChangedAreSavedReadBackAtTheNextLoginAndApplied()
        {
            game.Boot();
            game.Login();
            Saves.Settings.audioSettings.masterVolume = 0.2f;
            Saves.Settings.gameplaySettings.currentLanguage = SystemLanguage.German;
            Rewired.ControllerMap map = InGameKeyboardMap();
            // Jump is moved from its default key to K by deleting its element map and creating a
            // new keyboard assignment.
            map.DeleteElementMap(map.GetFirstElementMapWithAction(RewiredConsts.Action.Jump).id);
            map.CreateElementMap(ElementAssignment.KeyboardKeyAssignment(KeyCode.K, ModifierKeyFlags.None, RewiredConsts.Action.Jump, Pole.Positive));
            Saves.SaveSettings();
            game.Flush();

            game.Boot();
            // Before login the saved settings have not been applied yet: the language is still
            // English and Jump is still on Space.
            Assert.Equal(SystemLanguage.English, Core.Instance.Localizer.Language);
            Assert.Equal(KeyCode.Space, InGameKeyboardMap().GetFirstElementMapWithAction(RewiredConsts.Action.Jump).keyCode);
            game.Login();
            Assert.Equal(0.2f, Saves.Settings.audioSettings.masterVolume);
            Core.Instance.AudioSubSystem.GetAudioChannel(AudioChannelID.Master).audioMixer.GetFloat("MasterVolume", out float decibel);
            // The mixer works in decibels, so a linear volume of 0.2 becomes 20·log10(0.2), about
            // −13.979 dB, compared to three decimal places.
            Assert.Equal(20f * MathF.Log10(0.2f), decibel, 3);
            Assert.Equal(SystemLanguage.German, Core.Instance.Localizer.Language);
            Assert.Equal(KeyCode.K, InGameKeyboardMap().GetFirstElementMapWithAction(RewiredConsts.Action.Jump).keyCode);
        }
    
        [Fact]
        public void CorruptedSlotsFallBackToTheirBackupsAndACorruptedSettingsFileIsSetAside()
        {
            game.Boot();
            game.Login();
            Saves.CreateNewSaveSlot(0);
            Saves.CurrentSaveSlot.currentCharacter = Characters.metalHead;
            Saves.SaveCurrentSaveSlotBackup();
            Saves.CreateNewSaveSlot(1);
            Saves.CurrentSaveSlot.currentCharacter = Characters.beat;
            Saves.SaveCurrentSaveSlotBackup();
            game.Flush();
            // Booting again without logging in leaves the files unread, so they can be overwritten
            // before the next login loads them.
            game.Boot();
            // Slot 0 in another format; slot 1 with the right format byte but no valid compressed data.
            File.WriteAllText(game.CloudFile("GameProgress0.brp"), "not a save");
            File.WriteAllBytes(game.CloudFile("GameProgress1.brp"), new byte[] { (byte)DataSerializerFactory.FormatType.COMPRESSED_GAME_DATA, 1, 2, 3 });
            // The settings file is replaced with text that is not valid settings.
            File.WriteAllText(game.CloudFile(SaveManager.SETTINGS_FILE_NAME), "not settings");

            // The login is started without waiting for it, so the test can answer the popup raised
            // over the corrupted data and only then wait for login to finish.
            Func<bool> loggedIn = game.Start(GameSession.LoginRoutine());
            game.AnswerPopup(2);
            Assert.True(game.Wait(loggedIn));
            game.Flush();

            Assert.True(Core.Instance.Platform.User.IsLoggedIn);
            // Both slots come back with the characters saved in their backups, so each corrupted
            // main file was replaced from its backup.
            Assert.Equal(Characters.metalHead, Saves.GetSaveSlotData(0).currentCharacter);
            Assert.Equal(Characters.beat, Saves.GetSaveSlotData(1).currentCharacter);
            // The corrupted settings file is kept under a new name and removed from the cloud
            // folder, and fresh settings are written locally.
            Assert.True(File.Exists(game.CloudFile("GameSettingsCorrupted.brcc")));
            Assert.False(File.Exists(game.CloudFile(SaveManager.SETTINGS_FILE_NAME)));
            Assert.True(File.Exists(game.LocalFile(SaveManager.SETTINGS_FILE_NAME)));
        }
    
        [Fact]
        public void ASaveThatCannotBeWrittenShowsItsPopupOverTheGameAndIsRetriedOnceTheFolderIsWritable()
        {
            // A file stands where the cloud folder should be (permissions do not stop root), from the stage's load on.
            string cloud = null;
            game.NewGame(stage =>
            {
                // The callback may run more than once. The path is fixed on the first call, and
                // the folder is swapped only while it still exists, so later calls change nothing.
                cloud ??= Path.GetDirectoryName(game.CloudFile("x"));
                if (Directory.Exists(cloud))
                {
                    Directory.Move(cloud, cloud + ".aside");
                    File.WriteAllText(cloud, "");
                }
            });
            UIPopup popup = Core.Instance.UIManager.Overlay.popup;
            // The failed write shows its popup while the stage keeps running underneath.
            Assert.True(game.Wait(() => popup.IsEnabled));
            Assert.True(Core.Instance.BaseModule.IsPlayingInStage);

            File.Delete(cloud);
            Directory.Move(cloud + ".aside", cloud);
            // The timestamp is taken after the folder is restored, so a later write time on the
            // slot file shows that the retry wrote it.
            DateTime writable = DateTime.UtcNow;
            game.AnswerPopup(1);
            game.Flush();
            Assert.False(popup.IsEnabled);
            Assert.True(File.GetLastWriteTimeUtc(Path.Combine(cloud, "GameProgress0.brp")) > writable);
        }

        private PhotosManager ListPhotos()
        {
            // Each call builds a fresh manager and waits for it to load the listing, so it sees
            // exactly what is on disk at that moment.
            PhotosManager photos = new PhotosManager();
            photos.Init(GameSession.Storage, Core.Instance.Platform.ErrorHandler, Core.Instance.UIManager, Saves, Core.Instance.Localizer);
            Assert.True(game.Wait(photos.ArePhotosLoaded));
            game.Flush();
            return photos;
        }

        [Fact]
        public void PhotosAreSavedAndListedUpToFifty()
        {
            game.Boot();
            game.Login();
            for (int i = 0; i < PhotosManager.MaxPhotoCount - 1; i++)
            {
                // One-byte files named by index fill storage to one below the limit; for example,
                // i = 7 gives "20000101000007.png".
                File.WriteAllBytes(game.CloudFile("2000010100" + i.ToString("0000") + ".png"), new byte[] { 1 });
            }
            PhotosManager photos = ListPhotos();
            Assert.False(photos.IsPhotoStorageFull());

            // The save into the last free place succeeds and fills storage; the next save is
            // refused and returns false.
            Assert.True(photos.SavePhoto(new RenderTexture(8, 8, 24, RenderTextureFormat.ARGB32), new Vector2Int(8, 8), out Texture2D saved));
            Assert.True(photos.IsPhotoStorageFull());
            Assert.False(photos.SavePhoto(new RenderTexture(8, 8, 24, RenderTextureFormat.ARGB32), new Vector2Int(8, 8), out saved));
            game.Flush();

            // Exactly MaxPhotoCount PNG files end up on disk, and a newly built manager also
            // reports storage as full.
            Assert.Equal(PhotosManager.MaxPhotoCount, Directory.GetFiles(Path.GetDirectoryName(game.CloudFile("x")), "*.png").Length);
            Assert.True(ListPhotos().IsPhotoStorageFull());
        }
    }
}
