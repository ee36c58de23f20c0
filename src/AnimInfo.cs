/*
 * Registers a hashed Animator state or parameter name in an EnemyAnimations table, with its layer
 * and crossfade times keyed by the previous state.
 */
using System.Collections.Generic;

namespace Reptile
{
	public class AnimInfo
	{
		public AnimInfo(EnemyAnimations target, string name)
		{
			this.hashedName = UnityEngine.Animator.StringToHash(name);
			// Dictionary.Add throws if the same name is registered twice on one target.
			target.EnemyAnimationInfos.Add(this.hashedName, this);
		}
		public int hashedName;
		public int layer;
		public Dictionary<int, float> crossFades = new Dictionary<int, float>();
	}
}
