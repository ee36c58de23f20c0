/*
 * Tracks a single summed photo count. With one event there are no extra trackers, so
 * UpdateAdditionalStats does nothing and Notify touches only tracker 0 and its observers.
 */
namespace Reptile
{
    public class PhotoStats : GenericStats<PhotoEvent, AchievementPhotoObjective>
    {
        public override int GetEventCount()
        {
            return 1;
        }

        public override void InitStatTrackers()
        {
            statTrackers = new StatTracker[]
            {
                new StatTrackerSUM{variableToTrack = 0}
            };
        }

        public override void UpdateAdditionalStats(PhotoEvent statEvent, AchievementPhotoObjective extraInfo, int value = 1)
        {

        }
    }
}
