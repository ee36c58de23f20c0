/*
 * Describes one piece of music taken from a file path, an AudioClip asset or a MusicTrack, and
 * tracks its loading state. Path-based entries start without a clip, which arrives through
 * FinishedLoading(AudioClip). Entries built from a clip or track set isAsset. Dispose unloads an
 * asset's audio data but destroys a path-loaded clip.
 */
using System;
using UnityEngine;

namespace Reptile
{
	public class MusicPlayerData
	{
		public MusicPlayerData(string path)
		{
			this.path = path;
			// Only a backslash separates folders: "C:\Music\song.ogg" gives the file name
			// "song.ogg" and the title "song". With no backslash the whole path is the file name.
			// The name must contain a dot, or Substring with -1 throws.
			string fileName = path.Substring(path.LastIndexOf("\\") + 1);
			this.title = fileName.Substring(0, fileName.LastIndexOf('.'));
			this.audioClipName = this.title;
			this.artist = string.Empty;
			this.DetermineAudioType(fileName);
		}

		public MusicPlayerData(AudioClip audioClip)
		{
			this.audioClip = audioClip;
			this.audioClipName = audioClip.name;
			this.title = this.audioClipName;
			this.artist = string.Empty;
			this.isAsset = true;
		}

		public MusicPlayerData(MusicTrack musicTrack)
		{
			this.audioClip = musicTrack.AudioClip;
			this.audioClipName = this.audioClip.name;
			this.title = musicTrack.Title;
			this.artist = musicTrack.Artist;
			this.isAsset = true;
		}

		public bool IsAsset
		{
			get
			{
				return this.isAsset;
			}
		}

		public string AudioClipName
		{
			get
			{
				// Asset clips report their name only once their audio data is loaded; otherwise
				// this returns the empty string.
				if (this.isAsset)
				{
					if (this.audioClip.loadState != AudioDataLoadState.Loaded)
					{
						return string.Empty;
					}
					return this.audioClip.name;
				}
				return this.audioClipName;
			}
		}

		public string Title
		{
			get
			{
				return this.title;
			}
		}

		public string Artist
		{
			get
			{
				return this.artist;
			}
		}

		public string Path
		{
			get
			{
				return this.path;
			}
		}

		public bool IsLoaded
		{
			get
			{
				return this.audioClip != null && this.audioClip.loadState == AudioDataLoadState.Loaded;
			}
		}

		public bool IsLoading
		{
			get
			{
				return this.isLoading;
			}
		}

		public bool FailedLoading
		{
			get
			{
				return this.failedLoading;
			}
		}

		public float PlaybackLength
		{
			get
			{
				if (this.audioClip.loadState != AudioDataLoadState.Loaded)
				{
					return 0f;
				}
				return this.audioClip.length;
			}
		}

		public AudioClip AudioClip
		{
			get
			{
				return this.audioClip;
			}
		}

		public AudioType AudioType
		{
			get
			{
				return this.audioType;
			}
		}

		public void Dispose()
		{
			if (this.isAsset)
			{
				this.audioClip.UnloadAudioData();
				return;
			}
			UnityEngine.Object.Destroy(this.audioClip);
			this.audioClip = null;
		}

		public void StartLoading()
		{
			this.isLoading = true;
		}

		public void FinishedLoading()
		{
			this.isLoading = false;
		}

		public void FinishedLoading(AudioClip audioClip)
		{
			this.isLoading = false;
			this.audioClip = audioClip;
		}

		public void FinishedWithError(string error)
		{
			// The error text is not kept; only the failed flag is set.
			this.isLoading = false;
			this.failedLoading = true;
		}

		private void DetermineAudioType(string fileName)
		{
			// The extension is what follows the title, for example ".ogg" from "song.ogg". The
			// comparison is ordinal and case-sensitive, so ".WAV" keeps the default.
			string extension = fileName.Substring(this.audioClipName.Length);
			if (extension.Equals(WAV_EXT))
			{
				this.audioType = AudioType.WAV;
				return;
			}
			if (extension.Equals(OGG_EXT))
			{
				this.audioType = AudioType.OGGVORBIS;
			}
		}

		public override bool Equals(object obj)
		{
			// Two entries are equal when they hold the same clip or are the same instance.
			return obj is MusicPlayerData && (this.audioClip.Equals((obj as MusicPlayerData).audioClip) || base.Equals(obj));
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		private AudioClip audioClip;

		private string title = string.Empty;

		private string audioClipName = string.Empty;

		private string artist = string.Empty;

		private string path = string.Empty;

		private bool isLoading;

		private bool failedLoading;

		private bool isAsset;

		/// <summary>
		/// OGGVORBIS stays for unrecognized extensions and for entries built from a clip or track.
		/// </summary>
		private AudioType audioType = AudioType.OGGVORBIS;

		private const string WAV_EXT = ".wav";

		private const string OGG_EXT = ".ogg";
	}
}
