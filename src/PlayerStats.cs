/*
 * Bundles the graffiti, booster and photo stat stores and saves them in a binary layout. The
 * layout is a version int, then for each store in that fixed order a tracker count followed by
 * each tracker's record. Read must follow the same order; on a version mismatch it logs an error
 * and leaves the freshly constructed stores unchanged. Dispose removes the observers from all
 * three stores.
 */
using System;
using System.IO;

namespace Reptile
{
    public class PlayerStats : ISaveable
    {
        /// <summary>
        /// Written first in every save, and Read accepts only this exact value.
        /// </summary>
        private const int version = 0;

        public GraffitiStats graffitiStats;
        public BoosterStats boosterStats;
        public PhotoStats photoStats;

        public PlayerStats()
        {
            ResetPlayerStats();
        }

        private void ResetPlayerStats()
        {
            graffitiStats = new GraffitiStats();
            boosterStats = new BoosterStats();
            photoStats = new PhotoStats();
        }

        public void Dispose()
        {
            graffitiStats.UnregisterAll();
            boosterStats.UnregisterAll();
            photoStats.UnregisterAll();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(version);
            int statTracker;

            statTracker = graffitiStats.statTrackers.Length;
            writer.Write(statTracker);
            for (int i = 0; i < statTracker; i++)
                graffitiStats.statTrackers[i].Write(writer);

            statTracker = boosterStats.statTrackers.Length;
            writer.Write(statTracker);
            for (int i = 0; i < statTracker; i++)
                boosterStats.statTrackers[i].Write(writer);
            
            statTracker = photoStats.statTrackers.Length;
            writer.Write(statTracker);
            for (int i = 0; i < statTracker; i++)
                photoStats.statTrackers[i].Write(writer);
        }

        public void Read(BinaryReader reader)
        {
            int receivedVersion = reader.ReadInt32();
            if (receivedVersion == version)
            {
                ReadStats(reader, graffitiStats);
                ReadStats(reader, boosterStats);
                ReadStats(reader, photoStats);
            }
            else
            {
                UnityEngine.Debug.LogError("[PlayerStats] Save file has unsupported version number!");
                return;
            }
        }

        /// <summary>
        /// Rebuilds trackers in place from saved type codes, consuming the type int here so
        /// StatTracker.Read reads only the index and value. An unknown code keeps the existing
        /// tracker and reads into it. The saved count is used as is: a count larger than the
        /// store's array throws IndexOutOfRangeException, and a smaller one leaves the remaining
        /// trackers as InitStatTrackers made them.
        /// </summary>
        private void ReadStats<T, A>(BinaryReader reader, GenericStats<T, A> playerStats) where T : struct, IConvertible
        {
            int statTracker = reader.ReadInt32();

            for (int i = 0; i < statTracker; i++)
            {
                switch((TrackerType)reader.ReadInt32())
                {
                    case TrackerType.SUM: playerStats.statTrackers[i] = new StatTrackerSUM(); break;
                    case TrackerType.MAX: playerStats.statTrackers[i] = new StatTrackerMAX(); break;
                    case TrackerType.MIN: playerStats.statTrackers[i] = new StatTrackerMIN(); break;
                    case TrackerType.REPLACE: playerStats.statTrackers[i] = new StatTrackerREPLACE(); break;
                }
                playerStats.statTrackers[i].Read(reader);
            }
        }
    }
}
