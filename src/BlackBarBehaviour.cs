/*
 * Timeline behaviour that shows black bars when its clip starts and hides them when the clip
 * pauses or ends, using the clip's bar height and fade times. Both callbacks do nothing outside
 * play mode.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
	[Serializable]
	public class BlackBarBehaviour : PlayableBehaviour
	{
		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			if (!Application.isPlaying)
			{
				return;
			}
			EffectsUI effects = Core.Instance.UIManager.effects;
			if (effects != null)
			{
				// UpdateType.Manual makes DOTween advance this tween only through its manual
				// update, not its automatic loop.
				effects.ShowBars(this.fadeInTime, this.barHeight, UpdateType.Manual);
			}
		}

		public override void OnBehaviourPause(Playable playable, FrameData info)
		{
			if (!Application.isPlaying)
			{
				return;
			}
			EffectsUI effects = Core.Instance.UIManager.effects;
			if (effects != null)
			{
				effects.HideBars(this.fadeOutTime, UpdateType.Manual);
			}
		}

		[Tooltip("Height of black bars.")]
		public float barHeight = 150f;

		[Tooltip("Duration of fade in")]
		public float fadeInTime = 0.25f;

		[Tooltip("Duration of fade out")]
		public float fadeOutTime = 0.25f;
	}
}
