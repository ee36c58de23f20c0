/*
 * Timeline track that holds only DialogueClip clips, with a fixed editor tint.
 */
using UnityEngine.Timeline;

namespace Reptile
{
	[TrackClipType(typeof(DialogueClip))]
	[TrackColor(0.655f, 0.23f, 0.47f)]
	public class DialogueTrack : TrackAsset
	{
	}
}
