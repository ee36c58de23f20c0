/*
 * Tracks one stage's progress (reputation, visit, combo, police, map, taxi and crew state, a
 * respawn pose and a list of per-object progressable records) and serializes it. Read takes the
 * base fields for version 0 and the rest for version 1 or later, and keeps the stored version. Two
 * extensions are written separately by SaveSlotData: the graffiti-bombed flag, and extra
 * ObjectProgress data, which can only be read back after Read has rebuilt the progressables list
 * in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Reptile
{ 
	public class StageProgress : ISaveable
	{
		public bool IsFirstVisitToStage
		{
			// True until any progressable record exists, regardless of alreadyVisited.
			get { return this.progressables.Count <= 0; }
		}

		/// <summary>
		/// Used when loading; stageID stays NONE until Read parses it.
		/// </summary>
		public StageProgress()
		{
			
		}

		public StageProgress(Stage stageID)
		{
			this.stageID = stageID;
		}

		public void Write(BinaryWriter writer)
		{
			writer.Write(STAGE_PROGRESS_VERSION);
			writer.Write(this.stageID.ToString());
			writer.Write(this.reputation);
			writer.Write(this.alreadyVisited);
			writer.Write(this.progressables.Count);
			for (int i = 0; i < this.progressables.Count; i++)
			{
				// Each record is prefixed with its type as an int so Read can create the right
				// subclass through ProgressableDataFactory before reading its data.
				writer.Write((int)this.progressables[i].ProgressableType);
				this.progressables[i].Write(writer);
			}
			writer.Write(this.highestCombo);

			writer.Write(this.policeAllowed);
			writer.Write(this.mapFound);
			writer.Write(this.taxiFound);
			writer.Write(this.crewCounter);

			// Respawn position and rotation are each stored as three floats in x, y, z order.
			writer.Write(respawnPos.x);
			writer.Write(respawnPos.y);
			writer.Write(respawnPos.z);
			writer.Write(respawnRot.x);
			writer.Write(respawnRot.y);
			writer.Write(respawnRot.z);
		}

		internal void WriteVersionTwo(BinaryWriter writer)
		{
			writer.Write(this.graffitiBombedAchievementUnlocked);
		}

		public void Read(BinaryReader reader)
		{
			// Stored so ReadVersionThree can skip stages whose main record predates the
			// object-progress extension.
			version = reader.ReadInt32();
			if (version >= 0)
			{
				string stageID = reader.ReadString();
				// If the name fails to parse, TryParse sets stageID to the enum's default value,
				// and SaveSlotData's merge then matches on that value.
				Enum.TryParse(stageID, out this.stageID);
				
				this.reputation = reader.ReadInt32();
				this.alreadyVisited = reader.ReadBoolean();
				int progressableCount = reader.ReadInt32();
				for (int i = 0; i < progressableCount; i++)
				{
					ProgressableData progressableData = ProgressableDataFactory.Create((ProgressableType)reader.ReadInt32());
					progressableData.Read(reader);
					// Records are appended to the existing list.
					this.progressables.Add(progressableData);
				}
			}

			// Version-0 records stop after the progressables, leaving these fields at their
			// defaults and respawnPos at zero, which HasRespawnSaved treats as no saved respawn.
			if (version >= 1)
			{
				this.highestCombo = reader.ReadSingle();

				this.policeAllowed = reader.ReadBoolean();
				this.mapFound = reader.ReadBoolean();
				this.taxiFound = reader.ReadBoolean();
				this.crewCounter = reader.ReadInt32();

				this.respawnPos.x = reader.ReadSingle();
				this.respawnPos.y = reader.ReadSingle();
				this.respawnPos.z = reader.ReadSingle();

				this.respawnRot.x = reader.ReadSingle();
				this.respawnRot.y = reader.ReadSingle();
				this.respawnRot.z = reader.ReadSingle();
			}
		}

		internal void ReadVersionTwo(BinaryReader reader)
		{
			this.graffitiBombedAchievementUnlocked = reader.ReadBoolean();
		}

		public void WriteVersionThree(BinaryWriter writer)
		{
			// Only ObjectProgress entries write data here, with no count or uid, so
			// ReadVersionThree depends on the list holding the same entries in the same order.
			for (int i = 0; i < this.progressables.Count; i++)
			{
				if (this.progressables[i].ProgressableType == ProgressableType.OBJECT_PROGRESS)
				{
					((ObjectProgress)this.progressables[i]).WriteVersionOne(writer);
				}
			}
		}

		public void ReadVersionThree(BinaryReader reader)
		{
			// A record loaded below version 3 reads nothing here, and so does an object built by a
			// constructor, whose version is 0.
			if (this.version >= STAGE_PROGRESS_VERSION)
			{
				for (int i = 0; i < this.progressables.Count; i++)
				{
					if (this.progressables[i].ProgressableType == ProgressableType.OBJECT_PROGRESS)
					{
						((ObjectProgress)this.progressables[i]).ReadVersionOne(reader);
					}
				}
			}
		}

		public bool HasProgressableData(string uid)
		{
			return this.progressables.Exists((ProgressableData progressable) => progressable.Uid.Equals(uid));
		}

		public ProgressableData GetProgressableData(string uid)
		{
			// Returns the first record with this uid, or null when it is absent;
			// CreateProgressableData adds records without checking for an existing uid.
			int index = this.progressables.FindIndex((ProgressableData progressable) => progressable.Uid.Equals(uid));
			if (index >= 0)
			{
				return this.progressables[index];
			}
			return null;
		}

		public int GetCollectableCount()
		{
			int collectableCount = 0;
			for (int i = 0; i < this.progressables.Count; i++)
			{
				if (progressables[i].ProgressableType == ProgressableType.COLLECTABLE_PROGRESS)
				{
					collectableCount++;
				}
			}
			return collectableCount;
		}

		public int GetCollectableFoundCount()
		{
			int foundCount = 0;
			for (int i = 0; i < this.progressables.Count; i++)
			{
				// Counts only collectables whose pickedUp is set, while GetCollectableCount counts
				// all of them, so found never exceeds total.
				if (this.progressables[i].ProgressableType == ProgressableType.COLLECTABLE_PROGRESS && ((CollectableProgress)this.progressables[i]).pickedUp)
				{
					foundCount++;
				}
			}
			return foundCount;
		}

		public ProgressableData CreateProgressableData(string uid, ProgressableType progressableType)
		{
			ProgressableData progressableData = null;
			// The new record is added to the list at once, so it is saved with the stage even if
			// the caller changes nothing.
			progressableData = ProgressableDataFactory.Create(progressableType);
			progressableData.Uid = uid;
			this.progressables.Add(progressableData);
			return progressableData;
		}

		public void AddRep(int amount)
		{
			this.reputation += amount;
		}
		
		public void AddCrewCounter()
		{
			this.crewCounter += 1;
		}

		public void SetHighestCombo(float combo)
		{
			// Keeps the larger value: a best of 12 followed by a combo of 8 leaves 12.
			this.highestCombo = Mathf.Max(this.highestCombo, combo);
		}

		public ProgressableData[] GetProgressablesOfType(Type type)
		{
			List<ProgressableData> matches = new List<ProgressableData>();
			for (int i = 0; i < this.progressables.Count; i++)
			{
				// Exact type equality, so subclasses of the given type aren't included.
				if (this.progressables[i].GetType() == type)
				{
					matches.Add(this.progressables[i]);
				}
			}
			return matches.ToArray();
		}

		private const int STAGE_PROGRESS_VERSION = 3;

		public int version;

        public Stage stageID = Stage.NONE;

        private List<ProgressableData> progressables = new List<ProgressableData>();

		public Vector3 respawnPos = Vector3.zero;
		public Vector3 respawnRot = Vector3.zero;

		public int reputation;
		public bool alreadyVisited;

		public float highestCombo;
		public bool policeAllowed;

		public bool mapFound;
		public bool taxiFound;
		public int crewCounter;

		public bool graffitiBombedAchievementUnlocked;
    }
}
