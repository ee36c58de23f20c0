/*
 * Timeline behaviour that drives the CameraShakeComponent bound to its track. On the first
 * processed frame after the clip begins, it starts a shake that lasts the clip's duration. On
 * every frame it then passes the clip-local time, and pausing stops the shake.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
	[Serializable]
	public class CameraShakeBehaviour : PlayableBehaviour
	{
		public override void OnPlayableCreate(Playable playable)
		{
			this.director = (playable.GetGraph<Playable>().GetResolver() as PlayableDirector);
		}

		public override void ProcessFrame(Playable playable, FrameData info, object playerData)
		{
			// The binding is read again on every frame, and a frame with no bound component does
			// nothing.
			this.cameraShakeComponent = (playerData as CameraShakeComponent);
			if (this.cameraShakeComponent == null)
			{
				return;
			}
			// startedShaking limits StartShake to one call per play, and OnBehaviourPlay clears it
			// so that replaying the clip starts a fresh shake.
			if (!this.startedShaking)
			{
				this.cameraShakeComponent.StartShake(this.curShakeType, this.shakeDir, this.animatedCamera, (float)playable.GetDuration<Playable>());
				this.startedShaking = true;
			}
			this.cameraShakeComponent.SetTime((float)playable.GetTime<Playable>());
		}

		public override void OnBehaviourPlay(Playable playable, FrameData info)
		{
			this.startedShaking = false;
		}

		public override void OnBehaviourPause(Playable playable, FrameData info)
		{
			// Only a component seen on an earlier frame is stopped.
			if (this.cameraShakeComponent == null)
			{
				return;
			}
			this.startedShaking = false;
			this.cameraShakeComponent.StopShake();
		}

		public ScreenShakeType curShakeType;

		public bool animatedCamera;

		public Vector3 shakeDir;

		private CameraShakeComponent cameraShakeComponent;

		private bool startedShaking;

		private PlayableDirector director;
	}
}
