/*
 * Tracks a music playlist: a list of tracks, an index queue of positions into that list that sets
 * play order, and a buffer that keeps the current track plus a window of neighbours loaded.
 * currentTrackIndex is a position in the track list, with -1 meaning no track. Selecting the next
 * or previous track moves the index along the queue, buffers the new current track and unloads the
 * track that fell out of the window. A failed load removes the track and rebuilds the queue in
 * list order.
 */
namespace Reptile{
	public class MusicTrackQueue : System.IDisposable{
		private System.Collections.Generic.List<MusicTrack> currentMusicTracks;
		private AIndexQueue indexQueue;
		private MusicPlayerBuffer musicPlayerBuffer;
		private uint nPreviousTracksBuffered;
		private uint nNextTracksBuffered;

		private int currentTrackIndex = -1;

		public MusicTrackQueue(AIndexQueue indexQueue, MusicPlayerBuffer musicPlayerBuffer, uint nPreviousTracksBuffered = 1, uint nNextTracksBuffered = 1) {
			this.indexQueue = indexQueue;
			this.musicPlayerBuffer = musicPlayerBuffer;
			this.nPreviousTracksBuffered = nPreviousTracksBuffered;
			this.nNextTracksBuffered = nNextTracksBuffered;
			currentMusicTracks = new System.Collections.Generic.List<MusicTrack>();
		}

		public MusicTrack CurrentMusicTrack{
			get{
				if (currentTrackIndex < 0) {
					return null;
				}
				return currentMusicTracks[currentTrackIndex];
			}
		}

		public int CurrentTrackIndex {
			get {
				return currentTrackIndex;
			}
		}

		public int AmountOfTracks {
			get {
				return currentMusicTracks.Count;
			}
		}

		public bool HasCurrentActiveTrack {
			get {
				return !(currentTrackIndex == -1);
			}
		}

		public void Dispose() {
			Clear();
			musicPlayerBuffer.Dispose();
			musicPlayerBuffer = null;
			indexQueue = null;
			currentMusicTracks = null;
		}

		public void Clear() {
			currentMusicTracks.Clear();
			ClearBuffer();
			ClearMusicQueue();
		}

		public void ClearTracks() {
			currentMusicTracks.Clear();
		}

		public void ClearExceptCurrent() {
			// Afterwards the list, the buffer and the queue each hold only the kept track, at
			// position 0.
			MusicTrack musicTrackToKeep = GetMusicTrack(currentTrackIndex);
			currentMusicTracks.Clear();
			currentMusicTracks.Add(musicTrackToKeep);
			musicPlayerBuffer.UnloadAllBufferedSongsExcept(musicTrackToKeep);
			ClearMusicQueue();
			AddToMusicQueue(musicTrackToKeep);
			currentTrackIndex = 0;
		}

		public void ClearBuffer() {
			musicPlayerBuffer.Clear();
		}

		public void ClearMusicQueue() {
			indexQueue.ClearQueue();
		}

		public MusicTrack GetMusicTrack(int index) {
			if (index < 0 || index >= currentMusicTracks.Count) {
				return null;
			}
			return currentMusicTracks[index];
		}

		public void SetCurrentTrack(MusicTrack musicTrack) {
			if (!HasMusicTrack(musicTrack)) {
				return;
			}
			SetCurrentTrack(currentMusicTracks.IndexOf(musicTrack));
		}

		public void SetCurrentTrack(int index) {
			currentTrackIndex = index;
		}

		public void AddMusicTrack(MusicTrack musicTrack) {
			if (HasMusicTrack(musicTrack)) {
				return;
			}
			currentMusicTracks.Add(musicTrack);
		}

		public void RemoveMusicTrack(MusicTrack musicTrack) {
			currentMusicTracks.Remove(musicTrack);
		}

		public void AddAllCurrentTracksToQueue() {
			for (int i = 0; i < currentMusicTracks.Count;i++) {
				AddToMusicQueue(currentMusicTracks[i]);
			}
		}

		public void BufferTracksInQueue() {
			BufferCurrentTrack();
			BufferPreviousTracksInQueue();
			BufferNextTracksInQueue();
		}

		public void SelectNextTrack() {
			if (AmountOfTracks <= 0) {
				return;
			}

			// Moves one step forward and unloads the track nPreviousTracksBuffered steps behind
			// the old current, the one leaving the buffered window. Example with one track
			// buffered on each side and queue [0..4] at current 2: the new current is 3 and track
			// 1 is unloaded.
			int nextTrackIndex = indexQueue.GetNextInQueue(currentTrackIndex, 1);
			int unloadMusicTrackIndex = indexQueue.GetPreviousInQueue(currentTrackIndex, (int)nPreviousTracksBuffered);

			EvaluateNextTrack(nextTrackIndex);
			EvaluateTrackToUnload(unloadMusicTrackIndex);
		}

		public void SelectPreviousTrack() {
			if (AmountOfTracks <= 0) {
				return;
			}

			// Mirror of SelectNextTrack: the track nNextTracksBuffered steps ahead of the old
			// current is the one unloaded.
			int previousTrackIndex = indexQueue.GetPreviousInQueue(currentTrackIndex, 1);
			int unloadMusicTrackIndex = indexQueue.GetNextInQueue(currentTrackIndex, (int)nNextTracksBuffered);

			EvaluateNextTrack(previousTrackIndex);
			EvaluateTrackToUnload(unloadMusicTrackIndex);
		}

		public void AddMusicTracksToQueue(MusicTrack[] musicTracks) {
			for (int i = 0; i < musicTracks.Length; i++) {
				// Only tracks already in the list are queued; each queue entry is the track's list
				// position.
				if (HasMusicTrack(musicTracks[i])) {
					AddToMusicQueue(musicTracks[i]);
				}
			}
		}

		public void UpdateLoadingCurrentTrack() {
			if (HasCurrentActiveTrack) {
				UpdateLoadingTrack(currentMusicTracks[currentTrackIndex]);
			}
		}

		public MusicPlayerData GetCurrentMusicPlayerData() {
			if (!HasCurrentActiveTrack) {
				return null;
			}
			return musicPlayerBuffer.GetBufferedMusicPlayerDataForMusicTrack(CurrentMusicTrack);
		}

		public void RemoveAllButCurrentMusicTrack() {
			MusicTrack currentTrack = CurrentMusicTrack;
			// Every other track is unloaded from the buffer before the list shrinks to the current
			// one, and a positive index becomes 0 to match.
			for (int i = 0; i < currentMusicTracks.Count; i++) {
				if (!currentMusicTracks[i].Equals(currentTrack)) {
					musicPlayerBuffer.UnloadMusicTrack(currentMusicTracks[i]);
				}
			}
			currentMusicTracks.Clear();
			currentMusicTracks.Add(currentTrack);
			if (currentTrackIndex > 0) {
				currentTrackIndex = 0;
			}
			ResetIndexQueue();
		}

		private bool HasMusicTrack(MusicTrack musicTrack) {
			return currentMusicTracks.Contains(musicTrack);
		}

		private void AddToMusicQueue(MusicTrack musicTrack) {
			indexQueue.AddToQueue(currentMusicTracks.IndexOf(musicTrack));
		}

		private void BufferCurrentTrack() {
			BufferTrackAtIndex(currentTrackIndex);
		}

		private void BufferTrackAtIndex(int index) {
			if (index < 0 || index >= currentMusicTracks.Count) {
				return;
			}
			musicPlayerBuffer.BufferMusicTrack(currentMusicTracks[index]);
		}

		private void BufferPreviousTracksInQueue() {
			for (int i = 0; i < nPreviousTracksBuffered;i++) {
				int previousIndex = i + 1;
				// Stops once the step count reaches the list size so a short list does not wrap
				// around and revisit tracks: with 2 tracks and three to buffer, only one step back
				// is taken.
				if (previousIndex >= currentMusicTracks.Count) {
					break;
				}
				int previousTrackIndex = indexQueue.GetPreviousInQueue(currentTrackIndex, previousIndex);
				BufferTrackAtIndex(previousTrackIndex);
			}
		}

		private void BufferNextTracksInQueue() {
			for (int i = 0; i < nNextTracksBuffered; i++) {
				int nextIndex = i + 1;
				if (nextIndex >= currentMusicTracks.Count) {
					break;
				}
				int nextTrackIndex = indexQueue.GetNextInQueue(currentTrackIndex, nextIndex);
				BufferTrackAtIndex(nextTrackIndex);
			}
		}

		private void EvaluateNextTrack(int nextTrackIndex) {
			currentTrackIndex = nextTrackIndex;
			BufferTrackAtIndex(nextTrackIndex);
		}

		private void EvaluateTrackToUnload(int unloadMusicTrackIndex) {
			// Unloading only happens when the queue is longer than the buffered window; with one
			// track on each side that means more than 3 entries, otherwise every queued track
			// stays loaded.
			if (indexQueue.QueueCount > (nNextTracksBuffered + nPreviousTracksBuffered + 1)) {
				UnloadMusicTrackAtIndex(unloadMusicTrackIndex);
			}
		}

		private void UnloadMusicTrackAtIndex(int musicTrackIndex) {
			musicPlayerBuffer.UnloadMusicTrack(currentMusicTracks[musicTrackIndex]);
		}

		private void UpdateLoadingTrack(MusicTrack musicTrack) {
			MusicPlayerData musicPlayerData = musicPlayerBuffer.GetBufferedMusicPlayerDataForMusicTrack(musicTrack);
			// A missing buffer entry counts as a failed load, so calling this before the current
			// track was buffered also removes it.
			if(musicPlayerData == null || musicPlayerData.FailedLoading) {
				FailedLoadingMusicTrack(musicTrack);
			}
		}
		private void FailedLoadingMusicTrack(MusicTrack musicTrack) {
			// Removing the track shifts the positions of later tracks, so the queue is rebuilt
			// from the list afterwards.
			int index = currentMusicTracks.IndexOf(musicTrack);
			if (currentTrackIndex == index) {
				currentTrackIndex = -1;
			}
			RemoveMusicTrack(musicTrack);
			musicPlayerBuffer.UnloadMusicTrack(musicTrack);
			ResetIndexQueue();
		}

		private void ResetIndexQueue() {
			ClearMusicQueue();
			AddAllCurrentTracksToQueue();
		}

		public void RefreshIndexQueue() {
			indexQueue.RefreshAfterChange(currentTrackIndex);
		}

		public void UpdateMusicQueueForStage(MusicTrack trackToPlay) {

			// Rebuilds the queue as 0..n-1, makes trackToPlay current (its last matching position,
			// or 0 when absent), lets the index queue reorder itself around it, then buffers the
			// window.
			indexQueue.ClearQueue();
			int nTracksIndex = 0;
			for(int i=0;i < currentMusicTracks.Count;i++) {
				indexQueue.AddToQueue(i);
				if (trackToPlay == currentMusicTracks[i]) {
					nTracksIndex = i;
				}
			}
			currentTrackIndex = nTracksIndex;
			indexQueue.RefreshAfterChange(currentTrackIndex);
			BufferTracksInQueue();
		}

		public void ReplaceIndexQueue(AIndexQueue newIndexQueue) {
			// Only swaps the reference; the new queue keeps its own contents and is not refilled
			// from the track list.
			indexQueue = newIndexQueue;
		}
	}
}
