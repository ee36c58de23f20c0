/*
 * Unity component that runs queued errors one at a time from its Update. When no error is current,
 * it dequeues the next one and calls HandleError. While one is current, it calls UpdateError each
 * frame. Once that error is IsDone, the queue clears it and starts the next in the same frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	public class ErrorQueue : MonoBehaviour, IInterruptable
	{
		public bool IsHandlingError
		{
			get
			{
				return this.currentError != null;
			}
		}

		public void InterruptWork()
		{
			// Only waiting errors are dropped; currentError keeps running.
			if (this.errorQueue != null)
			{
				this.errorQueue.Clear();
			}
		}

		public void Dispose()
		{
			this.errorQueue = null;
			this.currentError = null;
		}

		public bool AddError(IError error)
		{
			// Turns away an error equal to one already waiting (same ErrorType for ABaseError) or
			// of the same type as an unfinished current error.
			if (this.errorQueue.Contains(error) || (this.IsHandlingError && !this.currentError.IsDone && this.currentError.ErrorType == error.ErrorType))
			{
				return false;
			}

			this.AddToQueue(error);
			return true;
		}

		private void Awake()
		{
			// The queue is created here, so AddError must not be called before Awake has run.
			this.errorQueue = new Queue<IError>();
		}

		private void Update()
		{
			this.UpdateQueue();
		}

		private void OnDestroy()
		{
			this.errorQueue = null;
			this.currentError = null;
		}

		private void AddToQueue(IError error)
		{
			this.errorQueue.Enqueue(error);
		}

		private void UpdateQueue()
		{
			if (this.IsHandlingError)
			{
				this.UpdateHandlingError();
				return;
			}

			this.AttemptHandleNextError();
		}

		private void UpdateHandlingError()
		{
			this.currentError.UpdateError();

			if (!this.currentError.IsDone)
			{
				return;
			}

			this.currentError = null;
			this.AttemptHandleNextError();
		}

		private void AttemptHandleNextError()
		{
			this.HandleNextError();
		}

		private void HandleNextError()
		{
			if (this.errorQueue.Count == 0)
			{
				return;
			}

			this.currentError = this.errorQueue.Dequeue();
			this.currentError.HandleError();
		}

		private Queue<IError> errorQueue;
		private IError currentError;
	}
}
