/*
 * Loads user settings as a chain of coroutines. It first runs the save manager's LoadSettings
 * transaction. If that succeeds and the file was found and not deleted by error handling, the
 * settings are applied, the file named in TransferSettingsToLocalDisk is deleted and the settings
 * are saved again. Otherwise it loads from local disk and applies what it finds, or resets to
 * defaults using the localizer's language and saves them when the file is missing or was deleted.
 */
using System.Collections;

namespace Reptile
{
    public class UserSettingsSaveDataLoader : AUserSaveDataLoader
    {
        private AUser user;

        public UserSettingsSaveDataLoader(
            SaveManager saveManager,
            AStorage storage,
            AErrorHandler errorHandler,
            UIManager uIManager,
            AUser user,
            IGameTextLocalizer localizer)
            : base(saveManager, storage, errorHandler, uIManager, localizer) 
        {
            this.user = user;
        }

        public override IEnumerator LoadSaveDataASync()
        {
            yield return LoadUserSettingsASync();
        }

        public override string ToString()
        {
            return "User settings";
        }

        private IEnumerator LoadUserSettingsASync()
        {
            yield return HandleLoadSettingsSteam();
        }

        private IEnumerator HandleLoadSettingsSteam()
        {
            ATransaction loadSettingsTransaction = saveManager.LoadSettings();
            yield return DoTransactionASync(loadSettingsTransaction, HandleLoadUserSaveDataErrorASync, DoTransactionASync);

            // isSuccess and errorHandlingResult come from the base class and are read only after
            // the transaction has been yielded.
            if (isSuccess && loadSettingsTransaction.Status != ATransaction.TransactionStatus.FILE_NOT_FOUND && errorHandlingResult != ErrorHandlingResult.DELETED)
            {
                TransferSettingsToLocalDisk();
            }
            else
            {
                yield return LoadSettingsLocal();
            }
        }

        /// <summary>
        /// Settings are applied to the user first, and SaveSettings runs last, after the storage
        /// file is deleted.
        /// </summary>
        private void TransferSettingsToLocalDisk()
        {
            user.SetUserSettings();
            storage.DeleteDataFromStorage("GameSettings.brs", "SaveData", false);
            saveManager.SaveSettings();
        }

        private IEnumerator LoadSettingsLocal()
        {
            ATransaction loadSettingsTransaction = saveManager.LoadSettingsLocal();
            yield return DoTransactionASync(loadSettingsTransaction, HandleLoadUserSaveDataErrorASync, DoTransactionASync);
            yield return HandleLoadSettingsFinished(loadSettingsTransaction);
        }

        private IEnumerator HandleLoadSettingsFinished(ATransaction loadSettingsTransaction)
        {
            // A failed load leaves the settings untouched.
            if (!isSuccess)
            {
                yield break;
            }

            HandleLoadSettingsSuccess(loadSettingsTransaction);
        }

        private void ResetUserSettings()
        {
            saveManager.ResetSettings();
            user.SetUserSettings();
        }

        private void HandleLoadSettingsSuccess(ATransaction loadSettingsTransaction)
        {
            // Settings are applied when the transaction succeeded or its error was resolved. A
            // missing or deleted file gets fresh defaults, and any other outcome changes nothing.
            if (loadSettingsTransaction.IsSuccess || errorHandlingResult == ErrorHandlingResult.RESOLVED)
            {
                user.SetUserSettings();
            }
            else if (loadSettingsTransaction.Status == ATransaction.TransactionStatus.FILE_NOT_FOUND || errorHandlingResult == ErrorHandlingResult.DELETED)
            {
                CreateNewUserSettings();
            }
        }

        /// <summary>
        /// The defaults take the localizer's current language before they are applied and saved, so
        /// a first run keeps the language already in use.
        /// </summary>
        private void CreateNewUserSettings()
        {
            saveManager.ResetSettings();
            saveManager.Settings.gameplaySettings.currentLanguage = localizer.Language;
            user.SetUserSettings();
            saveManager.SaveSettings();
        }
    }
}
