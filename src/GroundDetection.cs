using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// Probes below the motor's capsule for walkable ground. Surfaces steeper than groundLimit (in
	/// degrees from up) are not ground, and colliders on non-stable layers never are.
	/// </summary>
	public class GroundDetection : MonoBehaviour
	{
		public float groundLimit = 60f;
		public float probeDistance = 0.3f;
		/// <summary>The game's ground layers: 0, 21 and 23 (vert ramps).</summary>
		public LayerMask groundMask = 10485761;

		/// <summary>
		/// The water layer (4): solid to hits, but never ground to stand on.
		/// </summary>
		public static bool LayerIsNonStable(int layer)
		{
			return layer == NonStableLayer;
		}

		private const int NonStableLayer = 4;

		/// <summary>
		/// Casts the capsule down from its position (raised by the drop of the step that brought it
		/// there); true with the first hit when stable ground lies within probeDistance under its
		/// bottom or anywhere along that drop.
		/// </summary>
		public bool ProbeGround(Vector3 position, CapsuleCollider capsule, out RaycastHit hit, float drop = 0f)
		{
			float radius = capsule != null ? capsule.radius : 0.5f;
			Vector3 origin = position + Vector3.up * (radius + probeDistance + drop);
			if (Physics.SphereCast(origin, radius * 0.9f, Vector3.down, out hit, probeDistance * 2f + drop, groundMask.value)
				&& hit.collider != null
				&& !LayerIsNonStable(hit.collider.gameObject.layer)
				&& Vector3.Angle(hit.normal, Vector3.up) < groundLimit)
			{
				return true;
			}
			return false;
		}
	}
}
