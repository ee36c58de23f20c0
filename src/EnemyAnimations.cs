/*
 * Wraps an Animator for an enemy, driving states by hashed name through a table filled by an
 * EnemyAnimInfos asset. It tracks the last state played on each layer to skip repeats and to look
 * up the crossfade time for the state being left. It also pauses the Animator along with the enemy
 * and tweens one layer's weight at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Reptile
{
	public class EnemyAnimations : MonoBehaviour
	{
		public Dictionary<int, AnimInfo> EnemyAnimationInfos
		{
			get
			{
				return this.animInfos;
			}
			set
			{
				this.animInfos = value;
			}
		}

		public int CurrentAnim
		{
			get
			{
				return this.curAnim;
			}
		}

		public bool Paused
		{
			get
			{
				return this.pausedForSequence;
			}
		}

		public Animator Animator
		{
			get
			{
				return this.animator;
			}
		}

		/// <summary>
		/// The table must be filled before any PlayAnim call. curAnims gets one slot per Animator
		/// layer, and 0 there means nothing has been played on that layer yet.
		/// </summary>
		public void Init(BasicEnemy enemy)
		{
			this.enemyAnimationInfos.Init(this);
			for (int i = 0; i < this.animator.layerCount; i++)
			{
				this.curAnims.Add(0);
			}
			enemy.OnPause.AddListener(new UnityAction(this.Pause));
			enemy.OnUnPause.AddListener(new UnityAction(this.UnPause));
		}

		public void PlayAnim(int anim)
		{
			this.PlayAnim(anim, false);
		}

		public void PlayAnim(int anim, bool restart)
		{
			this.PlayAnim(anim, restart, 0f);
		}

		/// <summary>
		/// Tracks the last state played on each layer. Asking for the same state again does nothing
		/// unless restart is set. offset is passed as fixed seconds to the crossfade but as
		/// normalized time to Play. fade false always plays instantly.
		/// </summary>
		public void PlayAnim(int anim, bool restart = false, float offset = 0f, bool fade = true)
		{
			// anim must already be a key in animInfos; this indexer throws KeyNotFoundException
			// before any later ContainsKey check runs.
			if (this.curAnims[this.animInfos[anim].layer] == anim && !restart)
			{
				return;
			}
			// On a layer's first play the state counts as its own predecessor, so the crossfade
			// test below fails and it plays instantly. For example, a first PlayAnim(move) on
			// layer 0 stores move, then falls through to Play.
			if (this.curAnims[this.animInfos[anim].layer] == 0)
			{
				this.curAnims[this.animInfos[anim].layer] = anim;
			}
			// A fade needs an entry for the state being left. Going from vinylThrowA to move fades
			// over 0.1 seconds, while going from idle to move plays instantly.
			if (fade && this.animInfos.ContainsKey(anim) && this.animInfos[anim].crossFades.ContainsKey(this.curAnims[this.animInfos[anim].layer]) && this.curAnims[this.animInfos[anim].layer] != anim)
			{
				this.animator.CrossFadeInFixedTime(this.animInfos[anim].hashedName, this.animInfos[anim].crossFades[this.curAnims[this.animInfos[anim].layer]], this.animInfos[anim].layer, offset);
				this.curAnims[this.animInfos[anim].layer] = anim;
				return;
			}
			if (this.animInfos.ContainsKey(anim))
			{
				this.animator.Play(this.animInfos[anim].hashedName, this.animInfos[anim].layer, offset);
				this.curAnims[this.animInfos[anim].layer] = anim;
			}
		}

		/// <summary>
		/// Freezes by zeroing Animator speed; UnPause always restores speed 1, not any earlier
		/// speed.
		/// </summary>
		public void Pause()
		{
			this.animator.speed = 0f;
			this.pausedForSequence = true;
		}

		public void UnPause()
		{
			this.animator.speed = 1f;
			this.pausedForSequence = false;
		}

		/// <summary>
		/// Nothing restarts when the requested weight equals the current target, even for a
		/// different layer. targetWeight starts at 0, so a first call with false does nothing.
		/// </summary>
		public void SetLayerActivation(int layer, bool value)
		{
			if (this.targetWeight != (value ? 1f : 0f))
			{
				base.StopCoroutine("TransitionLayerActivationOut");
				this.targetWeight = (value ? 1f : 0f);
				this.targetLayer = layer;
				base.StartCoroutine("TransitionLayerActivationOut");
			}
		}

		/// <summary>
		/// Lerps from the layer's weight at start to the target. transition grows by 5 times
		/// Core.dt per frame, so it finishes in about 0.2 seconds. The final weight is then set
		/// exactly.
		/// </summary>
		private IEnumerator TransitionLayerActivationOut()
		{
			float transition = 0f;
			this.startWeight = this.animator.GetLayerWeight(this.targetLayer);
			while (transition < 1f)
			{
				this.animator.SetLayerWeight(this.targetLayer, Mathf.Lerp(this.startWeight, this.targetWeight, transition));
				transition += Core.dt * 5f;
				yield return null;
			}
			this.animator.SetLayerWeight(this.targetLayer, this.targetWeight);
			yield break;
		}

		/// <summary>
		/// parameter is the hash key registered in the table, such as the hash of movementSpeed;
		/// unregistered keys are ignored.
		/// </summary>
		public void SetFloatParameter(int parameter, float value)
		{
			if (this.animInfos.ContainsKey(parameter))
			{
				this.animator.SetFloat(this.animInfos[parameter].hashedName, value);
			}
		}

		public float GetFloatParameter(int parameter)
		{
			if (this.animInfos.ContainsKey(parameter))
			{
				return this.animator.GetFloat(this.animInfos[parameter].hashedName);
			}
			// An unregistered parameter reads as 0.
			return 0f;
		}

		private Dictionary<int, AnimInfo> animInfos = new Dictionary<int, AnimInfo>();

		/// <summary>
		/// Last state hash played per layer, indexed by AnimInfo.layer.
		/// </summary>
		private List<int> curAnims = new List<int>();

		[SerializeField]
		private Animator animator;

		[SerializeField]
		private EnemyAnimInfos enemyAnimationInfos;

		private int curAnim;

		private bool pausedForSequence;

		private float startWeight;

		private float targetWeight;

		private int targetLayer;
	}
}
