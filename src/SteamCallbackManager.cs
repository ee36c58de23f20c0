/*
 * Runs one Steam Remote Storage asynchronous file write at a time. FileWriteASync records a
 * command, ExecuteCurrentCommands (pumped from PlatformSteam.Update) issues it once, and the
 * CallResult handler stores the result and marks the command done.
 */
using Steamworks;

namespace Reptile
{
    /// <summary>
    /// A struct, so the manager holds it by value, and the FileWriteASyncCommand property hands out
    /// copies that do not follow later changes.
    /// </summary>
    public struct FileWriteASyncCommand : ISteamCommand
    {
        public string fileName;
        public byte[] buffer;

        private bool isExecuted;
        private bool isDone;

        public bool ioFailure;
        public RemoteStorageFileWriteAsyncComplete_t callback;

        public bool IsDone { get => isDone; set => isDone = value; }
        public bool IsExecuted { get => isExecuted; set => isExecuted = value; }
        /// <summary>
        /// A default command has null fields and is invalid, so nothing runs until FileWriteASync
        /// is called.
        /// </summary>
        public bool IsValid { get => fileName != null && buffer != null; }
    }

    public class SteamCallbackManager
    {
        private CallResult<RemoteStorageFileWriteAsyncComplete_t> remoteStorageFileWriteAsyncCallResult;
        private FileWriteASyncCommand fileWriteASyncCommand;

        public FileWriteASyncCommand FileWriteASyncCommand => fileWriteASyncCommand;

        private bool isDisposed;

        public SteamCallbackManager()
        {
            remoteStorageFileWriteAsyncCallResult = CallResult<RemoteStorageFileWriteAsyncComplete_t>.Create(OnSteamRemoteStorageFileWriteASyncComplete);
        }

        public void Dispose()
        {
            isDisposed = true;
        }

        public void FileWriteASync(string fileName, byte[] buffer)
        {
            // Replaces any previous command, pending or finished, with a fresh one that has not
            // been executed.
            fileWriteASyncCommand = new FileWriteASyncCommand();
            fileWriteASyncCommand.buffer = buffer;
            fileWriteASyncCommand.fileName = fileName;
        }

        public void ExecuteCurrentCommands()
        {
            if (fileWriteASyncCommand.IsValid && !fileWriteASyncCommand.IsExecuted)
            {
                ExecuteFileWriteASyncCommand();
            }
        }

        private void ExecuteFileWriteASyncCommand()
        {
            // Marked executed first so later frames do not issue the same write again.
            fileWriteASyncCommand.IsExecuted = true;
            SteamAPICall_t steamAPICall = SteamRemoteStorage.FileWriteAsync(fileWriteASyncCommand.fileName, fileWriteASyncCommand.buffer, (uint)fileWriteASyncCommand.buffer.Length);
            remoteStorageFileWriteAsyncCallResult.Set(steamAPICall);
        }

        private void OnSteamRemoteStorageFileWriteASyncComplete(RemoteStorageFileWriteAsyncComplete_t callback, bool ioFailure)
        {
            // After Dispose, completions are dropped and the command never becomes done.
            if (isDisposed)
            {
                return;
            }
            fileWriteASyncCommand.callback = callback;
            fileWriteASyncCommand.ioFailure = ioFailure;
            fileWriteASyncCommand.IsDone = true;
        }
    }
}
