/*
 * Fills an EnemyAnimations table with the DJ boss's states and float parameters after the base
 * entries. Crossfades are attached to the entering state and keyed by the hash of the state being
 * left. So PlayAnim blends only for the listed transitions and cuts instantly for every other
 * pair.
 */
using UnityEngine;

namespace Reptile
{
	public class DJBossAnimInfo : EnemyAnimInfos
	{
		public override void Init(EnemyAnimations target)
		{
			base.Init(target);
			Animator.StringToHash("idle");
			Animator.StringToHash("move");
			Animator.StringToHash("vinylPose");
			int hashValue = Animator.StringToHash("vinylImpact");
			Animator.StringToHash("vinylImpact2");
			Animator.StringToHash("kickImpact");
			int hashValue2 = Animator.StringToHash("vinylThrowA");
			int hashValue3 = Animator.StringToHash("vinylThrowB");
			int hashValue4 = Animator.StringToHash("jump");
			int hashValue5 = Animator.StringToHash("jumpLand");
			int hashValue6 = Animator.StringToHash("vinylImpactDropDown");
			new AnimInfo(target, "closedIdle");
			// Entering move blends for 0.1 seconds when leaving either vinyl throw, and for 0.6
			// seconds when leaving vinylImpact.
			AnimInfo animInfo = new AnimInfo(target, "move");
			animInfo.crossFades.Add(hashValue2, 0.1f);
			animInfo.crossFades.Add(hashValue3, 0.1f);
			animInfo.crossFades.Add(hashValue, 0.6f);
			new AnimInfo(target, "moveUpsideDown");
			// openIdle fades in over 0.1 seconds only when coming from jumpLand.
			new AnimInfo(target, "openIdle").crossFades.Add(hashValue5, 0.1f);
			new AnimInfo(target, "openIdleUpsideDown");
			new AnimInfo(target, "vinylImpact").crossFades.Add(hashValue6, 0.6f);
			new AnimInfo(target, "vinylImpactDropDown");
			new AnimInfo(target, "kickImpact");
			new AnimInfo(target, "jumpToCeiling");
			new AnimInfo(target, "dropToGround");
			new AnimInfo(target, "vinylThrowA");
			new AnimInfo(target, "vinylThrowB");
			new AnimInfo(target, "vinylThrowUpsideDownA");
			new AnimInfo(target, "vinylThrowUpsideDownB");
			AnimInfo animInfo2 = new AnimInfo(target, "jump");
			animInfo2.crossFades.Add(hashValue2, 0.1f);
			animInfo2.crossFades.Add(hashValue3, 0.1f);
			// jumpLand blends in when leaving jump, and jump blends in when leaving either throw.
			new AnimInfo(target, "jumpLand").crossFades.Add(hashValue4, 0.1f);
			// These two are Animator float parameters, not states. Registering them lets
			// SetFloatParameter and GetFloatParameter resolve their hashes.
			new AnimInfo(target, "movementSpeed");
			new AnimInfo(target, "jumpDirection");
			new AnimInfo(target, "kickImpactDeath");
		}
	}
}
