/*
 * Plays gameplay sound effects when a non-player character's animations fire events. Init must run
 * first: it adds a fully 3D AudioSource to this object and caches the audio manager. Every play
 * method then passes both to PlaySfxGameplay, together with a sound collection, a clip ID and a
 * final value of either 0 or 0.05.
 */
using System;
using UnityEngine;

namespace Reptile;

public class NonPlayerAnimationEventRelay : MonoBehaviour
{
	private AudioSource audioSource;

	private AudioManager audioManager;

	public void Init()
	{
		// A spatialBlend of 1 makes the source fully 3D, so how the sound is heard depends on this
		// object's position.
		audioSource = base.gameObject.AddComponent<AudioSource>();
		audioSource.spatialBlend = 1f;
		audioManager = Core.Instance.AudioManager;
	}

	/// <summary>
	/// The event string is parsed into AudioClipID without regard to case, so "Footstep" and
	/// "footstep" name the same clip. A name that matches no member makes Enum.Parse throw.
	/// </summary>
	public void PlaySound(string soundName)
	{
		audioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, (AudioClipID)Enum.Parse(typeof(AudioClipID), soundName, ignoreCase: true), audioSource, 0f);
	}

	public void PlaySoundMoveStyle(string soundName)
	{
		audioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, (AudioClipID)Enum.Parse(typeof(AudioClipID), soundName, ignoreCase: true), audioSource, 0f);
	}

	public void PlaySoundRandomPitch(string soundName)
	{
		// This matches PlaySound except that the last argument is 0.05 instead of 0.
		audioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, (AudioClipID)Enum.Parse(typeof(AudioClipID), soundName, ignoreCase: true), audioSource, 0.05f);
	}

	public void PlayRandomSound(string soundName)
	{
		audioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, (AudioClipID)Enum.Parse(typeof(AudioClipID), soundName, ignoreCase: true), audioSource, 0f);
	}

	public void PlayRandomSoundMoveStyle(string soundName)
	{
		audioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, (AudioClipID)Enum.Parse(typeof(AudioClipID), soundName, ignoreCase: true), audioSource, 0f);
	}

	public void PlayRandomSoundRandomPitch(string soundName)
	{
		audioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, (AudioClipID)Enum.Parse(typeof(AudioClipID), soundName, ignoreCase: true), audioSource, 0.05f);
	}

	public void PlayFootstepSound()
	{
		// The fixed-clip methods take no string. Each one chooses its own movement-style
		// collection and passes 0.05 as the last argument.
		audioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_0_Default, AudioClipID.footstep, audioSource, 0.05f);
	}

	public void PlayPedalLeftSound()
	{
		audioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_1_BMX, AudioClipID.pedalLeft, audioSource, 0.05f);
	}

	public void PlayPedalRightSound()
	{
		audioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_1_BMX, AudioClipID.pedalRight, audioSource, 0.05f);
	}

	public void PlayPedalLeftShortSound()
	{
		audioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_1_BMX, AudioClipID.pedalLeft, audioSource, 0.05f);
	}

	public void PlayPedalRightShortSound()
	{
		audioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_1_BMX, AudioClipID.PedalRightShort, audioSource, 0.05f);
	}

	public void PlayStrideLeftSound()
	{
		audioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_3_Inline, AudioClipID.strideLeft, audioSource, 0.05f);
	}

	public void PlayStrideRightSound()
	{
		audioManager.PlaySfxGameplay(SfxCollectionID.MoveStyle_3_Inline, AudioClipID.strideRight, audioSource, 0.05f);
	}
}
