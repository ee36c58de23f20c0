/*
 * Defines an error contract with a start call and an update call, a done flag, a handling result
 * and a finished event that passes the error itself to its listeners.
 */
namespace Reptile {
    public delegate void ErrorHandlerFinishedDelegate(IError error);

    public enum ErrorHandlingResult {
        /// <summary>
        /// NONE is 0, the default value of an unset result.
        /// </summary>
        NONE,
        RESOLVED,
        RETRY,
        DELETED,
        FAILED,
    }

    public interface IError {
        AErrorHandler.ErrorType ErrorType { get; }
        bool IsDone { get; }
        ErrorHandlingResult ErrorHandlingResult { get; }

        event ErrorHandlerFinishedDelegate OnErrorHandlerFinished;

        void HandleError();
        void UpdateError();
    }
}
