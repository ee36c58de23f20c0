/*
 * Runs a scripted enemy encounter as a state machine that only ticks once InitSceneObject hooks
 * UpdateBattle into Core.OnUpdate. ActivateBattle hides children on layer 19 and enters INTRO,
 * which plays an optional intro sequence; ExitSequence for that sequence moves to MAIN, which
 * spawns each spawn set's enemies under this transform and switches on the add-spawner groups.
 * While in MAIN, each update counts required enemies still fighting and moves to SUCCESS when none
 * remain or FAIL when the player is on its die ability. Either result moves to its outro one
 * update later. Outros reset world battle values, can destroy all enemies, switch the add groups
 * off and end in INACTIVE, with Complete raising OnCompleted on success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using Reptile;

namespace Reptile
{
	public class Battle : MonoBehaviour, IInitializableSceneObject
	{
		/// <summary>
		/// StartBattle treats every direct child of spawnHolder as one spawn point and instantiates
		/// enemyType at that child's position and rotation.
		/// </summary>
		[Serializable]
		public class EnemySpawnSet
		{
			public Transform spawnHolder;
			public BasicEnemy enemyType;
			public bool requiredForCompletion = true;
		}

		/// <summary>
		/// Tracking record for one enemy; spawnSet stays null for enemies registered through
		/// AddEnemy.
		/// </summary>
		public class SpawnedEnemy
		{

			public EnemySpawnSet spawnSet;
			public bool requiredForCompletion;
			public BasicEnemy enemy;
		}


		/// <summary>
		/// SetState has entry actions only for INTRO, MAIN, OUTRO_SUCCESS and OUTRO_FAIL; FAIL and
		/// SUCCESS are one-update holds resolved in UpdateBattle.
		/// </summary>
		public enum BattleState
		{
			INACTIVE,
			INTRO,
			MAIN,
			FAIL,
			SUCCESS,
			OUTRO_FAIL,
			OUTRO_SUCCESS
		}

		public enum SpawnCondition
		{
			AT_START,
			ON_SPAWNSET_DEFEATED
		}

		/// <summary>
		/// Passed with maxThreat to WorldHandler.SetBattleValues when INTRO begins, and undone by
		/// ResetbattleValues in either outro.
		/// </summary>
		[SerializeField]
		private int maxAttackers = 2;

		[SerializeField]
		private int maxThreat = 8;

		public int MaxAttackers
		{
			get
			{
				return maxAttackers;
			}
		}

		public int MaxThreat
		{
			get
			{
				return maxThreat;
			}
		}

		/// <summary>
		/// Also decides whether TriggerDetectPlayer clears enemies left from an earlier run before
		/// restarting.
		/// </summary>
		public bool ClearEnemiesOnComplete = true;

		[SerializeField]
		private EnemySpawnSet[] enemySpawnSets;

		[SerializeField]
		private Transform[] addSpawnerGroups;

		/// <summary>
		/// Entries whose enemy has already been destroyed stay here until DestroyAllEnemies clears
		/// the list; every loop over it checks enemy for null first.
		/// </summary>
		private List<SpawnedEnemy> spawnedEnemies = new List<SpawnedEnemy>();

		[SerializeField]
		private PlayableDirector introSequence;

		[SerializeField]
		private PlayableDirector outroSuccesSequence;

		public Transform startSpawner;

		public Transform completeSpawner;

		public UnityEvent OnCompleted;

		public UnityEvent OnFailed;

		[Header("the moment the intro starts")]
		public UnityEvent OnIntro;

		[Header("when the intro is over, the moment main event is started")]
		public UnityEvent OnStart;

		[Header("the moment the outro starts, both win and lose")]
		public UnityEvent OnOutro;

		/// <summary>
		/// Starts as INACTIVE, the enum's first value, so UpdateBattle changes nothing until
		/// ActivateBattle runs.
		/// </summary>
		private BattleState currentState;

		private float stateTimer;

		public void Awake()
		{
			SceneObjectsRegister.OnRegisterToSceneObjectsRegister += OnRegisterToSceneObjectsRegister;
		}

		public virtual void OnDestroy()
		{
			SceneObjectsRegister.OnRegisterToSceneObjectsRegister -= OnRegisterToSceneObjectsRegister;
			Core.OnUpdate -= UpdateBattle;
		}


		public virtual void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
		{
			sceneObjectsRegister.RegisterSceneObject(this);
		}

		public void InitSceneObject()
		{
			// Until this runs, UpdateBattle is never called, so the success and fail checks never
			// happen.
			Core.OnUpdate += UpdateBattle;
		}

		public void ActivateBattle()
		{
			foreach (Transform item in base.transform)
			{
				// ResetEncounter switches these same layer-19 children back on.
				if (item.gameObject.layer == 19)
				{
					item.gameObject.SetActive(false);
				}
			}
			SetState(BattleState.INTRO);
		}

		private void SetState(BattleState state)
		{
			currentState = state;
			stateTimer = 0f;
			// SetState can call itself: INTRO with no intro sequence goes straight to MAIN inside
			// the same call.
			switch (currentState)
			{
				case BattleState.INTRO:
					WorldHandler.instance.SetBattleValues(maxAttackers, maxThreat);
					if (introSequence != null)
					{
						// The phone flag is true when there is no current encounter or the
						// encounter allows the phone; the battle itself is passed along as an
						// argument.
						SequenceHandler.instance.StartEnteringSequence(introSequence, null, true, true, false, true, WorldHandler.instance.currentEncounter == null || WorldHandler.instance.currentEncounter.allowPhone, null, true, true, this, false);
					}
					else
					{
						SetState(BattleState.MAIN);
					}
					break;
				case BattleState.MAIN:
					OnStart.Invoke();
					StartBattle();
					ActivateSpawnGroups();
					break;
				case BattleState.OUTRO_SUCCESS:
					WorldHandler.instance.ResetbattleValues();
					if (ClearEnemiesOnComplete)
					{
						DestroyAllEnemies();
					}
					DeactivateSpawnGroups();
					if (outroSuccesSequence != null)
					{
						SequenceHandler.instance.StartEnteringSequence(outroSuccesSequence, null, true, true, false, true, WorldHandler.instance.currentEncounter == null || WorldHandler.instance.currentEncounter.allowPhone, null, true, true, this, false);
					}
					else
					{
						// Without an outro sequence, Complete runs before the state becomes
						// INACTIVE; ExitSequence does the same two steps in reverse order.
						Complete();
						SetState(BattleState.INACTIVE);
					}
					break;
				case BattleState.OUTRO_FAIL:
					WorldHandler.instance.ResetbattleValues();
					if (ClearEnemiesOnComplete)
					{
						DestroyAllEnemies();
					}
					DeactivateSpawnGroups();
					SetState(BattleState.INACTIVE);
					break;
			}
		}

		public void UpdateBattle()
		{
			stateTimer += Core.dt;
			switch (currentState)
			{
				case BattleState.MAIN:
					{
						// Counts enemies that exist, are alive, are not standing down and are
						// required. Example: two required enemies, one dead, plus a living
						// optional one gives 1, so MAIN continues. An empty list gives 0, so
						// success on the first MAIN update.
						int requiredLeft = 0;
						for (int i = 0; i < spawnedEnemies.Count; i++)
						{
							if (spawnedEnemies[i].enemy != null && !spawnedEnemies[i].enemy.IsDead() && spawnedEnemies[i].enemy.BasicState != BasicEnemy.BasicEnemyState.STAND_DOWN && spawnedEnemies[i].requiredForCompletion)
							{
								requiredLeft++;
							}
						}
						if (requiredLeft == 0)
						{
							SetState(BattleState.SUCCESS);
							break;
						}
						// The success check runs first, so clearing the last required enemy on the
						// same update as dying still counts as success.
						if (WorldHandler.instance.GetCurrentPlayer().ability == WorldHandler.instance.GetCurrentPlayer().dieAbility)
						{
							SetState(BattleState.FAIL);
						}
						break;
					}
				case BattleState.FAIL:
					// The timer was zeroed when FAIL was set, so this waits for the next update
					// with a positive Core.dt.
					if (stateTimer > 0f)
					{
						SetState(BattleState.OUTRO_FAIL);
					}
					break;
				case BattleState.SUCCESS:
					if (stateTimer > 0f)
					{
						SetState(BattleState.OUTRO_SUCCESS);
					}
					break;
			}
		}

		private void ActivateSpawnGroups()
		{
			for (int i = 0; i < addSpawnerGroups.Length; i++)
			{
				if (addSpawnerGroups[i] != null)
				{
					addSpawnerGroups[i].gameObject.SetActive(true);
				}
			}
		}

		private void DeactivateSpawnGroups()
		{
			for (int i = 0; i < addSpawnerGroups.Length; i++)
			{
				if (addSpawnerGroups[i] != null)
				{
					addSpawnerGroups[i].gameObject.SetActive(false);
				}
			}
		}

		private void Complete()
		{
			SpawnOnComplete();
			OnCompleted.Invoke();
		}

		public void DestroyAllEnemies()
		{
			// Each enemy leaves the combat arbiter before standing down and being destroyed;
			// clearing the list makes later counts start from zero.
			for (int i = 0; i < spawnedEnemies.Count; i++)
			{
				if (spawnedEnemies[i].enemy != null)
				{
					WorldHandler.instance.UnsubscribeToCombatArbiter(spawnedEnemies[i].enemy);
					spawnedEnemies[i].enemy.StandDown(true);
					UnityEngine.Object.Destroy(spawnedEnemies[i].enemy.gameObject);
				}
			}
			spawnedEnemies.Clear();
		}

		public void TriggerDetectPlayer(Collider trigger, Player player)
		{
			// Called again mid-battle, this restarts from INTRO whatever the current state is.
			if (ClearEnemiesOnComplete)
			{
				DestroyAllEnemies();
			}
			ActivateBattle();
		}

		public void ResetEncounter()
		{
			foreach (Transform item in base.transform)
			{
				if (item.gameObject.layer == 19)
				{
					item.gameObject.SetActive(true);
				}
			}
		}

		private void StartBattle()
		{
			// The player is moved to startSpawner before any enemy is created.
			SpawnAtStart();
			for (int i = 0; i < enemySpawnSets.Length; i++)
			{
				foreach (Transform spawnPoint in enemySpawnSets[i].spawnHolder)
				{
					SpawnedEnemy spawnedEnemy = new SpawnedEnemy();
					spawnedEnemy.requiredForCompletion = enemySpawnSets[i].requiredForCompletion;
					spawnedEnemy.spawnSet = enemySpawnSets[i];
					spawnedEnemy.enemy = UnityEngine.Object.Instantiate(enemySpawnSets[i].enemyType, spawnPoint.position, spawnPoint.rotation).GetComponent<BasicEnemy>();
					spawnedEnemies.Add(spawnedEnemy);
					// InitFromSpawn runs after the entry is in the list; parenting to this
					// transform means destroying the battle object also destroys these enemies.
					spawnedEnemy.enemy.InitFromSpawn(this, true);
					spawnedEnemy.enemy.tf.parent = this.transform;
				}
			}
		}

		public void EnterSequence(PlayableDirector sequence)
		{
			// Sequences other than the intro and success outro are ignored here and in
			// ExitSequence.
			if (sequence == introSequence)
			{
				OnIntro.Invoke();
			}
			else if (sequence == outroSuccesSequence)
			{
				OnOutro.Invoke();
			}
		}

		public void ExitSequence(PlayableDirector sequence)
		{
			if (sequence == introSequence)
			{
				SetState(BattleState.MAIN);
				SequenceHandler.instance.LetPlayerExitSequence();
			}
			else if (sequence == outroSuccesSequence)
			{
				SetState(BattleState.INACTIVE);
				SequenceHandler.instance.LetPlayerExitSequence();
				Complete();
			}
		}

		public void SpawnAtStart()
		{
			if (startSpawner)
			{
				WorldHandler.instance.PlaceCurrentPlayerAt(startSpawner, true);
			}
		}

		public void SpawnOnComplete()
		{
			if (completeSpawner)
			{
				WorldHandler.instance.PlaceCurrentPlayerAt(completeSpawner, true);
			}
		}

		/// <summary>
		/// Registers an enemy spawned elsewhere so the completion count and type counts include it
		/// when required.
		/// </summary>
		public void AddEnemy(BasicEnemy enemy, bool requiredForCompletion)
		{
			SpawnedEnemy spawnedEnemy = new SpawnedEnemy();
			spawnedEnemy.requiredForCompletion = requiredForCompletion;
			spawnedEnemy.enemy = enemy;
			spawnedEnemies.Add(spawnedEnemy);
		}

		/// <summary>
		/// Collects the distinct first spawnable type of every spawner in the group, counts living
		/// tracked enemies of those types, and spawns only enough to reach maxAdds. Unlike the
		/// completion count, enemies standing down still count as living here.
		/// </summary>
		public void SpawnAddsFromGroup(int group, bool requiredForCompletion, int maxAdds = int.MaxValue)
		{
			List<EnemyType> addTypes = new List<EnemyType>();
			BasicEnemySpawner[] addSpawners = addSpawnerGroups[group].GetComponentsInChildren<BasicEnemySpawner>();
			for (int i = 0; i < addSpawners.Length; i++)
			{
				if (!addTypes.Contains(addSpawners[i].SpawnableEnemyTypes[0]))
				{
					addTypes.Add(addSpawners[i].SpawnableEnemyTypes[0]);
				}
			}
			int livingAdds = 0;
			for (int j = 0; j < spawnedEnemies.Count; j++)
			{
				if (spawnedEnemies[j].enemy != null && !spawnedEnemies[j].enemy.IsDead() && addTypes.Contains(spawnedEnemies[j].enemy.EnemyType))
				{
					livingAdds++;
				}
			}
			// Every add is spawned relative to the player's position at the moment of this call.
			Vector3 position = WorldHandler.instance.GetCurrentPlayer().transform.position;
			// Example: maxAdds 4, 1 living match and 5 spawners, so the first 3 spawners are
			// tried. Failed spawns still use up their slot. If livingAdds is at least maxAdds, nothing
			// spawns.
			for (int k = 0; k < Mathf.Min(maxAdds - livingAdds, addSpawners.Length); k++)
			{
				if (addSpawners[k].SpawnEnemy(addSpawners[k].SpawnableEnemyTypes[0], position, true))
				{
					// The new enemy gets a back reference to this battle before it is tracked.
					addSpawners[k].SpawnedEnemy.battle = this;
					AddEnemy(addSpawners[k].SpawnedEnemy, requiredForCompletion);
				}
			}
		}

		/// <summary>
		/// Destroys each group spawner's current enemy; tracked entries remain in spawnedEnemies
		/// and are skipped by null checks afterwards.
		/// </summary>
		public void ClearAddsFromGroup(int group)
		{
			BasicEnemySpawner[] addSpawners = addSpawnerGroups[group].GetComponentsInChildren<BasicEnemySpawner>();
			for (int i = 0; i < addSpawners.Length; i++)
			{
				if (addSpawners[i].SpawnedEnemy != null)
				{
					addSpawners[i].SpawnedEnemy.StandDown(true);
					UnityEngine.Object.Destroy(addSpawners[i].SpawnedEnemy.gameObject);
				}
			}
		}

		/// <summary>
		/// Counts enemies of the given type that exist, are alive and are not standing down.
		/// </summary>
		public int SpawnedEmeiesOfType(EnemyType targetType)
		{
			int livingCount = 0;
			if (spawnedEnemies.Count > 0)
			{
				for (int i = 0; i < spawnedEnemies.Count; i++)
				{
					if (spawnedEnemies[i].enemy != null && spawnedEnemies[i].enemy.EnemyType == targetType && !spawnedEnemies[i].enemy.IsDead() && spawnedEnemies[i].enemy.BasicState != BasicEnemy.BasicEnemyState.STAND_DOWN)
					{
						livingCount++;
					}
				}
			}
			return livingCount;
		}

		/// <summary>
		/// Reports only the first spawner's first spawnable type for the group.
		/// </summary>
		public EnemyType EnemyTypeOfSpawnGroup(int spawnGroup)
		{
			return addSpawnerGroups[spawnGroup].GetComponentsInChildren<BasicEnemySpawner>()[0].SpawnableEnemyTypes[0];
		}
	}
}
