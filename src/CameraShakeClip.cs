/*
 * Timeline clip asset that holds camera shake settings and copies them into a new
 * CameraShakeBehaviour each time a playable is created.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Reptile
{
	[Serializable]
	public class CameraShakeClip : PlayableAsset, ITimelineClipAsset
	{
		public ClipCaps clipCaps
		{
			get
			{
				return ClipCaps.None;
			}
		}

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			return ScriptPlayable<CameraShakeBehaviour>.Create(graph, new CameraShakeBehaviour
			{
				curShakeType = this.curShakeType,
				animatedCamera = this.animatedCamera,
				shakeDir = this.shakeDir
			}, 0);
		}

		public ScreenShakeType curShakeType;

		/// <summary>
		/// By default the shake is upward and applied to an animated camera.
		/// </summary>
		public Vector3 shakeDir = Vector3.up;

		public bool animatedCamera = true;
	}
}
