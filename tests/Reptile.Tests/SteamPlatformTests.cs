/*
 * Exercises the Steam-backed platform that Core builds at game start, through its storage,
 * achievements and DLC checks. Each test starts a game host, calls platform methods that return
 * transactions, and steps the host until they finish. It then reads the result from the
 * transaction and checks Steam's own side with Steamworks calls. The storage tests write, read,
 * list, rename and delete save files with the local flag both off and on. The achievement tests
 * follow an unlock to Steam, into the saved cache, and through the reconcile done at login.
 */
using System;
using System.IO;
using System.Reflection;
using Host;
using Reptile;
using Steamworks;
using UnityEngine;
using Xunit;
using static Reptile.Tests.InputTests;

namespace Reptile.Tests
{
    /// <summary>The Steam platform as Core creates it: cloud and local storage, achievements, DLC.</summary>
    public class SteamPlatformTests
    {
        /// <summary>
        /// Every save and load in this class passes this one format, so a load always decodes data
        /// in the encoding its save used.
        /// </summary>
        private const DataSerializerFactory.FormatType Format = DataSerializerFactory.FormatType.COMPRESSED_GAME_DATA;

        /// <summary>
        /// Steps the game until the transaction reports IsDone, then hands the same object back.
        /// Callers can then read IsSuccess, Status, Data or DirectoryFileNames in one expression.
        /// Wait comes from InputTests through the static using.
        /// </summary>
        private static T Done<T>(GameHost game, T transaction) where T : ATransaction
        {
            Wait(game, () => transaction.IsDone);
            return transaction;
        }

        [Fact]
        public void ASaveGoesToTheCloudAndToDiskIsListedReadBackAndDeleted()
        {
            GameHost game = StartGame();
            AStorage storage = Core.Instance.Platform.Storage;
            StageProgress progress = new StageProgress(Stage.square);
            progress.AddRep(120);

            // Runs once with the local flag off and once with it on. In each round the 120 rep
            // added above must survive a save and a load.
            foreach (bool local in new[] { false, true })
            {
                Assert.True(Done(game, storage.SaveDataAtStorage(progress, "square.brs", "SaveData", local, Format)).IsSuccess);
                LoadTransaction<StageProgress> load = Done(game, storage.LoadDataFromStorage(new StageProgress(), "square.brs", "SaveData", local, Format));
                Assert.True(load.IsSuccess);
                Assert.Equal(120, load.Data.reputation);
            }
            // Once both rounds are done, the listing must name the file, and a copy must sit under
            // persistentDataPath/SaveData.
            Assert.Contains("square.brs", Done(game, storage.GetDirectoryInfoFromStorage("SaveData")).DirectoryFileNames);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "SaveData", "square.brs")));

            foreach (bool local in new[] { false, true })
            {
                // After a delete in a mode, a load in that same mode must report FILE_NOT_FOUND
                // rather than return old data.
                Assert.True(Done(game, storage.DeleteDataFromStorage("square.brs", "SaveData", local)).IsSuccess);
                Assert.Equal(ATransaction.TransactionStatus.FILE_NOT_FOUND,
                    Done(game, storage.LoadDataFromStorage(new StageProgress(), "square.brs", "SaveData", local, Format)).Status);
            }
            // Both deletes together must leave the directory empty, so neither copy outlives its
            // delete.
            Assert.Empty(Done(game, storage.GetDirectoryInfoFromStorage("SaveData")).DirectoryFileNames);
        }

        [Fact]
        public void AnAchievementUnlockedIsStoredOnSteamReportedAndKeptInTheCache()
        {
            GameHost game = StartGame();
            Achievements achievements = Core.Instance.Platform.Achievements;
            // What the game does once the user's login finishes: Steam's stats are requested.
            achievements.AchievementsInit(Core.Instance.Platform.User);
            SaveManager saveManager = Core.Instance.SaveManager;
            string stored = null;
            // Records the name Steam reports when it stores an achievement. It stays null until
            // that callback fires.
            Callback<UserAchievementStored_t>.Create(c => stored = c.m_rgchAchievementName);

            achievements.UnlockAchievement(AchievementType.InTheFlow);
            // The assertions below expect Steam to have stored the unlock and reported it within
            // these two host steps.
            game.Step(2);
            Assert.Equal("ACH_INTHEFLOW", stored);
            Assert.True(SteamUserStats.GetAchievement("ACH_INTHEFLOW", out bool onSteam) && onSteam);
            bool? reported = null;
            // RetrieveAchievement is a coroutine that answers through its callback.
            // Assert.True(null) fails, so the check also proves the callback ran within the step.
            Core.Instance.StartCoroutine(achievements.RetrieveAchievement(AchievementType.InTheFlow, (type, unlocked) => reported = unlocked));
            game.Step();
            Assert.True(reported);

            // Writes the cache, waits until saving is over, then clears the in-memory library.
            // After that, only loading the cache can make HasUnlockedAchievement true again, which
            // proves the unlock was persisted.
            saveManager.SaveAchievementsCache();
            Wait(game, () => !saveManager.IsSaving);
            achievements.ResetAchievementLibrary();
            Assert.False(achievements.HasUnlockedAchievement(AchievementType.InTheFlow));
            Assert.True(Done(game, saveManager.LoadAchievementsCache()).IsSuccess);
            Assert.True(achievements.HasUnlockedAchievement(AchievementType.InTheFlow));
        }

        [Fact]
        public void TheCharacterDlcIsNotOwnedSoASavedDlcCharacterPlaysAsMetalHead()
        {
            GameHost game = StartGame();
            SaveManager saveManager = Core.Instance.SaveManager;
            BaseModule baseModule = Core.Instance.BaseModule;
            // Reads BaseModule's private serialized characterDownloadableContent field, the DLC
            // item handed to GetPlayerCharacter.
            DownloadableContentItem characterDlc = Serialized.Get<DownloadableContentItem>(baseModule, "characterDownloadableContent");
            saveManager.CreateNewSaveSlot(0);
            // The saved slot picks skate, the character the test expects the unowned DLC to
            // override.
            saveManager.CurrentSaveSlot.currentCharacter = Characters.skate;

            // The stage's manager as BaseModule makes it, and its own choice of the character to spawn.
            StageManager stageManager = new StageManager(saveManager, baseModule, Core.Instance.Assets, Core.Instance.GameInput,
                Core.Instance.chapterMusic, Core.Instance.Platform.Achievements, Core.Instance.Platform.DownloadableContent);
            // Unhooks this manager's OnExitTriggerHit from Player's static event, so the extra
            // manager built only for this test is not left listening for exits.
            typeof(Player).GetEvent("OnExitTriggerHit").RemoveEventHandler(null,
                Delegate.CreateDelegate(typeof(Action<Player, StageTransition>), stageManager, "OnExitTriggerHit"));
            MethodInfo getPlayerCharacter = typeof(StageManager).GetMethod("GetPlayerCharacter", BindingFlags.Instance | BindingFlags.NonPublic);
            // GetPlayerCharacter is private, so it is reached by reflection. The lambda calls it
            // afresh each time, so it sees the ownership change made below.
            Func<Characters> playerCharacter = () => (Characters)getPlayerCharacter.Invoke(stageManager, new object[] { characterDlc });

            Assert.Equal(Characters.metalHead, playerCharacter());
            // The fallback to metalHead is made only at play time: the saved slot still says
            // skate.
            Assert.Equal(Characters.skate, saveManager.CurrentSaveSlot.currentCharacter);
            // Marks the DLC's Steam app id as owned. The same call then yields the saved skate.
            SteamApps.MarkDlcOwnedForTest(new AppId_t(characterDlc.SteamAppID));
            Assert.Equal(Characters.skate, playerCharacter());
        }

        [Fact]
        public void AnEmptyCloudFileIsCorruptedAndIsKeptUnderANewNameWhenRenamed()
        {
            GameHost game = StartGame();
            AStorage storage = Core.Instance.Platform.Storage;
            // Writes a zero-length file straight to the Steam cloud, past the storage layer. The
            // load must therefore find the file yet report CORRUPTED_DATA.
            SteamRemoteStorage.FileWriteAsync("square.brs", new byte[0], 0);

            LoadTransaction<StageProgress> load = Done(game, storage.LoadDataFromStorage(new StageProgress(), "square.brs", "SaveData", false, Format));
            Assert.Equal(ATransaction.TransactionStatus.CORRUPTED_DATA, load.Status);
            // What the corrupted-data error does when the player keeps the file.
            Assert.True(Done(game, storage.RenameFile(load.FullPath, Path.Combine("SaveData", "squareCorrupted.brcc"))).IsSuccess);
            // Only the new name is listed after the rename, so the corrupt file was moved, not
            // copied.
            Assert.Equal(new[] { "squareCorrupted.brcc" }, Done(game, storage.GetDirectoryInfoFromStorage("SaveData")).DirectoryFileNames);

            // A delete of the old name finds nothing there any more.
            Assert.Equal(ATransaction.TransactionStatus.FILE_NOT_FOUND, Done(game, storage.DeleteDataFromStorage("square.brs", "SaveData", false)).Status);
        }

        [Fact]
        public void AtLoginSteamAndTheLocalAchievementsAreReconciledBothWays()
        {
            GameHost game = StartGame();
            Achievements achievements = Core.Instance.Platform.Achievements;
            achievements.AchievementsInit(Core.Instance.Platform.User);
            // The first init and one step let the initial stats request finish before the two
            // sides are made to differ.
            game.Step();
            // Nice was unlocked on Steam only (another machine); InTheFlow only in the local cache.
            SteamUserStats.SetAchievement("ACH_NICE");
            // Unlocks straight in Core's private achievementLibrary, so only the local side knows
            // of InTheFlow.
            Serialized.Get<AchievementLibrary>(Core.Instance, "achievementLibrary").UnlockAchievement((int)AchievementType.InTheFlow);

            // A second init must pull Nice from Steam into the local state and push InTheFlow up
            // to Steam.
            achievements.AchievementsInit(Core.Instance.Platform.User);
            game.Step(2);
            Assert.True(achievements.HasUnlockedAchievement(AchievementType.Nice));
            Assert.True(SteamUserStats.GetAchievement("ACH_INTHEFLOW", out bool onSteam) && onSteam);
        }
    }
}
