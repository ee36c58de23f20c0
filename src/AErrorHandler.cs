/*
 * Routes failed save, load and delete transactions to error objects and feeds them into an
 * ErrorQueue component. That component is instantiated from a prefab under Core.Instance's
 * transform when the handler is constructed. The Handle...TransactionError methods read the
 * transaction's Status and pick a handler. The abstract handlers let a subclass build the concrete
 * errors, while the no-access error is built here. Once InterruptWork or Dispose sets isStopped,
 * every public entry point returns null or false and nothing more is queued.
 */
using UnityEngine;

namespace Reptile
{
	public abstract class AErrorHandler : IInterruptable
    {
		public bool IsHandlingError
		{
			get
			{
				return this.errorQueue.IsHandlingError;
			}
		}

		public AErrorHandler(GameObject errorQueuePrefab)
		{
			this.InstantiateErrorQueue(errorQueuePrefab);
		}

		/// <summary>
		/// Blocks new errors and clears the waiting ones; an error already being handled is left
		/// running in the queue.
		/// </summary>
		public void InterruptWork()
		{
			this.isStopped = true;
			this.errorQueue.InterruptWork();
		}

		/// <summary>
		/// After this the errorQueue field is null; the public Handle methods check isStopped first
		/// and so do not reach it.
		/// </summary>
		public void Dispose()
		{
			this.isStopped = true;
			this.errorQueue.Dispose();
			this.errorQueue = null;
		}

		public bool HandleCustomError(IError error)
		{
			if (this.isStopped)
			{
				return false;
			}

			return this.AddErrorToQueue(error);
		}

		/// <summary>
		/// CORRUPTED_DATA goes to HandleCorruptedLoadTransaction, which splits save-slot files from
		/// other data. NO_ACCESS gets the shared no-access error. Any other status yields null.
		/// </summary>
		public IError HandleLoadTransactionError(ATransaction loadTransaction, Overlay overlay, SaveManager saveManager, string dataObjectName, string customPopupMessage = "")
		{
			if (this.isStopped)
			{
				return null;
			}

			if (loadTransaction.Status == ATransaction.TransactionStatus.CORRUPTED_DATA)
			{
				return this.HandleCorruptedLoadTransaction(loadTransaction, overlay, saveManager, dataObjectName, customPopupMessage);
			}

			if (loadTransaction.Status == ATransaction.TransactionStatus.NO_ACCESS)
			{
				return HandleNoAccessToDataError(loadTransaction, overlay);
			}

			return null;
		}

		public IError HandleSaveTransactionError(ATransaction saveTransaction, Overlay overlay)
		{
			if (this.isStopped)
			{
				return null;
			}

			// EXCEPTION is only logged; it matches none of the checks below, so the method returns
			// null for it.
			if (saveTransaction.Status == ATransaction.TransactionStatus.EXCEPTION)
			{
				Debug.Log("Encountered unhandeled exception in transaction!");
			}

			if (saveTransaction.Status == ATransaction.TransactionStatus.NO_STORAGE)
			{
				return HandleNoDiskSpaceSaveError(saveTransaction, overlay);
			}

			if (saveTransaction.Status == ATransaction.TransactionStatus.CORRUPTED_DATA)
			{
				return HandleCorruptedDataSaveError(saveTransaction, overlay);
			}
			
			if(saveTransaction.Status == ATransaction.TransactionStatus.NO_ACCESS)
			{
				return HandleNoAccessToDataError(saveTransaction, overlay);
			}

			return null;
		}

		public IError HandleDeleteTransactionError(ATransaction deleteTransaction, Overlay overlay)
		{
			if (this.isStopped)
			{
				return null;
			}

			if(deleteTransaction.Status == ATransaction.TransactionStatus.NO_ACCESS)
			{
				return HandleNoAccessToDataError(deleteTransaction, overlay);
			}

			return null;
		}

		public abstract IError HandleNoDiskSpaceSaveError(ATransaction saveTransaction, Overlay overlay);

		public abstract IError HandleCorruptedDataLoadError(ATransaction loadTransaction, Overlay overlay, string dataObjectName, string customPopupMessage = "");

		public abstract IError HandleCorruptedSaveSlotLoadError(ATransaction loadTransaction, Overlay overlay, SaveManager saveManager);

		public abstract IError HandleCorruptedDataSaveError(ATransaction saveTransaction, Overlay overlay);

		private IError HandleCorruptedLoadTransaction(ATransaction loadTransaction, Overlay overlay, SaveManager saveManager, string dataObjectName, string customPopupMessage)
		{
			if (this.isStopped)
			{
				return null;
			}

			// Only a file transaction flagged IsSaveSlotTransaction takes the save-slot path; a
			// non-file transaction with corrupted data is handled as plain corrupted data.
			if (loadTransaction is AFileTransaction && (loadTransaction as AFileTransaction).IsSaveSlotTransaction)
			{
				return this.HandleCorruptedSaveSlotLoadError(loadTransaction, overlay, saveManager);
			}
			return this.HandleCorruptedDataLoadError(loadTransaction, overlay, dataObjectName, customPopupMessage);
		}

		protected bool AddErrorToQueue(IError error)
		{
			return this.errorQueue.AddError(error);
		}

		/// <summary>
		/// Returns null for any status but NO_ACCESS. Unlike the subclass handlers, it returns the
		/// new error whether or not the queue accepted it.
		/// </summary>
		protected virtual IError HandleNoAccessToDataError(ATransaction transaction, Overlay overlay)
		{
			if (transaction.Status != ATransaction.TransactionStatus.NO_ACCESS)
			{
				return null;
			}

			IError error = new NoAccessToDataError(transaction, overlay);
			this.AddErrorToQueue(error);

			return error;
		}

		private void InstantiateErrorQueue(GameObject errorQueuePrefab)
		{
			// The queue object is parented to Core.Instance, so Core must exist before any handler
			// is constructed.
			GameObject errorQueue = GameObject.Instantiate(errorQueuePrefab, Core.Instance.transform);
			this.errorQueue = errorQueue.GetComponent<ErrorQueue>();
		}

		private bool isStopped;
		private ErrorQueue errorQueue;

		/// <summary>
		/// Each ABaseError subclass passes one of these to its base constructor, and ErrorQueue
		/// uses it to turn away a new error while one of the same type is unfinished.
		/// </summary>
		public enum ErrorType
		{
			NONE,
			NO_DISK_SPACE,
			CORRUPTED_SAVE_DATA,
			CORRUPTED_SAVE_SLOT,
			NO_ACCESS,
			EMPTY
		}
	}
}
