/*
 * Declares the outfit switch Timeline track, which holds OutfitSwitchClip clips and binds to a
 * CharacterVisual.
 */
namespace Reptile
{
	[UnityEngine.Timeline.TrackColor(0.21f, 0.32f, 0.87f)]
	[UnityEngine.Timeline.TrackClipType(typeof(OutfitSwitchClip))]
	[UnityEngine.Timeline.TrackBindingType(typeof(CharacterVisual))]
	public class OutfitSwitchTrack : UnityEngine.Timeline.TrackAsset
	{
	}
}
