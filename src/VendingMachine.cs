using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// A machine that gives out a reward per kick; an UNLOCKABLE_DROP drops its unlockable pickup.
	/// </summary>
	public class VendingMachine : MonoBehaviour
	{
		public enum Reward
		{
			NOTHING,
			BOOST_CHARGE,
			UNLOCKABLE_DROP
		}

		public Reward[] rewards = new Reward[0];

		/// <summary>
		/// Carries the Pickup whose unlockable the machine drops.
		/// </summary>
		public GameObject unlockableDrop;
	}
}
