/*
 * Unlocks the basketball achievement when a Junk object listed in allowedJunkTriggers enters this
 * trigger collider. Support is read once in Awake; without it, triggers are ignored and
 * achievements stays unset.
 */
using UnityEngine;

namespace Reptile
{
    public class BasketballAchievement : MonoBehaviour
    {
        [SerializeField] private Junk[] allowedJunkTriggers = new Junk[0];
        private Achievements achievements;
        private bool hasAchievementSupport = true;

        protected void Awake()
        {
            hasAchievementSupport = Core.Instance.Platform.HasAchievementsSupport;
            if (hasAchievementSupport)
            {
                achievements = Core.Instance.Platform.Achievements;
            }
        }

        protected void OnTriggerEnter(Collider other)
        {
            if (!hasAchievementSupport)
                return;

            Junk junk = other.GetComponent<Junk>();
            if (junk == null)
                return;

            for (int j = 0; j < this.allowedJunkTriggers.Length; j++)
            {
                // Each entry is compared with Junk.Equals, and an empty list, the default, never
                // unlocks. Every matching entry calls the unlock again, with no check for an
                // earlier unlock.
                if (junk.Equals(allowedJunkTriggers[j]))
                {
                    this.achievements.UnlockAchievement(AchievementType.BasketballAchievement);
                    return;
                }
            }
        }
    }
}
