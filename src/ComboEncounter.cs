/*
 * Runs a combo challenge on a track object. At init the start, checkpoint and fail colliders are
 * found by name under trackSetup, and the spawner and track are hidden. ReadyPlayer places the
 * player and clears the combo statistics and the checkpoints hit. Each update tests for success
 * once every checkpoint is hit and the last combo meets the corner, score and trick thresholds.
 * After a one-second grace, a grounded player with no combo fails. Failure either enters the
 * failed decay state or, with instantRetry, counts down, fades and respawns.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Reptile
{
	public class ComboEncounter : Encounter
	{
		public override void InitSceneObject()
		{
			// Names must match child objects, or the lookups have nothing to bind.
			startTrigger = trackSetup.transform.FindRecursive("startTrigger").GetComponent<Collider>();
			foreach (Transform checkpointChild in trackSetup.transform.FindChilden("checkpointTrigger"))
			{
				checkpointTriggers.Add(checkpointChild.GetComponent<Collider>());
			}
			foreach (Transform failChild in trackSetup.transform.FindChilden("failTrigger"))
			{
				failTriggers.Add(failChild.GetComponent<Collider>());
			}
			playerSpawner = trackSetup.transform.FindRecursive("spawner");
			playerSpawner.gameObject.SetActive(false);
			trackSetup.SetActive(false);
			base.InitSceneObject();
		}

		public override void StartMainEvent()
		{
			// The base main-event start is not called.
			trackSetup.SetActive(true);
			ReadyPlayer();
		}

		public override void UpdateMainEvent()
		{
			// While a retry is pending, the success and fail tests are skipped.
			if (instantRetry && retryTimer > 0f)
			{
				retryTimer -= Core.dt;
				// Timer starts at 1.1, so the fade begins after about 0.85 and the respawn after
				// about 1.1; retryFade keeps it to one fade per retry.
				if (retryTimer < 0.25f && !retryFade)
				{
					Core.Instance.UIManager.effects.FadeInAndOutBlack(0.2f, 0.1f, 0.2f, UpdateType.Normal);
					retryFade = true;
				}
				if (retryTimer < 0f)
				{
					ReadyPlayer();
				}
			}
			else if (!player.IsBusyWithSequence())
			{
				// Hits hold only distinct checkpoint colliders, so equal counts mean every
				// checkpoint was reached; with no checkpoints this part is always true.
				if (checkpointTriggers.Count == checkpointTriggersHit.Count && player.lastCornered >= cornersRequired && player.lastScore >= (float)scoreRequired && player.tricksInLastCombo >= tricksRequired)
				{
					base.SetEncounterState(Encounter.EncounterState.MAIN_EVENT_SUCCES_DECAY);
				}
				else if (playerInStartTriggerTimer <= 0f && !player.IsComboing() && player.IsGrounded())
				{
					FailEncounterStraightToRetry();
				}
			}
			// Counts down on every update, including during a retry.
			if (playerInStartTriggerTimer > 0f)
			{
				playerInStartTriggerTimer -= Core.dt;
			}
			base.UpdateMainEvent();
		}

		public override void JostleStreetlifeSignal()
		{
			if (mustDodgeStreetlife)
			{
				FailEncounterStraightToRetry();
			}
		}

		public void FailEncounterStraightToRetry()
		{
			if (!instantRetry)
			{
				base.SetEncounterState(Encounter.EncounterState.MAIN_EVENT_FAILED_DECAY);
				return;
			}
			// A retry is scheduled only in MAIN_EVENT and only if none is pending, so repeated
			// fail signals don't restart the countdown.
			if (state == Encounter.EncounterState.MAIN_EVENT && retryTimer <= 0f)
			{
				print("fail combo encounter");
				retryTimer = 1.1f;
				retryFade = false;
			}
		}

		public override void TriggerDetectPlayer(Collider trigger, Player player)
		{
			base.TriggerDetectPlayer(trigger, player);
			// Touching the start trigger renews the one-second grace.
			if (startTrigger == trigger)
			{
				playerInStartTriggerTimer = 1f;
			}
			// Each checkpoint is recorded once, keeping the hit count comparable to the checkpoint
			// count.
			if (checkpointTriggers.Contains(trigger) && !checkpointTriggersHit.Contains(trigger))
			{
				checkpointTriggersHit.Add(trigger);
			}
			if (failTriggers.Contains(trigger))
			{
				FailEncounterStraightToRetry();
			}
		}

		public void ReadyPlayer()
		{
			Player currentPlayer = WorldHandler.instance.GetCurrentPlayer();
			currentPlayer.cam.ResetCameraPositionRotation();
			WorldHandler.instance.PlaceCurrentPlayerAt(playerSpawner, true);
			PlayerSpawner spawnerComponent = playerSpawner.GetComponent<PlayerSpawner>();
			if (spawnerComponent != null)
			{
				spawnerComponent.SetReached();
			}
			// Zeroing the stats makes the success test judge only the new attempt.
			checkpointTriggersHit.Clear();
			currentPlayer.ClearMultipliersDone();
			currentPlayer.lastScore = 0f;
			currentPlayer.tricksInLastCombo = 0;
			currentPlayer.lastCornered = 0;
			currentPlayer.SwitchToEquippedMovestyle(false, false, true, false);
			currentPlayer.ActivateAbility(currentPlayer.switchMoveStyleAbility);
			playerInStartTriggerTimer = 1f;
		}

		public GameObject trackSetup;

		private List<Collider> checkpointTriggers = new List<Collider>();

		private List<Collider> failTriggers = new List<Collider>();

		private List<Collider> checkpointTriggersHit = new List<Collider>();

		private float retryTimer;

		private bool retryFade;

		private Collider startTrigger;

		private float playerInStartTriggerTimer;

		private bool playerInStartTrigger;

		private Transform playerSpawner;

		public int scoreRequired;

		public int cornersRequired;

		public int tricksRequired;

		public bool instantRetry;
	}
}
