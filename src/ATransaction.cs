/*
 * Base class for queued storage operations: a transaction starts BUSY, and every later
 * ChangeStatus to another status counts an attempt and raises OnTransactionDone. ScheduleForReset
 * only sets a flag, and AStorage resets the transaction to BUSY when it next reaches the queue
 * head.
 */
using System;

namespace Reptile{
	public abstract class ATransaction{
		public delegate void TransactionDoneDelegate(ATransaction transaction);
		public event TransactionDoneDelegate OnTransactionDone;

		public TransactionStatus Status => status;
		/// <summary>
		/// Any status other than BUSY counts as done, RETRY included.
		/// </summary>
		public bool IsDone => status != TransactionStatus.BUSY;
		public bool IsSuccess => status == TransactionStatus.SUCCESS;
		public bool HasError => IsDone && status != TransactionStatus.SUCCESS;
		public int Attempts => attempts;
		public bool IsScheduledForReset => isScheduledForReset;
		public Exception Exception { 
			get => exception;
			set => exception = value;
		}

		private TransactionStatus status;
		private Exception exception;
		private int attempts;
		private bool isScheduledForReset;

		public ATransaction(){
			ResetTransaction();
		}

		public abstract void StartTransaction(AStorage storage);

		public void ChangeStatus(TransactionStatus newStatus){
			status = newStatus;

			if(status != TransactionStatus.BUSY){
				// ResetTransaction does not clear this count: a transaction that fails, is reset
				// and fails again reports 2.
				attempts ++;
				// Handlers run on whichever thread calls ChangeStatus.
				if(OnTransactionDone != null)
					OnTransactionDone(this);
			}
		}

		public void ScheduleForReset(){
			isScheduledForReset = true;
		}

		public void ResetTransaction(){
			status = TransactionStatus.BUSY;
			isScheduledForReset = false;
		}

		public override string ToString(){
			return string.Format("Transaction status: {0}",status);
		}

		public enum TransactionStatus{
			BUSY,
			EXCEPTION,
			FILE_NOT_FOUND,
			NO_STORAGE,
			CORRUPTED_DATA,
			NO_ACCESS,
			SUCCESS,
			RETRY
		}
	}
}
