using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Reptile
{
	/// <summary>
	/// A sequence clip that opens a menu: the sequence holds while the menu is open and goes on
	/// when the menu exits.
	/// </summary>
	[Serializable]
	public abstract class BaseMenuTimelineBehaviour : PlayableBehaviour
	{
		protected PlayableDirector director;

		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			director = playable.GetGraph().GetResolver() as PlayableDirector;
			SequenceHandler.PauseGraph(director);
			StartMenu();
		}

		public abstract void StartMenu();

		public void ExitMenu()
		{
			SequenceHandler.instance.ResumeSequence();
		}

		/// <summary>
		/// Leaving the opened menu: the sequence goes on and the menu comes off the stack, so the
		/// game's input is back once the sequence ends.
		/// </summary>
		public void CloseMenu()
		{
			ExitMenu();
			Core.Instance.UIManager.PopCurrentMenu();
		}

		/// <summary>
		/// Flashes the pressed button for a moment, then runs the action.
		/// </summary>
		public IEnumerator FlickerDelayedButtonPress(MenuTimelineButton button, UnityAction onDone)
		{
			for (int i = 0; i < 6; i++)
			{
				button.buttonText.enabled = i % 2 == 1;
				yield return new WaitForSeconds(0.05f);
			}
			onDone();
		}

		/// <summary>
		/// Keeps the animation tracks playing while the sequence holds for the menu.
		/// </summary>
		protected void LoopAnimationTracks(PlayableDirector director, FrameData info)
		{
			foreach (PlayableBinding binding in director.playableAsset.outputs)
			{
				if (binding.sourceObject is AnimationTrack)
				{
					Animator animator = director.GetGenericBinding(binding.sourceObject) as Animator;
					if (animator != null)
					{
						animator.speed = 1f;
					}
				}
			}
		}
	}
}
