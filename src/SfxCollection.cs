/*
 * Audio data assets and the lookups over them. ChapterMusic maps story chapters to music tracks.
 * SfxCollection stores clip containers in an open-addressed table keyed by AudioClipID and returns
 * a fixed, indexed or non-repeating random clip. SfxLibrary holds collections under string keys
 * and, once Init has run, in a second dictionary keyed by SfxCollectionID through which the clip
 * lookups go. StageAmbience maps each stage to an ambience clip ID, and the attribute classes only
 * carry a type, field name or search string for property drawers.
 */
namespace Reptile{
	public class ApplyToChildAttribute : UnityEngine.PropertyAttribute {
		public System.Type ChildrenType;
		public string propertyName;
		public ApplyToChildAttribute(System.Type typeOfChildrenToApplyTo, string propertyNameOfVariable = null) {
			this.ChildrenType = typeOfChildrenToApplyTo;
			this.propertyName = propertyNameOfVariable;
		}
	}

	public class AudioClipFilterAttribute : UnityEngine.PropertyAttribute {
		public readonly string propertySearchString;

		public AudioClipFilterAttribute (string sfxCollectionVariableName) {
			propertySearchString = sfxCollectionVariableName;
		}
	}

	[UnityEngine.CreateAssetMenu(fileName = "ChapterMusic", menuName = "Reptile/Audio/Chapter Music")]
	public class ChapterMusic : UnityEngine.ScriptableObject {
		[UnityEngine.SerializeField]
		private SerializableDictionary<Story.Chapter, MusicTrack> chapterMusicDictionary;

		public MusicTrack GetChapterMusic(Story.Chapter chapter) {
			MusicTrack musicTrack = null;
			// TryGetValue leaves musicTrack at null when the chapter has no entry, so callers get
			// null rather than an exception.
			chapterMusicDictionary.TryGetValue(chapter, out musicTrack);
			return musicTrack;
		}

		public bool IsChapterMusic(MusicTrack musicTrack) {
			return chapterMusicDictionary.ContainsValue(musicTrack);
		}
	}
	[System.Serializable]
	[UnityEngine.CreateAssetMenu(fileName = "SfxCollection", menuName = "Reptile/Audio/Sfx/Sfx Collection")]
	public class SfxCollection : UnityEngine.ScriptableObject {
		[System.Serializable]
		public class RandomAudioClipContainer{
			[UnityEngine.SerializeField]
			public AudioClipID clipID; 
			/// <summary>
			/// Slot of the clip GetRandomAudioClipById returned last, so the next pick can avoid
			/// it.
			/// </summary>
			[UnityEngine.SerializeField]
			public int lastRandomClip;
			[UnityEngine.SerializeField]
			public UnityEngine.AudioClip[] clips;
		};

	
		[UnityEngine.SerializeField]
		public string collectionName = string.Empty;
		[UnityEngine.SerializeField]
		public RandomAudioClipContainer[] audioClipContainers;

		/// <summary>
		/// Fills an empty table slot with a container that has the ID but no clips, so the clip
		/// getters return null for it.
		/// </summary>
		private static RandomAudioClipContainer AddNewContainer(RandomAudioClipContainer[] audioClipContainers, int index, AudioClipID clipID) {
			var container = new RandomAudioClipContainer();
			container.clipID = clipID;
			container.lastRandomClip = 0;
			container.clips = null;
			audioClipContainers[index] = container;
			return container;
		}

		/// <summary>
		/// The array is passed by ref and is written to when a probe reaches an empty slot.
		/// </summary>
		public static RandomAudioClipContainer GetAudioClipContainerFromID(ref RandomAudioClipContainer[] audioClipContainers, AudioClipID clipID) {
			int audioClipContainerCount = audioClipContainers.Length;
			// The start slot is the ID times 5387 modulo the table length, then slots are probed
			// one by one with wraparound. Example: 10 slots and ID 7 give 37709 % 10 = 9, so slots
			// 9, 0, 1 and so on are tried. A null slot ends the probe by creating a new empty
			// container there; a full table with no match yields null.
			int index = ((int)clipID * 5387) % audioClipContainerCount;
			var container = audioClipContainers[index];
			if (container.clipID != clipID) {
				for (int i = 0; i < audioClipContainerCount; i++) {
					int wrappedIndex = (index + i) % audioClipContainerCount;
					if (audioClipContainers[wrappedIndex] == null) {
						container = AddNewContainer(audioClipContainers, wrappedIndex, clipID);
						break;
					}
					if (audioClipContainers[wrappedIndex].clipID == clipID) {
						container = audioClipContainers[wrappedIndex];
						break;
					}
				}
				if (container.clipID != clipID) {
					container = null;
				}
			}
			return container;
		}

		public UnityEngine.AudioClip GetAudioClipById(AudioClipID audioClipID) {
			// An empty table returns early because the modulo in the lookup would divide by zero.
			if (audioClipContainers.Length == 0) {
				return null;
			}
			var container = GetAudioClipContainerFromID(ref audioClipContainers, audioClipID);
			UnityEngine.AudioClip audioClip = null;
			if (container != null && container.clips != null) {
				audioClip = container.clips[0];
			}
			return audioClip;
		}

		public UnityEngine.AudioClip GetRandomAudioClipById(AudioClipID audioClipID) {
			if (audioClipContainers.Length == 0) {
				return null;
			}
			var container = GetAudioClipContainerFromID(ref audioClipContainers, audioClipID);
			UnityEngine.AudioClip audioClip = null;
			if (container != null && container.clipID == audioClipID && container.clips != null) {
				int randomClipsLength = container.clips.Length;
				// Range with int arguments excludes the maximum, so the roll is 0..length-1; a
				// repeat of the last pick moves one slot on, wrapping. Example with 3 clips and
				// last pick 1: a roll of 1 becomes 2. With a single clip the result is 0 every
				// time.
				int randomClip = UnityEngine.Random.Range(0, randomClipsLength);
				if (randomClip == container.lastRandomClip) {
					randomClip = (randomClip + 1) % randomClipsLength;
				}
				container.lastRandomClip = randomClip;
				audioClip = container.clips[randomClip];
			}
			return audioClip;
		}

		public UnityEngine.AudioClip GetAudioClipByIndex(AudioClipID audioClipID, int index) {
			if (audioClipContainers.Length == 0) {
				return null;
			}
			var container = GetAudioClipContainerFromID(ref audioClipContainers, audioClipID);
			UnityEngine.AudioClip audioClip = null;
			if (container != null && container.clips != null) {
				// Indices past the end give null instead of throwing.
				if (index < container.clips.Length) {
					audioClip = container.clips[index];
				}
			}
			return audioClip;
		}

		public void LoadAllAudioClips(Assets assets) {
			for (int i = 0; i < audioClipContainers.Length; i++) {
				UnityEngine.AudioClip[] audioClips = audioClipContainers[i].clips;
				for (int j = 0; j < audioClips.Length; j++) {
					assets.LoadAudioClip(audioClips[j]);
				}
			}
		}
		public System.Collections.IEnumerator LoadAllAudioClipsASync(Assets assets) {
			for (int i = 0; i < audioClipContainers.Length; i++) {
				for (int j = 0; j < audioClipContainers[i].clips.Length; j++) {
					// Yields whatever each load returns, one clip after another, in container
					// order.
					yield return assets.LoadAudioClipASync(audioClipContainers[i].clips[j]);

				}
			}
		}

		public void UnloadAllAudioClips() {
			for (int i = 0; i < audioClipContainers.Length; i++) {
				foreach (var audioClip in audioClipContainers[i].clips) {
					// UnloadAudioData frees each clip's sample data; the clip references stay in
					// the containers.
					audioClip.UnloadAudioData();
				}
			}
		}

	}

	public class SfxCollectionPickerAttribute : UnityEngine.PropertyAttribute {
		public readonly string SearchString;

		public SfxCollectionPickerAttribute(string searchString) {
			SearchString = searchString;
		}
	}

	[System.Serializable]
	[UnityEngine.CreateAssetMenu(fileName = "SfxLibrary", menuName = "Reptile/Audio/Sfx/Sfx Library")]
	public class SfxLibrary : UnityEngine.ScriptableObject {
		[UnityEngine.SerializeField]
		public SfxCollectionDictionary sfxCollectionDictionary = new SfxCollectionDictionary();
		public System.Collections.Generic.Dictionary<SfxCollectionID, SfxCollection> sfxCollectionIDDictionary;

		public void Init() {
			GenerateEnumDictionary();
		}

		private void GenerateEnumDictionary() {
			// Keys that parse as SfxCollectionID names or numbers keep that ID; others get
			// consecutive IDs from 67 upward in iteration order. Dictionary.Add throws on a
			// repeated ID, and the comparer matches and hashes IDs by their integer value.
			sfxCollectionIDDictionary = new System.Collections.Generic.Dictionary<SfxCollectionID, SfxCollection>(new SfxCollectionIDComparer());
			int offset = 0;
			foreach (var sfxCollection in sfxCollectionDictionary) {
				SfxCollectionID sfxCollectionID;
				if (!System.Enum.TryParse<SfxCollectionID>(sfxCollection.Key,out sfxCollectionID)) {
					sfxCollectionID = (SfxCollectionID)(67 + offset);
					offset++;
				}
				sfxCollectionIDDictionary.Add(sfxCollectionID, sfxCollection.Value);

				// Collections that implement ICollectionGenerator build their own ID lookup here,
				// so one Init covers them too.
				if(sfxCollection.Value is ICollectionGenerator) {
					(sfxCollection.Value as ICollectionGenerator).GenerateEnumDictionary();
				}
			}
		}

		public SfxCollection GetSfxCollection(string sfxCollectionName) {
			// Matches the collectionName field, not the dictionary key, and skips empty entries;
			// this works before Init.
			foreach(var keyValue in sfxCollectionDictionary) {
				if (keyValue.Value == null) {
					continue;
				}
				if (keyValue.Value.collectionName.Equals(sfxCollectionName)) {
					return keyValue.Value;
				}
			}
			return null;
		}

		public SfxCollection GetSfxCollectionById(SfxCollectionID sfxCollectionId) {
			SfxCollection sfxCollection = null;
			// Reads the dictionary built by Init, which must have run first; an unknown ID gives
			// null.
			sfxCollectionIDDictionary.TryGetValue(sfxCollectionId, out sfxCollection);
			return sfxCollection;
		}

		public UnityEngine.AudioClip GetAudioClipFromCollection(SfxClip sfxClip) {
			return GetAudioClipFromCollection(sfxClip.collectionId, sfxClip.audioClipId);
		}

		public UnityEngine.AudioClip GetAudioClipFromCollection(SfxCollectionID sfxCollectionId, AudioClipID audioClipId) {
			if (audioClipId == AudioClipID.NONE) {
				return null;
			}
			var sfxCollection = GetSfxCollectionById(sfxCollectionId);
			if (sfxCollection == null) {
				return null;
			}
			return sfxCollection.GetAudioClipById(audioClipId);
		}

		internal UnityEngine.AudioClip GetRandomAudioClipFromCollection(SfxCollectionID sfxCollectionId, AudioClipID audioClipId) {
			if (audioClipId == AudioClipID.NONE) {
				return null;
			}
			var sfxCollection = GetSfxCollectionById(sfxCollectionId);
			if (sfxCollection == null) {
				return null;
			}
			return sfxCollection.GetRandomAudioClipById(audioClipId);
		}

		internal UnityEngine.AudioClip GetAudioClipByIndexFromCollection(SfxCollectionID sfxCollectionId, AudioClipID audioClipId, int index) {
			if (audioClipId == AudioClipID.NONE) {
				return null;
			}
			var sfxCollection = GetSfxCollectionById(sfxCollectionId);
			if (sfxCollection == null) {
				return null;
			}
			return sfxCollection.GetAudioClipByIndex(audioClipId, index);
		}

		internal struct SfxCollectionIDComparer : System.Collections.Generic.IEqualityComparer<SfxCollectionID> {
			public bool Equals(SfxCollectionID x, SfxCollectionID y) => x == y;

			public int GetHashCode(SfxCollectionID obj) => (int)obj;
		}
	}
	[System.Serializable]
	public class SfxCollectionDictionary : SerializableDictionary<string, SfxCollection> { }

	[UnityEngine.CreateAssetMenu(fileName = "StageAmbience", menuName = "Reptile/Audio/Stage Ambience")]
	public class StageAmbience : UnityEngine.ScriptableObject {
		/// <summary>
		/// The AudioClipFilter attribute below receives this constant's field name as a string.
		/// </summary>
		public const SfxCollectionID sfxCollectionID = SfxCollectionID.AmbienceSfx;

		[AudioClipFilter("sfxCollectionID")]
		public AudioClipID[] stageAmbiences;

		public AudioClipID GetStageAmbience(Stage stage) {
			AudioClipID audioClipID = AudioClipID.NONE;
			// Stage values are used as array positions; anything outside the array yields NONE.
			int index = (int)stage;
			if (index >= 0 && index < stageAmbiences.Length) {
				audioClipID = stageAmbiences[index];
			}
			return audioClipID;
		}
	}
}
