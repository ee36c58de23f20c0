/*
 * Checks the stat trackers' update rules and that player stats survive a raw serializer round trip
 * along with each tracker's type. Booster trackers 1 to 3 are replaced by max, min and replace
 * trackers, each fed 7, −2 and 4 in turn, while tracker 0 stays a sum. Reading into a fresh
 * PlayerStats must bring back both the values and the tracker types.
 */
using System.IO;
using Reptile;
using Xunit;

namespace Reptile.Tests
{
    public class StatsTests
    {
        [Fact]
        public void TrackersSumKeepTheMaximumTheMinimumOrReplaceAndReadBackWithTheirType()
        {
            PlayerStats stats = new PlayerStats();
            stats.photoStats.Notify(PhotoEvent.PHOTO_TAKEN, null, 2);
            // Photo counts add up: 2 and then 3 give 5.
            stats.photoStats.Notify(PhotoEvent.PHOTO_TAKEN, null, 3);
            StatTracker[] trackers = stats.boosterStats.statTrackers;
            trackers[1] = new StatTrackerMAX { variableToTrack = 1 };
            trackers[2] = new StatTrackerMIN { variableToTrack = 2 };
            trackers[3] = new StatTrackerREPLACE { variableToTrack = 3 };
            // Traced through: max keeps 7, min keeps −2, and replace ends on the last value, 4.
            foreach (int value in new[] { 7, -2, 4 })
            {
                for (int i = 1; i <= 3; i++)
                {
                    trackers[i].UpdateValue(value);
                }
            }
            Assert.Equal(5, stats.photoStats.RetrieveStatValue(PhotoEvent.PHOTO_TAKEN));
            Assert.Equal(new[] { 7, -2, 4 }, new[] { trackers[1].ivalue, trackers[2].ivalue, trackers[3].ivalue });

            MemoryStream stream = new MemoryStream();
            DataSerializerFactory.FormatType raw = DataSerializerFactory.FormatType.RAW_DATA;
            DataSerializerFactory.CreateFormatSerializer(raw).Write(stream, new SaveTransaction<PlayerStats>(stats, "PlayerStats.brs", "", false, raw));
            PlayerStats back = new PlayerStats();
            DataSerializerFactory.CreateFormatSerializer(raw).Read(new MemoryStream(stream.ToArray()), new LoadTransaction<PlayerStats>(back, "PlayerStats.brs", "", false, raw));

            Assert.Equal(5, back.photoStats.RetrieveStatValue(PhotoEvent.PHOTO_TAKEN));
            StatTracker[] read = back.boosterStats.statTrackers;
            Assert.Equal(new[] { TrackerType.SUM, TrackerType.MAX, TrackerType.MIN, TrackerType.REPLACE },
                System.Array.ConvertAll(read, t => t.GetTrackerType()));
            Assert.Equal(new[] { 7, -2, 4 }, new[] { read[1].ivalue, read[2].ivalue, read[3].ivalue });
            // UpdateValue returns the tracker's value after the update: max stays at 7 when given
            // 6, and min drops to −3.
            Assert.Equal(7, read[1].UpdateValue(6));
            Assert.Equal(-3, read[2].UpdateValue(-3));
        }
    }
}
