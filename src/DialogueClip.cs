/*
 * Timeline clip asset that resolves its exposed AudioSource through the graph's resolver, stores
 * it on the DialogueBehaviour template and then creates the playable from that template.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Reptile
{
	[Serializable]
	public class DialogueClip : PlayableAsset, ITimelineClipAsset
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
			this.template.audioSource = this.exposedAudioSource.Resolve(graph.GetResolver());
			return ScriptPlayable<DialogueBehaviour>.Create(graph, this.template, 0);
		}

		public ExposedReference<AudioSource> exposedAudioSource;

		public DialogueBehaviour template = new DialogueBehaviour();
	}
}
