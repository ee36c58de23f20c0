/*
 * Loads the achievements cache through the shared transaction flow and, when no cache file exists
 * yet, saves a new one.
 */
using System.Collections;

namespace Reptile
{
    public class UserAchievementsCacheLoader : AUserSaveDataLoader
    {
        public UserAchievementsCacheLoader(SaveManager saveManager, AStorage storage, AErrorHandler errorHandler, UIManager uIManager, IGameTextLocalizer localizer) : 
            base(saveManager, storage, errorHandler, uIManager, localizer)
        {
        }
        
        public override IEnumerator LoadSaveDataASync()
        {
            ATransaction loadTransaction = saveManager.LoadAchievementsCache();
            // DoTransactionASync is passed as its own retry delegate, so a retried load goes
            // through the same checks again.
            yield return DoTransactionASync(loadTransaction, HandleLoadUserSaveDataErrorASync, DoTransactionASync);
        
            if (!isSuccess)
            {
                yield break;
            }
        
            HandleLoadAchievementCacheSuccess(loadTransaction);
        }

        private void HandleLoadAchievementCacheSuccess(ATransaction loadTransaction)
        {
            // A missing file leaves the loader successful, so this branch writes the in-memory
            // cache to create the file.
            if (loadTransaction.Status == ATransaction.TransactionStatus.FILE_NOT_FOUND)
            {
                saveManager.SaveAchievementsCache();
            }
        }
    }
}
