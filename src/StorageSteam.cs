/*
 * Implements AStorage for Steam: local transactions use System.IO files, and cloud ones use
 * SteamRemoteStorage addressed by file name alone. Local work, cloud loads, deletes and listings
 * finish synchronously inside the Platform call on the storage thread. Cloud saves and renames
 * instead hand their bytes to the SteamCallbackManager and record the transaction in
 * currentSaveTransaction. StorageUpdate, which runs on every loop pass, polls the manager's
 * FileWriteASyncCommand and sets the final status when the write completes. It also releases
 * Steam's per-thread memory for the storage thread every 15 seconds.
 */
using System;
using System.IO;
using Steamworks;

namespace Reptile{

	public class StorageSteam : AStorage{
		
		/// <summary>
		/// Seconds between ReleaseCurrentThreadMemory calls.
		/// </summary>
		private const float MAX_TIME_FOR_MEMORY_CLEAN_UP = 15f;

		private CallResult<RemoteStorageFileWriteAsyncComplete_t> remoteStorageFileWriteAsyncCallResult;
		private TimeSpan maxTimeSpanForMemoryCleanUp = TimeSpan.Zero;
		private DateTime nextMemoryCleanupDateTime = DateTime.Now;

		/// <summary>
		/// The transaction awaiting an asynchronous Steam write, either a save or a rename. Only
		/// the next write replaces it, so it stays set after completion and its IsDone status stops
		/// the polling.
		/// </summary>
		private ATransaction currentSaveTransaction;
		private SteamCallbackManager steamCallbackManager;

		public StorageSteam(string storageDirectory, SteamCallbackManager steamCallbackManager) : base(storageDirectory){
			this.steamCallbackManager = steamCallbackManager;

			maxTimeSpanForMemoryCleanUp = TimeSpan.FromSeconds(MAX_TIME_FOR_MEMORY_CLEAN_UP);
			// The first cleanup falls due 15 seconds after construction.
			nextMemoryCleanupDateTime = DateTime.Now + TimeSpan.FromSeconds(MAX_TIME_FOR_MEMORY_CLEAN_UP);
		}

		public override void PlatformSaveData<T>(SaveTransaction<T> saveTransaction){
			if(saveTransaction.IsLocal){
				// The directory is created synchronously first, so File.Create can find it.
				CreateDirectoryForTransaction(saveTransaction);
				SaveLocalData(saveTransaction);
			}else{
				SaveCloudData(saveTransaction);
			}
		}

		public override void PlatformLoadData<T>(LoadTransaction<T> loadTransaction){
			if(loadTransaction.IsLocal)
				AttemptLoadLocalData(loadTransaction);
			else
				LoadCloudData(loadTransaction);
		}

		public override void PlatformDeleteData(DeleteTransaction deleteTransaction){
			if(deleteTransaction.IsLocal)
				DeleteLocalData(deleteTransaction);
			else
				DeleteCloudData(deleteTransaction);
		}

		/// <summary>
		/// Always reports success without doing any work.
		/// </summary>
		public override bool PlatformInitUserSaveData(IUserId userId){
			return true;
		}
			
		public override void PlatformStartNextTransaction(){
			// Takes the queue head at once; no Steam condition delays the start.
			SetNextTransaction();
		}

		public override void PlatformRetrieveDirectoryInfo(DirectoryInfoTransaction directoryInfoTransaction){
			try{
				// Lists every file in Steam remote storage, whatever directories the transaction
				// holds. Each file's size is read but discarded.
				int numberOfFiles = SteamRemoteStorage.GetFileCount();
				directoryInfoTransaction.DirectoryFileNames = new string[numberOfFiles];
				for (int i = 0; i < numberOfFiles; i++){
					int size = 0;
					string fileName = SteamRemoteStorage.GetFileNameAndSize(i, out size);
					directoryInfoTransaction.DirectoryFileNames[i] = fileName;
				}

				directoryInfoTransaction.ChangeStatus(ATransaction.TransactionStatus.SUCCESS);
			}catch(Exception exception){
				SetTransactionExceptionStatus(directoryInfoTransaction, exception);
			}
		}

		public override void PlatformCreateDirectory(DirectoryCreateTransaction directoryCreateTransaction){
			if(directoryCreateTransaction.IsLocal)
				CreateDirectoryLocally(directoryCreateTransaction);
			else // steam has a flat storage layout, so therefore no need to create any directories
				directoryCreateTransaction.ChangeStatus(ATransaction.TransactionStatus.SUCCESS); 
		}

		public override void PlatformRenameFile(RenameFileTransaction renameFileTransaction){
			MoveFile(renameFileTransaction);
		}

		public override void PlatformClearUserSaveData(IUserId userId){
		}

		protected override void StorageUpdate(){
			UpdateCleanupSteamThreadMemory();

			// Polls only while a cloud write is outstanding.
			if(currentSaveTransaction != null && !currentSaveTransaction.IsDone)
				UpdateFileWriteASyncCommand();
		}

		private void UpdateFileWriteASyncCommand(){
			// The shared command is checked on each pass until Steam reports completion.
			if(steamCallbackManager.FileWriteASyncCommand.IsDone)
				HandleSteamRemoteStorageFileWriteASyncDone(steamCallbackManager.FileWriteASyncCommand);
		}

		private void HandleSteamRemoteStorageFileWriteASyncDone(FileWriteASyncCommand fileWriteASyncCommand){
			if(fileWriteASyncCommand.ioFailure)
				UnityEngine.Debug.Log("Received IO failure from Steam while attempting to save to disk!");

			// A non-OK result and an IO failure each count as a failure.
			if(fileWriteASyncCommand.callback.m_eResult != EResult.k_EResultOK || fileWriteASyncCommand.ioFailure)
				HandleSteamRemoteStorageFileWriteFailure(fileWriteASyncCommand.callback.m_eResult, fileWriteASyncCommand.ioFailure);
			else
				HandleSteamRemoteStorageFileWriteSuccess();
		}

		private void HandleSteamRemoteStorageFileWriteSuccess(){
			RenameFileTransaction renameTransaction = currentSaveTransaction as RenameFileTransaction;
			// For a rename the copy now exists under the new name, so the old file is deleted
			// before success is reported.
			if(renameTransaction != null)
				SteamRemoteStorage.FileDelete(renameTransaction.OldFileName);
			currentSaveTransaction.ChangeStatus(ATransaction.TransactionStatus.SUCCESS);
		}

		private void HandleSteamRemoteStorageFileWriteFailure(EResult result, bool ioFailure){
			UnityEngine.Debug.Log("Could not save to Steam cloud, result received: " + result);
			ulong totalQuotaBytes = 0, remainingQuotaBytes = 0;
			SteamRemoteStorage.GetQuota(out totalQuotaBytes, out remainingQuotaBytes);
			UnityEngine.Debug.Log("totalQuotaBytes: " + totalQuotaBytes);
			UnityEngine.Debug.Log("remainingQuotaBytes: " + remainingQuotaBytes);

			// Access denial and any IO failure map to NO_ACCESS. Every other result, InvalidParam
			// included, ends as NO_STORAGE.
			if(result == EResult.k_EResultAccessDenied || result == EResult.k_EResultIOFailure || ioFailure){
				currentSaveTransaction.ChangeStatus(ATransaction.TransactionStatus.NO_ACCESS);
				return;
			}

			if(result == EResult.k_EResultInvalidParam){
				currentSaveTransaction.ChangeStatus(ATransaction.TransactionStatus.NO_STORAGE);
				return;
			}
			currentSaveTransaction.ChangeStatus(ATransaction.TransactionStatus.NO_STORAGE);
		}

		private void SaveLocalData<T>(SaveTransaction<T> saveTransaction) where T : class{
			FileStream fileStream = null;
			try{
				// File.Create overwrites an existing file, so a save replaces the previous
				// contents.
				fileStream = File.Create(saveTransaction.FullPath);
				WriteToStream(fileStream, saveTransaction);
				saveTransaction.ChangeStatus(ATransaction.TransactionStatus.SUCCESS);
			}catch(DirectoryNotFoundException exception){
				HandleTransactionException(saveTransaction, exception);
			}catch(UnauthorizedAccessException){
				saveTransaction.ChangeStatus(ATransaction.TransactionStatus.NO_ACCESS);
			}catch(IOException exception){
				HandleTransactionException(saveTransaction, exception);
			}finally{
				if(fileStream != null)
					fileStream.Dispose();
			}
		}

		private void SaveCloudData<T>(SaveTransaction<T> saveTransaction) where T : class{
			MemoryStream memoryStream = null;
			try{
				// Serializes into memory first, so the size can be checked against the quota
				// before anything is written.
				memoryStream = new MemoryStream();
				ulong totalQuotaBytes = 0, remainingQuotaBytes = 0;
				SteamRemoteStorage.GetQuota(out totalQuotaBytes, out remainingQuotaBytes);

				WriteToStream(memoryStream, saveTransaction);
				byte[] memoryBuffer = memoryStream.ToArray();

				// The size must be strictly below the remaining quota: a 1000-byte file with 1000
				// bytes left ends as NO_STORAGE. The cloud file is written under FileName alone.
				if((UInt64) memoryBuffer.Length < remainingQuotaBytes)
					WriteFileASync(saveTransaction, saveTransaction.FileName, memoryBuffer);
				else
					saveTransaction.ChangeStatus(ATransaction.TransactionStatus.NO_STORAGE);
			}catch(IOException exception){
				HandleTransactionException(saveTransaction, exception);
			}finally{
				if (memoryStream != null){
					memoryStream.Dispose();
				}
			}

		}

		/// <summary>
		/// The transaction stays BUSY here, and the polling in StorageUpdate sets its status later.
		/// </summary>
		private void WriteFileASync(ATransaction transaction, string fileName, byte[] memoryBuffer){
			// store the transaction we're saving
			currentSaveTransaction = transaction;

			steamCallbackManager.FileWriteASync(fileName,memoryBuffer);
		}

		private void HandleTransactionException(ATransaction transaction, Exception exception){
			SetTransactionExceptionStatus(transaction, exception);
		}
			
		private void AttemptLoadLocalData<T>(LoadTransaction<T> loadTransaction) where T : class{
			// A missing file ends as FILE_NOT_FOUND without anything being opened.
			if(File.Exists(loadTransaction.FullPath))
				LoadLocalData(loadTransaction);
			else
				loadTransaction.ChangeStatus(ATransaction.TransactionStatus.FILE_NOT_FOUND);
		}


		private void LoadLocalData<T>(LoadTransaction<T> loadTransaction) where T : class{
			FileStream fileStream = null;
			try{
				// EndOfStream, Argument and KeyNotFound exceptions map to CORRUPTED_DATA, and file
				// system errors map to NO_ACCESS, FILE_NOT_FOUND or EXCEPTION. The specific
				// IOException subclasses must be caught before IOException itself.
				fileStream = File.Open(loadTransaction.FullPath, FileMode.Open);
				ReadFromStream(fileStream, loadTransaction);
				loadTransaction.ChangeStatus(ATransaction.TransactionStatus.SUCCESS);
			}catch(EndOfStreamException){
				loadTransaction.ChangeStatus(ATransaction.TransactionStatus.CORRUPTED_DATA);
			}catch(ArgumentException){
				loadTransaction.ChangeStatus(ATransaction.TransactionStatus.CORRUPTED_DATA);
			}catch(DirectoryNotFoundException exception){
				HandleLoadTransactionException(loadTransaction, exception);
			}catch(UnauthorizedAccessException){ 
				loadTransaction.ChangeStatus(ATransaction.TransactionStatus.NO_ACCESS);
			}catch(FileNotFoundException){
				loadTransaction.ChangeStatus(ATransaction.TransactionStatus.FILE_NOT_FOUND);
			}catch(IOException exception){
				HandleLoadTransactionException(loadTransaction, exception);
			}catch(System.Collections.Generic.KeyNotFoundException){
				loadTransaction.ChangeStatus(ATransaction.TransactionStatus.CORRUPTED_DATA);
			}finally{
				if(fileStream != null)
					fileStream.Dispose();
			}
		}

		private void LoadCloudData<T>(LoadTransaction<T> loadTransaction) where T : class{
			// Cloud files are found by FileName alone; the transaction's directory is not used.
			if(SteamRemoteStorage.FileExists(loadTransaction.FileName))
				LoadData(loadTransaction);
			else
				loadTransaction.ChangeStatus(ATransaction.TransactionStatus.FILE_NOT_FOUND);
		}

		private void LoadData<T>(LoadTransaction<T> loadTransaction) where T : class{
			MemoryStream memoryStream = null;
			try{
				// The whole file is read into one buffer in a single call.
				int fileSize = SteamRemoteStorage.GetFileSize(loadTransaction.FileName);

				byte[] data = new byte[fileSize];
				int bytesRead = SteamRemoteStorage.FileRead(loadTransaction.FileName, data, fileSize);

				// An empty file or a short read, for example 80 of 100 bytes, ends as
				// CORRUPTED_DATA without deserializing.
				if(bytesRead == fileSize && fileSize > 0){
					memoryStream = new MemoryStream(data);
					ReadFromStream(memoryStream, loadTransaction);
					loadTransaction.ChangeStatus(ATransaction.TransactionStatus.SUCCESS);
				}else{
					loadTransaction.ChangeStatus(ATransaction.TransactionStatus.CORRUPTED_DATA);
				}
			}catch(EndOfStreamException){
				loadTransaction.ChangeStatus(ATransaction.TransactionStatus.CORRUPTED_DATA);
			}catch(ArgumentException){
				loadTransaction.ChangeStatus(ATransaction.TransactionStatus.CORRUPTED_DATA);
			}catch(IncorrectFormatException){
				loadTransaction.ChangeStatus(ATransaction.TransactionStatus.CORRUPTED_DATA);
			}catch(InvalidDataException){
				loadTransaction.ChangeStatus(ATransaction.TransactionStatus.CORRUPTED_DATA);
			}catch(IOException exception){
				HandleLoadTransactionException(loadTransaction, exception);
			}catch(System.Collections.Generic.KeyNotFoundException){
				loadTransaction.ChangeStatus(ATransaction.TransactionStatus.CORRUPTED_DATA);
			}finally{
				if (memoryStream != null){
					memoryStream.Dispose();
				}
			}
		}
			
		private void HandleLoadTransactionException<T>(LoadTransaction<T> loadTransaction, Exception exception) where T : class{
			if(exception is IOException)
				SetTransactionExceptionStatus(loadTransaction, exception);
			else
				loadTransaction.ChangeStatus(ATransaction.TransactionStatus.CORRUPTED_DATA);
		}

		private void DeleteLocalData(DeleteTransaction deleteTransaction){
			try{
				// File.Delete does not throw for a missing file, so that case ends as SUCCESS. A
				// missing directory throws DirectoryNotFoundException and ends as EXCEPTION.
				File.Delete(deleteTransaction.FullPath);
				deleteTransaction.ChangeStatus(ATransaction.TransactionStatus.SUCCESS);
			}catch(DirectoryNotFoundException exception){
				HandleTransactionException(deleteTransaction, exception);
			}catch(UnauthorizedAccessException){
				deleteTransaction.ChangeStatus(ATransaction.TransactionStatus.NO_ACCESS);
			}catch(IOException){
				// Other IO errors, such as a file in use, map to NO_ACCESS.
				deleteTransaction.ChangeStatus(ATransaction.TransactionStatus.NO_ACCESS);
			}
		}

		private void DeleteCloudData(DeleteTransaction deleteTransaction){
			// A missing cloud file ends as FILE_NOT_FOUND before any delete is tried.
			if(SteamRemoteStorage.FileExists(deleteTransaction.FileName))
				DeleteData(deleteTransaction);
			else
				deleteTransaction.ChangeStatus(ATransaction.TransactionStatus.FILE_NOT_FOUND);
		}

		private void DeleteData(DeleteTransaction deleteTransaction){
			bool success = SteamRemoteStorage.FileDelete(deleteTransaction.FileName);

			// Since the user succesfully logged in we know that there is no OS-level problems with the save, so a delete failure
			// should never occur. If it ever does it means we have made a programmatically error, and the game should
			// exit to avoid data leaks/bad storage state.
			if(!success)
				throw new Exception("Could not delete data! Terminating storage thread and game.");
			
			deleteTransaction.ChangeStatus(success ? ATransaction.TransactionStatus.SUCCESS : ATransaction.TransactionStatus.EXCEPTION);
		}
			
		private void HandleExceptionInDebugBuild(Exception exception){
		}

		private void MoveFile(RenameFileTransaction renameTransaction){
			// Only a missing source file is turned into a status here. Otherwise the rename
			// reports through the asynchronous write or as CORRUPTED_DATA.
			try{
				MoveFileSteam(renameTransaction);
			}catch(FileNotFoundException){
				renameTransaction.ChangeStatus(ATransaction.TransactionStatus.FILE_NOT_FOUND);
			}
		}

		/// <summary>
		/// Steam has no rename, so the file is read, written again under the new name and deleted
		/// once that write succeeds. A short read ends as CORRUPTED_DATA and keeps the old file.
		/// </summary>
		private void MoveFileSteam(RenameFileTransaction renameTransaction){
			if(SteamRemoteStorage.FileExists(renameTransaction.OldFileName) == false)
				throw new FileNotFoundException();

			//in case a file with the new name already exists, get a new unique name for the file
			string newFileName = renameTransaction.NewFileName;
			bool newFileExists = SteamRemoteStorage.FileExists(newFileName);
			if(newFileExists){
				// The replacement name comes from IOUtility, and the transaction's NewFileName is
				// left unchanged.
				newFileName = IOUtility.GenerateUniqueNewFilePath(renameTransaction.NewFileName, newFileExists);
			}

			// The whole old file is buffered in memory for the copy.
			int oldFileSize = SteamRemoteStorage.GetFileSize(renameTransaction.OldFileName);
			byte[] oldFileData = new byte[oldFileSize];
			if(SteamRemoteStorage.FileRead(renameTransaction.OldFileName, oldFileData, oldFileSize) != oldFileSize){
				renameTransaction.ChangeStatus(ATransaction.TransactionStatus.CORRUPTED_DATA);
				return;
			}

			// The status stays BUSY until the write completes. The old file is deleted only after
			// a successful write.
			WriteFileASync(renameTransaction, newFileName, oldFileData);

		}

		private void CreateDirectoryLocally(DirectoryCreateTransaction directoryCreateTransaction){
			try{
				// A directory that already exists also counts as success.
				if(!Directory.Exists(directoryCreateTransaction.DirectoryName))
					Directory.CreateDirectory(directoryCreateTransaction.DirectoryName);

				directoryCreateTransaction.ChangeStatus(ATransaction.TransactionStatus.SUCCESS);
			}catch(DirectoryNotFoundException exception){
				HandleTransactionException(directoryCreateTransaction, exception);
			}catch(UnauthorizedAccessException){
				directoryCreateTransaction.ChangeStatus(ATransaction.TransactionStatus.NO_ACCESS);
			}catch(IOException){
				directoryCreateTransaction.ChangeStatus(ATransaction.TransactionStatus.NO_ACCESS);
			}
		}

		private void UpdateCleanupSteamThreadMemory(){
			// While Steam is uninitialized the due time is not advanced. If Steam starts late,
			// that time has already passed, so the first pass afterwards releases at once.
			if(!SteamManager.Initialized)
				return;

			if(DateTime.Now >= nextMemoryCleanupDateTime){	
				// This runs on the storage thread, so it releases that thread's Steam memory.
				SteamAPI.ReleaseCurrentThreadMemory();
				nextMemoryCleanupDateTime = DateTime.Now + maxTimeSpanForMemoryCleanUp;
			}
		}
	}

}
