/*
 * Moves a player along connected grind lines. CanSetToLine decides whether touching a line may
 * start a grind. SetToLine snaps the player onto it, picks the trick name tables for the move
 * style and activates the ability. Each FixedUpdateAbility step then advances the position toward
 * nextNode and carries over onto the connected line at inner nodes. At an endpoint the grind ends
 * in a retour, a pole handplant, a flip-out jump or a run-off into manual or boost. Speed, tricks,
 * boostpack effects and tilt are updated inside that step, and tilt held before a corner feeds
 * RewardTilting. OnStopAbility starts a cooldown that PassiveUpdate counts down, so CanSetToLine
 * will not put the player straight back onto the same path.
 */
using System;
using UnityEngine;

namespace Reptile {

	public class GrindAbility : Ability {

		/// <summary>
		/// Indices 0 to 2 hold start-trick names, read as startTrickNames[curTrick]. Indices 3 to 5
		/// hold boost-trick names, read as startTrickNames[3 + curTrick]. The other start tables
		/// follow the same layout.
		/// </summary>
		private string[] trickingStartTrickNames = new string[] {
			"Slide", "Slide", "Slide",
			"Slide", "boostTrick", "boostTrick", "boostTrick"
		};

		/// <summary>
		/// Read as trickNames[curTrick] in UpdateTricks while a normal trick runs.
		/// </summary>
		private string[] trickingTrickNames = new string[] {
			"",      "", "", "",
		};

		private string[] skateboardStartTrickNames = new string[] {
			"Backside Overcrook", "Frontside 50-50", "Frontside Boardslide",
			"Darkslide", "Darkslide", "Darkslide"
		};

		/// <summary>
		/// Names reported each step through DoTrick during a non-boost skateboard trick, indexed by
		/// curTrick.
		/// </summary>
		private string[] skateboardTrickNames = new string[] {
			"Shove-it Backside Overcrook", "360 Flip Frontside Tailslide", "360 Frontside Boardslide",
			"Darkslide", "Darkslide", "Darkslide"
		};

		private string[] bmxStartTrickNames = new string[] {
			"Toothpick Grind", "Double Peg Grind", "Crank Arm Grind",
			"Backyard Grind", "Backyard Grind", "Backyard Grind"
		};

		private string[] bmxTrickNames = new string[] {
			"Toothpick", 			"Whiplash Ice Pick", 	"240 Crank Arm Grind",
			"Backyard Grind", "Backyard Grind", "Backyard Grind"
		};

		private string[] inlineStartTrickNames = new string[] {
			"Makio Grind", "Soul Grind", "Unity Grind",
			"Topside Pornstar", "Topside Pornstar", "Topside Pornstar"
		};

		private string[] inlineTrickNames = new string[] {
			"Makio Grind", 	 		"Frontside Grind",	"Unity Grind",
			"Topside Pornstar", "Topside Pornstar", "Topside Pornstar"
		};

		/// <summary>
		/// Used by StartGrindTrick when SetToLine had to switch to the equipped move style. The
		/// skateboard name is the default for any style other than inline and BMX.
		/// </summary>
		private string inlineSwitchMovestyleTrickName = "360 Frontside Grind";

		private string skateboardSwitchMovestyleTrickName = "Caveman";

		private string bmxSwitchMovestyleTrickName = "Whiplash Double Peg Grind";

		/// <summary>
		/// Outside boosting, a speed above this value shows the idle boostpack effect in
		/// UpdateBoostpack.
		/// </summary>
		public float showBoostpackEffectAfterSpeed = 14.8f;
 
		// tweakables
		public float grindRotSpeed = 5f;
		/// <summary>
		/// A hard corner boost sets speed to stats.grindSpeed plus this value. It replaces the
		/// current speed.
		/// </summary>
		public float cornerBoost = 7.3f;
		/// <summary>
		/// Deceleration per second toward speedTarget while speed is at or above stats.grindSpeed.
		/// Below that speed, grindDeccBelowNormal applies instead.
		/// </summary>
		public float grindDeccAboveNormal = 2.9f;
		public float grindDeccBelowNormal = 10f;
		/// <summary>
		/// Acceleration per second while speed is below speedTarget.
		/// </summary>
		public float grindAcc = 8f;
		/// <summary>
		/// A trick input starts a new trick only while trickTimer is at or below this value. A
		/// press earlier than that sets reTrickFail. Human jumps off the line also need trickTimer
		/// below it.
		/// </summary>
		private float reTrickMargin = .205f;
		/// <summary>
		/// Inline grinds reuse this duration; no separate inline duration exists.
		/// </summary>
		private float trickingTrickDuration = .666f;
		private float skateboardTrickDuration = .666f;
		private float bmxTrickDuration = .712f;
		/// <summary>
		/// Scales grindTilt.x before it goes to the grindDirection animator float. OnStopAbility
		/// resets it to 1.
		/// </summary>
		public float grindTiltAnimMultiplyer = 1f;

		public float speed;
		/// <summary>
		/// Value that speed moves toward in UpdateSpeed. It is rechosen at the end of each
		/// UpdateSpeed, so a new target takes effect on the next step.
		/// </summary>
		public float speedTarget;
		/// <summary>
		/// Seconds left during which the last path cannot be grabbed again. It is set to 0.2 on
		/// stop and counted down by PassiveUpdate.
		/// </summary>
		public float cooldown;

		/// <summary>
		/// True while the non-AI player air-brakes. It blocks trick input and hides the idle
		/// boostpack effect.
		/// </summary>
		public bool braking;

		/// <summary>
		/// Line currently ridden. It is replaced each time a node is crossed.
		/// </summary>
		public GrindLine grindLine;
		/// <summary>
		/// Travel direction of the previous line. It is used to ease rotation at the start of a new
		/// line; a zero value skips that easing.
		/// </summary>
		public Vector3 preGrindDir;
		/// <summary>
		/// Node the player moves toward. It is null after OnStopAbility.
		/// </summary>
		public GrindNode nextNode;
		/// <summary>
		/// Path of the line first snapped onto. Its flags gate corner boosts and upward grind
		/// jumps, and it is compared against for the cooldown.
		/// </summary>
		public GrindPath lastPath;

		/// <summary>
		/// Position relative to the current line toward nextNode; 1 or more means nextNode has been
		/// reached.
		/// </summary>
		public float posOnLine;

		/// <summary>
		/// Only x is used: smoothed sideways lean, roughly from -1 to 1.
		/// </summary>
		public Vector2 grindTilt;
		/// <summary>
		/// Keeps a strong lean for 0.1 s after it fades, so a lean released just before a corner
		/// still counts in RewardTilting.
		/// </summary>
		public Vector2 grindTiltBuffer;
		public float grindTiltBufferTimer;

		// normal you're using to ground yourself. interpolates with line normal
		public Vector3 normal;

		/// <summary>
		/// Keeps speedTarget at boostSpeed after a soft corner, until more than 1 s passes without
		/// reaching a node or a turn clears it.
		/// </summary>
		public bool softCornerBoost;

		/// <summary>
		/// Reset whenever a node is reached, on grab and after a retour.
		/// </summary>
		private float timeSinceLastNode;

		/// <summary>
		/// Set only when the line is attached to an enemy line. The enemy's BeingGrindedByPlayer
		/// flag is cleared again on stop.
		/// </summary>
		private EnemyGrindLines grindingOnEnemy;

		// trickysthings
		public float trickTimer;
		/// <summary>
		/// Set by an early trick press. Afterwards, further presses wait until trickTimer reaches
		/// zero.
		/// </summary>
		private bool reTrickFail;
		private bool trickBuffered;
		private float trickStandardDuration;

		private string[] trickNames;
		private string[] startTrickNames;
		/// <summary>
		/// Index into the trick tables and the three-entry animation hash arrays, so it must stay
		/// within 0 to 2.
		/// </summary>
		private int curTrick = 1;
		private bool curTrickFirst;
		/// <summary>
		/// True while the current trick is a boost trick. Boost tricks vibrate instead of reporting
		/// the trick name each step.
		/// </summary>
		private bool curTrickBoost;
		private float curTrickDuration;

		// retour trick
		private bool inRetour;


		/// <summary>
		/// Animator hashes are computed once in Init so that per-step PlayAnim calls avoid hashing
		/// strings.
		/// </summary>
		private int jumpHash;
		private int switchToEquippedMovestyleGrindHash;

		private int[] grindTrickHashes;
		private int[] grindTrickHoldHashes;
		private int[] grindBoostTrickHashes;
		private int[] grindBoostTrickHoldHashes;

		private int grindBoostHash;
		private int grindDirectionHash;


		public GrindAbility(Player player) : base(player) {}

		/// <summary>
		/// Sets the base Ability flags for grinding: no normal movement or rotation, no gravity, no
		/// new grind start, wallrun allowed, and grounded-like treatment. It then fills the
		/// animator hash tables.
		/// </summary>
		public override void Init() {
			normalMovement = false;
			normalRotation = false;
			rotateWithPlatform = false;
			customGravity = 0f;
			canStartGrind = false;
			canStartWallrun = true;

			treatPlayerAsSortaGrounded = true;

			// AI players start on a random trick index; the integer Random.Range excludes 3,
			// giving 0, 1 or 2.
			if (p.isAI) {
				curTrick = UnityEngine.Random.Range(0, 3);
			}

			jumpHash					= Animator.StringToHash("jump");
			switchToEquippedMovestyleGrindHash = Animator.StringToHash("switchToEquippedMovestyleGrind");

			grindBoostHash				= Animator.StringToHash("grindBoost");
			grindDirectionHash			= Animator.StringToHash("grindDirection");

			// Three trick variants each, matching the range of curTrick. Hashes follow the pattern
			// "grindTrick0" and "grindTrick0Hold", and likewise for the boost variants.
			int trickStates 			= 3;
			grindTrickHashes 		= new int[trickStates];
			grindTrickHoldHashes 	= new int[trickStates];
			for (int i = 0; i < trickStates; i++) {
				string indexText				= i.ToString();
				grindTrickHashes[i] 	= Animator.StringToHash("grindTrick" + indexText);
				grindTrickHoldHashes[i] = Animator.StringToHash("grindTrick" + indexText + "Hold");
			}

			grindBoostTrickHashes	= new int[trickStates];
			grindBoostTrickHoldHashes 	= new int[trickStates];
			for (int i = 0; i < trickStates; i++) {
				string indexText					= i.ToString();
				grindBoostTrickHashes[i] 	= Animator.StringToHash("grindBoostTrick" + indexText);
				grindBoostTrickHoldHashes[i] = Animator.StringToHash("grindBoostTrick" + indexText + "Hold");
			}

			// Grinding swaps in its own camera mode bound to this ability.
			customCameraMode = new CameraModeGrind(this);
		}

		/// <summary>
		/// Returns true when a line contact may start a grind. The checks run in order: whether any
		/// start is allowed, cooldown on the same path, the line lying ahead, no upward grab from
		/// the side, not well above a grounded player, and the line below or a ceiling line.
		/// </summary>
		public bool CanSetToLine(GrindLine line) {
			if (!p.CanStartGrind()) {
				// The only exception to CanStartGrind being false is a pole touched from vert
				// ability outside a sequence.
				if (line.isPole && p.ability == p.vertAbility && !p.IsBusyWithSequence()) {
					// go on
				} else {
					return false;
				}
			}

			// The cooldown is ignored when the player's up vector is nearly horizontal (for
			// example |dot| 0.2 on a wall) or when the line is a pole, unless the player is in the
			// flip-out jump.
			bool ignoreCooldown = (Mathf.Abs(Vector3.Dot(p.tf.up, Vector3.up)) < 0.25f) 
								|| (line.isPole && !(p.ability == p.flipOutJumpAbility));

			if (cooldown > 0f && line.Path == lastPath && !ignoreCooldown) {
				return false;
			}

			Vector3 pos 	= p.tf.position;
			Vector3 velocity = p.GetVelocity();

			// A wallrunning player's velocity comes from the wallrun ability instead.
			if (p.ability == p.wallrunAbility) {
				velocity 	= p.wallrunAbility.GetVelocity();
			}

			// see if line is positioned in front of player
			Vector3 velocityFlat 	= Vector3.ProjectOnPlane(velocity, Vector3.up);
			Vector3 velocityFlatDir = velocityFlat.normalized;
			// Purely vertical or zero velocity falls back to the facing direction.
			if (velocityFlatDir == Vector3.zero) {
				velocityFlatDir = p.dir;
			}
			float relativePosOnLine = line.GetRelativePosOnLine(pos, velocityFlatDir);
			// A relative position of 1 or more in the travel direction means the node ahead is
			// already reached or passed, so there is nothing to grind.
			if (relativePosOnLine >= 1f) {
				return false;
			}

			// position player will snap to line at
			Vector3 hitPos 	= line.SnapPosToLine(pos);
			Vector3 lineNormal = line.GetNormalAtPos(hitPos);

			// if jumping up and the line would make us ground, don't do it
			// only make exception for perfect vertical movement
			if (velocity.y > 0f && velocityFlat != Vector3.zero) {
				if ((hitPos - pos).magnitude > 0.1f) {
					if (Vector3.Dot((hitPos - pos).normalized, velocity.normalized) < 0.01f) {
						return false;
					}
				}
			}
			// disallow similar cases when grounded
			if (p.IsGrounded() && hitPos.y - pos.y > 0.25f) {
				return false;
			}

			// check whether the line is below us
			// the second condition is to be able to manual underneath grind lines
			if (hitPos.y < pos.y + 1f || (hitPos.y > pos.y + 1f &&
				Vector3.Dot(lineNormal, Vector3.down) > 0f)) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Cooldown may end slightly negative; every check treats any value at or below zero as
		/// expired.
		/// </summary>
		public void PassiveUpdate() {
			// cooldown temporarily prevents us from grinding the same line again so you don't get stuck
			if (cooldown > 0f) {
				cooldown -= Core.dt;
			}
		}




		/// <summary>
		/// Flattens velocity, or falls back to p.dir, then normalizes it and sets y to 0.1 without
		/// renormalizing. Example: velocity (3, 5, 4) gives (0.6, 0.1, 0.8). Poles always use
		/// straight up.
		/// </summary>
		public Vector3 GetPlayerDirForLine(GrindLine setGrindLine) 
        {
			Vector3 playerDir = Vector3.ProjectOnPlane(p.GetVelocity(), Vector3.up);
			if (playerDir == Vector3.zero) {
				playerDir = p.dir;
			}

			playerDir.y  = 0f;
			playerDir 	 = playerDir.normalized;
			playerDir.y  = 0.1f;

			if (setGrindLine.isPole) {
				playerDir = Vector3.up;
			}

			return playerDir;
		}

		/// <summary>
		/// Must run before activation: it reads velocity, then zeroes it, teleports onto the line,
		/// sets grind state, sounds and rotation, and starts the opening trick.
		/// </summary>
		public void SetToLine(GrindLine setGrindLine) 
		{
			timeSinceLastNode 	= 0f;

			speedTarget = p.stats.grindSpeed;

			bool switchedMovestyle = false;
			// The move style switch happens first so that the trick tables and switch trick name
			// below match the new style.
			if (!p.usingEquippedMovestyle) {
				switchedMovestyle = true;
				p.SwitchToEquippedMovestyle(true, false, true, true);
			}

			// Grinds never start below grind speed, or below boostSpeed while boosting; a faster
			// forward speed is kept.
			speed = Mathf.Max(p.boosting ? p.boostSpeed : p.stats.grindSpeed, p.GetForwardSpeed());

			// set trick expression
			startTrickNames 		 = trickingStartTrickNames;
			trickNames 				 = trickingTrickNames;
			trickStandardDuration 	 = trickingTrickDuration;

			if (p.moveStyle == MoveStyle.SKATEBOARD || p.moveStyle == MoveStyle.SPECIAL_SKATEBOARD) {
				startTrickNames = skateboardStartTrickNames;
				trickNames = skateboardTrickNames;
				trickStandardDuration = skateboardTrickDuration;
			} else if (p.moveStyle == MoveStyle.INLINE) {
				startTrickNames = inlineStartTrickNames;
				trickNames = inlineTrickNames;
				trickStandardDuration = trickingTrickDuration;
			} else if (p.moveStyle == MoveStyle.BMX) {
				startTrickNames = bmxStartTrickNames;
				trickNames = bmxTrickNames;
				trickStandardDuration = bmxTrickDuration;
			}

			Vector3 pos = p.tf.position;
			// Collision stays off for the whole grind; OnStopAbility turns it back on.
			p.motor.HaveCollision(false);
			p.ForceUnground(true);

			// Read before SetVelocity(Vector3.zero) below, because it derives the direction from
			// the current velocity.
			Vector3 playerDir = GetPlayerDirForLine(setGrindLine);

			nextNode 	= setGrindLine.GetNextNode(playerDir);
			
			p.SetVelocity(Vector3.zero);
			p.ResetVisualRot();

			Vector3 hitPos 	= setGrindLine.SnapPosToLine(pos);
			p.motor.SetPositionTeleport(hitPos);
			grindLine 	 	= setGrindLine;
			lastPath 	 	= grindLine.Path;
			// With smooth rotation, position is measured toward the chosen node; otherwise it is
			// measured along the travel direction.
			posOnLine 		= justFollowNodes ? grindLine.GetRelativePosOnLine(hitPos, nextNode) : grindLine.GetRelativePosOnLine(hitPos, playerDir);

			// Marks the enemy line as occupied; OnStopAbility clears the mark.
			if (grindLine.attachedToEnemyGrindLine) {
				grindingOnEnemy = grindLine.attachedToEnemyGrindLine;
				grindingOnEnemy.BeingGrindedByPlayer = true;
			}

			// set sounds
			AudioManager audioManager = p.AudioManager;

			audioManager.PlaySfxGameplay(setGrindLine.sfxCollection, AudioClipID.railStart, p.playerOneShotAudioSource);
			audioManager.PlaySfxGameplayLooping(setGrindLine.sfxCollection, AudioClipID.grindLoop, p.playerGrindLoopAudioSource);

			// set animation
			p.anim.SetFloat(grindBoostHash, 0f);

			// other resetting
			grindTilt 			= Vector2.zero;
			grindTiltBuffer 	= Vector2.zero;
			grindTiltBufferTimer = 0f;
			softCornerBoost 	= false;

			// Activation happens before normal and rotation are set, so the rotation below is not
			// overwritten by activation.
			p.ActivateAbility(this);

			normal = grindLine.GetNormalAtPos(hitPos);
			// Poles have no useful line normal, so the player's up vector faces away from its
			// flattened facing direction.
			if (grindLine.isPole) {
				normal = Vector3.ProjectOnPlane(p.dir * -1f, Vector3.up).normalized;
			}

			Vector3 fwd 	= setGrindLine.GetLineDir(playerDir);
			preGrindDir 	= fwd;
			p.SetRotHard(Quaternion.LookRotation(fwd, normal));

			// start first trick, no matter the logic before
			StartGrindTrick(first: true, switchToEquippedMovestyle: switchedMovestyle);
		}

		/// <summary>
		/// Returns zero once nextNode is null, for example after OnStopAbility. Otherwise it
		/// returns speed aimed at nextNode.
		/// </summary>
		public Vector3 GetGrindMovementAsVelocity() {
			if (!nextNode) {
				return Vector3.zero;
			}
			Vector3 direction = nextNode - p.tf.position;
			return direction.normalized * speed;
		}


		public override void FixedUpdateAbility() {
			// During a retour the step does nothing until the retour animation's time reaches 1.
			// EndRetour then reverses direction and the step continues normally.
			if (inRetour) {
				if (p.GetAnimTime() < 1f) {
					return;
				} else {
					EndRetour();
				}
			}

			int currHash 				= p.curAnim;
			bool animatingGrindTrick 	= false;
			int numTricks 				= 3;
			for (int i = 0; i < numTricks; i++) {
				animatingGrindTrick 	|= currHash == grindTrickHoldHashes[i] || 
									   	   currHash == grindBoostTrickHoldHashes[i];
			}

			// Speed and tricks are updated before movement, so this step already moves at the new
			// speed.
			timeSinceLastNode += Core.dt;

			p.SetDustEmission(0);

			// speed
			UpdateSpeed();

			// tricks
			UpdateTricks();

			// figure out grinding position
			Vector3 pos 	= p.tf.position;
			Vector3 fwd 	= p.tf.forward;
			Vector3 right 	= p.tf.right;

			// Without node following, the node ahead is re-chosen from the current facing each
			// step.
			if (!justFollowNodes) {
				nextNode = grindLine.GetNextNode(fwd);
			}

			pos = grindLine.SnapPosToLine(pos);

				// apply movement
			pos 		   += (nextNode - pos).normalized * speed * Core.dt;
			posOnLine 		= justFollowNodes ? grindLine.GetRelativePosOnLine(pos, nextNode) : grindLine.GetRelativePosOnLine(pos, fwd);
			float linePos 	= justFollowNodes ? grindLine.GetAbsoluteLinePos(pos, nextNode) : grindLine.GetAbsoluteLinePos(pos, fwd);

			// check if we reached the next node
			if (posOnLine >= 1f) {
				timeSinceLastNode = 0f;

				// Overshoot past the node in world units, carried onto the next line. Example:
				// Length 4 and posOnLine 1.05 give 0.2.
				float leftOver 	= posOnLine * grindLine.Length() - grindLine.Length();

				// Endpoint exits: retour reverses on the same line; a pole hands off to a
				// handplant unless forward is exactly horizontal; a steep or flip-back line flips
				// out; otherwise the player runs off into manual or boost.
				if (nextNode.IsEndpoint) {
					if (nextNode.retour) {
						StartRetour();
						return;
					}  else if (grindLine.isPole) {
						if (Mathf.Abs(Vector3.Dot(fwd, Vector3.up)) > 0f) {
							p.handplantAbility.SetToPole(nextNode.position);
						} else {
							JumpOut(flipOut: true);
						}
					} else if (Mathf.Abs(Vector3.Dot(p.tf.up, Vector3.up)) < 0.35f || grindLine.alwaysFlipBack) {
						JumpOut(flipOut: true);
					} else {
						// transition to manual
						p.motor.SetPositionTeleport(pos + Vector3.up * p.motor.GetCapsule().height * Mathf.Clamp(p.tf.up.y, -1f, 0f));
						// Manual run-off: speed turns into flat velocity along the flattened
						// facing direction.
						normal = Vector3.up;
						Vector3 newVelocity = p.FlattenRotationHard();

						p.SetVelocity(newVelocity * speed);

						if (p.boosting) {
							// start boost normally
							p.ActivateAbility(p.boostAbility);
							p.boostAbility.StartFromRunOffGrindOrWallrun();
						} else {
							p.StopCurrentAbility();


							p.FlattenRotationHard();
						}
					}
					// Any endpoint exit ends this step before the rotation and jump handling
					// below.
					return;
				} else {
					// get pos on next line
					GrindLine nextLine 	= justFollowNodes ? grindLine.GetNextLine(fwd, nextNode) : grindLine.GetNextLine(fwd);
					// Direction of the next line leading away from the shared node.
					Vector3 nextLineDir = (nextLine.GetOtherNode(nextNode) - nextNode).normalized;

					// Called before grindLine is replaced, so the corner check uses the old line's
					// cornerBoost flag and the right vector from before the turn.
					RewardTilting(right, nextLineDir);

					fwd  				= nextLineDir;
					pos 				= nextNode.position + leftOver * nextLineDir;

					// apply new grind loop sound
					if (grindLine.sfxCollection != nextLine.sfxCollection && nextLine.sfxCollection != SfxCollectionID.NONE) {
						p.AudioManager.PlaySfxGameplayLooping(nextLine.sfxCollection, AudioClipID.grindLoop, p.playerGrindLoopAudioSource);
					}


					// update variables
					grindLine 		= nextLine;
					nextNode 		= justFollowNodes ? grindLine.GetOtherNode(nextNode) : grindLine.GetNextNode(nextLineDir);

					posOnLine 		= justFollowNodes ? grindLine.GetRelativePosOnLine(pos, nextNode) : grindLine.GetRelativePosOnLine(pos, nextLineDir);
					linePos 		= justFollowNodes ? grindLine.GetAbsoluteLinePos(pos, nextNode) : grindLine.GetAbsoluteLinePos(pos, fwd);
					normal 			= grindLine.GetNormalAtPos(pos);

					p.SetRotation(nextLineDir, normal);
				}
			}

			// boostpack effect
			UpdateBoostpack();

			// tilting
			UpdateTilting();

			// Pole normals stay as set in SetToLine.
			if (!grindLine.isPole) {
				normal = grindLine.GetNormalAtPos(pos);
			}

			// set rotation
			float lineLength 	= grindLine.Length();
			// Rotation blending covers the last and first rotResetRange of a line: half its
			// length, capped at 1.5. Example: length 2 gives 1; length 10 gives 1.5.
			float rotResetRange = Mathf.Min(lineLength * 0.5f, 1.5f);
			Vector3 fwdPlayer 	= Vector3.forward;

			// Near the end of a line, facing turns partway toward the next line. Example: length
			// 10, range 1.5 and linePos 9.25 give a blend factor of 0.5 toward the midpoint
			// direction.
			if (!nextNode.IsEndpoint && linePos >= lineLength - rotResetRange) {
				// a bit of the player's rotation is already aligned with the next line
				GrindLine nextNextLine 	= justFollowNodes ? grindLine.GetNextLine(fwd, nextNode) : grindLine.GetNextLine(fwd);
				Vector3 nextNextLineDir = (nextNextLine.GetOtherNode(nextNode) - nextNode).normalized;
				Vector3 nextLineDir 	= (nextNode - pos).normalized;
				Vector3 rotLineDir 		= Vector3.Slerp(nextLineDir, nextNextLineDir, 0.5f);

				if (linePos >= lineLength) {
					fwdPlayer 		= rotLineDir;
				} else {
					fwdPlayer 		= Vector3.Slerp(nextLineDir, rotLineDir, 1f - (lineLength - linePos) / rotResetRange);
				}

				preGrindDir = nextLineDir;

				if (!p.smoothRotation) {
					p.SetRotation(fwdPlayer.normalized, normal);
				}
			} else if (preGrindDir != Vector3.zero && linePos <= rotResetRange) {
				// a bit of the player's rotation is still aligned with the previous line
				Vector3 nextLineDir = (nextNode - pos).normalized;
				Vector3 rotLineDir 	= Vector3.Slerp(nextLineDir, preGrindDir, 0.5f);

				if (linePos <= 0f) {
					fwdPlayer 	= rotLineDir;
				} else {
					fwdPlayer 	= Vector3.Slerp(rotLineDir, nextLineDir, linePos / rotResetRange);
				}

				if (!p.smoothRotation) {
					p.SetRotation(fwdPlayer.normalized, normal);
				}
			} else if (p.smoothRotation) {
				fwdPlayer 		= nextNode - pos;
				preGrindDir 		= fwdPlayer;
			} else {
				// player is being aligned normally with the line
				p.SetRotHard(Quaternion.LookRotation((nextNode - pos).normalized, normal ));
			}

			if (p.smoothRotation) {
				Quaternion rot 	= Quaternion.LookRotation(fwdPlayer, normal);
				p.SetRotation(rot);
			}
			
			// pos is not written to the transform here. The displacement from the current position
			// is handed over as customVelocity, scaled by 60.
			customVelocity = (pos - p.tf.position) * 60f;
			p.lastElevationForSlideBoost = pos.y;

			// Jumping needs a new press, AI control or trickTimer below reTrickMargin, and
			// abilityTimer above 0.1. Poles, or an up vector with a dot against world up between
			// -0.25 and 0.35, flip out instead of jumping.
			if (p.jumpButtonNew && (p.isAI || trickTimer < reTrickMargin) && p.abilityTimer > 0.1f) {
				// start jump
				float dot = Vector3.Dot(p.tf.up, Vector3.up);
				JumpOut((grindLine.isPole || ((dot > -0.25f) && (dot < 0.35f))));
			} else {
				// The visual roll follows tilt: full right tilt (1) gives -30.
				p.SetVisualRotLocalZ(grindTilt.x * -30f);
			}
		}

		/// <summary>
		/// Moves speed toward the target, then chooses the next target. Example: speed 20 above
		/// grindSpeed 15 at dt 1/60 drops by 2.9/60, about 0.05.
		/// </summary>
		private void UpdateSpeed() {
			if (speed < speedTarget) {
				speed = Mathf.Min(speedTarget, speed + grindAcc * Core.dt);
			} else if (speed > speedTarget) {
				speed = Mathf.Max(speedTarget, speed - (speed >= p.stats.grindSpeed ? grindDeccAboveNormal : grindDeccBelowNormal) * Core.dt);
			}

			// Boosting pins both speed and target to boostSpeed and skips the braking and soft
			// corner logic.
			if (p.boosting) {
				speed = speedTarget = p.boostSpeed;
				return;
			}
			if (softCornerBoost) {
				speedTarget = p.boostSpeed;
				// The soft corner boost lasts until more than 1 s passes without reaching a node.
				if (timeSinceLastNode > 1f) {
					softCornerBoost = false;
				}
			} else {
				if (p.AirBraking() && !p.isAI) {
					braking = true;
					speedTarget = p.stats.grindSpeed * 0.35f;
				} else {
					braking = false;
					speedTarget = p.stats.grindSpeed;

				}
			}
		}


		/// <summary>
		/// While boost is held with charge and is not locked, the player boosts and uses charge
		/// each step; otherwise boosting stops. Start and stop sounds play only when that state
		/// changes.
		/// </summary>
		public void UpdateBoostpack() {
			// boost pack effect
			if (p.boostButtonHeld && p.HasBoostCharge(0) && !p.boostAbility.locked) {
				// The flame only shows in the last 0.325 s of a trick or when no trick runs.
				if (trickTimer <= .325f) {
					p.characterVisual.SetBoostpackEffect(BoostpackEffectMode.BOOSTING);
				} else {
					p.characterVisual.SetBoostpackEffect(BoostpackEffectMode.OFF);
				}

				if (!p.boosting) {
					p.AudioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, AudioClipID.boostStart, p.playerOneShotAudioSource);
					p.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.GenericMovementSfx, AudioClipID.ultraBoostLoop, p.playerUltraBoostLoopAudioSource);
				}
				if (!p.isAI) {
					p.StartScreenShake(ScreenShakeType.ULTRALIGHT, 0.3f, true);
					Core.Instance.GameInput.SetVibrationOnCurrentController(0.19f, 0.19f, 0.1f, 0);
				}
				
				p.boosting = true;
				p.UseBoostChargeForBoost();
			} else {
				if (p.boosting) {
					p.AudioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, AudioClipID.boostStop, p.playerOneShotAudioSource);
				}
				p.boosting = false;
				p.AudioManager.StopLoopingSfx(p.playerUltraBoostLoopAudioSource);
			}

			// Outside boosting, the idle flame appears under the same trick-time condition when
			// not braking and either above showBoostpackEffectAfterSpeed or in a soft corner
			// boost.
			if (!p.boosting) {
				if (trickTimer <= .325f && !braking) {
					if (speed > showBoostpackEffectAfterSpeed || softCornerBoost) {
						p.SetBoostpackAndFrictionEffects(BoostpackEffectMode.IDLE, FrictionEffectMode.BLUE);
					} else {
						p.SetBoostpackAndFrictionEffects(BoostpackEffectMode.OFF, FrictionEffectMode.BLUE);
					}
				} else {
					p.SetBoostpackAndFrictionEffects(BoostpackEffectMode.OFF, FrictionEffectMode.BLUE);
				}
			}
		}



		/// <summary>
		/// Handles trick input timing, counts trickTimer down, reports the trick each step, and
		/// holds movement input while a grind trick animation plays.
		/// </summary>
		public void UpdateTricks() {
			if (trickBuffered) {
				if (trickTimer <= 0) {
					StartGrindTrick();
				}
			} else {
				// With reTrickMargin 0.205: a press at trickTimer 0.3 sets reTrickFail, so later
				// presses must wait for 0. A press at 0.1 with no fail starts a new trick at once.
				if (p.AnyTrickInput() && !braking) {
					if (trickTimer > reTrickMargin) {
						reTrickFail = true;
					} else if (!reTrickFail) {
						StartGrindTrick();
					} else if (trickTimer <= 0) {
						StartGrindTrick();
					}
				}
			}

			if (trickTimer > 0) {
				trickTimer 		-= Core.dt;

				// Boost tricks vibrate during their first 0.35 s.
				if (curTrickBoost) {
					if (trickTimer > curTrickDuration - .35f) {
						if (!p.isAI) {
							Core.Instance.GameInput.SetVibrationOnCurrentController(.19f, .19f, .1f, 0);
						}
					}
				} else {					
					// During the first 0.1 s of a normal trick, a human player can still upgrade
					// it to a boost trick. After that, the trick name is reported while
					// didAbilityTrick is false; StartGrindTrick clears that flag.
					if (!p.isAI && trickTimer > curTrickDuration - .1f) {
						// buffer boost trick
						if (p.CheckBoostTrick()) {
							DoBoostTrick();
						}
					} else if (!p.didAbilityTrick) {
						p.DoTrick(Player.TrickType.GRIND, trickNames[curTrick], curTrick);	
					}
				}

				// The hitbox switched on by a normal trick turns off once the timer passes below
				// zero.
				if (trickTimer < 0) {
					p.hitbox.SetActive(false);
				}
			}

			int currHash 				= p.curAnim;
			bool animatingGrindTrick 	= false;
			int numTricks 				= 3;
			for(int i = 0; i < numTricks; i++) {
				animatingGrindTrick |= currHash == grindTrickHashes[i];
			}

			if (animatingGrindTrick) {
				p.targetMovement = Player.MovementType.NONE;
			}
		}

		/// <summary>
		/// Starts the next trick. A move style switch plays the switch trick and resets curTrick to
		/// 1. Otherwise it chooses among a boost trick, the opening start trick and a normal timed
		/// trick, and finally clears reTrickFail.
		/// </summary>
		private void StartGrindTrick(bool first=false, bool switchToEquippedMovestyle = false) {
			curTrickFirst 	= first;
			curTrickBoost 	= false;
			p.didAbilityTrick = false;
			if (switchToEquippedMovestyle) {
				string trickName = skateboardSwitchMovestyleTrickName;
				if (p.moveStyle == MoveStyle.INLINE) {
					trickName = inlineSwitchMovestyleTrickName;
				} else if (p.moveStyle == MoveStyle.BMX) {
					trickName = bmxSwitchMovestyleTrickName;
				}

				p.DoTrick(Player.TrickType.GRIND_SWITCH_MOVESTYLE, trickName, 0);
				trickTimer = curTrickDuration = trickStandardDuration;
				p.PlayAnim(switchToEquippedMovestyleGrindHash, false);
				curTrick = 1;
				return;
			}

			// InputToTrickNumber must give 0 to 2, because the hash arrays have three entries.
			curTrick 		= p.InputToTrickNumber();

			p.TempSetSpeedAnim(1f);

			if (p.CheckBoostTrick()) {
				DoBoostTrick();
			} else if (first) {
				curTrick 	= 1; // always use second trick this time
				p.DoTrick(Player.TrickType.GRIND_START, startTrickNames[curTrick], curTrick);
				p.PlayAnim(Animator.StringToHash("grindTrick" + 3));
			} else {
				p.hitbox.SetActive(true);
				trickTimer 		= curTrickDuration = trickStandardDuration;
				p.PlayAnim(grindTrickHashes[curTrick], true, false, 0f);
			}

			trickBuffered 	= reTrickFail = false;
		}

		/// <summary>
		/// Boost tricks last 1.8 times the standard duration (skateboard: 0.666 * 1.8, about 1.2
		/// s). They cost boostTrickCost charge, and for humans they set speed to boostSpeed and let
		/// it decay back to grindSpeed.
		/// </summary>
		private void DoBoostTrick() {
			curTrickBoost 	= true;
			p.ringParticles.Emit(1);

			trickTimer 		= curTrickDuration = trickStandardDuration * 1.8f;

			if (!p.isAI) {
				speed 		= p.boostSpeed;
				speedTarget = p.stats.grindSpeed;
			}

			p.AddBoostCharge(-p.boostTrickCost);
			p.DoTrick(Player.TrickType.GRIND_BOOST, startTrickNames[3 + curTrick], curTrick);
			p.PlayVoice(AudioClipID.VoiceBoostTrick, VoicePriority.BOOST_TRICK, true);
			p.PlayAnim(grindBoostTrickHashes[curTrick], true, false, 0f);
		}



		/// <summary>
		/// Smooths sideways input into grindTilt.x, keeps strong leans in the buffer for 0.1 s, and
		/// passes the tilt to the animator.
		/// </summary>
		public void UpdateTilting() {
			float hInput 	= p.moveInputPlain.x;
			// Input is ignored while more than 0.15 s of a trick remain, so tilt relaxes toward 0.
			if (trickTimer > .15f) {
				// don't tilt very long after a trick is done
				hInput = 0;
			}

			float tiltAmount = .18f;

			// Upside down (up vector more than 60 degrees toward down), left and right swap so the
			// lean still follows the stick.
			if (Vector3.Dot(p.tf.up, Vector3.down) > 0.5f) {
				// flip horizontal inputs when performing a ceiling grind
				hInput *= -1f;
			}

			if (hInput > 0) {
				grindTilt.x 		= Utility.Lerp(grindTilt.x, hInput, 		0.4f, tiltAmount);
			} else if (hInput < 0) {
				grindTilt.x 		= Utility.Lerp(grindTilt.x, hInput, 		0.4f, tiltAmount);
			} else { // we don't want to tilt down, so revers to 0
				if (grindTilt.x > 0) {
					grindTilt.x 	= Utility.Lerp(grindTilt.x, 0f, .3f, tiltAmount);
				} else if (grindTilt.x < 0) {
					grindTilt.x 	= Utility.Lerp(grindTilt.x, 0f, .3f, tiltAmount);
				}
			}

			// tilt buffering for rewarding corner boosts when we release early
			if (Mathf.Abs(grindTilt.x) > .25f) {
				grindTiltBuffer.x = grindTilt.x;
				grindTiltBufferTimer = .1f;
			}

			if (grindTiltBufferTimer > 0) {
				grindTiltBufferTimer -= Core.dt;
				if (grindTiltBufferTimer <= 0) {
					grindTiltBuffer.x = 0;
				}
			}

			p.anim.SetFloat(grindDirectionHash, grindTilt.x * grindTiltAnimMultiplyer);
		}

		/// <summary>
		/// Compares the buffered lean side with the side the path turns to at a node. A match on a
		/// hard corner sets a speed burst; a match on a soft corner starts softCornerBoost. Each
		/// needs its lastPath flag.
		/// </summary>
		private void RewardTilting(Vector3 rightDir, Vector3 nextLineDir) {
			if (!grindLine.cornerBoost) {
				return;
			}

			// Dot of the old right vector with the flattened next direction: positive means
			// turning right. A 90-degree right turn gives 1.
			float directionVal 	= Vector3.Dot(rightDir, Vector3.ProjectOnPlane(nextLineDir, Vector3.up).normalized);

			Side playerTilt 	= Side.NONE;
			if (grindTiltBuffer.x < -0.25f) {
				playerTilt 		= Side.LEFT;
			} else if (grindTiltBuffer.x > 0.25f) {
				playerTilt 		= Side.RIGHT;
			}

			Side directionSide 	= Side.NONE;
			if (directionVal < -0.02f) {
				directionSide 	= Side.LEFT;
			} else if (directionVal > 0.02f) {
				directionSide 	= Side.RIGHT;
			}

			// Any turn beyond the 0.02 dead zone ends a running soft corner boost; a straight
			// continuation keeps it.
			if (directionSide != Side.NONE) {
				softCornerBoost = false;
			}

			// Hard means a turn of more than about 17.5 degrees on flat lines (|dot| above 0.3).
			bool hardCorner = Mathf.Abs(directionVal) > .3f;

			if (playerTilt != Side.NONE && playerTilt == directionSide) {
				if (hardCorner && lastPath.hardCornerBoostsAllowed) {
					// huge bonus
					p.StartScreenShake(ScreenShakeType.LIGHT, 0.2f, false);
					p.AudioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, AudioClipID.singleBoost, p.playerOneShotAudioSource);
					p.ringParticles.Emit(1);
					speed = p.stats.grindSpeed + cornerBoost;
					p.HardCornerGrindLine(nextNode);
				} else if (lastPath.softCornerBoostsAllowed) {
					// ground player so they can boost without losing their speed bonus
					softCornerBoost = true;
					p.DoTrick(Player.TrickType.SOFT_CORNER, "Corner", 0);
				}
			}
		}

		/// <summary>
		/// Keeps a jump available for the whole grind and resets the time since grinding each step.
		/// </summary>
		public override void UpdateAbilityJumpStatus() {
			if (!p.jumpedThisFrame) {
				p.jumpConsumed 		= false;
			}

			p.timeSinceLastAbleToJump 	= 0f;
			p.timeSinceGrinding 		= 0f;
		}

		/// <summary>
		/// Leaves the line: it sets the jump flags, then either flips out away from the up vector
		/// or jumps up and forward at grind speed. The second case hands over to boost or ends the
		/// ability.
		/// </summary>
		private void JumpOut(bool flipOut) {
			p.AudioManager.PlayVoice(ref p.currentVoicePriority, p.character, AudioClipID.VoiceJump, p.playerGameplayVoicesAudioSource, VoicePriority.MOVEMENT);
			p.timeSinceLastJump 	= 0f;
			p.isJumping 			= true;
			p.jumpConsumed 			= true;
			p.jumpRequested 		= false;
			p.jumpedThisFrame 		= true;
			p.maintainSpeedJump 	= false;
			p.lastElevationForSlideBoost = Mathf.Infinity;

			Vector3 jumpDir 		= p.tf.up;

			p.DoJumpEffects(jumpDir);
			// Clamp(up.y, -1, 0) is 0 when upright and -1 when upside down. A ceiling grind
			// therefore drops the player by a full capsule height before leaving.
			p.tf.position += Vector3.up * p.motor.GetCapsule().height * Mathf.Clamp(p.tf.up.y, -1f, 0f);

			float upSpeed 	= 0f;
			float fwdSpeed 	= 0f;

			// A flip-out faces the flattened up vector and uses 35% of jumpSpeed upward and 57% of
			// maxMoveSpeed forward.
			if (flipOut) {
				Vector3 fwd 	= Vector3.ProjectOnPlane(jumpDir, Vector3.up).normalized;
				p.SetRotHard(Quaternion.LookRotation(fwd));
				upSpeed 	= p.jumpSpeed * 0.35f;
				fwdSpeed 	= p.maxMoveSpeed * 0.57f;
				p.SetVelocity(upSpeed * Vector3.up + fwd * fwdSpeed);
				p.ActivateAbility(p.flipOutJumpAbility);
			} else {
				p.PlayAnim(jumpHash);
				Vector3 fwd 		= p.FlattenRotationHard();

				// Grinding upward raises the jump by up to 1.5 times (p.dir.y 1 gives 1.5), only
				// when both the path and the line allow it.
				float upMult 	= 1f + Mathf.Clamp01(p.dir.y) * 0.5f;
				if (!lastPath.upwardsGrindJumpAllowed || !grindLine.upwardsGrindJump) {
					upMult 		= 1f;
				}

				float totalJumpSpeed = (p.jumpSpeed + p.bonusJumpSpeedGrind);

				// When the up vector points more than slightly down, the jump becomes a downward
				// push at half jumpSpeed.
				upSpeed 		= Vector3.Dot(jumpDir, Vector3.up) > -0.1f ? totalJumpSpeed * upMult : -p.jumpSpeed * 0.5f;

				fwdSpeed 		= Mathf.Min(speed, p.boostSpeed);

				if (p.boosting) {
					p.ActivateAbility(p.boostAbility);
					p.boostAbility.StartFromJumpGrindOrWallrun();
				} else {
					// Holding slide shortens the hop and keeps speed through the jump.
					if (p.slideButtonHeld) {
						upSpeed *= p.abilityShorthopFactor;
						p.StopCurrentAbility();
						p.maintainSpeedJump = true;
					} else {
						p.StopCurrentAbility();
					}
				}
				// Velocity is set after the ability change, so the new ability does not lose it.
				p.SetVelocity(upSpeed * Vector3.up + fwd * fwdSpeed);
			}

			p.ForceUnground(true);
		}
		/// <summary>
		/// Restarts the boost loop sound when grinding starts while still boosting.
		/// </summary>
		public override void OnStartAbility() {
			if (p.boosting) {
				// start boost sound if still boosting when jumping/wallrunning
				p.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.GenericMovementSfx, AudioClipID.ultraBoostLoop, p.playerUltraBoostLoopAudioSource);
			}

			base.OnStartAbility();
		}
		public override void RecheckLoopingSoundInAbilityUse() {
			if (p.boosting) {
				// start boost sound if still boosting when jumping/wallrunning
				p.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.GenericMovementSfx, AudioClipID.ultraBoostLoop, p.playerUltraBoostLoopAudioSource);
			}

			if (grindLine != null) {
				if (grindLine.sfxCollection != SfxCollectionID.NONE) {
					p.AudioManager.PlaySfxGameplayLooping(grindLine.sfxCollection, AudioClipID.grindLoop, p.playerGrindLoopAudioSource);
				}
			}
		}

		/// <summary>
		/// Restores collision and air mobility, frees the enemy line, stops boosting and the loop
		/// sounds, and starts the 0.2 s re-grab cooldown. grindLine must already be set, as
		/// SetToLine ensures.
		/// </summary>
		public override void OnStopAbility() {
			p.RegainAirMobility();

			if (grindingOnEnemy) {
				grindingOnEnemy.BeingGrindedByPlayer = false;
			}

			p.boosting 				= false;
			cooldown 				= 0.2f;
			p.motor.HaveCollision	(true);
			p.ResetVisualRot();

			grindTiltAnimMultiplyer = 1f;
			p.hitbox.SetActive(false);

			// sounds
			AudioManager audioManager = p.AudioManager;
			audioManager.StopLoopingSfx(p.playerUltraBoostLoopAudioSource);
			audioManager.StopLoopingSfx(p.playerGrindLoopAudioSource);

			if (grindLine.sfxCollection != SfxCollectionID.NONE) {
				audioManager.PlaySfxGameplay(grindLine.sfxCollection, AudioClipID.railStop, p.playerOneShotAudioSource);
			}

			base.OnStopAbility();

			// Clearing nextNode makes GetGrindMovementAsVelocity return zero afterwards.
			nextNode = null;
		}


		


		// retour trick
		private void StartRetour() {
			// Movement stops during the retour; FixedUpdateAbility waits on the animation before
			// calling EndRetour.
			inRetour 				= true;
			customVelocity			= Vector3.zero;
			p.SetVisualRotLocal0();
			p.PlayAnim(Animator.StringToHash("grindRetour"));
		}

		/// <summary>
		/// Turns around on the same line: the other node becomes the target and position restarts
		/// at 0. Speed is unchanged.
		/// </summary>
		private void EndRetour() {
			inRetour 				= false;
			timeSinceLastNode		= 0f;
			posOnLine				= 0f;
			preGrindDir 			= Vector3.zero;
			grindTilt 			= Vector2.zero;
			softCornerBoost 		= false;

			nextNode 				= grindLine.GetOtherNode(nextNode);
			Vector3 fwd 			= grindLine.GetLineDir(nextNode);
			preGrindDir 			= fwd;
			p.SetRotHard(Quaternion.LookRotation(fwd, normal));

			p.PlayAnim(Animator.StringToHash("grindRetourEnd"));
		}



		/// <summary>
		/// With smooth rotation, the next node is tracked from the stored node instead of being
		/// re-derived from the facing direction.
		/// </summary>
		private bool justFollowNodes {
			get {
				return p.smoothRotation;
			}
		}
	}
}
