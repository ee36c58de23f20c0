namespace Reptile
{
	/// <summary>
	/// The story's objectives in play order, each with its chapter and the stage it starts in.
	/// A new save slot starts at the first objective.
	/// </summary>
	public static class Story
	{
		public enum ObjectiveID
		{
			NONE = -1,
			museumPt1,
			museumPt2,
			museumPt3,
			museumPt4,
			museumPt5,
			museumPt6,
			museumPt7,
			museumPt8,
			museumPt9,
			museumPt10,
			museumPt11,
			museumPt12,
			museumPt13,
			museumPt14,
			museumPt15,
			museumPt16,
			museumPt17,
			museumPt18,
			museumPt19
		}

		/// <summary>
		/// Numbered as shown to the player; later chapters compare greater.
		/// </summary>
		public enum Chapter
		{
			NONE,
			CHAPTER_1,
			CHAPTER_2,
			CHAPTER_3,
			CHAPTER_4,
			CHAPTER_5,
			CHAPTER_6
		}

		public class ObjectiveInfo
		{
			public ObjectiveID id;
			public Chapter chapter;
			public Stage startStage;

			public ObjectiveInfo(ObjectiveID id, Chapter chapter, Stage startStage)
			{
				this.id = id;
				this.chapter = chapter;
				this.startStage = startStage;
			}
		}

		private static readonly ObjectiveInfo noObjective = new ObjectiveInfo(ObjectiveID.NONE, Chapter.NONE, Stage.NONE);

		/// <summary>
		/// Indexed by (int)ObjectiveID.
		/// </summary>
		private static readonly ObjectiveInfo[] objectives = new ObjectiveInfo[]
		{
			new ObjectiveInfo(ObjectiveID.museumPt1, Chapter.CHAPTER_1, Stage.Prelude),
			new ObjectiveInfo(ObjectiveID.museumPt2, Chapter.CHAPTER_1, Stage.hideout),
			new ObjectiveInfo(ObjectiveID.museumPt3, Chapter.CHAPTER_1, Stage.hideout),
			new ObjectiveInfo(ObjectiveID.museumPt4, Chapter.CHAPTER_1, Stage.downhill),
			new ObjectiveInfo(ObjectiveID.museumPt5, Chapter.CHAPTER_2, Stage.hideout),
			new ObjectiveInfo(ObjectiveID.museumPt6, Chapter.CHAPTER_2, Stage.square),
			new ObjectiveInfo(ObjectiveID.museumPt7, Chapter.CHAPTER_2, Stage.square),
			new ObjectiveInfo(ObjectiveID.museumPt8, Chapter.CHAPTER_3, Stage.hideout),
			new ObjectiveInfo(ObjectiveID.museumPt9, Chapter.CHAPTER_3, Stage.tower),
			new ObjectiveInfo(ObjectiveID.museumPt10, Chapter.CHAPTER_3, Stage.tower),
			new ObjectiveInfo(ObjectiveID.museumPt11, Chapter.CHAPTER_4, Stage.hideout),
			new ObjectiveInfo(ObjectiveID.museumPt12, Chapter.CHAPTER_4, Stage.Mall),
			new ObjectiveInfo(ObjectiveID.museumPt13, Chapter.CHAPTER_4, Stage.Mall),
			new ObjectiveInfo(ObjectiveID.museumPt14, Chapter.CHAPTER_5, Stage.hideout),
			new ObjectiveInfo(ObjectiveID.museumPt15, Chapter.CHAPTER_5, Stage.pyramid),
			new ObjectiveInfo(ObjectiveID.museumPt16, Chapter.CHAPTER_5, Stage.pyramid),
			new ObjectiveInfo(ObjectiveID.museumPt17, Chapter.CHAPTER_6, Stage.hideout),
			new ObjectiveInfo(ObjectiveID.museumPt18, Chapter.CHAPTER_6, Stage.osaka),
			new ObjectiveInfo(ObjectiveID.museumPt19, Chapter.CHAPTER_6, Stage.osaka)
		};

		public static ObjectiveInfo GetObjectiveInfo(ObjectiveID id)
		{
			int index = (int)id;
			return index >= 0 && index < objectives.Length ? objectives[index] : noObjective;
		}

		public static ObjectiveInfo GetObjectiveInfo(SaveSlotData saveSlotData)
		{
			return GetObjectiveInfo(saveSlotData.CurrentStoryObjective);
		}

		/// <summary>
		/// The current save slot's objective; with no slot, no objective.
		/// </summary>
		public static ObjectiveInfo GetCurrentObjectiveInfo()
		{
			SaveSlotData currentSaveSlot = Core.Instance.SaveManager.CurrentSaveSlot;
			return currentSaveSlot == null ? noObjective : GetObjectiveInfo(currentSaveSlot);
		}

		public static ObjectiveInfo GetFirstObjectiveInfoOfChapter(Chapter chapter)
		{
			for (int i = 0; i < objectives.Length; i++)
			{
				if (objectives[i].chapter == chapter)
				{
					return objectives[i];
				}
			}
			return noObjective;
		}

		/// <summary>
		/// The stage the player comes from when the objective begins: the previous objective's
		/// start stage, or none for the first objective.
		/// </summary>
		public static Stage GetPreviousStageOfObjective(ObjectiveID id)
		{
			int index = (int)id;
			return index > 0 && index <= objectives.Length ? objectives[index - 1].startStage : Stage.NONE;
		}
	}
}
