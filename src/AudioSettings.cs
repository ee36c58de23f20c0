/*
 * Stores master, music and sound-effect volumes, each defaulting to 0.5, and round-trips them
 * through a binary save stream as a version int followed by three floats.
 */
using System.IO;
using UnityEngine;

namespace Reptile
{
	public class AudioSettings : ISaveable
	{
		public void Write(BinaryWriter writer)
		{
			writer.Write(AUDIO_SETTINGS_VERSION);
			writer.Write(this.masterVolume);
			writer.Write(this.musicVolume);
			writer.Write(this.sfxVolume);
		}

		public void Read(BinaryReader reader)
		{
			// Any non-negative version reads all three floats, so a negative version leaves the
			// defaults untouched.
			int version = reader.ReadInt32();
			if (version >= 0)
			{
				this.masterVolume = reader.ReadSingle();
				this.musicVolume = reader.ReadSingle();
				this.sfxVolume = reader.ReadSingle();
			}
		}

		private const int AUDIO_SETTINGS_VERSION = 0;

		public float masterVolume = 0.5f;

		public float musicVolume = 0.5f;

		public float sfxVolume = 0.5f;
	}
}
