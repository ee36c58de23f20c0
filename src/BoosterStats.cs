/*
 * Keeps four summing booster trackers. Notify adds to the tracker at the event's own index, and
 * UpdateAdditionalStats also adds to tracker 1 plus the pickup type; for example, type 2 adds to
 * tracker 3. Four trackers leave room only for pickup types 0 to 2.
 */
namespace Reptile
{
    public class BoosterStats : GenericStats<BoosterEvent, Pickup>
    {
        public override int GetEventCount()
        {
            return 4;
        }

        public override void InitStatTrackers()
        {
            statTrackers = new StatTracker[]
            {
                new StatTrackerSUM{variableToTrack = 0},
                new StatTrackerSUM{variableToTrack = 1},
                new StatTrackerSUM{variableToTrack = 2},
                new StatTrackerSUM{variableToTrack = 3}
            };
        }

        public override void UpdateAdditionalStats(BoosterEvent statEvent, Pickup extraInfo, int value = 1)
        {
            UpdateStatTracker(1 + (int)extraInfo.pickupType, value);
        }
    }
}
