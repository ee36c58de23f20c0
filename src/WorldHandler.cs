/*
 * Runs one loaded stage as a singleton component. RegisterAllSceneObjects must run before Init,
 * because Init reads the register it builds. Init also reads currentPlayer when no encounter is
 * set, so the human player must be created first. After Init, Core's update, fixed update and late
 * update events drive players, gameplay events, NPCs, pickups and the combat arbiter until
 * StopUpdatingWorld unhooks them. The component also picks spawn and respawn points, saves the
 * respawn position, switches which scene objects are available around encounters, and keeps the
 * audio listener, ambience and street life in step with the active camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	public class WorldHandler : MonoBehaviour
	{
		public Camera CurrentCamera
		{
			get
			{
				return this.currentCamera;
			}
		}

		public Transform CurrentCameraTransform
		{
			get
			{
				return this.currentCameraTransform;
			}
		}

		/// <summary>
		/// Cached value, refreshed once per UpdateWorldHandler and on every SetCurrentCamera call,
		/// so it can trail the camera's live position within a frame.
		/// </summary>
		public Vector3 CurrentCameraPosition
		{
			get
			{
				return this.currentCameraPosition;
			}
		}

		public StoryManager StoryManager
		{
			get
			{
				return this.storyManager;
			}
		}

		/// <summary>
		/// Sets the static instance and grabs the DynamicJunkUpdater on the same GameObject, which
		/// SpawnJunk later forwards to.
		/// </summary>
		public void Awake()
		{
			WorldHandler.instance = this;
			this.dynamicJunkHandler = base.GetComponent<DynamicJunkUpdater>();
		}

		/// <summary>
		/// Clears the static instance and unhooks from Core's events first, so Core stops invoking
		/// methods on this destroyed component; an open character select is destroyed too.
		/// </summary>
		public void OnDestroy()
		{
			WorldHandler.instance = null;
			this.StopUpdatingWorld();
			this.dynamicJunkHandler = null;
			this.graffitiArtInfo = null;
			this.characterConstructor = null;
			this.storyManager = null;
			if (this.characterSelect != null)
			{
				this.DestroyCharacterSelect();
			}
		}

		/// <summary>
		/// Removing a delegate that was never added does nothing, so this is harmless to call
		/// before Init or twice. Afterwards the register is null until RegisterAllSceneObjects
		/// builds a new one.
		/// </summary>
		public void StopUpdatingWorld()
		{
			Core.OnUpdate -= this.UpdateWorldHandler;
			Core.OnFixedUpdate -= this.FixedUpdateWorldHandler;
			Core.OnLateUpdate -= this.ArbiterCombat;
			if (this.sceneObjectsRegister != null)
			{
				this.sceneObjectsRegister.Dispose();
			}
			this.sceneObjectsRegister = null;
		}

		public SceneObjectsRegister SceneObjectsRegister
		{
			get
			{
				return this.sceneObjectsRegister;
			}
		}

		/// <summary>
		/// Builds a fresh register on every call and replaces the stored reference; Init and nearly
		/// every other method read this register.
		/// </summary>
		public void RegisterAllSceneObjects()
		{
			this.sceneObjectsRegister = new SceneObjectsRegister();
			this.sceneObjectsRegister.RegisterAllSceneObjects();
		}

		/// <summary>
		/// Order matters: scene objects are initialised before their graffiti REP total is read,
		/// and the update hooks are added before the first respawn save. The overworld attack
		/// limits set here only last until the first ArbiterCombat tick, which always overwrites
		/// maxAttackers and maxThreat.
		/// </summary>
		public void Init(CharacterConstructor characterConstructor, GraffitiArtInfo graffitiArtInfo, StoryManager storyManager, SaveManager saveManager)
		{
			this.characterConstructor = characterConstructor;
			this.graffitiArtInfo = graffitiArtInfo;
			this.storyManager = storyManager;
			this.saveManager = saveManager;
			this.sequenceHandler = base.GetComponent<SequenceHandler>();
			this.sequenceHandler.Init();
			this.sceneObjectsRegister.InitAllSceneObjects();
			this.totalREPInCurrentStage = this.sceneObjectsRegister.GetTotalGraffitiREP();
			Core.OnUpdate += this.UpdateWorldHandler;
			Core.OnFixedUpdate += this.FixedUpdateWorldHandler;
			Core.OnLateUpdate += this.ArbiterCombat;
			this.maxAttackers = this.overworldMaxAttackers;
			this.maxThreat = this.overworldMaxThreat;
			this.SavePosToNearestReachedRespawner();
		}

		/// <summary>
		/// Hides the NPC that plays the same character as the current player and shows every other
		/// NPC.
		/// </summary>
		public void SetNPCAvailabilityBasedOnPlayer()
		{
			using (List<NPC>.Enumerator enumerator = this.sceneObjectsRegister.NPCs.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					NPC npc = enumerator.Current;
					npc.SetAvailable(npc.character != this.currentPlayer.character);
				}
			}
		}

		/// <summary>
		/// Walks every value of the Characters enum; characters with no progress entry in the
		/// current save slot are skipped and keep their NPC outfit.
		/// </summary>
		public void SetNPCVisuals()
		{
			Characters[] allCharacters = (Characters[])Enum.GetValues(typeof(Characters));
			for (int i = 0; i < allCharacters.Length; i++)
			{
				Characters characters = allCharacters[i];
				CharacterProgress characterProgress = this.saveManager.CurrentSaveSlot.GetCharacterProgress(characters);
				if (characterProgress != null)
				{
					this.SetNPCOutfit(characters, characterProgress.outfit);
				}
			}
		}

		public List<AProgressable> GetAllProgressablesInScene()
		{
			return this.sceneObjectsRegister.progressables;
		}

		/// <summary>
		/// A fresh load (previous stage NONE or MAX) or a reload of the same stage uses the default
		/// spawner. That spawner is moved to the saved respawn pose when the slot has one for
		/// newStage. Because the spawner's own transform is moved, later reads of its position see
		/// the saved pose. Coming from another stage, e.g. A into B, uses the spawner of B's
		/// transition that leads back to A.
		/// </summary>
		public PlayerSpawner GetPlayerSpawnPoint(Stage newStage, Stage previousStage, SaveManager saveManager)
		{
			PlayerSpawner playerSpawner = null;
			if (previousStage == Stage.NONE || previousStage == Stage.MAX || previousStage == newStage)
			{
				playerSpawner = this.GetDefaultPlayerSpawnPoint();
				if (playerSpawner != null && saveManager.CurrentSaveSlot.HasRespawnSaved(newStage))
				{
					StageProgress currentStageProgress = saveManager.CurrentSaveSlot.GetCurrentStageProgress();
					playerSpawner.transform.SetPositionAndRotation(currentStageProgress.respawnPos, Quaternion.Euler(currentStageProgress.respawnRot));
				}
			}
			else
			{
				playerSpawner = this.GetPlayerSpawnpointFromStageTransition(previousStage);
			}
			return playerSpawner;
		}

		/// <summary>
		/// Prefers the spawner flagged as default, then the first registered spawner, and returns
		/// null only when the stage has no spawners.
		/// </summary>
		private PlayerSpawner GetDefaultPlayerSpawnPoint()
		{
			PlayerSpawner playerSpawner = this.sceneObjectsRegister.playerSpawners.Find((PlayerSpawner candidate) => candidate.isDefaultSpawnPoint);
			PlayerSpawner result;
			if (playerSpawner == null)
			{
				if (this.sceneObjectsRegister.playerSpawners.Count > 0)
				{
					result = this.sceneObjectsRegister.playerSpawners[0];
				}
				else
				{
					result = null;
				}
			}
			else
			{
				result = playerSpawner;
			}
			return result;
		}

		/// <summary>
		/// During an encounter the encounter's own respawner wins; otherwise the reached respawner
		/// nearest the player is used. Runs from Init and every ten seconds from
		/// UpdateWorldHandler, and writes the save slot each time.
		/// </summary>
		public void SavePosToNearestReachedRespawner()
		{
			Transform respawner;
			if (instance.currentEncounter != null)
			{
				respawner = instance.currentEncounter.GetRespawner();
			}
			else
			{
				respawner = this.GetRespawnPoint(this.currentPlayer.tf.position).transform;
			}
			if (respawner != null)
			{
				StageProgress currentStageProgress = this.saveManager.CurrentSaveSlot.GetCurrentStageProgress();
				currentStageProgress.respawnPos = respawner.position;
				currentStageProgress.respawnRot = respawner.rotation.eulerAngles;
				this.saveManager.SaveCurrentSaveSlot();
			}
		}

		/// <summary>
		/// Two passes over respawners. The first considers only reached respawners whose bounds
		/// contain the position. If none match, the second considers all reached respawners.
		/// Squared distance orders the same way as distance. Example: B is reached and 30 units
		/// away with the position inside its bounds, while C is reached and 5 units away but its
		/// bounds miss; B wins, because the bounds pass never falls through once it finds a match.
		/// </summary>
		public PlayerSpawner GetRespawnPoint(Vector3 closestToPos)
		{
			PlayerSpawner result = null;
			float closestSqrDistance = float.MaxValue;
			List<PlayerSpawner> respawners = this.sceneObjectsRegister.playerSpawners.FindAll((PlayerSpawner candidate) => candidate.isRespawner);
			foreach (PlayerSpawner playerSpawner in respawners.FindAll((PlayerSpawner candidate) => candidate.PositionInsideBounds(closestToPos)))
			{
				if (playerSpawner.isReached)
				{
					float sqrMagnitude = (closestToPos - playerSpawner.transform.position).sqrMagnitude;
					if (sqrMagnitude < closestSqrDistance)
					{
						closestSqrDistance = sqrMagnitude;
						result = playerSpawner;
					}
				}
			}
			// closestSqrDistance is still float.MaxValue here, because the first pass only lowers
			// it when it also sets result.
			if (result == null)
			{
				foreach (PlayerSpawner reachedSpawner in respawners)
				{
					if (reachedSpawner.isReached)
					{
						float reachedSqrMagnitude = (closestToPos - reachedSpawner.transform.position).sqrMagnitude;
						if (reachedSqrMagnitude < closestSqrDistance)
						{
							closestSqrDistance = reachedSqrMagnitude;
							result = reachedSpawner;
						}
					}
				}
			}
			// The default spawn point may be neither a respawner nor reached; it is only the last
			// resort.
			if (result == null)
			{
				return this.GetDefaultPlayerSpawnPoint();
			}
			return result;
		}

		/// <summary>
		/// Takes the first transition in register order whose target is the previous stage, or that
		/// also accepts arrivals from it.
		/// </summary>
		private PlayerSpawner GetPlayerSpawnpointFromStageTransition(Stage previousStage)
		{
			StageTransition stageTransition = null;
			foreach (StageTransition transition in this.sceneObjectsRegister.stageTransitions)
			{
				if (transition.GetStageToLoad() == previousStage || transition.CanAlsoComeInFromStage(previousStage))
				{
					stageTransition = transition;
					break;
				}
			}
			// A matching transition without a spawner is logged by name and then falls back to the
			// default spawn point like no match at all.
			if (stageTransition == null || stageTransition.PlayerSpawner == null)
			{
				if (stageTransition != null && stageTransition.PlayerSpawner == null)
				{
					print("could not find spawner of transition " + stageTransition.gameObject.name);
				}
				return this.GetDefaultPlayerSpawnPoint();
			}
			return stageTransition.PlayerSpawner;
		}

		/// <summary>
		/// Only creates, places and gives a camera to the human player. Registration and character
		/// setup happen separately, e.g. through InitPlayerObject.
		/// </summary>
		public Player CreateHumanPlayerAt(Transform spawner)
		{
			this.currentPlayer = this.CreatePlayerObjectAt(spawner);
			this.currentPlayer.cam = UnityEngine.Object.Instantiate<GameObject>(this.cameraPrefab).GetComponent<GameplayCamera>();
			this.SetCurrentCamera(this.currentPlayer.cam.cam);
			return this.currentPlayer;
		}

		/// <summary>
		/// The player is registered before InitPlayer runs, so the name suffix (players.Count - 1)
		/// is its own index. Example: the third registered player gets suffix 2.
		/// </summary>
		public Player SetupAIPlayerAt(Transform spawner, Characters character, PlayerType playerType, int outfit = 0, MoveStyle moveStyleEquipped = MoveStyle.SKATEBOARD, Crew crew = Crew.PLAYERS)
		{
			Player player = this.CreatePlayerObjectAt(spawner);
			this.RegisterPlayer(player);
			this.InitPlayer(player, character, outfit, playerType, moveStyleEquipped, crew);
			player.SwitchToEquippedMovestyle(moveStyleEquipped != MoveStyle.NONE, false, true, false);
			player.AI.SetHasMoveStyle(moveStyleEquipped != MoveStyle.NONE);
			return player;
		}

		/// <summary>
		/// When started from dialogue, the racer spawns at the NPC's first animator transform and
		/// copies the NPC's outfit. Otherwise it spawns at spawnFrom and, if npcAtEnd is set, is
		/// wired to open that NPC and wears its outfit.
		/// </summary>
		public Player CreateTempRacer(NPC linkedNPC, NPC.TempRacer tempRacerSetup, NPC.Dialogue hookedUpToNPCDialogue = null)
		{
			bool fromDialogue = hookedUpToNPCDialogue != null;
			Transform startPoint = tempRacerSetup.spawnFrom;
			if (fromDialogue)
			{
				startPoint = hookedUpToNPCDialogue.npc.animators[0].transform;
			}
			Player player = this.SetupAIPlayerAt(startPoint, tempRacerSetup.character, PlayerType.TEMP_RACER_AI, tempRacerSetup.outfit, tempRacerSetup.moveStyle, tempRacerSetup.crew);
			player.AI.linkedNPC = linkedNPC;
			if (fromDialogue)
			{
				if (linkedNPC.CanDoConversationStarter(NPC.ConversationStarter.REQUIRED_PHOTOS_OF_TEMPRACER))
				{
					linkedNPC.photoObjective = player.gameObject.AddComponent<MissionPhotoObjective>();
					linkedNPC.photoObjective.InitPhotoObjective(player.interactionCollider, null);
				}
				player.AI.SetHookedUpToNPCDialogue(hookedUpToNPCDialogue);
				OutfitSwappableCharacter linkedOutfit = linkedNPC.GetComponentInChildren<OutfitSwappableCharacter>(true);
				if (linkedOutfit != null)
				{
					player.SetOutfit(linkedOutfit.Outfit);
				}
			}
			else if (tempRacerSetup.npcAtEnd != null)
			{
				tempRacerSetup.npcAtEnd.ConnectTempRacerToOpenThisNPC(player.AI);
				OutfitSwappableCharacter endOutfit = tempRacerSetup.npcAtEnd.GetComponentInChildren<OutfitSwappableCharacter>(true);
				if (endOutfit != null)
				{
					player.SetOutfit(endOutfit.Outfit);
				}
			}
			// Path choice order: a positive pathIDNo that matches a registered path, then the
			// closest target on any path when no path is assigned, then the assigned path.
			PlayerAIPath pathFromPathID = this.GetPathFromPathID(tempRacerSetup.pathIDNo);
			if (pathFromPathID != null)
			{
				player.AI.StartOnPath(pathFromPathID, false);
			}
			else if (tempRacerSetup.path == null)
			{
				player.AI.StartClosestTargetOnAnyPath();
			}
			else
			{
				player.AI.StartOnPath(tempRacerSetup.path, false);
			}
			// Deactivates whichever transform served as the start point; in the dialogue case that
			// is the NPC's first animator object.
			startPoint.gameObject.SetActive(false);
			return player;
		}

		/// <summary>
		/// Placement here zeroes velocity instead of fully stopping abilities. SetAsFirstSibling
		/// moves the new object to the top of its hierarchy level.
		/// </summary>
		private Player CreatePlayerObjectAt(Transform spawner)
		{
			Player newPlayer = UnityEngine.Object.Instantiate<GameObject>(this.playerPrefab, spawner.position, spawner.rotation).GetComponent<Player>();
			this.PlacePlayerAt(newPlayer, spawner, false);
			newPlayer.tf.SetAsFirstSibling();
			return newPlayer;
		}

		public void InitPlayerObject(Player player, Characters character, int outfit = 0, MoveStyle moveStyleEquipped = MoveStyle.SKATEBOARD, Crew crew = Crew.PLAYERS)
		{
			this.InitPlayer(player, character, outfit, PlayerType.HUMAN, moveStyleEquipped, crew);
		}

		private void InitPlayer(Player player, Characters character, int outfit = 0, PlayerType playerType = PlayerType.HUMAN, MoveStyle moveStyleEquipped = MoveStyle.SKATEBOARD, Crew crew = Crew.PLAYERS)
		{
			player.Init(this.characterConstructor, character, outfit, playerType, moveStyleEquipped, crew);
			player.name = "Player_" + playerType.ToString() + (this.sceneObjectsRegister.players.Count - 1).ToString();
		}

		/// <summary>
		/// Only drops the player from the register's list; the GameObject stays, unlike in
		/// RemoveTempRacers.
		/// </summary>
		public void RemovePlayer(Player player)
		{
			this.sceneObjectsRegister.players.Remove(player);
		}

		public void RegisterPlayer(Player player)
		{
			this.sceneObjectsRegister.RegisterPlayer(player);
		}

		public void PlaceCurrentPlayerAt(Transform spawner, bool stopAbility = true)
		{
			this.PlaceCurrentPlayerAt(spawner.position, spawner.rotation, stopAbility);
		}

		public void PlaceCurrentPlayerAt(Vector3 pos, Quaternion rot, bool stopAbility = true)
		{
			this.PlacePlayerAt(this.currentPlayer, pos, rot, stopAbility);
		}

		public void PlacePlayerAt(Player player, Transform spawner, bool stopAbility = true)
		{
			this.PlacePlayerAt(player, spawner.position, spawner.rotation, stopAbility);
		}

		/// <summary>
		/// Snaps to ground within one unit above or below pos. The ray starts one unit up and is
		/// two units long, and the layer mask limits which colliders count. Example: pos.y 10 with
		/// ground at 9.4 gives a hit distance of 1.6, so y drops by 0.6 to 9.4. Ground at 10.5
		/// gives a distance of 0.5, so y rises by 0.5.
		/// </summary>
		public void PlacePlayerAt(Player player, Vector3 pos, Quaternion rot, bool stopAbility = true)
		{
			if (stopAbility)
			{
				player.CompletelyStop();
			}
			else
			{
				player.SetVelocity(Vector3.zero);
			}
			Vector3 groundedPos = pos;
			float probeHeight = 1f;
			int mask = 1041;
			RaycastHit raycastHit;
			if (Physics.Raycast(groundedPos + Vector3.up * probeHeight, Vector3.down, out raycastHit, 2f * probeHeight, mask))
			{
				groundedPos.y -= raycastHit.distance - probeHeight;
				// A grounded placement skips the landing step and starts idle; no hit starts the
				// fall animation instead.
				player.skipLanding = true;
				if (player.anim)
				{
					player.anim.Play("idle", -1, 0f);
					player.PlayAnim(this.idleHash, false, false, -1f);
				}
			}
			else if (player.anim)
			{
				player.anim.Play("fall", -1, 0f);
				player.PlayAnim(this.fallHash, false, false, -1f);
			}
			player.SetPosAndRotHard(groundedPos, rot);
			// Resets timeSinceSpawn and re-centres the player's camera, if it has one, on the new
			// pose.
			player.timeSinceSpawn = 0f;
			if (player.cam)
			{
				player.cam.ResetCameraPositionRotation();
			}
		}

		public Player GetCurrentPlayer()
		{
			return this.currentPlayer;
		}

		/// <summary>
		/// The block lifts on the first check after Time.time passes start plus duration.
		/// </summary>
		private void UpdateCombatBlockers()
		{
			if (this.combatBlocked && this.currentCombatBlockerStartTime + this.currentCombatBlockerDuration < Time.time)
			{
				this.combatBlocked = false;
			}
		}

		/// <summary>
		/// Runs every late update. Limits come from battle values when both are set, otherwise from
		/// the wanted level. At most one new attacker and one new circler are granted per tick,
		/// each by a weighted random draw.
		/// </summary>
		public void ArbiterCombat()
		{
			this.UpdateCombatBlockers();
			if (this.battleMaxAttackers == -1 || this.battleMaxThreat == -1)
			{
				this.maxAttackers = WantedManager.instance.GetMaxAttacksForWantedLevel();
				this.maxThreat = WantedManager.instance.GetMaxThreatForWantedLevel();
			}
			else
			{
				this.maxAttackers = this.battleMaxAttackers;
				this.maxThreat = this.battleMaxThreat;
			}
			int attackersThreat = 0;
			int count = this.attackingEnemies.Count;
			for (int i = 0; i < count; i++)
			{
				attackersThreat += this.attackingEnemies[i].threat;
			}
			// Granting needs room on both limits: fewer attackers than maxAttackers, summed threat
			// below maxThreat, and no active combat blocker.
			if (count < this.maxAttackers && attackersThreat < this.maxThreat && !this.combatBlocked)
			{
				int waitingCount = this.waitingtoAttackEnemies.Count;
				if (waitingCount > 0)
				{
					this.weightedList.Clear();
					for (int j = 0; j < waitingCount; j++)
					{
						BasicEnemy basicEnemy = this.waitingtoAttackEnemies[j];
						if (basicEnemy != null)
						{
							// Weight is base × (1 + turnsWithoutAttack), plus base if fully on
							// screen, or minus 1 if behind the camera plane; it is divided by 10
							// in integer steps when the enemy's threat exceeds the remaining
							// budget. Example: base 2, 3 turns, on screen gives 2+6+2 = 10, or 1
							// if over budget. Base 2, 0 turns, behind the camera and over budget
							// gives 1/10 = 0, which leaves it out of the draw.
							int combatArbiterBasePriority = basicEnemy.combatArbiterBasePriority;
							int attackWeight = combatArbiterBasePriority;
							attackWeight += basicEnemy.turnsWithoutAttack * combatArbiterBasePriority;
							// Every waiting enemy ages each tick it is considered; only the winner
							// is reset to zero below.
							basicEnemy.turnsWithoutAttack++;
							Vector3 position = basicEnemy.transform.position;
							if (this.IsReallyInScreen(position))
							{
								attackWeight += combatArbiterBasePriority;
							}
							else if (!this.IsKindaInScreen(position))
							{
								attackWeight--;
							}
							if (basicEnemy.threat > this.maxThreat - attackersThreat)
							{
								attackWeight /= 10;
							}
							// The enemy is added weight times, so the uniform index below picks it
							// with probability proportional to its weight.
							if (attackWeight > 0)
							{
								for (int k = 0; k < attackWeight; k++)
								{
									this.weightedList.Add(basicEnemy);
								}
							}
						}
					}
					if (this.weightedList.Count > 0)
					{
						int index = UnityEngine.Random.Range(0, this.weightedList.Count);
						BasicEnemy chosenAttacker = this.weightedList[index];
						if (chosenAttacker != null && !this.attackingEnemies.Contains(chosenAttacker))
						{
							chosenAttacker.GrantAttackPermission();
							this.waitingtoAttackEnemies.Remove(chosenAttacker);
							this.attackingEnemies.Add(chosenAttacker);
							chosenAttacker.turnsWithoutAttack = 0;
						}
					}
				}
			}
			else
			{
				// Destroyed attackers compare equal to null under Unity's equality, and pruning
				// them frees their slots. This cleanup only runs on ticks when granting is not
				// possible.
				for (int l = this.attackingEnemies.Count - 1; l > -1; l--)
				{
					if (this.attackingEnemies[l] == null)
					{
						this.attackingEnemies.RemoveAt(l);
					}
				}
			}
			// Up to four circlers at once. It uses the same weighting as attacks, but the
			// over-budget penalty only halves the weight, and attackersThreat is the attackers'
			// total from above. An enemy waiting in both queues ages twice per tick, because both
			// loops increment the same counter.
			if (this.circlingEnemies.Count < 4)
			{
				if (this.waitingtoCircleEnemies.Count > 0)
				{
					this.weightedList.Clear();
					foreach (BasicEnemy circler in this.waitingtoCircleEnemies)
					{
						if (circler != null)
						{
							int circlerPriority = circler.combatArbiterBasePriority;
							int circleWeight = circlerPriority;
							circleWeight += circler.turnsWithoutAttack * circlerPriority;
							circler.turnsWithoutAttack++;
							if (this.IsReallyInScreen(circler.transform.position))
							{
								circleWeight += circlerPriority;
							}
							else if (!this.IsKindaInScreen(circler.transform.position))
							{
								circleWeight--;
							}
							if (circler.threat > this.maxThreat - attackersThreat)
							{
								circleWeight /= 2;
							}
							if (circleWeight > 0)
							{
								for (int m = 0; m < circleWeight; m++)
								{
									this.weightedList.Add(circler);
								}
							}
						}
					}
					if (this.weightedList.Count > 0)
					{
						int circlerIndex = UnityEngine.Random.Range(0, this.weightedList.Count);
						BasicEnemy chosenCircler = this.weightedList[circlerIndex];
						if (chosenCircler != null && !this.circlingEnemies.Contains(chosenCircler))
						{
							chosenCircler.GrantCirclingPermission();
							this.waitingtoCircleEnemies.Remove(chosenCircler);
							this.circlingEnemies.Add(chosenCircler);
							chosenCircler.turnsWithoutAttack = 0;
						}
					}
				}
				// The early return means null circlers are only pruned on ticks when four or more
				// are circling.
				return;
			}
			for (int n = this.circlingEnemies.Count - 1; n > -1; n--)
			{
				if (this.circlingEnemies[n] == null)
				{
					this.circlingEnemies.RemoveAt(n);
				}
			}
		}

		public void UpdateWorldHandler()
		{
			// savePosTimer starts at 4, so the first timed save comes about four seconds after
			// Init's own save, then every ten seconds.
			this.savePosTimer -= Core.dt;
			if (this.savePosTimer <= 0f)
			{
				this.savePosTimer = 10f;
				this.SavePosToNearestReachedRespawner();
			}
			this.sequenceHandler.UpdateSequenceHandler();
			this.UpdateCurrentCameraPosition();
			// Finds the lowest REP requirement among active gates: gameplay events (encounters
			// only while not completed) and NPCs. requiredREP keeps its previous value when
			// nothing is gating, and the search is skipped while the player is in a sequence.
			if (!this.currentPlayer.IsBusyWithSequence())
			{
				int lowestRequirement = int.MaxValue;
				List<GameplayEvent> gameplayEvents = this.sceneObjectsRegister.gameplayEvents;
				int count = gameplayEvents.Count;
				for (int i = 0; i < count; i++)
				{
					GameplayEvent gameplayEvent = gameplayEvents[i];
					if (gameplayEvent.HasActiveREPRequirement())
					{
						Encounter encounter = gameplayEvent as Encounter;
						if (encounter != null)
						{
							if (!encounter.CompletedEncounter())
							{
								lowestRequirement = Mathf.Min(lowestRequirement, gameplayEvent.requirement);
							}
						}
						else
						{
							lowestRequirement = Mathf.Min(lowestRequirement, gameplayEvent.requirement);
						}
					}
				}
				List<NPC> nPCs = this.sceneObjectsRegister.NPCs;
				int npcCount = nPCs.Count;
				for (int j = 0; j < npcCount; j++)
				{
					NPC npc = nPCs[j];
					if (npc.HasActiveREPRequirement())
					{
						lowestRequirement = Mathf.Min(lowestRequirement, npc.requirement);
					}
				}
				// int.MaxValue is the starting value, so reaching this means some requirement was
				// found.
				if (lowestRequirement < 2147483647)
				{
					this.SetRequiredREP(lowestRequirement);
				}
			}
			List<Player> players = this.sceneObjectsRegister.players;
			// Players, events and NPCs are walked backwards, so an element that removes itself
			// from its list during its update does not shift the ones still to visit.
			for (int k = players.Count - 1; k >= 0; k--)
			{
				Player player = players[k];
				if (player.enabled)
				{
					player.UpdatePlayer();
				}
			}
			List<GameplayEvent> eventsToUpdate = this.sceneObjectsRegister.gameplayEvents;
			for (int l = eventsToUpdate.Count - 1; l >= 0; l--)
			{
				eventsToUpdate[l].UpdateGameplayEvent();
			}
			List<NPC> npcsToUpdate = this.sceneObjectsRegister.NPCs;
			for (int m = npcsToUpdate.Count - 1; m >= 0; m--)
			{
				npcsToUpdate[m].UpdateGameplayEvent();
			}
			List<Pickup> pickups = this.sceneObjectsRegister.pickups;
			int pickupCount = pickups.Count;
			for (int n = 0; n < pickupCount; n++)
			{
				pickups[n].UpdatePickup();
			}
		}

		public void FixedUpdateWorldHandler()
		{
			// Same reverse, enabled-only walk as the frame update, for physics steps.
			for (int i = this.sceneObjectsRegister.players.Count - 1; i >= 0; i--)
			{
				if (this.sceneObjectsRegister.players[i].enabled)
				{
					this.sceneObjectsRegister.players[i].FixedUpdatePlayer();
				}
			}
		}

		private void UpdateCurrentCameraPosition()
		{
			this.currentCameraPosition = this.currentCameraTransform.position;
		}

		public void SetRequiredREP(int REP)
		{
			this.requiredREP = REP;
		}

		public void ResetRequiredREP()
		{
			this.requiredREP = 0;
		}

		/// <summary>
		/// Counts only spots claimed by a playable crew.
		/// </summary>
		public int AmountGrafSpotsDone()
		{
			int claimedCount = 0;
			foreach (GraffitiSpot graffitiSpot in this.sceneObjectsRegister.grafSpots)
			{
				if (graffitiSpot.ClaimedByPlayableCrew())
				{
					claimedCount++;
				}
			}
			return claimedCount;
		}

		/// <summary>
		/// Returns a new list each call; with onlyUnclaimed false it holds every registered spot.
		/// </summary>
		public List<GraffitiSpot> GetGrafSpots(bool onlyUnclaimed)
		{
			List<GraffitiSpot> spots = new List<GraffitiSpot>();
			foreach (GraffitiSpot graffitiSpot in this.sceneObjectsRegister.grafSpots)
			{
				if ((onlyUnclaimed && !graffitiSpot.ClaimedByPlayableCrew()) || !onlyUnclaimed)
				{
					spots.Add(graffitiSpot);
				}
			}
			return spots;
		}

		public void AllowRedoGrafspots()
		{
			List<GraffitiSpot> grafSpots = this.sceneObjectsRegister.grafSpots;
			int count = grafSpots.Count;
			for (int i = 0; i < count; i++)
			{
				grafSpots[i].allowRedo = true;
			}
		}

		/// <summary>
		/// Closes character select, removes every temporary racer (null selects all) and closes
		/// toilets at once; the rest of the lockdown waits a frame in the coroutine.
		/// </summary>
		public void StartEncounter(Encounter startEncounter)
		{
			this.currentEncounter = startEncounter;
			this.DestroyCharacterSelect();
			this.RemoveTempRacers(null);
			PublicToilet.CloseAllToilets();
			base.StartCoroutine(this.MakeUnavailableDuringEncounter(startEncounter));
		}

		/// <summary>
		/// The one-frame wait runs the lockdown after the current frame's updates. An object listed
		/// in makeUnavailableDuringEncounter can carry both a GameplayEvent and a ProgressObject,
		/// and both are disabled.
		/// </summary>
		private IEnumerator MakeUnavailableDuringEncounter(Encounter startEncounter)
		{
			yield return null;
			for (int i = 0; i < startEncounter.makeUnavailableDuringEncounter.Length; i++)
			{
				GameplayEvent blockedEvent = startEncounter.makeUnavailableDuringEncounter[i].GetComponent<GameplayEvent>();
				if (blockedEvent != null)
				{
					blockedEvent.SetAvailable(false);
				}
				ProgressObject blockedProgress = startEncounter.makeUnavailableDuringEncounter[i].GetComponent<ProgressObject>();
				if (blockedProgress != null)
				{
					blockedProgress.SetAvailable(false);
				}
			}
			List<GameplayEvent> sceneEvents = this.sceneObjectsRegister.gameplayEvents;
			for (int j = 0; j < sceneEvents.Count; j++)
			{
				Encounter encounter = sceneEvents[j] as Encounter;
				if (encounter != null && encounter != startEncounter)
				{
					encounter.SetAvailable(false);
				}
			}
			List<NPC> sceneNPCs = this.sceneObjectsRegister.NPCs;
			for (int k = 0; k < sceneNPCs.Count; k++)
			{
				NPC npc = sceneNPCs[k];
				// An NPC stays available only when its unavailableForEveryEncounterExceptThis
				// points at this encounter.
				if (npc.unavailableForEveryEncounterExceptThis == null || npc.unavailableForEveryEncounterExceptThis != startEncounter)
				{
					npc.SetAvailable(false);
				}
			}
			List<GraffitiSpot> sceneGrafSpots = this.sceneObjectsRegister.grafSpots;
			for (int l = 0; l < sceneGrafSpots.Count; l++)
			{
				// Only open spots flagged for encounters are hidden;
				// MakeStuffAvailableAgainCauseEncounterOver reactivates them under the same test.
				if (sceneGrafSpots[l].deactivateDuringEncounters && sceneGrafSpots[l].isOpen)
				{
					sceneGrafSpots[l].gameObject.SetActive(false);
				}
			}
			yield break;
		}

		/// <summary>
		/// Hides NPCs whose character is the current player or is shown in the select; null select
		/// entries are skipped.
		/// </summary>
		public void SetNPCAvailabilityBasedOnCharacterSelect(CharacterSelectCharacter[] characters)
		{
			List<Characters> hiddenCharacters = new List<Characters>
			{
				this.GetCurrentPlayer().character
			};
			for (int i = 0; i < characters.Length; i++)
			{
				if (characters[i] != null)
				{
					hiddenCharacters.Add(characters[i].character);
				}
			}
			foreach (NPC npc in this.sceneObjectsRegister.NPCs)
			{
				npc.SetAvailable(!hiddenCharacters.Contains(npc.character));
			}
		}

		/// <summary>
		/// On a character swap, the old character's NPC reappears and the new one's hides; the same
		/// character on both sides changes nothing.
		/// </summary>
		public void SetNPCAvailabilityBasedOnCharacter(Characters oldChar, Characters newChar)
		{
			if (oldChar == newChar)
			{
				return;
			}
			foreach (NPC npc in this.sceneObjectsRegister.NPCs)
			{
				if (npc.character == oldChar)
				{
					npc.SetAvailable(true);
				}
				else if (npc.character == newChar)
				{
					npc.SetAvailable(false);
				}
			}
		}

		/// <summary>
		/// True only for an active NPC of that character whose dialogueLevel has not passed
		/// highestDialogLevel.
		/// </summary>
		public bool CharacterIsAlreadyNPCInScene(Characters c)
		{
			foreach (NPC npc in this.sceneObjectsRegister.NPCs)
			{
				if (npc.character == c && npc.isActive && npc.dialogueLevel <= npc.highestDialogLevel)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Builds a material for every matching outfit-swappable child under each NPC. AI players
		/// linked to an NPC that has such a child, and that play this character, also change
		/// outfit. The change only happens when the constructor's material table has an entry at
		/// [character, outfit].
		/// </summary>
		public void SetNPCOutfit(Characters character, int outfit)
		{
			foreach (NPC npc in this.sceneObjectsRegister.NPCs)
			{
				OutfitSwappableCharacter[] swappableCharacters = npc.GetComponentsInChildren<OutfitSwappableCharacter>(true);
				for (int i = 0; i < swappableCharacters.Length; i++)
				{
					if (swappableCharacters[i].Character == character)
					{
						Material material = this.currentPlayer.CharacterConstructor.CreateCharacterMaterial(swappableCharacters[i].Character, outfit);
						swappableCharacters[i].SetMaterialAndOutfit(material, outfit);
					}
				}
			}
			foreach (Player player in this.sceneObjectsRegister.players)
			{
				if (player.isAI && player.AI != null && player.AI.linkedNPC != null && player.AI.linkedNPC.GetComponentInChildren<OutfitSwappableCharacter>(true) != null && player.character == character && player.CharacterConstructor.GetCharacterMaterials()[(int)character, outfit] != null)
				{
					player.SetOutfit(outfit);
				}
			}
		}

		/// <summary>
		/// Any previous select is destroyed first, so only one exists; its per-frame update is
		/// driven by Core's update event.
		/// </summary>
		public void CreateCharacterSelect(Player p, CharacterSelectSpot spot)
		{
			this.DestroyCharacterSelect();
			this.characterSelect = UnityEngine.Object.Instantiate<CharacterSelect>(spot.characterSelectPrefab);
			this.characterSelect.Init(p, spot);
			Core.OnUpdate += this.characterSelect.CharSelectUpdate;
		}

		/// <summary>
		/// Unity's Destroy is deferred to the end of the frame, so the delegates below still
		/// resolve against the live object.
		/// </summary>
		public void DestroyCharacterSelect()
		{
			if (this.characterSelect != null)
			{
				UnityEngine.Object.Destroy(this.characterSelect.gameObject);
				Core.OnUpdate -= this.characterSelect.CharSelectUpdate;
				WantedManager.OnWanted -= this.characterSelect.OnWanted;
			}
		}

		/// <summary>
		/// Walks backwards because matching entries are removed mid-loop. A null argument removes
		/// every temporary racer; otherwise only those linked to that NPC are removed. The linked
		/// NPC's activeTempRacerWithDialogue flag is cleared when the racer had activateNPC set.
		/// </summary>
		public void RemoveTempRacers(NPC linkedToNPC = null)
		{
			for (int i = this.sceneObjectsRegister.players.Count - 1; i >= 0; i--)
			{
				if (this.sceneObjectsRegister.players[i].playerType == PlayerType.TEMP_RACER_AI && (linkedToNPC == null || linkedToNPC == this.sceneObjectsRegister.players[i].AI.linkedNPC))
				{
					if (this.sceneObjectsRegister.players[i].AI.activateNPC)
					{
						this.sceneObjectsRegister.players[i].AI.linkedNPC.activeTempRacerWithDialogue = false;
					}
					UnityEngine.Object.Destroy(this.sceneObjectsRegister.players[i].gameObject);
					this.sceneObjectsRegister.players.Remove(this.sceneObjectsRegister.players[i]);
				}
			}
		}

		/// <summary>
		/// Re-enables every gameplay event, not just encounters. NPC availability goes back to the
		/// player-based rule, so the NPC matching the player stays hidden. Progress objects become
		/// available and triggerable again, then toilets reopen and the encounter is cleared.
		/// </summary>
		public void MakeStuffAvailableAgainCauseEncounterOver()
		{
			List<GameplayEvent> gameplayEvents = this.sceneObjectsRegister.gameplayEvents;
			for (int i = 0; i < gameplayEvents.Count; i++)
			{
				gameplayEvents[i].SetAvailable(true);
			}
			this.SetNPCAvailabilityBasedOnPlayer();
			List<ProgressObject> progressObjects = this.sceneObjectsRegister.progressObjects;
			for (int j = 0; j < progressObjects.Count; j++)
			{
				progressObjects[j].SetAvailable(true);
				progressObjects[j].SetTriggerable(true);
			}
			List<GraffitiSpot> grafSpots = this.sceneObjectsRegister.grafSpots;
			for (int k = 0; k < grafSpots.Count; k++)
			{
				if (grafSpots[k].deactivateDuringEncounters && grafSpots[k].isOpen)
				{
					grafSpots[k].gameObject.SetActive(true);
				}
			}
			PublicToilet.OpenAllToilets();
			this.currentEncounter = null;
		}

		public void ActivateHumanPlayerGameObject(bool set)
		{
			Player currentPlayer = this.GetCurrentPlayer();
			currentPlayer.gameObject.SetActive(set);
			// Stores the hash of "none" in curAnim when toggling the player object.
			currentPlayer.curAnim = this.noneHash;
		}

		/// <summary>
		/// A depth test, not an angle test: the offset is not normalised, so anything more than
		/// 0.35 units in front of the camera plane passes. Example: a point 1 unit ahead and 100 to
		/// the side passes, while a point only to the side gives 0 and fails.
		/// </summary>
		public bool IsKindaInScreen(Vector3 pos)
		{
			return Vector3.Dot(pos - this.currentCamera.transform.position, this.currentCamera.transform.forward) > 0.35f;
		}

		/// <summary>
		/// Viewport x and y must lie in (0, 1] and z must be positive, i.e. the point is in front
		/// of the camera.
		/// </summary>
		public bool IsReallyInScreen(Vector3 pos)
		{
			Vector3 viewportPos = this.currentCamera.WorldToViewportPoint(pos);
			return viewportPos.x > 0f && viewportPos.y > 0f && viewportPos.y <= 1f && viewportPos.x <= 1f && viewportPos.z > 0f;
		}

		/// <summary>
		/// Only subscribed enemies can queue attack or circling requests; subscribing twice is a
		/// no-op.
		/// </summary>
		public void SubscribeToCombatArbiter(BasicEnemy enemy)
		{
			if (!this.subscribedEnemies.Contains(enemy))
			{
				this.subscribedEnemies.Add(enemy);
			}
		}

		/// <summary>
		/// Removes the enemy from every queue and role and always retracts both permissions, even
		/// if none were held.
		/// </summary>
		public void UnsubscribeToCombatArbiter(BasicEnemy enemy)
		{
			if (this.subscribedEnemies.Contains(enemy))
			{
				this.subscribedEnemies.Remove(enemy);
			}
			if (this.attackingEnemies.Contains(enemy))
			{
				this.attackingEnemies.Remove(enemy);
			}
			if (this.waitingtoAttackEnemies.Contains(enemy))
			{
				this.waitingtoAttackEnemies.Remove(enemy);
			}
			if (this.circlingEnemies.Contains(enemy))
			{
				this.circlingEnemies.Remove(enemy);
			}
			if (this.waitingtoCircleEnemies.Contains(enemy))
			{
				this.waitingtoCircleEnemies.Remove(enemy);
			}
			enemy.RetractAttackPermission();
			enemy.RetractCirclingPermission();
		}

		/// <summary>
		/// Checks the waiting queue but not the attacking list; ArbiterCombat's Contains check
		/// keeps an attacker from being granted twice.
		/// </summary>
		public void RequestAttack(BasicEnemy enemy)
		{
			if (this.subscribedEnemies.Contains(enemy) && !this.waitingtoAttackEnemies.Contains(enemy))
			{
				this.waitingtoAttackEnemies.Add(enemy);
			}
		}

		/// <summary>
		/// A released attacker is not re-queued; it must call RequestAttack again.
		/// </summary>
		public void ReleaseAttack(BasicEnemy enemy)
		{
			if (this.attackingEnemies.Contains(enemy))
			{
				this.attackingEnemies.Remove(enemy);
				enemy.RetractAttackPermission();
			}
		}

		public void RequestCirclingPosition(BasicEnemy enemy)
		{
			if (this.subscribedEnemies.Contains(enemy) && !this.waitingtoCircleEnemies.Contains(enemy))
			{
				this.waitingtoCircleEnemies.Add(enemy);
			}
		}

		public void ReleaseCirclingPosition(BasicEnemy enemy)
		{
			if (this.circlingEnemies.Contains(enemy))
			{
				this.circlingEnemies.Remove(enemy);
				enemy.RetractCirclingPermission();
			}
		}

		/// <summary>
		/// Each call restarts the window instead of extending it. Example: 5 s at t=10, then 2 s at
		/// t=12, lifts at t=14, not 15. Current attackers lose permission at once, while circlers
		/// are untouched.
		/// </summary>
		public void AddCombatBlocker(float duration = 5f)
		{
			this.combatBlocked = true;
			this.currentCombatBlockerDuration = duration;
			this.currentCombatBlockerStartTime = Time.time;
			for (int i = 0; i < this.attackingEnemies.Count; i++)
			{
				this.attackingEnemies[i].RetractAttackPermission();
			}
			this.attackingEnemies.Clear();
		}

		/// <summary>
		/// Orders subscribers nearest-first to the current player by squared distance; the arbiter
		/// draws from the waiting queues, not this list.
		/// </summary>
		public void SortEnemiesByDistance()
		{
			this.subscribedEnemies.Sort((BasicEnemy a, BasicEnemy b) => (this.currentPlayer.tf.position - a.tf.position).sqrMagnitude.CompareTo((this.currentPlayer.tf.position - b.tf.position).sqrMagnitude));
		}

		/// <summary>
		/// Both values must be set for ArbiterCombat to use them; -1 in either one hands the limits
		/// back to the wanted level.
		/// </summary>
		public void SetBattleValues(int attackers, int threat)
		{
			this.battleMaxAttackers = attackers;
			this.battleMaxThreat = threat;
		}

		public void ResetbattleValues()
		{
			this.battleMaxThreat = (this.battleMaxAttackers = -1);
		}

		private AudioSource GetAvailableAudioSource()
		{
			foreach (AudioSource audioSource in this.audioSources)
			{
				if (!audioSource.isPlaying)
				{
					return audioSource;
				}
			}
			return null;
		}

		private AudioSource AddAudioSource()
		{
			AudioSource newSource = UnityEngine.Object.Instantiate<GameObject>(this.environmentalAudioSourcePrefab).transform.GetComponent<AudioSource>();
			this.audioSources.Add(newSource);
			return newSource;
		}

		/// <summary>
		/// Matches by clip reference for environment sound effects.
		/// </summary>
		public bool IsPlayingEnvironmentAudio(AudioClipID audioClipId)
		{
			AudioClip audioClipFromID = Core.Instance.AudioManager.GetAudioClipFromID(SfxCollectionID.EnvironmentSfx, audioClipId);
			foreach (AudioSource audioSource in this.audioSources)
			{
				if (audioSource.clip == audioClipFromID && audioSource.isPlaying)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reuses the first idle pooled source or grows the pool by one; the pool never shrinks,
		/// and the caller plays the clip.
		/// </summary>
		public AudioSource GetSpatialAudioSource(Vector3 position)
		{
			AudioSource audioSource = null;
			audioSource = this.GetAvailableAudioSource();
			if (audioSource == null)
			{
				audioSource = this.AddAudioSource();
			}
			audioSource.transform.position = position;
			return audioSource;
		}

		public static int GetGameplayCameraCullingMask()
		{
			return -1292392941;
		}

		/// <summary>
		/// IDs of zero or below mean no path; otherwise the first path with that ID in register
		/// order is returned.
		/// </summary>
		public PlayerAIPath GetPathFromPathID(int pathID)
		{
			PlayerAIPath result = null;
			if (pathID <= 0)
			{
				return result;
			}
			foreach (PlayerAIPath playerAIPath in this.sceneObjectsRegister.paths)
			{
				if (playerAIPath.pathID == pathID)
				{
					return playerAIPath;
				}
			}
			return result;
		}

		/// <summary>
		/// A null camera falls back to the player's camera and enables it, returning early if that
		/// is missing too. When switching away from the player's camera, that camera is disabled;
		/// only the player's camera is disabled here. The new camera's AudioListener is then made
		/// active, and ambience checks run a frame later.
		/// </summary>
		public void SetCurrentCamera(Camera camera)
		{
			Camera targetCamera = camera;
			if (targetCamera == null)
			{
				targetCamera = this.currentPlayer.cam.cam;
				if (targetCamera == null)
				{
					return;
				}
				targetCamera.enabled = true;
			}
			else if (this.currentCamera == this.currentPlayer.cam.cam)
			{
				this.currentCamera.enabled = false;
			}
			this.currentCamera = targetCamera;
			this.currentCamera.enabled = true;
			this.currentCameraTransform = targetCamera.transform;
			this.currentCameraPosition = this.currentCameraTransform.position;
			Core instance = Core.Instance;
			if (instance)
			{
				AudioManager audioManager = instance.AudioManager;
				if (audioManager != null)
				{
					AudioManager.SetActiveAudioListener(audioManager, this.currentCamera.GetComponent<AudioListener>());
				}
			}
			base.StartCoroutine(this.DelayedCameraBasedChecks());
		}

		/// <summary>
		/// Waits a frame, then tests a one-unit sphere around the cached camera position. The
		/// collider buffer holds five, so overlaps beyond that are ignored. The first
		/// AmbientTrigger found applies instantly; with none, the sun's AmbientManager reverts
		/// immediately. Street life clusters then reset.
		/// </summary>
		private IEnumerator DelayedCameraBasedChecks()
		{
			yield return null;
			int overlapCount = Physics.OverlapSphereNonAlloc(this.currentCameraPosition, 1f, this.ambientColliders, 524289, QueryTriggerInteraction.Collide);
			bool foundTrigger = false;
			for (int i = 0; i < overlapCount; i++)
			{
				AmbientTrigger ambientTrigger = this.ambientColliders[i].GetComponent<AmbientTrigger>();
				if (ambientTrigger != null)
				{
					ambientTrigger.ambientManager.InAmbientTriggerInstant(ambientTrigger);
					foundTrigger = true;
					break;
				}
			}
			if (!foundTrigger)
			{
				RenderSettings.sun.GetComponent<AmbientManager>().RevertAmbient(0f);
			}
			List<StreetLifeCluster> streetlifeClusters = this.sceneObjectsRegister.streetlifeClusters;
			for (int j = 0; j < streetlifeClusters.Count; j++)
			{
				streetlifeClusters[j].ResetStreetlifeIfActive();
			}
			yield break;
		}

		public Rigidbody SpawnJunk(DynamicJunk junkToSpawn, Vector3 position, Quaternion rotation)
		{
			return this.dynamicJunkHandler.AddJunk(junkToSpawn, position, rotation);
		}

		/// <summary>
		/// Set in Awake and cleared in OnDestroy; SavePosToNearestReachedRespawner reads the
		/// current encounter through it.
		/// </summary>
		public static WorldHandler instance;

		private SceneObjectsRegister sceneObjectsRegister;

		public GameObject playerPrefab;

		public GameObject cameraPrefab;

		public GameObject environmentalAudioSourcePrefab;

		internal PlayerSpawner stageEntrySpawner;

		private Player currentPlayer;

		public CharacterSelect characterSelect;

		/// <summary>
		/// Lowest active REP gate found by UpdateWorldHandler; zeroed only by ResetRequiredREP.
		/// </summary>
		internal int requiredREP;

		/// <summary>
		/// Computed once in Init from the register's graffiti REP total.
		/// </summary>
		internal int totalREPInCurrentStage;

		internal Encounter currentEncounter;

		private CharacterConstructor characterConstructor;

		public GraffitiArtInfo graffitiArtInfo;

		private SequenceHandler sequenceHandler;

		private StoryManager storyManager;

		private int maxAttackers = 2;

		private int maxThreat = 8;

		/// <summary>
		/// Scratch lottery list reused by both draws in ArbiterCombat, holding each candidate
		/// repeated by its weight.
		/// </summary>
		private List<BasicEnemy> weightedList = new List<BasicEnemy>();

		internal List<BasicEnemy> subscribedEnemies = new List<BasicEnemy>();

		internal List<BasicEnemy> attackingEnemies = new List<BasicEnemy>();

		internal List<BasicEnemy> circlingEnemies = new List<BasicEnemy>();

		/// <summary>
		/// Enemies move from the waiting queues into attackingEnemies or circlingEnemies when
		/// granted; ReleaseAttack, ReleaseCirclingPosition and UnsubscribeToCombatArbiter take them
		/// out again.
		/// </summary>
		internal List<BasicEnemy> waitingtoAttackEnemies = new List<BasicEnemy>();

		internal List<BasicEnemy> waitingtoCircleEnemies = new List<BasicEnemy>();

		private bool combatBlocked;

		private float currentCombatBlockerDuration;

		private float currentCombatBlockerStartTime;

		private float savePosTimer = 4f;

		private Transform currentCameraTransform;

		private Camera currentCamera;

		private int overworldMaxAttackers = 1;

		private int overworldMaxThreat = 8;

		/// <summary>
		/// -1 marks the battle limit as unset; ResetbattleValues restores it for both fields.
		/// </summary>
		private int battleMaxAttackers = -1;

		private int battleMaxThreat = -1;

		private Vector3 currentCameraPosition = Vector3.zero;

		private List<AudioSource> audioSources = new List<AudioSource>();

		private SaveManager saveManager;

		private SaveSlotData currentSaveSlot;

		public DynamicJunkUpdater dynamicJunkHandler;

		private int noneHash = Animator.StringToHash("none");

		private int idleHash = Animator.StringToHash("idle");

		private int fallHash = Animator.StringToHash("fall");

		/// <summary>
		/// Fixed-size buffer for the non-allocating overlap query, capping results at five
		/// colliders.
		/// </summary>
		private Collider[] ambientColliders = new Collider[5];
	}
}
