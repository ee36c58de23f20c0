/*
 * On every enable, hands sfxToPlay and this object's AudioSource to the audio manager's looping
 * gameplay sfx call.
 */
using UnityEngine;

namespace Reptile
{
	[RequireComponent(typeof(AudioSource))]
	public class AutoPlayLoop : MonoBehaviour
	{
		private void OnEnable()
		{
			AudioSource source = base.GetComponent<AudioSource>();
			Core.Instance.AudioManager.PlaySfxGameplayLooping(this.sfxToPlay, source, 0f, 0f);
		}

		public SfxClip sfxToPlay;
	}
}
