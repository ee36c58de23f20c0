/*
 * Base class for queued errors. A subclass starts its work in HandleError, UpdateError is polled
 * while it runs, and the subclass records an outcome with ChangeStatus. FinishErrorHandling then
 * ends it by setting IsDone and raising OnErrorHandlerFinished.
 */
namespace Reptile
{
	public abstract class ABaseError : IError
	{
		public AErrorHandler.ErrorType ErrorType
		{
			get
			{
				return this.errorType;
			}
		}

		public bool IsDone
		{
			get
			{
				return this.isDone;
			}
		}

		public ErrorHandlingResult ErrorHandlingResult
		{
			get
			{
				return this.errorHandlingResult;
			}
		}

		public ABaseError(AErrorHandler.ErrorType errorType)
		{
			this.errorType = errorType;
		}

		public abstract void HandleError();
		
		public virtual void UpdateError()
		{
		}

		/// <summary>
		/// Only ErrorType is compared, so two errors of the same type with different transactions
		/// count as equal, and a queue's Contains treats the second as already present.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is ABaseError))
			{
				return false;
			}

			return this.errorType == (obj as ABaseError).errorType;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		protected void ChangeStatus(ErrorHandlingResult errorHandlingResult)
		{
			this.errorHandlingResult = errorHandlingResult;
		}

		protected void FinishErrorHandling()
		{
			// IsDone is set before the event fires, so listeners already see the error as
			// finished.
			this.isDone = true;
			
			if(OnErrorHandlerFinished != null) OnErrorHandlerFinished(this);
		}

		public event ErrorHandlerFinishedDelegate OnErrorHandlerFinished;
		
		private bool isDone;
		private AErrorHandler.ErrorType errorType;
		private ErrorHandlingResult errorHandlingResult;
	}
}
