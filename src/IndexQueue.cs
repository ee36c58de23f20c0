/*
 * Index queues store integer positions into a track list and answer which position lies a given
 * number of steps before or after the current one, jumping to the opposite end when a step runs
 * past either end. The base class owns the list and the empty-queue sentinel. The default queue
 * steps through that list directly, while the shuffle queue steps through a shuffled order that
 * only RefreshAfterChange builds.
 */
namespace Reptile{
	public abstract class AIndexQueue {
		protected System.Collections.Generic.List<int> indexQueue = new System.Collections.Generic.List<int>();
		protected int noIndex = -1;

		public AIndexQueue(int noIndex) {
			this.noIndex = noIndex;
			indexQueue = new System.Collections.Generic.List<int>();
		}

		public int QueueCount {
			get {
				return indexQueue.Count;
			}
		}

		public int GetFirstInQueue() {
			if (indexQueue.Count <= 0) {
				return noIndex;
			}
			return indexQueue[0];
		}

		public int GetLastInQueue() {
			if (indexQueue.Count <= 0) {
				return noIndex;
			}
			return indexQueue[indexQueue.Count - 1];
		}

		public void AddToQueue(int songIndex) {
			indexQueue.Add(songIndex);
		}

		public void RemoveFromQueue(int songIndex) {
			indexQueue.Remove(songIndex);
		}

		public void ClearQueue() {
			indexQueue.Clear();
		}

		public abstract int GetNextInQueue(int currentSongIndex, int nextPosition);
		public abstract int GetPreviousInQueue(int currentSongIndex, int previousPosition);
		protected abstract void UpdateQueue(int nSongs);
		public abstract void RefreshAfterChange(int currentTrack);
	}

	public class DefaultIndexQueue : AIndexQueue {
		public DefaultIndexQueue(int noIndex = -1) : base(noIndex) {}

		public override int GetNextInQueue(int currentSongIndex, int nextPosition) {
			// IndexOf gives -1 when the current value is absent, so a step of 1 then lands on
			// position 0. Overshooting the end returns the first entry rather than wrapping by the
			// remainder: with 5 entries, current at 3 and a step of 3, 6 >= 5 yields the first
			// entry, not position 1.
			int currentPosition = indexQueue.IndexOf(currentSongIndex);
			if (currentPosition + nextPosition >= indexQueue.Count) {
				return GetFirstInQueue();
			}
			return indexQueue[currentPosition + nextPosition];
		}

		public override int GetPreviousInQueue(int currentSongIndex, int previousPosition) {
			// Mirror of the forward step: going below position 0 returns the last entry whatever
			// the overshoot.
			int currentPosition = indexQueue.IndexOf(currentSongIndex);
			if (currentPosition - previousPosition < 0) {
				return GetLastInQueue();
			}
			return indexQueue[currentPosition - previousPosition];
		}

		protected override void UpdateQueue(int nSongs) {
			indexQueue.Clear();
			for (int i = 0; i < nSongs; i++) {
				indexQueue.Add(i);
			}
		}

		public override void RefreshAfterChange(int currentTrack) {
			
		}
	}

	public class ShuffleIndexQueue : AIndexQueue {
		/// <summary>
		/// Empty until CreateShuffleQueue runs, so before the first RefreshAfterChange every lookup
		/// in this class falls through to noIndex.
		/// </summary>
		private System.Collections.Generic.List<int> shuffledIndexQueue = new System.Collections.Generic.List<int>();
		private System.Random rnd = new System.Random();
		public ShuffleIndexQueue(int noIndex) : base(noIndex) {
			shuffledIndexQueue = new System.Collections.Generic.List<int>();
		}

		//returns index of song in song list
		public override int GetNextInQueue(int currentSongIndex, int nextPosition) {
			int currentPosition = shuffledIndexQueue.IndexOf(currentSongIndex);
			if (currentPosition+nextPosition >= shuffledIndexQueue.Count) {
				return GetFirstInShuffledQueue();
			}
			return shuffledIndexQueue[currentPosition + nextPosition];
		}

		public int GetFirstInShuffledQueue() {
			if (shuffledIndexQueue.Count <= 0) {
				return noIndex;
			}
			return shuffledIndexQueue[0];
		}

		public int GetLastInShuffledQueue() {
			if (shuffledIndexQueue.Count <= 0) {
				return noIndex;
			}
			return shuffledIndexQueue[shuffledIndexQueue.Count - 1];
		}

		public override int GetPreviousInQueue(int currentSongIndex, int previousPosition) {
			int currentPosition = shuffledIndexQueue.IndexOf(currentSongIndex);
			if (currentPosition - previousPosition < 0) {
				return GetLastInShuffledQueue();
			}
			return shuffledIndexQueue[currentPosition - previousPosition];
		}

		protected override void UpdateQueue(int nSongs) {
			indexQueue.Clear();
			for (int i = 0; i < nSongs; i++) {
				indexQueue.Add(i);
			}
		}

		//implementation of Fisher-Yates shuffle
		private void CreateShuffleQueue() {
			// Assigns the same list object, so both fields then refer to one list and the shuffle
			// below reorders the base queue too. Each pass swaps slot n with a random slot k in
			// 0..n.
			shuffledIndexQueue = indexQueue;
			for (int n = shuffledIndexQueue.Count - 1; n >= 0; n--) {
				int k = rnd.Next(n + 1);
				int value = shuffledIndexQueue[k];
				shuffledIndexQueue[k] = shuffledIndexQueue[n];
				shuffledIndexQueue[n] = value;
			}
		}

		public override void RefreshAfterChange(int currentTrack) {
			UnityEngine.Debug.Log(currentTrack);
			CreateShuffleQueue();
			// With two or fewer entries the plain shuffle result is kept.
			if (shuffledIndexQueue.Count <= 2) {
				return;
			}
			int indexOfCurrentSong = shuffledIndexQueue.IndexOf(currentTrack);
			UnityEngine.Debug.Log("index of current track in shuffle queue "+ currentTrack);
			// Picks the slot just before the current track, wrapping to the last slot when the
			// track is first or absent, and swaps track 0 into it. Example: [2,3,0,1] with current
			// 3 at slot 1 gives target slot 0; 0 sits at slot 2, so 2 moves there and the result
			// is [0,3,2,1].
			int indexTemp = indexOfCurrentSong - 1;
			if (indexTemp < 0) {
				indexTemp = shuffledIndexQueue.Count - 1;
			}
			int swapTarget = shuffledIndexQueue.IndexOf(0);
			shuffledIndexQueue[swapTarget] = shuffledIndexQueue[indexTemp];
			shuffledIndexQueue[indexTemp] = 0;


			for (int i = 0; i < shuffledIndexQueue.Count; i++) {
				UnityEngine.Debug.Log("shuffled result " + shuffledIndexQueue[i]);
			}
		}
	}
}
