using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// A cop spawner in the ground: the tube rises to let a cop out, and rises again to take back a
	/// cop who runs away to it, then goes down with him. One cop at a time claims it for a return.
	/// </summary>
	public class PoliceTubeSpawner : BasicEnemySpawner
	{
		public enum TubeState
		{
			DOWN,
			UPTOSPAWN,
			UPTORETURN
		}

		/// <summary>
		/// Rises upHeight when the tube is up; the cop stands on spawnTransform.
		/// </summary>
		[SerializeField] private Transform tube;
		[SerializeField] private Transform spawnTransform;
		[SerializeField] private float upHeight = 2f;
		[SerializeField] private float spawnUpDuration = 2f;

		private TubeState state;
		private float tubeStateTime;
		private bool claimedForReturn;

		public TubeState State
		{
			get { return state; }
		}

		public float TubeStateTime
		{
			get { return tubeStateTime; }
		}

		public bool ClaimedForReturn
		{
			get { return claimedForReturn; }
		}

		public Transform GetSpawnTransform()
		{
			return spawnTransform != null ? spawnTransform : transform;
		}

		public override bool SpawnEnemy(EnemyType targetEnemyType, Vector3 playerPosition, bool forceSpawn = false)
		{
			if (claimedForReturn || !base.SpawnEnemy(targetEnemyType, playerPosition, forceSpawn))
			{
				return false;
			}
			SetState(TubeState.UPTOSPAWN);
			return true;
		}

		/// <summary>
		/// Returns the spot beside the tube, on the cop's side, where he waits for it to rise.
		/// </summary>
		public Vector3 ClaimForReturn(Vector3 fromPosition)
		{
			claimedForReturn = true;
			Vector3 side = fromPosition - tf.position;
			side.y = 0f;
			return tf.position + side.normalized * 1.5f;
		}

		public void UnclaimForReturn()
		{
			claimedForReturn = false;
			if (state == TubeState.UPTORETURN)
			{
				SetState(TubeState.DOWN);
			}
		}

		public void ComeUpForReturn()
		{
			SetState(TubeState.UPTORETURN);
		}

		public void ReadyToGoDown()
		{
			SetState(TubeState.DOWN);
		}

		private void SetState(TubeState setState)
		{
			state = setState;
			tubeStateTime = 0f;
		}

		protected override void UpdateSpawner()
		{
			base.UpdateSpawner();
			tubeStateTime += Core.dt;
			if (state == TubeState.UPTOSPAWN && tubeStateTime > spawnUpDuration)
			{
				SetState(TubeState.DOWN);
			}
			if (tube != null)
			{
				Vector3 localPosition = tube.localPosition;
				localPosition.y = Mathf.MoveTowards(localPosition.y, state == TubeState.DOWN ? 0f : upHeight, upHeight * Core.dt);
				tube.localPosition = localPosition;
			}
		}
	}
}
