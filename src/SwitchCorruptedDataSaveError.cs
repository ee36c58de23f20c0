/*
 * Queued error for corrupted data found while saving; it shows nothing and resolves at once inside
 * HandleError. File transactions are reported RESOLVED and any other transaction FAILED, each
 * followed directly by FinishErrorHandling.
 */
namespace Reptile
{
    public class SwitchCorruptedDataSaveError : ABaseError, ITransactionError
    {
        private ATransaction transaction;

        public SwitchCorruptedDataSaveError(ATransaction saveTransaction) : base(AErrorHandler.ErrorType.CORRUPTED_SAVE_DATA)
        {
            transaction = saveTransaction;
        }

        public ATransaction Transaction
        {
            get { return transaction; }
        }

        public override void HandleError()
        {
            // The transaction type alone picks the result.
            if (transaction is AFileTransaction)
            {
                HandleFileTransaction();
                return;
            }

            HandleOtherTransactionTypes();
        }

        private void HandleOtherTransactionTypes()
        {
            ChangeStatus(ErrorHandlingResult.FAILED);

            FinishErrorHandling();
        }

        private void HandleFileTransaction()
        {
            ChangeStatus(ErrorHandlingResult.RESOLVED);

            FinishErrorHandling();
        }
    }
}
