/*
 * Runs an enemy part that opens and closes through its own Animator. While closed, it latches hits
 * from the bound player; once open, it shows a graffiti spot after a short delay. Init wires the
 * spot back to this object and hooks UpdateExtension into the enemy's active update. Graffiti
 * results from the spot are forwarded to onGSpotStateChanged listeners.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace Reptile
{
	public class EnemyExtension : MonoBehaviour
	{
		public bool ReceivedHit
		{
			get
			{
				return this.receivedHit;
			}
			set
			{
				this.receivedHit = value;
			}
		}

		public EnemyExtension.ExtensionState State
		{
			get
			{
				return this.extensionState;
			}
		}

		public GraffitiSpotFinisher GSpot
		{
			get
			{
				return this.gSpot;
			}
		}

		/// <summary>
		/// GSpot must be assigned, since it is used right away.
		/// </summary>
		public void Init(BasicEnemy enemy, Player player)
		{
			this.GSpot.enemyExtension = this;
			this.GSpot.SetDefaultData(null);
			enemy.OnUpdateActive.AddListener(new UnityAction(this.UpdateExtension));
			this.player = player;
		}

		public void OpenExtension()
		{
			this.SetState(EnemyExtension.ExtensionState.OPEN);
		}

		public void CloseExtension()
		{
			this.SetState(EnemyExtension.ExtensionState.CLOSED);
		}

		/// <summary>
		/// Every state change restarts stateTime. Closing hides the spot at once and re-enables hit
		/// detection. Opening turns hit detection off and may start the open sequence, while the
		/// spot appears later in UpdateExtension.
		/// </summary>
		private void SetState(EnemyExtension.ExtensionState target)
		{
			this.stateTime = 0f;
			this.extensionState = target;
			switch (this.extensionState)
			{
			case EnemyExtension.ExtensionState.CLOSED:
				this.animator.Play("ExtensionClose");
				this.colliderActive = true;
				this.GSpot.gameObject.SetActive(false);
				return;
			case EnemyExtension.ExtensionState.OPEN:
				if (this.playSequenceOnOpen)
				{
					SequenceHandler.instance.StartEnteringSequence(this.openSequence, null, true, false, true, true, true, null, true, false, null, false);
				}
				this.animator.Play("ExtensionOpen");
				this.colliderActive = false;
				return;
			default:
				return;
			}
		}

		/// <summary>
		/// Only forwards the result to listeners and deals no damage itself.
		/// </summary>
		public virtual void SetGraffitiResult(GraffitiSpotFinisher gSpotFinisher, GraffitiState result)
		{
			if (this.onGSpotStateChanged != null)
			{
				this.onGSpotStateChanged.Invoke(gSpotFinisher, result);
			}
		}

		/// <summary>
		/// While closed, this counts only layer 18 colliders whose parent chain holds the bound
		/// player. It fires on each physics step during overlap, so the flag is set and HitEnemy is
		/// called again each time.
		/// </summary>
		public void OnTriggerStay(Collider other)
		{
			if (!this.colliderActive)
			{
				return;
			}
			if (other.gameObject.layer == 18)
			{
				if (other.gameObject.GetComponentInParent<Player>() != this.player)
				{
					return;
				}
				this.receivedHit = true;
				this.player.airTrickAbility.HitEnemy();
			}
		}

		public void UpdateExtension()
		{
			this.stateTime += Core.dt;
			EnemyExtension.ExtensionState extensionState = this.extensionState;
			// This reduces to the OPEN state. The spot is shown once the state has lasted longer
			// than 0.4 seconds, and only if it is still hidden.
			if (extensionState != EnemyExtension.ExtensionState.CLOSED && extensionState == EnemyExtension.ExtensionState.OPEN && this.stateTime > 0.4f && !this.GSpot.gameObject.activeSelf)
			{
				this.GSpot.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Clears paint, cancels the spot and hides it, without changing the extension state.
		/// </summary>
		public void ResetGraffitiSpots()
		{
			this.GSpot.ClearPaint();
			this.GSpot.SetState(GraffitiState.CANCEL);
			this.GSpot.gameObject.SetActive(false);
		}

		public OnGSpotStateChanged onGSpotStateChanged;

		[SerializeField]
		private Animator animator;

		[SerializeField]
		private GraffitiSpotFinisher gSpot;

		[SerializeField]
		private bool playSequenceOnOpen;

		[SerializeField]
		private PlayableDirector openSequence;

		private EnemyExtension.ExtensionState extensionState;

		private bool receivedHit;

		private float stateTime;

		private Player player;

		/// <summary>
		/// Starts true to match the default enum value, CLOSED.
		/// </summary>
		private bool colliderActive = true;

		public enum ExtensionState
		{
			CLOSED,
			OPEN
		}
	}
}
