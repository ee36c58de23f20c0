/*
 * Achievement backend with no remote service: it marks itself local and every platform hook does
 * nothing, so unlocks live only in the library flags.
 */
using UnityEngine;
namespace Reptile 
{
    public class AchievementsLocal : Achievements
    {

        public AchievementsLocal()
        {
            // Makes IsLocal report true.
            isLocal = true;
        }

        public override void PlatformClearAchievements()
        {

        }

        public override void PlatformInit(AUser user)
        {

        }

        public override void PlatformRefreshAchievementsCacheThroughServer(RefreshAchievementsCacheThroughServer refreshCallback)
        {

        }

        public override void PlatformRetrieveAchievement(AchievementType type, RetrieveAchievementCallback retrieveCallback)
        {

        }

        public override void PlatformUnlockAchievement(AchievementType type)
        {

        }
    }
}
