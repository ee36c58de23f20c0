/*
 * Grants the NowGoOutside achievement when other code calls UnlockAchievement. It does nothing
 * without platform support, or if Awake found the achievement already unlocked.
 */
using UnityEngine;

namespace Reptile
{
    public class FinalBossAchievement : MonoBehaviour
    {
        private Achievements achievements;
        private bool hasUnlockedFinalBossAchievement = false;
        private bool hasAchievementSupport = false;

        public void UnlockAchievement()
        {
            // The unlocked flag is set only in Awake, not after a successful unlock, so repeated
            // calls in one session each reach the platform again.
            if (!this.hasAchievementSupport || this.hasUnlockedFinalBossAchievement) {
                return;
            }

            this.achievements.UnlockAchievement(AchievementType.NowGoOutside);
        }

        protected void Awake()
        {
            this.hasAchievementSupport = Core.Instance.Platform.HasAchievementsSupport;
            if (this.hasAchievementSupport) {
                this.achievements = Core.Instance.Platform.Achievements;
                this.hasUnlockedFinalBossAchievement = this.achievements.HasUnlockedAchievement(AchievementType.NowGoOutside);
            }
        }
    }
}
