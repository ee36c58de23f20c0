/*
 * Stores an ambience clip ID, a noneIsSilence flag and a priority limited to 1-5 in the Inspector.
 */
using UnityEngine;

namespace Reptile
{
	public class AudioAmbienceZone : MonoBehaviour
	{
		[AudioClipFilter("sfxCollection")]
		public AudioClipID ambienceClip;

		public bool noneIsSilence;

		public const SfxCollectionID sfxCollection = SfxCollectionID.AmbienceSfx;

		[Range(1, 5)] public int priority = 1;
	}
}
