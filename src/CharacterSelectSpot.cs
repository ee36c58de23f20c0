/*
 * Stores whether this character-select spot has been discovered as object progress. ReadFromData
 * and SetDefaultData move the discovered flag between this field and its ObjectProgress record.
 * Discover sets the flag and writes it through at once, and every write also saves the current
 * save slot.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Reptile
{
	public class CharacterSelectSpot : AProgressable
	{
		public override void ReadFromData()
		{
			this.discovered = ((ObjectProgress)this.progressableData).isDiscovered;
		}

		public override void WriteToData()
		{
			((ObjectProgress)this.progressableData).isDiscovered = this.discovered;
			Core.Instance.SaveManager.SaveCurrentSaveSlot();
		}

		public override void SetDefaultData(StageProgress stageProgress)
		{
			this.progressableData = stageProgress.CreateProgressableData(this.uid, ProgressableType.OBJECT_PROGRESS);
			((ObjectProgress)this.progressableData).isDiscovered = this.discovered;
		}

		public void Discover()
		{
			this.discovered = true;
			this.WriteToData();
		}

		public CharacterSelect characterSelectPrefab;

		public bool discovered;
	}
}
