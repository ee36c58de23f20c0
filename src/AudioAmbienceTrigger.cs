/*
 * Stores two ambience clip IDs, from and to, each tagged with AudioClipFilter on the sfxCollection
 * constant.
 */
using UnityEngine;

namespace Reptile
{
	public class AudioAmbienceTrigger : MonoBehaviour
	{
		public const SfxCollectionID sfxCollection = SfxCollectionID.AmbienceSfx;

		[AudioClipFilter("sfxCollection")]
		public AudioClipID from;
	
		[AudioClipFilter("sfxCollection")]
		public AudioClipID to;
	}
}
