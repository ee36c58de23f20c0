/*
 * Holds one save slot's progress (story position, stage and character records, ability locks,
 * unlockables, fortune, email, dance and highscore data) and serializes it as a versioned binary
 * record. Write always emits the newest layout: a base block, a per-stage graffiti-achievement
 * block, the bomb-eater highscore, then a per-stage object-progress block, with each per-stage
 * record keyed by stage name. Read consumes the base block and each later block only when the
 * stored version reaches it, merging stage and character records into the fixed arrays the
 * constructor built. The character lock and unlock methods save the current slot through the save
 * manager as soon as they change it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Reptile.Phone;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Reptile
{
	public class SaveSlotData : ISaveable
	{
		public Stage CurrentStage
		{
			get
			{
				// Stages are held as name strings; the setter stores the enum name and the getter
				// converts it back through Utility.SceneNameToStage.
				return Utility.SceneNameToStage(this.currentStageName);
			}
			set
			{
				this.currentStageName = value.ToString();
			}
		}

		public Stage LastStage
		{
			get
			{
				return Utility.SceneNameToStage(this.lastStageName);
			}
			set
			{
				this.lastStageName = value.ToString();
			}
		}

		public bool HasRespawnSaved(Stage stage)
		{
			// A zero respawn position counts as nothing saved, and the check only succeeds for the
			// stage the slot is currently on.
			return this.CurrentStage == stage && stage != Stage.NONE && stage != Stage.MAX && this.GetStageProgress(stage).respawnPos != Vector3.zero;
		}

		public Vector3 GetStageRespawnPosition(Stage stage)
		{
			// GetStageProgress returns null for NONE or a stage with no entry, so callers must
			// pass a stage that has one.
			return this.GetStageProgress(stage).respawnPos;
		}

		public Vector3 GetStageRespawnRotation(Stage stage)
		{
			return this.GetStageProgress(stage).respawnRot;
		}

		public Story.ObjectiveID CurrentStoryObjective
		{
			get
			{
				return this.currentStoryObjective;
			}
			set
			{
				this.currentStoryObjective = value;
			}
		}

		public SaveSlotData()
		{
			// Entry i is created for (Stage)i, so each index equals its stage value; the
			// achievement methods below index the array directly by (int)stage and depend on this.
			this.totalStageProgress = new StageProgress[14];
			for (int i = 0; i < this.totalStageProgress.Length; i++)
			{
				Stage stageID = (Stage)i;
				this.totalStageProgress[i] = new StageProgress(stageID);
			}
			
			// Likewise entry j is created for (Characters)j.
			this.totalCharacterProgress = new CharacterProgress[26];
			for (int j = 0; j < this.totalCharacterProgress.Length; j++)
			{
				Characters character = (Characters)j;
				this.totalCharacterProgress[j] = new CharacterProgress(character);
			}
		}
		
		public void Write(BinaryWriter writer)
		{
			writer.Write(PROGRESS_DATA_SAVE_VERSION);
			writer.Write(this.saveSlotId);
			writer.Write(this.lastStageName);
			writer.Write(this.currentStageName);
			writer.Write(this.currentCharacter.ToString());
			writer.Write(this.currentStoryObjective.ToString());
			writer.Write(this.characterSelectLocked);
			writer.Write(this.boostAbilityLocked);
			writer.Write(this.boostpackLocked);
			writer.Write(this.phoneLocked);
			writer.Write(this.spraycanLocked);
			writer.Write(this.fortuneAppLocked);
			writer.Write(this.cameraAppLocked);
			writer.Write(this.switchToEquippedMovestyleLocked);
			writer.Write(this.taxiLocked);
			writer.Write(this.lastFortuneWasRare);
			// DateTime values are stored as raw ticks and rebuilt with new DateTime(ticks) on
			// load.
			writer.Write(this.fortuneLastCrack.Ticks);
			writer.Write(this.lastFortune);
			writer.Write(this.emailIndexTable.Count);
			foreach (KeyValuePair<string, int> emailIndexEntry in this.emailIndexTable)
			{
				writer.Write(emailIndexEntry.Key);
				writer.Write(emailIndexEntry.Value);
			}
			
			// Each per-stage block below also writes one record for every entry, so all three
			// stage blocks have the same count.
			writer.Write(this.totalStageProgress.Length);
			for (int i = 0; i < this.totalStageProgress.Length; i++)
			{
				this.totalStageProgress[i].Write(writer);
			}
			
			writer.Write(this.unlockables.Count);
			for (int j = 0; j < this.unlockables.Count; j++)
			{
				this.unlockables[j].Write(writer);
			}
			
			writer.Write(this.totalCharacterProgress.Length);
			for (int k = 0; k < this.totalCharacterProgress.Length; k++)
			{
				this.totalCharacterProgress[k].Write(writer);
			}
			
			writer.Write(this.maxWantedStars);

			// Set to the local time of this save, overwriting whatever value was loaded.
			this.lastTimePlayed = DateTime.Now;
			writer.Write(this.lastTimePlayed.Ticks);

			writer.Write(this.crimeCount);

			// The dance flags have no count prefix; Read fills an array of its own length, so the
			// array must stay six long or the following data misaligns.
			for (int k = 0; k < this.dancesUnlocked.Length; k++)
			{
				writer.Write(this.dancesUnlocked[k]);
			}

			for (int l = 0; l < this.totalStageProgress.Length; l++)
			{
				writer.Write(this.totalStageProgress[l].stageID.ToString());
				this.totalStageProgress[l].WriteVersionTwo(writer);
			}

			writer.Write(this.bombEaterHighscore);

			for (int m = 0; m < this.totalStageProgress.Length; m++)
			{
				// Records in this block hold only each stage's ObjectProgress extension data, in
				// the order of that stage's progressables.
				writer.Write(this.totalStageProgress[m].stageID.ToString());
				this.totalStageProgress[m].WriteVersionThree(writer);
			}
		}

		public void Read(BinaryReader reader)
		{
			int version = reader.ReadInt32();
			if (version >= 0)
			{
				this.saveSlotId = reader.ReadInt32();
				this.lastStageName = reader.ReadString();
				this.currentStageName = reader.ReadString();
				
				string name = reader.ReadString();
				// Unlike stage names, character and objective names go through Enum.Parse, which
				// throws on an unknown name and aborts the load.
				this.currentCharacter = (Characters)Enum.Parse(typeof(Characters), name);
				
				string objectiveName = reader.ReadString();
				this.currentStoryObjective = (Story.ObjectiveID)Enum.Parse(typeof(Story.ObjectiveID), objectiveName);
				
				this.characterSelectLocked = reader.ReadBoolean();
				this.boostAbilityLocked = reader.ReadBoolean();
				this.boostpackLocked = reader.ReadBoolean();
				this.phoneLocked = reader.ReadBoolean();
				this.spraycanLocked = reader.ReadBoolean();
				this.fortuneAppLocked = reader.ReadBoolean();
				this.cameraAppLocked = reader.ReadBoolean();
				this.switchToEquippedMovestyleLocked = reader.ReadBoolean();
				this.taxiLocked = reader.ReadBoolean();
				this.lastFortuneWasRare = reader.ReadBoolean();
				this.fortuneLastCrack = new DateTime(reader.ReadInt64());
				this.lastFortune = reader.ReadInt32();
				
				int cnt = reader.ReadInt32();
				// A fresh dictionary replaces the current one; Dictionary.Add throws if the stream
				// repeats a key.
				this.emailIndexTable = new Dictionary<string, int>();
				for (int i = 0; i < cnt; i++)
				{
					string key = reader.ReadString();
					int value = reader.ReadInt32();
					this.emailIndexTable.Add(key, value);
				}

				// stageRecordCount is kept because the version 1 and version 3 blocks hold one record per stage
				// entry written here.
				int stageRecordCount = reader.ReadInt32();
				for (int i = 0; i < stageRecordCount; i++)
				{
					// Each record is read in full before matching, then replaces the
					// constructor-made entry with the same stageID in place, keeping index equal
					// to stage; a record with no matching entry is read and dropped.
					StageProgress readStageProgressFromReader = new StageProgress();
					readStageProgressFromReader.Read(reader);

					for (int j = 0; j < this.totalStageProgress.Length; j++)
					{
						if (this.totalStageProgress[j].stageID == readStageProgressFromReader.stageID)
						{
							this.totalStageProgress[j] = readStageProgressFromReader;
							break;
						}
					}
				}

				int unlockableCount = reader.ReadInt32();
				for (int i = 0; i < unlockableCount; i++)
				{
					// The empty uid is a placeholder that Read overwrites from the stream; loaded
					// entries are appended to unlockables.
					UnlockableSaveData unlockableSaveData = new UnlockableSaveData(string.Empty);
					unlockableSaveData.Read(reader);
					this.unlockables.Add(unlockableSaveData);
				}

				int characterRecordCount = reader.ReadInt32();
				for (int i = 0; i < characterRecordCount; i++)
				{
					// Merged like the stage records: matched by character, and unmatched records
					// are discarded.
					CharacterProgress readCharacterProgress = new CharacterProgress();
					readCharacterProgress.Read(reader);

					for (int j = 0; j < this.totalCharacterProgress.Length; j++)
					{
						if (this.totalCharacterProgress[j].character == readCharacterProgress.character)
						{
							this.totalCharacterProgress[j] = readCharacterProgress;
							break;
						}
					}
				}
				this.maxWantedStars = reader.ReadSingle();
				this.lastTimePlayed = new DateTime(reader.ReadInt64());

				this.crimeCount = reader.ReadInt32();

				for (int i = 0; i < this.dancesUnlocked.Length; i++)
				{
					this.dancesUnlocked[i] = reader.ReadBoolean();
				}

				if (version >= 1)
				{
					// Version-1 block: for each record counted above, a stage-name string and one
					// bool.
					for (int i = 0; i < stageRecordCount; i++)
					{
						StageProgress stageProgress = this.ReadStageProgress(reader);

						if (stageProgress != null)
						{
							stageProgress.ReadVersionTwo(reader);
						}
						else
						{
							// if the stage progress is null then just read the boolean and discard its value
							bool dummyBool = reader.ReadBoolean();
						}
					}
				}

				if (version >= 2)
				{
					// Saves older than version 2 keep the default highscore of -1.
					this.bombEaterHighscore = reader.ReadInt32();
				}

				if (version >= 3)
				{
					// Version-3 block: a stage-name string plus that stage's object-progress data;
					// ReadVersionThree itself reads nothing when the stage's own record version is
					// below 3.
					for (int i = 0; i < stageRecordCount; i++)
					{
						StageProgress stageProgress = this.ReadStageProgress(reader);

						if (stageProgress != null)
						{
							stageProgress.ReadVersionThree(reader);
						}
						else
						{
							// if the stage progress is null then just read the object progression datas and discard its value
							SaveDataUtility.ConsumeStageProgressVersionThree(reader);
						}
					}
				}
			}
		}

		public void SetCurrentStageProgress(Stage stage)
		{
			// For NONE or an unknown stage this leaves currentStageProgress null, the same state
			// InvalidateCurrentStageProgress produces.
			this.currentStageProgress = this.GetStageProgress(stage);
		}

		public void InvalidateCurrentStageProgress()
		{
			this.currentStageProgress = null;
		}

		public StageProgress GetStageProgress(Stage stage)
		{
			StageProgress result = null;
			// NONE returns null immediately; any other stage without an entry also yields null
			// after the full scan.
			if (stage != Stage.NONE)
			{
				for (int i = 0; i < this.totalStageProgress.Length; i++)
				{
					if (this.totalStageProgress[i].stageID == stage)
					{
						result = this.totalStageProgress[i];
						break;
					}
				}
			}
			return result;
		}

		public StageProgress[] GetAllStageProgress()
		{
			// Returns the array itself, so changes made through it alter this slot's saved data.
			return this.totalStageProgress;
		}

		public void SetupStoryCharactersLocked()
		{
			// Locks every character except the three listed; those three keep whatever unlocked
			// state they already had. The slot is then saved.
			for (int i = 0; i < this.totalCharacterProgress.Length; i++)
			{
				if (this.totalCharacterProgress[i].character != Characters.metalHead && 
				    this.totalCharacterProgress[i].character != Characters.blockGuy && 
				    this.totalCharacterProgress[i].character != Characters.spaceGirl)
				{
					this.totalCharacterProgress[i].unlocked = false;
				}
			}

			Core.Instance.SaveManager.SaveCurrentSaveSlot();
		}

		public void UnlockCharacter(Characters character)
		{
			for (int i = 0; i < this.totalCharacterProgress.Length; i++)
			{
				if (this.totalCharacterProgress[i].character == character)
				{
					this.totalCharacterProgress[i].unlocked = true;
				}
			}

			// Saves immediately, unlike UnlockDance, which only changes memory.
			Core.Instance.SaveManager.SaveCurrentSaveSlot();
		}

		public void LockCharacter(Characters character)
		{
			for (int i = 0; i < this.totalCharacterProgress.Length; i++)
			{
				if (this.totalCharacterProgress[i].character == character)
				{
					this.totalCharacterProgress[i].unlocked = false;
				}
			}

			Core.Instance.SaveManager.SaveCurrentSaveSlot();
		}

		public void UnlockDance(Dances dance)
		{
			// Dances values are indices into dancesUnlocked; an index of 6 or more throws
			// IndexOutOfRangeException.
			this.dancesUnlocked[(int)dance] = true;
		}

		public void UnlockDance(int num)
		{
			this.dancesUnlocked[num] = true;
		}

		public CharacterProgress GetCharacterProgress(Characters character)
		{
			if (character == Characters.NONE)
			{
				return null;
			}

			for (int i = 0; i < this.totalCharacterProgress.Length; i++)
			{
				if (this.totalCharacterProgress[i].character == character)
				{
					return this.totalCharacterProgress[i];
				}
			}
			return null;
		}

		public StageProgress GetCurrentStageProgress()
		{
			return currentStageProgress;
		}

		public UnlockableSaveData GetUnlockableDataByUid(string uid)
		{
			// Never returns null: an unknown uid gets a new unseen, locked entry that is added to
			// the list and saved with the slot.
			int index = this.unlockables.FindIndex((UnlockableSaveData unlockable) => unlockable.Uid.Equals(uid));

			UnlockableSaveData unlockableData = null;
			if (index >= 0)
			{
				unlockableData = this.unlockables[index];
			}
			else
			{
				unlockableData = new UnlockableSaveData(uid);
				this.unlockables.Add(unlockableData);
			}
			return unlockableData;
		}

		// graffiti bombed achievements
		internal void UnlockGraffitiBombedAchievementLocallyForStage(Stage stage)
		{
			// Indexing by (int)stage works because the constructor placed each stage at its own
			// value's index.
			this.totalStageProgress[(int)stage].graffitiBombedAchievementUnlocked = true;
		}

		internal bool IsGraffitiBombedAchievementLocallyUnlocked(Stage stage)
		{
			return this.totalStageProgress[(int)stage].graffitiBombedAchievementUnlocked;
		}

		// all-at-once check for the graffiti bombed achievements.
		internal bool HasAllGraffitiBombedAchievementsLocally(Stage[] stagesToCheck)
		{
			int totalCount = 0;
			for (int i = 0; i < stagesToCheck.Length; i++)
			{
				int stageIndex = (int)stagesToCheck[i];
				// Convert.ToInt32 turns each flag into 1 or 0; for example, three stages with two
				// unlocked give 2 >= 3, which is false, while an empty array gives 0 >= 0, which
				// is true.
				totalCount += Convert.ToInt32(this.totalStageProgress[stageIndex].graffitiBombedAchievementUnlocked);
			}

			return totalCount >= stagesToCheck.Length;
		}
		
		// finds the corresponding StageProgress to the data block being read without the uncertainty of a potentially random order
		private StageProgress ReadStageProgress(BinaryReader reader)
		{
			string stageID = reader.ReadString();
			Stage stage = Stage.NONE;
			// An unparsable name falls back to NONE; the scan then returns whichever entry has
			// NONE as its stageID, or null if none does.
			if (!Enum.TryParse(stageID, out stage))
			{
				stage = Stage.NONE;
			}

			StageProgress readStageProgressFromReader = null;
			for (int j = 0; j < this.totalStageProgress.Length; j++)
			{
				if (this.totalStageProgress[j].stageID == stage)
				{
					readStageProgressFromReader = this.totalStageProgress[j];
					break;
				}
			}

			return readStageProgressFromReader;
		}

        #region fields
        /// <summary>
        /// Write emits every block unconditionally, so raising this needs a matching
        /// version-guarded block in Read.
        /// </summary>
        private const int PROGRESS_DATA_SAVE_VERSION = 3;

        public int saveSlotId;

        private StageProgress[] totalStageProgress;

		private CharacterProgress[] totalCharacterProgress;

		private List<UnlockableSaveData> unlockables = new List<UnlockableSaveData>();

		private StageProgress currentStageProgress;

		private Story.ObjectiveID currentStoryObjective;

		/// <summary>
		/// A fresh slot reports Prelude as its current stage and NONE as its last stage.
		/// </summary>
		private string lastStageName = Stage.NONE.ToString();

		private string currentStageName = Stage.Prelude.ToString();

		public Characters currentCharacter = Characters.headMan;

        // - locks
        public bool characterSelectLocked;

        public bool boostAbilityLocked;

        public bool boostpackLocked;

        public bool phoneLocked;

        public bool spraycanLocked;

        public bool fortuneAppLocked;

        public bool cameraAppLocked;

        public bool switchToEquippedMovestyleLocked;

        public bool taxiLocked;


        public bool lastFortuneWasRare;

        public DateTime fortuneLastCrack = DateTime.MinValue;

        public int lastFortune;

        public Dictionary<string, int> emailIndexTable = new Dictionary<string, int>();

        public float maxWantedStars = 3f;

        public DateTime lastTimePlayed = DateTime.MinValue;

		public int crimeCount;
		
		/// <summary>
		/// Index 0 (CROSSED_ARMS) starts unlocked; the six entries line up with the Dances values.
		/// </summary>
		public bool[] dancesUnlocked = new bool[6] { true, false, false, false, false, false };

        public int bombEaterHighscore = -1;
        #endregion
    }

	public enum Dances
	{
		CROSSED_ARMS = 0,
		WINDMILLBOOGIE = 1,
		FINGERTUT = 2,
		TOEBACKROCK = 3,
		STRIKEAPOSE = 4,
		BLOCKHEADSWAY = 5
	}
}
