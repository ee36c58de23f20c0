/*
 * Recovers a corrupted save slot by loading its backup inside HandleError. On success the backup
 * data is added to the save manager and handling finishes at once. On failure a popup offers to
 * delete both the slot file and its backup file. After either popup button, UpdateError polls
 * until the popup closes and then finishes.
 */
namespace Reptile
{
    public class SwitchCorruptedSaveSlotLoadError : ABaseError, ITransactionError
    {
        private const string SAVE_SLOT_DATA_LOCALIZATION_KEY = "ERROR_SAVE_SLOT_DATA";

        private Overlay overlay;
        private SaveManager saveManager;
        private LoadTransaction<SaveSlotData> loadSaveSlotTransaction;
        private AStorage storage;

        /// <summary>
        /// Set in LoadUserSaveSlotBackup; OnClickedOkButton uses its path to delete the backup file
        /// as well.
        /// </summary>
        private LoadTransaction<SaveSlotData> loadSaveSlotBackupTransaction;

        private bool isWaitingForPopup;

        public SwitchCorruptedSaveSlotLoadError(Overlay overlay,
            SaveManager saveManager, LoadTransaction<SaveSlotData> loadSaveSlotTransaction, AStorage storage) : base(
            AErrorHandler.ErrorType.CORRUPTED_SAVE_SLOT)
        {
            this.overlay = overlay;
            this.saveManager = saveManager;
            this.loadSaveSlotTransaction = loadSaveSlotTransaction;
            this.storage = storage;
        }

        public ATransaction Transaction
        {
            get { return loadSaveSlotTransaction; }
        }

        public override void UpdateError()
        {
            base.UpdateError();

            if (isWaitingForPopup)
            {
                UpdateWaitingForPopup();
            }
        }

        public override void HandleError()
        {
            LoadUserSaveSlotBackup(loadSaveSlotTransaction.Data, loadSaveSlotTransaction.FileName);
        }

        private void LoadUserSaveSlotBackup(SaveSlotData saveSlotData, string fileName)
        {
            loadSaveSlotBackupTransaction = saveManager.LoadSaveSlotBackup(saveSlotData, fileName);
            // Spins until the backup load reports IsDone, so its result is handled synchronously
            // within HandleError.
            do
            {
            } while (!loadSaveSlotBackupTransaction.IsDone);

            OnLoadUserSaveSlotBackupDone(loadSaveSlotBackupTransaction);
        }

        private void OnLoadUserSaveSlotBackupDone(LoadTransaction<SaveSlotData> backupTransaction)
        {
            // Success adds the backup and finishes; any failure leads to the delete prompt.
            if (backupTransaction.IsSuccess)
            {
                HandleLoadUserSaveSlotBackupSuccess(backupTransaction);
                return;
            }

            HandleLoadUserSaveSlotBackupError();
        }

        private void HandleLoadUserSaveSlotBackupSuccess(LoadTransaction<SaveSlotData> loadSaveSlotBackupTransaction)
        {
            SaveSlotData saveSlotData = loadSaveSlotBackupTransaction.Data;

            saveManager.AddSaveSlotData(saveSlotData, loadSaveSlotBackupTransaction.FileName);

            // The save slot is corrupt. However we could use the backup to fix the issue. No data is expected to be lost.
            ChangeStatus(ErrorHandlingResult.DELETED);

            FinishErrorHandling();
        }

        private void HandleLoadUserSaveSlotBackupError()
        {
            // The save slot's localization key is passed as the data name shown in the popup.
            overlay.ShowPopup("ERROR_DELETE_CORRUPTED_DATA", "BT_OK", "BT_CANCEL", OnClickedOkButton,
                OnClickedCancelButton, SAVE_SLOT_DATA_LOCALIZATION_KEY);
        }

        private void OnClickedOkButton()
        {
            // Save slot backup is either not available or also corrupt. In this case the user will lose all his save data.
            storage.DeleteDataFromStorage(loadSaveSlotTransaction.FullPath, loadSaveSlotTransaction.IsLocal);
            // Both the primary slot file and the backup file are removed before reporting DELETED.
            storage.DeleteDataFromStorage(loadSaveSlotBackupTransaction.FullPath, loadSaveSlotBackupTransaction.IsLocal);

            ChangeStatus(ErrorHandlingResult.DELETED);

            isWaitingForPopup = true;
        }

        private void OnClickedCancelButton()
        {
            // Cancel keeps both files and reports FAILED.
            ChangeStatus(ErrorHandlingResult.FAILED);

            isWaitingForPopup = true;
        }

        private void UpdateWaitingForPopup()
        {
            if (overlay.popup.IsEnabled)
            {
                return;
            }

            // Clears the flag before finishing, so later UpdateError calls skip polling.
            isWaitingForPopup = false;

            FinishErrorHandling();
        }
    }
}
