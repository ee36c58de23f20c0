/*
 * Loads the save slot settings, then chooses the current save slot based on how the load ended.
 */
using System.Collections;
using UnityEngine;

namespace Reptile
{
    public class UserSaveSlotSettingsDataLoader : AUserSaveDataLoader
    {
        public UserSaveSlotSettingsDataLoader(SaveManager saveManager, AStorage storage, AErrorHandler errorHandler, UIManager uIManager, IGameTextLocalizer localizer) : 
            base(saveManager, storage, errorHandler, uIManager, localizer)
        {
        }

        public override IEnumerator LoadSaveDataASync()
        {
            yield return LoadUserSaveSlotSettingsASync();
        }

        public override string ToString()
        {
            return "User save slot settings";
        }

        private IEnumerator LoadUserSaveSlotSettingsASync()
        {
            ATransaction loadSaveSlotSettingsTransaction = saveManager.LoadSaveSlotSettings();
            // Only isSuccess gates the next step, so a missing file also continues to the slot
            // choice below.
            yield return DoTransactionASync(loadSaveSlotSettingsTransaction, HandleLoadUserSaveDataErrorASync, DoTransactionASync);
            
            if (!isSuccess)
            {
                yield break;
            }
            
            HandleLoadUserSaveSlotSettingsSuccess(loadSaveSlotSettingsTransaction);
        }

        /// <summary>
        /// A loaded file, or an error the player resolved, lets the saved settings pick the slot. A
        /// missing or deleted file falls back to AttemptSetCurrentSaveSlot. If neither branch
        /// matches, the current slot is left unchanged.
        /// </summary>
        private void HandleLoadUserSaveSlotSettingsSuccess(ATransaction loadSaveSlotSettingsTransaction)
        {
            if (loadSaveSlotSettingsTransaction.IsSuccess || errorHandlingResult == ErrorHandlingResult.RESOLVED)
            {
                saveManager.SetCurrentSaveSlotFromSettings();
            }
            else if (loadSaveSlotSettingsTransaction.Status == ATransaction.TransactionStatus.FILE_NOT_FOUND || errorHandlingResult == ErrorHandlingResult.DELETED)
            {
                saveManager.AttemptSetCurrentSaveSlot();
            }
        }
    }
}
