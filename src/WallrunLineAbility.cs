/*
 * Moves a player along a wall-run line while collision is off and gravity is zero, then hands off
 * to an attached line, a jump or a run-off at the line's end. OnStartAbility expects wallrunLine
 * and wallrunFaceNormal to be set first; it orders the nodes by the player's heading and projects
 * the player onto the segment. Each FixedUpdateAbility advances journey, a fraction from prevNode
 * to nextNode, turns it into a target position and sets customVelocity to reach it in one step.
 * PassiveUpdate and CanStart enforce a cooldown between runs.
 */
using UnityEngine;

namespace Reptile
{
	public class WallrunLineAbility : Ability
	{
		public WallrunLineAbility(Player player) : base(player)
		{
		}

		public override void Init()
		{
			this.normalMovement = false;
			this.normalRotation = false;
			this.customGravity = 0f;
			this.treatPlayerAsSortaGrounded = true;
			this.fallHash = Animator.StringToHash("fall");
			this.jumpHash = Animator.StringToHash("jump");
			this.wallRunRightHash = Animator.StringToHash("wallRunRight");
			this.wallRunLeftHash = Animator.StringToHash("wallRunLeft");
			this.customCameraMode = new CameraModeWallrun(this);
		}

		public override void OnStartAbility()
		{
			p.motor.HaveCollision(false);
			p.SetVelocity(Vector3.zero);
			scoreTimer = 0f;
			wallRunUpDownSpeed = 0f;
			// If the player's right side points along the wall's outward normal, the wall is on
			// the left, so the left animation plays; a dot of exactly 0 also counts as left.
			if (Vector3.Dot(p.tf.right, wallrunFaceNormal) >= 0f)
				animSide = Side.LEFT;
			else
				animSide = Side.RIGHT;

			if (animSide == Side.RIGHT)
			{
				p.PlayAnim(wallRunRightHash, false, false, -1f);
			}
			else
			{
				p.PlayAnim(wallRunLeftHash, false, false, -1f);
			}
			if (p.moveStyle == MoveStyle.ON_FOOT)
				trickName = "Wallrun";
			else
				trickName = "Wallride";

			bool newInCombo = p.UseColliderInCombo(wallrunLine.GetComponent<Collider>());
			p.DoTrick(Player.TrickType.WALLRUN, trickName + (newInCombo ? " (New!)" : ""), 0);

			betweenLines = false;
			SetNewNodes(wallrunLine.node0, wallrunLine.node1, wallrunFaceNormal, false);
			SetHeightLimits(wallrunLine);
			// Entry speed never drops below the base speed: a forward speed of 10 without boost
			// starts at 13.3, while 20 is kept and then decays in FixedUpdateAbility.
			speed = Mathf.Max(p.GetForwardSpeed(), p.boosting ? p.boostSpeed : wallRunMoveSpeed);
			if (p.boosting)
			{
				if (!p.isAI)
				{
					Core.Instance.GameInput.SetVibrationOnCurrentController(0.19f, 0.19f, 0.1f, 0);
				}
				p.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.GenericMovementSfx, AudioClipID.ultraBoostLoop, p.playerUltraBoostLoopAudioSource, 0f, 0f);
			}
			p.AudioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, AudioClipID.wallrunStart, p.playerOneShotAudioSource, 0f);
			p.AudioManager.PlaySfxGameplayLooping(p.moveStyle, AudioClipID.wallrunLoop, p.playerMovementLoopAudioSource, 0f, 0f);
			// The projection can already lie past nextNode, so the end-of-line handling runs at
			// once instead of on the first fixed step.
			if (journey > 1f)
			{
				AtEndOfWallrunLine();
			}
			base.OnStartAbility();
		}

		public void SetNewNodes(Transform node0, Transform node1, Vector3 wallNormal, bool lineTransition)
		{
			this.wallrunFaceNormal = wallNormal;
			// The cross product with up is a horizontal direction along the wall; its sign is
			// matched to the player's heading, and the nodes are ordered so nextNode lies ahead.
			Vector3 alongWall = Vector3.Cross(this.wallrunFaceNormal, Vector3.up);
			Vector3 forwardAlongWall = (Vector3.Dot(alongWall, p.dir) > 0f) ? alongWall : (-alongWall);
			if (Vector3.Dot(node1.position - node0.position, forwardAlongWall) > 0f)
			{
				this.prevNode = node0;
				this.nextNode = node1;
			}
			else
			{
				this.prevNode = node1;
				this.nextNode = node0;
			}
			// On a line transition the current position and height are kept, so journey is
			// measured from there against the new nodes and may start negative.
			if (!lineTransition)
			{
				this.wallrunPos = this.ProjectOnLine(p.tf.position);
				this.wallrunHeight = p.tf.position.y - this.wallrunPos.y;
			}
			this.dirToNextNode = (this.nextNode.position - this.wallrunPos).normalized;
			this.journey = this.GetRelativePosOnLine(this.wallrunPos);
			this.nodeToNodeLength = (this.nextNode.position - this.prevNode.position).magnitude;
		}

		public override void FixedUpdateAbility()
		{
			this.UpdateBoostpack();
			this.scoreTimer += Core.dt;
			if (this.scoreTimer > 0.7f)
			{
				this.scoreTimer = 0f;
				p.DoTrick(Player.TrickType.WALLRUN, this.trickName, 0);
			}
			if (this.speed > this.wallRunMoveSpeed)
			{
				// Extra entry speed bleeds off at wallrunDecc per second down to wallRunMoveSpeed,
				// so 20 becomes 16.3 after one second; boosting then overrides it with boostSpeed.
				this.speed = Mathf.Max(this.wallRunMoveSpeed, this.speed - this.wallrunDecc * Core.dt);
			}
			if (p.boosting)
			{
				this.speed = p.boostSpeed;
			}
			// Dividing by segment length turns speed into fraction per second: at 13.3 on a
			// 26.6-unit segment journey gains 0.5 per second, so the segment takes two seconds.
			this.journey += this.speed / this.nodeToNodeLength * Core.dt;
			this.wallrunPos = Vector3.LerpUnclamped(this.prevNode.position, this.nextNode.position, this.journey);
			this.dirToNextNode = (this.nextNode.position - this.prevNode.position).normalized;
			this.wallrunFaceNormal = this.wallrunLine.transform.forward;
			// Once the height offset falls below minus one capsule height, vertical speed is set
			// to wallRunUpDownMaxSpeed to lift the player back; above that, vertical speed decays
			// toward zero at wallRunUpDownDecc per second.
			float capsuleBelowLine = -p.motor.GetCapsule().height * 1f;
			if (this.wallrunHeight > capsuleBelowLine)
			{
				if (this.wallRunUpDownSpeed > 0f)
				{
					this.wallRunUpDownSpeed = Mathf.Max(this.wallRunUpDownSpeed - this.wallRunUpDownDecc * Core.dt, 0f);
				}
				else if (this.wallRunUpDownSpeed < 0f)
				{
					this.wallRunUpDownSpeed = Mathf.Min(this.wallRunUpDownSpeed + this.wallRunUpDownDecc * Core.dt, 0f);
				}
			}
			else
			{
				this.wallRunUpDownSpeed = this.wallRunUpDownMaxSpeed;
			}
			this.wallrunHeight += this.wallRunUpDownSpeed * Core.dt;
			// Offsetting by the capsule radius along the face normal keeps the player's centre off
			// the wall surface while collision is disabled.
			Vector3 targetPos = this.wallrunPos + this.wallrunHeight * Vector3.up + this.wallrunFaceNormal * p.motor.GetCapsule().radius;
			// The whole offset divided by the step time makes the motor land on the target in one
			// step; lastSpeed keeps the magnitude for Jump and RunOff.
			this.customVelocity = (targetPos - p.tf.position) / Core.dt;
			this.lastSpeed = this.customVelocity.magnitude;
			p.lastElevationForSlideBoost = targetPos.y;
			Vector3 turnedDir = Vector3.RotateTowards(p.dir, this.dirToNextNode, this.rotSpeed * Core.dt, 1000f);
			turnedDir = turnedDir.normalized;
			if (p.smoothRotation)
			{
				p.SetRotation(turnedDir);
			}
			else
			{
				p.SetRotHard(turnedDir);
			}
			// A jump needs a fresh press and more than minDurationBeforeJump seconds in the
			// ability, except for AI players; the end-of-line check runs only when no jump
			// happened.
			if (p.jumpButtonNew && (p.abilityTimer > minDurationBeforeJump || p.isAI))
				Jump();
			else if (this.journey > 1f)
				AtEndOfWallrunLine();

			p.SetVisualRotLocal0();
		}

		private void AtEndOfWallrunLine()
		{
			WallrunLine wallrunLine;
			Transform firstNode;
			Transform secondNode;
			if (betweenLines)
			{
				wallrunLine = this.wallrunLine;
				firstNode = wallrunLine.node0;
				secondNode = wallrunLine.node1;
				betweenLines = false;
			}
			else
			{
				// The attached line is taken from the end the player is heading toward; with none
				// there, the player runs off along the current segment.
				wallrunLine = ((nextNode == this.wallrunLine.node0) ? this.wallrunLine.attachedWallrunLine0 : this.wallrunLine.attachedWallrunLine1);
				if (wallrunLine == null)
				{
					Vector3 direction = (nextNode.position - prevNode.position).normalized;
					RunOff(direction);
					return;
				}
				Vector3 position = p.tf.position;
				Vector3 nextLineStart = wallrunLine.node0.position;
				Vector3 nextLineSpan = wallrunLine.node1.position - nextLineStart;
				Vector3 projectedPos = nextLineStart + Vector3.Project(position - nextLineStart, nextLineSpan);
				float fractionOnNextLine;
				if (projectedPos == nextLineStart)
				{
					fractionOnNextLine = 0f;
				}
				else
				{
					fractionOnNextLine = (projectedPos - nextLineStart).magnitude / nextLineSpan.magnitude;
				}
				// A fraction strictly between 0 and 1, such as 0.4 for a projection 4 units along
				// a 10-unit span, switches straight onto the attached line's nodes; otherwise a
				// bridging segment from the current end node to that line's nearest node is run
				// first.
				if (fractionOnNextLine > 0f && fractionOnNextLine < 1f)
				{
					firstNode = wallrunLine.node0;
					secondNode = wallrunLine.node1;
					betweenLines = false;
				}
				else
				{
					firstNode = nextNode;
					secondNode = wallrunLine.NearestNode(position);
					betweenLines = true;
				}
			}
			if (wallrunLine != this.wallrunLine)
			{
				p.UseColliderInCombo(wallrunLine.GetComponent<Collider>());
				p.DoTrick(Player.TrickType.WALLRUN, trickName, 0);
			}
			SetHeightLimits(wallrunLine);
			// The average reads the old line before wallrunLine is reassigned below;
			// FixedUpdateAbility replaces it with the new line's forward on the next step.
			Vector3 wallNormal = (wallrunLine.transform.forward + this.wallrunLine.transform.forward) / 2f;
			SetNewNodes(firstNode, secondNode, wallNormal, true);
			this.wallrunLine = wallrunLine;
		}

		private void SetHeightLimits(WallrunLine newLine)
		{
			// Needs a BoxCollider on the line. Half its scaled height, shifted down 1.5, bounds
			// the height offset: size 4 at scale 1 gives -3.5 to 0.5.
			float lineHeight = newLine.GetComponent<BoxCollider>().size.y * newLine.transform.localScale.y;
			lineHeight *= 0.5f;
			this.maxHeight = lineHeight - 1.5f;
			this.minHeight = -lineHeight - 1.5f;
			this.wallrunHeight = Mathf.Clamp(this.wallrunHeight, this.minHeight, this.maxHeight);
		}

		public void UpdateBoostpack()
		{
			if (p.boostButtonHeld && p.HasBoostCharge(0f) && !p.boostAbility.locked)
			{
				p.characterVisual.SetBoostpackEffect(BoostpackEffectMode.BOOSTING, -1f);
				// Start sounds play only on the step where boosting turns on; charge is then spent
				// every fixed step while the button is held.
				if (!p.boosting)
				{
					p.AudioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, AudioClipID.boostStart, p.playerOneShotAudioSource, 0f);
					p.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.GenericMovementSfx, AudioClipID.ultraBoostLoop, p.playerUltraBoostLoopAudioSource, 0f, 0f);
				}
				p.boosting = true;
				p.UseBoostChargeForBoost();
				if (!p.isAI)
				{
					p.StartScreenShake(ScreenShakeType.ULTRALIGHT, 0.3f, true);
					Core.Instance.GameInput.SetVibrationOnCurrentController(0.19f, 0.19f, 0.1f, 0);
				}
			}
			else
			{
				if (p.boosting)
				{
					p.AudioManager.PlaySfxGameplay(SfxCollectionID.GenericMovementSfx, AudioClipID.boostStop, p.playerOneShotAudioSource, 0f);
				}
				p.boosting = false;
				p.AudioManager.StopLoopingSfx(p.playerUltraBoostLoopAudioSource);
			}
			if (!p.boosting)
			{
				p.SetBoostpackAndFrictionEffects(BoostpackEffectMode.ON, FrictionEffectMode.OFF);
			}
		}

		public void PassiveUpdate()
		{
			// The cooldown counts down only while another ability is active, and touching the
			// ground clears it at once.
			if (p.ability != p.wallrunAbility)
			{
				cooldownTimer -= Core.dt;
				if (p.IsGrounded())
				{
					cooldownTimer = 0f;
				}
			}
		}

		public bool CanStart()
		{
			return cooldownTimer <= 0f;
		}

		public void Jump()
		{
			p.AudioManager.PlayVoice(ref p.currentVoicePriority, p.character, AudioClipID.VoiceJump, p.playerGameplayVoicesAudioSource, VoicePriority.MOVEMENT);
			p.AudioManager.PlaySfxGameplay(p.moveStyle, AudioClipID.jump, p.playerOneShotAudioSource, 0f);
			p.PlayAnim(jumpHash, false, false, -1f);
			// The jump keeps lastSpeed horizontally along the line, adds jump speed plus the
			// wall-run bonus upward, and pushes one unit out from the wall.
			Vector3 flatDir = Vector3.ProjectOnPlane(this.dirToNextNode, Vector3.up);
			float jumpUpSpeed = p.jumpSpeed + p.bonusJumpSpeedWallrun;
			if (p.boosting)
			{
				p.ActivateAbility(p.boostAbility);
				p.boostAbility.StartFromJumpGrindOrWallrun();
			}
			else if (p.slideButtonHeld)
			{
				jumpUpSpeed *= p.abilityShorthopFactor;
				p.StopCurrentAbility();
				p.maintainSpeedJump = true;
			}
			else
			{
				p.maintainSpeedJump = false;
				p.StopCurrentAbility();
			}
			Vector3 velocity = flatDir * this.lastSpeed + jumpUpSpeed * Vector3.up + this.wallrunFaceNormal * 1f;
			p.jumpedThisFrame = true;
			p.timeSinceLastJump = 0f;
			p.isJumping = true;
			p.jumpConsumed = true;
			p.SetVelocity(velocity);
			p.SetRotation(velocity.normalized);
			p.lastElevationForSlideBoost = float.PositiveInfinity;
			p.FlattenRotationHard();
		}

		public void RunOff(Vector3 direction)
		{
			// Run-off keeps lastSpeed along the segment plus a one-unit push from the wall; a
			// boosting player continues in the boost ability, otherwise the fall animation plays.
			Vector3 velocity = direction * this.lastSpeed + this.wallrunFaceNormal * 1f;
			p.SetVelocity(velocity);
			p.SetRotHard(Quaternion.LookRotation(velocity.normalized));
			p.FlattenRotationHard();
			if (p.boosting)
			{
				p.ActivateAbility(p.boostAbility);
				p.boostAbility.StartFromRunOffGrindOrWallrun();
				return;
			}
			p.StopCurrentAbility();
			p.PlayAnim(this.fallHash, false, false, -1f);
		}

		public Vector3 GetVelocity()
		{
			return p.motor.velocity + p.motor.platformVelocity;
		}

		public Vector3 ProjectOnLine(Vector3 pos)
		{
			return this.prevNode.position + Vector3.Project(pos - this.prevNode.position, this.nextNode.position - this.prevNode.position);
		}

		public float GetRelativePosOnLine(Vector3 pos)
		{
			Vector3 linePos;
			return this.GetRelativePosOnLine(pos, out linePos);
		}

		/// <summary>
		/// Returns a signed fraction from prevNode to nextNode: with nodes 10 apart, a point
		/// projecting 2 units behind prevNode gives -0.2 and one 15 ahead gives 1.5.
		/// </summary>
		public float GetRelativePosOnLine(Vector3 pos, out Vector3 posOnLine)
		{
			posOnLine = this.ProjectOnLine(pos);
			Vector3 lineSpan = this.nextNode.position - this.prevNode.position;
			float fraction;
			if (posOnLine == this.prevNode.position)
			{
				fraction = 0f;
			}
			else
			{
				fraction = (posOnLine - this.prevNode.position).magnitude / lineSpan.magnitude;
			}
			if (Vector3.Dot(posOnLine - this.prevNode.position, lineSpan) < 0f)
			{
				fraction *= -1f;
			}
			return fraction;
		}

		public override void UpdateAbilityJumpStatus()
		{
			if (!p.jumpedThisFrame)
			{
				p.jumpConsumed = false;
			}
			p.timeSinceLastAbleToJump = 0f;
			p.timeSinceWallrunning = 0f;
		}

		public override void RecheckLoopingSoundInAbilityUse()
		{
			if (p.boosting)
			{
				p.AudioManager.PlaySfxGameplayLooping(SfxCollectionID.GenericMovementSfx, AudioClipID.ultraBoostLoop, p.playerUltraBoostLoopAudioSource, 0f, 0f);
			}
			p.AudioManager.PlaySfxGameplayLooping(p.moveStyle, AudioClipID.wallrunLoop, p.playerMovementLoopAudioSource, 0f, 0f);
		}

		public override void OnStopAbility()
		{
			p.RegainAirMobility();
			p.boosting = false;
			// This cooldown blocks an immediate restart unless the player lands, which
			// PassiveUpdate treats as a reset.
			cooldownTimer = 0.3f;
			p.motor.HaveCollision(true);
			p.SetDustEmission(0);
			p.SetDustSize(1f);
			p.ResetVisualRot();
			p.AudioManager.StopLoopingSfx(p.playerUltraBoostLoopAudioSource);
			p.AudioManager.StopLoopingSfx(p.playerMovementLoopAudioSource);
			base.OnStopAbility();
		}

		private string trickName;

		public WallrunLine wallrunLine;

		public Vector3 wallrunFaceNormal;

		public Vector3 dirToNextNode;

		public float lowest = 0.05f;

		public float highest = 1.5f;

		/// <summary>
		/// Starts at 0.5, so the first wall run waits for a countdown or a landing.
		/// </summary>
		public float cooldownTimer = 0.5f;

		private float journey;

		private float nodeToNodeLength;

		private float minDurationBeforeJump = 0.06f;

		public float rotSpeed = 10f;

		public Side animSide;

		private float scoreTimer;

		private Transform prevNode;

		private Transform nextNode;

		private Vector3 wallrunPos;

		private float wallrunHeight;

		private float maxHeight;

		private float minHeight;

		/// <summary>
		/// True while running a bridging segment from one line's end to the nearest node of an
		/// attached line.
		/// </summary>
		private bool betweenLines;

		public float wallRunUpDownSpeed;

		public float wallRunUpDownDecc = 5f;

		public float wallRunUpDownMaxSpeed = 3f;

		private float speed;

		private float lastSpeed;

		public float wallRunMoveSpeed = 13.3f;

		private float wallrunDecc = 3.7f;

		private int fallHash;

		private int jumpHash;

		private int wallRunRightHash;

		private int wallRunLeftHash;
	}
}
