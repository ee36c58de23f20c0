using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// One point of an AI path, with what the AI does on its way to the next one. A waypoint with a
	/// jump point makes the AI jump there.
	/// </summary>
	public class PlayerAIWaypoint : MonoBehaviour
	{
		public enum JumpPointBehavoir
		{
			NONE,
			TRICK_AT_JUMP_POINT,
			AIRDASH_AT_JUMP_POINT
		}

		public Transform jumpPoint;
		public JumpPointBehavoir jumpPointBehavoir;

		public float wait;
		public bool walk;
		public bool slide;
		public bool boost;
		public bool trick;
		public bool unequipMovestyle;

		/// <summary>
		/// Sideways input while grinding through a corner, -1 to 1.
		/// </summary>
		public float grindTiltCorner;

		public bool skipIfCantReach;
		public bool ignoreObstructions;
		public bool autoTeleport;
		public bool dontCheatTeleportTo;
		public bool hasTriggerPlayerNeedsToPass;

		public Vector3 position
		{
			get { return transform.position; }
		}

		public Vector3 jumpPosition
		{
			get { return jumpPoint.position; }
		}

		public float jumpPointScale
		{
			get { return jumpPoint.localScale.x; }
		}

		public bool IsJumper()
		{
			return jumpPoint != null;
		}
	}
}
