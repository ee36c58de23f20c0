/*
 * Connects a MusicLibrary to an IMusicPlayer: ids are resolved to tracks or playlists in the
 * library, and the results are added to or started on the player. Starting a single track requires
 * it to be in the player already. StartTrack finds the track by its index among the player's
 * tracks and does nothing when it is absent. So an AddTrack call must come before the matching
 * StartTrack call.
 */
using System;
using UnityEngine;

namespace Reptile
{
	public class MusicLibraryPlayer : IMusicLibraryPlayer, IDisposable
	{
		public MusicLibraryPlayer(MusicLibrary musicLibrary, IMusicPlayer musicPlayer)
		{
			this.musicLibrary = musicLibrary;
			this.musicPlayer = musicPlayer;
		}

		public void Dispose()
		{
			this.musicPlayer = null;
			this.musicLibrary = null;
		}

		public void AddTrack(MusicTrack musicTrack)
		{
			this.musicPlayer.AddMusicTrack(musicTrack);
		}

		public void AddTrackByID(MusicTrackID musicTrackID)
		{
			// A track missing from the library comes back null and is still passed to AddTrack.
			MusicTrack musicTrackByID = this.musicLibrary.GetMusicTrackByID(musicTrackID);
			this.AddTrack(musicTrackByID);
		}

		public void AddTrackFromPlaylist(MusicTrackID musicTrackID, PlaylistID playlistID)
		{
			MusicTrack musicTrackFromPlayList = this.musicLibrary.GetMusicTrackFromPlayList(musicTrackID, playlistID);
			this.AddTrack(musicTrackFromPlayList);
		}

		public void StartTrack(MusicTrack musicTrack, int playbackSamples = 0)
		{
			int index = this.FindMusicTrackIndex(musicTrack);
			if (index >= 0)
			{
				this.musicPlayer.PlayFrom(index, playbackSamples);
			}
		}

		/// <summary>
		/// Linear scan from index 0 that returns the first slot whose track Equals the argument, or
		/// -1 when none does.
		/// </summary>
		private int FindMusicTrackIndex(MusicTrack musicTrack)
		{
			for (int i = 0; i < this.musicPlayer.AmountOfTracks; i++)
			{
				if (this.musicPlayer.GetMusicTrack(i).Equals(musicTrack))
				{
					return i;
				}
			}
			return -1;
		}

		public MusicTrack GetMusicTrackByID(MusicTrackID musicTrackID)
		{
			return this.musicLibrary.GetMusicTrackByID(musicTrackID);
		}

		public void StartTrackByID(MusicTrackID musicTrackID, int playbackSamples = 0)
		{
			MusicTrack musicTrackByID = this.musicLibrary.GetMusicTrackByID(musicTrackID);
			if (musicTrackByID != null)
			{
				this.StartTrack(musicTrackByID, playbackSamples);
			}
		}

		public void StartPlaylist(Playlist playlist)
		{
			this.musicPlayer.PlayPlaylist(playlist);
		}

		private void HandleNoMusicTracksInPlaylist(Playlist playlist)
		{
		}

		private void AddTracks(MusicTrack[] musicTracks)
		{
			for (int i = 0; i < musicTracks.Length; i++)
			{
				this.AddTrack(musicTracks[i]);
			}
		}

		public void StartPlaylistByID(PlaylistID playlistID)
		{
			Playlist playlist = this.musicLibrary.GetPlaylist(playlistID);
			this.StartPlaylist(playlist);
		}

		public void StartTrackFromPlaylist(MusicTrackID musicTrackID, PlaylistID playlistID)
		{
			MusicTrack musicTrackFromPlayList = this.musicLibrary.GetMusicTrackFromPlayList(musicTrackID, playlistID);
			this.StartTrack(musicTrackFromPlayList, 0);
		}

		public void AddPlaylist(Playlist playlist)
		{
			MusicTrack[] allMusicTracks = playlist.GetAllMusicTracks();
			// An empty playlist adds nothing and only reaches the no-op handler.
			if (allMusicTracks.Length == 0)
			{
				this.HandleNoMusicTracksInPlaylist(playlist);
				return;
			}
			this.AddTracks(allMusicTracks);
		}

		public void AddPlaylistByID(PlaylistID playlistID)
		{
			Playlist playlist = this.musicLibrary.GetPlaylist(playlistID);
			// An unknown playlist id leaves the player untouched.
			if (playlist == null)
			{
				return;
			}
			this.AddPlaylist(playlist);
		}

		private MusicLibrary musicLibrary;

		private IMusicPlayer musicPlayer;
	}
}
