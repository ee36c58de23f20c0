/*
 * Asset holding the ordered achievement list, in which an array index equals the numeric value of
 * AchievementType, plus per-stage groupings. Lookups by index, by Steam name and by stage scan the
 * arrays linearly. Index lookups past the end return a neutral result instead of throwing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    [CreateAssetMenu(fileName = "AchievementLibrary", menuName = "Reptile/Achievements/Achievement Library")]
    [System.Serializable]
    public class AchievementLibrary : ScriptableObject
    {
        public Achievement[] Achievements { get { return achievements; } }

        [SerializeField]
        private Achievement[] genericAchievements = new Achievement[0];

        [SerializeField]
        private StageAchievements[] stageAchievements = new StageAchievements[0];

        /// <summary>
        /// Hidden from the inspector; position in this array is the AchievementType value, so
        /// reordering it changes which achievement each enum value names.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private Achievement[] achievements = new Achievement[0];

        public void UnlockAchievement(int index)
        {
            // An index at or past the end is ignored; for example, index 5 on a four-element array
            // does nothing.
            if (index >= achievements.Length)
            {
                return;
            }

            achievements[index].UnlockAchievement();
        }

        public bool HasUnlockedAchievement(int index)
        {
            if (index >= achievements.Length)
            {
                return false;
            }
            return achievements[index].IsUnlocked;
        }

        public void ResetAchievements()
        {
            for (int i = 0; i < achievements.Length; i++)
            {
                achievements[i].Reset();
            }
        }

        public Achievement GetAchievement(int index)
        {
            if (index >= achievements.Length)
            {
                return null;
            }

            return achievements[index];
        }

        /// <summary>
        /// Returns the first entry whose Stage matches, or null when none does.
        /// </summary>
        public StageAchievements GetStageAchievements(Stage stage)
        {
            for (int i = 0; i < stageAchievements.Length; i++)
            {
                if (stageAchievements[i].Stage == stage)
                {
                    return stageAchievements[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps only stages whose entry has a graffiti achievement, in array order.
        /// </summary>
        public Stage[] GetStagesContainingGraffitiAchievements()
        {
            List<Stage> stages = new List<Stage>(stageAchievements.Length);
            for (int i = 0; i < stageAchievements.Length; i++)
            {
                if (stageAchievements[i].GraffitiAchievement != null)
                {
                    stages.Add(stageAchievements[i].Stage);
                }
            }
            return stages.ToArray();
        }

        /// <summary>
        /// Returns the position as the enum: an achievement at position 3 yields
        /// (AchievementType)3, and one not in the list yields NULL.
        /// </summary>
        public AchievementType FindAchievementType(Achievement achievement)
        {
            for (int i = 0; i < achievements.Length; i++)
            {
                if (achievements[i].Equals(achievement))
                {
                    return (AchievementType)i;
                }
            }

            return AchievementType.NULL;
        }

        /// <summary>
        /// Returns the first exact, case-sensitive match on SteamAPIName, or null.
        /// </summary>
        public Achievement GetAchievement(string steamAPIName)
        {
            for (int i = 0; i < achievements.Length; i++)
            {
                if (achievements[i].SteamAPIName.Equals(steamAPIName))
                {
                    return achievements[i];
                }
            }

            return null;
        }
    }
}
