/*
 * Watches the player for achievement conditions and unlocks them through the platform's
 * Achievements service. Awake removes the component on platforms without achievement support;
 * otherwise it caches references, reads which achievements are already unlocked and subscribes the
 * per-frame check only when achievements are not local. Each frame runs a fall-height check, two
 * unbroken-duration timers for combos and manual tricks, and the stage's highest-combo check, each
 * skipped once its flag is set. Stage graffiti completion is checked only when
 * CheckStageGraffitiAchievement is called, which stores a per-stage flag in the save slot and can
 * start a coroutine on Core that unlocks a character once a notification can be shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Reptile;

namespace Reptile
{
	public class PlayerAchievements : MonoBehaviour
	{
		/// <summary>
		/// Thresholds: seconds of unbroken combo, seconds of unbroken manual trick, and vertical
		/// units dropped from where the fall began.
		/// </summary>
		private const float IN_THE_FLOW_ACHIEVEMENT_TIME_SEC = 240f;
		private const float NICE_ACHIEVEMENT_TIME_SEC = 69f;
		private const float IRON_LEGS_HEIGHT = 32f;

		/// <summary>
		/// Both totals go back to zero whenever tracking starts or stops, so only an unbroken
		/// streak reaches its threshold.
		/// </summary>
		private float inTheFlowAchievementTotalTime;
		private float niceAchievementTotalTime;

		private Achievements achievements;
		private MovementMotor movementMotor;
		private Transform playerTransform;
		private Player player;

		private StageAchievements stageAchievements;
		private WorldHandler worldHandler;

		private bool startedFalling;
		private bool startedComboing;
		private bool startedManualTrick;

		/// <summary>
		/// Once a flag is true, its per-frame check is skipped for the rest of this component's
		/// life.
		/// </summary>
		private bool hasUnlockedIronLegsAchievement;
		private bool hasUnlockedInTheFlowAchievement;
		private bool hasUnlockedNiceAchievement;
		private bool hasUnlockedStageGraffitiAchievement;
		private bool hasUnlockedStageScoreAchievement;
		private bool hasUnlockedPhotoAchievement;

		private Stage[] stagesContainingGraffitiAchievements;
		private bool hasUnlockedOldhead;
		/// <summary>
		/// Runs on Core rather than on this component, so OnDestroy has to stop it explicitly.
		/// </summary>
		private Coroutine unlockCharacterCoroutine;
		/// <summary>
		/// World y of the player when the current fall started.
		/// </summary>
		private float initialPosition;


		/// <summary>
		/// Clears the fall in progress, so the next landing is not measured against its start
		/// height.
		/// </summary>
		public void StopFalling()
		{
			startedFalling = false;
		}


		internal void CheckAndUnlockOldHead()
		{
			// Starts the unlock only when the save slot holds the local graffiti flag for every
			// stage that has a graffiti achievement.
			if (!hasUnlockedOldhead && Core.Instance.SaveManager.CurrentSaveSlot.HasAllGraffitiBombedAchievementsLocally(stagesContainingGraffitiAchievements))
			{
				unlockCharacterCoroutine = Core.Instance.StartCoroutine(UnlockCharacterWhenPossible(Characters.oldheadPlayer));
			}
		}

		public void CheckStageGraffitiAchievement()
		{
			// Runs when either the platform achievement or the save slot's local flag is missing.
			// Example: platform already unlocked but flag absent, so the scan runs and only the
			// local flag is written.
			if (stageAchievements != null && (!hasUnlockedStageGraffitiAchievement || !Core.Instance.SaveManager.CurrentSaveSlot.IsGraffitiBombedAchievementLocallyUnlocked(stageAchievements.Stage)))
			{
				List<GraffitiSpot> grafSpots = worldHandler.GetGrafSpots(false);
				for (int i = 0; i < grafSpots.Count; i++)
				{
					// Any spot not claimed by the playable crew, other than finisher spots, ends
					// the check; an empty spot list passes straight through.
					if (!grafSpots[i].ClaimedByPlayableCrew() && !(grafSpots[i] is GraffitiSpotFinisher))
					{
						return;
					}
				}
				if (!hasUnlockedStageGraffitiAchievement)
				{
					Achievement graffitiAchievement = stageAchievements.GraffitiAchievement;
					achievements.UnlockAchievement(graffitiAchievement);
				}

				hasUnlockedStageGraffitiAchievement = true;
				Core.Instance.SaveManager.CurrentSaveSlot.UnlockGraffitiBombedAchievementLocallyForStage(stageAchievements.Stage);
				CheckAndUnlockOldHead();
			}
		}

		protected void Awake()
		{
			if (!Core.Instance.Platform.HasAchievementsSupport)
			{
				// Removes only this component, so nothing below runs and OnDestroy handles the
				// unsubscribe.
				Object.Destroy(this);
				return;
			}

			Stage stage = Utility.GetCurrentStage();
			player = GetComponent<Player>();
			achievements = Core.Instance.Platform.Achievements;
			movementMotor = player.motor;
			playerTransform = transform;
			stageAchievements = achievements.GetStageAchievements(stage);
			worldHandler = WorldHandler.instance;
			stagesContainingGraffitiAchievements = achievements.GetStagesWithGraffitiAchievement();
			DetermineAchievementsUnlockState();

			// With local achievements, UpdatePlayerAchievements is never subscribed, so the fall,
			// flow, nice and score checks never run.
			if (!achievements.IsLocal)
			{
				Core.OnUpdate += UpdatePlayerAchievements;
			}
		}

		protected void OnDestroy()
		{
			stagesContainingGraffitiAchievements = null;
			if (Core.Instance)
			{
				if (unlockCharacterCoroutine != null)
				{
					Core.Instance.StopCoroutine(unlockCharacterCoroutine);
				}
			}
			Core.OnUpdate -= UpdatePlayerAchievements;
		}

		private void DetermineAchievementsUnlockState()
		{
			hasUnlockedIronLegsAchievement = achievements.HasUnlockedAchievement(AchievementType.IronLegs);
			hasUnlockedInTheFlowAchievement = achievements.HasUnlockedAchievement(AchievementType.InTheFlow);
			hasUnlockedNiceAchievement = achievements.HasUnlockedAchievement(AchievementType.Nice);
			hasUnlockedPhotoAchievement = achievements.HasUnlockedAchievement(AchievementType.PhotoGeneric);

			if (!hasUnlockedPhotoAchievement)
			{
				CheckAndUnlockPhotoAchievement();
			}

			if (stageAchievements != null)
			{
				hasUnlockedStageGraffitiAchievement = achievements.HasUnlockedAchievement(stageAchievements.GraffitiAchievement);
				hasUnlockedStageScoreAchievement = achievements.HasUnlockedAchievement(stageAchievements.ScoreAchievement);
				// The character flag comes from the save slot, not from the platform's achievement
				// list.
				hasUnlockedOldhead = Core.Instance.SaveManager.CurrentSaveSlot.GetCharacterProgress(Characters.oldheadPlayer).unlocked;
				CheckAndUnlockOldHead();
			}
		}

		/// <summary>
		/// True while any of these blocks a notification: a busy player, a running sequence, an
		/// active encounter, a dead player, a paused core or a loading screen.
		/// </summary>
		internal static bool CanNotShowNotification(WorldHandler worldHandler, Player player)
		{
			return player.IsTooBusyForSuddenCutscenes() || SequenceHandler.instance.isBusy || worldHandler.currentEncounter != null || player.IsDead() || Core.Instance.IsCorePaused || Core.Instance.UIManager.overlay.IsShowingLoadingScreen;
		}

		private IEnumerator UnlockCharacterWhenPossible(Characters character)
		{
			WorldHandler currentWorldHandler;
			while ((currentWorldHandler = WorldHandler.instance) == null)
            {
				yield return null;
			}

			Player currentPlayer;
			while ((currentPlayer = currentWorldHandler.GetCurrentPlayer()) == null) {
                yield return null;
            }

			// Once the blocking conditions clear, one more frame passes and they are checked
			// again, so they must be clear on two consecutive checks; if clear from the start,
			// nothing waits.
			while (CanNotShowNotification(currentWorldHandler, currentPlayer))
			{
				while (CanNotShowNotification(currentWorldHandler, currentPlayer))
				{
					yield return null;
				}
				yield return null;
			}

			string characterName = Core.Instance.Localizer.GetCharacterName(character);
			// The notification is shown first, then the character is unlocked in the save slot.
			Core.Instance.UIManager.ShowNotification("NOTIFICATION_JOIN", new string[] { characterName });
			Core.Instance.SaveManager.CurrentSaveSlot.UnlockCharacter(character);
		}

		private void UpdatePlayerAchievements()
		{
			bool isPlayerNotInCutsceneOrGettingCalled = player.IsNotInCutsceneOrGettingCalled();

			if (!hasUnlockedIronLegsAchievement)
			{
				UpdateIronLegsAchievement();
			}
			if (!hasUnlockedInTheFlowAchievement && isPlayerNotInCutsceneOrGettingCalled)
			{
				// Both timers use Time.deltaTime and pause, without resetting, during cutscenes or
				// calls.
				UpdateInTheFlowAchievement(Time.deltaTime);
			}
			if (!hasUnlockedNiceAchievement && isPlayerNotInCutsceneOrGettingCalled)
			{
				UpdateNiceAchievement(Time.deltaTime);
			}
			if (stageAchievements != null)
			{
				UpdateStageAchievements();
			}
		}

		private void UpdateIronLegsAchievement()
		{
			// A fall starts only when airborne and moving downward. Example: fall starts at y 50;
			// landing at 17 drops 33, which meets 32 and unlocks, while landing at 20 drops 30 and
			// just ends the fall.
			if (!movementMotor.isGrounded && !startedFalling && movementMotor.velocity.y < 0)
			{
				StartFalling();
			}
			else if (movementMotor.isGrounded && startedFalling)
			{
				FinishedFalling();
			}
		}

		private void FinishedFalling()
		{
			if (initialPosition - playerTransform.position.y >= IRON_LEGS_HEIGHT)
			{
				achievements.UnlockAchievement(AchievementType.IronLegs);
				hasUnlockedIronLegsAchievement = true;
			}
			startedFalling = false;
		}

		private void StartFalling()
		{
			startedFalling = true;
			initialPosition = playerTransform.position.y;
		}

		private void UpdateInTheFlowAchievement(float deltaTime)
		{
			bool playerIsComboing = player.IsComboing();
			if (playerIsComboing && !startedComboing)
			{
				StartTrackingComboTime();
			}
			else if (!playerIsComboing && startedComboing)
			{
				StopTrackingComboTime();
			}

			// Time is added on the same frame tracking starts; a broken combo resets it, so 239
			// seconds then a break returns to zero.
			if (startedComboing)
			{
				UpdateTrackingComboTime(deltaTime);
			}
		}

		private void StartTrackingComboTime()
		{
			startedComboing = true;
			inTheFlowAchievementTotalTime = 0f;
		}

		private void StopTrackingComboTime()
		{
			startedComboing = false;
			inTheFlowAchievementTotalTime = 0f;
		}

		private void UpdateTrackingComboTime(float deltaTime)
		{
			inTheFlowAchievementTotalTime += deltaTime;
			if (inTheFlowAchievementTotalTime >= IN_THE_FLOW_ACHIEVEMENT_TIME_SEC)
			{
				achievements.UnlockAchievement(AchievementType.InTheFlow);
				hasUnlockedInTheFlowAchievement = true;
				// Resets the timer after unlocking; the flag already stops further updates.
				StopTrackingComboTime();
			}
		}

		private void UpdateNiceAchievement(float deltaTime)
		{
			bool isPerformingManualTrick = player.IsPerformingManualTrick;
			if (isPerformingManualTrick && !startedManualTrick)
			{
				StartTrackingManualTrickTime();
			}
			else if (!isPerformingManualTrick && startedManualTrick)
			{
				StopTrackingManualTrickTime();
			}

			if (startedManualTrick)
			{
				UpdateTrackingManualTrickTime(deltaTime);
			}
		}

		private void StartTrackingManualTrickTime()
		{
			startedManualTrick = true;
			niceAchievementTotalTime = 0f;
		}

		private void StopTrackingManualTrickTime()
		{
			startedManualTrick = false;
			niceAchievementTotalTime = 0f;
		}

		private void UpdateTrackingManualTrickTime(float deltaTime)
		{
			niceAchievementTotalTime += deltaTime;
			if (niceAchievementTotalTime >= NICE_ACHIEVEMENT_TIME_SEC)
			{
				achievements.UnlockAchievement(AchievementType.Nice);
				hasUnlockedNiceAchievement = true;
				StopTrackingManualTrickTime();
			}
		}

		private void UpdateStageAchievements()
		{
			if (!hasUnlockedStageScoreAchievement)
			{
				UpdateStageScoreAchievement();
			}
		}

		private void UpdateStageScoreAchievement()
		{
			// Compares the saved highest combo for the current stage against the stage's threshold
			// on every update until unlocked.
			if (Core.Instance.SaveManager.CurrentSaveSlot.GetCurrentStageProgress().highestCombo >= stageAchievements.StageScore)
			{
				achievements.UnlockAchievement(stageAchievements.ScoreAchievement);
				hasUnlockedStageScoreAchievement = true;
			}
		}

		/// <summary>
		/// Static; counts photo spots and photographed spots across every stage in the save slot,
		/// Convert.ToInt32 turning each bool into 1 or 0. Example: 10 spots, 10 photographed
		/// unlocks; zero spots never unlocks because of the count guard.
		/// </summary>
		internal static void CheckAndUnlockPhotoAchievement()
		{
			int totalPhotoSpotCount = 0;
			int totalPhotographedSpotCount = 0;
			StageProgress[] allStageProgress = Core.Instance.SaveManager.CurrentSaveSlot.GetAllStageProgress();
			foreach (StageProgress stageProgress in allStageProgress)
			{
				ProgressableData[] allPhotoSpotProgressInStage = stageProgress.GetProgressablesOfType(typeof(PhotoObjectProgress));
				totalPhotoSpotCount += allPhotoSpotProgressInStage.Length;
				
				for(int i = 0; i < allPhotoSpotProgressInStage.Length; i++)
                {
					totalPhotographedSpotCount += System.Convert.ToInt32((allPhotoSpotProgressInStage[i] as PhotoObjectProgress).hasPhotographedObject);
                }
			}

			if (totalPhotoSpotCount > 0 && totalPhotographedSpotCount >= totalPhotoSpotCount)
			{
				Core.Instance.Platform.Achievements.UnlockAchievement(AchievementType.PhotoGeneric);
			}
		}
	}
}
