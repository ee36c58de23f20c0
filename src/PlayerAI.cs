/*
 * Drives a computer-controlled Player along chains of waypoint paths by building a fresh input
 * buffer each frame, as a controller would. Init must run before UpdatePlayerAI. Each update
 * refreshes the cached direction and distance to the next waypoint, eases run speed against the
 * human player's progress, and runs the current state; CheckNextTarget then advances waypoints and
 * hands off to the next path. If a path's chunk becomes inactive, the AI teleports to the next
 * active path or waits in a standby ability until the chunk returns. An AI without a path can
 * instead walk into its linked NPC's pose and remove itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Reptile;

public class PlayerAI : MonoBehaviour
{
	/// <summary>
	/// The state begins as WAIT_TO_START, which the switch in UpdatePlayerAI ignores.
	/// StartFirstPath and the Start… methods move it to NORMAL_MOVE.
	/// </summary>
	public enum PlayerAIState
	{
		WAIT_TO_START,
		WAIT_FOR_PLAYER,
		NORMAL_MOVE,
		JUMPING
	}

	/// <summary>
	/// Taken from the static counter in Init. When two AIs come within 1.6 units, the one with the
	/// lower number slows down for 3 seconds so the higher-numbered one goes first.
	/// </summary>
	internal int AINumber = -1;

	/// <summary>
	/// Static, so the count continues across all instances, and this class never resets it.
	/// </summary>
	private static int count = 0;

	private bool startedWithMovestyle;

	private float teleportToNextWaypointCheatTimer;

	private float modifierTimer;

	/// <summary>
	/// Starting at float.MaxValue means the first Rubberbanding call sees a changed target and
	/// resets modifierTimer.
	/// </summary>
	private float targetModifier = float.MaxValue;

	/// <summary>
	/// Reset to default at the start of each UpdatePlayerAI, so every press lasts one frame unless
	/// it is set again.
	/// </summary>
	private UserInputHandler.InputBuffer input;

	public PlayerAIPath path;

	public PlayerAIWaypoint comingFromWaypoint;

	public PlayerAIWaypoint nextWaypoint;

	public bool activateNPC;

	public NPC linkedNPC;

	private Player humanPlayer;

	private float age;

	internal Player self;

	/// <summary>
	/// SetInfo fills these once per frame from the next waypoint and the player's velocity. They
	/// are only current after SetInfo has run in the present update.
	/// </summary>
	private float distToWaypointSqrd;

	private Vector3 diffToWaypoint;

	internal Vector3 dirToWaypoint;

	private float dotToWaypoint;

	private bool onGround;

	private float waitTimer;

	private float waypointFailTimer;

	private Vector3 vel;

	/// <summary>
	/// Cleared at the end of each UpdatePlayerAI, so an obstacle set before an update affects that
	/// frame only.
	/// </summary>
	internal Collider detectedObstacle;

	private bool preparingToJump;

	private bool isHookedUpToNPCDialogue;

	private NPC.Dialogue hookedUpToNPCDialogue;

	private Vector3 alignToNPCStartPos;

	private Quaternion alignToNPCStartRot;

	private float alignToNPCTimer;

	private float alignToNPCWaitTimer;

	internal bool startsTalkingToPlayer;

	/// <summary>
	/// Counts down from 3 seconds while this AI yields, and holds runSpeedModifier at -3 during
	/// that time.
	/// </summary>
	private float letOtherAIGoFirstTimer;

	/// <summary>
	/// True while the path's chunk is inactive and no later active path exists. In that case the AI
	/// sits in its standby ability and returns empty input.
	/// </summary>
	private bool standby;

	private PlayerAIState state = PlayerAIState.WAIT_TO_START;

	/// <summary>
	/// Needs the Player component on this object and a current player in WorldHandler, and caches
	/// both for every later update.
	/// </summary>
	public void Init()
	{
		AINumber = count;
		count++;
		humanPlayer = WorldHandler.instance.GetCurrentPlayer();
		self = GetComponent<Player>();
		self.obstacleDetection.SetActive(value: true);
	}

	/// <summary>
	/// Recorded so that UpdateNormalMove only switches move style for AIs that started with one.
	/// </summary>
	public void SetHasMoveStyle(bool hasMoveStyle)
	{
		startedWithMovestyle = hasMoveStyle;
	}

	public void StartFirstPath()
	{
		nextWaypoint = path.firstWaypoint;
		state = PlayerAIState.NORMAL_MOVE;
	}

	/// <summary>
	/// The teleport only happens when setWaypointAlso is true. The state is left unchanged, so
	/// callers set it themselves.
	/// </summary>
	public void SetPath(PlayerAIPath p, bool setWaypointAlso = true, bool teleport = false)
	{
		path = p;
		if (setWaypointAlso)
		{
			nextWaypoint = path.firstWaypoint;
			if (teleport)
			{
				self.motor.SetPositionTeleport(nextWaypoint.position);
			}
		}
	}

	/// <summary>
	/// Returns this frame's synthetic input. With no path or waypoint, it only runs the NPC
	/// alignment when activateNPC is set, and returns an empty buffer.
	/// </summary>
	public UserInputHandler.InputBuffer UpdatePlayerAI()
	{
		age += Core.dt;
		input = default(UserInputHandler.InputBuffer);
		if (nextWaypoint == null || path == null)
		{
			if (activateNPC)
			{
				AlignWithNPC();
			}
			return input;
		}
		// For example, if path A's chunk unloads and A.nextPath is B with an active chunk, the AI
		// stops its ability and teleports to B's first waypoint. If there is no active successor,
		// it enters standby instead.
		if (!standby && state != PlayerAIState.WAIT_TO_START && !path.ChunkIsActive())
		{
			PlayerAIPath nextActivePath = FindNextActiveAIPath(path);
			if (nextActivePath != null)
			{
				self.StopCurrentAbility();
				SetPath(nextActivePath, setWaypointAlso: true, teleport: true);
			}
			else
			{
				standby = true;
				self.ActivateAbility(self.standbyAbility);
			}
		}
		if (standby)
		{
			// On leaving standby, the AI teleports back onto its current segment, facing from
			// comingFromWaypoint toward nextWaypoint.
			if (path.ChunkIsActive())
			{
				standby = false;
				self.StopCurrentAbility();
				if (comingFromWaypoint != null && nextWaypoint != null)
				{
					TeleportToWaypoint(comingFromWaypoint, nextWaypoint);
				}
			}
			else
			{
				return input;
			}
		}
		// SetInfo must run before Rubberbanding and the state handlers, because they read the
		// cached distance, direction, velocity and ground flag.
		SetInfo();
		Rubberbanding();
		switch (state)
		{
		case PlayerAIState.WAIT_FOR_PLAYER:
			UpdateWaitForPlayer();
			break;
		case PlayerAIState.NORMAL_MOVE:
			UpdateNormalMove();
			CheckNextTarget();
			break;
		case PlayerAIState.JUMPING:
			UpdateJumping();
			CheckNextTarget();
			break;
		}
		detectedObstacle = null;
		return input;
	}

	public void HandplantJump()
	{
		// Only switches to JUMPING when the waypoint just left is a jumper; preparingToJump is
		// left as it was.
		if (comingFromWaypoint.IsJumper())
		{
			state = PlayerAIState.JUMPING;
		}
	}

	public void AlignWithNPC()
	{
		// On the first call, this records the starting pose and zeroes turning, acceleration and
		// velocity, so the player's own movement does not fight the hard positioning below.
		if (alignToNPCTimer == 0f)
		{
			alignToNPCStartPos = self.tf.position;
			alignToNPCStartRot = self.tf.rotation;
			self.stats.rotSpeedAtMaxSpeed = 0f;
			self.stats.groundAcc = (self.stats.airAcc = 0f);
			self.SetVelocity(Vector3.zero);
		}
		Transform npcTransform = linkedNPC.transform;
		// Once within 0.2 units of the NPC, the timer advances at half speed.
		alignToNPCTimer += (((self.tf.position - npcTransform.position).magnitude > 0.2f) ? Core.dt : (Core.dt * 0.5f));
		// t is elapsed time times walkSpeed divided by the starting distance. For example, 3 units
		// at walkSpeed 2 gives t = 1 after 1.5 seconds of full-rate time.
		float t = alignToNPCTimer * self.stats.walkSpeed / (alignToNPCStartPos - npcTransform.position).magnitude;
		Vector3 position = Vector3.Lerp(alignToNPCStartPos, npcTransform.position, t);
		Quaternion rotation = Quaternion.Lerp(alignToNPCStartRot, npcTransform.rotation, t);
		self.SetPosAndRotHard(position, rotation);
		// After the pose is reached, it waits more than 0.2 seconds, then sets the NPC's dialogue
		// level to 0, destroys this object and removes the player from WorldHandler.
		if (t >= 1f)
		{
			alignToNPCWaitTimer += Core.dt;
			if (alignToNPCWaitTimer > 0.2f)
			{
				linkedNPC.SetDialogueLevel(0);
				activateNPC = false;
				UnityEngine.Object.Destroy(self.gameObject);
				WorldHandler.instance.RemovePlayer(self);
			}
		}
		else
		{
			// While the blend is unfinished, walk input along the NPC's forward direction is fed
			// in; the position itself still comes from SetPosAndRotHard.
			input.walkButtonHeld = true;
			input.moveAxisX = npcTransform.forward.x;
			input.moveAxisY = npcTransform.forward.z;
		}
	}

	public void UpdateNormalMove()
	{
		if (startsTalkingToPlayer)
		{
			return;
		}
		if ((bool)comingFromWaypoint)
		{
			if (!self.IsGrinding())
			{
				// When not grinding, spending more than 18 seconds on one segment restarts the
				// path with a teleport to its first waypoint. SetNextWaypoint resets this timer on
				// every advance.
				waypointFailTimer += Core.dt;
				if (waypointFailTimer > 18f)
				{
					waypointFailTimer = 0f;
					StartOnPath(path, teleport: true);
				}
			}
			// Holds for comingFromWaypoint.wait seconds before any other input. With wait 2,
			// nothing is pressed for about 2 seconds after arriving, because waitTimer restarts on
			// each advance.
			if (comingFromWaypoint.wait > waitTimer)
			{
				waitTimer += Core.dt;
				return;
			}
			// Gives no movement input for as long as the waypoint keeps this flag set.
			if (comingFromWaypoint.hasTriggerPlayerNeedsToPass)
			{
				return;
			}
			if (comingFromWaypoint.boost)
			{
				if (!input.boostButtonHeld)
				{
					input.boostButtonNew = true;
				}
				input.boostButtonHeld = true;
			}
			if (comingFromWaypoint.walk)
			{
				input.walkButtonHeld = true;
			}
			// Only AIs that started with a move style switch it. They tap to unequip when the
			// waypoint asks and it is equipped, and otherwise tap to re-equip when it is not.
			if (comingFromWaypoint.unequipMovestyle && startedWithMovestyle)
			{
				if (self.usingEquippedMovestyle)
				{
					input.switchStyleButtonNew = true;
				}
			}
			else if (!self.usingEquippedMovestyle && startedWithMovestyle)
			{
				input.switchStyleButtonNew = true;
			}
			if (comingFromWaypoint.slide)
			{
				if (!input.slideButtonHeld)
				{
					input.slideButtonNew = true;
				}
				input.slideButtonHeld = true;
			}
			// Trick is pressed unless the waypoint also slides and the player is grounded, so
			// slide waypoints only trick in the air.
			if (comingFromWaypoint.trick && (!comingFromWaypoint.slide || !self.IsGrounded()))
			{
				input.trick1ButtonNew = true;
			}
			// While grinding, this tilt is kept, because the waypoint steering below is skipped
			// during a grind.
			if (comingFromWaypoint.grindTiltCorner != 0f && self.IsGrinding())
			{
				input.moveAxisX = comingFromWaypoint.grindTiltCorner;
			}
			if (comingFromWaypoint.autoTeleport)
			{
				// TeleportToWaypoint makes nextWaypoint both the coming-from and the next
				// waypoint. The next frame's distance check then advances past it.
				TeleportToWaypoint(comingFromWaypoint, nextWaypoint);
			}
		}
		for (int i = 0; i < WorldHandler.instance.SceneObjectsRegister.players.Count; i++)
		{
			Player player = WorldHandler.instance.SceneObjectsRegister.players[i];
			if (player.isAI && player.AI.AINumber > AINumber && (player.tf.position - self.tf.position).magnitude < 1.6f)
			{
				letOtherAIGoFirstTimer = 3f;
			}
		}
		if (!self.IsGrinding())
		{
			input.moveAxisX = dirToWaypoint.x;
			input.moveAxisY = dirToWaypoint.z;
		}
		if (letOtherAIGoFirstTimer > 0f)
		{
			self.runSpeedModifier = -3f;
			letOtherAIGoFirstTimer -= Core.dt;
		}
		JumpOverObstacles();
		// When CanJump is false and the waypoint is more than 1 unit higher, the AI holds jump.
		// While falling with an air dash available, it also taps jump to use the dash.
		if (!self.CanJump() && diffToWaypoint.y > 1f)
		{
			input.jumpButtonHeld = true;
			if (self.airDashAbility.haveAirDash && vel.y < 0f)
			{
				input.jumpButtonNew = true;
			}
		}
	}

	public void UpdateJumping()
	{
		// Lines up on comingFromWaypoint.jumpPosition and jumps, then steers in the air. It
		// returns to NORMAL_MOVE once the point is passed or the player can jump again.
		Vector3 toJumpPoint = comingFromWaypoint.jumpPosition - self.tf.position;
		Vector3 flatToJumpPoint = Vector3.ProjectOnPlane(toJumpPoint, Vector3.up);
		Vector3 flatJumpDir = flatToJumpPoint.normalized;
		float facingDot = Vector3.Dot(self.dir, flatJumpDir);
		bool canJump = self.CanJump();
		// Counts as passed when the player faces more than about 107 degrees away (dot below
		// -0.3), or is within half the jump point scale; a scale of 2 means within 1 unit.
		bool passedJumpPoint = facingDot < -0.3f || toJumpPoint.magnitude < 0.5f * comingFromWaypoint.jumpPointScale;
		if (preparingToJump)
		{
			input.moveAxisX = flatJumpDir.x;
			input.moveAxisY = flatJumpDir.z;
			// Jumps only when able and facing within about 37 degrees (dot above 0.8), or while
			// grinding or wall running.
			if (self.CanJump() && (facingDot > 0.8f || self.IsGrinding() || self.ability == self.wallrunAbility))
			{
				preparingToJump = false;
				input.jumpButtonHeld = true;
				input.jumpButtonNew = true;
			}
			return;
		}
		// Jump is held when the jump point is above the player or more than 7.5 units away
		// horizontally.
		if (toJumpPoint.y > 0f || flatToJumpPoint.magnitude > 7.5f)
		{
			input.jumpButtonHeld = true;
		}
		if (comingFromWaypoint.jumpPointBehavoir == PlayerAIWaypoint.JumpPointBehavoir.TRICK_AT_JUMP_POINT)
		{
			if (passedJumpPoint)
			{
				input.trick1ButtonNew = true;
			}
		}
		else if (!self.CanJump() && self.preVelocity.y > self.jumpSpeed / 4f && vel.y < self.jumpSpeed / 4f)
		{
			input.trick1ButtonNew = true;
		}
		if (!(passedJumpPoint || canJump))
		{
			input.moveAxisX = toJumpPoint.normalized.x;
			input.moveAxisY = toJumpPoint.normalized.z;
			// The air dash fires while falling and still more than 6 units short horizontally.
			if (comingFromWaypoint.jumpPointBehavoir == PlayerAIWaypoint.JumpPointBehavoir.AIRDASH_AT_JUMP_POINT && vel.y < 0f && flatToJumpPoint.magnitude > 6f && self.airDashAbility.haveAirDash)
			{
				input.jumpButtonNew = true;
			}
		}
		else
		{
			// After passing the point, an air dash aims at the next waypoint. Either way the state
			// returns to NORMAL_MOVE.
			if (passedJumpPoint && !canJump && comingFromWaypoint.jumpPointBehavoir == PlayerAIWaypoint.JumpPointBehavoir.AIRDASH_AT_JUMP_POINT && self.airDashAbility.haveAirDash)
			{
				input.moveAxisX = dirToWaypoint.normalized.x;
				input.moveAxisY = dirToWaypoint.normalized.z;
				input.jumpButtonNew = true;
			}
			state = PlayerAIState.NORMAL_MOVE;
		}
	}

	public void Rubberbanding()
	{
		// Compares progress by the sibling index of waypoints under the path. It eases
		// runSpeedModifier toward -2.2 when the AI is ahead and more than 10 units away, toward
		// 3.9 when it is behind and more than 6 units away, and toward 0 otherwise.
		if (state == PlayerAIState.JUMPING || !self.IsGrounded())
		{
			self.runSpeedModifier = 0f;
			return;
		}
		if (self.playerType == PlayerType.TEMP_RACER_AI)
		{
			self.runSpeedModifier = 0f;
			return;
		}
		PlayerAIWaypoint closestWaypoint = GetClosestWaypoint(path, humanPlayer.tf.position);
		PlayerAIWaypoint aiWaypoint = comingFromWaypoint;
		// The AI's place on the path is whichever of comingFromWaypoint and nextWaypoint is
		// nearer; nextWaypoint is used when there is no previous waypoint.
		if (aiWaypoint == null || distToWaypointSqrd < (comingFromWaypoint.position - self.tf.position).sqrMagnitude)
		{
			aiWaypoint = nextWaypoint;
		}
		float distanceToHuman = (self.tf.position - humanPlayer.tf.position).magnitude;
		modifierTimer += Core.dt;
		int siblingIndex = closestWaypoint.transform.GetSiblingIndex();
		if (aiWaypoint.transform.GetSiblingIndex() > siblingIndex && distanceToHuman > 10f)
		{
			if (targetModifier != -2.2f)
			{
				modifierTimer = 0f;
			}
			targetModifier = -2.2f;
		}
		else if (aiWaypoint.transform.GetSiblingIndex() < siblingIndex && distanceToHuman > 6f)
		{
			if (distanceToHuman > 12f)
			{
				// After 0.5 seconds more than 12 units behind, the AI may jump one waypoint ahead.
				// The target must still be behind the human's waypoint and not marked
				// dontCheatTeleportTo, and both it and the AI must be off screen. The timer resets
				// after each check.
				teleportToNextWaypointCheatTimer += Core.dt;
				if (teleportToNextWaypointCheatTimer > 0.5f)
				{
					int nextSiblingIndex = aiWaypoint.transform.GetSiblingIndex() + 1;
					if (path.transform.childCount > nextSiblingIndex && nextSiblingIndex < siblingIndex)
					{
						PlayerAIWaypoint cheatTarget = path.transform.GetChild(nextSiblingIndex).GetComponent<PlayerAIWaypoint>();
						if (!cheatTarget.dontCheatTeleportTo && !WorldHandler.instance.IsReallyInScreen(cheatTarget.position + Vector3.up) && !WorldHandler.instance.IsReallyInScreen(self.tf.position + Vector3.up))
						{
							TeleportToWaypoint(aiWaypoint, cheatTarget);
						}
					}
					teleportToNextWaypointCheatTimer = 0f;
				}
			}
			// modifierTimer restarts whenever the target changes, so the lerp factor modifierTimer
			// × 0.1 rises from 0 and reaches 1 after 10 seconds on one target.
			if (targetModifier != 3.9f)
			{
				modifierTimer = 0f;
			}
			targetModifier = 3.9f;
		}
		else
		{
			if (targetModifier != 0f)
			{
				modifierTimer = 0f;
			}
			targetModifier = 0f;
		}
		self.runSpeedModifier = Mathf.Lerp(self.runSpeedModifier, targetModifier, modifierTimer * 0.1f);
	}

	private void TeleportToWaypoint(PlayerAIWaypoint from, PlayerAIWaypoint to)
	{
		// Facing is the direction from one waypoint to the other with its height removed.
		// SetNextWaypoint runs before the move, so the jumper check sees the old next waypoint as
		// comingFromWaypoint.
		Vector3 teleportDir = (to.position - from.transform.position).normalized;
		teleportDir.y = 0f;
		self.StopCurrentAbility();
		SetNextWaypoint(to);
		self.SetPosAndRotHard(to.position, Quaternion.LookRotation(teleportDir));
	}

	private void CheckNextTarget()
	{
		// A waypoint counts as reached within its localScale.x radius (compared squared, so scale
		// 1.5 means 1.5 units), when it is skipIfCantReach and more than 7 units higher, or during
		// a wall run within twice that radius horizontally.
		if (distToWaypointSqrd < Mathf.Pow(nextWaypoint.transform.localScale.x, 2f) || (nextWaypoint.skipIfCantReach && nextWaypoint.position.y > self.tf.position.y + 7f) || (self.ability == self.wallrunAbility && (FlatPos(nextWaypoint.position) - FlatPos(self.tf.position)).magnitude < nextWaypoint.transform.localScale.x * 2f))
		{
			// At the last waypoint, the AI moves to nextPath if that path's chunk is active, waits
			// in WAIT_FOR_PLAYER if it is not, and clears nextWaypoint if there is no next path,
			// after which updates return empty input.
			if (nextWaypoint == path.lastWaypoint)
			{
				if (path.nextPath != null)
				{
					if (!path.nextPath.ChunkIsActive())
					{
						state = PlayerAIState.WAIT_FOR_PLAYER;
						return;
					}
					// SetPath assigns the new first waypoint directly, so comingFromWaypoint keeps
					// the old path's last waypoint.
					SetPath(path.nextPath);
					state = PlayerAIState.NORMAL_MOVE;
				}
				else
				{
					SetNextWaypoint(null);
				}
			}
			else
			{
				SetNextWaypoint(path.GetNextWaypoint(nextWaypoint));
			}
		}
	}

	/// <summary>
	/// nextWaypoint must not be the path's last waypoint, because GetNextWaypoint reads the
	/// following list entry.
	/// </summary>
	public void SkipToNextTarget()
	{
		SetNextWaypoint(path.GetNextWaypoint(nextWaypoint));
	}

	private Vector3 FlatPos(Vector3 pos)
	{
		return new Vector3(pos.x, 0f, pos.z);
	}

	/// <summary>
	/// Follows the nextPath chain and returns the first path with an active chunk. It returns null
	/// at the end of the chain or when the chain loops back to the current path. For example, with
	/// A→B→C and only C active, it returns C.
	/// </summary>
	public PlayerAIPath FindNextActiveAIPath(PlayerAIPath nextPath)
	{
		if (nextPath.nextPath == null || path.Equals(nextPath.nextPath))
		{
			return null;
		}
		if (nextPath.nextPath.ChunkIsActive())
		{
			return nextPath.nextPath;
		}
		return FindNextActiveAIPath(nextPath.nextPath);
	}

	public void UpdateWaitForPlayer()
	{
		// Once resumed, NORMAL_MOVE's CheckNextTarget reaches the still-targeted last waypoint
		// again and switches path.
		if (path.nextPath != null && path.nextPath.ChunkIsActive())
		{
			state = PlayerAIState.NORMAL_MOVE;
		}
	}

	/// <summary>
	/// Like SetNextWaypoint, but it always resumes NORMAL_MOVE and clears preparingToJump instead
	/// of checking for a jumper.
	/// </summary>
	public void SetNextWaypointClean(PlayerAIWaypoint waypoint)
	{
		waypointFailTimer = 0f;
		waitTimer = 0f;
		comingFromWaypoint = nextWaypoint;
		nextWaypoint = waypoint;
		if (!(nextWaypoint == null))
		{
			preparingToJump = false;
			state = PlayerAIState.NORMAL_MOVE;
		}
	}

	/// <summary>
	/// Moves nextWaypoint into comingFromWaypoint and resets the segment timers. Leaving a jumper
	/// starts JUMPING with preparingToJump set; a null target leaves the state unchanged.
	/// </summary>
	private void SetNextWaypoint(PlayerAIWaypoint waypoint)
	{
		waypointFailTimer = 0f;
		waitTimer = 0f;
		comingFromWaypoint = nextWaypoint;
		nextWaypoint = waypoint;
		if (!(nextWaypoint == null))
		{
			if (comingFromWaypoint.IsJumper())
			{
				preparingToJump = true;
				state = PlayerAIState.JUMPING;
			}
			else
			{
				state = PlayerAIState.NORMAL_MOVE;
			}
		}
	}

	private void JumpOverObstacles()
	{
		// Needs an obstacle detected this frame, a waypoint that doesn't ignore obstructions,
		// velocity pointing toward the waypoint (dot above 0.35), and an expired pseudo-graffiti
		// cooldown. On ground not on layer 23 it taps jump; otherwise it only holds jump.
		if (!nextWaypoint.ignoreObstructions && (bool)detectedObstacle && dotToWaypoint > 0.35f && self.pseudoGraffitiAbility.cooldown <= 0f)
		{
			if (onGround && self.motor.groundCollider.gameObject.layer != 23)
			{
				input.jumpButtonNew = true;
				input.jumpButtonHeld = true;
			}
			else
			{
				input.jumpButtonHeld = true;
			}
		}
	}

	private void SetInfo()
	{
		diffToWaypoint = nextWaypoint.position - self.tf.position;
		dirToWaypoint = diffToWaypoint.normalized;
		distToWaypointSqrd = diffToWaypoint.sqrMagnitude;
		vel = self.GetPracticalVelocity();
		dotToWaypoint = Vector3.Dot(vel.normalized, dirToWaypoint);
		onGround = self.IsGrounded();
	}

	private bool AbilityIs(Ability a)
	{
		return self.ability == a;
	}

	public void StartClosestTargetOnClosestPath()
	{
		// This local variable hides the field, so this.path below is the field that SetPath
		// assigned.
		PlayerAIPath path = null;
		float closestSqrDistance = float.MaxValue;
		Vector3 flatDirToFirst;
		// Includes inactive paths, and chooses the one whose first waypoint is nearest. It then
		// targets that path's nearest waypoint and faces the first waypoint.
		foreach (PlayerAIPath item in new List<PlayerAIPath>(UnityEngine.Object.FindObjectsOfType<PlayerAIPath>(includeInactive: true)))
		{
			Vector3 position = item.firstWaypoint.position;
			if ((self.tf.position - position).sqrMagnitude < closestSqrDistance)
			{
				path = item;
				closestSqrDistance = (self.tf.position - position).sqrMagnitude;
			}
		}
		SetPath(path, setWaypointAlso: false);
		nextWaypoint = GetClosestWaypoint(this.path, self.tf.position);
		flatDirToFirst = Vector3.ProjectOnPlane(path.waypoints[0].position - self.tf.position, Vector3.up).normalized;
		self.SetRotation(flatDirToFirst);
		state = PlayerAIState.NORMAL_MOVE;
	}

	public void StartClosestTargetOnAnyPath()
	{
		List<PlayerAIPath> allPaths = new List<PlayerAIPath>(UnityEngine.Object.FindObjectsOfType<PlayerAIPath>(includeInactive: true));
		PlayerAIPath path = null;
		float closestSqrDistance = float.MaxValue;
		Vector3 flatDirToFirst;
		foreach (PlayerAIPath item in allPaths)
		{
			// Checks every waypoint of every path. nextWaypoint is set during the scan, so SetPath
			// is told not to overwrite it.
			for (int i = 0; i < item.waypoints.Count; i++)
			{
				if ((self.tf.position - item.waypoints[i].position).sqrMagnitude < closestSqrDistance)
				{
					path = item;
					nextWaypoint = item.waypoints[i];
					closestSqrDistance = (self.tf.position - item.waypoints[i].position).sqrMagnitude;
				}
			}
		}
		SetPath(path, setWaypointAlso: false);
		flatDirToFirst = Vector3.ProjectOnPlane(path.waypoints[0].position - self.tf.position, Vector3.up).normalized;
		self.SetRotation(flatDirToFirst);
		state = PlayerAIState.NORMAL_MOVE;
	}

	public void StartOnPath(PlayerAIPath path, bool teleport = false)
	{
		// The parameter hides the field. The AI restarts at the path's first waypoint, teleporting
		// there if asked, and turns to face it.
		SetPath(path, setWaypointAlso: true, teleport);
		Vector3 flatDirToFirst = Vector3.ProjectOnPlane(path.waypoints[0].position - self.tf.position, Vector3.up).normalized;
		self.SetRotation(flatDirToFirst);
		state = PlayerAIState.NORMAL_MOVE;
	}

	public PlayerAIWaypoint GetClosestWaypoint(PlayerAIPath onPath, Vector3 pos)
	{
		PlayerAIWaypoint result = null;
		float closestSqrDistance = float.MaxValue;
		// A linear scan by squared distance. On ties the earlier waypoint wins, and an empty path
		// returns null.
		for (int i = 0; i < onPath.waypoints.Count; i++)
		{
			if ((pos - onPath.waypoints[i].position).sqrMagnitude < closestSqrDistance)
			{
				result = onPath.waypoints[i];
				closestSqrDistance = (pos - onPath.waypoints[i].position).sqrMagnitude;
			}
		}
		return result;
	}

	public void SetHookedUpToNPCDialogue(NPC.Dialogue dialogue)
	{
		hookedUpToNPCDialogue = dialogue;
		isHookedUpToNPCDialogue = true;
		// activateNPC makes UpdatePlayerAI run AlignWithNPC once the AI has no path or waypoint.
		// The NPCTrigger object under the first child is switched on.
		activateNPC = true;
		self.transform.GetChild(0).Find("NPCTrigger").gameObject.SetActive(value: true);
	}

	private void OnDrawGizmos()
	{
		// Draws a white sphere slightly larger than the next waypoint's reach radius.
		if ((bool)nextWaypoint)
		{
			Gizmos.color = Color.white;
			Gizmos.DrawSphere(nextWaypoint.transform.position, nextWaypoint.transform.localScale.x + 0.1f);
		}
	}
}
