/*
 * Plays a MusicTrackQueue through one AudioSource, driven by Core.OnAlwaysUpdate on each frame the
 * application has focus. isPlaying is the requested state, and wasPlayingLastFrame records whether
 * the source played on the previous tick. A source that stops after playing while playback is
 * requested counts as a finished track, and the next track is selected. When playback is not
 * requested, the source is paused on the next tick. Pause, Play and PlayFrom only change flags and
 * the queue; Update changes the AudioSource. Dispose must be called to leave the static update
 * event.
 */
using System;
using UnityEngine;
using Reptile.Phone;

namespace Reptile
{
	public class MusicPlayer : IMusicPlayer, IDisposable
	{
		public int CurrentTrackIndex
		{
			get
			{
				return this.musicTrackQueue.CurrentTrackIndex;
			}
		}

		public float CurrentTrackTime
		{
			get
			{
				// These getters report 0 whenever playback is not requested, even if the paused
				// source still holds a position.
				if (this.audioSource.clip == null || !this.isPlaying)
				{
					return 0f;
				}
				return this.audioSource.time;
			}
		}

		public int CurrentTrackSamples
		{
			get
			{
				if (this.audioSource.clip == null || !this.isPlaying)
				{
					return 0;
				}
				return this.audioSource.timeSamples;
			}
		}

		public float CurrentTrackMaxTime
		{
			get
			{
				if (this.audioSource.clip == null || !this.isPlaying)
				{
					return 0f;
				}
				return this.audioSource.clip.length;
			}
		}

		public int AmountOfTracks
		{
			get
			{
				return this.musicTrackQueue.AmountOfTracks;
			}
		}

		public bool IsPlaying
		{
			get
			{
				return this.isPlaying;
			}
		}

		public MusicPlayer(AudioSource audioSource, MusicTrackQueue musicTrackQueue)
		{
			this.audioSource = audioSource;
			this.musicTrackQueue = musicTrackQueue;
			audioSource.loop = false;
			Core.OnAlwaysUpdate += this.Update;
		}

		public void Dispose()
		{
			// Clear runs before isDisposed is set, because Clear returns early once that flag is
			// true.
			this.Clear();
			this.musicTrackQueue.Dispose();
			this.musicTrackQueue = null;
			this.audioSource = null;
			// Unsubscribing stops Update from running against the nulled source and queue.
			Core.OnAlwaysUpdate -= this.Update;
			this.isDisposed = true;
		}

		public void Clear()
		{
			if (this.isDisposed)
			{
				return;
			}
			this.musicTrackQueue.Clear();
		}

		internal void SetAudioSource(AudioSource audioSource)
		{
			this.audioSource = audioSource;
		}

		public void Play()
		{
			if (this.musicTrackQueue.HasCurrentActiveTrack)
			{
				this.StartMusicPlayer();
				return;
			}
			this.PlayFromStart();
		}

		public void Pause()
		{
			this.isPlaying = false;
		}

		public void PlayFrom(int index, int playbackSamples = 0)
		{
			// With no tracks the call is ignored, and flags and the stored offset stay as they
			// were.
			if (this.musicTrackQueue.AmountOfTracks <= 0)
			{
				return;
			}
			// Leaving playlist mode lets repeatable tracks repeat again. Clearing
			// wasPlayingLastFrame keeps the next tick from treating the stopped source as a
			// finished track.
			this.isPlayingFromPlaylist = false;
			this.wasPlayingLastFrame = false;
			this.playbackSamples = playbackSamples;
			this.musicTrackQueue.SetCurrentTrack(index);
			// Rebuilds the queue from all current tracks and buffers them before playback is
			// requested.
			this.musicTrackQueue.ClearBuffer();
			this.musicTrackQueue.ClearMusicQueue();
			this.musicTrackQueue.AddAllCurrentTracksToQueue();
			this.musicTrackQueue.BufferTracksInQueue();
			this.StartMusicPlayer();
		}

		public void PlayNext()
		{
			if (this.isPlaying || this.musicTrackQueue.HasCurrentActiveTrack)
			{
				this.AttemptSelectNextTrack();
				return;
			}
			this.PlayFromStart();
		}

		public void PlayPrevious()
		{
			if (this.isPlaying || this.musicTrackQueue.HasCurrentActiveTrack)
			{
				this.AttemptSelectPreviousTrack();
				return;
			}
			this.PlayFromStart();
		}

		private void Update()
		{
			// Without focus nothing is evaluated, so track ends and pending pauses are handled
			// only after focus returns.
			if (!Application.isFocused)
			{
				return;
			}
			this.UpdateMusicPlayer();
		}

		private void UpdateMusicPlayer()
		{
			if (this.isPlaying)
			{
				this.UpdateIsPlayingMusic();
				return;
			}
			this.UpdateHasStoppedPlayingMusic();
		}

		private void UpdateIsPlayingMusic()
		{
			if (!this.audioSource.isPlaying)
			{
				// The source is stopped while playback is requested: either a track just ended,
				// which wasPlayingLastFrame shows, or the current track has not been started yet.
				this.EvaluateAudioSourceStoppedPlaying();
			}
			this.wasPlayingLastFrame = this.audioSource.isPlaying;
		}

		private void EvaluateAudioSourceStoppedPlaying()
		{
			if (this.wasPlayingLastFrame)
			{
				this.PlayNext();
			}
			this.UpdateMusicTrackQueueLoading();
		}

		internal void UpdateMusicTrackQueueLoading()
		{
			this.musicTrackQueue.UpdateLoadingCurrentTrack();
			this.AttemptStartCurrentTrack();
		}

		public void AttemptStartCurrentTrack()
		{
			MusicPlayerData currentMusicPlayerData = this.musicTrackQueue.GetCurrentMusicPlayerData();
			if (currentMusicPlayerData == null)
			{
				// With no data for the current track the play request is dropped, and if the queue
				// has no active track it tries the next one.
				this.HandleNoMusicPlayerDataFound();
				return;
			}
			this.PlayFromAudioSource(currentMusicPlayerData, this.playbackSamples);
			this.playbackSamples = 0;
		}

		private void HandleNoMusicPlayerDataFound()
		{
			this.Pause();
			if (!this.musicTrackQueue.HasCurrentActiveTrack)
			{
				this.AttemptSelectNextTrack();
			}
		}

		private void PlayFromAudioSource(MusicPlayerData musicPlayerData, int playbackSamples)
		{
			this.audioSource.clip = musicPlayerData.AudioClip;
			// An offset at or past the clip's sample count starts from 0; for a 441000-sample
			// clip, 500000 becomes 0 while 1000 is kept.
			playbackSamples = ((playbackSamples >= musicPlayerData.AudioClip.samples) ? 0 : playbackSamples);
			this.audioSource.timeSamples = playbackSamples;
			this.audioSource.Play();
		}

		private void UpdateHasStoppedPlayingMusic()
		{
			if (!this.wasPlayingLastFrame)
			{
				return;
			}
			// Playback is no longer requested but the source was playing, so the source is paused
			// once here, and clearing the flag makes later ticks return early.
			this.audioSource.Pause();
			this.wasPlayingLastFrame = false;
		}

		public void ForcePaused()
		{
			this.isPlaying = false;
			this.wasPlayingLastFrame = false;
			// Unity's object bool check skips a null or destroyed source.
			if (this.audioSource)
			{
				this.audioSource.Pause();
			}
		}

		private void StartMusicPlayer()
		{
			this.isPlaying = true;
		}

		public MusicTrack GetMusicTrack(int index)
		{
			return this.musicTrackQueue.GetMusicTrack(index);
		}

		public bool IsCurrentPlayingTrack(MusicTrack track)
		{
			// True only when the source holds this track's clip and is actually playing,
			// independent of isPlaying.
			return track.AudioClip == this.audioSource.clip && this.audioSource.isPlaying;
		}

		public void PlayPlaylist(Playlist playlist)
		{
			this.musicTrackQueue.ClearBuffer();
			this.musicTrackQueue.ClearMusicQueue();
			this.PlayFromPlaylist(playlist);
			// Set after PlayFromPlaylist has run, so no track repeats during playlist playback.
			this.isPlayingFromPlaylist = true;
		}

		public void AddMusicTrack(MusicTrack musicTrack)
		{
			this.musicTrackQueue.AddMusicTrack(musicTrack);
		}

		public void AddAndBufferAsCurrentTrack(MusicTrack musicTrack)
		{
			this.musicTrackQueue.AddMusicTrack(musicTrack);
			this.musicTrackQueue.SetCurrentTrack(musicTrack);
			this.musicTrackQueue.BufferTracksInQueue();
		}

		private void PlayFromPlaylist(Playlist playlist)
		{
			MusicTrack[] allMusicTracks = playlist.GetAllMusicTracks();
			this.musicTrackQueue.AddMusicTracksToQueue(allMusicTracks);
			// The first track in the playlist's array becomes current; an empty playlist has no
			// element 0.
			this.musicTrackQueue.SetCurrentTrack(allMusicTracks[0]);
			this.musicTrackQueue.BufferTracksInQueue();
			this.Play();
		}

		private void PlayFromStart()
		{
			this.PlayFrom(0, 0);
		}

		private void AttemptSelectNextTrack()
		{
			bool repeating = false;
			// A track repeats only outside playlist mode and when it is marked isRepeatable;
			// otherwise the queue advances.
			if (this.musicTrackQueue.CurrentMusicTrack != null)
			{
				repeating = this.EvaluateRepeatingMusicTrack();
			}
			if (!repeating)
			{
				this.musicTrackQueue.SelectNextTrack();
			}
			this.HandleSelectingTrack(repeating);
		}

		private void HandleSelectingTrack(bool repeating = false)
		{
			this.wasPlayingLastFrame = repeating;
			// With no active track after advancing, the play request is dropped; otherwise
			// playback is requested and Update starts the current track.
			if (!repeating && !this.musicTrackQueue.HasCurrentActiveTrack)
			{
				this.Pause();
				return;
			}
			this.StartMusicPlayer();
		}

		private bool EvaluateRepeatingMusicTrack()
		{
			return !this.isPlayingFromPlaylist && this.musicTrackQueue.CurrentMusicTrack.isRepeatable;
		}

		private void AttemptSelectPreviousTrack()
		{
			this.musicTrackQueue.SelectPreviousTrack();
			this.HandleSelectingTrack(false);
		}

		public void ClearExceptCurrentTrack()
		{
			this.isPlayingFromPlaylist = false;
			this.wasPlayingLastFrame = false;
			this.musicTrackQueue.ClearExceptCurrent();
		}

		public void RefreshMusicQueueForStage(ChapterMusic chapterMusic, MusicTrack trackToPlay, Stage stage)
		{
			this.musicTrackQueue.ClearTracks();
			Story.ObjectiveInfo currentObjectiveInfo = Story.GetCurrentObjectiveInfo();
			// The hideout gets its mixtape track; other stages get the current chapter's track
			// from chapterMusic.
			if (stage == Stage.hideout)
			{
				MusicTrack musicTrackByID = Core.Instance.AudioManager.MusicLibraryPlayer.GetMusicTrackByID(MusicTrackID.Hideout_Mixtape);
				this.AddMusicTrack(musicTrackByID);
			}
			else
			{
				MusicTrack chapterMusicTrack = chapterMusic.GetChapterMusic(currentObjectiveInfo.chapter);
				this.AddMusicTrack(chapterMusicTrack);
			}
			// Every unlocked MusicTrack among the phone music app's unlockables is appended after
			// the stage track, and its isRepeatable flag is cleared on the track object itself.
			foreach (AUnlockable unlockable in WorldHandler.instance.GetCurrentPlayer().phone.GetAppInstance<AppMusicPlayer>().Unlockables)
			{
				MusicTrack musicTrack = unlockable as MusicTrack;
				if (Core.Instance.Platform.User.GetUnlockableSaveDataFor(musicTrack).IsUnlocked)
				{
					musicTrack.isRepeatable = false;
					this.AddMusicTrack(musicTrack);
				}
			}
			this.musicTrackQueue.UpdateMusicQueueForStage(trackToPlay);
		}

		public void SetShuffle(bool value)
		{
			if (this.shuffle != value)
			{
				if (value)
				{
					this.musicTrackQueue.ReplaceIndexQueue(new ShuffleIndexQueue(-1));
				}
				else
				{
					this.musicTrackQueue.ReplaceIndexQueue(new DefaultIndexQueue(-1));
				}
				// The new index queue is filled with all current tracks.
				this.musicTrackQueue.AddAllCurrentTracksToQueue();
			}
			// Refreshed on every call, even when the shuffle setting is unchanged.
			this.musicTrackQueue.RefreshIndexQueue();
			this.shuffle = value;
		}

		public bool GetShuffle()
		{
			return this.shuffle;
		}

		public const int NO_TRACK = -1;

		private MusicTrackQueue musicTrackQueue;

		private AudioSource audioSource;

		private bool isPlaying;

		/// <summary>
		/// Whether the AudioSource played on the previous tick; a stop while this is set counts as
		/// a track ending.
		/// </summary>
		private bool wasPlayingLastFrame;

		private bool isPlayingFromPlaylist;

		private bool isDisposed;

		private bool shuffle;

		/// <summary>
		/// Sample offset for the next track start, consumed and reset to 0 by
		/// AttemptStartCurrentTrack.
		/// </summary>
		internal int playbackSamples;
	}
}
