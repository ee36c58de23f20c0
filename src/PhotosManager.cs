/*
 * Tracks how many photos are stored in the "Photos" storage folder, and saves, loads and deletes
 * them through asynchronous storage transactions. Init starts a chain: create the directory, then
 * read its directory info to count the files, then raise OnPhotosRefresh. Each transaction
 * callback first unsubscribes itself and returns early once Terminate has cleared initialized. A
 * RETRY status re-enqueues the transaction; other failures go to the error handler. When the error
 * handler finishes, its result leads to a retry, a success path or a return to the intro.
 * availablePhotosCount is changed locally on save and delete and is limited to 50 when saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	public class PhotosManager
	{
		internal delegate void DeletePhotoCallback();

		internal delegate void GetPhotosDelegate(int photosLoadedStartIndex, int photoCountTotal, PhonePictureData[] photosBytes);

		internal delegate void LoadPhotoCallback(int loadInfoIndex, int photoIndex, PhonePictureData pictureData);

		internal delegate void PhotosUpdatedDelegate(ATransaction.TransactionStatus lastTransactionStatus);

		/// <summary>
		/// SavePhoto and IsPhotoStorageFull compare against the literal 50, so changing this
		/// constant alone does not change their limit.
		/// </summary>
		public const int MaxPhotoCount = 50;

		public const string PhotosSubfolder = "Photos";

		public const uint COR_E_DIRECTORYNOTFOUND = 2147942403u;

		public const string PHOTO_DATA_LOCALIZATION_KEY = "ERROR_PHOTO_DATA";

		public const string PHOTO_DATA_ERROR_LOCALIZATION_KEY = "ERROR_NO_ACCESS_INVESTIGATE";

		private AStorage storage;

		private AErrorHandler errorHandler;

		private UIManager uIManager;

		private SaveManager saveManager;

		private IGameTextLocalizer localizer;

		/// <summary>
		/// Set from the directory file count, raised by SavePhoto as soon as a save is queued, and
		/// lowered by a successful delete.
		/// </summary>
		internal int availablePhotosCount;

		internal bool errorOnLastPhotoCountRefresh;

		internal ATransaction.TransactionDoneDelegate onTransactionDone;

		/// <summary>
		/// Only the most recently started load is kept here. LoadPhotoAsync overwrites it, so
		/// StopPhotosLoadCoroutine can only stop that last one.
		/// </summary>
		internal Coroutine photosLoadCoroutine;

		internal bool initialized;

		/// <summary>
		/// Holds first the create-directory transaction and then the directory-info transaction. It
		/// is cleared once the count is stored, and ArePhotosLoaded checks it.
		/// </summary>
		private ATransaction directoryTransaction;

		internal ATransaction.TransactionStatus lastSaveResult;

		internal event PhotosUpdatedDelegate OnPhotosRefresh;

		/// <summary>
		/// Assigned rather than added to in DeletePhotoAsync, so only the latest delete caller is
		/// notified.
		/// </summary>
		private event DeletePhotoCallback OnDeletedPhoto;

		public void Init(AStorage storage, AErrorHandler errorHandler, UIManager uIManager, SaveManager saveManager, IGameTextLocalizer localizer)
		{
			this.storage = storage;
			this.errorHandler = errorHandler;
			this.uIManager = uIManager;
			this.saveManager = saveManager;
			this.localizer = localizer;
			initialized = true;
			// Starts the directory check and count as soon as dependencies are in place.
			// initialized must already be true here, or the result callbacks would return without
			// acting.
			RefreshPhotoCountAsync();
		}

		public void Terminate()
		{
			// Clearing this makes every pending transaction and error callback return early,
			// because storage is nulled below.
			initialized = false;
			StopPhotosLoadCoroutine();
			storage = null;
		}

		internal void RefreshPhotoCountAsync()
		{
			// Reuses a transaction that is still pending instead of creating a second one.
			if (directoryTransaction == null)
			{
				directoryTransaction = Core.Instance.Platform.Storage.CreateDirectory("Photos", false);
			}
			directoryTransaction.OnTransactionDone += CreatePhotosDirectoryResult;
		}

		/// <summary>
		/// Unlike the static RetryFailedTransaction, this one enqueues on the injected storage and
		/// subscribes before the reset.
		/// </summary>
		internal void RetryTransaction(ATransaction transaction, ATransaction.TransactionDoneDelegate doneCallback)
		{
			transaction.OnTransactionDone += doneCallback;
			transaction.ScheduleForReset();
			storage.EnqueueTransaction(transaction);
		}

		private void CreatePhotosDirectoryResult(ATransaction transaction)
		{
			// Unsubscribing first matters because the retry paths subscribe this handler again.
			// Without it, one completion would invoke the handler twice.
			directoryTransaction.OnTransactionDone -= CreatePhotosDirectoryResult;
			if (!initialized)
			{
				return;
			}
			if (directoryTransaction.Status == ATransaction.TransactionStatus.RETRY)
			{
				RetryTransaction(directoryTransaction, CreatePhotosDirectoryResult);
			}
			else
			{
				if (directoryTransaction.HasError)
				{
					// With no error handler the chain stops here, and directoryTransaction stays
					// set to the failed transaction.
					if (errorHandler == null)
					{
						return;
					}
					switch (directoryTransaction.Status)
					{
					case ATransaction.TransactionStatus.NO_STORAGE:
					{
						IError error2 = errorHandler.HandleNoDiskSpaceSaveError(transaction, uIManager.Overlay);
						if (error2 != null)
						{
							error2.OnErrorHandlerFinished += HandleCreatePhotosDirectoryError;
						}
						break;
					}
					case ATransaction.TransactionStatus.EXCEPTION:
						// Returns to the intro with a null message rather than a localization key.
						PhotosManagerUnhandledError(null);
						break;
					case ATransaction.TransactionStatus.NO_ACCESS:
					{
						IError error = new NoAccessToDataError(transaction, uIManager.Overlay);
						if (error != null)
						{
							error.OnErrorHandlerFinished += HandleCreatePhotosDirectoryError;
						}
						break;
					}
					case ATransaction.TransactionStatus.CORRUPTED_DATA:
					{
						IError error3 = errorHandler.HandleCorruptedDataLoadError(transaction, uIManager.Overlay, string.Empty, string.Empty);
						if (error3 != null)
						{
							error3.OnErrorHandlerFinished += HandleCreatePhotosDirectoryError;
						}
						break;
					}
					}
					return;
				}
				// The directory now exists, so the tracked transaction is replaced by a directory
				// listing whose file names give the photo count.
				directoryTransaction = Core.Instance.Platform.Storage.GetDirectoryInfoFromStorage("Photos");
				directoryTransaction.OnTransactionDone += RefreshPhotoCountResult;
			}
		}

		private void RefreshPhotoCountResult(ATransaction transaction)
		{
			transaction.OnTransactionDone -= RefreshPhotoCountResult;
			// Only a DirectoryInfoTransaction carries the file names needed to count photos;
			// anything else is ignored.
			if (!initialized || !(transaction is DirectoryInfoTransaction))
			{
				return;
			}
			if (transaction.IsSuccess)
			{
				int photosCountFromDirectoryFileNames = UserPhotosDataLoader.GetPhotosCountFromDirectoryFileNames((transaction as DirectoryInfoTransaction).DirectoryFileNames);
				RefreshPhotoCountSuccesful(transaction, photosCountFromDirectoryFileNames);
			}
			else if (transaction.Status == ATransaction.TransactionStatus.RETRY)
			{
				RetryFailedTransaction(transaction, RefreshPhotoCountResult);
			}
			else
			{
				string errorText = Core.Instance.Localizer.GetUserInterfaceText("ERROR_PHOTO_DATA");
				string additionalText = Core.Instance.Localizer.GetUserInterfaceText("ERROR_NO_ACCESS_INVESTIGATE");
				// The user sees the localized photo-data error text. If the handler returns no
				// error object, the game returns to the intro instead.
				IError error = Core.Instance.Platform.ErrorHandler.HandleLoadTransactionError(transaction, uIManager.Overlay, Core.Instance.SaveManager, errorText, additionalText);
				if (error == null)
				{
					PhotosManagerUnhandledError("PHOTOS_ERROR_LOAD");
				}
				else
				{
					error.OnErrorHandlerFinished += HandleRefreshPhotoCountError;
				}
			}
		}

		private void SetPhotoCountResult(ATransaction transaction, int photosCount)
		{
			availablePhotosCount = photosCount;
			// Clearing the tracked transaction makes ArePhotosLoaded report true from now on.
			if (directoryTransaction.Equals(transaction))
			{
				directoryTransaction = null;
			}
		}

		private void PhotosManagerUnhandledError(string errorMessage)
		{
			Core.Instance.ReturnToIntroFromThread(errorMessage);
		}

		private void RefreshPhotoCountSuccesful(ATransaction transaction, int count)
		{
			SetPhotoCountResult(transaction, count);
			if (this.OnPhotosRefresh != null)
			{
				this.OnPhotosRefresh(transaction.Status);
			}
		}

		/// <summary>
		/// Static so it can be used without an instance. Reset comes before re-subscribing, and it
		/// enqueues on the platform storage from Core rather than the injected storage.
		/// </summary>
		internal static void RetryFailedTransaction(ATransaction transaction, ATransaction.TransactionDoneDelegate onDoneCallback)
		{
			transaction.ScheduleForReset();
			transaction.OnTransactionDone += onDoneCallback;
			Core.Instance.Platform.Storage.EnqueueTransaction(transaction);
		}

		private void HandleRefreshPhotoCountError(IError error)
		{
			error.OnErrorHandlerFinished -= HandleRefreshPhotoCountError;
			if (!initialized)
			{
				return;
			}
			ITransactionError transactionError = error as ITransactionError;
			if (transactionError == null)
			{
				return;
			}
			ATransaction transaction = transactionError.Transaction;
			// A resolved error on a directory listing is treated as success and counted from its
			// file names. RETRY re-enqueues the listing; any other result returns to the intro.
			if (transactionError.Transaction is DirectoryInfoTransaction && error.ErrorHandlingResult == ErrorHandlingResult.RESOLVED)
			{
				int photosCountFromDirectoryFileNames = UserPhotosDataLoader.GetPhotosCountFromDirectoryFileNames((transaction as DirectoryInfoTransaction).DirectoryFileNames);
				RefreshPhotoCountSuccesful(transaction, photosCountFromDirectoryFileNames);
			}
			else if (error.ErrorHandlingResult == ErrorHandlingResult.RETRY)
			{
				RetryFailedTransaction(transaction, RefreshPhotoCountResult);
			}
			else
			{
				PhotosManagerUnhandledError("PHOTOS_ERROR_LOAD");
			}
		}

		private void HandleCreatePhotosDirectoryError(IError error)
		{
			error.OnErrorHandlerFinished -= HandleCreatePhotosDirectoryError;
			if (!initialized)
			{
				return;
			}
			ITransactionError transactionError = error as ITransactionError;
			if (transactionError != null)
			{
				// Both RETRY and RESOLVED run the directory creation again. FAILED returns to the
				// intro, and any other result does nothing.
				if (error.ErrorHandlingResult == ErrorHandlingResult.RETRY || error.ErrorHandlingResult == ErrorHandlingResult.RESOLVED)
				{
					RetryFailedTransaction(transactionError.Transaction, CreatePhotosDirectoryResult);
				}
				else if (error.ErrorHandlingResult == ErrorHandlingResult.FAILED)
				{
					PhotosManagerUnhandledError("PHOTOS_ERROR_LOAD");
				}
			}
		}

		public bool ArePhotosLoaded()
		{
			bool result = true;
			// No tracked transaction means the count is settled, so the result is true.
			if (directoryTransaction != null)
			{
				result = directoryTransaction.IsDone;
			}
			return result;
		}

		public bool IsPhotoStorageFull()
		{
			return availablePhotosCount >= 50;
		}

		internal void StopPhotosLoadCoroutine()
		{
			if (photosLoadCoroutine != null)
			{
				// Core may already be gone at shutdown; the handle is still cleared so it is not
				// stopped twice.
				if (Core.Instance != null)
				{
					Core.Instance.StopCoroutine(photosLoadCoroutine);
				}
				photosLoadCoroutine = null;
			}
		}

		internal void LoadPhotoAsync(int loadInfoIndex, int photoToLoadIndex, LoadPhotoCallback callback)
		{
			// Callers count from the newest photo, but the loader uses storage order, so the index
			// is reversed: with 10 photos, index 0 becomes 9.
			photosLoadCoroutine = Core.Instance.StartCoroutine(LoadPhotosFromUserData(loadInfoIndex, availablePhotosCount - photoToLoadIndex - 1, callback));
		}

		private IEnumerator LoadPhotosFromUserData(int loadInfoIndex, int photoToLoadIndex, LoadPhotoCallback loadCallback)
		{
			// Loads exactly one photo starting at the reversed index.
			UserPhotosDataLoader loader = new UserPhotosDataLoader(saveManager, storage, errorHandler, uIManager, localizer, "Photos", photoToLoadIndex, 1);
			yield return loader.LoadSaveDataASync();
			if (initialized)
			{
				PhonePictureData loadedPicture = null;
				if (loader.IsSuccess)
				{
					// On failure the intro return is requested, but the callback still runs, with
					// a null picture.
					loadedPicture = loader.PhonePictureData.Length > 0 ? loader.PhonePictureData[0] : null;
				}
				else
				{
					PhotosManagerUnhandledError("PHOTOS_ERROR_LOAD");
				}
				// Reverses the index back for the caller: 10 − 9 − 1 = 0. This uses the current
				// count, so a save or delete during the load changes the reported index.
				photoToLoadIndex = availablePhotosCount - photoToLoadIndex - 1;
				loadCallback(loadInfoIndex, photoToLoadIndex, loadedPicture);
			}
		}

		internal void DeletePhotoAsync(PhonePictureData pictureData, DeletePhotoCallback deletePhotoCallback)
		{
			if (pictureData != null)
			{
				OnDeletedPhoto = deletePhotoCallback;
				storage.DeleteDataFromStorage(pictureData.pictureFilename, "Photos", false).OnTransactionDone += DeletePhotoResult;
			}
			else
			{
				// A null picture skips storage entirely and reports completion at once, leaving
				// the count unchanged.
				deletePhotoCallback();
			}
		}

		private void SetDeletePhotoResult(bool success)
		{
			if (success)
			{
				availablePhotosCount--;
			}
			if (this.OnDeletedPhoto != null)
			{
				this.OnDeletedPhoto();
			}
		}

		private void DeletePhotoResult(ATransaction transaction)
		{
			transaction.OnTransactionDone -= DeletePhotoResult;
			if (!initialized)
			{
				return;
			}
			if (transaction.IsSuccess)
			{
				SetDeletePhotoResult(success: true);
				return;
			}
			if (transaction.Status == ATransaction.TransactionStatus.RETRY)
			{
				RetryFailedTransaction(transaction, DeletePhotoResult);
				return;
			}
			IError error = errorHandler.HandleDeleteTransactionError(transaction, uIManager.overlay);
			if (error == null)
			{
				PhotosManagerUnhandledError("PHOTOS_ERROR_DELETE");
			}
			else
			{
				error.OnErrorHandlerFinished += HandleDeletePhotoError;
			}
		}

		private void HandleDeletePhotoError(IError error)
		{
			error.OnErrorHandlerFinished -= HandleDeletePhotoError;
			if (!initialized)
			{
				return;
			}
			ITransactionError transactionError = error as ITransactionError;
			if (transactionError != null)
			{
				// RESOLVED and RETRY both re-enqueue the delete; any other result returns to the
				// intro.
				if (error.ErrorHandlingResult == ErrorHandlingResult.RESOLVED || error.ErrorHandlingResult == ErrorHandlingResult.RETRY)
				{
					RetryFailedTransaction(transactionError.Transaction, DeletePhotoResult);
				}
				else
				{
					PhotosManagerUnhandledError("PHOTOS_ERROR_DELETE");
				}
			}
		}

		public bool SavePhoto(RenderTexture textureToSave, Vector2Int textureSize, out Texture2D outTexture)
		{
			bool result = false;
			// When full, nothing is captured: outTexture is null, the method returns false and
			// lastSaveResult becomes NO_STORAGE.
			if (availablePhotosCount >= 50)
			{
				outTexture = null;
				lastSaveResult = ATransaction.TransactionStatus.NO_STORAGE;
			}
			else
			{
				// Stays BUSY until the save transaction or its error handling records a final
				// status.
				lastSaveResult = ATransaction.TransactionStatus.BUSY;
				// ReadPixels copies from the active render texture, so the target is made active
				// for the read and then cleared again.
				RenderTexture.active = textureToSave;
				Texture2D texture2D = new Texture2D(textureSize.x, textureSize.y, TextureFormat.RGB24, false);
				texture2D.ReadPixels(new Rect(0f, 0f, textureSize.x, textureSize.y), 0, 0);
				texture2D.Apply();
				RenderTexture.active = null;
				byte[] data = texture2D.EncodeToPNG();
				// The name is the local time down to the second.
				string filename = DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
				storage.SaveDataAtStorage(new PhonePictureData(data), filename, "Photos", false, DataSerializerFactory.FormatType.RAW_DATA).OnTransactionDone += SaveTransaction_OnTransactionDone;
				// The count is raised before storage confirms the save, so IsPhotoStorageFull
				// counts photos that are still being written.
				availablePhotosCount++;
				outTexture = texture2D;
				result = true;
			}
			return result;
		}

		private void SaveTransaction_OnTransactionDone(ATransaction saveTransaction)
		{
			saveTransaction.OnTransactionDone -= SaveTransaction_OnTransactionDone;
			if (initialized)
			{
				if (saveTransaction.Status == ATransaction.TransactionStatus.SUCCESS)
				{
					SetSaveResult(saveTransaction);
				}
				else if (saveTransaction.Status == ATransaction.TransactionStatus.RETRY)
				{
					RetryFailedTransaction(saveTransaction, SaveTransaction_OnTransactionDone);
				}
				else
				{
					HandleSaveTransactionError(saveTransaction);
				}
			}
		}

		private void SetSaveResult(ATransaction saveTransaction)
		{
			lastSaveResult = saveTransaction.Status;
		}

		private void HandleSaveTransactionError(ATransaction transaction)
		{
			IError error = errorHandler.HandleSaveTransactionError(transaction, uIManager.Overlay);
			if (error == null)
			{
				Debug.Log("Photo manager received no error to handle!");
				PhotosManagerUnhandledError("PHOTOS_ERROR_SAVE");
			}
			else
			{
				error.OnErrorHandlerFinished += OnSavePhotoErrorHandlingFinished;
			}
		}

		private void OnSavePhotoErrorHandlingFinished(IError error)
		{
			error.OnErrorHandlerFinished -= OnSavePhotoErrorHandlingFinished;
			if (!initialized)
			{
				return;
			}
			ITransactionError transactionError = error as ITransactionError;
			if (transactionError != null)
			{
				ATransaction transaction = transactionError.Transaction;
				if (error.ErrorHandlingResult == ErrorHandlingResult.RETRY)
				{
					RetryFailedTransaction(transaction, SaveTransaction_OnTransactionDone);
				}
				else if (error.ErrorHandlingResult == ErrorHandlingResult.RESOLVED)
				{
					// A resolved save error is recorded as success without writing again.
					lastSaveResult = ATransaction.TransactionStatus.SUCCESS;
				}
				else
				{
					Debug.Log("Photo manager error handling could not resolve issue!");
					PhotosManagerUnhandledError("PHOTOS_ERROR_SAVE");
				}
			}
		}
	}
}
