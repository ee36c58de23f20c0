/*
 * Pairs a tracked variable's int with a value and a tracker kind.
 */
namespace Reptile
{
    public struct StatTrackerInfo
    {
        public int variableToTrack;
        public int ivalue;
        public TrackerType trackerType;
    }
}
