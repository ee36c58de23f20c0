using System;
using System.Collections.Generic;

namespace Reptile
{
	/// <summary>
	/// Holds the user's settings, save slots, slot settings, player stats and achievements cache,
	/// and turns every load, save, reset and delete of them into storage transactions. Save slots,
	/// slot settings, stats and the achievements cache live in the cloud under "SaveData"; the
	/// settings live on local disk (an older cloud copy is moved there by the settings loader).
	/// </summary>
	public class SaveManager : IInterruptable, IDisposable
	{
		#region Constants
		public const int FIRST_SLOT_INDEX = 0;
		public const string SAVE_DATA_DIRECTORY = "SaveData";
		public const string SETTINGS_FILE_NAME = "GameSettings.brs";
		public const string SAVE_SLOT_SETTINGS_FILE_NAME = "SaveSlotSettings.brs";
		public const string PLAYER_STATS_FILE_NAME = "PlayerStats.brs";
		public const string ACHIEVEMENTS_CACHE_FILE_NAME = "AchievementsCache.brs";
		private const DataSerializerFactory.FormatType SETTINGS_FORMAT = DataSerializerFactory.FormatType.RAW_DATA;
		#endregion

		private AStorage storage;
		private UIManager uiManager;
		private AErrorHandler errorHandler;
		private AchievementLibrary achievementLibrary;
		private SaveSlotHandler saveSlotHandler;
		private SettingsData settings;
		private SaveSettingsData saveSlotSettings;
		private PlayerStats playerStats;
		private AchievementsCache achievementsCache;
		/// <summary>
		/// Transactions started here or handed in by the loaders, until they finish.
		/// </summary>
		private List<ATransaction> trackedTransactions = new List<ATransaction>();
		/// <summary>
		/// Failed saves waiting on the answer to the error shown for the first of them.
		/// </summary>
		private List<ATransaction> failedSaves = new List<ATransaction>();
		private IError shownError;

		public SaveManager(AStorage storage, UIManager uiManager, AErrorHandler errorHandler, AchievementLibrary achievementLibrary)
		{
			this.storage = storage;
			this.uiManager = uiManager;
			this.errorHandler = errorHandler;
			this.achievementLibrary = achievementLibrary;
			saveSlotHandler = new SaveSlotHandler(storage);
			settings = new SettingsData();
			saveSlotSettings = new SaveSettingsData();
			playerStats = new PlayerStats();
			achievementsCache = new AchievementsCache(achievementLibrary);
		}

		public SettingsData Settings => settings;
		public PlayerStats PlayerStats => playerStats;
		public SaveSlotData CurrentSaveSlot => saveSlotHandler.CurrentSaveSlot;
		public bool HasCurrentSaveSlot => CurrentSaveSlot != null;

		/// <summary>
		/// True while a save started here has not finished.
		/// </summary>
		public bool IsSaving
		{
			get
			{
				lock (trackedTransactions)
				{
					trackedTransactions.RemoveAll(transaction => transaction.IsDone && !transaction.IsScheduledForReset);
					return trackedTransactions.Exists(transaction => transaction.GetType().IsGenericType
						&& transaction.GetType().GetGenericTypeDefinition() == typeof(SaveTransaction<>));
				}
			}
		}

		public void Dispose()
		{
			saveSlotHandler.Dispose();
			playerStats.Dispose();
			storage = null;
			InterruptWork();
		}

		/// <summary>
		/// The error handler drops its pending errors too, so the failed saves are dropped with
		/// them.
		/// </summary>
		public void InterruptWork()
		{
			lock (trackedTransactions)
			{
				trackedTransactions.Clear();
			}
			lock (failedSaves)
			{
				failedSaves.Clear();
				shownError = null;
			}
		}

		public void AddLoadTransactionToTracker(ATransaction transaction)
		{
			Track(transaction);
		}

		private T Track<T>(T transaction) where T : ATransaction
		{
			if (transaction != null)
			{
				lock (trackedTransactions)
				{
					trackedTransactions.Add(transaction);
				}
			}
			return transaction;
		}

		/// <summary>
		/// A save that fails goes to the error handler, whose popup shows over the game as the
		/// photos' do; saves that fail while that popup is up wait on the same answer.
		/// </summary>
		private void TrackSave(ATransaction transaction)
		{
			if (Track(transaction) != null)
			{
				transaction.OnTransactionDone += SaveTransaction_OnTransactionDone;
			}
		}

		/// <summary>
		/// Raised on the storage thread.
		/// </summary>
		private void SaveTransaction_OnTransactionDone(ATransaction saveTransaction)
		{
			saveTransaction.OnTransactionDone -= SaveTransaction_OnTransactionDone;
			if (storage == null || saveTransaction.IsSuccess)
			{
				return;
			}
			if (saveTransaction.Status == ATransaction.TransactionStatus.RETRY)
			{
				RetryFailedSave(saveTransaction);
				return;
			}
			lock (failedSaves)
			{
				failedSaves.Add(saveTransaction);
				if (shownError != null)
				{
					return;
				}
				shownError = errorHandler.HandleSaveTransactionError(saveTransaction, uiManager.Overlay);
				if (shownError == null)
				{
					UnityEngine.Debug.Log("Save manager received no error to handle! Save status: " + saveTransaction.Status);
					failedSaves.Clear();
					return;
				}
				shownError.OnErrorHandlerFinished += OnSaveErrorHandlingFinished;
			}
		}

		private void OnSaveErrorHandlingFinished(IError error)
		{
			error.OnErrorHandlerFinished -= OnSaveErrorHandlingFinished;
			List<ATransaction> answeredSaves;
			lock (failedSaves)
			{
				if (error != shownError)
				{
					return;
				}
				answeredSaves = new List<ATransaction>(failedSaves);
				failedSaves.Clear();
				shownError = null;
			}
			if (storage == null)
			{
				return;
			}
			if (error.ErrorHandlingResult == ErrorHandlingResult.RETRY)
			{
				answeredSaves.ForEach(RetryFailedSave);
			}
			else
			{
				UnityEngine.Debug.Log("Save manager error handling did not retry the failed saves: " + error.ErrorHandlingResult);
			}
		}

		private void RetryFailedSave(ATransaction saveTransaction)
		{
			PhotosManager.RetryFailedTransaction(Track(saveTransaction), SaveTransaction_OnTransactionDone);
		}

		#region Settings
		public ATransaction LoadSettings()
		{
			return Track(storage.LoadDataFromStorage(settings, SETTINGS_FILE_NAME, SAVE_DATA_DIRECTORY, false, SETTINGS_FORMAT));
		}

		public ATransaction LoadSettingsLocal()
		{
			return Track(storage.LoadDataFromStorage(settings, SETTINGS_FILE_NAME, SAVE_DATA_DIRECTORY, true, SETTINGS_FORMAT));
		}

		public void SaveSettings()
		{
			TrackSave(storage.SaveDataAtStorage(settings, SETTINGS_FILE_NAME, SAVE_DATA_DIRECTORY, true, SETTINGS_FORMAT));
		}

		public void ResetSettings()
		{
			settings = new SettingsData();
		}
		#endregion

		#region Save slots
		public DirectoryInfoTransaction LoadSaveSlotDirectoryInfo()
		{
			return Track(saveSlotHandler.LoadSaveSlotDirectoryInfo());
		}

		public TransactionsYieldInstruction LoadSaveSlots(DirectoryInfoTransaction directoryInfoTransaction)
		{
			TransactionsYieldInstruction yieldInstruction = saveSlotHandler.LoadSaveSlotsFromFile(directoryInfoTransaction);
			for (int i = 0; i < yieldInstruction.GetTransactionsCount(); i++)
			{
				Track(yieldInstruction.GetTransaction(i));
			}
			return yieldInstruction;
		}

		public LoadTransaction<SaveSlotData> LoadSaveSlotBackup(SaveSlotData saveSlotData, string saveSlotFileName)
		{
			return Track(saveSlotHandler.LoadSaveSlotBackup(saveSlotData, saveSlotFileName));
		}

		public void AddSaveSlotData(SaveSlotData saveSlotData, string saveSlotFileName)
		{
			saveSlotHandler.AddSaveSlot(saveSlotData, saveSlotFileName);
		}

		public SaveSlotData GetSaveSlotData(int saveSlotId)
		{
			return saveSlotHandler.GetSaveSlotData(saveSlotId);
		}

		public bool IsSaveSlotOccupied(int saveSlotId)
		{
			return saveSlotHandler.IsSaveSlotOccupied(saveSlotId);
		}

		public SaveSlotData FindLastPlayedSaveSlot()
		{
			return saveSlotHandler.FindLastPlayedSaveSlot();
		}

		/// <summary>
		/// A new slot becomes the current one and is written at once, so it is listed at the next
		/// login.
		/// </summary>
		public void CreateNewSaveSlot(int saveSlotId)
		{
			saveSlotHandler.AddNewSaveSlot(saveSlotId);
			SetCurrentSaveSlot(saveSlotId);
			SaveCurrentSaveSlot();
		}

		/// <summary>
		/// The chosen slot is remembered in the slot settings, which are saved with it.
		/// </summary>
		public void SetCurrentSaveSlot(int saveSlotId)
		{
			saveSlotHandler.SetCurrentSaveSlotDataBySlotId(saveSlotId);
			saveSlotSettings.currentSaveSlot = HasCurrentSaveSlot ? saveSlotId : SaveSettingsData.NO_SAVE_SLOT;
			SaveSaveSlotsSettings();
		}

		/// <summary>
		/// Without a stored slot that still exists, the last played slot is taken.
		/// </summary>
		public void SetCurrentSaveSlotFromSettings()
		{
			if (saveSlotSettings.currentSaveSlot != SaveSettingsData.NO_SAVE_SLOT && IsSaveSlotOccupied(saveSlotSettings.currentSaveSlot))
			{
				saveSlotHandler.SetCurrentSaveSlotDataBySlotId(saveSlotSettings.currentSaveSlot);
			}
			else
			{
				AttemptSetCurrentSaveSlot();
			}
		}

		public void AttemptSetCurrentSaveSlot()
		{
			SaveSlotData lastPlayedSaveSlot = FindLastPlayedSaveSlot();
			if (lastPlayedSaveSlot != null)
			{
				SetCurrentSaveSlot(lastPlayedSaveSlot.saveSlotId);
			}
		}

		public void SaveCurrentSaveSlot()
		{
			SaveCurrentSaveSlotImmediate();
		}

		public void SaveCurrentSaveSlotImmediate()
		{
			if (HasCurrentSaveSlot)
			{
				TrackSave(saveSlotHandler.SaveSaveSlot(CurrentSaveSlot.saveSlotId));
			}
		}

		public void SaveCurrentSaveSlotBackup()
		{
			if (HasCurrentSaveSlot)
			{
				TrackSave(saveSlotHandler.SaveSaveSlotBackup(CurrentSaveSlot.saveSlotId));
			}
		}

		public void SaveBeforeStageExit()
		{
			SaveCurrentSaveSlot();
			SavePlayerStats();
		}

		/// <summary>
		/// Deleting the current slot leaves no current slot.
		/// </summary>
		public DeleteTransaction DeleteSaveSlot(int saveSlotId)
		{
			if (HasCurrentSaveSlot && CurrentSaveSlot.saveSlotId == saveSlotId)
			{
				saveSlotHandler.ClearCurrentSaveSlot();
				saveSlotSettings.currentSaveSlot = SaveSettingsData.NO_SAVE_SLOT;
				SaveSaveSlotsSettings();
			}
			return Track(saveSlotHandler.DeleteSaveSlot(saveSlotId));
		}

		public void ResetSaveSlots()
		{
			saveSlotHandler.ClearSaveSlots();
		}
		#endregion

		#region Save slot settings
		public ATransaction LoadSaveSlotSettings()
		{
			return Track(storage.LoadDataFromStorage(saveSlotSettings, SAVE_SLOT_SETTINGS_FILE_NAME, SAVE_DATA_DIRECTORY, false, SETTINGS_FORMAT));
		}

		public void SaveSaveSlotsSettings()
		{
			TrackSave(storage.SaveDataAtStorage(saveSlotSettings, SAVE_SLOT_SETTINGS_FILE_NAME, SAVE_DATA_DIRECTORY, false, SETTINGS_FORMAT));
		}

		public void ResetSaveSlotSettings()
		{
			saveSlotSettings = new SaveSettingsData();
		}
		#endregion

		#region Player stats
		public ATransaction LoadPlayerStats()
		{
			return Track(storage.LoadDataFromStorage(playerStats, PLAYER_STATS_FILE_NAME, SAVE_DATA_DIRECTORY, false, SETTINGS_FORMAT));
		}

		public void SavePlayerStats()
		{
			TrackSave(storage.SaveDataAtStorage(playerStats, PLAYER_STATS_FILE_NAME, SAVE_DATA_DIRECTORY, false, SETTINGS_FORMAT));
		}

		public void ResetPlayerStats()
		{
			playerStats.Dispose();
			playerStats = new PlayerStats();
		}
		#endregion

		#region Achievements cache
		public ATransaction LoadAchievementsCache()
		{
			return Track(storage.LoadDataFromStorage(achievementsCache, ACHIEVEMENTS_CACHE_FILE_NAME, SAVE_DATA_DIRECTORY, false, SETTINGS_FORMAT));
		}

		public void SaveAchievementsCache()
		{
			TrackSave(storage.SaveDataAtStorage(achievementsCache, ACHIEVEMENTS_CACHE_FILE_NAME, SAVE_DATA_DIRECTORY, false, SETTINGS_FORMAT));
		}

		public void ResetAchievementsCache()
		{
			achievementLibrary.ResetAchievements();
			achievementsCache = new AchievementsCache(achievementLibrary);
		}
		#endregion
	}
}
