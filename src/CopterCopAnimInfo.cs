/*
 * Registers the copter cop's four animation names; only CopterSpinOut gets a fade entry, naming
 * CopterMovement at 0.5.
 */
using UnityEngine;

namespace Reptile;

public class CopterCopAnimInfo : EnemyAnimInfos
{
	public override void Init(EnemyAnimations target)
	{
		base.Init(target);
		new AnimInfo(target, "CopterMovement");
		new AnimInfo(target, "MovementX");
		new AnimInfo(target, "MovementY");
		new AnimInfo(target, "CopterSpinOut").crossFades.Add(Animator.StringToHash("CopterMovement"), 0.5f);
	}
}
