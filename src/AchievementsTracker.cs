/*
 * Base for stat trackers, plus the container that builds them. Each tracker keeps the PlayerStats
 * it watches, and AchievementsTracking creates one graffiti, one booster and one photo tracker
 * together.
 */
namespace Reptile 
{
    public abstract class AchievementsTracker
    {
        /// <summary>
        /// Static, so all trackers share one reference, which every tracker constructor reassigns
        /// from the platform.
        /// </summary>
        protected static Achievements achievements;
        protected PlayerStats playerStats;

        public AchievementsTracker(PlayerStats playerStats)
        {
            this.playerStats = playerStats;
            achievements = Core.Instance.Platform.Achievements;
        }
    }

    public class AchievementsTracking
    {
        public AchievementsTracker[] achievementsTrackers;
        public AchievementsTracking(PlayerStats playerStats)
        {
            achievementsTrackers = new AchievementsTracker[]
            {
                new GraffitiAchievementsTracker(playerStats),
                new BoosterAchievementsTracker(playerStats),
                new PhotoAchievementTracker(playerStats)
            };
        }
    }
}
