/*
 * Loads a page of photo files from a storage subfolder. It first fetches the folder listing and
 * keeps only names with a .png extension in any letter case. It then loads up to maxPhotosToLoad
 * of them as raw data, starting at startIndex. A failed listing shows a no-access error and fails
 * the loader. Missing or corrupt photos don't fail it: corrupt ones are deleted, both kinds are
 * skipped, and PhonePictureData holds the loaded photos first.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Reptile
{
    public class UserPhotosDataLoader : AUserSaveDataLoader
    {
        private PhonePictureData[] phonePictureData;

        /// <summary>
        /// Kept after loading so PhotoCount can count again from the listing.
        /// </summary>
        private DirectoryInfoTransaction photoDirectoryInfoTransaction;

        private string photosSubFolder = string.Empty;

        /// <summary>
        /// Position in the filtered .png list where the page begins.
        /// </summary>
        private int startIndex;
        private int maxPhotosToLoad;

        public UserPhotosDataLoader(SaveManager saveManager, AStorage storage, AErrorHandler errorHandler, UIManager uIManager, IGameTextLocalizer localizer, string photosSubFolder,
            int startIndex, int maxPhotosToLoad) : base(saveManager, storage, errorHandler, uIManager, localizer)
        {
            this.photosSubFolder = photosSubFolder;
            this.startIndex = startIndex;
            this.maxPhotosToLoad = maxPhotosToLoad;
        }
        
        public PhonePictureData[] PhonePictureData => phonePictureData;

        /// <summary>
        /// Counts every .png in the listing, not just the loaded page, and is zero until a listing
        /// has loaded successfully.
        /// </summary>
        public int PhotoCount
        {
            get
            {
                int photoCount = 0;

                if (photoDirectoryInfoTransaction != null && photoDirectoryInfoTransaction.IsSuccess)
                {
                    photoCount = GetPhotosCountFromDirectoryFileNames(photoDirectoryInfoTransaction.DirectoryFileNames);
                }

                return photoCount;
            }
        }

        public override IEnumerator LoadSaveDataASync()
        {
            yield return LoadPhotoDirectoryInfo();

            // The listing transaction's own result decides. A listing that failed is reported with
            // the no-access message, however the error flow ended.
            if (photoDirectoryInfoTransaction.IsSuccess)
            {
                yield return LoadPhotosData();
            }
            else
            {
                HandleFailedLoadingDirectoryInfo(photoDirectoryInfoTransaction);
            }
        }
        
        private IEnumerator LoadPhotoDirectoryInfo()
        {
            photoDirectoryInfoTransaction = storage.GetDirectoryInfoFromStorage(photosSubFolder);

            yield return DoTransactionASync(photoDirectoryInfoTransaction, HandleLoadUserSaveDataErrorASync, DoTransactionASync);
        }

        internal static int GetPhotosCountFromDirectoryFileNames(string[] directoryFileNames)
        {
            int photoCount = 0;

            // Each name adds 1 when its extension equals .png ignoring case, otherwise 0; for
            // example, a.png, b.PNG and c.jpg give 2.
            for (int i = 0; i < directoryFileNames.Length; ++i)
            {
                ReadOnlySpan<char> extension = Path.GetExtension(directoryFileNames[i].AsSpan());
                photoCount += Convert.ToInt32(extension.Equals(".png".AsSpan(), StringComparison.OrdinalIgnoreCase));
            }

            return photoCount;
        }

        internal static string[] GetPhotoNamesFromDirectoryFileNames(string[] directoryFileNames)
        {
            var photoNames = new System.Collections.Generic.List<string>();
            
            // Keeps listing order and uses the same extension test as the count, so both agree on
            // which files are photos.
            for (int i = 0; i < directoryFileNames.Length; ++i)
            {
                if (Path.GetExtension(directoryFileNames[i].AsSpan()).Equals(".png".AsSpan(), StringComparison.OrdinalIgnoreCase))
                {
                    photoNames.Add(directoryFileNames[i]);
                }
            }

            return photoNames.ToArray();
        }

        private IEnumerator LoadPhotosData()
        {
            string[] photoFilenames = GetPhotoNamesFromDirectoryFileNames(photoDirectoryInfoTransaction.DirectoryFileNames);
            int photoCount = photoFilenames.Length;

            // Clamps the page size. With 10 photos, startIndex 8 and a maximum of 5, min(2, 5)
            // gives 2; a startIndex of 12 gives -2, which is clamped to 0.
            int photosToLoad = Mathf.Max(0, Mathf.Min(photoCount - startIndex, maxPhotosToLoad));

            phonePictureData = new PhonePictureData[photosToLoad];

            LoadTransaction<PhonePictureData>[] photoLoadTransactions = new LoadTransaction<PhonePictureData>[photosToLoad];

            // One 1 MiB buffer is created per call and passed to every PhonePictureData in this
            // page.
            byte[] photoDataBuffer = new byte[1024 * 1024];

            // All load transactions are requested first, with a frame yielded after each, and are
            // only awaited in the second loop.
            for (int i = 0; i < photosToLoad; i++)
            {
                PhonePictureData phonePictureData = new PhonePictureData(photoDataBuffer);
                phonePictureData.pictureFilename = Path.GetFileName(photoFilenames[startIndex + i]);

                photoLoadTransactions[i] = storage.LoadDataFromStorage<PhonePictureData>(phonePictureData, photoFilenames[startIndex + i], photosSubFolder,
                    false, DataSerializerFactory.FormatType.RAW_DATA);

                yield return null;
            }

            int totalLoadedPhotos = 0;

            for (int i = 0; i < photosToLoad; i++)
            {
                LoadTransaction<PhonePictureData> photoLoadTask = photoLoadTransactions[i];
                yield return DoTransactionASync(photoLoadTask, HandleLoadPhotoDataErrorASync, DoTransactionASync);

                // Successful loads are packed from index 0 in file order; if some fail, the
                // trailing entries stay null.
                if (photoLoadTask.IsSuccess)
                {
                    phonePictureData[totalLoadedPhotos] = photoLoadTask.Data;
                    totalLoadedPhotos++;
                }
            }
        }

        private IEnumerator HandleLoadPhotoDataErrorASync(ATransaction loadTransaction, RetryDelegateASync retryDelegateASync, FailureDelegateASync failureDelegateASync)
        {
            // A missing photo counts as resolved and is skipped.
            if (loadTransaction.Status == ATransaction.TransactionStatus.FILE_NOT_FOUND)
            {
                errorHandlingResult = ErrorHandlingResult.RESOLVED;
            }
            else if(loadTransaction.Status == ATransaction.TransactionStatus.CORRUPTED_DATA)
            {
                // A corrupt photo file is deleted, and the method waits for the delete to finish
                // before reporting DELETED; the loader stays successful.
                LoadTransaction<PhonePictureData> failedLoadTransaction = loadTransaction as LoadTransaction<PhonePictureData>;
                DeleteTransaction deleteTransaction = Core.Instance.Platform.Storage.DeleteDataFromStorage(failedLoadTransaction.FileName, failedLoadTransaction.DirectoryName, false);

                while (!deleteTransaction.IsDone) yield return null;

                errorHandlingResult = ErrorHandlingResult.DELETED;
            }
            else
            {
                // Other statuses go through the error handler; a null error means nothing is shown
                // and the photo is skipped.
                IError phonePictureDataError = errorHandler.HandleCorruptedDataLoadError(loadTransaction, uIManager.Overlay, "Photo data");

                if (phonePictureDataError != null)
                {
                    ErrorYieldInstruction yieldInstruction = new ErrorYieldInstruction(phonePictureDataError);
                    yield return yieldInstruction;

                    yield return HandleErrorHandlingResultASync(phonePictureDataError, loadTransaction, retryDelegateASync, failureDelegateASync);
                }
            }
        }

        /// <summary>
        /// Shows the access error with both texts and fails the loader.
        /// </summary>
        private void HandleFailedLoadingDirectoryInfo(ATransaction transaction)
        {
            const string photoDataText = "ERROR_PHOTO_DATA";
            string detailedErrorText = localizer.GetUserInterfaceText(photoDataText);
            string accessErrorText = localizer.GetUserInterfaceText("ERROR_NO_ACCESS_INVESTIGATE");
            errorHandler.HandleLoadTransactionError(transaction, uIManager.Overlay, saveManager, detailedErrorText, accessErrorText);
            isSuccess = false;
        }
    }
}
