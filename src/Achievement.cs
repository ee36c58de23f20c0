/*
 * Asset describing one achievement: a unique name, description, icon, reward value and Steam
 * identifier, plus an unlocked flag that exists only at runtime.
 */
using UnityEngine;

namespace Reptile
{
    [CreateAssetMenu(fileName = "Achievement", menuName = "Reptile/Achievements/Achievement")]
    [System.Serializable]

    public class Achievement : ScriptableObject
    {
        [SerializeField][Tooltip("This name has to be unique and one sequence of characters")]
        private string achievementName = string.Empty;

        [SerializeField]
        private string description = string.Empty;

        [SerializeField]
        private string icon = string.Empty;

        [SerializeField]
        private int rewardValue = 0;

        /// <summary>
        /// AchievementLibrary.GetAchievement(string) matches against this value, and it is passed
        /// to the Steam stats API; when it is empty, AchievementsSteam skips the entry during sync
        /// and clearing.
        /// </summary>
        [SerializeField]
        private string steamAPIName = string.Empty;

        /// <summary>
        /// Not marked SerializeField, so Unity does not store it in the asset; only
        /// UnlockAchievement and Reset change it.
        /// </summary>
        private bool isUnlocked;

        public string AchievementName { get { return achievementName; } }
        public bool IsUnlocked { get { return isUnlocked; } }
        public int RewardValue { get { return rewardValue; } }
        public string Description { get { return description; } }
        public string Icon { get { return icon; } }
        public string SteamAPIName { get { return steamAPIName; } }

        public void UnlockAchievement()
        {
            isUnlocked = true;
        }

        public void Reset()
        {
            isUnlocked = false;
        }
    }
}
