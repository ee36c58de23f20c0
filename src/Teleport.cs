using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// Puts a player who touches a closed exit back at teleportTo.
	/// </summary>
	public class Teleport : MonoBehaviour
	{
		public Transform teleportTo;

		public void DoTeleport(Player player)
		{
			WorldHandler.instance.PlacePlayerAt(player, teleportTo);
		}
	}
}
