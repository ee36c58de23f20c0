using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Host;
using Reptile;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Reptile.Tests
{
    public class SaveManagerTests : IDisposable
    {
        private string data = Directory.CreateTempSubdirectory().FullName;
        private GameHost host;

        private static SaveManager Saves => Core.Instance.SaveManager;
        private static AStorage Storage => Core.Instance.Platform.Storage;
        private string LocalFile(string name) => Path.Combine(data, "SaveData", name);
        private string CloudFile(string name) => Path.Combine(Directory.GetDirectories(Path.Combine(data, "SteamCloud"))[0], name);

        /// <summary>The game quits as the engine quits it: OnApplicationQuit saves, then the world is destroyed.</summary>
        public void Dispose()
        {
            host?.Quit();
        }

        /// <summary>Starts the game as the host does (after quitting the one running) and runs it to the title.</summary>
        private void Boot(SystemLanguage language = SystemLanguage.English)
        {
            Dispose();
            string streaming = Path.Combine(data, "StreamingAssets");
            if (!Directory.Exists(streaming))
            {
                // The game's data, with a second language to switch to.
                CopyFolder(GameHost.DefaultStreamingAssets, streaming);
                File.Copy(Path.Combine(streaming, "Localization", "English.fods"), Path.Combine(streaming, "Localization", "German.fods"));
            }
            host = GameHost.Start(data, streaming, language);
            host.Settle();
            Assert.True(Core.Instance.IsCoreInitialized);
        }

        private static void CopyFolder(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>Runs frames until the condition holds; the storage thread works in real time.</summary>
        private bool Wait(Func<bool> condition, double seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                host.Step();
                Thread.Sleep(2);
            }
            return condition();
        }

        /// <summary>Waits until every queued transaction and every save has finished.</summary>
        private void Flush()
        {
            bool ok = Wait(() => !Storage.IsAnyTransactionPending && !Storage.IsBusy && !Saves.IsSaving);
            if (!ok) Console.WriteLine(Storage.GetSubSystemInformation() + " saving " + Saves.IsSaving + " alive " + Storage.IsAllowedToDoFileOperations);
            Assert.True(ok);
        }

        /// <summary>The login as BaseModule runs it: the platform login, then the five user-data loaders.</summary>
        private void Login()
        {
            bool done = false;
            Core.Instance.StartCoroutine(Login(Core.Instance.Platform.User, () => done = true));
            Assert.True(Wait(() => done));
            Flush();
        }

        private static IEnumerator Login(AUser user, Action done)
        {
            yield return user.LoginASync();
            yield return user.LoadUserSaveData();
            done();
        }

        [Fact]
        public void FirstLoginCreatesTheUserDataAndTheNextLoginReadsItBack()
        {
            Boot(SystemLanguage.German);
            Login();
            Assert.True(Core.Instance.Platform.User.IsLoggedIn);
            Assert.True(File.Exists(LocalFile(SaveManager.SETTINGS_FILE_NAME)));
            Assert.True(File.Exists(CloudFile(SaveManager.PLAYER_STATS_FILE_NAME)));
            Assert.True(File.Exists(CloudFile(SaveManager.ACHIEVEMENTS_CACHE_FILE_NAME)));
            Assert.False(Saves.HasCurrentSaveSlot);
            SystemLanguage created = Saves.Settings.gameplaySettings.currentLanguage;
            Assert.Equal(SystemLanguage.German, created);

            Saves.PlayerStats.photoStats.Notify(PhotoEvent.PHOTO_TAKEN, null, 3);
            Core.Instance.Platform.Achievements.UnlockAchievement((AchievementType)2);
            Saves.SavePlayerStats();
            Saves.SaveAchievementsCache();
            Flush();

            Boot(SystemLanguage.French);
            Login();
            Assert.Equal(created, Saves.Settings.gameplaySettings.currentLanguage);
            Assert.Equal(3, Saves.PlayerStats.photoStats.RetrieveStatValue(PhotoEvent.PHOTO_TAKEN));
            Assert.True(Core.Instance.Platform.Achievements.HasUnlockedAchievement((AchievementType)2));

            // The cloud file holds exactly what the serializer wrote, no more.
            MemoryStream written = new MemoryStream();
            DataSerializerFactory.CreateFormatSerializer(DataSerializerFactory.FormatType.RAW_DATA)
                .Write(written, new SaveTransaction<PlayerStats>(Saves.PlayerStats, "", "", false, DataSerializerFactory.FormatType.RAW_DATA));
            Assert.Equal(written.ToArray(), File.ReadAllBytes(CloudFile(SaveManager.PLAYER_STATS_FILE_NAME)));
        }
    
        [Fact]
        public void ASlotIsCreatedPlayedSavedBackedUpFoundAsLastPlayedAndDeleted()
        {
            Boot();
            Login();
            Saves.CreateNewSaveSlot(0);
            Flush();
            Saves.CreateNewSaveSlot(1);
            SaveSlotData slot = Saves.CurrentSaveSlot;
            slot.CurrentStage = Stage.square;
            slot.currentCharacter = Characters.metalHead;
            slot.GetStageProgress(Stage.square).AddRep(40);
            Saves.SaveCurrentSaveSlot();
            Saves.SaveCurrentSaveSlotBackup();
            Flush();
            Assert.True(File.Exists(CloudFile("GameProgress0.brp")));
            Assert.True(File.Exists(CloudFile("GameProgress1_backup.brp")));

            Boot();
            Login();
            Assert.Equal(1, Saves.FindLastPlayedSaveSlot().saveSlotId);
            slot = Saves.CurrentSaveSlot;
            Assert.Equal(1, slot.saveSlotId);
            Assert.Equal(Stage.square, slot.CurrentStage);
            Assert.Equal(Characters.metalHead, slot.currentCharacter);
            Assert.Equal(40, slot.GetStageProgress(Stage.square).reputation);

            Saves.DeleteSaveSlot(1);
            Flush();
            Assert.False(Saves.HasCurrentSaveSlot);
            Assert.False(Saves.IsSaveSlotOccupied(1));
            Assert.False(File.Exists(CloudFile("GameProgress1.brp")));
            Assert.False(File.Exists(CloudFile("GameProgress1_backup.brp")));
            Assert.Equal(0, Saves.FindLastPlayedSaveSlot().saveSlotId);
        }
    }
}
