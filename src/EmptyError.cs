/*
 * EMPTY error that asks for the transaction to be retried while it has made fewer than maxAttempts
 * attempts, and otherwise marks it RESOLVED, finishing within HandleError. With maxAttempts 3,
 * attempts 0 to 2 retry and 3 resolves.
 */
namespace Reptile
{
	public class EmptyError : ABaseError
	{
		public EmptyError(ATransaction transaction, int maxAttempts) : base(AErrorHandler.ErrorType.EMPTY)
		{
			this.transaction = transaction;
			this.maxAttempts = maxAttempts;
		}

		public override void HandleError()
		{
			if (this.transaction.Attempts < this.maxAttempts)
			{
				this.RetryTransaction();
				return;
			}

			this.ResolveTransaction();
		}

		private void RetryTransaction()
		{
			this.ChangeStatus(ErrorHandlingResult.RETRY);
			this.FinishErrorHandling();
		}

		private void ResolveTransaction()
		{
			this.ChangeStatus(ErrorHandlingResult.RESOLVED);
			this.FinishErrorHandling();
		}

		private ATransaction transaction;
		private int maxAttempts;
	}
}
