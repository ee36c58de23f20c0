/*
 * Grants a one-time photo achievement objective. Once the base class confirms a photo framed the
 * object, it waits one second. If the linked progressable has not yet recorded a photo, it plays
 * the unlock sound, marks and saves the progress, and asks PlayerAchievements to check the generic
 * photo achievement. The component destroys itself in Awake if the platform lacks achievement
 * support or no progressable is assigned.
 */
using System.Collections;
using UnityEngine;

namespace Reptile
{
    public class AchievementPhotoObjective : BasePhotoObjective
    {
        [SerializeField] private PhotoObjectiveProgressable photoObjectiveProgressable;
        private PhotoStats photoStats;
        private AudioManager audioManager;

        protected override void Awake()
        {
            base.Awake();

            if (Core.Instance.Platform.HasAchievementsSupport == false)
            {
                Destroy(this);
                return;
            }

            if (photoObjectiveProgressable == null)
            {
                Destroy(this);
                return;
            }

            audioManager = Core.Instance.AudioManager;
            photoStats = Core.Instance.SaveManager.PlayerStats.photoStats;
        }

        protected override IEnumerator HandlePhotoSucces()
        {
            yield return new WaitForSeconds(1);

            // A photo already recorded in saved progress ends the coroutine here, so repeat photos
            // play no sound and save nothing.
            if (photoObjectiveProgressable.HasPhotoGraphedObject) {
                yield break;
            }

            audioManager.PlaySfxUI(SfxCollectionID.EnvironmentSfx, AudioClipID.MascotUnlock, 0f);
            photoObjectiveProgressable.MadePhotograph();

            if (!Core.Instance.Platform.Achievements.HasUnlockedAchievement(AchievementType.PhotoGeneric)) {
                PlayerAchievements.CheckAndUnlockPhotoAchievement();
            }
        }
    }
}
