/*
 * Can be yielded from a Unity coroutine. Unity reads keepWaiting each frame and resumes the
 * coroutine once it returns false.
 */
using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// Keeps a coroutine waiting until every transaction of a batch has finished.
	/// </summary>
	public class TransactionsYieldInstruction : CustomYieldInstruction
	{
		private ATransaction[] transactions;
		private AStorage storage;

		public TransactionsYieldInstruction(ATransaction[] transactions, AStorage storage)
		{
			this.transactions = transactions;
			this.storage = storage;
		}

		public override bool keepWaiting
		{
			get
			{
				// A disposed storage ends the wait even while transactions are unfinished, so
				// callers must still check each IsDone.
				if (storage.IsDisposed)
				{
					return false;
				}

				for (int i = 0; i < transactions.Length; i++)
				{
					// Null entries count as finished; an empty array never waits.
					if (transactions[i] != null && !transactions[i].IsDone)
					{
						return true;
					}
				}
				return false;
			}
		}

		public ATransaction GetTransaction(int index)
		{
			return transactions[index];
		}

		public int GetTransactionsCount()
		{
			return transactions.Length;
		}
	}
}
