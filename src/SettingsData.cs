/*
 * Bundles gameplay, video, audio and input settings into one versioned record. Write emits each
 * part in that fixed order, followed by the input GUID block, and Read consumes them in the same
 * order. isNew starts true and becomes false once any stored record is read, even one with a
 * negative version.
 */
using System.IO;
using UnityEngine;

namespace Reptile
{
	public class SettingsData : ISaveable
	{
		public SettingsData()
		{
			this.gameplaySettings = new GameplaySettings();
			this.videoSettings = new VideoSettings();
			this.audioSettings = new AudioSettings();
			this.inputSettings = new InputSettings();
		}

		public void Write(BinaryWriter writer)
		{
			writer.Write(SETTINGS_SAVE_VERSION);
			this.gameplaySettings.Write(writer);
			this.videoSettings.Write(writer);
			this.audioSettings.Write(writer);
			this.inputSettings.Write(writer);
			this.inputSettings.WriteVersionOne(writer);
		}

		public void Read(BinaryReader reader)
		{
			int version = reader.ReadInt32();
			this.isNew = false;
			if (version >= 0)
			{
				this.gameplaySettings.Read(reader);
				this.videoSettings.Read(reader);
				this.audioSettings.Read(reader);
				this.inputSettings.Read(reader);
			}
			if (version >= 1)
			{
				// Must follow inputSettings.Read, which stores the version this GUID block check
				// depends on.
				this.inputSettings.ReadVersionOne(reader);
			}
		}

		public void ResetVideoSettings()
		{
			this.videoSettings = new VideoSettings();
		}

		private const int SETTINGS_SAVE_VERSION = 1;

		public GameplaySettings gameplaySettings;

		public VideoSettings videoSettings;

		public AudioSettings audioSettings;

		public InputSettings inputSettings;

		public bool isNew = true;
	}
}
