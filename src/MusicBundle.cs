/*
 * Editor-creatable asset that only holds a serialized array of music clips.
 */
using UnityEngine;

namespace Reptile
{
	[CreateAssetMenu(fileName = "MusicBundle", menuName = "Reptile/Audio/Music/Music Bundle")]
	public class MusicBundle : ScriptableObject
	{
		[SerializeField]
		public AudioClip[] musicClips;
	}
}
