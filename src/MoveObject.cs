/*
 * Moves and spins an object at fixed per-second rates when a caller passes the camera position. It
 * skips inactive objects and any 50 units or more away (2500 is 50 squared). Init must run first;
 * a found rigidbody is driven through physics, otherwise the transform is edited.
 */
using UnityEngine;

namespace Reptile
{
	public class MoveObject : MonoBehaviour
	{
		public Vector3 moveVelocity;

		public Vector3 rotateVelocity;

		public Transform lookAt;

		public bool LocalRotation;

		private Rigidbody body;

		internal Transform tf;

		public float maxUpdateDistanceSqrd = 2500f;

		public void Init()
		{
			tf = base.transform;
			body = GetComponent<Rigidbody>();
			if (body == null)
			{
				// A body found in children is moved using this object's transform as the base.
				body = GetComponentInChildren<Rigidbody>();
			}
		}

		public void UpdateMoveObject(Vector3 currentCameraPosition)
		{
			if (!base.gameObject.activeSelf || !((currentCameraPosition - tf.position).sqrMagnitude < maxUpdateDistanceSqrd))
			{
				return;
			}
			if (body == null)
			{
				UpdateMoveTransform();
			}
			else
			{
				UpdateMoveBody();
			}
		}

		private void UpdateMoveTransform()
		{
			float frameTime = Core.dt;
			// lookAt overrides rotateVelocity; LocalRotation picks parent or world angles.
			if (lookAt != null)
			{
				tf.LookAt(lookAt);
			}
			else if (LocalRotation)
			{
				if (rotateVelocity.sqrMagnitude > 0f)
				{
					tf.localEulerAngles += rotateVelocity * frameTime;
				}
			}
			else if (rotateVelocity.sqrMagnitude > 0f)
			{
				tf.eulerAngles += rotateVelocity * frameTime;
			}
			if (moveVelocity.sqrMagnitude > 0f)
			{
				tf.position += moveVelocity * frameTime;
			}
		}

		private void UpdateMoveBody()
		{
			float frameTime = Core.dt;
			if (moveVelocity.sqrMagnitude > 0f)
			{
				body.MovePosition(tf.position + moveVelocity * frameTime);
			}
			if (rotateVelocity.sqrMagnitude > 0f)
			{
				// At 90 degrees per second on Y and dt 0.02, each step adds 1.8 degrees.
				body.MoveRotation(Quaternion.Euler(tf.eulerAngles + rotateVelocity * frameTime));
			}
		}
	}
}
