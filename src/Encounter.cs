/*
 * Runs one encounter each frame through UpdateGameplayEvent, and changes state only through
 * EnterEncounterState, which restarts stateTimer and does each state's entry work. Sequences
 * started through SequenceHandler hand control back in ExitSequence, while a state with no
 * sequence moves on at the next update. Progress lives in an EncounterProgress record: WriteToData
 * copies the fields in and saves the slot, and ReadFromData copies them out and picks the start
 * state. Saves happen on the intro, the main event, success, each new checkpoint and the end.
 * Subclasses supply the challenge by overriding StartMainEvent, UpdateMainEvent, ResetEncounter
 * and the signal hooks, and this class keeps the decay and outro.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace Reptile
{
	/// <summary>
	/// A challenge run as a state machine: OPEN until the player starts it, then INTRO, MAIN_EVENT,
	/// a decay of outroDelay seconds after success or failure, the outro, and DORMANT again. A
	/// completed encounter closes; a failed one opens for another try.
	/// </summary>
	public abstract class Encounter : GameplayEvent
	{
		/// <summary>
		/// IsRunning compares these values by their order, so INTRO through OUTRO_FAIL must stay
		/// one unbroken run.
		/// </summary>
		public enum EncounterState
		{
			DORMANT,
			OPEN_STARTUP,
			OPEN,
			INTRO,
			MAIN_EVENT,
			MAIN_EVENT_SUCCES_DECAY,
			MAIN_EVENT_FAILED_DECAY,
			OUTRO_SUCCES,
			OUTRO_FAIL,
			CLOSED
		}

		/// <summary>
		/// Change it through SetEncounterState or EnterEncounterState, so that stateTimer restarts
		/// and the entry actions run.
		/// </summary>
		public EncounterState state;

		public PlayableDirector introSequence;
		public PlayableDirector outroSuccesSequence;
		public PlayableDirector outroFailSequence;

		/// <summary>
		/// Seconds between the result and the outro.
		/// </summary>
		public float outroDelay = 1f;

		public bool allowPhone;
		public bool stopWantedOnStart = true;
		public bool mustDodgeStreetlife;
		public MusicTrack customMusicTrack;

		/// <summary>
		/// Hidden while this encounter runs.
		/// </summary>
		public GameObject[] makeUnavailableDuringEncounter = new GameObject[0];

		/// <summary>
		/// Checkpoint triggers in order; a reached checkpoint is where the player respawns.
		/// </summary>
		public Collider[] checkpoints;

		public Transform respawner;

		public UnityEvent OnCompleted = new UnityEvent();
		public UnityEvent OnFailed = new UnityEvent();

		/// <summary>
		/// -1 means no checkpoint has been reached; otherwise it is an index into checkpoints, and
		/// it is saved with the progress.
		/// </summary>
		internal int currentCheckpoint = -1;

		/// <summary>
		/// Seconds since the last state change, grown by Core.dt on each update.
		/// </summary>
		protected float stateTimer;
		protected Player player;
		protected MusicTrack customMusicTrackInstance;

		/// <summary>
		/// Set on entering OUTRO_SUCCES; apart from that, only ReadFromData changes it.
		/// </summary>
		private bool completed;

		public override void InitSceneObject()
		{
			base.InitSceneObject();
			player = WorldHandler.instance.GetCurrentPlayer();
		}

		#region Progress

		public override void SetDefaultData(StageProgress stageProgress)
		{
			// A fresh record starts as not running, so SetStartState(false) opens the encounter or
			// leaves it dormant.
			progressableData = stageProgress.CreateProgressableData(uid, ProgressableType.ENCOUNTER_PROGRESS);
			EncounterProgress progress = (EncounterProgress)progressableData;
			progress.canOpen = canOpen;
			SetStartState(false);
		}

		public override void ReadFromData()
		{
			EncounterProgress progress = (EncounterProgress)progressableData;
			canOpen = progress.canOpen;
			completed = progress.completed;
			currentCheckpoint = progress.currentCheckpoint;
			// The fields must be loaded first, because SetStartState reads completed, canOpen and
			// the restored checkpoint.
			SetStartState(progress.currentlyActive);
		}

		public override void WriteToData()
		{
			EncounterProgress progress = (EncounterProgress)progressableData;
			progress.canOpen = canOpen;
			progress.completed = completed;
			// True from INTRO through OUTRO_FAIL, so a save taken then makes the next load restart
			// the run.
			progress.currentlyActive = IsRunning();
			progress.currentCheckpoint = currentCheckpoint;
			Core.Instance.SaveManager.SaveCurrentSaveSlot();
		}

		/// <summary>
		/// An encounter saved while running starts again from its saved checkpoint.
		/// </summary>
		private void SetStartState(bool wasRunning)
		{
			gameObject.SetActive(canOpen && available);
			if (completed)
			{
				EnterEncounterState(EncounterState.CLOSED);
			}
			else if (wasRunning && canOpen)
			{
				// currentCheckpoint keeps its loaded value here, so GetRespawner returns the saved
				// checkpoint.
				ActivateEncounter();
			}
			else
			{
				currentCheckpoint = -1;
				EnterEncounterState(canOpen ? EncounterState.OPEN_STARTUP : EncounterState.DORMANT);
			}
		}

		#endregion

		#region State machine

		public virtual void ActivateEncounter()
		{
			player = WorldHandler.instance.GetCurrentPlayer();
			SetEncounterState(EncounterState.INTRO);
		}

		public void SetEncounterState(EncounterState setState)
		{
			EnterEncounterState(setState);
		}

		public virtual void EnterEncounterState(EncounterState setState)
		{
			// State is set before the entry actions, so the WriteToData in INTRO already stores
			// currentlyActive as true.
			state = setState;
			stateTimer = 0f;
			switch (setState)
			{
				case EncounterState.INTRO:
					WorldHandler.instance.StartEncounter(this);
					WriteToData();
					// With no intro sequence, the next update moves on to MAIN_EVENT; with one,
					// ExitSequence does.
					if (introSequence != null)
					{
						SequenceHandler.instance.StartEnteringSequence(introSequence, this);
					}
					break;
				case EncounterState.MAIN_EVENT:
					StartMainEvent();
					break;
				case EncounterState.OUTRO_SUCCES:
					// Set before WriteToData so that the success is stored; a failure writes
					// nothing until EndEncounter.
					completed = true;
					WriteToData();
					OnCompleted.Invoke();
					StartOutro(outroSuccesSequence);
					break;
				case EncounterState.OUTRO_FAIL:
					OnFailed.Invoke();
					StartOutro(outroFailSequence);
					break;
				case EncounterState.DORMANT:
					// DORMANT is also entered from OPEN and at start-up, so cleanup runs only for
					// the encounter WorldHandler has as current.
					if (WorldHandler.instance.currentEncounter == this)
					{
						EndEncounter();
					}
					break;
			}
		}

		private void StartOutro(PlayableDirector outroSequence)
		{
			if (outroSequence != null)
			{
				SequenceHandler.instance.StartEnteringSequence(outroSequence, this);
			}
		}

		/// <summary>
		/// Gives the stage back: music, the other content, the checkpoint and the saved run.
		/// </summary>
		private void EndEncounter()
		{
			// Stage music restarts only when a custom track instance was made.
			if (customMusicTrackInstance != null)
			{
				Destroy(customMusicTrackInstance);
				customMusicTrackInstance = null;
				Core.Instance.BaseModule.StageManager.StartMusic();
			}
			WorldHandler.instance.MakeStuffAvailableAgainCauseEncounterOver();
			ResetEncounter();
			// Cleared again here, so the checkpoint is -1 even when an override of ResetEncounter
			// does not call the base.
			currentCheckpoint = -1;
			// The state is already DORMANT here, so the save stores currentlyActive as false.
			WriteToData();
		}

		public override void UpdateGameplayEvent()
		{
			stateTimer += Core.dt;
			switch (state)
			{
				case EncounterState.DORMANT:
					if (completed)
					{
						EnterEncounterState(EncounterState.CLOSED);
					}
					else if (CanOpenNow())
					{
						EnterEncounterState(EncounterState.OPEN_STARTUP);
					}
					break;
				case EncounterState.OPEN_STARTUP:
					// OPEN_STARTUP lasts a single update before OPEN or DORMANT.
					EnterEncounterState(CanOpenNow() ? EncounterState.OPEN : EncounterState.DORMANT);
					break;
				case EncounterState.OPEN:
					if (!CanOpenNow())
					{
						EnterEncounterState(EncounterState.DORMANT);
					}
					break;
				case EncounterState.INTRO:
					if (introSequence == null)
					{
						EnterEncounterState(EncounterState.MAIN_EVENT);
					}
					break;
				case EncounterState.MAIN_EVENT:
					UpdateMainEvent();
					break;
				case EncounterState.MAIN_EVENT_SUCCES_DECAY:
					// With outroDelay 1 and Core.dt 0.016, the 63rd update reaches 1.008 and
					// starts the outro.
					if (stateTimer >= outroDelay)
					{
						EnterEncounterState(EncounterState.OUTRO_SUCCES);
					}
					break;
				case EncounterState.MAIN_EVENT_FAILED_DECAY:
					if (stateTimer >= outroDelay)
					{
						EnterEncounterState(EncounterState.OUTRO_FAIL);
					}
					break;
				case EncounterState.OUTRO_SUCCES:
					// With no outro sequence, the next update ends the run; with one, ExitSequence
					// does.
					if (outroSuccesSequence == null)
					{
						EnterEncounterState(EncounterState.DORMANT);
					}
					break;
				case EncounterState.OUTRO_FAIL:
					if (outroFailSequence == null)
					{
						EnterEncounterState(EncounterState.DORMANT);
					}
					break;
			}
		}

		public override void ExitSequence(PlayableDirector sequence, bool invokeEvent = true, bool restartCurrentEncounter = false)
		{
			// The base always gets false, because the restart is handled below.
			base.ExitSequence(sequence, invokeEvent, false);
			// Only the intro's own sequence ends the intro; other sequences ending now are
			// ignored.
			if (state == EncounterState.INTRO && sequence == introSequence)
			{
				EnterEncounterState(EncounterState.MAIN_EVENT);
			}
			else if (state == EncounterState.OUTRO_SUCCES || state == EncounterState.OUTRO_FAIL)
			{
				if (restartCurrentEncounter)
				{
					// Goes straight back to INTRO without passing DORMANT, so EndEncounter's music
					// and availability restore does not run, and completed stays as it was.
					ResetEncounter();
					ActivateEncounter();
				}
				else
				{
					EnterEncounterState(EncounterState.DORMANT);
				}
			}
		}

		public virtual void StartMainEvent()
		{
			// Overrides that skip the base do not save at this point.
			WriteToData();
		}

		/// <summary>
		/// A player who dies during the main event fails it.
		/// </summary>
		public virtual void UpdateMainEvent()
		{
			if (player.IsDead())
			{
				// The failure still passes through the decay of outroDelay seconds before
				// OUTRO_FAIL and OnFailed.
				SetEncounterState(EncounterState.MAIN_EVENT_FAILED_DECAY);
			}
		}

		public virtual void ResetEncounter()
		{
			currentCheckpoint = -1;
		}

		#endregion

		#region Signals

		/// <summary>The player in the encounter's trigger starts it while it is open.</summary>
		public virtual void TriggerDetectPlayer(Collider trigger, Player player)
		{
			// Trigger contacts in any other state are ignored, so running through the trigger
			// mid-run does nothing.
			if (state == EncounterState.OPEN)
			{
				ActivateEncounter();
			}
		}

		public virtual void CheckpointReached(Collider trigger)
		{
			// checkpoints must not be null, since Array.IndexOf throws on a null array. An unknown
			// collider gives -1, which is never above currentCheckpoint. Reaching index 2 after
			// index 3 keeps 3.
			int index = Array.IndexOf(checkpoints, trigger);
			if (index > currentCheckpoint)
			{
				currentCheckpoint = index;
				WriteToData();
			}
		}

		/// <summary>
		/// These hooks do nothing unless a subclass overrides them.
		/// </summary>
		public virtual void GraffitiDoneSignal(bool win)
		{
		}

		public virtual void JostleStreetlifeSignal()
		{
		}

		public virtual void CheatComplete()
		{
		}

		#endregion

		public Transform GetRespawner()
		{
			// Falls back to respawner when no checkpoint has been reached or the saved index is
			// beyond the array.
			if (currentCheckpoint >= 0 && checkpoints != null && currentCheckpoint < checkpoints.Length)
			{
				return checkpoints[currentCheckpoint].transform;
			}
			return respawner;
		}

		public bool CompletedEncounter()
		{
			return completed;
		}

		public bool IsWinnable()
		{
			// The decay states after a result do not count.
			return state == EncounterState.MAIN_EVENT;
		}

		internal bool IsRunning()
		{
			// For example, MAIN_EVENT_SUCCES_DECAY counts as running, while OPEN and CLOSED do
			// not.
			return state >= EncounterState.INTRO && state <= EncounterState.OUTRO_FAIL;
		}

		private bool CanOpenNow()
		{
			return canOpen && available && REPRequirementMet();
		}

		public void SetPlayerAsMetalhead()
		{
			// Uses the outfit and move style saved for that character.
			CharacterProgress saveData = Core.Instance.SaveManager.CurrentSaveSlot.GetCharacterProgress(Characters.metalHead);
			player.SetCharacter(Characters.metalHead, saveData.outfit);
			player.InitVisual();
			player.SetCurrentMoveStyleEquipped(saveData.moveStyle, true, true);
		}
	}
}
