/*
 * Runs one character on a character-select stage as a small state machine. Init must run first: it
 * caches the visual and the transform, records the starting position and rotation, and creates
 * copies of a collider and a talk trigger under this object. SetState resets stateTimer and sets
 * the pose, collider size and trigger visibility for each state. UpdateCharacter advances
 * stateTimer by Core.dt and handles the timed changes: a delayed join animation that leads into
 * bouncing, and a freestyle run that puts CharacterSelect into cyphering once its clip finishes.
 * Talking plays the swap sequence, and ExitSequence either asks CharacterSelect to swap to this
 * character or returns it to bouncing.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

namespace Reptile
{
	public class CharacterSelectCharacter : GameplayEvent
	{
		public Vector3 CenterPos
		{
			set
			{
				this.centerPos = value;
			}
		}

		public Vector3 StartPos
		{
			get
			{
				return this.startPos;
			}
		}

		/// <summary>
		/// The position and rotation of this object at the time of the call become the anchor for
		/// the collider and the rotation restored by most states, so the object must already be in
		/// place.
		/// </summary>
		public void Init(CharacterSelect SetCharacterSelect, Characters setCharacter, GameObject collider, GameObject talkTrigger, Vector3 centerPosition, PlayableDirector swapCharacterSequence)
		{
			this.CharSelect = SetCharacterSelect;
			this.visual = (base.GetComponent<CharacterVisual>());
			this.character = setCharacter;
			this.visual.handIKActiveR = this.visual.handIKActiveL = false;
			this.visual.SetBoostpackEffect(BoostpackEffectMode.OFF, -1f);
			this.visual.SetFrictionEffect(FrictionEffectMode.OFF);
			this.visual.anim.gameObject.AddComponent<NonPlayerAnimationEventRelay>().Init();
			this.startPos = (this.tf = this.transform).position;
			this.startRot = (this.targetRot = this.tf.rotation);
			// Both copies are children of this transform, so they move with the character; each
			// state then moves and rescales them.
			this.colliderObj = UnityEngine.Object.Instantiate<GameObject>(collider, base.transform);
			this.triggerObj = UnityEngine.Object.Instantiate<GameObject>(talkTrigger, base.transform);
			this.centerPos = centerPosition;
			this.swapSequence = swapCharacterSequence;
			this.walkAnimHash = Animator.StringToHash("walk");
			this.dance4AnimHash = Animator.StringToHash("dance4");
			this.poleFlipAnimHash = Animator.StringToHash("poleFlip");
			this.landAnimHash = Animator.StringToHash("land");
			this.runAnimHash = Animator.StringToHash("run");
			this.boostBrakeAnimHash = Animator.StringToHash("boostBrake");
			this.joinCypher1Hash = Animator.StringToHash("joinCypher1");
			this.joinCypher2Hash = Animator.StringToHash("joinCypher2");
			this.joinCypher3Hash = Animator.StringToHash("joinCypher3");
			this.joinCypher4Hash = Animator.StringToHash("joinCypher4");
			this.joinCypher5Hash = Animator.StringToHash("joinCypher5");
			// The freestyle clip comes from the character rather than from a fixed name; DOING_RUN
			// compares the current clip's short name hash with it to detect when the run ends.
			this.freeStyleHash = CharacterVisual.GetCharacterFreestyleAnim(this.character);
		}

		public void UpdateCharacter()
		{
			// stateTimer holds the seconds since the last SetState call.
			this.stateTimer += Core.dt;
			switch (this.state)
			{
			case CharacterSelectCharacter.CharSelectCharState.JOINING:
				// Plays one join clip, chosen by startSequence, after startOffset seconds; waited
				// makes sure it starts only once. Any index outside 0 to 4 uses the first clip.
				// For example, with startOffset 0.4 and startSequence 2, joinCypher3 starts just
				// after 0.4 s and bouncing begins at 1.9 s.
				if (this.stateTimer > this.startOffset && !this.waited)
				{
					int nameHash;
					switch (this.startSequence)
					{
					case 0:
						nameHash = this.joinCypher1Hash;
						break;
					case 1:
						nameHash = this.joinCypher2Hash;
						break;
					case 2:
						nameHash = this.joinCypher3Hash;
						break;
					case 3:
						nameHash = this.joinCypher4Hash;
						break;
					case 4:
						nameHash = this.joinCypher5Hash;
						break;
					default:
						nameHash = this.joinCypher1Hash;
						break;
					}
					this.visual.anim.Play(nameHash);
					this.waited = true;
				}
				if (this.stateTimer >= 1.5f + this.startOffset)
				{
					this.SetState(CharacterSelectCharacter.CharSelectCharState.BOUNCING);
					this.speed = 1f;
				}
				break;
			// GOING_IN lasts a single update before the run starts.
			case CharacterSelectCharacter.CharSelectCharState.GOING_IN:
				this.SetState(CharacterSelectCharacter.CharSelectCharState.DOING_RUN);
				break;
			case CharacterSelectCharacter.CharSelectCharState.DOING_RUN:
			{
				// Keeps the collider on a 2-unit segment that starts at startPos and points along
				// the visual's forward direction, at the point closest to the visual's root. This
				// way it follows the dancer without leaving that segment.
				this.colliderObj.transform.position = this.FindNearestPointOnLine(this.startPos, this.startPos + this.visual.tf.forward * 2f, this.visual.root.position);
				AnimatorStateInfo animatorStateInfo = this.visual.anim.GetCurrentAnimatorStateInfo(0);
				// The hash check keeps a finished previous clip from ending the run while the
				// crossfade into freestyle is still under way.
				if (animatorStateInfo.normalizedTime >= 1f && animatorStateInfo.shortNameHash == this.freeStyleHash)
				{
					this.CharSelect.SetState(CharacterSelect.CharSelectState.CYPHERING);
					this.SetState(CharacterSelectCharacter.CharSelectCharState.GOING_OUT);
				}
				break;
			}
			// Like GOING_IN, GOING_OUT lasts a single update and then returns to bouncing.
			case CharacterSelectCharacter.CharSelectCharState.GOING_OUT:
				this.SetState(CharacterSelectCharacter.CharSelectCharState.BOUNCING);
				break;
			}
		}

		/// <summary>
		/// Projects point onto the segment and clamps the distance to the segment's length. For
		/// example, origin (0,0,0), end (0,0,2) and point (1,0,3) give a dot product of 3, clamped
		/// to 2, so the result is (0,0,2).
		/// </summary>
		private Vector3 FindNearestPointOnLine(Vector3 origin, Vector3 end, Vector3 point)
		{
			Vector3 segmentDir = end - origin;
			float magnitude = segmentDir.magnitude;
			segmentDir.Normalize();
			float distanceAlong = Vector3.Dot(point - origin, segmentDir);
			distanceAlong = Mathf.Clamp(distanceAlong, 0f, magnitude);
			return origin + segmentDir * distanceAlong;
		}

		public Vector3 GetLookAtPos()
		{
			// The spot to look at is 0.125 units above the head bone.
			return this.visual.head.position + Vector3.up * 0.125f;
		}

		public void StartSwapDialogue(PlayableDirector sequence)
		{
			SequenceHandler.instance.StartEnteringSequence(sequence, this, true, true, true, false, true, null, false, false, null, false);
		}

		public void SetState(CharacterSelectCharacter.CharSelectCharState setState)
		{
			this.stateTimer = 0f;
			this.state = setState;
			// With even odds, the bounce starts half a cycle in. Together with a jitter of ±0.03
			// in normalized time, this puts characters that enter bouncing in the same frame out
			// of step.
			bool offsetHalfBounce = UnityEngine.Random.value > 0.5f;
			switch (this.state)
			{
			case CharacterSelectCharacter.CharSelectCharState.JOINING:
				base.transform.rotation = this.startRot;
				this.waited = false;
				break;
			case CharacterSelectCharacter.CharSelectCharState.BOUNCING:
				base.transform.rotation = this.startRot;
				this.visual.anim.CrossFadeInFixedTime(this.visual.bounceAnimHash, 0.5f, -1, UnityEngine.Random.Range(-0.03f, 0.03f) + ((!offsetHalfBounce) ? 0f : 0.5f));
				this.colliderObj.transform.position = this.tf.position;
				// While bouncing, the collider sits at the character and is stretched to 2 along
				// local x.
				this.colliderObj.transform.localScale = new Vector3(2f, 1f, 1f);
				this.triggerObj.SetActive(true);
				break;
			case CharacterSelectCharacter.CharSelectCharState.GOING_IN:
				base.transform.rotation = this.startRot;
				this.triggerObj.SetActive(false);
				this.colliderObj.transform.position = this.tf.position;
				this.colliderObj.transform.localScale = new Vector3(1f, 1f, 1f);
				break;
			case CharacterSelectCharacter.CharSelectCharState.DOING_RUN:
				base.transform.rotation = this.startRot;
				this.triggerObj.SetActive(false);
				// During the run, the collider grows to 3.5 by 3.5, and UpdateCharacter moves it
				// every update.
				this.colliderObj.transform.localScale = new Vector3(3.5f, 3.5f, 1f);
				this.visual.anim.CrossFadeInFixedTime(this.freeStyleHash, 0.5f);
				break;
			case CharacterSelectCharacter.CharSelectCharState.GOING_OUT:
				this.triggerObj.SetActive(true);
				this.colliderObj.transform.position = this.tf.position;
				this.colliderObj.transform.localScale = new Vector3(1f, 1f, 1f);
				break;
			case CharacterSelectCharacter.CharSelectCharState.TALKING:
				this.triggerObj.SetActive(true);
				this.colliderObj.transform.localScale = new Vector3(1f, 1f, 1f);
				this.colliderObj.transform.position = this.tf.position;
				// Turns the character to face directly away from centerPos, along the line from
				// centerPos through the character.
				base.transform.rotation = Quaternion.LookRotation(-(this.centerPos - this.tf.position).normalized);
				this.visual.anim.CrossFadeInFixedTime(this.visual.bounceAnimHash, 0.5f, -1, UnityEngine.Random.Range(-0.03f, 0.03f) + ((!offsetHalfBounce) ? 0f : 0.5f));
				break;
			}
		}

		public void DoSwapConversation()
		{
			this.StartSwapDialogue(this.swapSequence);
			this.SetState(CharacterSelectCharacter.CharSelectCharState.TALKING);
		}

		/// <summary>
		/// When invokeEvent is true, this object goes to CharSelect.SwapWithCharacter; otherwise
		/// the character simply goes back to bouncing. The base call always gets false for
		/// restarting, and the encounter is restarted here only if one is current.
		/// </summary>
		public override void ExitSequence(PlayableDirector sequence, bool invokeEvent = true, bool restartCurrentEncounter = false)
		{
			if (invokeEvent)
			{
				this.CharSelect.SwapWithCharacter(base.gameObject);
			}
			else
			{
				this.SetState(CharacterSelectCharacter.CharSelectCharState.BOUNCING);
			}
			base.ExitSequence(sequence, invokeEvent, false);
			if (restartCurrentEncounter && WorldHandler.instance.currentEncounter != null)
			{
				WorldHandler.instance.currentEncounter.ActivateEncounter();
			}
		}

		/// <summary>
		/// Change this through SetState so that the timer and each state's setup stay in step.
		/// </summary>
		public CharacterSelectCharacter.CharSelectCharState state;

		public PlayableDirector swapSequence;

		/// <summary>
		/// Seconds to wait in JOINING before the join clip plays.
		/// </summary>
		public float startOffset;

		/// <summary>
		/// Chooses which of the five join clips plays.
		/// </summary>
		public int startSequence;

		internal Characters character;

		internal CharacterVisual visual;

		private Transform tf;

		private Vector3 startPos;

		private Vector3 centerPos;

		private Quaternion targetRot;

		private Quaternion startRot;

		private float stateTimer;

		private float speed = 1f;

		private float runDuration = 22f;

		private CharacterSelect CharSelect;

		private GameObject colliderObj;

		private GameObject triggerObj;

		private int walkAnimHash;

		private int bounceAnimHash;

		private int dance4AnimHash;

		private int poleFlipAnimHash;

		private int landAnimHash;

		private int runAnimHash;

		private int boostBrakeAnimHash;

		private int joinCypher1Hash;

		private int joinCypher2Hash;

		private int joinCypher3Hash;

		private int joinCypher4Hash;

		private int joinCypher5Hash;

		private int freeStyleHash;

		/// <summary>
		/// Set after the join clip starts, so it plays once per JOINING; SetState(JOINING) clears
		/// it.
		/// </summary>
		private bool waited;

		public enum CharSelectCharState
		{
			JOINING,
			BOUNCING,
			GOING_IN,
			DOING_RUN,
			GOING_OUT,
			TALKING
		}
	}
}
