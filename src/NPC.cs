using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace Reptile
{
	/// <summary>
	/// A character the player talks to. Talks play the dialogue at the NPC's dialogue level (or one
	/// asked for by number) as a sequence; the level and whether the NPC is open are saved per
	/// stage.
	/// </summary>
	public class NPC : GameplayEvent
	{
		public enum ConversationStarter
		{
			NONE,
			REQUIRED_PHOTOS_OF_TEMPRACER
		}

		/// <summary>
		/// An AI racer an NPC or a progress object sends out along a path.
		/// </summary>
		[Serializable]
		public class TempRacer
		{
			public Characters character;
			public int outfit;
			public MoveStyle moveStyle;
			public Crew crew;
			public Transform spawnFrom;
			public PlayerAIPath path;
			public int pathIDNo = -1;

			/// <summary>
			/// Opened when this racer has gone.
			/// </summary>
			public NPC npcAtEnd;
		}

		[Serializable]
		public class Dialogue
		{
			public PlayableDirector sequence;
			public bool advanceDialogueLevel = true;

			/// <summary>
			/// With REQUIRED_PHOTOS_OF_TEMPRACER the talk starts only after requiredPhotos photos
			/// of this dialogue's temp racer.
			/// </summary>
			public ConversationStarter conversationStarter;
			public int requiredPhotos = 1;

			/// <summary>
			/// Sent out from the NPC when the talk ends, and comes back to it.
			/// </summary>
			public bool spawnTempRacer;
			public TempRacer tempRacer;

			public UnityEvent OnEndSequence = new UnityEvent();

			internal NPC npc;
		}

		public Characters character = Characters.NONE;
		public AudioClipID useMiscTalkVoice = AudioClipID.NONE;
		public Animator[] animators = new Animator[0];
		public Dialogue[] dialogues = new Dialogue[0];
		public int dialogueLevel;

		/// <summary>
		/// From this level on the NPC is the objective's target; 0 or less means always.
		/// </summary>
		public int objectiveTargetOnlyFromDialogueLevel;

		/// <summary>
		/// Talks up to this level; past it the NPC has nothing more to say.
		/// </summary>
		public int highestDialogLevel;

		public Encounter unavailableForEveryEncounterExceptThis;

		internal MissionPhotoObjective photoObjective;
		internal bool activeTempRacerWithDialogue;

		private int currentDialogue = -1;
		private PlayerAI tempRacerToOpenThis;

		public bool isActive
		{
			get { return available && canOpen; }
		}

		public override void Awake()
		{
			base.Awake();
			for (int i = 0; i < dialogues.Length; i++)
			{
				dialogues[i].npc = this;
			}
		}

		protected override void OnRegisterToSceneObjectsRegister(SceneObjectsRegister sceneObjectsRegister)
		{
			sceneObjectsRegister.RegisterProgressableObject(this);
			sceneObjectsRegister.RegisterNPC(this);
		}

		#region Progress

		public override void SetDefaultData(StageProgress stageProgress)
		{
			progressableData = stageProgress.CreateProgressableData(uid, ProgressableType.NPC_PROGRESS);
			NPCProgress progress = (NPCProgress)progressableData;
			progress.dialogueLVL = dialogueLevel;
			progress.canOpen = canOpen;
			SetAvailable(available);
		}

		public override void ReadFromData()
		{
			NPCProgress progress = (NPCProgress)progressableData;
			dialogueLevel = progress.dialogueLVL;
			canOpen = progress.canOpen;
			SetAvailable(available);
		}

		public override void WriteToData()
		{
			NPCProgress progress = (NPCProgress)progressableData;
			progress.dialogueLVL = dialogueLevel;
			progress.canOpen = canOpen;
			Core.Instance.SaveManager.SaveCurrentSaveSlot();
		}

		#endregion

		public override void UpdateGameplayEvent()
		{
			// The NPC opens once the temp racer connected to it is gone.
			if (!canOpen && tempRacerToOpenThis != null && tempRacerToOpenThis.self == null)
			{
				tempRacerToOpenThis = null;
				AllowOpen();
			}
			if (animators.Length > 0 && animators[0] != null && animators[0].gameObject.activeSelf == activeTempRacerWithDialogue)
			{
				animators[0].gameObject.SetActive(!activeTempRacerWithDialogue);
			}
		}

		public void ConnectTempRacerToOpenThisNPC(PlayerAI racer)
		{
			tempRacerToOpenThis = racer;
		}

		public void SetDialogueLevel(int level)
		{
			dialogueLevel = level;
			activeTempRacerWithDialogue = false;
			WriteToData();
		}

		public Dialogue GetDialogueByNumber(int number)
		{
			return dialogues[number];
		}

		public bool CanDoConversationStarter(ConversationStarter conversationStarter)
		{
			return dialogueLevel >= 0 && dialogueLevel < dialogues.Length && dialogues[dialogueLevel].conversationStarter == conversationStarter;
		}

		/// <summary>
		/// The player stops to talk and the dialogue's sequence starts; past the last dialogue the
		/// last is played again. A dialogue waiting for photos of a temp racer does not start until
		/// enough were taken.
		/// </summary>
		public void StartDialogueByNumber(int number)
		{
			number = Mathf.Min(number, dialogues.Length - 1);
			Dialogue dialogue = dialogues[number];
			if (dialogue.conversationStarter == ConversationStarter.REQUIRED_PHOTOS_OF_TEMPRACER && (photoObjective == null || photoObjective.SuccesfulPhotoCount < dialogue.requiredPhotos))
			{
				return;
			}
			Player player = WorldHandler.instance.GetCurrentPlayer();
			player.ActivateAbility(player.talkAbility);
			player.talkAbility.StartTalking(this, number, true);
		}

		/// <summary>
		/// Called by the talk ability once the player stands talking.
		/// </summary>
		public void TalkSequenceIsSet(int dialogueIndex)
		{
			currentDialogue = dialogueIndex;
			PlayableDirector sequence = dialogues[dialogueIndex].sequence;
			WorldHandler.instance.GetCurrentPlayer().talkAbility.sequence = sequence;
			SequenceHandler.instance.StartEnteringSequence(sequence, this, false);
		}

		public override void ExitSequence(PlayableDirector sequence, bool invokeEvent = true, bool restartCurrentEncounter = false)
		{
			Player player = WorldHandler.instance.GetCurrentPlayer();
			if (player.ability == player.talkAbility)
			{
				player.talkAbility.StopTalking();
			}
			base.ExitSequence(sequence, invokeEvent, restartCurrentEncounter);
			if (currentDialogue < 0)
			{
				return;
			}
			Dialogue dialogue = dialogues[currentDialogue];
			bool atLevel = currentDialogue == dialogueLevel;
			currentDialogue = -1;
			// The level moves on first, so the racer is set up for the next dialogue.
			if (atLevel && dialogue.advanceDialogueLevel)
			{
				dialogueLevel++;
				WriteToData();
			}
			if (dialogue.spawnTempRacer)
			{
				WorldHandler.instance.CreateTempRacer(this, dialogue.tempRacer, dialogue);
				activeTempRacerWithDialogue = true;
			}
			if (invokeEvent)
			{
				dialogue.OnEndSequence.Invoke();
			}
		}
	}
}
