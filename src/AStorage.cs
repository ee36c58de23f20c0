/*
 * Queues file operations as transaction objects and runs them one at a time on a background thread
 * that the constructor starts. The public Save, Load, Delete, directory and rename methods build a
 * transaction whose path sits under storageDirectory. They enqueue it under transactionQueueLock
 * and return it at once, so callers watch its status or its OnTransactionDone event. On each pass
 * the thread loop offers the queue head to PlatformStartNextTransaction, whose subclass takes it
 * with SetNextTransaction; the transaction's StartTransaction then calls the matching abstract
 * Platform method. A transaction stays active until its status leaves BUSY, and the loop calls
 * StorageUpdate on every pass so subclasses can finish asynchronous work.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;

namespace Reptile{

	public abstract class AStorage : IInterruptable, ISubsystem{
		/// <summary>
		/// GetBackupFileName inserts this just before the extension.
		/// </summary>
		public const string BACKUP_AFFIX = "_backup";
		private const string TRANSACTION_THREAD_NAME = "TransactionThread";

		/// <summary>
		/// True from the moment a transaction is started until the loop finds it done with nothing
		/// else queued. A finished transaction still counts while it waits to be replaced.
		/// </summary>
		public bool IsBusy => activeTransaction != null;
		public bool IsAnyTransactionPending => transactionQueue.Count > 0;
		/// <summary>
		/// Compares the open generic type, so a SaveTransaction of any T counts. A non-generic
		/// transaction is never reported as saving.
		/// </summary>
		public bool IsSaving => activeTransaction is ATransaction active && active.GetType().IsGenericType && active.GetType().GetGenericTypeDefinition() == typeof(SaveTransaction<>);
		public bool IsLoading => activeTransaction is ATransaction active && active.GetType().IsGenericType && active.GetType().GetGenericTypeDefinition() == typeof(LoadTransaction<>);
		/// <summary>
		/// Turns false once the thread has left its loop and cleaned up after Dispose.
		/// </summary>
		public bool IsAllowedToDoFileOperations => transactionThread != null && transactionThread.IsAlive;
		/// <summary>
		/// Flips as soon as Dispose is called, before the thread has actually stopped.
		/// </summary>
		public bool IsDisposed => !isApplicationRunning;

		protected string storageDirectory = string.Empty;
		protected Queue<ATransaction> transactionQueue = new Queue<ATransaction>();
		/// <summary>
		/// Only SetNextTransaction assigns this, on the storage thread, and only
		/// HandleActiveTransaction clears it. The public status properties read it.
		/// </summary>
		protected ATransaction activeTransaction;

		private Thread transactionThread;
		/// <summary>
		/// Loop flag, cleared by TerminateStorageThread and checked once per loop pass.
		/// </summary>
		private bool isApplicationRunning = true;
		/// <summary>
		/// Guards every enqueue, dequeue, peek and clear of the queue between caller threads and
		/// the storage thread.
		/// </summary>
		private readonly object transactionQueueLock = new object();

		internal bool isUserSaveDataInitialized;

		public AStorage(string storageDirectory){
			this.storageDirectory = storageDirectory;
			// The thread runs UpdateStorage. As a background thread it does not keep the process
			// alive.
			transactionThread = new Thread(UpdateStorage);
			transactionThread.IsBackground = true;
			transactionThread.Name = TRANSACTION_THREAD_NAME;
			transactionThread.Start();
		}

		public string GetSubSystemInformation(){
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("** AStorage **");
			sb.AppendLine("*");
			sb.AppendLine("* Current transaction: " + (activeTransaction == null ? "No transaction active" : activeTransaction.ToString()));
			sb.AppendLine("* Transactions pending: " + transactionQueue.Count);
			// ToArray copies the queue, so the loop below walks a snapshot.
			ATransaction[] transactions = transactionQueue.ToArray();
			for(int i = 0; i < transactions.Length; ++i){
				sb.AppendLine("* Transactions in queue: " + transactions[i]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Only asks the loop to stop. The thread itself clears the queue and sets it to null in
		/// CleanUpStorage once its current pass ends.
		/// </summary>
		public virtual void Dispose(){
			TerminateStorageThread();
		}

		/// <summary>
		/// Drops queued transactions but leaves the active one running. The null check is needed
		/// because CleanUpStorage sets the queue to null when the thread ends.
		/// </summary>
		public virtual void InterruptWork(){
			lock(transactionQueueLock){
				if(transactionQueue != null)
					transactionQueue.Clear();
			}
		}

		/// <summary>
		/// Thread body: loops until Dispose, then releases the queue.
		/// </summary>
		private void UpdateStorage(){
			RunStorageLoop();
			CleanUpStorage();
		}

		protected virtual void CleanUpStorage(){
			lock(transactionQueueLock){
				transactionQueue.Clear();
				transactionQueue = null;
			}
		}

		protected void TerminateStorageThread(){
			isApplicationRunning = false;
		}

		/// <summary>
		/// Hook called once per loop pass on the storage thread, whether or not a transaction is
		/// active.
		/// </summary>
		protected virtual void StorageUpdate(){}

		private void RunStorageLoop(){
			// While a transaction is in progress the loop never sleeps, so StorageUpdate is polled
			// continuously. It sleeps 100 ms only on idle passes with an empty queue.
			while(isApplicationRunning){
				if(IsBusy){
					HandleActiveTransaction();
				}else{
					Sleep();
				}

				StorageUpdate();
			}
		}

		private void HandleActiveTransaction(){
			// A finished transaction is replaced directly by the next queued one, or cleared so
			// that IsBusy turns false. A transaction that is still BUSY is left alone, and the
			// loop keeps polling.
			if(activeTransaction.IsDone){
				if(transactionQueue.Count > 0)
					ScheduleNextTransaction();
				else
					activeTransaction = null;
			}
		}

		private void Sleep(){
			// Idle pass: starts the queue head if there is one, otherwise waits 100 ms. A newly
			// queued transaction may therefore wait up to that long before it starts.
			if(transactionQueue.Count > 0)
				ScheduleNextTransaction();
			else
				Thread.Sleep(100);
		}
				
		/// <summary>
		/// A null data returns null and queues nothing. Otherwise the returned transaction is
		/// already queued, and isLocal is passed on for the platform layer to act on.
		/// </summary>
		public SaveTransaction<T> SaveDataAtStorage<T>(T data, string fileName, string relativeDirectoryName, bool isLocal, DataSerializerFactory.FormatType formatType) where T : class{
			if(data == null)
				return null;

			SaveTransaction<T> saveTransaction = CreateSaveTransaction(data, fileName, relativeDirectoryName, isLocal,  formatType);
			EnqueueTransaction(saveTransaction);
			return saveTransaction;
		}

		/// <summary>
		/// Marks the transaction as a backup before queuing, so the flag is already set when the
		/// storage thread can start it.
		/// </summary>
		public SaveTransaction<T> SaveBackupDataAtStorage<T>(T data, string fileName, string relativeDirectoryName, bool isLocal, DataSerializerFactory.FormatType formatType) where T : class{
			if(data == null)
				return null;

			SaveTransaction<T> saveTransaction = CreateSaveTransaction(data, fileName, relativeDirectoryName, isLocal, formatType);
			saveTransaction.SetTransactionAsBackup();
			EnqueueTransaction(saveTransaction);
			return saveTransaction;
		}

		/// <summary>
		/// Save slots are always non-local: isLocal is fixed to false.
		/// </summary>
		public SaveTransaction<T> SaveDataAsSaveSlotAtStorage<T>(T data, string fileName, string relativeDirectoryName, DataSerializerFactory.FormatType formatType) where T : class{
			if(data == null)
				return null;

			SaveTransaction<T> saveTransaction = CreateSaveTransaction(data, fileName, relativeDirectoryName, false, formatType);
			saveTransaction.SetTransactionAsSaveSlot();
			EnqueueTransaction(saveTransaction);
			return saveTransaction;
		}

		/// <summary>
		/// Both the save slot and the backup flags are set before queuing.
		/// </summary>
		public SaveTransaction<T> SaveBackupDataAsSaveSlotAtStorage<T>(T data, string fileName, string relativeDirectoryName, DataSerializerFactory.FormatType formatType) where T : class{
			if(data == null)
				return null;

			SaveTransaction<T> saveTransaction = CreateSaveTransaction(data, fileName, relativeDirectoryName, false, formatType);
			saveTransaction.SetTransactionAsSaveSlot();
			saveTransaction.SetTransactionAsBackup();
			EnqueueTransaction(saveTransaction);
			return saveTransaction;
		}

		private SaveTransaction<T> CreateSaveTransaction<T>(T data, string fileName, string relativeDirectoryName, bool isLocal, DataSerializerFactory.FormatType formatType) where T : class{
			// Example: storageDirectory "saves" and relativeDirectoryName "profile" give
			// "saves/profile" with the platform separator. A rooted relativeDirectoryName replaces
			// storageDirectory, as Path.Combine does.
			string directoryName = Path.Combine(storageDirectory, relativeDirectoryName);
			return new SaveTransaction<T>(data, fileName, directoryName, isLocal, formatType);
		}
			
		/// <summary>
		/// A null data returns null without queuing anything.
		/// </summary>
		public LoadTransaction<T> LoadDataFromStorage<T>(T data, string fileName, string relativeDirectoryName, bool isLocal, DataSerializerFactory.FormatType formatType) where T : class{
			if(data == null)
				return null;

			LoadTransaction<T> loadTransaction = CreateLoadTransaction(data, fileName, relativeDirectoryName, isLocal, formatType);
			EnqueueTransaction(loadTransaction);
			return loadTransaction; 
		}

		/// <summary>
		/// Slot loads are always non-local.
		/// </summary>
		public LoadTransaction<T> LoadSaveSlotFromStorage<T>(T data, string fileName, string relativeDirectoryName, DataSerializerFactory.FormatType formatType) where T : class{
			if(data == null)
				return null;

			LoadTransaction<T> loadTransaction = CreateLoadTransaction(data, fileName, relativeDirectoryName, false, formatType);
			loadTransaction.SetTransactionAsSaveSlot();
			EnqueueTransaction(loadTransaction);
			return loadTransaction; 
		}


		private LoadTransaction<T> CreateLoadTransaction<T>(T data, string fileName, string directoryName, bool isLocal, DataSerializerFactory.FormatType formatType) where T : class{
			string fullDirectory = Path.Combine(storageDirectory, directoryName);
			return new LoadTransaction<T>(data, fileName, fullDirectory, isLocal, formatType);
		}
			
		/// <summary>
		/// Any thread may call this. The transaction starts only when the storage thread reaches it
		/// in first-in, first-out order.
		/// </summary>
		public void EnqueueTransaction(ATransaction transaction){
			lock(transactionQueueLock)
				transactionQueue.Enqueue(transaction);
		}

		/// <summary>
		/// Example: "save.dat" has its last '.' at index 4, giving "save_backup.dat". The name must
		/// contain a '.': with none, LastIndexOf gives -1 and Insert throws.
		/// </summary>
		public static string GetBackupFileName(string fileName){
			return fileName.Insert(fileName.LastIndexOf('.'), BACKUP_AFFIX);
		}

		/// <summary>
		/// The exception is stored before the status changes, so OnTransactionDone handlers already
		/// see it.
		/// </summary>
		protected void SetTransactionExceptionStatus(ATransaction transaction, Exception exception){
			transaction.Exception = exception;
			transaction.ChangeStatus(ATransaction.TransactionStatus.EXCEPTION);
		}

		/// <summary>
		/// Runs the directory creation at once on the calling thread instead of queuing it, so the
		/// directory exists before the save that follows. The save's DirectoryName already includes
		/// storageDirectory.
		/// </summary>
		public ATransaction CreateDirectoryForTransaction<T>(SaveTransaction<T> transaction) where T : class{
			DirectoryCreateTransaction newDirectoryTransaction = new DirectoryCreateTransaction(transaction.DirectoryName, transaction.IsLocal);
			newDirectoryTransaction.StartTransaction(this);
			return newDirectoryTransaction;
		}

		public DirectoryCreateTransaction CreateDirectory(string subDirectoryName, bool isLocal){
			// Unlike CreateDirectoryForTransaction, this is queued and runs in order with the
			// other transactions.
			DirectoryCreateTransaction newDirectoryTransaction = new DirectoryCreateTransaction(Path.Combine(storageDirectory, subDirectoryName), isLocal);
			EnqueueTransaction(newDirectoryTransaction);
			return newDirectoryTransaction;
		}

		public RenameFileTransaction RenameFile(string oldFilePath, string newFilePath){
			// Both paths are passed through as given, without combining them with
			// storageDirectory.
			RenameFileTransaction newDirectoryTransaction = new RenameFileTransaction(oldFilePath, newFilePath);
			EnqueueTransaction(newDirectoryTransaction);
			return newDirectoryTransaction;
		}
			
		protected void SetNextTransaction(){
			ATransaction transaction;
			lock(transactionQueueLock){
				// InterruptWork may have emptied the queue since ScheduleNextTransaction peeked.
				if(transactionQueue.Count == 0)
					return;
				transaction = transactionQueue.Dequeue();
			}
			// StartTransaction runs before activeTransaction is assigned. A transaction that
			// completes synchronously is therefore already done when it becomes active, and it is
			// replaced on the next pass.
			transaction.StartTransaction(this);
			activeTransaction = transaction;
		}
			
		protected void ReadFromStream<T>(Stream stream, LoadTransaction<T> loadTransaction) where T : class{
			// A new serializer is created on every call from the transaction's FormatType.
			DataSerializerFactory.CreateFormatSerializer(loadTransaction.FormatType).Read(stream, loadTransaction);
		}

		protected void WriteToStream<T>(Stream stream, SaveTransaction<T> saveTransaction) where T : class{
			DataSerializerFactory.CreateFormatSerializer(saveTransaction.FormatType).Write(stream, saveTransaction);
		}

		public DeleteTransaction DeleteDataFromStorage(string fileName, string relativeDirectoryName, bool isLocal){
			DeleteTransaction deleteTransaction = CreateDeleteTransaction(fileName, relativeDirectoryName, isLocal);
			EnqueueTransaction(deleteTransaction);
			return deleteTransaction;
		}

		public DeleteTransaction DeleteDataFromStorage(string filePath, bool isLocal){
			// Example: "slots/a.sav" gives file "a.sav" and directory "slots". Unlike the other
			// overload, the directory is not combined with storageDirectory.
			string fileName = Path.GetFileName(filePath);
			string relativeDirectoryName = Path.GetDirectoryName(filePath);
			DeleteTransaction deleteTransaction = new DeleteTransaction(fileName, relativeDirectoryName, isLocal);
			EnqueueTransaction(deleteTransaction);
			return deleteTransaction;
		}

		public DeleteTransaction DeleteSaveSlotDataFromStorage(string fileName, string relativeDirectoryName){
			// Slot deletes are always non-local.
			DeleteTransaction deleteTransaction = CreateDeleteTransaction(fileName, relativeDirectoryName, false);
			deleteTransaction.SetTransactionAsSaveSlot();
			EnqueueTransaction(deleteTransaction);
			return deleteTransaction;
		}

		private DeleteTransaction CreateDeleteTransaction(string fileName, string directoryName, bool isLocal){
			string fullDirectory = Path.Combine(storageDirectory, directoryName);
			return new DeleteTransaction(fileName, fullDirectory, isLocal);
		}

		public DirectoryInfoTransaction GetDirectoryInfoFromStorage(string subDirectory){
			DirectoryInfoTransaction directoryInfoTransaction = CreateDirectoryInfoTransaction(subDirectory);
			EnqueueTransaction(directoryInfoTransaction);
			return directoryInfoTransaction; 
		}
			
		public DirectoryInfoTransaction GetSlotsInfoFromStorage(string subDirectory){
			DirectoryInfoTransaction directoryInfoTransaction = CreateDirectoryInfoTransaction(subDirectory);
			// Marks the listing as a save-slot request before it is queued.
			directoryInfoTransaction.SetSaveSlotTransaction();
			EnqueueTransaction(directoryInfoTransaction);
			return directoryInfoTransaction; 
		}

		private DirectoryInfoTransaction CreateDirectoryInfoTransaction(string subDirectory){
			// Only the base directory is combined with storageDirectory; the subdirectory is kept
			// exactly as passed.
			return new DirectoryInfoTransaction(Path.Combine(storageDirectory, subDirectory), subDirectory);
		}

		/// <summary>
		/// Peeks rather than dequeues, so the subclass's PlatformStartNextTransaction decides when
		/// the head is taken, through SetNextTransaction.
		/// </summary>
		private void ScheduleNextTransaction(){
			ATransaction transaction;
			lock(transactionQueueLock){
				if(transactionQueue.Count == 0)
					return;
			
				transaction = transactionQueue.Peek();
			}
			// A transaction flagged by ScheduleForReset goes back to BUSY before it is started
			// again.
			if(transaction.IsScheduledForReset)
				transaction.ResetTransaction();
			
			PlatformStartNextTransaction();
		}

		/// <summary>
		/// The matching transaction's StartTransaction calls the Save, Load, Delete,
		/// directory-info, directory-create and rename hooks on the storage thread. Each must end
		/// by giving the transaction a non-BUSY status, either at once or later through
		/// StorageUpdate; otherwise the queue never advances.
		/// </summary>
		public abstract void PlatformSaveData<T>(SaveTransaction<T> saveTransaction) where T : class;
		public abstract void PlatformLoadData<T>(LoadTransaction<T> loadTransaction) where T : class;
		public abstract void PlatformDeleteData( DeleteTransaction deleteTransaction);
		public abstract bool PlatformInitUserSaveData(IUserId userId);
		public abstract void PlatformClearUserSaveData(IUserId userId);
		/// <summary>
		/// The loop calls this whenever the queue has a head. An implementation takes that head by
		/// calling SetNextTransaction.
		/// </summary>
		public abstract void PlatformStartNextTransaction();
		public abstract void PlatformRetrieveDirectoryInfo(DirectoryInfoTransaction directoryInfoTransaction);
		public abstract void PlatformCreateDirectory(DirectoryCreateTransaction directoryCreateTransaction);
		public abstract void PlatformRenameFile(RenameFileTransaction renameFileTransaction);
	}
}
