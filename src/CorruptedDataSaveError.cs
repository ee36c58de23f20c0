/*
 * Handles a save that hit corrupted data without asking the player. For a file transaction it
 * deletes the stored file and asks for a retry, and reports FAILED once MAX_RETRIES attempts are
 * reached. Any other transaction fails at once. Both paths finish within HandleError.
 */
namespace Reptile
{
	public class CorruptedDataSaveError : ABaseError, ITransactionError
	{
		private const int MAX_RETRIES = 3;

		public CorruptedDataSaveError(ATransaction transaction, AStorage storage) : base(AErrorHandler.ErrorType.CORRUPTED_SAVE_DATA)
		{
			this.transaction = transaction;
			this.storage = storage;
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
			if (this.transaction is AFileTransaction)
			{
				this.HandleFileTransaction(this.transaction as AFileTransaction);
				return;
			}

			this.HandleOtherTransactionTypes();
		}

		private void HandleOtherTransactionTypes()
		{
			this.ChangeStatus(ErrorHandlingResult.FAILED);
			this.FinishErrorHandling();
		}

		private void HandleFileTransaction(AFileTransaction fileTransaction)
		{
			this.storage.DeleteDataFromStorage(fileTransaction.FullPath, fileTransaction.IsLocal);
			ErrorHandlingResult result = ErrorHandlingResult.RETRY;

			// With 1 or 2 attempts the result is RETRY, and with 3 or more it is FAILED; the file
			// is deleted either way.
			if (fileTransaction.Attempts >= MAX_RETRIES)
			{
				result = ErrorHandlingResult.FAILED;
			}

			this.ChangeStatus(result);
			this.FinishErrorHandling();
		}

		private ATransaction transaction;
		private AStorage storage;
	}
}
