using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// A loose physics object (a can, a box, a ball) that can be kicked around. The JunkBehaviour
	/// that owns it notices when it moves and puts it back at its origin when restored.
	/// </summary>
	public class Junk : MonoBehaviour
	{
		/// <summary>Puts the junk back where it started, at rest.</summary>
		public void Restore()
		{
			if (junkBehaviour != null)
			{
				JunkBehaviour.RestoreSingle(junkBehaviour, this);
			}
			else
			{
				ResetToOrigin();
			}
		}

		internal void ResetToOrigin()
		{
			transform.SetPositionAndRotation(originPosition, originRotation);
			destroyTimer = 0f;
			if (rigidBody != null)
			{
				rigidBody.velocity = Vector3.zero;
				rigidBody.angularVelocity = Vector3.zero;
			}
		}

		public Rigidbody rigidBody;

		/// <summary>Index of this junk in its JunkBehaviour.</summary>
		internal int _startIndex;

		internal Vector3 originPosition;

		internal Quaternion originRotation;

		/// <summary>Seconds the junk has been moving since it was kicked.</summary>
		internal float destroyTimer;

		internal JunkBehaviour junkBehaviour;
	}
}
