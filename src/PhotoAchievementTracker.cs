/*
 * Unlocks the generic photo achievement from the running photo count that the photo stats report.
 */
namespace Reptile
{
    public class PhotoAchievementTracker : AchievementsTracker
    {
        private const int PHOTOS_NEEDED = 17;
        private PhotoStats photoStats;

        public PhotoAchievementTracker(PlayerStats playerStats) : base(playerStats)
        {
            photoStats = playerStats.photoStats;
            photoStats.RegisterEvent(PhotoEvent.PHOTO_TAKEN, UpdatePhotosAchievement);
        }

        public void UpdatePhotosAchievement(PhotoEvent statEvent, int updatedValue, int deltaValue, AchievementPhotoObjective photoAchievement)
        {
            bool photoGenericUnlocked = achievements.HasUnlockedAchievement(AchievementType.PhotoGeneric);
            // updatedValue is the new total: at 16 nothing happens, and at 17 or more the
            // achievement unlocks once, after which the check skips it.
            if (updatedValue >= PHOTOS_NEEDED && !photoGenericUnlocked)
            {
                achievements.UnlockAchievement(AchievementType.PhotoGeneric);
            }
        }

    }
}
