/*
 * Asset linking one stage to a score threshold and up to two achievements, one for score and one
 * for graffiti; either achievement may be left unassigned.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    [CreateAssetMenu(fileName = "StageAchievements", menuName = "Reptile/Achievements/Stage Achievements")]
    [System.Serializable]
    public class StageAchievements : ScriptableObject
    {
        [SerializeField]
        private Stage stage;

        /// <summary>
        /// Exposed as StageScore; nothing in this class compares anything against it.
        /// </summary>
        [SerializeField]
        private int stageScore;

        [SerializeField]
        private Achievement scoreAchievement;

        [SerializeField]
        private Achievement graffitiAchievement;

        public Stage Stage { get { return stage; } }
        public Achievement ScoreAchievement { get { return scoreAchievement; } }
        public Achievement GraffitiAchievement { get { return graffitiAchievement; } }
        public int StageScore { get { return stageScore; } }

        /// <summary>
        /// Returns zero, one or two entries, score before graffiti, skipping unassigned slots; with
        /// only a graffiti achievement set, the array has one element.
        /// </summary>
        public Achievement[] GetAllStageAchievements()
        {
            List<Achievement> achievements = new List<Achievement>();
            if (scoreAchievement != null)
            {
                achievements.Add(scoreAchievement);
            }

            if (graffitiAchievement != null)
            {
                achievements.Add(graffitiAchievement);
            }

            return achievements.ToArray();
        }
    }
}
