/*
 * Loads every save slot in two stages. It first loads the save-slot directory listing, retrying in
 * place, then asks the save manager to load the slots from that listing and waits for all of them.
 * Each slot load is retried while its status is RETRY. On success it is added to the save manager;
 * otherwise it goes to the shared error flow, with missing files skipped. Transactions that aren't
 * save-slot loads are ignored.
 */
using System.Collections;

namespace Reptile
{
    public class UserSaveSlotSaveDataLoader : AUserSaveDataLoader
    {
        public UserSaveSlotSaveDataLoader(SaveManager saveManager, AStorage storage, AErrorHandler errorHandler, UIManager uIManager, IGameTextLocalizer localizer) :
            base(saveManager, storage, errorHandler, uIManager, localizer)
        {
        }

        public override IEnumerator LoadSaveDataASync()
        {
            yield return LoadUserSaveSlotsASync();
        }

        public override string ToString()
        {
            return "User save slots";
        }

        private IEnumerator LoadUserSaveSlotsASync()
        {
            DirectoryInfoTransaction directoryInfoTransaction = saveManager.LoadSaveSlotDirectoryInfo();
            // LoadDirectoryInfoASync is passed as its own retry delegate; failures go through the
            // shared error flow, which may clear isSuccess.
            yield return LoadDirectoryInfoASync(directoryInfoTransaction, HandleLoadUserSaveDataErrorASync, LoadDirectoryInfoASync);
            
            if (!isSuccess)
            {
                yield break;
            }
            
            yield return LoadUserSaveSlotsFromDirectoryInfoASync(directoryInfoTransaction);
        }

        private IEnumerator LoadUserSaveSlotsFromDirectoryInfoASync(DirectoryInfoTransaction directoryInfoTransaction)
        {
            TransactionsYieldInstruction loadSaveSlotsTransaction = saveManager.LoadSaveSlots(directoryInfoTransaction);
            yield return loadSaveSlotsTransaction;
            yield return OnLoadUserSaveSlotsDoneASync(loadSaveSlotsTransaction);
        }

        /// <summary>
        /// Requeues the transaction and waits on it directly, without the failure or retry
        /// delegates, so the caller can keep checking its status.
        /// </summary>
        private IEnumerator RetryInPlace(ATransaction transaction)
        {
            transaction.ScheduleForReset();
            saveManager.AddLoadTransactionToTracker(transaction);
            storage.EnqueueTransaction(transaction);

            TransactionYieldInstruction yieldInstruction = new TransactionYieldInstruction(transaction, storage);
            yield return yieldInstruction;
        }

        private IEnumerator OnLoadUserSaveSlotsDoneASync(TransactionsYieldInstruction loadSaveSlotsYieldInstruction)
        {
            int transactionCount = loadSaveSlotsYieldInstruction.GetTransactionsCount();
            for (int i = 0; i < transactionCount; i++)
            {
                ATransaction loadSaveSlotTransaction = loadSaveSlotsYieldInstruction.GetTransaction(i);
                
                if (!(loadSaveSlotTransaction is LoadTransaction<SaveSlotData>))
                {
                    continue;
                }

                // Loops because a retried load can come back with RETRY again; each pass waits for
                // the requeued transaction.
                while (loadSaveSlotTransaction.Status == ATransaction.TransactionStatus.RETRY)
                {
                    yield return RetryInPlace(loadSaveSlotTransaction);
                }

                yield return HandleLoadUserSaveSlotFileTransactionASync(loadSaveSlotTransaction);
            }
        }

        private IEnumerator HandleLoadUserSaveSlotFileTransactionASync(ATransaction transaction)
        {
            LoadTransaction<SaveSlotData> loadSaveSlotTransaction = transaction as LoadTransaction<SaveSlotData>;

            if (loadSaveSlotTransaction.IsSuccess)
            {
                HandleLoadUserSaveSlotSuccess(loadSaveSlotTransaction);
            }
            else
            {
                yield return HandleLoadUserSaveSlotErrorASync(loadSaveSlotTransaction);
            }
        }

        private void HandleLoadUserSaveSlotSuccess(LoadTransaction<SaveSlotData> loadSaveSlotTransaction)
        {
            // Each slot is registered under the file name it was loaded from.
            SaveSlotData saveSlotData = loadSaveSlotTransaction.Data;
            saveManager.AddSaveSlotData(saveSlotData, loadSaveSlotTransaction.FileName);
        }

        /// <summary>
        /// Missing slot files are skipped here, before the shared flow, which would also skip them.
        /// </summary>
        private IEnumerator HandleLoadUserSaveSlotErrorASync(LoadTransaction<SaveSlotData> loadSaveSlotTransaction)
        {
            if (loadSaveSlotTransaction.Status == ATransaction.TransactionStatus.FILE_NOT_FOUND)
            {
                yield break;
            }
            
            // The delegates are given in retry-then-failure order, matching
            // HandleLoadUserSaveDataErrorASync's parameters, so a retried slot load reruns
            // DoTransactionASync.
            yield return HandleLoadUserSaveDataErrorASync(loadSaveSlotTransaction, DoTransactionASync, HandleLoadUserSaveDataErrorASync);
        }
    }
}
