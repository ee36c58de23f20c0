/*
 * Declares a Timeline track that holds CameraShakeClip clips and binds to a CameraShakeComponent.
 */
namespace Reptile
{
	[UnityEngine.Timeline.TrackColor(0.855f, 0.903f, 0.87f)]
	[UnityEngine.Timeline.TrackClipType(typeof(CameraShakeClip))]
	[UnityEngine.Timeline.TrackBindingType(typeof(CameraShakeComponent))]
	public class CameraShakeTrack : UnityEngine.Timeline.TrackAsset
	{
	}
}
