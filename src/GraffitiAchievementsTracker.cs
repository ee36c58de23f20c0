/*
 * Listens for graffiti spot claims on the player's graffiti stats; the handler is empty, so claims
 * change no achievement state here.
 */
namespace Reptile
{
    public class GraffitiAchievementsTracker : AchievementsTracker
    {
        GraffitiStats graffitiStats;

        public GraffitiAchievementsTracker(PlayerStats playerStats) : base(playerStats)
        {
            graffitiStats = playerStats.graffitiStats;
            graffitiStats.RegisterEvent(GraffitiEvent.GRAFFITISPOT_CLAIMED, UpdateGraffitiAchievements);
        }

        public void UpdateGraffitiAchievements(GraffitiEvent statEvent, int updatedValue, int deltaValue, GraffitiSpot graffitiSpot)
        {
        }
    }
}
