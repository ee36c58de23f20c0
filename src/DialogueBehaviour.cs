using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
	/// <summary>
	/// One line of a sequence's dialogue. The line shows when its clip starts; unless doNotPause is
	/// set, the sequence waits at the clip's end until the player goes on.
	/// </summary>
	[Serializable]
	public class DialogueBehaviour : PlayableBehaviour
	{
		public enum DialogueType
		{
			NORMAL,
			YES_NO_GENERIC,
			YES_NO_FOR_INVOKE_EVENT,
			YES_NO_INVOKE_OR_RESTART_ENCOUNTER
		}

		public enum ShowBarsType
		{
			Off,
			OnStartOnly,
			Always
		}

		public string localizationKey = string.Empty;

		/// <summary>
		/// Localization id of the speaker's name; 0 or less shows none.
		/// </summary>
		public int speakingCharacterName;

		public DialogueType dialogueType;
		public ShowBarsType showBars = ShowBarsType.OnStartOnly;
		public bool doNotPause;

		public SfxClip sfxClip;
		public bool randomAudioClip;
		public int indexOfAudioClip;
		public AudioSourceID channel = AudioSourceID.Voices;

		/// <summary>
		/// Set by the clip from the director's references; null plays on the channel.
		/// </summary>
		internal AudioSource audioSource;

		internal PlayableDirector director;

		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			director = playable.GetGraph().GetResolver() as PlayableDirector;
			DialogueUI dialogueUI = Core.Instance.UIManager.dialogueUI;
			if (dialogueUI.IsShowingDialogue())
			{
				dialogueUI.nextDialogue = this;
			}
			else
			{
				dialogueUI.StartDialogue(this);
			}
		}

		public override void OnBehaviourPause(Playable playable, FrameData info)
		{
			if (!doNotPause && director != null && Core.Instance.UIManager.dialogueUI.IsShowingDialogue())
			{
				SequenceHandler.PauseGraph(director);
			}
		}

		public string GetLineToSet()
		{
			return Core.Instance.Localizer.GetDialogueText(localizationKey);
		}
	}
}
