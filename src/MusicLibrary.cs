/*
 * Asset that stores playlists and tracks in serialized string-keyed dictionaries and answers
 * lookups by PlaylistID and MusicTrackID. Init must run before any lookup, because it builds the
 * enum-keyed dictionaries those lookups read, and until then they are null. Lookups that miss
 * return null, and their not-found handlers do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	[CreateAssetMenu(fileName = "MusicLibrary", menuName = "Reptile/Audio/Music/MusicLibrary")]
	public class MusicLibrary : ScriptableObject
	{
		[SerializeField]
		private PlayListDictionary playlistDictionary = new PlayListDictionary();

		[SerializeField]
		private MusicTrackDictionary musicTrackDictionary = new MusicTrackDictionary();

		private Dictionary<PlaylistID, Playlist> playlistIDDictionary;

		private Dictionary<MusicTrackID, MusicTrack> musicTrackIDDictionary;

		public void Init()
		{
			this.GenerateEnumDictionaries();
		}

		private void GenerateEnumDictionaries()
		{
			// Builds each enum-keyed dictionary from its serialized counterpart, hashed with the
			// matching ID comparer.
			this.playlistIDDictionary = SerializedLibraryUtility.GenerateCollection<PlaylistID, Playlist>(default(PlaylistIDComparer), this.playlistDictionary);
			this.musicTrackIDDictionary = SerializedLibraryUtility.GenerateCollection<MusicTrackID, MusicTrack>(default(MusicTrackIDComparer), this.musicTrackDictionary);
		}

		public Playlist GetPlaylist(PlaylistID playlistID)
		{
			Playlist result = null;
			if (!this.playlistIDDictionary.TryGetValue(playlistID, out result))
			{
				this.HandlePlaylistNotFound(playlistID);
			}
			return result;
		}

		private void HandlePlaylistNotFound(PlaylistID playlistID)
		{
		}

		public MusicTrack GetMusicTrackFromPlayList(MusicTrackID musicTrackID, PlaylistID playlistID)
		{
			Playlist playlist = this.GetPlaylist(playlistID);
			if (playlist == null)
			{
				return null;
			}
			return playlist.GetMusicTrack(musicTrackID);
		}

		public MusicTrack GetMusicTrackByID(MusicTrackID musicTrackID)
		{
			MusicTrack musicTrack = this.GetMusicTrackFromDictionary(musicTrackID);
			if (musicTrack == null)
			{
				// The fallback walks the serialized playlists in their Values order and returns
				// the first match. Each Playlist must already have run GenerateEnumDictionary.
				musicTrack = this.GetMusicTrackFromAllPlaylists(musicTrackID);
			}
			if (musicTrack == null)
			{
				this.HandleNoMusicTrackFound(musicTrackID);
			}
			return musicTrack;
		}

		private MusicTrack GetMusicTrackFromDictionary(MusicTrackID musicTrackID)
		{
			MusicTrack result = null;
			this.musicTrackIDDictionary.TryGetValue(musicTrackID, out result);
			return result;
		}

		private MusicTrack GetMusicTrackFromAllPlaylists(MusicTrackID musicTrackID)
		{
			foreach (Playlist playlist in this.playlistDictionary.Values)
			{
				MusicTrack musicTrack = playlist.GetMusicTrack(musicTrackID);
				if (musicTrack != null)
				{
					return musicTrack;
				}
			}
			return null;
		}

		private void HandleNoMusicTrackFound(MusicTrackID musicTrackID)
		{
		}
	}
}
