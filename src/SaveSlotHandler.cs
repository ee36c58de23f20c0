/*
 * Keeps the in-memory view of save slots and builds the storage transactions that save, load and
 * delete them. Three collections work together: the slot data, a map from slot id to file name,
 * and the save-file names last found in the storage directory. New file names are checked against
 * that directory list. Loading starts with LoadSaveSlotDirectoryInfo, whose result feeds
 * LoadSaveSlotsFromFile. Saving writes whatever slot is current, so SetCurrentSaveSlotDataBySlotId
 * or an equivalent has to run before SaveSaveSlot or SaveSaveSlotBackup.
 */
using System.IO;
using System.Collections.Generic;

namespace Reptile
{
    public class SaveSlotHandler : System.IDisposable
	{
        #region Constants
        public const string SAVE_SLOT_FILE_NAME                     = "GameProgress";
        public const string SAVE_SLOT_FILE_EXT                      = ".brp";
        /// <summary>
        /// {0} takes the slot id, e.g. slot 3 gives "GameProgress3.brp".
        /// </summary>
        public const string SAVE_SLOT_FILE_FORMAT                   = "GameProgress{0}.brp";
        /// <summary>
        /// Upper bound for the search for a free file name in GenerateNewSaveSlotFileName; ids from
        /// MAX_SAVE_SLOTS upward are never tried there.
        /// </summary>
        public const int MAX_SAVE_SLOTS                             = 100;
        #endregion

        /// <summary>
        /// Save-file names found in storage by GetExistingSaveSlotNames, plus names handed out by
        /// AddNewSaveSlot; new file names are chosen to avoid these.
        /// </summary>
        private List<string>                directorySaveSlotFileNames;
        /// <summary>
        /// Slot id to the file name that slot is saved to. Save, backup and delete calls look names
        /// up here and do nothing for an id without an entry.
        /// </summary>
        private Dictionary<int, string>     loadedSaveSlotFileNames;
        private List<SaveSlotData>          saveSlots;
        /// <summary>
        /// Data written by SaveSaveSlot and SaveSaveSlotBackup; null until a slot is selected, and
        /// again after ClearSaveSlots or a lookup of an unknown id.
        /// </summary>
        private SaveSlotData                currentSaveSlot;
        private AStorage                    storage;

        public SaveSlotHandler(AStorage storage)
        {
            this.storage = storage;
            saveSlots = new List<SaveSlotData>();
			loadedSaveSlotFileNames = new Dictionary<int, string>();
			directorySaveSlotFileNames = new List<string>();
		}

        /// <summary>
        /// Drops every reference; the handler cannot be used afterwards, since each member
        /// dereferences one of these fields.
        /// </summary>
        public void Dispose()
        {
            saveSlots = null;
            loadedSaveSlotFileNames = null;
            directorySaveSlotFileNames = null;
            currentSaveSlot = null;
            storage = null;
        }
       
        public SaveSlotData CurrentSaveSlot => currentSaveSlot;
        public int SaveSlotCount => saveSlots.Count;

        /// <summary>
        /// Creates an empty slot with this id under a free file name. The name goes into the
        /// directory list so later generated names skip it. Unlike AddSaveSlot, this adds without
        /// checking for an existing entry with the same id.
        /// </summary>
        public void AddNewSaveSlot(int saveSlotId)
        {
            SaveSlotData newSaveSlotData = CreateNewSaveSlotData(saveSlotId);
            string saveSlotFileName = GenerateNewSaveSlotFileName(saveSlotId);

            directorySaveSlotFileNames.Add(saveSlotFileName);
            AddNewSaveSlotData(newSaveSlotData, saveSlotFileName);
        }

        public void AddSaveSlot(SaveSlotData saveSlotData, string saveSlotFileName)
        {
            //If save slot data is from a backup file naming convention will change - in this case we'll convert that file's name to the standard naming convention 
            if(saveSlotFileName.Contains("_backup"))
            {
                // Stripping the marker maps a backup onto its main slot's name, e.g.
                // "X_backup.brp" becomes "X.brp", so saves go to the main file.
                saveSlotFileName = GenerateDefaultSaveSlotFileFromBackupFileName(saveSlotFileName);
            }
            AddSaveSlotData(saveSlotData, saveSlotFileName);
        }

        public void ClearSaveSlots()
        {
            // Only the slot data and the current selection are cleared; slot file names and
            // directory names stay.
            saveSlots.Clear();
            ClearCurrentSaveSlot();
        }

        public void ClearCurrentSaveSlot()
        {
            currentSaveSlot = null;
        }

        public SaveSlotData GetSaveSlotData(int saveSlotId)
        {
            for(int i = 0; i < saveSlots.Count; i++)
            {
                if (saveSlots[i].saveSlotId == saveSlotId)
                {
                    return saveSlots[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the slot with the greatest lastTimePlayed, or null when there are none. The
        /// comparison is strict, so on a tie the slot earlier in the list wins.
        /// </summary>
        public SaveSlotData FindLastPlayedSaveSlot()
        {
            SaveSlotData lastSaveSlot = null;
            
            for(int i = 0; i < saveSlots.Count; i++)
            {
                if(lastSaveSlot == null)
                {
                    lastSaveSlot = saveSlots[i];
                }
                else
                { 
                    if(saveSlots[i].lastTimePlayed > lastSaveSlot.lastTimePlayed)
                    {
                        lastSaveSlot = saveSlots[i];
                    }
                }
            }
            return lastSaveSlot;
        }

        public SaveSlotData GetFirstOccupiedSaveSlot()
        {
            // Index 0 is the oldest entry still held; a slot replaced by a newer copy moves to the
            // end of the list.
            return saveSlots.Count > 0 ? saveSlots[0] : null;
        }

        public bool IsSaveSlotOccupied(int saveSlotId)
        {
            return (GetSaveSlotData(saveSlotId) != null);
        }

        /// <summary>
        /// An unknown id sets the current slot to null.
        /// </summary>
        public void SetCurrentSaveSlotDataBySlotId(int saveSlotId)
        {
            currentSaveSlot = GetSaveSlotData(saveSlotId);
        }

        /// <summary>
        /// The id selects only the file name; the data written is currentSaveSlot, whatever slot
        /// that is. A negative id or an id without a recorded file name returns null and writes
        /// nothing.
        /// </summary>
        public ATransaction SaveSaveSlot(int saveSlotId)
        {
            if( saveSlotId <= -1)
            {
                return null;
            }

            string saveSlotFileName = GetSaveSlotFileName(saveSlotId);
            if (saveSlotFileName.Equals(string.Empty))
            {
                return null;
            }

            return SaveSaveSlotData(saveSlotFileName);
        }

        public ATransaction SaveSaveSlotBackup(int slotId)
        {
            if (slotId <= -1)
            {
                return null;
            }

            string saveSlotFileName = GetSaveSlotFileName(slotId);
            if (saveSlotFileName.Equals(string.Empty))
            {
                return null;
            }

            // The backup name is derived from the main file name, so the slot must already have a
            // recorded file name.
            string backupFileName = AStorage.GetBackupFileName(saveSlotFileName);
            return storage.SaveBackupDataAsSaveSlotAtStorage(currentSaveSlot, backupFileName, "SaveData", DataSerializerFactory.FormatType.COMPRESSED_GAME_DATA);
        }

        public DirectoryInfoTransaction LoadSaveSlotDirectoryInfo()
        {
            return storage.GetSlotsInfoFromStorage("SaveData");
        }
        
        /// <summary>
        /// Refreshes the directory names and starts one load transaction per file, each filling a
        /// fresh SaveSlotData. The storage is handed along with them to
        /// TransactionsYieldInstruction.
        /// </summary>
        public TransactionsYieldInstruction LoadSaveSlotsFromFile(DirectoryInfoTransaction directoryInfoTransaction)
        {
			GetExistingSaveSlotNames(directoryInfoTransaction);

			ATransaction[] loadTransactions = new ATransaction[directorySaveSlotFileNames.Count];
			for(int i = 0; i < directorySaveSlotFileNames.Count; ++i)
			{
				loadTransactions[i] = LoadSaveSlot(directorySaveSlotFileNames[i]);
			}

			return new TransactionsYieldInstruction(loadTransactions, storage);
		}

		public LoadTransaction<SaveSlotData> LoadSaveSlot(string fileName)
		{
			// An empty name yields null instead of a transaction.
			if (fileName.Equals(string.Empty))
			{
				return null;
			}

			SaveSlotData newSaveSlotData = new SaveSlotData();
			return LoadSaveSlotData(newSaveSlotData, fileName);
		}

        public LoadTransaction<SaveSlotData> LoadSaveSlotBackup(SaveSlotData saveSlotData, string saveSlotFileName)
        {
            string backupFileName = AStorage.GetBackupFileName(saveSlotFileName);
            return LoadSaveSlotData(saveSlotData, backupFileName);
        }

        public DeleteTransaction DeleteSaveSlot(int slotId)
        {
            // Both deletions look the file name up by id, so they must run before
            // RemoveSaveSlotFileName drops the mapping.
            DeleteSaveSlotDataBackup(slotId);
			DeleteTransaction deleteTransaction = DeleteSaveSlotData(slotId);
            RemoveSaveSlotBySlotId(slotId);
            RemoveSaveSlotFileName(slotId);

            if (deleteTransaction != null)
            {
                // Removes the deleted name so GenerateNewSaveSlotFileName can hand it out again.
                directorySaveSlotFileNames.Remove(deleteTransaction.FileName);
            }

            return deleteTransaction;
        }

        public DeleteTransaction DeleteSaveSlotDataBackup(int slotId)
        {
            string saveSlotFileName = GetSaveSlotFileName(slotId);
            string backupFileName = AStorage.GetBackupFileName(saveSlotFileName);

            return storage.DeleteSaveSlotDataFromStorage(backupFileName, "SaveData");
        }

        /// <summary>
        /// Re-reads the directory and deletes every matching save file, leaving the in-memory slots
        /// and name map as they are.
        /// </summary>
        public DeleteTransaction[] DeleteAllSaveSlots(DirectoryInfoTransaction directoryInfoTransaction)
        {
			GetExistingSaveSlotNames(directoryInfoTransaction);

			DeleteTransaction[] deleteTransactions = new DeleteTransaction[directorySaveSlotFileNames.Count];
			for (int i = 0; i < directorySaveSlotFileNames.Count; ++i)
			{
                deleteTransactions[i] = storage.DeleteDataFromStorage(directorySaveSlotFileNames[i], "SaveData", false);
            }

            return deleteTransactions;
        }

        // Private Functions
        private SaveSlotData CreateNewSaveSlotData(int saveSlotId)
        {
            SaveSlotData saveSlotData = new SaveSlotData();
            saveSlotData.saveSlotId = saveSlotId;
            return saveSlotData;
        }

        /// <summary>
        /// Keeps one entry per slot id, choosing the copy with the later lastTimePlayed. On a tie
        /// or an older copy, the existing entry and its file name stay. A newer copy replaces the
        /// entry and the file name the id maps to.
        /// </summary>
        private void AddSaveSlotData(SaveSlotData saveSlotData, string saveSlotFileName)
        {
            SaveSlotData existingSaveSlotData = GetSaveSlotData(saveSlotData.saveSlotId);

            if (existingSaveSlotData == null)
            {
                AddNewSaveSlotData(saveSlotData, saveSlotFileName);
            }
            else
            {
                if (existingSaveSlotData.lastTimePlayed < saveSlotData.lastTimePlayed)
                {
                    UpdateExistingSaveSlotData(saveSlotData, existingSaveSlotData, saveSlotFileName);
                }
            }
        }

        private void AddNewSaveSlotData(SaveSlotData newSaveSlotData, string saveSlotFileName)
        {
            AddSaveSlotFileName(newSaveSlotData.saveSlotId, saveSlotFileName);
            saveSlots.Add(newSaveSlotData);
        }

        private void UpdateExistingSaveSlotData(SaveSlotData newSaveSlotData, SaveSlotData existingSaveSlotData, string saveSlotFileName)
        {
            saveSlots.Remove(existingSaveSlotData);
            AddNewSaveSlotData(newSaveSlotData, saveSlotFileName);
        }        

        private string GetSaveSlotFileName(int saveSlotId)
        {
            if (loadedSaveSlotFileNames.ContainsKey(saveSlotId))
            {
                return loadedSaveSlotFileNames[saveSlotId];
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the slot id's default name unless that name is already in the directory list. In
        /// that case it tries higher numbers: e.g. id 2 with "GameProgress2.brp" and
        /// "GameProgress3.brp" taken gives "GameProgress4.brp". If no free name is found below
        /// MAX_SAVE_SLOTS, the last name tried is returned. If the id is already MAX_SAVE_SLOTS - 1
        /// or more, the default name is returned unchecked.
        /// </summary>
        private string GenerateNewSaveSlotFileName(int saveSlotId)
		{
			// try to generate a file name with default convention
			string slotName = GenerateDefaultSaveSlotFileName(saveSlotId);

			// if the generated file name has been used already starting from the save slot id, 
			// meaning that some save slot might have been deleted or file naming has been changed externally,
		    // iterate through a certain amount of more names until a file name which is not yet in use is found.
            if (directorySaveSlotFileNames.Contains(slotName))
            {
                for (int nextAvailableSlot = saveSlotId + 1; nextAvailableSlot < MAX_SAVE_SLOTS; ++nextAvailableSlot)
                {
                    slotName = string.Format(SAVE_SLOT_FILE_FORMAT, nextAvailableSlot);
                    if (!directorySaveSlotFileNames.Contains(slotName))
                    {
                        break;
                    }
                }
            }

            return slotName;
		}

		private string GenerateDefaultSaveSlotFileName(int saveSlotId)
		{
            return string.Format(SAVE_SLOT_FILE_FORMAT, saveSlotId);
        }

		private string GenerateDefaultSaveSlotFileFromBackupFileName(string backupFileName)
        {
            return backupFileName.Replace("_backup", string.Empty);
        }

        /// <summary>
        /// Adds the mapping or overwrites an existing one for the same id.
        /// </summary>
        private void AddSaveSlotFileName(int saveSlotId, string saveSlotFileName)
        {
            if (loadedSaveSlotFileNames.ContainsKey(saveSlotId))
			{
                loadedSaveSlotFileNames[saveSlotId] = saveSlotFileName;
                return;
            }

            loadedSaveSlotFileNames.Add(saveSlotId, saveSlotFileName);
        }

		private ATransaction SaveSaveSlotData(string saveSlotFileName)
		{
			return storage.SaveDataAsSaveSlotAtStorage(currentSaveSlot, saveSlotFileName, "SaveData", DataSerializerFactory.FormatType.COMPRESSED_GAME_DATA);
        }

		/// <summary>
		/// Keeps only main save files: the name must contain "GameProgress", the extension must
		/// equal ".brp" exactly, and the name must contain neither "_backup" nor "Corrupted".
		/// Directory parts are stripped, e.g. a path ending in "GameProgress0.brp" stores
		/// "GameProgress0.brp".
		/// </summary>
		private void GetExistingSaveSlotNames(DirectoryInfoTransaction directoryInfoTransaction)
		{
			directorySaveSlotFileNames.Clear();

			string[] directoryFileNames = directoryInfoTransaction.DirectoryFileNames;
			for (int i = 0; i < directoryFileNames.Length; ++i)
			{
				var slotName = Path.GetFileName(directoryFileNames[i]);
				var fileExt = Path.GetExtension(directoryFileNames[i]);
				if (
						slotName.Contains(SAVE_SLOT_FILE_NAME) 
					&& 
						fileExt.Equals(SAVE_SLOT_FILE_EXT) 
					&& 
						!slotName.Contains("_backup") 
					&&
						!slotName.Contains("Corrupted")
					)
				{
					directorySaveSlotFileNames.Add(slotName);
				}
			}
		}

		private LoadTransaction<SaveSlotData> LoadSaveSlotData(SaveSlotData saveSlotData, string saveSlotFileName)
		{
			return storage.LoadSaveSlotFromStorage(saveSlotData, saveSlotFileName, "SaveData", DataSerializerFactory.FormatType.COMPRESSED_GAME_DATA);
        }

		private void RemoveSaveSlotBySlotId(int slotId)
        {
            // Removes every entry with this id, in case more than one was added.
            saveSlots.RemoveAll((SaveSlotData saveSlotData) => { return saveSlotData.saveSlotId == slotId; });
        }

        private void RemoveSaveSlotFileName(int slotId)
        {
            loadedSaveSlotFileNames.Remove(slotId);
        }

		private DeleteTransaction DeleteSaveSlotData(int slotId)
		{
			var saveSlotFileName = GetSaveSlotFileName(slotId);
			// A slot without a recorded file name yields null, which DeleteSaveSlot checks before
			// updating the directory list.
			if (saveSlotFileName.Equals(string.Empty))
			{
				return null;
			}

			return storage.DeleteSaveSlotDataFromStorage(saveSlotFileName, "SaveData");
        }
    }
}
