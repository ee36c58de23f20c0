/*
 * Handles data that failed to load as corrupted by asking the player what to do through an Overlay
 * popup. For a file transaction the player can delete the file with OK or keep it renamed as a
 * corrupted copy with Cancel. For any other transaction a single OK button only acknowledges.
 * Every button records DELETED and sets isWaitingForPopup, and UpdateError, polled by the queue,
 * finishes the error once the popup is no longer enabled.
 */
using System.IO;

namespace Reptile
{
	public class CorruptedDataLoadError : ABaseError, ITransactionError
	{
		public const string CORRUPTED_NAME = "Corrupted";
		public const string CORRUPTED_FILE_EXT = ".brcc";

		public CorruptedDataLoadError(Overlay overlay, ATransaction transaction, AStorage storage, string dataObjectName, string customPopupMessage) : base(AErrorHandler.ErrorType.CORRUPTED_SAVE_DATA)
		{
			this.overlay = overlay;
			this.storage = storage;
			this.transaction = transaction;
			this.dataObjectName = dataObjectName;
			this.customPopupMessage = customPopupMessage;
		}

		public ATransaction Transaction
		{
			get
			{
				return this.transaction;
			}
		}

		public override void HandleError()
		{
			// The file popup gets only dataObjectName as its text argument; the other popup also
			// passes customPopupMessage.
			if (this.transaction is AFileTransaction)
			{
				this.overlay.ShowPopup("ERROR_DELETE_CORRUPTED_DATA", "BT_OK", "BT_CANCEL", new UIPopup.OnPopupButtonCallback(this.OnClickedOkButtonFileTransaction), new UIPopup.OnPopupButtonCallback(this.OnClickedCancelButtonFileTransaction), new string[]
				{
					this.dataObjectName
				});
				return;
			}

			this.overlay.ShowPopup("ERROR_CORRUPTED_DATA", "BT_OK", new UIPopup.OnPopupButtonCallback(this.OnClickedOkButton), new string[]
			{
				this.dataObjectName,
				this.customPopupMessage
			});
		}
		
		public override void UpdateError()
		{
			base.UpdateError();

			if (this.isWaitingForPopup)
			{
				this.UpdateWaitingForPopup();
			}
		}

		private void OnClickedOkButton()
		{
			this.ChangeStatus(ErrorHandlingResult.DELETED);
			this.isWaitingForPopup = true;
		}

		private void OnClickedOkButtonFileTransaction()
		{
			AFileTransaction fileTransaction = (AFileTransaction)this.transaction;
			this.storage.DeleteDataFromStorage(fileTransaction.FullPath, fileTransaction.IsLocal);
			this.ChangeStatus(ErrorHandlingResult.DELETED);
			this.isWaitingForPopup = true;
		}

		private void OnClickedCancelButtonFileTransaction()
		{
			AFileTransaction fileTransaction = (AFileTransaction)this.transaction;
			this.MarkFileAsCorrupted(fileTransaction.FullPath);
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
			// The original extension is dropped: a file slot.sav becomes slotCorrupted.brcc in the
			// same directory.
			string corruptedFileName = Path.GetFileNameWithoutExtension(filePath) + CORRUPTED_NAME + CORRUPTED_FILE_EXT;
			return Path.Combine(Path.GetDirectoryName(filePath), corruptedFileName);
		}

		/// <summary>
		/// Finishing only after the popup closes keeps the queue from starting the next error while
		/// this popup is still shown.
		/// </summary>
		private void UpdateWaitingForPopup()
		{
			if (this.overlay.popup.IsEnabled)
			{
				return;
			}
						
			this.FinishErrorHandling();
			this.isWaitingForPopup = false;
		}

		private Overlay overlay;
		private AStorage storage;
		private ATransaction transaction;
		private string dataObjectName;
		private string customPopupMessage;
		private bool isWaitingForPopup;
	}
}
