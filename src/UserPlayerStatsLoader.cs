/*
 * Loads the player stats file through the shared transaction flow and writes a new stats file when
 * none exists yet.
 */
using System.Collections;

namespace Reptile
{
    public class UserPlayerStatsLoader : AUserSaveDataLoader
    {
        public UserPlayerStatsLoader(SaveManager saveManager, AStorage storage, AErrorHandler errorHandler, UIManager uIManager, IGameTextLocalizer localizer) : 
            base(saveManager, storage, errorHandler, uIManager, localizer)
        {
        }

        public override IEnumerator LoadSaveDataASync()
        {
            ATransaction loadTransaction = saveManager.LoadPlayerStats();
            yield return DoTransactionASync(loadTransaction, HandleLoadUserSaveDataErrorASync, DoTransactionASync);

            // After a failure the missing-file check is skipped, so nothing is saved over stats
            // that could not be loaded.
            if (!isSuccess)
            {
                yield break;
            }

            HandleLoadPlayerStatsSuccess(loadTransaction);
        }

        private void HandleLoadPlayerStatsSuccess(ATransaction loadTransaction)
        {
            // The loader is still successful here, so the in-memory stats are saved to create the
            // file.
            if (loadTransaction.Status == ATransaction.TransactionStatus.FILE_NOT_FOUND)
            {
                saveManager.SavePlayerStats();
            }
        }
    }
}
