/*
 * Static helpers for debug actions. They restart the active stage, clear platform achievements
 * together with the cached achievements and player stats, and toggle or cycle the Graphy monitor
 * overlay.
 */
using Tayx.Graphy;
using Tayx.Graphy.Utils;

namespace Reptile
{
	public static class DebugUtility
	{
		public static void RestartCurrentStage(BaseModule baseModule)
		{
			// A scene name that maps to NONE is left alone; otherwise progress is saved before the
			// same stage is loaded again.
			Stage stage = Utility.SceneNameToStage(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			if (stage != Stage.NONE)
			{
				baseModule.SaveBeforeStageExit();
				baseModule.SwitchStage(stage, Stage.NONE);
			}
		}
		
		public static void ResetAchievements(APlatform platform, SaveManager saveManager)
		{
			if (!platform.HasAchievementsSupport)
			{
				return;
			}
			platform.Achievements.ClearAchievements();
			saveManager.ResetAchievementsCache();
			saveManager.ResetPlayerStats();
		}

		public static void ToggleGraphy()
		{
			G_Singleton<GraphyManager>.Instance.ToggleActive();
		}

		public static void CycleGraphyPreset()
		{
			G_Singleton<GraphyManager>.Instance.ToggleModes();
		}

		public static void SetTimeScale(float factor)
		{
		}
	}
}
