/*
 * Recovers a save slot that failed to load as corrupted by loading its backup through SaveManager.
 * A good backup is added to SaveManager as slot data, and the error finishes at once with DELETED.
 * If the backup fails too, a popup offers two choices. OK deletes both the slot file and the
 * backup. Cancel deletes the backup and keeps the slot renamed as a corrupted copy. UpdateError
 * then finishes the error once the popup closes.
 */
using System.IO;

namespace Reptile
{
	public class CorruptedSaveSlotLoadError : ABaseError, ITransactionError
	{
		private const string SAVE_SLOT_DATA_LOCALIZATION_KEY = "ERROR_SAVE_SLOT_DATA";

		public CorruptedSaveSlotLoadError(Overlay overlay, SaveManager saveManager, LoadTransaction<SaveSlotData> loadSaveSlotTransaction, AStorage storage, IGameTextLocalizer gameTextLocalizer) : base(AErrorHandler.ErrorType.CORRUPTED_SAVE_SLOT)
		{
			this.overlay = overlay;
			this.saveManager = saveManager;
			this.loadSaveSlotTransaction = loadSaveSlotTransaction;
			this.storage = storage;
			this.gameTextLocalizer = gameTextLocalizer;
			this.saveSlotDataName = gameTextLocalizer.GetUserInterfaceText(SAVE_SLOT_DATA_LOCALIZATION_KEY);
		}

		public ATransaction Transaction
		{
			get
			{
				return this.loadSaveSlotTransaction;
			}
		}

		public override void UpdateError()
		{
			base.UpdateError();

			if (this.isWaitingForPopup)
			{
				this.UpdateWaitingForPopup();
			}
		}

		public override void HandleError()
		{
			this.LoadUserSaveSlotBackup(this.loadSaveSlotTransaction.Data, this.loadSaveSlotTransaction.FileName);
		}

		private void LoadUserSaveSlotBackup(SaveSlotData saveSlotData, string fileName)
		{
			this.loadSaveSlotBackupTransaction = this.saveManager.LoadSaveSlotBackup(saveSlotData, fileName);

			// The loop blocks the calling thread until the backup transaction reports IsDone, so
			// HandleError returns only after the backup result has been handled.
			do
			{
				// NOTE: We have to wait for the transaction to be finished.
			} while (!this.loadSaveSlotBackupTransaction.IsDone);

			this.OnLoadUserSaveSlotBackupDone(this.loadSaveSlotBackupTransaction);
		}

		private void OnLoadUserSaveSlotBackupDone(LoadTransaction<SaveSlotData> backupTransaction)
		{
			if (backupTransaction.IsSuccess)
			{
				this.HandleLoadUserSaveSlotBackupSuccess(backupTransaction);
				return;
			}

			this.HandleLoadUserSaveSlotBackupError();
		}

		private void HandleLoadUserSaveSlotBackupSuccess(LoadTransaction<SaveSlotData> loadSaveSlotBackupTransaction)
		{
			SaveSlotData data = loadSaveSlotBackupTransaction.Data;
			// The recovered data is stored under the backup transaction's FileName.
			this.saveManager.AddSaveSlotData(data, loadSaveSlotBackupTransaction.FileName);
			this.ChangeStatus(ErrorHandlingResult.DELETED);
			this.FinishErrorHandling();
		}

		private void HandleLoadUserSaveSlotBackupError()
		{
			this.overlay.ShowPopup("ERROR_DELETE_CORRUPTED_DATA", "BT_OK", "BT_CANCEL", new UIPopup.OnPopupButtonCallback(this.OnClickedOkButton), new UIPopup.OnPopupButtonCallback(this.OnClickedCancelButton), new string[]
			{
				this.saveSlotDataName
			});
		}

		private void OnClickedOkButton()
		{
			// Each file is deleted using its own transaction's path and IsLocal flag.
			this.storage.DeleteDataFromStorage(this.loadSaveSlotTransaction.FullPath, this.loadSaveSlotTransaction.IsLocal);
			this.storage.DeleteDataFromStorage(this.loadSaveSlotBackupTransaction.FullPath, this.loadSaveSlotBackupTransaction.IsLocal);
			this.ChangeStatus(ErrorHandlingResult.DELETED);
			this.isWaitingForPopup = true;
		}

		private void OnClickedCancelButton()
		{
			// Cancel still deletes the backup; only the primary slot file is kept, under the name
			// from GenerateCorruptedFilePath.
			this.storage.DeleteDataFromStorage(this.loadSaveSlotBackupTransaction.FullPath, this.loadSaveSlotBackupTransaction.IsLocal);
			this.MarkFileAsCorrupted(this.loadSaveSlotTransaction.FullPath);
			this.ChangeStatus(ErrorHandlingResult.DELETED);
			this.isWaitingForPopup = true;
		}

		private void MarkFileAsCorrupted(string oldFilePath)
		{
			string newFileName = this.GenerateCorruptedFilePath(oldFilePath);
			this.storage.RenameFile(oldFilePath, newFileName);
		}

		private string GenerateCorruptedFilePath(string filePath)
		{
			// Reuses CorruptedDataLoadError's name parts so both errors rename files the same way,
			// for example slot.sav to slotCorrupted.brcc.
			string corruptedFileName = Path.GetFileNameWithoutExtension(filePath) + CorruptedDataLoadError.CORRUPTED_NAME + CorruptedDataLoadError.CORRUPTED_FILE_EXT;
			return Path.Combine(Path.GetDirectoryName(filePath), corruptedFileName);
		}

		private void UpdateWaitingForPopup()
		{
			if (this.overlay.popup.IsEnabled)
			{
				return;
			}

			this.isWaitingForPopup = false;
			this.FinishErrorHandling();
		}

		private Overlay overlay;
		private SaveManager saveManager;
		private LoadTransaction<SaveSlotData> loadSaveSlotTransaction;
		private AStorage storage;
		private LoadTransaction<SaveSlotData> loadSaveSlotBackupTransaction;
		private IGameTextLocalizer gameTextLocalizer;
		private bool isWaitingForPopup;
		private string saveSlotDataName;
	}
}
