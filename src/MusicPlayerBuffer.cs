/*
 * Keeps the set of MusicPlayerData objects whose audio is loaded or loading, one per audio clip,
 * and hands their loading to the asset system. Tracks are matched to entries by AudioClip
 * equality, so buffering a track whose clip is already present reuses that entry and starts no
 * second load. Unloading disposes an entry and drops it from the list.
 */
namespace Reptile{
	public class MusicPlayerBuffer : System.IDisposable{
		private System.Collections.Generic.List<MusicPlayerData> musicPlayerDataBuffer;

		public MusicPlayerBuffer() {
			musicPlayerDataBuffer = new System.Collections.Generic.List<MusicPlayerData>();
		}

		public void Dispose() {
			Clear();
			musicPlayerDataBuffer = null;
		}

		public void Clear() {
			// Disposes loaded entries before emptying the list; entries not yet loaded are only
			// removed.
			UnloadAllBufferedSongs();
			musicPlayerDataBuffer.Clear();
		}

		public void BufferMusicTrack(MusicTrack musicTrackToLoad) {
			if (musicTrackToLoad == null) {
				return;
			}

			var newMusicPlayerData = FindMusicPlayerDataByMusicTrack(musicTrackToLoad);
			if (newMusicPlayerData == null) {
				newMusicPlayerData = CreateNewMusicPlayerDataObject(musicTrackToLoad);
			}

			BufferMusicPlayerData(newMusicPlayerData);
		}

		public void BufferMusicTracks(MusicTrack[] musicTracks) {
			for (int i = 0; i < musicTracks.Length; i++) {
				BufferMusicTrack(musicTracks[i]);
			}
		}

		public void UnloadMusicTrack(MusicTrack musicTrack) {
			var MusicPlayerDataToUnload = FindMusicPlayerDataByMusicTrack(musicTrack);
			if (MusicPlayerDataToUnload == null) {
				return;
			}
			UnloadMusicPlayerData(MusicPlayerDataToUnload);
			RemoveDataFromBuffer(MusicPlayerDataToUnload);
		}

		public void RemoveDataFromBuffer(MusicPlayerData musicPlayerData) {
			musicPlayerDataBuffer.Remove(musicPlayerData);
		}

		public MusicPlayerData GetBufferedMusicPlayerDataForMusicTrack(MusicTrack musicTrack) {
			if (musicTrack == null) {
				return null;
			}
			return FindMusicPlayerDataByMusicTrack(musicTrack);
		}

		private void UnloadAllBufferedSongs() {
			for (int i = 0; i < musicPlayerDataBuffer.Count; i++) {
				if (musicPlayerDataBuffer[i].IsLoaded) {
					UnloadMusicPlayerData(musicPlayerDataBuffer[i]);
				}
			}
		}

		internal void UnloadAllBufferedSongsExcept(MusicTrack musicTrack) {
			// Walks backwards so removing the current element does not shift unvisited ones.
			// Entries without a clip are dropped without Dispose, and entries that are neither
			// loaded nor the kept clip stay in the list.
			for (int i = musicPlayerDataBuffer.Count-1; i >= 0; i--) {
				if (musicPlayerDataBuffer[i].AudioClip == null) {
					RemoveDataFromBuffer(musicPlayerDataBuffer[i]);
				}else if (musicPlayerDataBuffer[i].AudioClip != musicTrack.AudioClip && musicPlayerDataBuffer[i].IsLoaded) {
					UnloadMusicPlayerData(musicPlayerDataBuffer[i]);
					RemoveDataFromBuffer(musicPlayerDataBuffer[i]);
				}
			}
		}
		private void UnloadMusicPlayerData(MusicPlayerData musicPlayerData) {
			if(musicPlayerData == null){
				return;
			}
			musicPlayerData.Dispose();
		}

		private MusicPlayerData FindMusicPlayerDataByMusicTrack(MusicTrack musicTrack) {
			int indexInList = musicPlayerDataBuffer.FindIndex((musicPlayerData) => musicPlayerData.AudioClip.Equals(musicTrack.AudioClip));
			if (indexInList < 0) {
				return null;
			}
			return musicPlayerDataBuffer[indexInList];
		}

		private MusicPlayerData CreateNewMusicPlayerDataObject(MusicTrack fromMusicTrack) {
			return new MusicPlayerData(fromMusicTrack);
		}

		private void BufferMusicPlayerData(MusicPlayerData musicPlayerData) {
			// An entry found by clip is already in the list, so this returns early and the earlier
			// load is not restarted; only new entries are added and begin loading.
			if (musicPlayerDataBuffer.Contains(musicPlayerData)) {
				return;
			}
			musicPlayerDataBuffer.Add(musicPlayerData);
			musicPlayerData.StartLoading();
			LoadMusicPlayerData(musicPlayerData);
		}

		private void LoadMusicPlayerData(MusicPlayerData musicPlayerData) {
			// Bundled assets and files on disk go through separate loaders of the shared asset
			// system.
			if (musicPlayerData.IsAsset) {
				Core.Instance.Assets.LoadMusicAsset(musicPlayerData);
			}
			else {
				Core.Instance.Assets.LoadMusicAssetFromDisk(musicPlayerData);
			}
		}
	}
}
