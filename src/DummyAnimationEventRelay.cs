/*
 * Exposes the same animation event method names as the other relay components, covering sounds and
 * leg and upper-body collider toggles, but every body is empty. Any animation event routed here is
 * received and has no effect.
 */
using UnityEngine;

namespace Reptile;

public class DummyAnimationEventRelay : MonoBehaviour
{
	/// <summary>
	/// Init changes nothing, so calling it before or after the event handlers makes no difference.
	/// </summary>
	public void Init()
	{
	}

	public void PlaySound(AnimationEvent animationEvent)
	{
	}

	public void PlaySoundMoveStyle(AnimationEvent animationEvent)
	{
	}

	public void PlaySoundRandomPitch(AnimationEvent animationEvent)
	{
	}

	public void PlayRandomSound(string soundName)
	{
	}

	public void PlayRandomSoundMoveStyle(string soundName)
	{
	}

	public void PlayRandomSoundRandomPitch(string soundName)
	{
	}

	public void PlayFootstepSound()
	{
	}

	public void PlayPedalLeftSound()
	{
	}

	public void PlayPedalRightSound()
	{
	}

	public void PlayPedalLeftShortSound()
	{
	}

	public void PlayPedalRightShortSound()
	{
	}

	public void PlayStrideLeftSound()
	{
	}

	public void PlayStrideRightSound()
	{
	}

	/// <summary>
	/// The collider toggles also change no state, so no colliders are enabled or disabled.
	/// </summary>
	public void ActivateLeftLegCollider()
	{
	}

	public void DeactivateLeftLegCollider()
	{
	}

	public void ActivateRightLegCollider()
	{
	}

	public void DeactivateRightLegCollider()
	{
	}

	public void ActivateUpperBodyCollider()
	{
	}

	public void DeactivateUpperBodyCollider()
	{
	}
}
