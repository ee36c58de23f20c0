/*
 * Unlocks the FlyingRatsBegone achievement once every street life entry in the assigned cluster
 * reports isShook. It subscribes to stage initialization only when achievements are supported and
 * not yet unlocked. From that event on, it polls the cluster on each Core update until the unlock,
 * which also stops the polling.
 */
using UnityEngine;

namespace Reptile
{
    public class BirdAchievement : MonoBehaviour
    {
        private Achievements achievements;
        [SerializeField] private StreetLifeCluster streetLifeCluster;

        protected void Awake()
        {
            if (!Core.Instance.Platform.HasAchievementsSupport) {
                return;
            }

            achievements = Core.Instance.Platform.Achievements;

            if (achievements.HasUnlockedAchievement(AchievementType.FlyingRatsBegone)) {
                return;
            }
            
            StageManager.OnStageInitialized += OnStageInitialized;
        }

        protected void OnDestroy()
        {
            // Both removals run whichever subscriptions were actually made; removing an absent
            // handler does nothing.
            StageManager.OnStageInitialized -= OnStageInitialized;
            Core.OnUpdate -= UpdateAchievement;
        }

        private void OnStageInitialized()
        {
            Core.OnUpdate += UpdateAchievement;
        }

        private void UpdateAchievement()
        {
            // Returns at the first entry not yet shook, so the unlock fires only when all are
            // shook. A cluster count of zero unlocks on the first update.
            for(int i = 0; i < streetLifeCluster.StreetLifeClusterCount; i++)
            {
                if (!streetLifeCluster.GetStreetLifeHot(i).isShook)
                {
                    return;
                }
            }

            UnlockAchievement();
        }

        private void UnlockAchievement()
        {
            achievements.UnlockAchievement(AchievementType.FlyingRatsBegone);
            Core.OnUpdate -= UpdateAchievement;
        }
    }
}
