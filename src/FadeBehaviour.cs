/*
 * Timeline behaviour that fades the screen through EffectsUI. When its clip plays, it fades to
 * black or fades open over the clip's duration, or switches at once if instantFade is set. When it
 * is created, it can also black out the screen immediately if its director's timeline has a
 * matching FadeTrack clip at time zero.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Reptile
{
	[Serializable]
	public class FadeBehaviour : PlayableBehaviour
	{
		public override void OnPlayableCreate(Playable playable)
		{
			this.director = (playable.GetGraph<Playable>().GetResolver() as PlayableDirector);
			// Continues only when fadeToBlack and instantFade are equal, meaning both are true or
			// both are false.
			if ((!this.fadeToBlack || !this.instantFade) && (this.fadeToBlack || this.instantFade))
			{
				return;
			}
			foreach (PlayableBinding playableBinding in this.director.playableAsset.outputs)
			{
				if (playableBinding.sourceObject is FadeTrack)
				{
					foreach (TimelineClip timelineClip in (playableBinding.sourceObject as FadeTrack).GetClips())
					{
						// Only clips starting at exactly zero are checked, and
						// fadeOnStartHasHappened allows one blackout per behaviour.
						if (timelineClip.start == 0.0)
						{
							FadeBehaviour template = (timelineClip.asset as FadeClip).template;
							if (!this.fadeOnStartHasHappened && ((template.fadeToBlack && template.instantFade) || (!template.fadeToBlack && !template.instantFade)))
							{
								this.fadeOnStartHasHappened = true;
								Core.Instance.UIManager.effects.currentFadeColor = EffectsUI.niceBlack;
								Core.Instance.UIManager.effects.FadeToBlack(0f);
							}
						}
					}
				}
			}
		}

		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			if (!Application.isPlaying)
			{
				return;
			}
			if (this.hasStarted)
			{
				return;
			}
			// hasStarted is never cleared, so each instance fades at most once, even if its clip
			// plays again.
			this.hasStarted = true;
			EffectsUI effects = Core.Instance.UIManager.effects;
			float durationInSeconds = (float)playable.GetDuration<Playable>();
			effects.KillFadeTween();
			if (this.instantFade)
			{
				// Convert.ToInt32 gives 1 or 0, so the colour is niceBlack or fully transparent
				// black.
				Color color = EffectsUI.niceBlack * (float)Convert.ToInt32(this.fadeToBlack);
				effects.ShowBarsOfColor(color, 0f, 0.25f, UpdateType.Manual);
				return;
			}
			if (this.fadeToBlack)
			{
				effects.FadeToBlack(durationInSeconds);
				return;
			}
			effects.FadeOpen(durationInSeconds);
		}

		public override void OnBehaviourPause(Playable playable, FrameData info)
		{
		}

		[Tooltip("Fade in or out")]
		public bool fadeToBlack = true;

		[Tooltip("Can be used to instantly fade instead of using the duration of the clip")]
		public bool instantFade;

		private PlayableDirector director;

		private bool fadeOnStartHasHappened;

		private bool hasStarted;
	}
}
