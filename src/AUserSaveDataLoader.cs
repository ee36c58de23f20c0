/*
 * Base for one step of the user save-data load. Each loader runs storage transactions as
 * coroutines and records failure in isSuccess, which the user's loading chain checks after each
 * step. DoTransactionASync waits for a transaction, then either requeues it on a RETRY status or
 * hands it to a failure delegate; both delegates are passed along so a handler can call back into
 * the same loop. The shared error handler ignores missing files and shows other errors. It then
 * acts on the result: resolved or deleted continue, retry requeues, and none or failed mark the
 * loader as failed.
 */
using System.Collections;

namespace Reptile
{
    public abstract class AUserSaveDataLoader : IUserSaveDataLoader
    {
        private const string SAVE_DATA_TEXT_KEY = "ERROR_SAVE_DATA_TEXT";
        
        /// <summary>
        /// Derived loaders can read this after a transaction, for example to tell an error the
        /// player resolved from a file that was deleted.
        /// </summary>
        protected ErrorHandlingResult errorHandlingResult;
        
        protected SaveManager saveManager;
        protected AStorage storage;
        protected AErrorHandler errorHandler;
        protected UIManager uIManager;
        protected IGameTextLocalizer localizer;

        public abstract IEnumerator LoadSaveDataASync();
        
        /// <summary>
        /// Starts true and becomes false through HandleFailedErrorHandling or a derived loader;
        /// ResetLoader restores it before each run.
        /// </summary>
        protected bool isSuccess = true;

        public AUserSaveDataLoader(SaveManager saveManager, AStorage storage, AErrorHandler errorHandler, UIManager uIManager, IGameTextLocalizer localizer)
        {
            this.saveManager = saveManager;
            this.storage = storage;
            this.errorHandler = errorHandler;
            this.uIManager = uIManager;
            this.localizer = localizer;
        }

        public bool IsSuccess => isSuccess;

        public void ResetLoader()
        {
            isSuccess = true;
        }
        
        /// <summary>
        /// A RETRY status always takes the retry path, even though the transaction is not
        /// successful. The failure delegate runs only for other unsuccessful outcomes, and a
        /// successful transaction returns without calling either delegate.
        /// </summary>
        protected IEnumerator DoTransactionASync(ATransaction transaction, FailureDelegateASync failureDelegateASync, RetryDelegateASync retryDelegateASync)
        {
            TransactionYieldInstruction yieldInstruction = new TransactionYieldInstruction(transaction, storage);
            yield return yieldInstruction;
			
            if (transaction.Status == ATransaction.TransactionStatus.RETRY)
            {
                yield return RetryTransactionASync(transaction, retryDelegateASync, failureDelegateASync);
            } 
            else if (!transaction.IsSuccess)
            {
                yield return failureDelegateASync(transaction, retryDelegateASync, failureDelegateASync);
            }
        }

        protected IEnumerator HandleLoadUserSaveDataErrorASync(ATransaction transaction, RetryDelegateASync retryDelegateASync, FailureDelegateASync failureDelegateASync)
        {
            // A missing file is not treated as an error here; the loader stays successful, and
            // derived loaders decide whether to create the file.
            if (transaction.Status == ATransaction.TransactionStatus.FILE_NOT_FOUND)
            {
                yield break;
            }

            // Cleared first so that a null error leaves NONE instead of the result of an earlier
            // transaction.
            errorHandlingResult = ErrorHandlingResult.NONE;
            IError error = HandleTransactionError(transaction);

            if (error == null)
            {
                yield break;
            }
            
            ErrorYieldInstruction yieldInstruction = new ErrorYieldInstruction(error);
            // Yields the error to the coroutine runner before its ErrorHandlingResult is read
            // below.
            yield return yieldInstruction;

            yield return HandleErrorHandlingResultASync(error,transaction, retryDelegateASync, failureDelegateASync);
        }

        /// <summary>
        /// A RETRY here is requeued, re-tracked and awaited again by calling itself, not through
        /// the retry delegate. HasError is then checked whether or not a retry happened.
        /// </summary>
        protected IEnumerator LoadDirectoryInfoASync(ATransaction transaction, FailureDelegateASync failureDelegateASync, RetryDelegateASync retryDelegateASync)
        {
            TransactionYieldInstruction yieldInstruction = new TransactionYieldInstruction(transaction, storage);
            yield return yieldInstruction;
			
            if (transaction.Status == ATransaction.TransactionStatus.RETRY)
            {
                transaction.ScheduleForReset();
                storage.EnqueueTransaction(transaction);

                saveManager.AddLoadTransactionToTracker(transaction);
                yield return LoadDirectoryInfoASync(transaction, failureDelegateASync, retryDelegateASync);
            }
            if (transaction.HasError)
            {
                yield return failureDelegateASync(transaction, retryDelegateASync, failureDelegateASync);
            }
        }

        protected IEnumerator HandleErrorHandlingResultASync(IError error, ATransaction transaction, RetryDelegateASync retryDelegateASync, FailureDelegateASync failureDelegateASync)
        {
            errorHandlingResult = error.ErrorHandlingResult;
            if (errorHandlingResult == ErrorHandlingResult.RESOLVED || errorHandlingResult == ErrorHandlingResult.DELETED)
            {
                yield break;
            }

            // NONE counts as a failure, the same as FAILED: the error handler produced no usable
            // outcome.
            if (errorHandlingResult == ErrorHandlingResult.NONE || errorHandlingResult == ErrorHandlingResult.FAILED)
            {
                HandleFailedErrorHandling();
            }
            else if (errorHandlingResult == ErrorHandlingResult.RETRY)
            {
                yield return RetryTransactionASync(transaction, retryDelegateASync, failureDelegateASync);
            }
        }

        private IError HandleTransactionError(ATransaction transaction)
        {
            ATransaction.TransactionStatus status = transaction.Status;
			
            return errorHandler.HandleLoadTransactionError(transaction, uIManager.Overlay, saveManager, localizer.GetUserInterfaceText(SAVE_DATA_TEXT_KEY));
        }

        /// <summary>
        /// Schedules a reset, requeues and tracks the transaction, and waits until the reset has
        /// happened. It then lets the retry delegate run and judge the transaction again, so a
        /// retry passes through the same success and failure checks.
        /// </summary>
        private IEnumerator RetryTransactionASync(ATransaction transaction, RetryDelegateASync retryDelegateASync, FailureDelegateASync failureDelegateASync)
        {
            transaction.ScheduleForReset();
            storage.EnqueueTransaction(transaction);
            saveManager.AddLoadTransactionToTracker(transaction);

            while (transaction.IsScheduledForReset) yield return null;
			
            yield return retryDelegateASync(transaction, failureDelegateASync, retryDelegateASync);
        }

        private void HandleFailedErrorHandling()
        {
            isSuccess = false;
        }

        protected delegate IEnumerator FailureDelegateASync(ATransaction transaction, RetryDelegateASync retryDelegateASync, FailureDelegateASync failureDelegate);

        protected delegate IEnumerator RetryDelegateASync(ATransaction transaction, FailureDelegateASync failureDelegate, RetryDelegateASync retryDelegateASync);
    }
}
