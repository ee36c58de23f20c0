/*
 * Holds language, camera inversion, aim sensitivity and rumble choices and serializes them as a
 * versioned record: the language as its enum name, then the fields added in version 1. Read
 * accepts older streams by reading each field group only when the stored version reaches it.
 */
using System;
using System.IO;
using UnityEngine;

namespace Reptile
{
	public class GameplaySettings : ISaveable
	{
		public void Write(BinaryWriter writer)
		{
			writer.Write(GAMEPLAY_SETTINGS_VERSION);
			writer.Write(currentLanguage.ToString());
			writer.Write(this.invertY);
			writer.Write(this.aimSensitivity);
			writer.Write(this.rumble);
		}

		public void Read(BinaryReader reader)
		{
			int version = reader.ReadInt32();
			if (version >= 0)
			{
				// An unrecognised language name keeps the current value rather than failing the
				// load.
				if (Enum.TryParse<SystemLanguage>(reader.ReadString(), out SystemLanguage language))
				{
					this.currentLanguage = language;
				}
			}

			// Version 0 records end after the language string, so for them these three fields keep
			// their defaults.
			if (version >= 1)
			{
				this.invertY = reader.ReadBoolean();

				this.aimSensitivity = reader.ReadSingle();

				this.rumble = reader.ReadBoolean();
			}
		}

		private const int GAMEPLAY_SETTINGS_VERSION = 1;

		public SystemLanguage currentLanguage = SystemLanguage.English;

		public bool invertY;

		public float aimSensitivity = DEFAULT_AIM_SENSITIVITY;

		public bool frameRateLock;

		public bool rumble = true;

		public const bool DEFAULT_RUMBLE_SETTING = true;

		public const float DEFAULT_AIM_SENSITIVITY = 0.5f;

		public const bool DEFAULT_INVERT_Y_AXIS_SETTING = false;
		
		public const bool DEFAULT_FRAME_RATE_LOCK_SETTING = false;
	}
}
