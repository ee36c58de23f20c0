/*
 * Saved state of one unlockable, keyed by uid: whether it has been seen and whether it is
 * unlocked. It writes no version number, only the uid string and two booleans, so adding a field
 * changes how every record after it in the save is read.
 */
using System.IO;

namespace Reptile
{
	public class UnlockableSaveData : ISaveable
	{
		public string Uid
		{
			get
			{
				return this.uid;
			}
		}

		public bool HasSeen
		{
			get
			{
				return this.hasSeen;
			}
			set
			{
				this.hasSeen = value;
			}
		}

		public bool IsUnlocked
		{
			get
			{
				return this.isUnlocked;
			}
			set
			{
				this.isUnlocked = value;
			}
		}

		public UnlockableSaveData(string uID)
		{
			this.uid = uID;
		}

		public void Write(BinaryWriter writer)
		{
			writer.Write(this.uid);
			writer.Write(this.hasSeen);
			writer.Write(this.isUnlocked);
		}

		public void Read(BinaryReader reader)
		{
			this.uid = reader.ReadString();
			this.hasSeen = reader.ReadBoolean();
			this.isUnlocked = reader.ReadBoolean();
		}
		
		private string uid = string.Empty;

		private bool hasSeen;

		private bool isUnlocked;
	}
}
