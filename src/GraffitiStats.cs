/*
 * Keeps thirteen summing trackers for graffiti events. Every event adds to its own index through
 * Notify. A COMPLETE event also adds to a tracker chosen by the spot's size, at 1 plus size, and
 * one chosen by its crew, at 5 plus bottomCrew.
 */
namespace Reptile
{
    public class GraffitiStats : GenericStats<GraffitiEvent, GraffitiSpot>
    {
        public override int GetEventCount()
        {
            return 13;
        }
        
        public override void InitStatTrackers()
        {
            statTrackers = new StatTracker[]
            {
                new StatTrackerSUM{variableToTrack = 0},
                new StatTrackerSUM{variableToTrack = 1},
                new StatTrackerSUM{variableToTrack = 2},
                new StatTrackerSUM{variableToTrack = 3},
                new StatTrackerSUM{variableToTrack = 4},
                new StatTrackerSUM{variableToTrack = 5},
                new StatTrackerSUM{variableToTrack = 6},
                new StatTrackerSUM{variableToTrack = 7},
                new StatTrackerSUM{variableToTrack = 8},
                new StatTrackerSUM{variableToTrack = 9},
                new StatTrackerSUM{variableToTrack = 10},
                new StatTrackerSUM{variableToTrack = 11},
                new StatTrackerSUM{variableToTrack = 12},
            };
        }

        public override void UpdateAdditionalStats(GraffitiEvent statEvent, GraffitiSpot extraInfo, int value = 1)
        {
            if (statEvent == GraffitiEvent.COMPLETE)
            {
                // For example, size 2 with bottomCrew 3 adds the value to trackers 3 and 8. With
                // thirteen trackers, bottomCrew must stay within 0 to 7.
                UpdateStatTracker(1 + (int)extraInfo.size, value);
                UpdateStatTracker(5 + (int)extraInfo.bottomCrew, value);
            }
        }
    }
}
