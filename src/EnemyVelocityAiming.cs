using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// A simple aiming system used by enemies to aim on player.
	/// It makes the enemies "drag" the player according to their velocity.
	/// </summary>
	public class EnemyVelocityAiming : MonoBehaviour
	{
		[SerializeField] private float aimAcc = 3f;
		[SerializeField] private float maxAimSpeed = 20;
		private float aimMaxSpeed;
		private Vector3 targetPos;
		private Vector3 aimVel;

		private Player player;

		/// <summary>
		/// Until ResetAiming runs, the aim point stays at the world origin.
		/// </summary>
		public void Init(Player playerToTarget)
		{
			Core.OnUpdate += AimingUpdate;
			this.player = playerToTarget;
		}

		public virtual void OnDestroy()
		{
			Core.OnUpdate -= AimingUpdate;
		}

		public void ResetAiming()
		{
			// Puts the aim point on the player when they are within 10 flat units, else 10 units
			// from the enemy toward them. It is always at the enemy's height, with a starting
			// speed of a quarter of max, 5 at the default 20.
			aimMaxSpeed = this.maxAimSpeed;

			// Setup target pos
			targetPos = transform.position;
			Vector3 diff = player.tf.position - targetPos;

			diff.y = 0;
			Vector3 dir = diff.normalized;

			//if player is very close, percieve exact location, otherwise aim a bit ahead of them
			if (diff.magnitude < 10)
			{
				targetPos = player.tf.position;
			}
			else
			{
				targetPos += dir * 10;
			}

			targetPos.y = transform.position.y;
			aimVel = dir * aimMaxSpeed * 0.25f;
		}

		public void AimingUpdate()
		{
			Vector3 diffPos = player.tf.position - targetPos;

			Vector3 diff = new Vector3(diffPos.x, 0, diffPos.z);
			Vector3 dir = diff.normalized;

			//if enemy is close, accelerate
			if (diff.magnitude < 3)
			{
				aimMaxSpeed = Mathf.Max(player.GetForwardSpeed() + 1f, 7f);
				dir = diffPos.normalized;
			}
			else
			{
				aimMaxSpeed = maxAimSpeed / 2;
			}

			aimVel += dir * aimAcc;

			if (aimVel.magnitude > aimMaxSpeed)
			{
				aimVel = aimVel.normalized * aimMaxSpeed;
			}

			targetPos += aimVel * Core.dt;
		}

        public Vector3 GetTargetPos()
        {
            return targetPos;
        }

        public Vector3 GetSpread()
        {
            return Vector3.zero;
        }
	}
}
