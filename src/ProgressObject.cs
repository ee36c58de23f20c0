/*
 * Runs a one-shot, saved scene event. Trigger checks its guards, then TriggerRoutine waits, can
 * ring the player's phone, and either starts a timeline sequence through SequenceHandler or
 * invokes OnTrigger at once; the object then deactivates itself. The isActive and triggered flags
 * live in an ObjectProgress record that SetDefaultData creates, ReadFromData restores and
 * WriteToData updates, and every WriteToData also saves the current save slot. On the sequence
 * path, EnterSequence fires OnTrigger and ExitSequence fires OnExitSequence and releases the
 * player. The other public methods each wrap one game action: unlocking or locking characters,
 * sending emails, changing the player, controlling police, music, stages and story objectives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Reptile.Phone;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Reptile
{
	public class ProgressObject : AProgressable, IInitializableSceneObject
	{
		// This will determine if the object is loaded as 'active' in the scene
		public bool isActive = true;

		/// <summary>
		/// When false, SetAvailable hides the object and Trigger refuses to run. When set back to
		/// true, the object is shown only if isActive is true. This flag is never written to
		/// ObjectProgress.
		/// </summary>
		internal bool available = true;		// This is local (and initially determines whether Trigger is possible)
		/// <summary>
		/// Only blocks Trigger. It never changes visibility and is not saved.
		/// </summary>
		internal bool triggerable = true;	// This is global

		/// <summary>
		/// Seconds TriggerRoutine waits with WaitForSeconds before it checks for pause and acts.
		/// </summary>
		public float delay;
		[TooltipAttribute(@"Set this to 0 to skip phone ringing")]
		[RangeAttribute(0, 10)]
		public int timesToRingPhone = 3;
		/// <summary>
		/// A value above zero rings the phone before the sequence starts and hangs it up in
		/// ExitSequence. It is only read when sequenceOnTrigger is set.
		/// </summary>
		[CharacterNamePicker]
		public int usePhone;
		/// <summary>
		/// Passed to HangupCall in ExitSequence.
		/// </summary>
		public bool leavePhoneOpen;
		/// <summary>
		/// Read into the skippable argument of StartEnteringSequence.
		/// </summary>
		public bool sequenceSkippable = true;
		public bool lowerVolumeInSequence;

		/// <summary>
		/// Used by Trigger only when onlyTriggerOnObjective is true; Trigger then returns unless
		/// the save slot's current story objective equals this value.
		/// </summary>
		public Story.ObjectiveID beTargetForObjective = Story.ObjectiveID.NONE;
		public bool showOnMapWhenObjectiveSet = true;
		public bool onlyTriggerOnObjective = false;

		// Trigger using an event
		public UnityEvent OnTrigger;

		// Trigger through a sequence
		public PlayableDirector sequenceOnTrigger;
		/// <summary>
		/// Forwarded to StartEnteringSequence along with the other sequence options.
		/// </summary>
		public bool instantSequence;
		public UnityEvent OnExitSequence;
		/// <summary>
		/// AdvanceStoryObjective does nothing while this is NONE.
		/// </summary>
		public Story.ObjectiveID specifiedStoryObjectiveToAdvanceTo = Story.ObjectiveID.NONE;

		//temp version of a racer you can add through the objectData object. Only use it for what you want.
		public NPC.TempRacer[] tempRacers;
		/// <summary>
		/// When true, CreateTempRacer spawns nothing if the current player is already the racer's
		/// character.
		/// </summary>
		public bool checkForPlayerDuringTempRacerSpawn = false;

		/// <summary>
		/// Keeps Trigger to a single run. It is persisted as ObjectProgress.isTriggered so the
		/// trigger survives a reload.
		/// </summary>
		private bool triggered = false;

		/// <summary>
		/// Set in InitSceneObject. AdvanceStoryObjective needs it, so it must not be called before
		/// InitSceneObject.
		/// </summary>
		private StoryManager storyManager;

		//alternate email, if player has already played custom story for example
		public EmailMessage alternateCharacterEmail;

		//purpose: so when triggering ProgressObject the jingle keeps on running, unless its called to replace it.
		private MusicTrack customMusicTrackInstance;

		/// <summary>
		/// Adds this object to the register's progress-object list as well as doing the base
		/// registration.
		/// </summary>
		protected override void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
		{
			base.OnRegisterToSceneObjectsRegister(sceneObjectsRegister);
			sceneObjectsRegister.RegisterProgressObject(this);
		}

		/// <summary>
		/// Applies the inspector isActive before any saved data is read. ReadFromData may later
		/// override it.
		/// </summary>
		public void InitSceneObject()
		{
			gameObject.SetActive(isActive);
			storyManager = WorldHandler.instance.StoryManager;
		}

		/// <summary>
		/// Creates this object's record, keyed by uid, and seeds isActive from the inspector value.
		/// </summary>
		public override void SetDefaultData(StageProgress stageProgress)
		{
			this.progressableData = stageProgress.CreateProgressableData(uid, ProgressableType.OBJECT_PROGRESS);

			ObjectProgress defaultData = (ObjectProgress) this.progressableData;
			defaultData.isActive = isActive;
		}

		/// <summary>
		/// Restores the saved state. A saved trigger is replayed so that its effects happen again
		/// after a load.
		/// </summary>
		public override void ReadFromData()
		{
			ObjectProgress objectProgress = (ObjectProgress) this.progressableData;

			isActive = objectProgress.isActive;
			gameObject.SetActive(objectProgress.isActive);

			triggered = objectProgress.isTriggered;
			if (triggered && isActive)
			{
				// Trigger returns early while triggered is true, so it is cleared first. Trigger
				// then sets it again and writes it back.
				triggered = false;
				Trigger();
			}
		}

		/// <summary>
		/// Each call saves the whole slot. MakeActive, MakeUnactive, Trigger and ForceTrigger
		/// therefore each cause a save.
		/// </summary>
		public override void WriteToData()
		{
			ObjectProgress objectProgress = (ObjectProgress) this.progressableData;

			objectProgress.isActive = isActive;
			objectProgress.isTriggered = triggered;

			Core.Instance.SaveManager.SaveCurrentSaveSlot();
		}

		public void MakeActive()
		{
			isActive = true;
			gameObject.SetActive(true);
			WriteToData();
		}

		public void MakeUnactive()
		{
			isActive = false;
			gameObject.SetActive(false);
			WriteToData();
		}

		public void SetAvailable(bool set)
		{
			// Repeating the same value does nothing, so a false-then-false sequence will not
			// re-hide an object that was shown in between by MakeActive.
			if (available == set) return;
			available = set;
			if (!set)
			{
				gameObject.SetActive(set);
				return;
			}
			gameObject.SetActive(isActive);
		}

		public void SetTriggerable(bool set)
		{
			triggerable = set;
		}

		/// <summary>
		/// Runs only when the object is untriggered, active, available and triggerable, and, if
		/// required, on the right objective. triggered is saved right after the coroutine starts,
		/// so a reload during the delay replays the trigger through ReadFromData.
		/// </summary>
		public void Trigger()
		{
			if (triggered || !isActive || !available || !triggerable || (onlyTriggerOnObjective && Core.Instance.SaveManager.CurrentSaveSlot.CurrentStoryObjective != beTargetForObjective)) return;
			StartCoroutine(TriggerRoutine());
			triggered = true;
			WriteToData();
		}

		/// <summary>
		/// Skips every guard, the delay, the phone and the sequence. It invokes OnTrigger
		/// synchronously and deactivates the object; MakeUnactive saves once, and the triggered
		/// flag is saved again.
		/// </summary>
		public void ForceTrigger()
		{
			OnTrigger.Invoke();
			MakeUnactive();
			triggered = true;
			WriteToData();
		}

		private IEnumerator TriggerRoutine()
		{
			yield return new WaitForSeconds(delay);
			// The delay can end while the game is paused, so the routine keeps waiting frame by
			// frame until the pause ends.
			while (Core.Instance.IsCorePaused)
			{
				yield return null;
			}
			if (sequenceOnTrigger != null)
			{
				if (usePhone > 0)
				{
					Player scenePlayer = WorldHandler.instance.GetCurrentPlayer();
					Phone.Phone phone = scenePlayer.phone;
					// The ringing runs on the phone's own component, and this routine resumes only
					// after that coroutine finishes.
					yield return phone.StartCoroutine(phone.RingPhone(scenePlayer, usePhone, timesToRingPhone));
				}

				bool skippable = sequenceSkippable;

				// OnTrigger is not invoked here. On this path EnterSequence invokes it, and
				// ExitSequence later deactivates the object and hangs up the phone.
				SequenceHandler.instance.StartEnteringSequence(sequenceOnTrigger, null, true, false, instantSequence, false, true, this, skippable, lowerVolumeInSequence);
			}
			else
			{
				// Without a sequence, the event fires and the object is deactivated and saved in
				// the same frame.
				OnTrigger.Invoke();
				MakeUnactive();
			}
		}

		/// <summary>
		/// The index must be inside tempRacers. If the player check matches, no racer is spawned
		/// and the racer's npcAtEnd, if any, is allowed to open instead.
		/// </summary>
		public void CreateTempRacer(int index = 0)
		{
			if (checkForPlayerDuringTempRacerSpawn && WorldHandler.instance.GetCurrentPlayer().character == tempRacers[index].character)
			{
				if (tempRacers[index].npcAtEnd != null) tempRacers[index].npcAtEnd.AllowOpen();
				return;
			}
			Player racer = WorldHandler.instance.CreateTempRacer(null, tempRacers[index]);

			// During a sequence, a LookAt child is placed at half the capsule's center height (a
			// center.y of 1 gives 0.5 above the racer's origin). Every
			// CutsceneCameraFollowTempRacer in the sequence, including inactive ones, is pointed
			// at it.
			if (SequenceHandler.instance.sequence)
			{
				Transform transformWithLookAtTarget = new GameObject("LookAt").transform;
				transformWithLookAtTarget.parent = racer.transform;
				transformWithLookAtTarget.localPosition = Vector3.up * racer.motor.GetCapsule().center.y * 0.5f;

				foreach (CutsceneCameraFollowTempRacer cameraFollowTempRacer in SequenceHandler.instance.sequence.GetComponentsInChildren<CutsceneCameraFollowTempRacer>(true))
				{
					cameraFollowTempRacer.lookAt = transformWithLookAtTarget;
				}
			}
		}

		public void RemoveTempRacers()
		{
			WorldHandler.instance.RemoveTempRacers(null);
		}

		public void UnlockCharacter(string character)
		{
			UnlockCharacterImpl(character, true);
		}

		public void UnlockCharacterWIthoutNotification(string character)
		{
			UnlockCharacterImpl(character, false);
		}

		/// <summary>
		/// The name goes through Enum.Parse, which is case-sensitive and throws for names that are
		/// not in Characters. The notification shows the localized character name and plays the
		/// unlock sound.
		/// </summary>
		public void UnlockCharacterImpl(string character, bool showNotification)
		{
			Characters characterEnum = (Characters) Enum.Parse(typeof(Characters), character);
			Core.Instance.SaveManager.CurrentSaveSlot.UnlockCharacter(characterEnum);
			if (showNotification)
			{
				UIManager uiManager = Core.Instance.UIManager;
				string characterName = Core.Instance.Localizer.GetCharacterName(characterEnum);
				uiManager.ShowNotification("NOTIFICATION_JOIN", new string[] { characterName });
				Core.Instance.AudioManager.PlaySfxGameplay(SfxCollectionID.MenuSfx, AudioClipID.unlockNotification);
			}
		}

		public void LockCharacter(string character)
		{
			// Parses the same way as UnlockCharacterImpl, so unknown names throw.
			Characters characterEnum = (Characters)Enum.Parse(typeof(Characters), character);
			Core.Instance.SaveManager.CurrentSaveSlot.LockCharacter(characterEnum);
		}

		public void SendEmail(EmailMessage email)
		{
			Player player = WorldHandler.instance.GetCurrentPlayer();
			// The alternate email replaces the given one only when the current player's character
			// is the given email's sender.
			if((alternateCharacterEmail != null) && Core.Instance.Localizer.CharacterEqualsCharacterID(player.character, email.characterNameIDOfSender))
			{
				email = alternateCharacterEmail;
			}
				UnlockableSaveData save = Core.Instance.Platform.User.GetUnlockableSaveDataFor(email);
			bool wasAlreadyUnlocked = save.IsUnlocked; // this wonky code forces unlocking the email physically, otherwise email is always "unlocked" (but not really)
			save.IsUnlocked = true;
			// The timestamp is assigned and the slot saved on every call. Only a first-time unlock
			// pushes a phone notification.
			email.AssignTimestamp();
			Core.Instance.SaveManager.SaveCurrentSaveSlot();
			if (!wasAlreadyUnlocked)
			{
				player.phone.GetAppInstance<AppEmail>().PushNotification(email);
			}

		}

		public void ShowNotification(string text)
		{
			Core.Instance.UIManager.ShowNotification(text + " (unlocalized text!)");
		}

		public void ShowNotification(NotificationTextAsset text)
		{
			Core.Instance.UIManager.ShowNotification(text);
		}

		/// <summary>
		/// Switches the player to the jetpack-less character, then starts the sit ability without
		/// its start animation and applies the prelude ability setup.
		/// </summary>
		public void SetPlayerStartStory()
		{
			Player player = WorldHandler.instance.GetCurrentPlayer();
			player.SetCharacter(Characters.headManNoJetpack);
			player.InitVisual();

			//Unlock abilities
			player.ActivateAbility(player.sitAbility);
			player.sitAbility.SkipStartSit();
			player.PreludeAbilitySetup();
		}

		public void SetPlayerStartDemo()
		{
			WorldHandler.instance.GetCurrentPlayer().DemoAbilitySetup();
		}

		public void UnlockBoostAbilityForPlayer()
		{
			WorldHandler.instance.GetCurrentPlayer().LockBoostAbility(false);
		}

		public void UnlockCharacterSelectForPlayer()
		{
			Core.Instance.SaveManager.CurrentSaveSlot.characterSelectLocked = false;
		}

		public void UnlockPhoneForPlayer()
		{
			WorldHandler.instance.GetCurrentPlayer().LockPhone(false);
		}

		public void UnlockSpraycanForPlayer()
		{
			WorldHandler.instance.GetCurrentPlayer().LockSpraycan(false);
		}

		/// <summary>
		/// Uses the character's saved outfit and move style, then removes the character select if
		/// the world has one.
		/// </summary>
		internal void SetPlayerAsCharacter(Characters character)
		{
			Player player = WorldHandler.instance.GetCurrentPlayer();
			CharacterProgress saveData = Core.Instance.SaveManager.CurrentSaveSlot.GetCharacterProgress(character);
			player.SetCharacter(character,saveData.outfit);
			player.InitVisual();
			player.SetCurrentMoveStyleEquipped(saveData.moveStyle, true, true);

			if (WorldHandler.instance.characterSelect != null)
			{
				WorldHandler.instance.DestroyCharacterSelect();
			}
		}

		public void SetPlayerAsMetalhead()
		{
			SetPlayerAsCharacter(Characters.metalHead);
		}

		public void SetPlayerAsLegendMetalhead()
		{
			SetPlayerAsCharacter(Characters.legendMetalHead);
		}

		public void SetPlayerAsLegendFace()
		{
			SetPlayerAsCharacter(Characters.legendFace);
		}

		/// <summary>
		/// Same Enum.Parse rules as UnlockCharacterImpl.
		/// </summary>
		public void SetPlayerAsCharacter(string character)
		{
			Characters characterEnum = (Characters)Enum.Parse(typeof(Characters), character);
			SetPlayerAsCharacter(characterEnum);
		}

		public void SetMaxWantedStars(float stars)
		{
			Core.Instance.SaveManager.CurrentSaveSlot.maxWantedStars = stars;
			Core.Instance.SaveManager.SaveCurrentSaveSlot();
		}

		#region Sequence related

		public virtual void EnterSequence(PlayableDirector sequence)
		{
			OnTrigger.Invoke();
		}

		/// <summary>
		/// Steps run in a fixed order: the player is released, OnExitSequence fires if invokeEvent
		/// is set, the current encounter is re-activated if requested, the object is deactivated
		/// and saved, and the call is hung up when the phone was used.
		/// </summary>
		public virtual void ExitSequence(PlayableDirector sequence, bool invokeEvent = true, bool restartCurrentEncounter = false)
		{
			LetPlayerGo();
			if (invokeEvent) OnExitSequence.Invoke();
			if (restartCurrentEncounter && WorldHandler.instance.currentEncounter != null) WorldHandler.instance.currentEncounter.ActivateEncounter();
			MakeUnactive();
			if (usePhone > 0) WorldHandler.instance.GetCurrentPlayer().phone.HangupCall(leavePhoneOpen);
		}

		#endregion Sequence related

		#region Expose class functions to ProgressObject

		public void AdvanceStoryObjective()
		{
			if(specifiedStoryObjectiveToAdvanceTo != Story.ObjectiveID.NONE) storyManager.SetStoryObjective(specifiedStoryObjectiveToAdvanceTo);
		}

		public void LoadCredits()
		{
			Core.Instance.BaseModule.GoToCreditsFromStage();
		}

		public void LetPlayerGo()
		{
			SequenceHandler.instance.LetPlayerExitSequence();
		}

		public void CallPolice()
		{
			WantedManager.instance.ManuallySetWanted(1);
		}

		/// <summary>
		/// The slot is saved even when there is no current stage progress.
		/// </summary>
		public void AllowPolice()
		{
			StageProgress stageProgress = Core.Instance.SaveManager.CurrentSaveSlot.GetCurrentStageProgress();
			if (stageProgress != null) stageProgress.policeAllowed = true;
			Core.Instance.SaveManager.SaveCurrentSaveSlot();
		}

		public void DisallowPolice()
		{
			// Wanted status is blocked only when stage progress exists. The save happens in either
			// case.
			StageProgress stageProgress = Core.Instance.SaveManager.CurrentSaveSlot.GetCurrentStageProgress();
			if (stageProgress != null)
			{
				WantedManager.instance.BlockWantedStatus(true);
				stageProgress.policeAllowed = false;
			}
			Core.Instance.SaveManager.SaveCurrentSaveSlot();
		}

		public void SetPlayerAtSpawner(Transform spawner)
		{
			// Marks the spawner as reached only when it carries a PlayerSpawner component.
			WorldHandler.instance.PlaceCurrentPlayerAt(spawner);
			PlayerSpawner pSpawner = spawner.GetComponent<PlayerSpawner>();
			if (pSpawner != null) pSpawner.SetReached();
		}

		public void GoToHideoutStage()
		{
			Core.Instance.BaseModule.StageManager.ExitCurrentStage(Stage.hideout);
		}

		public void StartCustomTrackFromEncounter(Encounter encounter)
		{
			// customMusicTrackInstance is passed by reference so AudioManager can replace it. The
			// track stays in place until StopCustomTrack or another StartCustomTrack call.
			Core.Instance.AudioManager.StartCustomTrack(encounter.customMusicTrack, ref customMusicTrackInstance);
		}

		public void StartCustomTrack(MusicTrack customMusicTrack)
		{
			Core.Instance.AudioManager.StartCustomTrack(customMusicTrack, ref customMusicTrackInstance);
		}

		public void StopCustomTrack()
		{
			// Destroys the stored track instance and restarts the stage's own music.
			Destroy(customMusicTrackInstance);
			Core.Instance.BaseModule.StageManager.StartMusic();
		}

		#endregion Expose class functions
	}
}
