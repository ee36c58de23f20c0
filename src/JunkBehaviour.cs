using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// Keeps track of a set of junk: which pieces were kicked and are moving, and which are parked
	/// and not updated at all (pooled junk waiting to be spawned).
	/// </summary>
	public class JunkBehaviour
	{
		/// <summary>
		/// Takes the junk on: each piece remembers its index and its current place as its origin.
		/// </summary>
		public void Init(Junk[] junkToHandle)
		{
			junk = junkToHandle;
			kickedJunkIndex = new bool[junk.Length];
			nonupdatingJunkIndex = new bool[junk.Length];
			for (int i = 0; i < junk.Length; i++)
			{
				Junk piece = junk[i];
				piece._startIndex = i;
				piece.junkBehaviour = this;
				piece.originPosition = piece.transform.position;
				piece.originRotation = piece.transform.rotation;
				if (piece.rigidBody == null)
				{
					piece.rigidBody = piece.GetComponent<Rigidbody>();
				}
			}
		}

		/// <summary>
		/// A resting piece that picks up speed was kicked; a kicked piece that slows down has
		/// settled. A piece still moving after maxMovingTime (fallen out of the level) is restored.
		/// </summary>
		public static void JunkUpdate(JunkBehaviour junkBehaviour, float dt)
		{
			Junk[] junk = junkBehaviour.junk;
			for (int i = 0; i < junk.Length; i++)
			{
				Junk piece = junk[i];
				if (junkBehaviour.nonupdatingJunkIndex[i] || !piece.enabled)
				{
					continue;
				}
				float sqrSpeed = piece.rigidBody.velocity.sqrMagnitude;
				if (!junkBehaviour.kickedJunkIndex[i])
				{
					if (sqrSpeed > kickedSpeed * kickedSpeed)
					{
						junkBehaviour.kickedJunkIndex[i] = true;
						piece.destroyTimer = 0f;
					}
					continue;
				}
				piece.destroyTimer += dt;
				if (sqrSpeed < settledSpeed * settledSpeed)
				{
					junkBehaviour.kickedJunkIndex[i] = false;
					piece.rigidBody.velocity = Vector3.zero;
					piece.rigidBody.angularVelocity = Vector3.zero;
				}
				else if (piece.destroyTimer > maxMovingTime)
				{
					RestoreSingle(junkBehaviour, piece);
				}
			}
		}

		/// <summary>Puts every piece that is updated back at its origin.</summary>
		public static void RestoreAll(JunkBehaviour junkBehaviour)
		{
			Junk[] junk = junkBehaviour.junk;
			for (int i = 0; i < junk.Length; i++)
			{
				if (!junkBehaviour.nonupdatingJunkIndex[i])
				{
					RestoreSingle(junkBehaviour, junk[i]);
				}
			}
		}

		/// <summary>
		/// Puts the piece back at its origin, at rest; a parked piece is updated again from now on.
		/// </summary>
		public static void RestoreSingle(JunkBehaviour junkBehaviour, Junk junk)
		{
			int index = junk._startIndex;
			junkBehaviour.kickedJunkIndex[index] = false;
			if (junkBehaviour.nonupdatingJunkIndex[index])
			{
				junkBehaviour.nonupdatingJunkIndex[index] = false;
				junk.rigidBody.isKinematic = false;
			}
			junk.ResetToOrigin();
		}

		/// <summary>Parks the piece: held still and skipped by JunkUpdate until restored.</summary>
		public static void SetJunkToNotUpdate(JunkBehaviour junkBehaviour, Junk junk)
		{
			int index = junk._startIndex;
			junkBehaviour.nonupdatingJunkIndex[index] = true;
			junkBehaviour.kickedJunkIndex[index] = false;
			junk.rigidBody.isKinematic = true;
			junk.rigidBody.velocity = Vector3.zero;
			junk.rigidBody.angularVelocity = Vector3.zero;
		}

		public static bool IsJunkNonUpdating(bool[] nonupdatingJunkIndex, int index)
		{
			return nonupdatingJunkIndex[index];
		}

		public static bool IsJunkMoving(bool[] kickedJunkIndex, int index)
		{
			return kickedJunkIndex[index];
		}

		/// <summary>Per piece: kicked and still moving.</summary>
		public bool[] kickedJunkIndex;

		/// <summary>Per piece: parked, not updated.</summary>
		public bool[] nonupdatingJunkIndex;

		private Junk[] junk;

		private const float kickedSpeed = 0.5f;

		private const float settledSpeed = 0.1f;

		private const float maxMovingTime = 10f;
	}
}
