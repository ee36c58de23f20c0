/*
 * Progressable record for a stage transition, saved as a version int, the inherited uid, and the
 * active and entry-allowed flags. Read keeps the stored version and fills the fields only when
 * that version is 0 or later.
 */
using System.IO;
using UnityEngine;

namespace Reptile
{
	public class StageTransitionProgress : ProgressableData
	{
		public StageTransitionProgress()
		{
			this.progressableType = Reptile.ProgressableType.STAGE_TRANSITION_PROGRESS;
		}
		
		public override void Write(BinaryWriter writer)
		{
			writer.Write(STAGE_TRANSITION_PROGRESS_VERSION);
			writer.Write(this.uid);
			writer.Write(this.isActive);
			writer.Write(this.allowEntry);
		}

		public override void Read(BinaryReader reader)
		{
			version = reader.ReadInt32();
			if (version >= 0)
			{
				this.uid = reader.ReadString();
				this.isActive = reader.ReadBoolean();
				this.allowEntry = reader.ReadBoolean();
			}
		}

		private const int STAGE_TRANSITION_PROGRESS_VERSION = 0;

		public int version;
		public bool isActive;
		public bool allowEntry;
	}
}
