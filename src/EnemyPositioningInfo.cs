/*
 * Lazily computes and caches an enemy's offset, directions and distances to one player. Each
 * property returns its cached field when its flag is set; otherwise its Calc method computes,
 * stores and flags the value. The derived values all read DiffToPlayer, so they share one
 * subtraction. Init must run before any read, and its Core.OnLateUpdate callback clears every flag
 * so that later reads use fresh positions.
 */
using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// A class that clalculates most enemy positioning info, but will not calculate it if
	/// the info is never requested.
	///
	/// Done for optimization reasons.
	/// </summary>
	public class EnemyPositioningInfo : MonoBehaviour
	{
		private Player player;
		private BasicEnemy enemy;

		private bool diffToPlayerSet;
		private Vector3 diffToPlayer;
		public Vector3 DiffToPlayer
		{
			get
			{
				if (diffToPlayerSet) return diffToPlayer;
				return CalcDiffToPlayer();
			}
		}

		private bool dirToPlayerSet;
		private Vector3 dirToPlayer;
		public Vector3 DirToPlayer
		{
			get
			{
				if (dirToPlayerSet) return dirToPlayer;
				return CalcDirToPlayer();
			}
		}

		private bool distToPlayerSet;
		private float distToPlayer;
		public float DistToPlayer
		{
			get
			{
				if (distToPlayerSet) return distToPlayer;
				return CalcDistToPlayer();
			}
		}

		private bool sqrDistToPlayerSet;
		private float sqrDistToPlayer;
		public float SqrDistToPlayer
		{
			get
			{
				if (sqrDistToPlayerSet) return sqrDistToPlayer;
				return CalcSqrDistToPlayer();
			}
		}

		private bool sqrFlatDistToPlayerSet;
		private float sqrFlatDistToPlayer;
		public float SqrFlatDistToPlayer
		{
			get
			{
				if (sqrFlatDistToPlayerSet) return sqrFlatDistToPlayer;
				return CalcSqrFlatDistToPlayer();
			}
		}

		private bool flatDirToPlayerSet;
		private Vector3 flatDirToPlayer;
		public Vector3 FlatDirToPlayer
		{
			get
			{
				if (flatDirToPlayerSet) return flatDirToPlayer;
				return CalcFlatDirToPlayer();
			}
		}

		public void Init(Player targetPlayer, BasicEnemy targetEnemy)
		{
			this.player = targetPlayer;
			this.enemy = targetEnemy;
			// Removed again in OnDestroy, so the subscription lasts only as long as this
			// component.
			Core.OnLateUpdate += LateUpdateInfo;
		}

		public void OnDestroy()
		{
			Core.OnLateUpdate -= LateUpdateInfo;
		}

		private Vector3 CalcDiffToPlayer()
		{
			diffToPlayer = player.tf.position - enemy.tf.position;
			diffToPlayerSet = true;
			return diffToPlayer;
		}

		private Vector3 CalcDirToPlayer()
		{
			// Reading DiffToPlayer here also fills that cache if it was empty.
			dirToPlayer = DiffToPlayer.normalized;
			dirToPlayerSet = true;
			return dirToPlayer;
		}

		private Vector3 CalcFlatDirToPlayer()
		{
			// Starts from the 3D direction, drops y and renormalises: (0.6, 0.8, 0) becomes (0.6,
			// 0, 0), then (1, 0, 0).
			flatDirToPlayer = DirToPlayer;
			flatDirToPlayer.y = 0;
			flatDirToPlayer.Normalize();
			flatDirToPlayerSet = true;
			return flatDirToPlayer;
		}

		private float CalcDistToPlayer()
		{
			distToPlayer = DiffToPlayer.magnitude;
			distToPlayerSet = true;
			return distToPlayer;
		}

		private float CalcSqrDistToPlayer()
		{
			this.sqrDistToPlayer = DiffToPlayer.sqrMagnitude;
			sqrDistToPlayerSet = true;
			return sqrDistToPlayer;
		}

		private float CalcSqrFlatDistToPlayer()
		{
			Vector3 diffCopy = DiffToPlayer;
			// Height is ignored: a diff of (3, 4, 4) becomes (3, 0, 4), which gives 25.
			diffCopy.y = 0;
			this.sqrFlatDistToPlayer = diffCopy.sqrMagnitude;
			sqrFlatDistToPlayerSet = true;
			return sqrFlatDistToPlayer;
		}

		private void LateUpdateInfo()
		{
			// Until this runs, every value keeps the positions from its first read, even if either
			// transform has moved since.
			diffToPlayerSet = dirToPlayerSet = distToPlayerSet = sqrDistToPlayerSet = flatDirToPlayerSet = sqrFlatDistToPlayerSet = false;
		}
	}
}
