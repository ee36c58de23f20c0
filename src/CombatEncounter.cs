/*
 * Runs a Battle as an encounter's main event. A player touching a trigger while the encounter is
 * OPEN activates it. Activation hides child objects on layer 19, and a reset shows them again.
 * StartMainEvent starts the custom music, may raise the wanted stars to the save slot's maximum,
 * and subscribes to the battle's completion and failure, which move to the success or failed decay
 * states. Entering either outro state destroys any enemies that remain.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Reptile
{
	public class CombatEncounter : Encounter
	{
		public override void InitSceneObject()
		{
			base.InitSceneObject();
			// A zero delay makes the outro follow success or failure without waiting.
			if (instantOutro)
			{
				outroDelay = 0f;
			}
		}

		public override void ActivateEncounter()
		{
			// Only direct children are checked, since iterating a Transform yields its immediate
			// children.
			foreach (Transform transform in base.transform)
			{
				if (transform.gameObject.layer == 19)
				{
					transform.gameObject.SetActive(false);
				}
			}
			base.ActivateEncounter();
		}

		public override void EnterEncounterState(Encounter.EncounterState setState)
		{
			// Outro states clear the field whether the battle was won or lost.
			if ((setState == Encounter.EncounterState.OUTRO_FAIL || setState == Encounter.EncounterState.OUTRO_SUCCES) && battle != null)
			{
				battle.DestroyAllEnemies();
			}
			base.EnterEncounterState(setState);
		}

		public override void TriggerDetectPlayer(Collider trigger, Player player)
		{
			if (state == Encounter.EncounterState.OPEN)
			{
				ActivateEncounter();
			}
		}

		public override void ResetEncounter()
		{
			foreach (Transform transform in base.transform)
			{
				if (transform.gameObject.layer == 19)
				{
					transform.gameObject.SetActive(true);
				}
			}
			base.ResetEncounter();
		}

		public override void StartMainEvent()
		{
			Core.Instance.AudioManager.StartCustomTrack(customMusicTrack, ref customMusicTrackInstance);
			base.StartMainEvent();
			if (battle != null)
			{
				if (setWantedToMaxDuringBattle)
				{
					WorldHandler.instance.GetCurrentPlayer().ShowWantedUI(true);
					// The saved maximum is floored, so 4.7 gives 4 stars.
					WorldHandler.instance.GetCurrentPlayer().ChangeWantedStars(Mathf.FloorToInt(Core.Instance.SaveManager.CurrentSaveSlot.maxWantedStars));
				}
				battle.ActivateBattle();
				battle.OnCompleted.AddListener(new UnityAction(this.BattleComplete));
				battle.OnFailed.AddListener(new UnityAction(this.BattleFail));
				// Completion leaves enemies in place, and EnterEncounterState destroys them once
				// an outro begins.
				battle.ClearEnemiesOnComplete = false;
			}
			else
			{
				// With no battle assigned, the encounter succeeds at once.
				BattleComplete();
			}
		}

		public override void UpdateMainEvent()
		{
			base.UpdateMainEvent();
			if (autoWinAfterFiveMinutes && stateTimer > 300f)
			{
				CheatComplete();
			}
		}

		public void BattleFail()
		{
			base.SetEncounterState(Encounter.EncounterState.MAIN_EVENT_FAILED_DECAY);
		}

		public void BattleComplete()
		{
			WorldHandler.instance.GetCurrentPlayer().ShowWantedUI(false);
			base.SetEncounterState(Encounter.EncounterState.MAIN_EVENT_SUCCES_DECAY);
		}

		public override void CheatComplete()
		{
			// Only removes enemies and sets no state here.
			battle.DestroyAllEnemies();
		}

		[SerializeField]
		private Battle battle;

		[SerializeField]
		private bool setWantedToMaxDuringBattle = true;

		[SerializeField]
		private bool instantOutro;

		public bool autoWinAfterFiveMinutes;

		public enum SpawnCondition
		{
			AT_START,
			ON_SPAWNSET_DEFEATED
		}

		[Serializable]
		public class EnemySpawnSet
		{
			public Transform spawnHolder;
			public BasicEnemy enemyType;
			/// <summary>
			/// Defaults to true, so an enemy counts toward completion unless it is switched off.
			/// </summary>
			public bool requiredForCompletion = true;
		}

		public class SpawnedEnemy
		{
			public CombatEncounter.EnemySpawnSet spawnSet;
			public bool requiredForCompletion;
			public BasicEnemy enemy;
		}
	}
}
