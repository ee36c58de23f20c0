/*
 * Keeps a rolling history of the player's position and a 0–1 targetability score. Both are
 * refreshed on a timer from the enemy's OnUpdateActive event, which Init subscribes to. The score
 * rises with the player's speed and with how much their velocity changes between samples. A higher
 * score makes GetTargetPos pick an older position and makes GetSpread wider.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
	/// <summary>
	/// Selects a player position based on the player's movement
	///
	/// Fast, unpredictable movement results in the enemy targeting an older player position
	/// </summary>
	public class EnemyTargetabilityAiming : MonoBehaviour
	{
		[SerializeField] private int playerPositionHistoryLength = 15;
		[SerializeField] private float sampleInterval = 0.03f;
		[SerializeField] private bool targetabilityLossOnBoost;

		private List<Vector3> playerPositionHistory = new List<Vector3>();

		private int sampleSize = 1;

		private float targetability;
		public float TargetAbility { get { return targetability; } }

		private Player player;
		private float lastSampleTime;

		private Vector3 lastPlayerVel;

		private float lastPlayerMovementVariability;

		public void Init(BasicEnemy enemy, Player playerToTarget)
		{
			player = playerToTarget;
			enemy.OnUpdateActive.AddListener(UpdateAiming);
		}

		public void UpdateAiming()
		{
			if(Time.time > lastSampleTime + sampleInterval)
			{
				AddHistory();
			}
		}

		public Vector3 GetTargetPos()
		{
			if(playerPositionHistory.Count > 0)
			{
				// The index runs from the newest entry at targetability 0 to the oldest at 1; with
				// 15 entries and 0.5, Lerp(14, 0, 0.5) gives 7.
				int i = Mathf.RoundToInt(Mathf.Lerp(playerPositionHistory.Count - 1, 0, targetability));
				return playerPositionHistory[i];
			}
			return transform.position + transform.forward; //backup if history gets corrupted
		}

		public Vector3 GetSpread()
		{
			float spread = Mathf.Lerp(2, 10, targetability);
			return new Vector3(Mathf.Sin(Time.time * 2), Mathf.Cos(Time.time * 2), Mathf.Sin(Time.time * 2)) * spread;
		}

		private void AddHistory()
		{
			playerPositionHistory.Add(player.tf.position);
			if(playerPositionHistory.Count > playerPositionHistoryLength)
			{
				playerPositionHistory.RemoveAt(0);
			}

			//just use velocity variability
			Vector3 vel = player.GetPracticalVelocity();
			float playerMovementVariability = Vector3.Distance(vel, lastPlayerVel);
			if(targetabilityLossOnBoost)
			{
				// While boosting, each sample counts as 0.6, which pushes the average above 0.5;
				// once the score passes 0.5 without boosting, samples count as 0 and pull it back
				// down.
				if(player.boosting)
				{
					playerMovementVariability = 0.6f;
				}
				else if(targetability > 0.5f)
				{
					playerMovementVariability = 0;
				}
			}
			
			lastPlayerVel = vel;

			// Capped at 60, the running mean becomes a moving average that weights each new sample
			// by 1/60; on the first call, at 1, the new sample counts alone.
			sampleSize = Mathf.Clamp(sampleSize, 0, 60);

			lastPlayerMovementVariability = lastPlayerMovementVariability * ((sampleSize - 1f) / sampleSize) + playerMovementVariability * (1f / sampleSize);

			// Only an average above 0.5 gives a positive score; for example, speed 10 and an
			// average of 0.8 give (1 + 1) * 0.3 = 0.6.
			targetability = Mathf.Clamp01((player.GetPracticalVelocity().magnitude / 10 + 1) * (lastPlayerMovementVariability - 0.5f));

			lastSampleTime = Time.time;
			sampleSize++;
		}
	}
}
