/*
 * Resets the required NPC's dialogue level to 0 each time it is enabled.
 */
using UnityEngine;

namespace Reptile
{
	[RequireComponent(typeof(NPC))]
	public class Taxi : MonoBehaviour
	{
		public void OnEnable()
		{
			base.GetComponent<NPC>().dialogueLevel = 0;
		}
	}
}
