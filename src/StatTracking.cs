/*
 * Defines stat trackers, each holding one int that an update combines with a new number according
 * to its kind. SUM adds, MAX and MIN keep the larger or smaller, and REPLACE overwrites; each
 * update returns the resulting value. A tracker saves its type code, index and value, but reads
 * back only the last two, because the caller consumes the type code to choose the subclass.
 */
using System.IO;

namespace Reptile
{
    public abstract class StatTracker : ISaveable
    {
        public int variableToTrack; //the index position in the array (this is the stat event number we listen for)
        public int ivalue; //the value of which is tracked

        public abstract TrackerType GetTrackerType();
        public abstract int UpdateValue(int deltaValue);
        public StatTrackerInfo GetTrackerInfo()
        {
            return new StatTrackerInfo()
            {
                variableToTrack = variableToTrack,
                ivalue = ivalue,
                trackerType = GetTrackerType()
            };
        }
        public virtual void Write(BinaryWriter writer)
        {
            writer.Write((int)GetTrackerType());
            writer.Write(variableToTrack);
            writer.Write(ivalue);
        }
        public virtual void Read(BinaryReader reader)
        {
            variableToTrack = reader.ReadInt32();
            ivalue = reader.ReadInt32();
        }
    }

    public class StatTrackerSUM : StatTracker
    {
        public override TrackerType GetTrackerType()
        {
            return TrackerType.SUM;
        }

        public override int UpdateValue(int deltaValue)
        {
            return ivalue += deltaValue;
        }
    }

    public class StatTrackerMAX : StatTracker
    {
        public override TrackerType GetTrackerType()
        {
            return TrackerType.MAX;
        }

        public override int UpdateValue(int deltaValue)
        {
            // ivalue starts at 0, so a fresh MAX tracker ignores negative inputs: updating with -3
            // returns 0. An equal value takes the assignment path without changing anything.
            if (ivalue > deltaValue)
                return ivalue;

            return ivalue = deltaValue;
        }
    }

    public class StatTrackerMIN : StatTracker
    {
        public override TrackerType GetTrackerType()
        {
            return TrackerType.MIN;
        }

        public override int UpdateValue(int deltaValue)
        {
            // Likewise, a fresh MIN tracker starts at 0 and moves only for values of 0 or below;
            // updating with 5 leaves it at 0.
            if (ivalue < deltaValue)
                return ivalue;

            return ivalue = deltaValue;
        }
    }

    public class StatTrackerREPLACE : StatTracker
    {
        public override TrackerType GetTrackerType()
        {
            return TrackerType.REPLACE;
        }

        public override int UpdateValue(int deltaValue)
        {
            return ivalue = deltaValue;
        }
    }
}
