using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// Keeps a coroutine waiting until the transaction has finished on the storage thread.
	/// </summary>
	public class TransactionYieldInstruction : CustomYieldInstruction
	{
		private ATransaction transaction;
		private AStorage storage;

		public TransactionYieldInstruction(ATransaction transaction, AStorage storage)
		{
			this.transaction = transaction;
			this.storage = storage;
		}

		public override bool keepWaiting
		{
			get { return !storage.IsDisposed && !transaction.IsDone; }
		}
	}
}
