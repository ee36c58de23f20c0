/*
 * Saves and restores which achievements are unlocked, plus the total points obtained, as a
 * versioned binary record. Write stores the version, the array length, one bool per achievement
 * and then the points. Read accepts only version 0 and replays each true flag through
 * UnlockAchievement.
 */
using System.IO;
using UnityEngine;

namespace Reptile
{
    public class AchievementsCache : ISaveable
    {
        public AchievementLibrary achievementLibrary;
        public int totalPointsObtained;
        public int version;
        
        public AchievementsCache(AchievementLibrary achievementLibrary)
        {
            this.achievementLibrary = achievementLibrary;
        }

        public void Write(BinaryWriter writer)
        {
            Achievement[] achievements = achievementLibrary.Achievements;
      
            // version
            writer.Write(version);
            
            // amount of achievements
            writer.Write(achievements.Length);

            // unlocked achievements
            for (int i = 1; i < achievements.Length; i++)
            {
                // The loop starts at 1, so index 0 is never written, and Read loops over the same
                // range; a length of 5 gives four bools, for indices 1 to 4.
                writer.Write(achievements[i].IsUnlocked);
            }
            
            //total points obtained
            writer.Write(totalPointsObtained);
        }

        public void Read(BinaryReader reader)
        {
            version = reader.ReadInt32();
            // A positive version is logged and then not matched by the version 0 branch, so the
            // rest of the record is left unread and current state is kept.
            if (version > 0)
            {
                Debug.Log("[Achievements] Incorrect achievements cache version detected");
            }
            
            if (version == 0)
            {
                // amount of achievements
                int achievementsCount = reader.ReadInt32();

                //unlocked achievements
                for (int i = 1; i < achievementsCount; i++)
                {
                    if (reader.ReadBoolean())
                    {
                        achievementLibrary.UnlockAchievement(i);
                    }
                }
                
                totalPointsObtained = reader.ReadInt32();
            }
            
        }
    }
}
