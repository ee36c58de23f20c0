/*
 * Links a set of graffiti spots to an enemy, so finishing a spot damages that enemy. Results are
 * also passed to onGSpotStateChanged listeners. Init resets and hides the spots, and callers show,
 * hide or reset them together.
 */
using UnityEngine;

namespace Reptile
{
	public class EnemyGraffitiSpotDamager : MonoBehaviour
	{
		public GraffitiSpotFinisher[] GSpots
		{
			get
			{
				return this.gSpots;
			}
		}

		public bool SpotsActive
		{
			get
			{
				return this.spotsActive;
			}
		}

		/// <summary>
		/// Spots start hidden with default data. The event is created if the inspector left it
		/// null, so listeners can be added after Init.
		/// </summary>
		public void Init(BasicEnemy enemy)
		{
			for (int i = 0; i < this.gSpots.Length; i++)
			{
				this.gSpots[i].enemyDamager = this;
				this.gSpots[i].SetDefaultData(null);
				this.gSpots[i].gameObject.SetActive(false);
			}
			this.linkedEnemy = enemy;
			if (this.onGSpotStateChanged == null)
			{
				this.onGSpotStateChanged = new OnGSpotStateChanged();
			}
		}

		/// <summary>
		/// Listeners hear the result before damage is dealt. Each FINISHED report deals
		/// damageToDeal, so two finished spots deal it twice.
		/// </summary>
		public virtual void SetGraffitiResult(GraffitiSpotFinisher gSpotFinisher, GraffitiState result)
		{
			if (this.onGSpotStateChanged != null)
			{
				this.onGSpotStateChanged.Invoke(gSpotFinisher, result);
			}
			if (result == GraffitiState.FINISHED)
			{
				this.linkedEnemy.ReceiveDamage(this.damageToDeal);
			}
		}

		/// <summary>
		/// Shows or hides every spot together and records the choice for SpotsActive.
		/// </summary>
		public void SetGraffitiSpotsActive(bool active)
		{
			this.spotsActive = active;
			for (int i = 0; i < this.gSpots.Length; i++)
			{
				this.gSpots[i].gameObject.SetActive(active);
			}
		}

		/// <summary>
		/// Clears and cancels every spot, and hides it, without changing SpotsActive.
		/// </summary>
		public void ResetGraffitiSpots()
		{
			for (int i = 0; i < this.gSpots.Length; i++)
			{
				this.gSpots[i].ClearPaint();
				this.gSpots[i].SetState(GraffitiState.CANCEL);
				this.gSpots[i].gameObject.SetActive(false);
			}
		}

		[SerializeField]
		private GraffitiSpotFinisher[] gSpots;

		[SerializeField]
		private int damageToDeal = 1;

		private BasicEnemy linkedEnemy;

		private bool spotsActive;

		public OnGSpotStateChanged onGSpotStateChanged;
	}
}
