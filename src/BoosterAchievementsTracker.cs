/*
 * Subscribes to booster pickup events from the player's booster stats; the handler body is empty,
 * so pickups unlock nothing here.
 */
namespace Reptile 
{
    public class BoosterAchievementsTracker : AchievementsTracker
    {
        BoosterStats boosterStats;

        public BoosterAchievementsTracker(PlayerStats playerStats) : base(playerStats)
        {
            boosterStats = playerStats.boosterStats;
            boosterStats.RegisterEvent(BoosterEvent.BOOSTERS_PICKEDUP, UpdateBoosterAchievements);
        }

        public void UpdateBoosterAchievements(BoosterEvent statEvent, int updatedValue, int deltaValue, Pickup pickup)
        {
        }
    }
}
