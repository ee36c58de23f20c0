/*
 * Moves an AudioReverbZone to the point of a possibly rotated box that is nearest a listener
 * position, so the zone follows the listener but stays inside the box. SetZonePosition expresses
 * the offset in the box's local axes, clamps each axis and turns the result back into a world
 * position. Awake centers the zone by passing in the box's own position.
 */
using UnityEngine;

namespace Reptile
{
	[RequireComponent(typeof(BoxCollider))]
	public class AudioRectangularReverb : MonoBehaviour
	{
		private void Awake()
		{
			this.collider = base.GetComponent<BoxCollider>();
			this.SetZonePosition(base.transform.position);
		}

		public void SetZonePosition(Vector3 listenerPosition)
		{
			Vector3 offset = listenerPosition - base.transform.position;
			float right = Vector3.Dot(offset, base.transform.right);
			float up = Vector3.Dot(offset, base.transform.up);
			float forward = Vector3.Dot(offset, base.transform.forward);
			// Half the scaled collider size minus the zone's maxDistance, so the zone's full
			// radius fits inside the box; with scale 2, size 10 and maxDistance 3, the X offset is
			// clamped to ±7.
			float halfExtentX = 0.5f * base.transform.localScale.x * this.collider.size.x - this.audioReverbZone.maxDistance;
			float halfExtentY = 0.5f * base.transform.localScale.y * this.collider.size.y - this.audioReverbZone.maxDistance;
			float halfExtentZ = 0.5f * base.transform.localScale.z * this.collider.size.z - this.audioReverbZone.maxDistance;
			right = Mathf.Clamp(right, -halfExtentX, halfExtentX);
			up = Mathf.Clamp(up, -halfExtentY, halfExtentY);
			forward = Mathf.Clamp(forward, -halfExtentZ, halfExtentZ);
			Vector3 clampedOffset = base.transform.right * right + base.transform.up * up + base.transform.forward * forward;
			this.audioReverbZone.transform.position = base.transform.position + clampedOffset;
		}

		public AudioReverbZone audioReverbZone;

		private BoxCollider collider;
	}
}
