/*
 * Timeline track that holds only FadeClip clips, with a fixed editor tint.
 */
using UnityEngine.Timeline;

namespace Reptile
{
	[TrackColor(0.855f, 0.903f, 0.87f)]
	[TrackClipType(typeof(FadeClip))]
	public class FadeTrack : TrackAsset
	{
	}
}
