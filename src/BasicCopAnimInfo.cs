/*
 * Builds the basic cop's animation table. Each state name is wrapped in an AnimInfo bound to the
 * target EnemyAnimations, given an Animator layer, and handed the hashes of other states it lists
 * fade times for. Hashes are computed up front with Animator.StringToHash so crossFades entries
 * can be keyed by int. The base-layer movement states (idle, shuffle and run) list one another at
 * 0.15 and combat entries at 0.2. The gun states sit on layer 1 and mostly use 0.5. Several names
 * are constructed with no layer or fade entries.
 */
using UnityEngine;

namespace Reptile;

public class BasicCopAnimInfo : EnemyAnimInfos
{
	/// <summary>
	/// Calls the base first, then creates every AnimInfo. None of the objects are kept in fields,
	/// so any lasting effect comes from the AnimInfo constructor receiving target.
	/// </summary>
	public override void Init(EnemyAnimations target)
	{
		base.Init(target);
		// The stateHash numbers do not follow the order of the later blocks, so check which string
		// each one hashes before reusing it. For example, stateHash4 is moveShuffle and stateHash7
		// is getUp.
		int stateHash = Animator.StringToHash("idleTube");
		int stateHash2 = Animator.StringToHash("idleAgro");
		int stateHash3 = Animator.StringToHash("moveRun");
		_ = Animator.StringToHash("runAway");
		int stateHash4 = Animator.StringToHash("moveShuffle");
		int stateHash5 = Animator.StringToHash("vaultFence");
		int stateHash6 = Animator.StringToHash("jumpDown");
		int stateHash7 = Animator.StringToHash("getUp");
		int stateHash8 = Animator.StringToHash("attackMeleeA");
		int stateHash9 = Animator.StringToHash("attackMeleeB");
		int stateHash10 = Animator.StringToHash("getHitA");
		int stateHash11 = Animator.StringToHash("getHitB");
		int stateHash12 = Animator.StringToHash("getHitFlyBack");
		int stateHash13 = Animator.StringToHash("getHitLyingDown");
		_ = Animator.StringToHash("getHitJuggle");
		_ = Animator.StringToHash("land");
		_ = Animator.StringToHash("lieDown");
		int stateHash14 = Animator.StringToHash("gunLowered");
		int stateHash15 = Animator.StringToHash("gunLower");
		int stateHash16 = Animator.StringToHash("gunReload");
		int stateHash17 = Animator.StringToHash("gunAim");
		// idleTube gets no layer and no fades here, yet idleAgro, moveShuffle and moveRun all list
		// its hash.
		new AnimInfo(target, "idleTube");
		AnimInfo animInfo = new AnimInfo(target, "idleRunAway");
		animInfo.layer = 0;
		animInfo.crossFades.Add(stateHash7, 0.2f);
		// idleAgro lists idleTube, moveShuffle, moveRun, vaultFence and jumpDown at 0.15, and
		// lists getUp, both melee attacks, getHitA and getHitB at 0.2. moveShuffle and moveRun
		// below repeat the same pattern, each swapping its own hash for idleAgro.
		AnimInfo animInfo2 = new AnimInfo(target, "idleAgro");
		animInfo2.layer = 0;
		animInfo2.crossFades.Add(stateHash, 0.15f);
		animInfo2.crossFades.Add(stateHash4, 0.15f);
		animInfo2.crossFades.Add(stateHash3, 0.15f);
		animInfo2.crossFades.Add(stateHash7, 0.2f);
		animInfo2.crossFades.Add(stateHash8, 0.2f);
		animInfo2.crossFades.Add(stateHash9, 0.2f);
		animInfo2.crossFades.Add(stateHash10, 0.2f);
		animInfo2.crossFades.Add(stateHash11, 0.2f);
		animInfo2.crossFades.Add(stateHash5, 0.15f);
		animInfo2.crossFades.Add(stateHash6, 0.15f);
		AnimInfo animInfo3 = new AnimInfo(target, "moveShuffle");
		animInfo3.layer = 0;
		animInfo3.crossFades.Add(stateHash, 0.15f);
		animInfo3.crossFades.Add(stateHash2, 0.15f);
		animInfo3.crossFades.Add(stateHash3, 0.15f);
		animInfo3.crossFades.Add(stateHash7, 0.2f);
		animInfo3.crossFades.Add(stateHash8, 0.2f);
		animInfo3.crossFades.Add(stateHash9, 0.2f);
		animInfo3.crossFades.Add(stateHash10, 0.2f);
		animInfo3.crossFades.Add(stateHash11, 0.2f);
		animInfo3.crossFades.Add(stateHash5, 0.15f);
		animInfo3.crossFades.Add(stateHash6, 0.15f);
		AnimInfo animInfo4 = new AnimInfo(target, "moveRun");
		animInfo4.layer = 0;
		animInfo4.crossFades.Add(stateHash, 0.15f);
		animInfo4.crossFades.Add(stateHash2, 0.15f);
		animInfo4.crossFades.Add(stateHash4, 0.15f);
		animInfo4.crossFades.Add(stateHash7, 0.2f);
		animInfo4.crossFades.Add(stateHash8, 0.2f);
		animInfo4.crossFades.Add(stateHash9, 0.2f);
		animInfo4.crossFades.Add(stateHash10, 0.2f);
		animInfo4.crossFades.Add(stateHash11, 0.2f);
		animInfo4.crossFades.Add(stateHash5, 0.15f);
		animInfo4.crossFades.Add(stateHash6, 0.15f);
		// runAway and runAwayB each list only getUp, at 0.2.
		AnimInfo animInfo5 = new AnimInfo(target, "runAway");
		animInfo5.layer = 0;
		animInfo5.crossFades.Add(stateHash7, 0.2f);
		AnimInfo animInfo6 = new AnimInfo(target, "runAwayB");
		animInfo6.layer = 0;
		animInfo6.crossFades.Add(stateHash7, 0.2f);
		// vaultFence and jumpDownLand both list only moveShuffle and moveRun at 0.15, while
		// jumpDown between them lists nothing.
		AnimInfo animInfo7 = new AnimInfo(target, "vaultFence");
		animInfo7.layer = 0;
		animInfo7.crossFades.Add(stateHash4, 0.15f);
		animInfo7.crossFades.Add(stateHash3, 0.15f);
		AnimInfo animInfo8 = new AnimInfo(target, "jumpDown");
		animInfo8.layer = 0;
		AnimInfo animInfo9 = new AnimInfo(target, "jumpDownLand");
		animInfo9.layer = 0;
		animInfo9.crossFades.Add(stateHash4, 0.15f);
		animInfo9.crossFades.Add(stateHash3, 0.15f);
		new AnimInfo(target, "grabBaton");
		new AnimInfo(target, "grabGun");
		AnimInfo animInfo10 = new AnimInfo(target, "attackMeleeA");
		animInfo10.layer = 0;
		AnimInfo animInfo11 = new AnimInfo(target, "attackMeleeB");
		animInfo11.layer = 0;
		// getHitA and getHitB each name the other's hash at 0.2, pairing the two light hit
		// reactions.
		AnimInfo animInfo12 = new AnimInfo(target, "getHitA");
		animInfo12.layer = 0;
		animInfo12.crossFades.Add(stateHash11, 0.2f);
		AnimInfo animInfo13 = new AnimInfo(target, "getHitB");
		animInfo13.layer = 0;
		animInfo13.crossFades.Add(stateHash10, 0.2f);
		new AnimInfo(target, "getHitSpray");
		AnimInfo animInfo14 = new AnimInfo(target, "getHitJuggle");
		animInfo14.layer = 0;
		AnimInfo animInfo15 = new AnimInfo(target, "getHitFlyBack");
		animInfo15.layer = 0;
		AnimInfo animInfo16 = new AnimInfo(target, "getHitLyingDown");
		animInfo16.layer = 0;
		AnimInfo animInfo17 = new AnimInfo(target, "land");
		animInfo17.layer = 0;
		// lieDown lists getHitLyingDown. getUp lists both getHitFlyBack and getHitLyingDown,
		// linking the knock-down reactions to the recovery states.
		AnimInfo animInfo18 = new AnimInfo(target, "lieDown");
		animInfo18.layer = 0;
		animInfo18.crossFades.Add(stateHash13, 0.2f);
		AnimInfo animInfo19 = new AnimInfo(target, "getUp");
		animInfo19.layer = 0;
		animInfo19.crossFades.Add(stateHash12, 0.2f);
		animInfo19.crossFades.Add(stateHash13, 0.2f);
		// Gun states use layer 1 instead of 0. gunLowered and gunLower list gunAim at 0.5 and
		// gunReload at 0.2. gunAim and gunReload list the other three gun states at 0.5, and
		// gunShoot lists none.
		AnimInfo animInfo20 = new AnimInfo(target, "gunLowered");
		animInfo20.layer = 1;
		animInfo20.crossFades.Add(stateHash17, 0.5f);
		animInfo20.crossFades.Add(stateHash16, 0.2f);
		AnimInfo animInfo21 = new AnimInfo(target, "gunLower");
		animInfo21.layer = 1;
		animInfo21.crossFades.Add(stateHash17, 0.5f);
		animInfo21.crossFades.Add(stateHash16, 0.2f);
		AnimInfo animInfo22 = new AnimInfo(target, "gunAim");
		animInfo22.layer = 1;
		animInfo22.crossFades.Add(stateHash15, 0.5f);
		animInfo22.crossFades.Add(stateHash14, 0.5f);
		animInfo22.crossFades.Add(stateHash16, 0.5f);
		AnimInfo animInfo23 = new AnimInfo(target, "gunShoot");
		animInfo23.layer = 1;
		AnimInfo animInfo24 = new AnimInfo(target, "gunReload");
		animInfo24.layer = 1;
		animInfo24.crossFades.Add(stateHash17, 0.5f);
		animInfo24.crossFades.Add(stateHash14, 0.5f);
		animInfo24.crossFades.Add(stateHash15, 0.5f);
		// These five names get no layer or fade entries; they go through the same constructor as
		// the states.
		new AnimInfo(target, "moveDirectionX");
		new AnimInfo(target, "moveDirectionY");
		new AnimInfo(target, "aimAngle");
		new AnimInfo(target, "fallAngle");
		new AnimInfo(target, "dropDuration");
	}
}
