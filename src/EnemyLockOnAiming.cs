/*
 * Moves an aim point across the ground plane after the player and tracks whether it has locked on.
 * ResetAiming scatters the point up to 20 units away, or half the player distance if smaller.
 * AimingUpdate, attached in Init, steers it each update. It blends the sampled player velocity
 * with a pull toward the player, favouring the pull more the slower the player moves. Lock-on
 * starts within 0.5 units. It ends after 0.5 s outside 0.35 units, or at once beyond 0.6.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Reptile
{
	public class EnemyLockOnAiming : MonoBehaviour
	{
		[SerializeField]
		private float lowAlignmentVelocityFactor = 0.6f;

		[SerializeField]
		private float highAlignmentVelocityFactor = 3f;

		private Vector3 targetPos;

		private Player player;

		private EnemyPositioningInfo info;

		private EnemyFirearm firearm;

		private float sampleVelTimer;

		private Vector3 sampleVel;

		private Vector3 currentVel;

		private Vector3 targetVel;

		private Vector3 localVel;

		private bool lockOn;

		private float lockOnTimeOut;

		private float alignmentFactor;

		public bool LockOn
		{
			get
			{
				return this.lockOn;
			}
		}

		public void Init(BasicEnemy enemy, Player playerToTarget, EnemyPositioningInfo positionInfo, EnemyFirearm targetedFirearm)
		{
			this.player = playerToTarget;
			this.info = positionInfo;
			this.firearm = targetedFirearm;
			enemy.OnUpdateActive.AddListener(new UnityAction(this.AimingUpdate));
		}

		public void ResetAiming()
		{
			Vector3 insideUnitSphere = UnityEngine.Random.insideUnitSphere;
			insideUnitSphere.y = 0f;
			insideUnitSphere = insideUnitSphere.normalized * Mathf.Min(20f, this.info.DistToPlayer / 2f);
			this.targetPos = this.player.tf.position + insideUnitSphere;
			this.currentVel = Vector3.zero;
			this.SamplePlayerVelocity();
		}

		public void AimingUpdate()
		{
			Vector3 a = this.player.tf.position - this.targetPos;
			a.y = 0f;
			this.sampleVelTimer -= Core.dt;
			if (this.sampleVelTimer < 0f)
			{
				this.SamplePlayerVelocity();
			}
			// 1 at standstill and 0 once squared speed reaches boostSpeed², or half that when not
			// treated as grounded. Example: grounded, boostSpeed 10, speed 5 gives 1 − 25/100 =
			// 0.75.
			this.alignmentFactor = 1f - Mathf.Clamp01(this.player.GetPracticalWorldVelocity().sqrMagnitude * Core.dt / Time.fixedDeltaTime / (Mathf.Pow(this.player.boostSpeed, 2f) * ((!this.player.TreatPlayerAsSortaGrounded()) ? 0.5f : 1f)));
			this.localVel = Vector3.Lerp(this.sampleVel * this.lowAlignmentVelocityFactor, a * this.highAlignmentVelocityFactor, this.alignmentFactor);
			this.targetVel = this.localVel;
			// Smoothing is faster on the ground (0.1 per update) than in the air (0.04).
			this.currentVel = Vector3.Lerp(this.currentVel, this.targetVel, this.player.TreatPlayerAsSortaGrounded() ? 0.1f : 0.04f);
			this.targetPos += this.currentVel * Core.dt;
			if (this.lockOn)
			{
				if (!this.InLockOnRange(0.35f))
				{
					this.lockOnTimeOut += Core.dt;
				}
				else
				{
					this.lockOnTimeOut = 0f;
				}
				if (this.lockOnTimeOut > 0.5f || !this.InLockOnRange(0.6f))
				{
					this.lockOn = false;
				}
			}
			this.CheckLockOnTarget();
		}

		private void SamplePlayerVelocity()
		{
			this.sampleVel = this.player.GetPracticalWorldVelocity() * Core.dt / Time.fixedDeltaTime;
			this.sampleVel.y = 0f;
			// Resampling comes every 1 s for a fast player and every 0.1 s for one standing still.
			this.sampleVelTimer = Mathf.Lerp(1f, 0.1f, this.alignmentFactor);
		}

		private void CheckLockOnTarget()
		{
			if (this.InLockOnRange(0.5f) && !this.lockOn)
			{
				this.SamplePlayerVelocity();
				this.currentVel = this.sampleVel;
				this.targetPos = this.player.tf.position;
				this.lockOn = true;
				this.lockOnTimeOut = 0f;
			}
		}

		private bool InLockOnRange(float range = 0.5f)
		{
			Vector3 a = this.player.tf.position - this.targetPos;
			a.y = 0f;
			return a.sqrMagnitude < range * range;
		}

		public Vector3 GetTargetPos()
		{
			return this.targetPos;
		}
	}
}
