/*
 * Destroys its own GameObject when the effect is over. With a positive duration, it waits until
 * that many seconds of Core.dt have passed. Otherwise it waits until the Animation on the object,
 * or on a child, stops playing.
 */
using System;
using UnityEngine;

namespace Reptile
{
	public class OneOffVisualEffect : MonoBehaviour
	{
		private void Awake()
		{
			this.anim = base.GetComponent<Animation>();
			if (this.anim == null)
			{
				this.anim = base.gameObject.GetComponentInChildren<Animation>();
			}
		}

		private void Update()
		{
			if (this.duration > 0f)
			{
				this.timer += Core.dt;
				if (this.timer > this.duration)
				{
					UnityEngine.Object.Destroy(base.gameObject);
				}
			}
			else if (!this.anim.isPlaying)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}

		/// <summary>
		/// Zero or less, including the default of -1, ends the effect when its animation ends.
		/// </summary>
		public float duration = -1f;

		private Animation anim;

		private float timer;
	}
}
