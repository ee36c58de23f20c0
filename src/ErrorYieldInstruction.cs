using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// Keeps a coroutine waiting until the error's handling (its popup) has finished.
	/// </summary>
	public class ErrorYieldInstruction : CustomYieldInstruction
	{
		private IError error;

		public ErrorYieldInstruction(IError error)
		{
			this.error = error;
		}

		public override bool keepWaiting
		{
			get { return !error.IsDone; }
		}
	}
}
