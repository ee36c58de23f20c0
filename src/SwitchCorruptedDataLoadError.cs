/*
 * Queued error that asks the user what to do about corrupted data that failed to load. HandleError
 * shows a popup; a button callback then sets the result status and raises isWaitingForPopup, and
 * UpdateError polls each tick until the popup closes before finishing. For file transactions the
 * OK button deletes the file at the transaction's path, while for other transactions OK only marks
 * the data as deleted.
 */
namespace Reptile
{
    public class SwitchCorruptedDataLoadError : ABaseError, ITransactionError
    {
        private Overlay overlay;

        private AStorage storage;

        private ATransaction transaction;

        private string dataObjectName;

        private string customPopupMessage;

        private bool isWaitingForPopup;

        public SwitchCorruptedDataLoadError(ATransaction loadTransaction, Overlay overlay, AStorage storage, string dataObjectName, string customPopupMessage) : base(AErrorHandler.ErrorType.CORRUPTED_SAVE_DATA)
        {
            transaction = loadTransaction;
            this.overlay = overlay;
            this.storage = storage;
            this.dataObjectName = dataObjectName;
            this.customPopupMessage = customPopupMessage;
        }

        public ATransaction Transaction
        {
            get { return transaction; }
        }

        public override void HandleError()
        {
            // File transactions get an OK/Cancel choice; any other transaction gets a single OK
            // button with the custom message.
            if (transaction is AFileTransaction)
            {
                overlay.ShowPopup("ERROR_DELETE_CORRUPTED_DATA", "BT_OK", "BT_CANCEL", OnClickedOkButtonFileTransaction,
                    OnClickedCancelButtonFileTransaction, dataObjectName);
                return;
            }

            overlay.ShowPopup("ERROR_CORRUPTED_DATA", "BT_OK", OnClickedOkButton, dataObjectName, customPopupMessage);
        }
        
        public override void UpdateError()
        {
            base.UpdateError();

            if (isWaitingForPopup)
            {
                UpdateWaitingForPopup();
            }
        }

        private void OnClickedOkButton()
        {
            ChangeStatus(ErrorHandlingResult.DELETED);

            isWaitingForPopup = true;
        }

        private void OnClickedOkButtonFileTransaction()
        {
            AFileTransaction fileTransaction = transaction as AFileTransaction;
            // Deletes the corrupted file, local or not as the transaction says, before reporting
            // DELETED.
            storage.DeleteDataFromStorage(fileTransaction.FullPath, fileTransaction.IsLocal);

            ChangeStatus(ErrorHandlingResult.DELETED);

            isWaitingForPopup = true;
        }

        private void OnClickedCancelButtonFileTransaction()
        {
            ChangeStatus(ErrorHandlingResult.FAILED);

            isWaitingForPopup = true;
        }
        /// <summary>
        /// Finishes only once the overlay's popup is no longer enabled.
        /// </summary>
        private void UpdateWaitingForPopup()
        {
            if (overlay.popup.IsEnabled)
            {
                return;
            }

            FinishErrorHandling();

            isWaitingForPopup = false;
        }
    }
}
