/*
 * Sets up the referenced rigidbody at start so physics can spin it about Y only, without moving,
 * falling or spinning forever.
 */
using UnityEngine;

namespace Reptile
{
	public class BannerSpin : MonoBehaviour
	{
		[SerializeField]
		private Rigidbody rigidBody;

		private void Start()
		{
			rigidBody.centerOfMass = Vector3.zero;
			rigidBody.inertiaTensorRotation = new Quaternion(1f, 0f, 1f, 0f);
			rigidBody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionX;
			// Freezing every axis and then clearing one bit leaves Y rotation as the only free
			// motion.
			rigidBody.constraints &= ~RigidbodyConstraints.FreezeRotationY;
			rigidBody.useGravity = false;
			rigidBody.isKinematic = false;
			rigidBody.angularDrag = 0.7f;
		}
	}
}
