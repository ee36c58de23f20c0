/*
 * Latches a hit when a layer 18 collider enters this trigger. Callers poll and clear it through
 * ReceivedHit.
 */
using UnityEngine;

namespace Reptile
{
	public class DJCollider : MonoBehaviour
	{
		public void Activate()
		{
			activated = true;
			receivedHit = false;
		}

		public void Deactivate()
		{
			activated = false;
			receivedHit = false;
		}

		/// <summary>
		/// Reads and clears the flag in one call, so each latched hit is reported once.
		/// </summary>
		public bool ReceivedHit()
		{
			bool result = receivedHit;
			receivedHit = false;
			return result;
		}

		private void OnTriggerEnter(Collider other)
		{
			if (other.gameObject.layer == 18)
			{
				receivedHit = true;
			}
		}

		private bool receivedHit;

		private bool activated;
	}
}
