/*
 * Remembers which save slot is current, stored as a version int then the slot index; NO_SAVE_SLOT
 * (-1) means none is set.
 */
using System.IO;
using UnityEngine;

namespace Reptile
{
	public class SaveSettingsData : ISaveable
	{
		public void Write(BinaryWriter writer)
		{
			writer.Write(SAVE_SETTINGS_VERSION);
			writer.Write(this.currentSaveSlot);
		}

		public void Read(BinaryReader reader)
		{
			int version = reader.ReadInt32();
			if (version >= 0)
			{
				this.currentSaveSlot = reader.ReadInt32();
			}
		}

		private const int SAVE_SETTINGS_VERSION = 0;

		public int currentSaveSlot = NO_SAVE_SLOT;

		public const int NO_SAVE_SLOT = -1;
	}
}
