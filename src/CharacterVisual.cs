/*
 * Builds and runs the on-screen body of a playable character. Init binds the animator and
 * controller, caches named bones, and applies per-character scale, flags and DynamicBone chains.
 * InitVFX and InitMoveStyleProps then spawn effects and vehicle props onto those cached bones, so
 * both must run after Init. At runtime, setters switch animator controllers, prop placement and
 * particle effects per move style; the boostpack setter keeps its previous mode to decide when to
 * restart the effect. InverseKinematics sets the animator's look-at, hand and foot goals, and
 * shifts the body down by a smoothed offset from foot raycasts; it shares the look-at fields with
 * LookAtSubject and ClearLookAtSubject.
 */
using System;
using UnityEngine;

namespace Reptile
{
	public class CharacterVisual : MonoBehaviour
	{
		/// <summary>
		/// Must run first, because every other method reads the animator, transform and bones
		/// cached here. It takes the first Animator and SkinnedMeshRenderer among the children, so
		/// the model must already sit under this object. Root motion is switched off, so animation
		/// never moves the transform by itself.
		/// </summary>
		public void Init(Characters character, RuntimeAnimatorController animatorController, bool IK, float setGroundAngleLimit)
		{
			tf = transform;
			anim = GetComponentInChildren<Animator>();
			anim.runtimeAnimatorController = animatorController;
			anim.applyRootMotion = false;
			if (IK)
			{
				// Attached to the object that holds the Animator, and only when IK is requested.
				anim.gameObject.AddComponent<InverseKinematicsRelay>();
			}
			groundAngleLimit = setGroundAngleLimit;
			characterObject = anim.gameObject;
			// Zeroing the model's local position and turning it to face tf.forward with world up
			// keeps the mesh aligned with this object however the model was authored.
			characterObject.transform.localPosition = Vector3.zero;
			characterObject.transform.rotation = Quaternion.LookRotation(tf.forward);
			// Layer 15 is used for the model, its renderer and every effect and prop this class
			// spawns; change it in all places together.
			characterObject.layer = 15;
			mainRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
			mainRenderer.receiveShadows = false;
			mainRenderer.gameObject.layer = 15;
			//find main bones we want to reference in code
			root 		 = anim.transform.Find("root");
			head 		 = root.FindRecursive("head");
			boostpackBone = root.FindRecursive("jetpack");
			footR 		 = root.FindRecursive("footr");
			footL 		 = root.FindRecursive("footl");
			lowerLegR = root.FindRecursive("leg2r");
			lowerLegL = root.FindRecursive("leg2l");
			handR		 = root.FindRecursive("handr");
			handL		 = root.FindRecursive("handl");
			handIKTargetL = root.parent.Find("handlIK");
			handIKTargetR = root.parent.Find("handrIK");
			// Cached once so the per-character bounce state hash is ready without recomputing it.
			bounceAnimHash = GetCharacterBounceAnim(character);

			// Per-character setup. Characters with no case keep the field defaults: canBlink,
			// isGirl and isMechanical false, hasBoostPack true, and unchanged scale. Each
			// DynamicBone root is looked up by name under head or root, so each case depends on
			// that bone existing in that character's rig.
			switch (character)
			{
				case Characters.frank: {
					canBlink = true;
					// Scale is applied to this object, so effects and props parented to tf or to
					// its bones scale with it: frank ends at 1.1, medusa at 1.07 and prince at
					// 0.83.
					tf.localScale = Vector3.one * 1.1f;
					break;
				}
				case Characters.girl1: {
					canBlink = true;
					gameObject.AddComponent<DynamicBone>().m_Root = head.FindRecursive("hair");
					isGirl = true;
					break;
				}
				case Characters.ringdude: {
					gameObject.AddComponent<DynamicBone>().m_Root = root.FindRecursive("extraRing");
					break;
				}
				case Characters.metalHead: {
					gameObject.AddComponent<DynamicBone>().m_Root = root.FindRecursive("chain1");
					break;
				}
				case Characters.headMan: {
					canBlink = true;
					gameObject.AddComponent<DynamicBone>().m_Root = root.FindRecursive("chain1");
					break;
				}
				case Characters.headManNoJetpack: {
					canBlink = true;
					gameObject.AddComponent<DynamicBone>().m_Root = root.FindRecursive("chain1");
					// With this cleared, SetBoostpackEffect forces every requested mode to OFF for
					// this character.
					hasBoostPack = false;
					break;
				}
				case Characters.blockGuy: {
					canBlink = true;
					// The two hair chains get stiffness, damping and inertia of 0.9 each; the
					// strap chains below keep DynamicBone's default settings.
					DynamicBone hair1l = gameObject.AddComponent<DynamicBone>();
					hair1l.m_Root = head.FindRecursive("hair1l");
					hair1l.m_Stiffness = 0.9f;
					hair1l.m_Damping = 0.9f;
					hair1l.m_Inert = 0.9f;
					DynamicBone hair1r = gameObject.AddComponent<DynamicBone>();
					hair1r.m_Root = head.FindRecursive("hair1r");
					hair1r.m_Stiffness = 0.9f;
					hair1r.m_Damping = 0.9f;
					hair1r.m_Inert = 0.9f;
					gameObject.AddComponent<DynamicBone>().m_Root = root.FindRecursive("strap1l");
					gameObject.AddComponent<DynamicBone>().m_Root = root.FindRecursive("strap1r");
					break;
				}
				case Characters.spaceGirl: {
					canBlink = true;
					DynamicBone sleeveR = gameObject.AddComponent<DynamicBone>();
					sleeveR.m_Root = root.FindRecursive("sleeveR");
					sleeveR.m_Damping = 0.3f;
					sleeveR.m_Elasticity = 0.16f;
					sleeveR.m_Stiffness = 0.7f;
					DynamicBone sleeveL = gameObject.AddComponent<DynamicBone>();
					sleeveL.m_Root = root.FindRecursive("sleeveL");
					sleeveL.m_Damping = 0.3f;
					sleeveL.m_Elasticity = 0.16f;
					sleeveL.m_Stiffness = 0.7f;
					isGirl = true;
					break;
				}
				case Characters.angel: {
					DynamicBone bretelr1 = gameObject.AddComponent<DynamicBone>();
					bretelr1.m_Root = root.FindRecursive("bretelr1");
					bretelr1.m_Stiffness = 0.78f;
					DynamicBone bretell1 = gameObject.AddComponent<DynamicBone>();
					bretell1.m_Root = root.FindRecursive("bretell1");
					bretell1.m_Stiffness = 0.78f;
					isGirl = true;
					break;
				}
				case Characters.dj: {
					canBlink = true;
					DynamicBone sleeveR = gameObject.AddComponent<DynamicBone>();
					sleeveR.m_Root = root.FindRecursive("sleever");
					sleeveR.m_Damping = 0.3f;
					sleeveR.m_Elasticity = 0.16f;
					sleeveR.m_Stiffness = 0.9f;
					DynamicBone sleeveL = gameObject.AddComponent<DynamicBone>();
					sleeveL.m_Root = root.FindRecursive("sleevel");
					sleeveL.m_Damping = 0.3f;
					sleeveL.m_Elasticity = 0.16f;
					sleeveL.m_Stiffness = 0.9f;
					break;
				}
				case Characters.dummy: {
					DynamicBone wingr1 = gameObject.AddComponent<DynamicBone>();
					wingr1.m_Root = root.FindRecursive("wingr1");
					wingr1.m_Stiffness = 0.7f;
					DynamicBone wingl1 = gameObject.AddComponent<DynamicBone>();
					wingl1.m_Root = root.FindRecursive("wingl1");
					wingl1.m_Stiffness = 0.7f;
					break;
				}
				case Characters.eightBall: {
					isMechanical = true;
					break;
				}
				case Characters.medusa: {
					gameObject.AddComponent<DynamicBone>().m_Root = head.FindRecursive("hairA1");
					gameObject.AddComponent<DynamicBone>().m_Root = head.FindRecursive("hairB1");
					gameObject.AddComponent<DynamicBone>().m_Root = head.FindRecursive("hairC1");
					gameObject.AddComponent<DynamicBone>().m_Root = head.FindRecursive("hairD1");
					gameObject.AddComponent<DynamicBone>().m_Root = head.FindRecursive("hairE1");
					gameObject.AddComponent<DynamicBone>().m_Root = head.FindRecursive("hairF1");
					isGirl = true;
					tf.localScale = Vector3.one * 1.07f;
					break;
				}
				case Characters.boarder: {
					canBlink = true;
					gameObject.AddComponent<DynamicBone>().m_Root = head.FindRecursive("hair");
					break;
				}
				case Characters.prince: {
					DynamicBone coatRoot = gameObject.AddComponent<DynamicBone>();
					coatRoot.m_Root = root.FindRecursive("coatRoot");
					coatRoot.m_Stiffness = 0.6f;
					coatRoot.m_Damping = 0.25f;
					tf.localScale = Vector3.one * 0.83f;
					break;
				}
				case Characters.legendFace: {
					canBlink = true;
					DynamicBone beanie1 = gameObject.AddComponent<DynamicBone>();
					beanie1.m_Root = root.FindRecursive("beanie1");
					beanie1.m_Stiffness = 0.6f;
					beanie1.m_Damping = 0.25f;
					break;
				}
				case Characters.oldheadPlayer: {
					canBlink = true;
					DynamicBone cape1 = gameObject.AddComponent<DynamicBone>();
					cape1.m_Root = root.FindRecursive("cape1");
					// Stiffness and elasticity here are far lower than on any other chain in this
					// method, so the cape swings more freely.
					cape1.m_Stiffness = 0.04f;
					cape1.m_Elasticity = 0.09f;
					cape1.m_Damping = 0.4f;
					break;
				}
				case Characters.robot: {
					isMechanical = true;
					gameObject.AddComponent<DynamicBone>().m_Root = root.FindRecursive("chain1");
					break;
				}
				case Characters.skate: {
					canBlink = true;
					DynamicBone root01 = gameObject.AddComponent<DynamicBone>();
					root01.m_Root = root.FindRecursive("hair1");
					root01.m_Stiffness = 0.7f;
					root01.m_Damping = 0.7f;
					DynamicBone child61 = gameObject.AddComponent<DynamicBone>();
					child61.m_Root = root.FindRecursive("hair6");
					child61.m_Stiffness = 0.7f;
					child61.m_Damping = 0.7f;
					isGirl = true;
					break;
				}
				case Characters.wideKid: {
					gameObject.AddComponent<DynamicBone>().m_Root = root.FindRecursive("cord1");
					break;
				}
				case Characters.futureGirl: {
					canBlink = true;
					DynamicBone ponytail = gameObject.AddComponent<DynamicBone>();
					ponytail.m_Root = root.FindRecursive("ponytail1");
					ponytail.m_Stiffness = 0.7f;
					ponytail.m_Damping = 0.7f;
					isGirl = true;
					break;
				}
				case Characters.pufferGirl: {
					DynamicBone coat = gameObject.AddComponent<DynamicBone>();
					coat.m_Root = root.FindRecursive("coat1");
					coat.m_Damping = 0.25f;
					coat.m_Elasticity = 0.16f;
					coat.m_Stiffness = 0.7f;
					isGirl = true;
					break;
				}
				case Characters.bunGirl: {
					gameObject.AddComponent<DynamicBone>().m_Root = root.FindRecursive("capsule");
					isGirl = true;
					break;
				}
				case Characters.eightBallBoss: {
					isMechanical = true;
					break;
				}
				case Characters.jetpackBossPlayer: {
					canBlink = true;
					break;
				}
			}
		}

		/// <summary>
		/// Returns an Animator state hash for one of three freestyle clips per character. It makes
		/// two separate Random.value rolls. The first picks the first clip with probability 0.33;
		/// otherwise the second roll splits the rest evenly, giving each of the other two clips
		/// about 0.335.
		/// </summary>
		public static int GetCharacterFreestyleAnim(Characters c)
		{
			switch (c)
			{
				case Characters.frank:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle4");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle11");
					}
					return Animator.StringToHash("freestyle5");
				}
				case Characters.girl1:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle4");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle6");
					}
					return Animator.StringToHash("freestyle14");
				}
				case Characters.ringdude:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle4");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle3");
					}
					return Animator.StringToHash("freestyle12");
				}
				// These three characters share one clip set, as do eightBall and eightBallBoss
				// below.
				case Characters.metalHead:
				case Characters.headMan:
				case Characters.headManNoJetpack:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle2");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle19");
					}
					return Animator.StringToHash("freestyle14");
				}
				case Characters.blockGuy:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle1");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle18");
					}
					return Animator.StringToHash("freestyle10");
				}
				case Characters.spaceGirl:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle17");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle6");
					}
					return Animator.StringToHash("freestyle12");
				}
				case Characters.angel:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle1");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle5");
					}
					return Animator.StringToHash("freestyle14");
				}
				case Characters.dj:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle3");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle10");
					}
					return Animator.StringToHash("freestyle19");
				}
				case Characters.dummy:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle6");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle15");
					}
					return Animator.StringToHash("freestyle17");
				}
				case Characters.eightBall:
				case Characters.eightBallBoss:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle2");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle10");
					}
					return Animator.StringToHash("freestyle11");
				}
				case Characters.medusa:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle7");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle10");
					}
					return Animator.StringToHash("freestyle17");
				}
				case Characters.boarder:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle1");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle6");
					}
					return Animator.StringToHash("freestyle8");
				}
				case Characters.prince:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle7");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle8");
					}
					return Animator.StringToHash("freestyle9");
				}
				case Characters.legendFace:
				// legendMetalHead shares legendFace's set here, but it has no case in
				// GetCharacterBounceAnim, so it gets the default bounce hash there.
				case Characters.legendMetalHead:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle8");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle16");
					}
					return Animator.StringToHash("freestyle18");
				}
				case Characters.oldheadPlayer:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle18");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle14");
					}
					return Animator.StringToHash("freestyle10");
				}
				case Characters.robot:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle18");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle9");
					}
					return Animator.StringToHash("freestyle16");
				}
				case Characters.skate:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle13");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle17");
					}
					return Animator.StringToHash("freestyle15");
				}
				case Characters.wideKid:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle18");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle14");
					}
					return Animator.StringToHash("freestyle10");
				}
				case Characters.futureGirl:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle2");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle13");
					}
					return Animator.StringToHash("freestyle15");
				}
				case Characters.pufferGirl:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle3");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle11");
					}
					return Animator.StringToHash("freestyle19");
				}
				case Characters.bunGirl:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle7");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle12");
					}
					return Animator.StringToHash("freestyle14");
				}
				case Characters.jetpackBossPlayer:
				{
					if (UnityEngine.Random.value < 0.33f)
					{
						return Animator.StringToHash("freestyle9");
					}
					if (UnityEngine.Random.value > 0.5f)
					{
						return Animator.StringToHash("freestyle15");
					}
					return Animator.StringToHash("freestyle12");
				}
			}
				// Reached by any character with no case above, including NONE.
				return Animator.StringToHash("freestyle1");
		}

		/// <summary>
		/// Maps each character to the hash of one bounce clip, and several characters share a clip;
		/// five of them use softBounce1. Characters with no case, such as legendMetalHead and NONE,
		/// fall through to plain bounce, which metalHead also uses.
		/// </summary>
		public static int GetCharacterBounceAnim(Characters c)
		{
			switch (c)
			{
				case Characters.frank:
				{
					return Animator.StringToHash("softBounce2");
				}
				case Characters.girl1:
				{
					return Animator.StringToHash("softBounce10");
				}
				case Characters.ringdude:
				{
					return Animator.StringToHash("softBounce15");
				}
				case Characters.metalHead:
				{
					return Animator.StringToHash("bounce");
				}
				case Characters.headMan:
				{
					return Animator.StringToHash("softBounce1");
				}
				case Characters.headManNoJetpack:
				{
					return Animator.StringToHash("softBounce1");
				}
				case Characters.blockGuy:
				{
					return Animator.StringToHash("softBounce4");
				}
				case Characters.spaceGirl:
				{
					return Animator.StringToHash("softBounce3");
				}
				case Characters.angel:
				{
					return Animator.StringToHash("softBounce12");
				}
				case Characters.dj:
				{
					return Animator.StringToHash("softBounce6");
				}
				case Characters.dummy:
				{
					return Animator.StringToHash("softBounce14");
				}
				case Characters.eightBall:
				{
					return Animator.StringToHash("softBounce11");
				}
				case Characters.medusa:
				{
					return Animator.StringToHash("softBounce18");
				}
				case Characters.boarder:
				{
					return Animator.StringToHash("softBounce13");
				}
				case Characters.prince:
				{
					return Animator.StringToHash("softBounce2");
				}
				case Characters.legendFace:
				{
					return Animator.StringToHash("softBounce1");
				}
				case Characters.oldheadPlayer:
				{
					return Animator.StringToHash("softBounce7");
				}
				case Characters.robot:
				{
					return Animator.StringToHash("softBounce1");
				}
				case Characters.skate:
				{
					return Animator.StringToHash("softBounce1");
				}
				case Characters.wideKid:
				{
					return Animator.StringToHash("softBounce3");
				}
				case Characters.futureGirl:
				{
					return Animator.StringToHash("softBounce5");
				}
				case Characters.pufferGirl:
				{
					return Animator.StringToHash("softBounce8");
				}
				case Characters.bunGirl:
				{
					return Animator.StringToHash("softBounce9");
				}
				case Characters.eightBallBoss:
				{
					return Animator.StringToHash("softBounce11");
				}
				case Characters.jetpackBossPlayer:
				{
					return Animator.StringToHash("softBounce13");
				}
			}
			return Animator.StringToHash("bounce");
		}

		/// <summary>
		/// Plays the first ParticleSystem found under the equipped prop, so InitMoveStyleProps must
		/// have run. ON_FOOT and any style without a case, such as SPECIAL_SKATEBOARD, play
		/// nothing. Inline skates play one system per skate.
		/// </summary>
		public void DoMoveStyleEquipEffect(MoveStyle moveStyle)
		{
			switch (moveStyle)
			{
				case MoveStyle.ON_FOOT:
					break;
				case MoveStyle.BMX:
				{
					moveStyleProps.bmxFrame.GetComponentInChildren<ParticleSystem>().Play();
					break;
				}
				case MoveStyle.SKATEBOARD:
				{
					moveStyleProps.skateboard.GetComponentInChildren<ParticleSystem>().Play();
					break;
				}
				case MoveStyle.INLINE:
				{
					moveStyleProps.skateL.GetComponentInChildren<ParticleSystem>().Play();
					moveStyleProps.skateR.GetComponentInChildren<ParticleSystem>().Play();
					break;
				}
			}
		}

		/// <summary>
		/// Depth-first: sets the layer on the object, then recurses into each child returned by
		/// GetAllChildren, so the whole subtree ends on newLayer.
		/// </summary>
		private void SetLayerRecursively(GameObject gameObject, int newLayer)
		{
			gameObject.layer = newLayer;
			foreach(Transform child in gameObject.transform.GetAllChildren())
			{
				SetLayerRecursively(child.gameObject, newLayer);
			}
		}

		/// <summary>
		/// Creates the effect objects in VFX from the prefabs, using bones cached by Init. Without
		/// a "boost" bone under the boost-pack bone, nothing is created and hasEffects stays false.
		/// In that case SetBoostpackEffect and SetFrictionEffect return at once.
		/// </summary>
		public void InitVFX(PlayerVisualEffects prefabs)
		{
			//only create effects if the effect bone is available
			Transform boosterBone = boostpackBone.FindRecursive("boost");
			hasEffects = boosterBone != null;
			if (!hasEffects) return;
			
			//friction (/ grind) effect
			VFX.frictionEffect = Instantiate(prefabs.frictionEffect);
			VFX.frictionEffect.transform.parent = tf;
			VFX.frictionEffect.transform.SetToIdentity();
			VFX.frictionEffect.transform.localScale = Vector3.one * 0.1f;
			SetLayerRecursively(VFX.frictionEffect, 15);
			
			VFX.frictionBlueEffect = Instantiate(prefabs.frictionBlueEffect);
			VFX.frictionBlueEffect.transform.parent = tf;
			VFX.frictionBlueEffect.transform.SetToIdentity();
			VFX.frictionBlueEffect.transform.localScale = Vector3.one * 0.1f;
			SetLayerRecursively(VFX.frictionBlueEffect, 15);

			//boostpack
			VFX.boostpackEffect = Instantiate(prefabs.boostpackEffect);
			// Kept so SetBoosterAnimSpeed can change the speed of the boostIdle clip on this
			// instance.
			boostPackEffectAnimation = VFX.boostpackEffect.GetComponent<Animation>();
	
			VFX.boostpackBlueEffect = Instantiate(prefabs.boostpackBlueEffect);

			// Both boost effects share the boost bone and start at boostPackEffectStandardScale;
			// SetBoostpackEffect rescales them per mode later.
			VFX.boostpackEffect.transform.parent = VFX.boostpackBlueEffect.transform.parent = boosterBone;
			VFX.boostpackEffect.transform.SetToIdentity();
			VFX.boostpackBlueEffect.transform.SetToIdentity();
			VFX.boostpackEffect.transform.localScale = VFX.boostpackBlueEffect.transform.localScale = Vector3.one * boostPackEffectStandardScale;
			SetLayerRecursively(VFX.boostpackEffect, 15);
			SetLayerRecursively(VFX.boostpackBlueEffect, 15);
		
			//boostpack trail
			VFX.boostpackTrail = Instantiate(prefabs.boostpackTrail);
			// The trail is parented to the same boost bone and starts disabled.
			VFX.boostpackTrail.transform.parent = boosterBone;
			VFX.boostpackTrail.transform.SetToIdentity();
			VFX.boostpackTrail.SetActive(false);
			VFX.boostpackTrail.layer = 15;
			SetLayerRecursively(VFX.boostpackTrail, 15);

			//spraypaint
			Transform rHand = root.FindRecursive("propr");
			// Spraycan and phone are created only when the rig has the matching prop bone, so
			// VFX.spraycan and VFX.phone can stay null; SetSpraycan and SetPhone check for that.
			if (rHand != null)
			{
				VFX.spraycan = Instantiate(prefabs.spraycan);
				VFX.spraycan.transform.parent = rHand;
				VFX.spraycan.transform.SetToIdentity();
				VFX.spraycan.layer = 15;
				VFX.spraypaint = Instantiate(prefabs.spraypaint);
				// The paint is a child of the can, so deactivating the can hides the paint too.
				VFX.spraypaint.transform.parent = VFX.spraycan.transform;
				VFX.spraypaint.transform.SetToIdentity();
				SetLayerRecursively(VFX.spraypaint, 15);
			}
			
			//phone
			Transform lHand = root.FindRecursive("propl");
			if (lHand != null) 
			{
				VFX.phone = Instantiate(prefabs.phone);
				VFX.phone.transform.parent = lHand;
				VFX.phone.transform.SetToIdentity();
				VFX.phone.transform.localScale = Vector3.one * 1f;
				VFX.phone.layer = 15;
			}
			
			//dust and rings
			VFX.dust = Instantiate(prefabs.dust);
			VFX.dust.transform.parent = tf;
			VFX.dust.transform.SetToIdentity();
			SetLayerRecursively(VFX.dust, 15);
			// Cached for SetDustEmission, which also fetches it again if this is null.
			dustParticles = VFX.dust.GetComponent<ParticleSystem>();
			
			VFX.ring = Instantiate(prefabs.ring);
			VFX.ring.transform.parent = tf;
			VFX.ring.transform.SetToIdentity();
			SetLayerRecursively(VFX.ring, 15);

			// Puts every effect into its off state after creation. SetPhone and SetSpraycan also
			// recompute both hand IK flags from the current moveStyle. -1 passed as the boost
			// scale means no override.
			SetPhone(false);
			SetSpraycan(false, Characters.NONE);
			SetBoostpackEffect(BoostpackEffectMode.OFF, -1); //always off at init time
			SetFrictionEffect(FrictionEffectMode.OFF);
		}

		/// <summary>
		/// Creates the vehicle props. BMX parts are instantiated directly under bones found beneath
		/// root's parent. The skateboard and skates start unparented and get a parent only when
		/// their mode setter runs with ACTIVE or ON_BACK, which happens right away here. All three
		/// sets end active until SetMoveStyleVisualProps is called.
		/// </summary>
		public void InitMoveStyleProps(PlayerMoveStyleProps prefabs)
		{
			bmxFrameBone = root.parent.FindRecursive("bmxFrame");
			moveStyleProps.bmxFrame = Instantiate(prefabs.bmxFrame, bmxFrameBone);
			moveStyleProps.bmxFrame.transform.SetToIdentity();
			moveStyleProps.bmxFrame.layer = 15;
			bmxHandlebarsBone = root.parent.FindRecursive("bmxHandlebars");
			moveStyleProps.bmxHandlebars = Instantiate(prefabs.bmxHandlebars, bmxHandlebarsBone);
			moveStyleProps.bmxHandlebars.transform.SetToIdentity();
			moveStyleProps.bmxHandlebars.layer = 15;
			bmxWheelFBone = root.parent.FindRecursive("bmxWheelF");
			moveStyleProps.bmxWheelF = Instantiate(prefabs.bmxWheelF, bmxWheelFBone);
			moveStyleProps.bmxWheelF.transform.SetToIdentity();
			moveStyleProps.bmxWheelF.layer = 15;
			bmxWheelRBone = root.parent.FindRecursive("bmxWheelR");
			moveStyleProps.bmxWheelR = Instantiate(prefabs.bmxWheelR, bmxWheelRBone);
			moveStyleProps.bmxWheelR.transform.SetToIdentity();
			moveStyleProps.bmxWheelR.layer = 15;
			bmxGearBone = root.parent.FindRecursive("bmxGear");
			moveStyleProps.bmxGear = Instantiate(prefabs.bmxGear, bmxGearBone);
			moveStyleProps.bmxGear.transform.SetToIdentity();
			moveStyleProps.bmxGear.layer = 15;
			bmxPedalLBone = root.parent.FindRecursive("bmxPedalL");
			moveStyleProps.bmxPedalL = Instantiate(prefabs.bmxPedalL, bmxPedalLBone);
			moveStyleProps.bmxPedalL.transform.SetToIdentity();
			moveStyleProps.bmxPedalL.layer = 15;
			bmxPedalRBone = root.parent.FindRecursive("bmxPedalR");
			moveStyleProps.bmxPedalR = Instantiate(prefabs.bmxPedalR, bmxPedalRBone);
			moveStyleProps.bmxPedalR.transform.SetToIdentity();
			moveStyleProps.bmxPedalR.layer = 15;
			SetBMXPropsMode(MoveStylePropMode.ACTIVE); //always active

			// skateboardBone must be found before SetSkateboardPropsMode(ACTIVE), which parents
			// the board to it.
			skateboardBone = root.parent.FindRecursive("skateboard");
			moveStyleProps.skateboard = Instantiate(prefabs.skateboard);
			moveStyleProps.skateboard.layer = 15;
			SetSkateboardPropsMode(MoveStylePropMode.ACTIVE); //always active
			moveStyleProps.skateR = Instantiate(prefabs.skateR);
			moveStyleProps.skateR.layer = 15;
			moveStyleProps.skateL = Instantiate(prefabs.skateL);
			moveStyleProps.skateL.layer = 15;
			SetInlineSkatesPropsMode(MoveStylePropMode.ACTIVE); //always active
		}

		/// <summary>
		/// Computes one mode per prop set from the target style: the matching set gets ACTIVE and
		/// the rest get OFF. The local named skateboard drives SetBMXPropsMode and the one named
		/// bmx drives SetSkateboardPropsMode. The net effect is still that BMX selects the BMX
		/// parts and SKATEBOARD selects the board.
		/// </summary>
		public void SetMoveStyleVisualProps(Player player, MoveStyle setMoveStyle, bool forceOff = false)
		{
			MoveStylePropMode skateboard = (setMoveStyle == MoveStyle.BMX ? MoveStylePropMode.ACTIVE : MoveStylePropMode.OFF);
			MoveStylePropMode inlineSkates = (setMoveStyle == MoveStyle.INLINE ? MoveStylePropMode.ACTIVE : MoveStylePropMode.OFF);
			MoveStylePropMode bmx = (setMoveStyle == MoveStyle.SKATEBOARD ? MoveStylePropMode.ACTIVE : MoveStylePropMode.OFF);
			//special case if player switches to on-foot mode: the equipped props should be put on their back
			if (player != null && setMoveStyle == MoveStyle.ON_FOOT && !forceOff)
			{
				if (player.moveStyleEquipped == MoveStyle.SKATEBOARD) bmx = MoveStylePropMode.ON_BACK;
				else if (player.moveStyleEquipped == MoveStyle.INLINE) inlineSkates = MoveStylePropMode.ON_BACK;
				else if (player.moveStyleEquipped == MoveStyle.BMX) skateboard = MoveStylePropMode.ON_BACK;
			}
			SetSkateboardPropsMode(bmx);
			SetInlineSkatesPropsMode(inlineSkates);
			SetBMXPropsMode(skateboard);
		}

		/// <summary>
		/// Resets per-style animation state: foot IK is turned off, the body offset is cleared, and
		/// both hand IK flags are on only for BMX. The controller swap needs a player; with null
		/// the fields still reset but the current controller stays. SKATEBOARD and
		/// SPECIAL_SKATEBOARD share one controller.
		/// </summary>
		public void SetMoveStyleVisualAnim(Player player, MoveStyle setMoveStyle, GameObject specialSkateboard = null)
		{
			feetIK = false;
			bodyPosTarget = Vector3.zero;
			moveStyle = setMoveStyle;
			handIKActiveR = handIKActiveL = moveStyle == MoveStyle.BMX;
			//set the animator
			if (player != null)
			{
				switch (moveStyle)
				{
					case MoveStyle.ON_FOOT:
					{
						anim.runtimeAnimatorController = player.animatorController;
						break;
					}
					case MoveStyle.BMX:
					{
						anim.runtimeAnimatorController = player.animatorControllerBMX;
						break;
					}
					case MoveStyle.SKATEBOARD:
					case MoveStyle.SPECIAL_SKATEBOARD:
					{
						anim.runtimeAnimatorController = player.animatorControllerSkateboard;
						break;
					}
					case MoveStyle.INLINE:
					{
						anim.runtimeAnimatorController = player.animatorControllerSkates;
						break;
					}
				}				
			}
		}

		/// <summary>
		/// Only ACTIVE enables the board, snapping it to the skateboard bone at unit scale. ON_BACK
		/// reparents it to the boost-pack bone with a fixed offset, a 270 degree turn about local
		/// z, and 0.63 scale. OFF changes only the active state and leaves the board where it was.
		/// </summary>
		private void SetSkateboardPropsMode(MoveStylePropMode mode)
		{
			moveStyleProps.skateboard.SetActive(mode == MoveStylePropMode.ACTIVE);
			if (mode == MoveStylePropMode.ACTIVE)
			{
				moveStyleProps.skateboard.transform.parent = skateboardBone;
				moveStyleProps.skateboard.transform.SetToIdentity();
				moveStyleProps.skateboard.transform.localScale = Vector3.one * 1f;
			}
			else if (mode == MoveStylePropMode.ON_BACK)
			{
				moveStyleProps.skateboard.transform.parent = boostpackBone;
				moveStyleProps.skateboard.transform.localPosition = new Vector3(-0.04f, 0f, -0.017f);
				moveStyleProps.skateboard.transform.localRotation = Quaternion.Euler(0, 0, 270);
				moveStyleProps.skateboard.transform.localScale = Vector3.one * 0.63f;
			}
		}

		/// <summary>
		/// Same pattern for the skates. ACTIVE attaches each skate to its own foot bone. ON_BACK
		/// hangs both from the boost-pack bone at 0.63 scale, with a separate offset and rotation
		/// for each skate.
		/// </summary>
		private void SetInlineSkatesPropsMode(MoveStylePropMode mode)
		{
			moveStyleProps.skateL.SetActive(mode == MoveStylePropMode.ACTIVE);
			moveStyleProps.skateR.SetActive(mode == MoveStylePropMode.ACTIVE);
			if (mode == MoveStylePropMode.ACTIVE)
			{
				moveStyleProps.skateL.transform.parent = footL;
				moveStyleProps.skateR.transform.parent = footR;
				moveStyleProps.skateL.transform.SetToIdentity();
				moveStyleProps.skateR.transform.SetToIdentity();
				moveStyleProps.skateL.transform.localScale = Vector3.one * 1f;
				moveStyleProps.skateR.transform.localScale = Vector3.one * 1f;
			}
			else if (mode == MoveStylePropMode.ON_BACK)
			{
				moveStyleProps.skateL.transform.parent = boostpackBone;
				moveStyleProps.skateR.transform.parent = boostpackBone;
				moveStyleProps.skateL.transform.localPosition = new Vector3(-0.09f, -0.039f, -0.266f);
				moveStyleProps.skateR.transform.localPosition = new Vector3(-0.09f, -0.175f, -0.25f);
				moveStyleProps.skateL.transform.localRotation = Quaternion.Euler(290, 25, 74);
				moveStyleProps.skateR.transform.localRotation = Quaternion.Euler(60, 20, 280);
				moveStyleProps.skateL.transform.localScale = Vector3.one * 0.63f;
				moveStyleProps.skateR.transform.localScale = Vector3.one * 0.63f;
			}
		}

		/// <summary>
		/// All seven BMX parts share one active state. On ACTIVE only the front wheel is reparented
		/// and reset; the other parts keep the bone they got in InitMoveStyleProps. ON_BACK and OFF
		/// both just deactivate the parts.
		/// </summary>
		private void SetBMXPropsMode(MoveStylePropMode mode)
		{
			moveStyleProps.bmxFrame.SetActive(mode == MoveStylePropMode.ACTIVE);
			moveStyleProps.bmxHandlebars.SetActive(mode == MoveStylePropMode.ACTIVE);
			moveStyleProps.bmxWheelR.SetActive(mode == MoveStylePropMode.ACTIVE);
			moveStyleProps.bmxWheelF.SetActive(mode == MoveStylePropMode.ACTIVE);
			moveStyleProps.bmxGear.SetActive(mode == MoveStylePropMode.ACTIVE);
			moveStyleProps.bmxPedalL.SetActive(mode == MoveStylePropMode.ACTIVE);
			moveStyleProps.bmxPedalR.SetActive(mode == MoveStylePropMode.ACTIVE);
			if (mode == MoveStylePropMode.ACTIVE)
			{
				moveStyleProps.bmxWheelF.transform.parent = bmxWheelFBone;
				moveStyleProps.bmxWheelF.transform.SetToIdentity();
				moveStyleProps.bmxWheelF.transform.localScale = Vector3.one * 1f;
			}
		}

		/// <summary>
		/// Switches the boost-pack flame between modes and stores the new mode so the next call can
		/// compare against it. Each mode picks which of the two effects is active, plus a scale and
		/// an animation speed; the defaults are boostPackEffectStandardScale and 1. Example:
		/// BOOSTING gives scale 1.5 and speed 1.2, so the blue effect ends at (1.5, 1.125, 1.125).
		/// </summary>
		public void SetBoostpackEffect(BoostpackEffectMode set, float overrideScale = -1)
		{
			if (!hasEffects) return;
			if (!hasBoostPack) set = BoostpackEffectMode.OFF;

			// Only GRIND_CORNERING reads the old mode, to decide whether to restart the effect.
			BoostpackEffectMode oldMode = boostpackEffectMode;
			boostpackEffectMode = set;

			float aScale = boostPackEffectStandardScale;
			float aSpeed = 1f;
			switch (set)
			{
				case BoostpackEffectMode.OFF:
				{
					VFX.boostpackEffect.SetActive(false);
					VFX.boostpackBlueEffect.SetActive(false);
					break;
				}
				case BoostpackEffectMode.ON:
				{
					if (!VFX.boostpackEffect.activeSelf) VFX.boostpackEffect.SetActive(true);
					VFX.boostpackBlueEffect.SetActive(false);

					break;
				}
				case BoostpackEffectMode.BOOSTING:
				{
					VFX.boostpackEffect.SetActive(false);
					if (!VFX.boostpackBlueEffect.activeSelf) VFX.boostpackBlueEffect.SetActive(true);
					aScale = 1.5f;
					aSpeed = 1.2f;
					break;
				}
				case BoostpackEffectMode.GRIND_CORNERING:
				{
					//if previous effect was different from this one, we need to toggle the base effect off first to reset anims
					if (oldMode != BoostpackEffectMode.GRIND_CORNERING) VFX.boostpackEffect.SetActive(false);
					// After the forced disable above, this re-enables the effect. Entering
					// GRIND_CORNERING from another mode therefore restarts it, while repeated
					// calls in the same mode leave it running.
					if (!VFX.boostpackEffect.activeSelf) VFX.boostpackEffect.SetActive(true);
					VFX.boostpackBlueEffect.SetActive(false);
					aScale = 1.1f;
					aSpeed = 1.2f;
					break;
				}
				case BoostpackEffectMode.GRAFFITI:
				{
					if (!VFX.boostpackEffect.activeSelf) VFX.boostpackEffect.SetActive(true);
					VFX.boostpackBlueEffect.SetActive(false);
					aScale = 0.5f;
					aSpeed = 0.65f;
					break;
				}
				case BoostpackEffectMode.AIRDASH:
				{
					if (!VFX.boostpackEffect.activeSelf) VFX.boostpackEffect.SetActive(true);
					VFX.boostpackBlueEffect.SetActive(false);
					aScale = 1.65f;
					break;
				}
			}
			// -1 means no override; any other value, including 0, is used as the scale.
			if (overrideScale != -1) aScale = overrideScale;
			SetBoosterAnimSpeed(aSpeed);
			VFX.boostpackEffect.transform.localScale = Vector3.one * aScale;
			// The blue effect keeps x at the full scale and shrinks y and z to three quarters of
			// it.
			VFX.boostpackBlueEffect.transform.localScale = new Vector3(aScale, aScale * 0.75f, aScale * 0.75f);
		}

		/// <summary>
		/// ON and BLUE each enable one friction object and disable the other; any other mode, such
		/// as OFF, disables both.
		/// </summary>
		public void SetFrictionEffect(FrictionEffectMode set)
		{
			if (!hasEffects) return;
			frictionEffectMode = set;
			VFX.frictionEffect.SetActive(set == FrictionEffectMode.ON);
			VFX.frictionBlueEffect.SetActive(set == FrictionEffectMode.BLUE);
		}

		/// <summary>
		/// Changes the boostIdle clip state on the boost effect's Animation, so it needs the
		/// Animation cached by InitVFX.
		/// </summary>
		public void SetBoosterAnimSpeed(float speed)
		{
			boostPackEffectAnimation["boostIdle"].speed = speed;
		}

		public void SetSpraycan(bool set, Characters c = Characters.NONE)
		{
			// The can is toggled only when the requested state differs from its current one. A
			// request of true for oldheadPlayer turns it off instead, so that character never
			// shows it through this method.
			if (VFX.spraycan != null && set != VFX.spraycan.activeSelf) VFX.spraycan.SetActive(set && c != Characters.oldheadPlayer);
			//release the right hand IK while holding the spraycan
			handIKActiveR = (!set && moveStyle == MoveStyle.BMX) ? true : false;
		}

		public void SetPhone(bool set)
		{
			// Same pattern as the spraycan. Left-hand IK is on only when the phone is put away and
			// moveStyle is BMX.
			if (VFX.phone != null && set != VFX.phone.activeSelf) VFX.phone.SetActive(set);
			//release the left hand IK while holding the phone
			handIKActiveL = (!set && moveStyle == MoveStyle.BMX) ? true : false;
		}

		//set rate of dust emission
		public void SetDustEmission(int rate)
		{
			// Fetches the dust system again if it was not cached, which needs VFX.dust to exist.
			if (dustParticles == null) dustParticles = VFX.dust.GetComponent<ParticleSystem>();
			ParticleSystem.EmissionModule em = dustParticles.emission;
			// The write goes through a copy of the emission module struct, which Unity applies to
			// the particle system. The int becomes a constant per-second rate.
			em.rateOverTime = (float)rate;
		}

		public void SetVisible(bool set)
		{
			// characterObject is the Animator's own object, so hiding it stops its animation as
			// well as its rendering.
			characterObject.SetActive(set);
		}

		/// <summary>
		/// Frees the held subject so LookAtSubject will accept a different one, and clears
		/// phoneActive so the IK pass stops tracking the phone.
		/// </summary>
		public void ClearLookAtSubject()
		{
			phoneActive = false;
			lookAtSubject = null;
		}

		/// <summary>
		/// Accepts the subject only when nothing is held or it is the same one, and never while
		/// phoneActive is set, so callers must clear it before switching. The point eases by 6 *
		/// Core.dt per call; with Core.dt at 1/60 the factor is 0.1.
		/// </summary>
		public void LookAtSubject(GameObject subject, Vector3 position)
		{
			if (lookAtSubject == null || lookAtSubject == subject)
			{
				if (!phoneActive)
				{
					//trying to look at something behind us at a high angle could result in a broken looking neck or even a full head turnaround
					if (Vector3.Dot(tf.forward, (position - head.position).normalized) > -0.2f)
					{
						// A dot above -0.2 allows directions up to about 101.5 degrees from
						// forward. Anything further behind is ignored and leaves the previous
						// subject and point.
						lookAtSubject = subject;
						lookAtPos = Vector3.Lerp(lookAtPos, position, 6f * Core.dt);
					}
				}
			}
		}

		/// <summary>
		/// Sets every IK goal for one animator pass; layerIndex is not read. Look-at is updated
		/// first, then hands, then feet. The body offset is added last because it uses the value
		/// the foot step just computed.
		/// </summary>
		public void InverseKinematics(int layerIndex)
		{
			if (phoneActive)
			{
				lookAtSubject = VFX.phone;
				// While the phone is out, it replaces any subject and the target is a point 0.25
				// above it. The lerp factor is lookAtVel's magnitude times 3 * dt, clamped between
				// 6 * dt and 1, so the point never eases slower than 6 * dt and never overshoots.
				lookAtPos = Vector3.Lerp(lookAtPos, VFX.phone.transform.position + Vector3.up * 0.25f, Mathf.Clamp(lookAtVel.magnitude * Core.dt * 3f, 6f * Core.dt, 1f));
			}
			if (lookAtSubject)
			{
				// Weight rises 2.2 per second up to 0.55, so from zero it reaches the cap in 0.25
				// s. With no subject it falls 1.6 per second, taking about 0.34 s to go from 0.55
				// to 0.
				lookAtWeight = Mathf.Min(lookAtWeight + (Core.dt * 2.2f), 0.55f);
			}
			else
			{
				float delta = Core.dt;
				lookAtWeight = Mathf.Max(lookAtWeight - (delta * 1.6f), 0f);
				//resets to straight when look at subject goes out
				lookAtPos = Vector3.Lerp(lookAtPos, head.position + head.forward, Mathf.Clamp(lookAtVel.magnitude * delta * 3f, 6f * delta, 1f));
			}

			anim.SetLookAtWeight(lookAtWeight);
			anim.SetLookAtPosition(lookAtPos);

			// Each hand follows its IK target transform at full weight only when its flag is on
			// and the target exists. Otherwise both weights are zeroed and the animation drives
			// the hand.
			if (handIKActiveR && handIKTargetR)
			{
				anim.SetIKPositionWeight(AvatarIKGoal.RightHand, 1f);
				anim.SetIKRotationWeight(AvatarIKGoal.RightHand, 1f);
				anim.SetIKPosition(AvatarIKGoal.RightHand, handIKTargetR.position);
				anim.SetIKRotation(AvatarIKGoal.RightHand, handIKTargetR.rotation);
			}
			else
			{
				anim.SetIKPositionWeight(AvatarIKGoal.RightHand, 0f);
				anim.SetIKRotationWeight(AvatarIKGoal.RightHand, 0f);
			}
			if (handIKActiveL && handIKTargetL)
			{
				anim.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1f);
				anim.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1f);
				anim.SetIKPosition(AvatarIKGoal.LeftHand, handIKTargetL.position);
				anim.SetIKRotation(AvatarIKGoal.LeftHand, handIKTargetL.rotation);
			}
			else
			{
				anim.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0f);
				anim.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0f);
			}
			if(feetIK)
			{
				//IK
				float len = 0.5f;
				// Each ray starts len (0.5) above the foot and runs maxLen (1.2), so ground from
				// 0.5 above to 0.7 below the foot is found. A miss drops that foot's IK for this
				// pass.
				float maxLen = 1.2f;
				float angleSpeed = 0.5f;
				// Slopes under 65% of groundAngleLimit tilt the foot by the full slope angle;
				// steeper accepted slopes tilt it by half. With a 50 degree limit the blend point
				// is 32.5: a 20 degree slope tilts 20, a 40 degree slope also tilts 20, and a 55
				// degree slope is rejected.
				float angleLimitBlend = groundAngleLimit * 0.65f;
				Vector3 leftFootBodyOffset = Vector3.zero;
				Vector3 rightFootBodyOffset = Vector3.zero;

				//To prevent the player mesh from clipping through the ground, we keep
				//how far the foot is above the center of the player
				float footToCenterHeight = footR.position.y - tf.position.y;
				Vector3 rOrigin = footR.position + Vector3.up * len;
				RaycastHit hit;
				int groundLayerMask = 10485761;
				if (Physics.Raycast(rOrigin, Vector3.down, out hit, maxLen, groundLayerMask))
				{
					//make sure that the found ground is not too steep
					if (Vector3.Angle(hit.normal, Vector3.up) < groundAngleLimit)
					{
						// The axis is perpendicular to both up and the surface normal, so turning
						// by the slope angle about it lays an upright foot onto the surface. On
						// flat ground both the axis and the angle are zero.
						Vector3 axis = Vector3.Cross(Vector3.up, hit.normal);
						//first get the true angle that we want to tilt
						float trueAngle = Vector3.Angle(Vector3.up, hit.normal);
						//second, soften the angle on steeper ground
  						Quaternion rotation = Quaternion.AngleAxis(((trueAngle < angleLimitBlend) ? 1f : angleSpeed) * trueAngle, axis);
						//add back how high the center of the player was above the ground
						Vector3 ikPos = hit.point + footToCenterHeight * Vector3.up;

						//when player is more above the ground than actual ground level, calculate how much lowering is needed
						leftFootBodyOffset = Vector3.Project(hit.point - tf.position, Vector3.up);

						//now apply IK position
						anim.SetIKPositionWeight(AvatarIKGoal.RightFoot, 1f);
						anim.SetIKRotationWeight(AvatarIKGoal.RightFoot, 1f);
						anim.SetIKPosition(AvatarIKGoal.RightFoot, ikPos);
						// The tilt is applied on top of the animated foot rotation rather than
						// replacing it.
						anim.SetIKRotation(AvatarIKGoal.RightFoot, rotation * anim.GetIKRotation(AvatarIKGoal.RightFoot));
					}
					//ground was too steep, we disable IK and let the mesh stay in original position
					else
					{
						anim.SetIKPositionWeight(AvatarIKGoal.RightFoot, 0f);
						anim.SetIKRotationWeight(AvatarIKGoal.RightFoot, 0f);
					}
				}
				//ground offset was too far away, we disable IK and let the mesh stay in original position
				else
				{
					anim.SetIKPositionWeight(AvatarIKGoal.RightFoot, 0f);
					anim.SetIKRotationWeight(AvatarIKGoal.RightFoot, 0f);
				}

				footToCenterHeight = footL.position.y - tf.position.y;
				if (Physics.Raycast(footL.position + Vector3.up * len, Vector3.down, out hit, maxLen, groundLayerMask))
				{
					if (Vector3.Angle(hit.normal, Vector3.up) < groundAngleLimit)
					{
						Vector3 axis = Vector3.Cross(Vector3.up, hit.normal);
						float trueAngle = Vector3.Angle(Vector3.up, hit.normal);
						Quaternion rotation = Quaternion.AngleAxis(((trueAngle < angleLimitBlend) ? 1f : angleSpeed) * trueAngle, axis);
						Vector3 ikPos = hit.point + footToCenterHeight * Vector3.up;

						// The left foot's vertical ground offset is stored in rightFootBodyOffset
						// and the right foot's in leftFootBodyOffset. The blend below treats the
						// pair symmetrically, so this naming does not change the result.
						rightFootBodyOffset = Vector3.Project(hit.point - tf.position, Vector3.up);

						anim.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 1f);
						anim.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 1f);
						anim.SetIKPosition(AvatarIKGoal.LeftFoot, ikPos);
						anim.SetIKRotation(AvatarIKGoal.LeftFoot, rotation * anim.GetIKRotation(AvatarIKGoal.LeftFoot));
					}
					else 
					{
						anim.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 0f);
						anim.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 0f);
					}
				}
				else
				{
					anim.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 0f);
					anim.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 0f);
				}
				//provide an equally balanced average body offset so that IK feet won't stick into the floor
				Vector3 footIKPosAverage = ((rightFootBodyOffset.sqrMagnitude > leftFootBodyOffset.sqrMagnitude) ? rightFootBodyOffset : leftFootBodyOffset) + (rightFootBodyOffset + leftFootBodyOffset)*0.5f;
				// The result is the mean of the larger offset and the two-foot average. Example: y
				// offsets of -0.2 and -0.1 give (-0.2 + -0.15) * 0.5 = -0.175. A foot whose ray
				// missed or hit steep ground contributes zero.
				footIKPosAverage *= 0.5f;
				// Eases 15% toward the new value per call. With foot IK off it eases back toward
				// zero at 5% per call, and SetMoveStyleVisualAnim clears it at once.
				bodyPosTarget = Vector3.Lerp(bodyPosTarget, footIKPosAverage, 0.15f);
			}
			else
			{
				bodyPosTarget = Vector3.Lerp(bodyPosTarget, Vector3.zero, 0.05f);

				anim.SetIKPositionWeight(AvatarIKGoal.RightFoot, 0f);
				anim.SetIKRotationWeight(AvatarIKGoal.RightFoot, 0f);
				anim.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 0f);
				anim.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 0f);
			}
			//body height correction to sink into the ground (because of foot IK)
			anim.bodyPosition += bodyPosTarget;
		}

		/// <summary>
		/// Placement state for a prop set, used by the three private mode setters; only ACTIVE
		/// enables the prop objects.
		/// </summary>
		public enum MoveStylePropMode
		{
			ON_BACK = 0,
			ACTIVE = 1,
			OFF = 2
		}

		/// <summary>
		/// Cleared by Init for headManNoJetpack; while false, SetBoostpackEffect forces OFF.
		/// </summary>
		public bool hasBoostPack = true;
		/// <summary>
		/// Starts true, but SetMoveStyleVisualAnim sets it false. While it is false, the IK pass
		/// zeroes both foot goals and eases bodyPosTarget back toward zero.
		/// </summary>
		public bool feetIK = true;
		/// <summary>
		/// Read by the IK pass. SetMoveStyleVisualAnim turns both on only for BMX, and SetSpraycan
		/// and SetPhone turn one off while that item is requested.
		/// </summary>
		public bool handIKActiveR = true;
		public bool handIKActiveL = true;
		public PlayerVisualEffects VFX = new PlayerVisualEffects();
		public PlayerMoveStyleProps moveStyleProps = new PlayerMoveStyleProps();
		/// <summary>
		/// Base scale for both boost effects; OFF and ON use it because they set no scale of their
		/// own.
		/// </summary>
		public float boostPackEffectStandardScale = 0.7f;
		/// <summary>
		/// Found in InitMoveStyleProps; after that, only the front wheel bone is read again, by
		/// SetBMXPropsMode.
		/// </summary>
		private Transform bmxFrameBone;
		private Transform bmxHandlebarsBone;
		private Transform bmxWheelFBone;
		private Transform bmxWheelRBone;
		private Transform bmxGearBone;
		private Transform bmxPedalLBone;
		private Transform bmxPedalRBone;
		public bool canBlink;
		public MoveStyle moveStyle;
		/// <summary>
		/// Maximum slope in degrees accepted by foot IK, set by Init; at 65% of it the foot tilt is
		/// halved.
		/// </summary>
		public float groundAngleLimit;
		/// <summary>
		/// Added to anim.bodyPosition at the end of every IK pass.
		/// </summary>
		public Vector3 bodyPosTarget;
		public Transform tf;
		public Transform handIKTargetR;
		public Transform handIKTargetL;
		public Transform footR;
		public Transform footL;
		public Transform lowerLegR;
		public Transform lowerLegL;
		public Transform handR;
		public Transform handL;
		public Transform head;
		public Transform boostpackBone;
		/// <summary>
		/// Found in InitMoveStyleProps; the board is parented here when ACTIVE.
		/// </summary>
		public Transform skateboardBone;
		public Transform root;
		/// <summary>
		/// True only when InitVFX found the boost bone and created the effects.
		/// </summary>
		public bool hasEffects;
		public BoostpackEffectMode boostpackEffectMode;
		public FrictionEffectMode frictionEffectMode;
		public SkinnedMeshRenderer mainRenderer;
		public GameObject characterObject;
		public Animator anim;
		internal ParticleSystem dustParticles;
		/// <summary>
		/// isGirl and isMechanical are set per character in Init and are not read in this class.
		/// </summary>
		internal bool isGirl;
		internal bool isMechanical;
		public Animation boostPackEffectAnimation;
		/// <summary>
		/// Current look-at blend weight, kept between 0 and 0.55 by the IK pass.
		/// </summary>
		internal float lookAtWeight;
		/// <summary>
		/// Eased look-at point in world space, moved by LookAtSubject and by the IK pass.
		/// </summary>
		internal Vector3 lookAtPos;
		/// <summary>
		/// When true, the IK pass targets the phone and LookAtSubject ignores requests;
		/// ClearLookAtSubject clears it.
		/// </summary>
		internal bool phoneActive;
		/// <summary>
		/// Scales how fast the look point chases its target; this class only reads it.
		/// </summary>
		internal Vector3 lookAtVel;
		/// <summary>
		/// Subject currently held; LookAtSubject moves the point only when this is null or matches
		/// the new subject.
		/// </summary>
		internal GameObject lookAtSubject;
		/// <summary>
		/// Bounce state hash from GetCharacterBounceAnim, set by Init.
		/// </summary>
		internal int bounceAnimHash;
	}
}
