using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// A pedestrian or bird in a StreetLifeCluster. Its trigger reports whatever touches it to the
	/// cluster, which pushes it away.
	/// </summary>
	public abstract class StreetLife : MonoBehaviour
	{
		/// <summary>Sets the values that differ between kinds of street life.</summary>
		public abstract StreetLifeHot InitCustomValues(StreetLifeHot streetLifeHot);

		private void OnTriggerEnter(Collider other)
		{
			if (cluster != null)
			{
				cluster.Jostle(this, other.transform);
			}
		}

		public void PlayJostleSound()
		{
			lastAudioTime = Time.time;
			if (audioSource == null)
			{
				audioSource = GetComponentInChildren<AudioSource>();
			}
			Core.Instance.AudioManager.PlaySfxGameplay(jostleSound, audioSource);
		}

		public SfxClip jostleSound;

		/// <summary>Pushing this one by a player counts as a crime for the wanted level.</summary>
		public bool reportJostleAsCrime;

		public float moveAwaySpeed = 4f;

		public float moveAwayDuration = 0.5f;

		public string idleAnimation = "idle";

		public string walkAnimation = "walk";

		public string moveAwayAnimation = "moveAway";

		public Junk attachedJunk;

		// Far in the past, so the first jostle is reported and heard.
		internal float lastJostleTime = float.MinValue;

		internal float lastAudioTime = float.MinValue;

		internal StreetLifeCluster cluster;

		internal int clusterIndex;

		private AudioSource audioSource;
	}
}
