/*
 * Reports whether the player is grinding on the enemy or did so within the last two seconds. A
 * countdown hooked into Core.OnUpdate by Init keeps that window open, and OnDestroy removes the
 * hook.
 */
using UnityEngine;

namespace Reptile
{
	public class EnemyGrindLines : MonoBehaviour
	{
		public bool BeingGrindedByPlayer
		{
			get
			{
				return this.beingGrindedByPlayer;
			}
			set
			{
				this.beingGrindedByPlayer = value;
			}
		}

		public bool PlayerActiveOnEnemy
		{
			get
			{
				return this.beingGrindedByPlayer || this.playerOnBodyTimer > 0f;
			}
		}

		public void Init()
		{
			Core.OnUpdate += new Core.OnUpdateHandler(this.PlayerOnBodyUpdate);
		}

		public virtual void OnDestroy()
		{
			Core.OnUpdate -= new Core.OnUpdateHandler(this.PlayerOnBodyUpdate);
		}

		/// <summary>
		/// While grinding, the timer is held at 2. After the player stops, PlayerActiveOnEnemy
		/// stays true for about 2 seconds of Core.dt.
		/// </summary>
		private void PlayerOnBodyUpdate()
		{
			if (this.beingGrindedByPlayer)
			{
				this.playerOnBodyTimer = 2f;
				return;
			}
			if (this.playerOnBodyTimer > 0f)
			{
				this.playerOnBodyTimer -= Core.dt;
			}
		}

		private bool beingGrindedByPlayer;

		private float playerOnBodyTimer;
	}
}
