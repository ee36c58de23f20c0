/*
 * Asset holding a serialized string-keyed set of tracks. GenerateEnumDictionary must run before
 * any other method, because each reads the MusicTrackID-keyed dictionary it builds. GetMusicTrack
 * returns null on a miss, and GetAllMusicTracks returns a new array.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Reptile
{
	[CreateAssetMenu(fileName = "Playlist", menuName = "Reptile/Audio/Music/Playlist")]
	public class Playlist : ScriptableObject, ICollectionGenerator
	{
		public void GenerateEnumDictionary()
		{
			this.musicTrackIDDictionary = SerializedLibraryUtility.GenerateCollection<MusicTrackID, MusicTrack>(default(MusicTrackIDComparer), this.musicTrackDictionary);
		}

		public MusicTrack[] GetAllMusicTracks()
		{
			return this.musicTrackIDDictionary.Values.ToArray<MusicTrack>();
		}

		public MusicTrack GetMusicTrack(MusicTrackID musicTrackID)
		{
			MusicTrack result = null;
			if (!this.musicTrackIDDictionary.TryGetValue(musicTrackID, out result))
			{
				this.HandleNoMusicTrackFound(musicTrackID);
			}
			return result;
		}

		public bool IsPartOfPlaylist(MusicTrack musicTrack)
		{
			// Dictionary.ContainsValue scans every track.
			return this.musicTrackIDDictionary.ContainsValue(musicTrack);
		}

		private void HandleNoMusicTrackFound(MusicTrackID musicTrackID)
		{
		}

		[SerializeField]
		private MusicTrackDictionary musicTrackDictionary = new MusicTrackDictionary();

		private Dictionary<MusicTrackID, MusicTrack> musicTrackIDDictionary;
	}
}
