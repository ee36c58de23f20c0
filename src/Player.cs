using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
	/// <summary>
	/// The character controller. WorldHandler instantiates the player prefab, registers it, calls
	/// Init and drives it: UpdatePlayer every frame and FixedUpdatePlayer every fixed step. Each
	/// step reads the input (the UserInputHandler for the human, PlayerAI otherwise), lets the
	/// current ability run or, with none, checks which ability takes over, then moves through the
	/// motor with the speed, acceleration and rotation the ability asks for (values of -1 mean
	/// "use the player's own"). Tricks build a combo that lands as score once the player stays on
	/// the ground; boost spends charge that tricks earn back; hits cost HP and at zero the die
	/// ability starts.
	/// </summary>
	public class Player : MonoBehaviour
	{
		#region Types

		public enum TrickType
		{
			GROUND,
			GROUND_BOOST,
			AIR,
			AIR_BOOST,
			AIR_VERT,
			SPECIAL_AIR,
			GRIND,
			GRIND_START,
			GRIND_BOOST,
			GRIND_SWITCH_MOVESTYLE,
			SOFT_CORNER,
			WALLRUN,
			HANDPLANT,
			POLE_FLIP,
			SLIDE,
			HIT_BOUNCE,
			GRAFFITI_S,
			GRAFFITI_M,
			GRAFFITI_L,
			GRAFFITI_XL
		}

		public enum MovementType
		{
			NONE,
			WALKING,
			RUNNING
		}

		#endregion

		#region State and abilities

		/// <summary>Raised when the player touches a stage exit; the stage manager decides.</summary>
		public static event Action<Player, StageTransition> OnExitTriggerHit;

		/// <summary>Raised when HP comes back above zero after the player was out of HP.</summary>
		public event Action OnRevived;

		public List<Ability> abilities = new List<Ability>();
		public Ability ability;
		public float abilityTimer;

		public AirTrickAbility airTrickAbility;
		public AirDashAbility airDashAbility;
		public BoostAbility boostAbility;
		public GroundTrickAbility groundTrickAbility;
		public SlideAbility slideAbility;
		public GrindAbility grindAbility;
		public WallrunLineAbility wallrunAbility;
		public VertAbility vertAbility;
		public HandplantAbility handplantAbility;
		public LedgeClimbAbility ledgeClimbAbility;
		public SpecialAirAbility specialAirAbility;
		public FlipOutJumpAbility flipOutJumpAbility;
		public HitBounceAbility hitBounceAbility;
		public HeadspinAbility headspinAbility;
		public QuickTurnAbility quickTurnAbility;
		public SwitchMoveStyleAbility switchMoveStyleAbility;
		public KnockbackAbility knockbackAbility;
		public CaughtAbility caughtAbility;
		public DieAbility dieAbility;
		public RecoverAbility recoverAbility;
		public DanceAbility danceAbility;
		public SitAbility sitAbility;
		public TalkAbility talkAbility;
		public StandbyAbility standbyAbility;
		public CharacterSelectAbility characterSelectAbility;
		public PseudoGraffitiAbility pseudoGraffitiAbility;

		public PlayerType playerType;
		public bool isAI;
		public PlayerAI AI;
		public Characters character = Characters.NONE;
		public int outfit;
		public Crew crew = Crew.PLAYERS;
		public SequenceState sequenceState = SequenceState.NONE;
		public bool userInputEnabled = true;
		public bool inGraffitiGame;
		public bool IsSelectingCharacter;
		public CharacterSelectSpot inCharacterSelectSpot;
		public bool inSpeedZone;
		public bool inWalkZone;
		public bool onLauncher;
		public bool skipLanding;
		public float timeSinceSpawn;
		public Vector3 lastNavMeshPosition;

		public bool phoneLocked;
		public bool switchToEquippedMovestyleLocked;

		private bool initialized;
		private float hitpauseTimer;
		private bool pausedForSequence;

		/// <summary>
		/// Starts the given ability: the current one stops first (unless it is the same one and
		/// stopSameAbility is false, which restarts it without its stop), then the timer resets.
		/// </summary>
		public void ActivateAbility(Ability a, bool stopSameAbility = true)
		{
			if (ability != null && (ability != a || stopSameAbility))
			{
				Ability previous = ability;
				ability = null;
				previous.OnStopAbility();
				motor.HaveCollision(true);
			}
			ability = a;
			abilityTimer = 0f;
			// Each ability use scores its own trick once.
			didAbilityTrick = false;
			a.OnStartAbility();
		}

		public void StopCurrentAbility()
		{
			if (ability == null)
			{
				return;
			}
			Ability previous = ability;
			ability = null;
			abilityTimer = 0f;
			previous.OnStopAbility();
		}

		/// <summary>Stops any ability, the motion and the input of this step.</summary>
		public void CompletelyStop()
		{
			StopCurrentAbility();
			SetVelocity(Vector3.zero);
			FlushInput();
		}

		public bool IsBusyWithSequence()
		{
			return sequenceState != SequenceState.NONE;
		}

		public bool IsTooBusyForSuddenCutscenes()
		{
			return IsBusyWithSequence() || inGraffitiGame || IsSelectingCharacter || IsDead()
				|| (ability != null && (ability == dieAbility || ability == caughtAbility || ability == knockbackAbility || ability == talkAbility || ability == characterSelectAbility));
		}

		public bool IsNotInCutsceneOrGettingCalled()
		{
			return !IsBusyWithSequence() && (phone == null || !phone.IsBeingCalled);
		}

		public bool IsGrinding()
		{
			return ability == grindAbility;
		}

		public bool IsDead()
		{
			return HP <= 0;
		}

		public bool IsInHitpause()
		{
			return hitpauseTimer > 0f;
		}

		public void StartHitpause(float duration)
		{
			hitpauseTimer = Mathf.Max(hitpauseTimer, duration);
			if (cam != null)
			{
				cam.StartHitpause(duration);
			}
		}

		public void PauseForSequence(bool set)
		{
			pausedForSequence = set;
			if (anim != null)
			{
				anim.speed = set ? 0f : 1f;
			}
		}

		public void HideForSequence(bool set)
		{
			if (characterVisual != null)
			{
				characterVisual.SetVisible(!set);
			}
		}

		public void DisablePlayer()
		{
			CompletelyStop();
			enabled = false;
		}

		public void EnablePlayer(bool resetVelocity)
		{
			enabled = true;
			if (resetVelocity)
			{
				SetVelocity(Vector3.zero);
			}
		}

		/// <summary>The locks the story puts on the (human) player are kept in the save slot; Init reads them back.</summary>
		private SaveSlotData LockSaveSlot
		{
			get { return Core.Instance.SaveManager.CurrentSaveSlot; }
		}

		public void LockPhone(bool set)
		{
			phoneLocked = LockSaveSlot.phoneLocked = set;
		}

		public void LockSpraycan(bool set)
		{
			pseudoGraffitiAbility.locked = LockSaveSlot.spraycanLocked = set;
		}

		public void LockBoostAbility(bool set)
		{
			boostAbility.locked = LockSaveSlot.boostAbilityLocked = set;
		}

		/// <summary>Without the boost pack there is no boost and no boost pack effect.</summary>
		public void LockBoostpack(bool set)
		{
			LockBoostAbility(set);
			LockSaveSlot.boostpackLocked = set;
			if (characterVisual != null)
			{
				characterVisual.hasBoostPack = !set;
			}
		}

		public void LockCharacterSelect(bool set)
		{
			characterSelectAbility.locked = LockSaveSlot.characterSelectLocked = set;
		}

		public void LockCameraApp(bool set)
		{
			cameraAppLocked = LockSaveSlot.cameraAppLocked = set;
		}

		public bool cameraAppLocked;

		public void LockSwitchToEquippedMoveStyle(bool set)
		{
			switchToEquippedMovestyleLocked = LockSaveSlot.switchToEquippedMovestyleLocked = set;
		}

		/// <summary>The story's prelude: on foot, no boost, no phone, no spray can, no switching.</summary>
		public void PreludeAbilitySetup()
		{
			LockBoostAbility(true);
			LockPhone(true);
			LockSpraycan(true);
			LockSwitchToEquippedMoveStyle(true);
			SwitchToEquippedMovestyle(false, false, true, true);
		}

		/// <summary>The demo: everything but switching style is open.</summary>
		public void DemoAbilitySetup()
		{
			LockBoostAbility(false);
			LockPhone(false);
			LockSpraycan(false);
			LockSwitchToEquippedMoveStyle(false);
		}

		public void ShowInformation(string text, float duration)
		{
			if (ui != null && ui.informationLabel != null)
			{
				ui.informationLabel.text = text;
				ui.informationLabel.gameObject.SetActive(true);
			}
			informationTimer = duration;
		}

		private float informationTimer;

		#endregion

		#region Setup

		public Transform tf;
		public Transform visualTf;
		public MovementMotor motor;
		public Animator anim;
		public CharacterVisual characterVisual;
		public CharacterConstructor CharacterConstructor;
		public GameplayCamera cam;
		public Phone.Phone phone;
		public GameplayUI ui;
		public MovementStats stats = new MovementStats
		{
			runSpeed = 11f,
			walkSpeed = 3f,
			groundAcc = 22f,
			airAcc = 12f,
			groundDecc = 20f,
			airDecc = 3f,
			rotSpeedAtStill = 20f,
			rotSpeedAtMaxSpeed = 8f,
			rotSpeedInAir = 4f,
			grindSpeed = 13f,
			slideDeccHighSpeed = 6f,
			slideDeccLowSpeed = 2f
		};

		public RuntimeAnimatorController animatorController;
		public RuntimeAnimatorController animatorControllerBMX;
		public RuntimeAnimatorController animatorControllerSkateboard;
		public RuntimeAnimatorController animatorControllerSkates;
		public PlayerVisualEffects visualEffectsPrefabs = new PlayerVisualEffects();
		public PlayerMoveStyleProps moveStylePropsPrefabs = new PlayerMoveStyleProps();
		public PlayableDirector CharacterSelectWanted;

		public GameObject hitbox;
		public GameObject hitboxLeftLeg;
		public GameObject hitboxRightLeg;
		public GameObject hitboxUpperBody;
		public GameObject airialHitbox;
		public GameObject radialHitbox;
		public GameObject sprayHitbox;
		public GameObject autoAimCheck;
		public GameObject obstacleDetection;
		public Collider interactionCollider;
		public ParticleSystem ringParticles;

		public AudioSource playerOneShotAudioSource;
		public AudioSource playerGameplayVoicesAudioSource;
		public AudioSource playerMovementLoopAudioSource;
		public AudioSource playerGrindLoopAudioSource;
		public AudioSource playerSlideAudioSource;
		public AudioSource playerUltraBoostLoopAudioSource;
		public VoicePriority currentVoicePriority;

		private UserInputHandler userInputHandler;

		public AudioManager AudioManager
		{
			get { return Core.Instance.AudioManager; }
		}

		/// <summary>
		/// Fills what the prefab leaves empty: the motor, hitboxes, audio sources and particles
		/// are made as plain children, and every ability is created (each adds itself to
		/// abilities).
		/// </summary>
		private void Awake()
		{
			tf = transform;
			if (motor == null)
			{
				motor = GetComponent<MovementMotor>() ?? gameObject.AddComponent<MovementMotor>();
			}
			motor.InitMotor();
			if (visualTf == null)
			{
				visualTf = new GameObject("Visual").transform;
				visualTf.SetParent(tf, false);
			}
			hitbox = hitbox ?? MakeHitbox("hitbox", 18, 2f);
			hitboxLeftLeg = hitboxLeftLeg ?? MakeHitbox("hitboxLeftLeg", 18, 2f);
			hitboxRightLeg = hitboxRightLeg ?? MakeHitbox("hitboxRightLeg", 18, 2f);
			hitboxUpperBody = hitboxUpperBody ?? MakeHitbox("hitboxUpperBody", 18, 2f);
			airialHitbox = airialHitbox ?? MakeHitbox("airialHitbox", 18, 2f);
			radialHitbox = radialHitbox ?? MakeHitbox("radialHitbox", 18, 2f);
			sprayHitbox = sprayHitbox ?? MakeHitbox("sprayHitbox", 30, 3f);
			autoAimCheck = autoAimCheck ?? MakeHitbox("autoAimCheck", 30, 4f);
			obstacleDetection = obstacleDetection ?? MakeChildObject("obstacleDetection");
			if (interactionCollider == null)
			{
				interactionCollider = MakeChildObject("interaction").AddComponent<SphereCollider>();
				interactionCollider.gameObject.SetActive(true);
				interactionCollider.isTrigger = true;
			}
			if (ringParticles == null)
			{
				ringParticles = MakeChildObject("ringParticles").AddComponent<ParticleSystem>();
				ringParticles.gameObject.SetActive(true);
			}
			playerOneShotAudioSource = playerOneShotAudioSource ?? MakeAudioSource("oneShot");
			playerGameplayVoicesAudioSource = playerGameplayVoicesAudioSource ?? MakeAudioSource("voices");
			playerMovementLoopAudioSource = playerMovementLoopAudioSource ?? MakeAudioSource("movementLoop");
			playerGrindLoopAudioSource = playerGrindLoopAudioSource ?? MakeAudioSource("grindLoop");
			playerSlideAudioSource = playerSlideAudioSource ?? MakeAudioSource("slideLoop");
			playerUltraBoostLoopAudioSource = playerUltraBoostLoopAudioSource ?? MakeAudioSource("ultraBoostLoop");
			if (phone == null)
			{
				phone = GetComponentInChildren<Phone.Phone>(true);
			}
			userInputHandler = GetComponent<UserInputHandler>();
			CreateAbilities();
			maxMoveSpeed = stats.runSpeed;
			minMoveSpeed = 0.5f;
		}

		private GameObject MakeChildObject(string childName)
		{
			GameObject child = new GameObject(childName);
			child.transform.SetParent(tf, false);
			child.SetActive(false);
			return child;
		}

		/// <summary>
		/// A hit area enemies read their contacts from: a trigger box on the given layer (18 the
		/// attacks, 30 the spray and the auto-aim check) from the ground to 2 m up, reaching ahead
		/// of the player and half as far to each side. Its own kinematic body keeps its contacts
		/// from the player's trigger handlers, which answer to what touches the player itself.
		/// </summary>
		private GameObject MakeHitbox(string childName, int layer, float reach)
		{
			GameObject child = MakeChildObject(childName);
			child.layer = layer;
			child.AddComponent<Rigidbody>().isKinematic = true;
			BoxCollider box = child.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.center = new Vector3(0f, 1f, reach / 2f);
			box.size = new Vector3(reach, 2f, reach);
			return child;
		}

		private AudioSource MakeAudioSource(string childName)
		{
			GameObject child = new GameObject(childName);
			child.transform.SetParent(tf, false);
			return child.AddComponent<AudioSource>();
		}

		private void CreateAbilities()
		{
			if (abilities.Count > 0)
			{
				return;
			}
			airTrickAbility = new AirTrickAbility(this);
			airDashAbility = new AirDashAbility(this);
			boostAbility = new BoostAbility(this);
			groundTrickAbility = new GroundTrickAbility(this);
			slideAbility = new SlideAbility(this);
			grindAbility = new GrindAbility(this);
			wallrunAbility = new WallrunLineAbility(this);
			vertAbility = new VertAbility(this);
			handplantAbility = new HandplantAbility(this);
			ledgeClimbAbility = new LedgeClimbAbility(this);
			specialAirAbility = new SpecialAirAbility(this);
			flipOutJumpAbility = new FlipOutJumpAbility(this);
			hitBounceAbility = new HitBounceAbility(this);
			headspinAbility = new HeadspinAbility(this);
			quickTurnAbility = new QuickTurnAbility(this);
			switchMoveStyleAbility = new SwitchMoveStyleAbility(this);
			knockbackAbility = new KnockbackAbility(this);
			caughtAbility = new CaughtAbility(this);
			dieAbility = new DieAbility(this);
			recoverAbility = new RecoverAbility(this);
			danceAbility = new DanceAbility(this);
			sitAbility = new SitAbility(this);
			talkAbility = new TalkAbility(this);
			standbyAbility = new StandbyAbility(this);
			characterSelectAbility = new CharacterSelectAbility(this);
			pseudoGraffitiAbility = new PseudoGraffitiAbility(this);
		}

		/// <summary>
		/// Sets who the player is and builds the character visual. The human gets the gameplay UI,
		/// the phone and the camera; the others get their PlayerAI.
		/// </summary>
		public void Init(CharacterConstructor characterConstructor, Characters setCharacter, int setOutfit, PlayerType setPlayerType, MoveStyle setMoveStyleEquipped, Crew setCrew)
		{
			CharacterConstructor = characterConstructor;
			playerType = setPlayerType;
			isAI = setPlayerType != PlayerType.HUMAN;
			crew = setCrew;
			moveStyleEquipped = setMoveStyleEquipped == MoveStyle.NONE ? MoveStyle.SKATEBOARD : setMoveStyleEquipped;
			moveStyle = MoveStyle.ON_FOOT;
			HP = maxHP;
			boostCharge = isAI ? 0f : maxBoostCharge;
			if (isAI)
			{
				AI = GetComponent<PlayerAI>() ?? gameObject.AddComponent<PlayerAI>();
				AI.Init();
			}
			else
			{
				if (userInputHandler == null)
				{
					userInputHandler = gameObject.AddComponent<UserInputHandler>();
				}
				if (GetComponent<PlayerAchievements>() == null)
				{
					gameObject.AddComponent<PlayerAchievements>();
				}
				ui = Core.Instance.UIManager.gameplay;
				if (ui != null)
				{
					ui.assignedPlayer = this;
				}
				if (phone != null)
				{
					phone.PhoneInit(this);
				}
				if (cam != null)
				{
					cam.SetPlayerToFollow(this);
				}
			}
			SetCharacter(setCharacter, setOutfit);
			if (!isAI)
			{
				SaveSlotData slot = Core.Instance.SaveManager.CurrentSaveSlot;
				// The boost pack's lock also sets the boost's, so the boost's saved lock is read first.
				bool boostLocked = slot.boostAbilityLocked;
				LockBoostpack(slot.boostpackLocked);
				LockBoostAbility(boostLocked);
				LockPhone(slot.phoneLocked);
				LockSpraycan(slot.spraycanLocked);
				LockCharacterSelect(slot.characterSelectLocked);
				LockCameraApp(slot.cameraAppLocked);
				LockSwitchToEquippedMoveStyle(slot.switchToEquippedMovestyleLocked);
			}
			initialized = true;
		}

		public void SetCharacter(Characters setCharacter, int setOutfit = 0)
		{
			Characters oldCharacter = character;
			character = setCharacter;
			outfit = setOutfit;
			InitVisual();
			if (initialized && !isAI)
			{
				// A change of the human player's character is the save's; its NPC leaves the stage and the old one's comes back.
				Core.Instance.SaveManager.CurrentSaveSlot.currentCharacter = character;
				WorldHandler.instance.SetNPCAvailabilityBasedOnCharacter(oldCharacter, character);
			}
		}

		/// <summary>
		/// Replaces the character visual (visualTf) with a fresh one for the current character
		/// and outfit, with its effects and move style props.
		/// </summary>
		public void InitVisual()
		{
			if (CharacterConstructor == null || character == Characters.NONE)
			{
				return;
			}
			// The visual's own object is visualTf (a copy of visualTf is a character visual), in the pose of the one it replaces.
			Transform previous = visualTf;
			characterVisual = CharacterConstructor.CreateNewCharacterVisual(character, animatorController, !isAI, motor.groundDetection.groundLimit);
			visualTf = characterVisual.transform;
			visualTf.SetParent(tf, false);
			visualTf.localPosition = previous.localPosition;
			visualTf.localRotation = previous.localRotation;
			Destroy(previous.gameObject);
			characterVisual.InitVFX(visualEffectsPrefabs);
			characterVisual.InitMoveStyleProps(moveStylePropsPrefabs);
			anim = characterVisual.anim;
			characterVisual.mainRenderer.sharedMaterial = CharacterConstructor.CreateCharacterMaterial(character, outfit);
			CharacterConstructor.SetMoveStyleSkinsForCharacter(this, character);
			characterVisual.SetMoveStyleVisualAnim(this, moveStyle);
			characterVisual.SetMoveStyleVisualProps(this, moveStyle);
			curAnim = 0;
		}

		public void SetOutfit(int setOutfit)
		{
			outfit = setOutfit;
			if (characterVisual != null && characterVisual.mainRenderer != null && CharacterConstructor != null)
			{
				characterVisual.mainRenderer.sharedMaterial = CharacterConstructor.CreateCharacterMaterial(character, outfit);
			}
			if (initialized && !isAI)
			{
				// The outfit the human player changes into is the save's for the character.
				Core.Instance.SaveManager.CurrentSaveSlot.GetCharacterProgress(character).outfit = outfit;
			}
		}

		public void SwitchCharacterForTests(int step)
		{
			int count = (int)Characters.Size;
			SetCharacter((Characters)((((int)character + step) % count + count) % count), 0);
		}

		public void ChangeMoveStyleForTests(int step)
		{
			int next = ((int)moveStyleEquipped + step - 1 + 4) % 4 + 1;
			moveStyleEquipped = (MoveStyle)next;
			SwitchToEquippedMovestyle(true, false, true, true);
		}

		#endregion

		#region Input

		public Vector3 moveInput;
		public Vector2 moveInputPlain;
		public Vector2 preMoveInputPlain;
		public Vector3 moveTap;
		public float forwardInput;
		public bool jumpButtonNew;
		public bool jumpButtonHeld;
		public bool slideButtonNew;
		public bool slideButtonHeld;
		public bool boostButtonNew;
		public bool boostButtonHeld;
		public bool danceButtonNew;
		public bool switchStyleButtonNew;
		public bool walkButtonHeld;
		public bool trick1ButtonNew;
		public bool trick2ButtonNew;
		public bool trick3ButtonNew;
		public bool sprayButtonNew;
		public Vector2 PhoneHand;

		private UserInputHandler.InputBuffer inputBuffer;

		/// <summary>
		/// Reads this step's input. Stick input is turned into a world direction relative to the
		/// camera (or the world axes without one).
		/// </summary>
		private void ReadInput()
		{
			preMoveInputPlain = moveInputPlain;
			Vector3 preMoveInput = moveInput;
			if (isAI && AI != null)
			{
				inputBuffer = AI.UpdatePlayerAI();
			}
			else if (!userInputEnabled || userInputHandler == null || IsBusyWithSequence())
			{
				inputBuffer = default(UserInputHandler.InputBuffer);
			}
			UserInputHandler.InputBuffer b = inputBuffer;
			// The presses polled since the last step are spent by this one.
			inputBuffer.jumpButtonNew = inputBuffer.slideButtonNew = inputBuffer.boostButtonNew = inputBuffer.danceButtonNew = false;
			inputBuffer.switchStyleButtonNew = inputBuffer.trick1ButtonNew = inputBuffer.trick2ButtonNew = inputBuffer.trick3ButtonNew = false;
			inputBuffer.sprayButtonNew = false;
			jumpButtonNew = b.jumpButtonNew;
			jumpButtonHeld = b.jumpButtonHeld;
			slideButtonNew = b.slideButtonNew;
			slideButtonHeld = b.slideButtonHeld;
			boostButtonNew = b.boostButtonNew;
			boostButtonHeld = b.boostButtonHeld;
			danceButtonNew = b.danceButtonNew;
			switchStyleButtonNew = b.switchStyleButtonNew;
			walkButtonHeld = b.walkButtonHeld;
			trick1ButtonNew = b.trick1ButtonNew;
			trick2ButtonNew = b.trick2ButtonNew;
			trick3ButtonNew = b.trick3ButtonNew;
			sprayButtonNew = b.sprayButtonNew;
			moveInputPlain = new Vector2(b.moveAxisX, b.moveAxisY);
			if (moveInputPlain.sqrMagnitude > 1f)
			{
				moveInputPlain = moveInputPlain.normalized;
			}
			Vector3 forwardAxis = Vector3.forward;
			Vector3 rightAxis = Vector3.right;
			if (!isAI && cam != null && cam.realTf != null)
			{
				forwardAxis = Vector3.ProjectOnPlane(cam.realTf.forward, Vector3.up).normalized;
				if (forwardAxis == Vector3.zero)
				{
					forwardAxis = Vector3.ProjectOnPlane(cam.realTf.up, Vector3.up).normalized;
				}
				rightAxis = Vector3.Cross(Vector3.up, forwardAxis);
			}
			moveInput = forwardAxis * moveInputPlain.y + rightAxis * moveInputPlain.x;
			moveTap = (preMoveInput == Vector3.zero && moveInput != Vector3.zero) ? moveInput : Vector3.zero;
			forwardInput = Vector3.Dot(moveInput, motor.dir);
			// A press that no normal jump can take (in the air past the grace time) is the air dash's.
			if (jumpButtonNew && CanJump())
			{
				jumpRequested = true;
				jumpRequestTimer = 0.15f;
			}
		}

		/// <summary>
		/// The human's input is polled once a frame (the input updates per frame, fixed steps do
		/// not come every frame): a press polled in a frame without a fixed step is kept until the
		/// next step reads it.
		/// </summary>
		private void PollUserInput()
		{
			if (isAI || userInputHandler == null || !userInputEnabled || IsBusyWithSequence())
			{
				return;
			}
			UserInputHandler.InputBuffer pending = inputBuffer;
			userInputHandler.PollInputs(ref inputBuffer);
			inputBuffer.frame = Time.frameCount;
			inputBuffer.jumpButtonNew |= pending.jumpButtonNew;
			inputBuffer.slideButtonNew |= pending.slideButtonNew;
			inputBuffer.boostButtonNew |= pending.boostButtonNew;
			inputBuffer.danceButtonNew |= pending.danceButtonNew;
			inputBuffer.switchStyleButtonNew |= pending.switchStyleButtonNew;
			inputBuffer.trick1ButtonNew |= pending.trick1ButtonNew;
			inputBuffer.trick2ButtonNew |= pending.trick2ButtonNew;
			inputBuffer.trick3ButtonNew |= pending.trick3ButtonNew;
			inputBuffer.sprayButtonNew |= pending.sprayButtonNew;
		}

		public void FlushInput()
		{
			inputBuffer = default(UserInputHandler.InputBuffer);
			moveInput = Vector3.zero;
			moveInputPlain = Vector2.zero;
			moveTap = Vector3.zero;
			jumpButtonNew = jumpButtonHeld = slideButtonNew = slideButtonHeld = false;
			boostButtonNew = boostButtonHeld = danceButtonNew = switchStyleButtonNew = false;
			walkButtonHeld = false;
			trick1ButtonNew = trick2ButtonNew = trick3ButtonNew = sprayButtonNew = false;
			jumpRequested = false;
		}

		public bool AnyTrickInput()
		{
			return trick1ButtonNew || trick2ButtonNew || trick3ButtonNew;
		}

		/// <summary>Trick button pressed this step: 0, 1 or 2 (the first one found).</summary>
		public int InputToTrickNumber()
		{
			if (trick1ButtonNew)
			{
				return 0;
			}
			if (trick2ButtonNew)
			{
				return 1;
			}
			if (trick3ButtonNew)
			{
				return 2;
			}
			return 0;
		}

		#endregion

		#region Motion

		public Vector3 dir
		{
			get { return motor.dir; }
			set { motor.dir = value; }
		}

		public Vector3 forward
		{
			get { return tf.forward; }
		}

		public float maxMoveSpeed;
		public float minMoveSpeed;
		public float runSpeedModifier;
		public float boostSpeed = 20f;
		public float jumpSpeed = 8.5f;
		public float gravity = 22f;
		public float bonusJumpSpeedGrind = 1.5f;
		public float bonusJumpSpeedWallrun = 1.5f;
		public float bonusJumpSpeedHandplantJump = 3f;
		public float abilityShorthopFactor = 0.6f;
		public float vertJumpAway = 0.25f;
		public float vertMaxSideJumpAngle = 35f;
		public float vertTopJumpSpeed = 14f;
		public float rotLean;
		public float rotLeanFactor = 0.04f;
		public bool smoothRotation = true;
		public MovementType targetMovement;

		public bool isJumping;
		public bool jumpRequested;
		public bool jumpConsumed;
		public bool jumpedThisFrame;
		public bool maintainSpeedJump;
		public float timeSinceLastJump = 10f;
		public float timeSinceLastAbleToJump;
		public float timeSinceGrinding = 10f;
		public float timeSinceWallrunning = 10f;
		public float lastElevationForSlideBoost = float.PositiveInfinity;

		public Vector3 preVelocity;
		public Vector3 reallyMovedVelocity;
		private Vector3 prePosition;
		private float jumpRequestTimer;
		private bool haveAirMobility = true;

		public Vector3 capsuleCenter
		{
			get { return tf.position + tf.rotation * motor.GetCapsule().center; }
		}

		public bool IsGrounded()
		{
			return motor.isGrounded;
		}

		/// <summary>On ground of any layer: the vert ability reads the ground collider's layer then.</summary>
		public bool OnAnyGround()
		{
			return IsGrounded();
		}

		/// <summary>On the ground, or in an ability that counts as ground (grind, wallrun, ...).</summary>
		public bool TreatPlayerAsSortaGrounded()
		{
			return IsGrounded() || (ability != null && ability.treatPlayerAsSortaGrounded);
		}

		public Vector3 GetVelocity()
		{
			return motor.velocity;
		}

		public void SetVelocity(Vector3 velocity)
		{
			motor.velocity = velocity;
		}

		public Vector3 GetFlatVelocity()
		{
			return Vector3.ProjectOnPlane(motor.velocity, Vector3.up);
		}

		/// <summary>Velocity along the ground (or the flat velocity in the air).</summary>
		public Vector3 GetPracticalVelocity()
		{
			if (ability == wallrunAbility)
			{
				return wallrunAbility.GetVelocity();
			}
			return IsGrounded() ? Vector3.ProjectOnPlane(motor.velocity, motor.groundNormal) : motor.velocity;
		}

		/// <summary>Practical velocity plus the platform's.</summary>
		public Vector3 GetPracticalWorldVelocity()
		{
			return GetPracticalVelocity() + motor.platformVelocity;
		}

		public float GetForwardSpeed()
		{
			return GetFlatVelocity().magnitude;
		}

		/// <summary>Sets the speed along the facing direction, keeping the vertical speed.</summary>
		public void SetForwardSpeed(float speed)
		{
			motor.velocity = dir * speed + Vector3.up * motor.velocity.y;
		}

		/// <summary>Sets the flat speed along the facing direction, dropping the vertical speed.</summary>
		public void SetSpeedFlat(float speed)
		{
			motor.velocity = dir * speed;
		}

		public void SetRotHard(Vector3 newDir)
		{
			newDir = Vector3.ProjectOnPlane(newDir, Vector3.up).normalized;
			if (newDir == Vector3.zero)
			{
				return;
			}
			dir = newDir;
			tf.rotation = Quaternion.LookRotation(newDir, Vector3.up);
		}

		/// <summary>Sets the whole rotation at once (tilt included); the heading follows its flat forward.</summary>
		public void SetRotHard(Quaternion rotation)
		{
			tf.rotation = rotation;
			Vector3 flat = Vector3.ProjectOnPlane(rotation * Vector3.forward, Vector3.up).normalized;
			if (flat != Vector3.zero)
			{
				dir = flat;
			}
		}

		/// <summary>Turns the player to face forwardDir; with an up vector the body is tilted to it.</summary>
		public void SetRotation(Vector3 forwardDir, Vector3 up)
		{
			if (forwardDir == Vector3.zero)
			{
				return;
			}
			tf.rotation = Quaternion.LookRotation(forwardDir, up);
			Vector3 flat = Vector3.ProjectOnPlane(forwardDir, Vector3.up).normalized;
			if (flat != Vector3.zero)
			{
				dir = flat;
			}
		}

		public void SetRotation(Vector3 forwardDir)
		{
			SetRotation(forwardDir, Vector3.up);
		}

		public void SetRotation(Quaternion rotation)
		{
			SetRotation(rotation * Vector3.forward, rotation * Vector3.up);
		}

		/// <summary>Stands the player upright along its flat facing and returns that facing.</summary>
		public Vector3 FlattenRotationHard()
		{
			Vector3 flat = Vector3.ProjectOnPlane(tf.forward, Vector3.up).normalized;
			if (flat == Vector3.zero)
			{
				flat = dir;
			}
			SetRotHard(flat);
			return flat;
		}

		public void SetPosAndRotHard(Vector3 position, Quaternion rotation)
		{
			motor.SetPositionTeleport(position);
			SetRotHard(rotation * Vector3.forward);
			prePosition = position;
		}

		/// <summary>Leaves the ground at once (knockbacks, special jumps).</summary>
		public void ForceUnground(bool moveToGround = true)
		{
			motor.Unground();
			if (moveToGround)
			{
				skipLanding = false;
			}
		}

		public void RegainAirMobility()
		{
			haveAirMobility = true;
			airDashAbility.haveAirDash = true;
		}

		public bool CanJump()
		{
			// A short grace time after leaving the ground still allows the jump.
			return (IsGrounded() || timeSinceLastAbleToJump < 0.15f) && !jumpConsumed;
		}

		public bool JumpIsAllowed()
		{
			return userInputEnabled && !IsBusyWithSequence() && (ability == null || ability.allowNormalJump || ability.normalMovement);
		}

		/// <summary>A plain jump: up by jumpSpeed, keeping the flat velocity.</summary>
		public void Jump(bool withEffects = true)
		{
			Vector3 velocity = GetFlatVelocity();
			velocity.y = jumpSpeed;
			ForceUnground(false);
			SetVelocity(velocity);
			isJumping = true;
			jumpConsumed = true;
			jumpRequested = false;
			jumpedThisFrame = true;
			timeSinceLastJump = 0f;
			lastElevationForSlideBoost = tf.position.y;
			PlayAnim(jumpHash, true);
			if (withEffects)
			{
				DoJumpEffects(Vector3.up);
				AudioManager.PlaySfxGameplay(moveStyle, AudioClipID.jump, playerOneShotAudioSource);
				PlayVoice(AudioClipID.VoiceJump);
			}
			if (ability != null)
			{
				ability.OnJump();
			}
		}

		public bool AirBraking()
		{
			return slideButtonHeld && !IsGrounded();
		}

		public bool CanStartGrind()
		{
			return ability == null || ability.canStartGrind;
		}

		/// <summary>Grind corners that need a hard turn: a soft-corner trick, which counts the corner.</summary>
		public void HardCornerGrindLine(GrindNode node)
		{
			DoTrick(TrickType.SOFT_CORNER, "Corner");
		}

		/// <summary>
		/// Normal movement for one step: eases the flat speed toward the target speed, turns the
		/// facing toward the input and applies gravity in the air.
		/// </summary>
		private void UpdateNormalMovement(float dt)
		{
			bool grounded = IsGrounded();
			float inputMagnitude = Mathf.Clamp01(moveInput.magnitude);
			float runSpeed = Mathf.Max(0f, maxMoveSpeed + runSpeedModifier);
			float target = (walkButtonHeld || inWalkZone) ? stats.walkSpeed * inputMagnitude : runSpeed * inputMagnitude;
			float accel = grounded ? stats.groundAcc : stats.airAcc;
			float decel = grounded ? stats.groundDecc : stats.airDecc;
			float rotate = grounded ? Mathf.Lerp(stats.rotSpeedAtStill, stats.rotSpeedAtMaxSpeed, GetForwardSpeed() / Mathf.Max(1f, runSpeed)) : stats.rotSpeedInAir;
			if (inSpeedZone && grounded)
			{
				target = Mathf.Max(target, boostSpeed * inputMagnitude);
			}
			if (ability != null)
			{
				if (ability.targetSpeed >= 0f)
				{
					target = ability.targetSpeed;
				}
				if (ability.acc >= 0f)
				{
					accel = ability.acc;
				}
				if (ability.decc >= 0f)
				{
					decel = ability.decc;
				}
				if (ability.rotateSpeed >= 0f)
				{
					rotate = ability.rotateSpeed;
				}
			}
			if (!grounded && !haveAirMobility)
			{
				accel = 0f;
			}
			Vector3 wanted = (ability != null && ability.customTargetRot != Vector3.zero) ? ability.customTargetRot : moveInput;
			if ((ability == null || ability.normalRotation) && wanted.sqrMagnitude > 0.0001f)
			{
				Vector3 flatWanted = Vector3.ProjectOnPlane(wanted, Vector3.up).normalized;
				if (flatWanted != Vector3.zero)
				{
					Vector3 newDir = Vector3.RotateTowards(dir, flatWanted, rotate * dt, 0f);
					rotLean = Mathf.Lerp(rotLean, Vector3.SignedAngle(dir, newDir, Vector3.up) * rotLeanFactor / Mathf.Max(dt, 0.0001f), 0.2f);
					SetRotHard(newDir);
				}
			}
			float speed = GetForwardSpeed();
			speed = speed < target ? Mathf.MoveTowards(speed, target, accel * dt) : Mathf.MoveTowards(speed, target, decel * dt);
			Vector3 velocity = dir * speed;
			if (grounded)
			{
				// Along the ground: up or down a slope at the same flat speed.
				velocity.y = -Vector3.Dot(velocity, motor.groundNormal) / motor.groundNormal.y;
			}
			else
			{
				float g = (ability != null && ability.customGravity >= 0f) ? ability.customGravity : gravity;
				velocity.y = motor.velocity.y - g * dt;
			}
			motor.velocity = velocity;
		}

		#endregion

		#region Updates

		/// <summary>
		/// One fixed step: input, ability, movement, motor, landing and combo timing.
		/// </summary>
		public void FixedUpdatePlayer()
		{
			if (!initialized || pausedForSequence)
			{
				return;
			}
			float dt = Core.dt;
			if (hitpauseTimer > 0f)
			{
				hitpauseTimer -= dt;
				return;
			}
			timeSinceSpawn += dt;
			ReadInput();
			jumpedThisFrame = false;
			preVelocity = GetVelocity();
			prePosition = tf.position;

			grindAbility.PassiveUpdate();
			wallrunAbility.PassiveUpdate();
			handplantAbility.PassiveUpdate();
			pseudoGraffitiAbility.PassiveUpdate();

			if (ability == null)
			{
				CheckAbilities();
			}
			if (ability != null)
			{
				abilityTimer += dt;
				ability.FixedUpdateAbility();
			}
			if (ability == null || ability.allowNormalJump || ability.normalMovement)
			{
				TryNormalJump();
			}
			if (ability == null || ability.normalMovement)
			{
				UpdateNormalMovement(dt);
			}
			else
			{
				motor.velocity = ability.customVelocity;
			}
			if (ability != null)
			{
				ability.UpdateAbilityJumpStatus();
			}

			motor.MotorFixedUpdate(dt);
			reallyMovedVelocity = (tf.position - prePosition) / Mathf.Max(dt, 0.0001f);
			if (ability != null)
			{
				ability.AfterTransformUpdate();
			}
			UpdateVertLaunch();
			UpdateGroundState(dt);
			UpdateCombo(dt);
			lastNavMeshPosition = IsGrounded() ? tf.position : lastNavMeshPosition;
			if (!isAI)
			{
				UpdateInteraction();
			}
		}

		/// <summary>With no ability running, the first whose own checks pass takes over.</summary>
		private void CheckAbilities()
		{
			if (IsBusyWithSequence())
			{
				return;
			}
			if (switchMoveStyleAbility.CheckActivation()
				|| danceAbility.CheckActivation()
				|| slideAbility.CheckActivation()
				|| boostAbility.CheckActivation()
				|| groundTrickAbility.CheckActivation()
				|| airDashAbility.CheckActivation()
				|| airTrickAbility.CheckActivation()
				|| headspinAbility.CheckActivation()
				|| sitAbility.CheckActivation()
				|| ledgeClimbAbility.CheckActivation()
				|| CheckQuickTurn())
			{
				return;
			}
		}

		/// <summary>
		/// Running on the ground faster than walking and pulling back: the quick turn starts from the
		/// run's speed, and the player faces back the way it came.
		/// </summary>
		private bool CheckQuickTurn()
		{
			if (!IsGrounded() || GetForwardSpeed() <= stats.walkSpeed || forwardInput > -0.5f)
			{
				return false;
			}
			ActivateAbility(quickTurnAbility);
			SetRotHard(-dir);
			return true;
		}


		private void TryNormalJump()
		{
			if (jumpRequestTimer > 0f)
			{
				jumpRequestTimer -= Core.dt;
			}
			else
			{
				jumpRequested = false;
			}
			if (jumpRequested && CanJump() && JumpIsAllowed())
			{
				Jump();
			}
		}

		private void UpdateGroundState(float dt)
		{
			timeSinceLastJump += dt;
			timeSinceGrinding = ability == grindAbility ? 0f : timeSinceGrinding + dt;
			timeSinceWallrunning = ability == wallrunAbility ? 0f : timeSinceWallrunning + dt;
			if (IsGrounded())
			{
				timeSinceLastAbleToJump = 0f;
				if (!motor.wasGrounded || motor.justLanded)
				{
					Land();
				}
				if (GetVelocity().y <= 0f)
				{
					jumpConsumed = false;
					isJumping = false;
				}
			}
			else
			{
				timeSinceLastAbleToJump += dt;
				if (ability == null && curAnim != jumpHash && curAnim != fallHash && GetVelocity().y < 0f)
				{
					PlayAnim(fallHash);
				}
			}
		}

		/// <summary>
		/// Ground on layer 23 is a vert ramp: standing on it readies the launch along its normal.
		/// Leaving it upward (not by a jump) launches the vert ability from the last point on the
		/// ramp, unless the running ability may not take a rail either (knockback, dying...).
		/// </summary>
		private void UpdateVertLaunch()
		{
			if (IsGrounded())
			{
				vertAbility.readyToLaunch = motor.groundCollider != null && motor.groundCollider.gameObject.layer == 23;
				if (vertAbility.readyToLaunch)
				{
					vertAbility.readyToLaunchNormal = motor.groundNormal;
					vertJumpOffPoint = tf.position;
				}
			}
			else if (vertAbility.readyToLaunch && GetVelocity().y > 0f && !isJumping && CanStartGrind())
			{
				vertAbility.Trigger(vertJumpOffPoint);
			}
			else
			{
				vertAbility.readyToLaunch = false;
			}
		}

		private Vector3 vertJumpOffPoint;

		private void Land()
		{
			RegainAirMobility();
			// The wallrun line last left may be run again.
			wallrunAbility.wallrunLine = null;
			isJumping = false;
			lastElevationForSlideBoost = float.PositiveInfinity;
			if (skipLanding)
			{
				skipLanding = false;
				return;
			}
			AudioManager.PlaySfxGameplay(moveStyle, AudioClipID.land, playerOneShotAudioSource);
			if (ability == null)
			{
				PlayAnim(landHash);
			}
		}

		/// <summary>Once a frame: timers, the camera (human), the visual and the information label.</summary>
		public void UpdatePlayer()
		{
			if (!initialized)
			{
				return;
			}
			float dt = Core.dt;
			PollUserInput();
			if (ability != null && !pausedForSequence)
			{
				ability.UpdateAbility();
			}
			if (showRepLingerTimer > 0f)
			{
				showRepLingerTimer -= dt;
				if (showRepLingerTimer <= 0f && ui != null && ui.addRepLabel != null)
				{
					ui.addRepLabel.text = "";
				}
			}
			if (informationTimer > 0f)
			{
				informationTimer -= dt;
				if (informationTimer <= 0f && ui != null && ui.informationLabel != null)
				{
					ui.informationLabel.gameObject.SetActive(false);
				}
			}
			if ((ability == null || ability == sitAbility) && IsGrounded() && !pausedForSequence)
			{
				UpdateGroundAnim();
			}
			if (characterVisual != null && characterVisual.canBlink)
			{
				UpdateBlinkAnimation(characterVisual.mainRenderer, characterVisual.mainRenderer.sharedMesh, ref blinkTimer, ref blink, ref blinkDuration, dt);
			}
			if (!isAI && cam != null)
			{
				cam.UpdateCamera();
			}
			if (!isAI && phone != null)
			{
				phone.PhoneUpdate();
			}
		}

		private float blinkTimer = 4f;
		private bool blink;
		private float blinkDuration = 0.2f;

		private static readonly int blinkProperty = Shader.PropertyToID("_Blink");

		/// <summary>
		/// Blinks through the renderer's material (its _Blink value): shut for blinkDuration once
		/// blinkTimer has run out, then open again with the next blink 2 to 6 seconds away. Only
		/// while the renderer still shows the given mesh.
		/// </summary>
		public static void UpdateBlinkAnimation(SkinnedMeshRenderer renderer, Mesh mesh, ref float blinkTimer, ref bool blink, ref float blinkDuration, float dt)
		{
			if (renderer == null || mesh == null || renderer.sharedMesh != mesh)
			{
				return;
			}
			blinkTimer -= dt;
			if (blinkTimer > 0f)
			{
				return;
			}
			blink = !blink;
			renderer.material.SetFloat(blinkProperty, blink ? 1f : 0f);
			blinkTimer = blink ? blinkDuration : UnityEngine.Random.Range(2f, 6f);
		}

		private void UpdateGroundAnim()
		{
			float speed = GetForwardSpeed();
			int wanted = speed < minMoveSpeed ? idleHash : (speed < stats.walkSpeed + 0.5f ? walkHash : runHash);
			if (curAnim != wanted && (curAnim == idleHash || curAnim == walkHash || curAnim == runHash || curAnim == landHash || curAnim == fallHash || curAnim == jumpHash || curAnim == 0
				|| (curAnim == stopSitHash && (GetAnimTime() >= 1f || anim.GetCurrentAnimatorStateInfo(0).length <= 0f))))
			{
				PlayAnim(wanted);
			}
		}

		#endregion

		#region Tricks, combo and score

		public float score;
		public float baseScore;
		public float scoreMultiplier = 1f;
		public float lastScore;
		public int lastCornered;
		public int tricksInLastCombo;
		public int tricksInCombo;
		public float comboTimeOutTimer;
		public bool didAbilityTrick;
		public int newGraffitiBonusMulti = 1;
		public float showRepLingerTimer;
		public string lastTrickName = "";
		public float lastTrickScore;

		private readonly List<Collider> collidersUsedInCombo = new List<Collider>();
		private readonly Dictionary<string, int> trickRepeats = new Dictionary<string, int>();

		public bool IsPerformingManualTrick
		{
			get { return IsComboing() && IsGrounded() && (ability == groundTrickAbility || ability == slideAbility); }
		}

		public bool IsComboing()
		{
			return baseScore > 0f;
		}

		/// <summary>
		/// Scores a trick: its points (less each time the same trick repeats in the combo) go to
		/// the combo's base score, the first time in the combo the multiplier rises, the combo timer
		/// refills and a little boost charge is earned.
		/// </summary>
		public void DoTrick(TrickType type, string trickName = "", int trickNum = 0)
		{
			int points = TrickPoints(type);
			string key = type.ToString() + trickName + trickNum;
			trickRepeats.TryGetValue(key, out int repeats);
			trickRepeats[key] = repeats + 1;
			points = Mathf.Max(points / (1 + repeats), 1);
			// A trick counts (and raises the multiplier) once per combo; its repeats add only their points.
			if (!IsComboing())
			{
				scoreMultiplier = 1f;
				tricksInCombo = 1;
			}
			else if (repeats == 0)
			{
				scoreMultiplier += 1f;
				tricksInCombo++;
			}
			baseScore += points;
			lastTrickName = trickName;
			lastTrickScore = points;
			if (type == TrickType.SOFT_CORNER)
			{
				lastCornered++;
			}
			didAbilityTrick = true;
			RefillComboTimeOut();
			if (type != TrickType.GROUND_BOOST && type != TrickType.AIR_BOOST && type != TrickType.GRIND_BOOST)
			{
				AddBoostCharge(trickBoostGain);
			}
		}

		private static int TrickPoints(TrickType type)
		{
			switch (type)
			{
				case TrickType.GROUND_BOOST:
				case TrickType.AIR_BOOST:
				case TrickType.GRIND_BOOST:
					return 500;
				case TrickType.SPECIAL_AIR:
				case TrickType.AIR_VERT:
				case TrickType.HANDPLANT:
				case TrickType.POLE_FLIP:
				case TrickType.HIT_BOUNCE:
					return 300;
				case TrickType.GRAFFITI_S:
					return 200;
				case TrickType.GRAFFITI_M:
					return 400;
				case TrickType.GRAFFITI_L:
					return 600;
				case TrickType.GRAFFITI_XL:
					return 800;
				case TrickType.GRIND_START:
				case TrickType.WALLRUN:
				case TrickType.SOFT_CORNER:
				case TrickType.GRIND_SWITCH_MOVESTYLE:
					return 100;
				default:
					return 200;
			}
		}

		public void RefillComboTimeOut()
		{
			comboTimeOutTimer = 1f;
		}

		/// <summary>Spends combo time; on the ground an empty timer lands the combo.</summary>
		public void DoComboTimeOut(float amount = -1f)
		{
			comboTimeOutTimer -= amount < 0f ? Core.dt : amount;
			if (comboTimeOutTimer <= 0f)
			{
				comboTimeOutTimer = 0f;
				if (IsGrounded())
				{
					LandCombo();
				}
			}
		}

		/// <summary>Banks the combo (base score times multiplier) into the score and ends it.</summary>
		public void LandCombo()
		{
			if (!IsComboing())
			{
				return;
			}
			lastScore = baseScore * scoreMultiplier;
			score += lastScore;
			if (!isAI)
			{
				Core.Instance.SaveManager.CurrentSaveSlot.GetCurrentStageProgress().SetHighestCombo(lastScore);
			}
			tricksInLastCombo = tricksInCombo;
			ClearCombo();
		}

		/// <summary>Loses the running combo without scoring it.</summary>
		private void DropCombo()
		{
			ClearCombo();
		}

		private void ClearCombo()
		{
			baseScore = 0f;
			scoreMultiplier = 1f;
			tricksInCombo = 0;
			comboTimeOutTimer = 0f;
			collidersUsedInCombo.Clear();
			trickRepeats.Clear();
		}

		public void ClearMultipliersDone()
		{
			ClearCombo();
		}

		/// <summary>True (and remembered) when the collider has not been used yet in this combo.</summary>
		public bool UseColliderInCombo(Collider collider)
		{
			if (collider == null || collidersUsedInCombo.Contains(collider))
			{
				return false;
			}
			collidersUsedInCombo.Add(collider);
			return true;
		}

		/// <summary>On the ground outside any manual (trick, slide, boost) the combo runs out in half a second.</summary>
		private void UpdateCombo(float dt)
		{
			if (!IsComboing() || !IsGrounded())
			{
				return;
			}
			if (ability == null || ability == switchMoveStyleAbility || ability == knockbackAbility)
			{
				DoComboTimeOut(dt * 2f);
			}
		}

		public bool CheckBoostTrick()
		{
			return boostButtonNew && HasBoostCharge(boostTrickCost) && !boostAbility.locked;
		}

		public void ShowAddRep(int rep)
		{
			showRepLingerTimer = 2f;
			if (ui != null && ui.addRepLabel != null)
			{
				ui.addRepLabel.text = "+" + rep;
			}
		}

		#endregion

		#region Boost

		public float boostCharge;
		public float maxBoostCharge = 100f;
		public float boostTrickCost = 10f;
		public float boostChargeUsePerSecond = 15f;
		public float trickBoostGain = 2f;
		public bool boosting;

		public bool HasBoostCharge(float amount = 0f)
		{
			return boostCharge > amount;
		}

		public void AddBoostCharge(float amount)
		{
			boostCharge = Mathf.Clamp(boostCharge + amount, 0f, maxBoostCharge);
		}

		public void UseBoostChargeForBoost()
		{
			AddBoostCharge(-boostChargeUsePerSecond * Core.dt);
		}

		public void SetBoostpackAndFrictionEffects(BoostpackEffectMode boostpack, FrictionEffectMode friction)
		{
			if (characterVisual == null)
			{
				return;
			}
			characterVisual.SetBoostpackEffect(boostpack);
			characterVisual.SetFrictionEffect(friction);
		}

		#endregion

		#region HP, hits and cuffs

		public int HP = 6;
		public int maxHP = 6;
		public int breakChainContextAvailable;
		public CuffMissileEnemy[] attachedCuffs = new CuffMissileEnemy[2];
		public Transform closestEnemy;

		/// <summary>Takes damage (negative heals). Out of HP the die ability starts.</summary>
		public void ChangeHP(int damage)
		{
			bool wasDead = IsDead();
			HP = Mathf.Clamp(HP - damage, 0, maxHP);
			if (IsDead() && !wasDead)
			{
				DropCombo();
				ActivateAbility(dieAbility);
			}
			else if (wasDead && !IsDead() && OnRevived != null)
			{
				OnRevived();
			}
		}

		public float GetNormalizedHP()
		{
			return (float)HP / maxHP;
		}

		/// <summary>
		/// A hit: costs HP and the running combo, then knocks the player back away from
		/// fromDirection (or kills at zero HP). Ignored while dying or in a sequence.
		/// </summary>
		public void GetHit(int damage, Vector3 fromDirection, KnockbackAbility.KnockbackType knockbackType)
		{
			if (IsDead() || IsBusyWithSequence() || ability == dieAbility)
			{
				return;
			}
			DropCombo();
			ChangeHP(damage);
			if (IsDead())
			{
				return;
			}
			if (knockbackType != KnockbackAbility.KnockbackType.NO_KNOCKBACK)
			{
				knockbackAbility.SetKnockback(fromDirection, knockbackType);
				ActivateAbility(knockbackAbility);
			}
		}

		/// <summary>
		/// An enemy's melee hitbox reaching the player lands its strike, once: one HP and a far
		/// knockback away from the enemy.
		/// </summary>
		private void TakeEnemyWeaponHit(Collider other)
		{
			EnemyMeleeWeapon weapon = other.GetComponentInParent<EnemyMeleeWeapon>();
			if (weapon == null || weapon.HitLanded || (weapon.hitbox != other.gameObject && System.Array.IndexOf(weapon.additionalHitBoxes, other.gameObject) < 0))
			{
				return;
			}
			weapon.SetHitLanded();
			GetHit(1, Vector3.ProjectOnPlane(weapon.transform.position - tf.position, Vector3.up).normalized, KnockbackAbility.KnockbackType.FAR);
		}

		/// <summary>Takes a cuff into the first free slot; null when both are taken.</summary>
		public Transform AttachCuff(CuffMissileEnemy cuff)
		{
			for (int i = 0; i < attachedCuffs.Length; i++)
			{
				if (attachedCuffs[i] == null)
				{
					attachedCuffs[i] = cuff;
					Transform hand = characterVisual != null ? (i == 0 ? characterVisual.handL : characterVisual.handR) : null;
					if (attachedCuffs[0] != null && attachedCuffs[1] != null && ability != caughtAbility)
					{
						ActivateAbility(caughtAbility);
					}
					return hand ?? tf;
				}
			}
			return null;
		}

		/// <summary>Frees one cuff with the given chance in 1 (1 = always, 2 = half the time...).</summary>
		public void TryToRemoveCuff(int chance = 1)
		{
			if (chance <= 1 || UnityEngine.Random.Range(0, chance) == 0)
			{
				RemoveCuff();
			}
		}

		public void RemoveCuff()
		{
			for (int i = attachedCuffs.Length - 1; i >= 0; i--)
			{
				if (attachedCuffs[i] != null)
				{
					CuffMissileEnemy cuff = attachedCuffs[i];
					attachedCuffs[i] = null;
					cuff.SetState(CuffMissileEnemy.CuffMissileState.UNGUIDED);
					return;
				}
			}
		}

		/// <summary>Frees every cuff, or only those from the given launcher.</summary>
		public void RemoveAllCuffs(CuffMissileLauncher launcher = null)
		{
			for (int i = 0; i < attachedCuffs.Length; i++)
			{
				if (attachedCuffs[i] != null && (launcher == null || attachedCuffs[i].owner == launcher))
				{
					CuffMissileEnemy cuff = attachedCuffs[i];
					attachedCuffs[i] = null;
					cuff.SetState(CuffMissileEnemy.CuffMissileState.UNGUIDED);
				}
			}
		}

		public void StartClosestCheckEnemyForAutoAim()
		{
			closestEnemy = null;
			closestEnemyDistance = float.MaxValue;
			autoAimCheck.SetActive(true);
		}

		private float closestEnemyDistance = float.MaxValue;

		/// <summary>Keeps the nearest enemy reported while the auto-aim check is on.</summary>
		public void DetectEnemyForAutoAim(Transform enemy)
		{
			float distance = (enemy.position - tf.position).sqrMagnitude;
			if (closestEnemy == null || distance < closestEnemyDistance)
			{
				closestEnemy = enemy;
				closestEnemyDistance = distance;
			}
		}

		public void ShowWantedUI(bool set)
		{
			if (ui != null && ui.apb != null)
			{
				ui.apb.gameObject.SetActive(set);
			}
		}

		public float wantedStars;

		public void ChangeWantedStars(float stars)
		{
			wantedStars = stars;
		}

		#endregion

		#region Move style

		public MoveStyle moveStyle = MoveStyle.ON_FOOT;
		public MoveStyle moveStyleEquipped = MoveStyle.SKATEBOARD;
		public bool usingEquippedMovestyle;

		/// <summary>
		/// Switches between on foot and the equipped style. The first argument is the state to go
		/// to (true: the equipped style). useSwitchFX shows the equip effect; with toggle false the
		/// props are left as they are; skipLandCheck switches even in the air.
		/// </summary>
		public void SwitchToEquippedMovestyle(bool onlyChangeInAir, bool useSwitchFX = true, bool toggle = true, bool skipLandCheck = false)
		{
			bool set = onlyChangeInAir;
			usingEquippedMovestyle = set;
			MoveStyle newMoveStyle = set ? moveStyleEquipped : MoveStyle.ON_FOOT;
			if (newMoveStyle == moveStyle)
			{
				return;
			}
			moveStyle = newMoveStyle;
			maxMoveSpeed = stats.runSpeed + (moveStyle == MoveStyle.ON_FOOT ? 0f : 2f);
			if (characterVisual != null)
			{
				characterVisual.SetMoveStyleVisualAnim(this, moveStyle);
				if (toggle)
				{
					characterVisual.SetMoveStyleVisualProps(this, moveStyle);
				}
				if (useSwitchFX)
				{
					characterVisual.DoMoveStyleEquipEffect(moveStyle);
				}
			}
			RecheckLoopingSounds();
		}

		/// <summary>Named the way the score encounters call it; the same switch.</summary>
		public void SwitchToEquippedMovestyle(bool instant, bool showVfx, bool spawnGhost, bool? overrideMp3Restart)
		{
			SwitchToEquippedMovestyle(instant, showVfx, spawnGhost, overrideMp3Restart ?? false);
		}

		/// <summary>Sets the equipped style (from the save) and optionally switches to it.</summary>
		public void SetCurrentMoveStyleEquipped(MoveStyle setMoveStyleEquipped, bool switchToIt = true, bool instant = true)
		{
			moveStyleEquipped = setMoveStyleEquipped;
			if (switchToIt && usingEquippedMovestyle)
			{
				usingEquippedMovestyle = false;
				SwitchToEquippedMovestyle(true, !instant, true, true);
			}
			else if (characterVisual != null)
			{
				characterVisual.SetMoveStyleVisualProps(this, moveStyle);
			}
		}

		#endregion

		#region Animation and visual

		public int curAnim;
		private readonly int idleHash = Animator.StringToHash("idle");
		private readonly int walkHash = Animator.StringToHash("walk");
		private readonly int runHash = Animator.StringToHash("run");
		private readonly int jumpHash = Animator.StringToHash("jump");
		private readonly int fallHash = Animator.StringToHash("fall");
		private readonly int landHash = Animator.StringToHash("land");
		/// <summary>The sit's stand-up: once played through (at once without a clip) the ground animation takes over.</summary>
		private readonly int stopSitHash = Animator.StringToHash("stopSit");
		private readonly int hitHighfiveHash = Animator.StringToHash("highfive");

		/// <summary>
		/// Plays an animation state. The same state is not restarted unless loop is set; full
		/// plays it at once instead of blending; atTime (0..1) starts it there.
		/// </summary>
		public void PlayAnim(int newAnim, bool loop = false, bool full = false, float atTime = -1f)
		{
			if (newAnim == curAnim && !loop)
			{
				return;
			}
			curAnim = newAnim;
			if (anim == null)
			{
				return;
			}
			if (full || atTime >= 0f)
			{
				anim.Play(newAnim, 0, atTime >= 0f ? atTime : 0f);
			}
			else
			{
				anim.CrossFade(newAnim, 0.1f, 0);
			}
		}

		public float GetAnimTime()
		{
			return anim != null ? anim.GetCurrentAnimatorStateInfo(0).normalizedTime : 1f;
		}

		public void TempSetSpeedAnim(float speed)
		{
			if (anim != null)
			{
				anim.speed = speed;
			}
		}

		public void HitHighfive()
		{
			PlayAnim(hitHighfiveHash, true);
		}

		public void SetVisualRot(Quaternion rotation, bool local = false)
		{
			if (local)
			{
				visualTf.localRotation = rotation;
			}
			else
			{
				visualTf.rotation = rotation;
			}
		}

		/// <summary>Tilts the visual to the given up-rotation, keeping the player's heading.</summary>
		public void SetVisualRotXZ(Quaternion tilt)
		{
			visualTf.rotation = tilt * Quaternion.LookRotation(dir, Vector3.up);
		}

		public void SetVisualRotLocal0()
		{
			visualTf.localRotation = Quaternion.identity;
		}

		public void SetVisualRotLocalZ(float angle)
		{
			visualTf.localRotation = Quaternion.Euler(0f, 0f, angle);
		}

		public void ResetVisualRot()
		{
			visualTf.localRotation = Quaternion.identity;
			visualTf.localPosition = Vector3.zero;
		}

		public void OrientVisualInstantReset()
		{
			ResetVisualRot();
			motor.groundNormalVisual = motor.groundNormal;
		}

		/// <summary>Eases the visual's up toward the ground normal (speed in turns per second).</summary>
		public void OrientVisualToSurfaceInAbility(float speed = 10f)
		{
			Vector3 targetUp = IsGrounded() ? motor.groundNormal : Vector3.up;
			motor.groundNormalVisual = Vector3.Slerp(motor.groundNormalVisual, targetUp, Mathf.Clamp01(speed * Core.dt));
			SetVisualRotXZ(Quaternion.FromToRotation(Vector3.up, motor.groundNormalVisual));
		}

		public void ResetLean()
		{
			rotLean = 0f;
		}

		public void SetDustEmission(int rate)
		{
			if (characterVisual != null && characterVisual.hasEffects)
			{
				characterVisual.SetDustEmission(rate);
			}
		}

		public void SetDustSize(float size)
		{
			if (characterVisual != null && characterVisual.hasEffects && characterVisual.dustParticles != null)
			{
				characterVisual.dustParticles.transform.localScale = Vector3.one * size;
			}
		}

		public void StopHoldProps()
		{
			if (characterVisual != null)
			{
				characterVisual.SetSpraycan(false);
				characterVisual.SetPhone(false);
			}
		}

		public void DestroyPickupVisuals()
		{
			foreach (GameObject pickupVisual in pickupVisuals)
			{
				if (pickupVisual != null)
				{
					Destroy(pickupVisual);
				}
			}
			pickupVisuals.Clear();
		}

		private readonly List<GameObject> pickupVisuals = new List<GameObject>();

		/// <summary>Shows a picked-up item at the position; boosts refill the charge as they land.</summary>
		public void PickupVisualization(Vector3 position, Pickup.PickUpType pickUpType)
		{
			GameObject visual = new GameObject("pickup_" + pickUpType);
			visual.transform.position = position;
			pickupVisuals.Add(visual);
		}

		private GameObject SpawnEffect(GameObject prefab, Vector3 position, Quaternion rotation)
		{
			if (prefab == null)
			{
				return new GameObject("effect");
			}
			GameObject effect = Instantiate(prefab, position, rotation);
			effect.SetActive(true);
			return effect;
		}

		public void DoJumpEffects(Vector3 direction)
		{
			SpawnEffect(visualEffectsPrefabs.jumpEffect, tf.position, Quaternion.FromToRotation(Vector3.up, direction));
		}

		public void DoHighJumpEffects(Vector3 direction)
		{
			CreateHighJumpDustEffect(direction);
			ringParticles.Emit(1);
		}

		public void CreateHighJumpDustEffect(Vector3 direction)
		{
			SpawnEffect(visualEffectsPrefabs.highJumpEffect, tf.position, Quaternion.FromToRotation(Vector3.up, direction));
		}

		public void DoHitEffect(Transform target)
		{
			DoHitEffectPosition(target.position);
		}

		public void DoHitEffectPosition(Vector3 position)
		{
			SpawnEffect(visualEffectsPrefabs.hitEffect, position, Quaternion.identity);
		}

		private GameObject graffitiSlash;

		public GameObject CreateGraffitiSlashEffect(Transform parent, Vector3 direction)
		{
			RemoveGraffitiSlash();
			graffitiSlash = SpawnEffect(visualEffectsPrefabs.graffitiSlash, parent.position, direction == Vector3.zero ? parent.rotation : Quaternion.LookRotation(direction));
			graffitiSlash.transform.SetParent(parent, true);
			return graffitiSlash;
		}

		public GameObject CreateGraffitiFinishEffect(Transform parent, GraffitiSize size)
		{
			GameObject prefab = (size == GraffitiSize.L || size == GraffitiSize.XL) ? visualEffectsPrefabs.graffitiFinishLargeEffect : visualEffectsPrefabs.graffitiFinishEffect;
			GameObject effect = SpawnEffect(prefab, parent.position, parent.rotation);
			effect.transform.SetParent(parent, true);
			return effect;
		}

		public void RemoveGraffitiSlash()
		{
			if (graffitiSlash != null)
			{
				Destroy(graffitiSlash);
				graffitiSlash = null;
			}
		}

		/// <summary>Leaves the graffiti game: input and the gameplay screen come back.</summary>
		public void EndGraffitiMode(GraffitiSpot spot)
		{
			inGraffitiGame = false;
			userInputEnabled = true;
			if (ui != null && !isAI)
			{
				ui.TurnOn(true);
			}
		}

		public void StartScreenShake(ScreenShakeType type, float duration, bool continuous = false)
		{
			if (!isAI)
			{
				GameplayCamera.StartScreenShake(type, duration, continuous);
			}
		}

		/// <summary>Writes HP, boost charge, REP and combo into the gameplay UI (a challenge writes its own total score).</summary>
		public void UpdateUIDisplay()
		{
			if (ui == null)
			{
				return;
			}
			if (ui.chargeBar != null)
			{
				ui.chargeBar.fillAmount = boostCharge / maxBoostCharge;
			}
			if (ui.healthBarFill != null)
			{
				ui.healthBarFill.fillAmount = GetNormalizedHP();
			}
			if (ui.comboTimeOutBar != null)
			{
				ui.comboTimeOutBar.fillAmount = comboTimeOutTimer;
			}
			if (ui.repLabel != null)
			{
				ui.repLabel.text = Core.Instance.SaveManager.CurrentSaveSlot.GetCurrentStageProgress().reputation.ToString();
			}
			if (ui.scoreCalcLabel != null)
			{
				ui.scoreCalcLabel.text = IsComboing() ? Mathf.FloorToInt(baseScore) + " x " + Mathf.FloorToInt(scoreMultiplier) : "";
			}
			if (ui.trickNameLabel != null)
			{
				ui.trickNameLabel.text = IsComboing() ? lastTrickName : "";
			}
			if (ui.tricksInComboLabel != null)
			{
				ui.tricksInComboLabel.text = IsComboing() ? tricksInCombo.ToString() : "";
			}
		}

		#endregion

		#region Audio

		/// <summary>
		/// Plays one of the character's voice lines on its voice source; a line only cuts off one
		/// of lower priority, unless interrupt forces it.
		/// </summary>
		public void PlayVoice(AudioClipID clip, VoicePriority priority = VoicePriority.MOVEMENT, bool interrupt = false)
		{
			if (interrupt)
			{
				currentVoicePriority = VoicePriority.MOVEMENT;
				if (priority == VoicePriority.MOVEMENT)
				{
					playerGameplayVoicesAudioSource.Stop();
				}
			}
			AudioManager.PlayVoice(ref currentVoicePriority, character, clip, playerGameplayVoicesAudioSource, priority);
		}

		/// <summary>Lets the running ability restart its looping sounds (after a pause).</summary>
		public void RecheckLoopingSounds()
		{
			if (ability != null)
			{
				ability.RecheckLoopingSoundInAbilityUse();
			}
		}

		#endregion

		#region Graffiti

		/// <summary>The graffiti game's object, made for each painting of a spot larger than S.</summary>
		public GameObject graffitiGamePrefab;

		/// <summary>
		/// Spray pressed in a spot's trigger (an AI racer only needs to be in it) paints it when the
		/// spray can is free and the spot lets this player paint: a small spot, or any an AI paints,
		/// with the graffiti ability's slashes, a larger one in the graffiti game, which takes the
		/// input until it ends (EndGraffitiMode).
		/// </summary>
		private void SprayAt(GraffitiSpot spot)
		{
			if (spot == null || !(sprayButtonNew || isAI) || inGraffitiGame || pseudoGraffitiAbility.locked || (ability != null && !ability.canUseSpraycan) || !spot.CanDoGraffiti(this))
			{
				return;
			}
			sprayButtonNew = false;
			if (spot.size == GraffitiSize.S || isAI)
			{
				pseudoGraffitiAbility.graffitiSpot = spot;
				ActivateAbility(pseudoGraffitiAbility);
				return;
			}
			CompletelyStop();
			inGraffitiGame = true;
			userInputEnabled = false;
			ui.TurnOn(false);
			Instantiate(graffitiGamePrefab).GetComponent<GraffitiGame>().Init(this, spot);
		}

		#endregion

		#region Triggers

		private void OnTriggerEnter(Collider other)
		{
			if (!isAI)
			{
				Touch(other);
			}
			StageTransition exit = other.GetComponent<StageTransition>();
			if (exit != null && !isAI && OnExitTriggerHit != null)
			{
				OnExitTriggerHit(this, exit);
			}
			CharacterSelectSpot spot = other.GetComponent<CharacterSelectSpot>();
			if (spot != null)
			{
				inCharacterSelectSpot = spot;
			}
			TakeEnemyWeaponHit(other);
		}

		/// <summary>
		/// Lines and poles hand the player to their abilities while it is inside their triggers: a
		/// grind line whenever the grind ability's own check lets it on; from the air, a wallrun
		/// line (its forward is the wall's face) once the wallrun cooldown is over and unless it is
		/// the line last left, and a screw pole (planted on at its point) once the handplant
		/// cooldown is over.
		/// </summary>
		private void OnTriggerStay(Collider other)
		{
			if (!isAI)
			{
				StayNear(other);
			}
			GrindLine grindLine = other.GetComponent<GrindLine>();
			if (grindLine != null && grindAbility.CanSetToLine(grindLine))
			{
				grindAbility.SetToLine(grindLine);
				return;
			}
			SprayAt(other.GetComponent<GraffitiSpot>());
			if (IsGrounded())
			{
				return;
			}
			WallrunLine wallrunLine = other.GetComponent<WallrunLine>();
			if (wallrunLine != null && ability != wallrunAbility && (ability == null || ability.canStartWallrun) && wallrunAbility.CanStart() && wallrunLine != wallrunAbility.wallrunLine)
			{
				wallrunAbility.wallrunLine = wallrunLine;
				wallrunAbility.wallrunFaceNormal = wallrunLine.transform.forward;
				ActivateAbility(wallrunAbility);
				return;
			}
			SkateboardScrewPole screwPole = other.GetComponentInParent<SkateboardScrewPole>();
			if (screwPole != null && CanStartGrind() && handplantAbility.cooldownTimer <= 0f)
			{
				handplantAbility.SetToPole(screwPole.point.position, screwPole);
			}
		}

		/// <summary>
		/// What the human player takes by touching it: a collectable, a pickup, a progress object's
		/// trigger, and a checkpoint of the running encounter. An encounter's trigger (its own, or
		/// one of the running encounter's track) signals the encounter.
		/// </summary>
		private void Touch(Collider other)
		{
			Collectable collectable = other.GetComponentInParent<Collectable>();
			if (collectable != null && collectable.CanBePickedUp())
			{
				collectable.PickupCollectable(this);
			}
			Pickup pickup = other.GetComponentInParent<Pickup>();
			if (pickup != null && pickup.CanBePickedUpBy(this))
			{
				pickup.PickupPickup(this);
			}
			PlayerSpawner spawner = other.GetComponentInParent<PlayerSpawner>();
			if (spawner != null && spawner.isRespawner && !spawner.isReached)
			{
				spawner.SetReached();
			}
			ProgressObject progressObject = other.GetComponent<ProgressObject>();
			if (progressObject != null)
			{
				progressObject.Trigger();
			}
			Encounter encounter = WorldHandler.instance.currentEncounter;
			if (encounter != null && encounter.checkpoints != null && Array.IndexOf(encounter.checkpoints, other) >= 0)
			{
				encounter.CheckpointReached(other);
			}
			encounter = other.GetComponentInParent<Encounter>() ?? (other.isTrigger ? encounter : null);
			if (encounter != null)
			{
				encounter.TriggerDetectPlayer(other, this);
			}
		}

		/// <summary>
		/// While the human player is inside it, an NPC with something to say or an open public
		/// toilet is what the spray button reaches; the running encounter keeps being told of the
		/// trigger (its start area holds while the player stays in it).
		/// </summary>
		private void StayNear(Collider other)
		{
			Encounter encounter = WorldHandler.instance.currentEncounter;
			if (encounter != null && encounter.IsWinnable() && other.isTrigger)
			{
				encounter.TriggerDetectPlayer(other, this);
			}
			NPC npc = other.GetComponentInParent<NPC>();
			if (npc != null && npc.isActive && npc.dialogueLevel <= npc.highestDialogLevel)
			{
				interaction = npc;
			}
			PublicToilet toilet = other.GetComponentInParent<PublicToilet>();
			if (toilet != null && toilet.CanSwap)
			{
				interaction = toilet;
			}
		}

		/// <summary>The NPC or public toilet whose trigger the player stood in at the last physics step.</summary>
		private MonoBehaviour interaction;

		/// <summary>
		/// Standing on the ground with nothing else going on by an NPC or an open toilet shows the
		/// context label (with the talk icon for an NPC); the spray button then talks to the NPC at
		/// its dialogue level or goes into the toilet.
		/// </summary>
		private void UpdateInteraction()
		{
			MonoBehaviour at = interaction;
			interaction = null;
			bool canInteract = at != null && ability == null && IsGrounded() && !IsBusyWithSequence();
			if (ui != null)
			{
				if (canInteract)
				{
					ui.contextTalkIcon.gameObject.SetActive(at is NPC);
					ui.ShowContextLabelUI();
				}
				else
				{
					ui.HideContextLabelUI();
				}
			}
			if (canInteract && sprayButtonNew)
			{
				if (at is NPC npc)
				{
					npc.StartDialogueByNumber(npc.dialogueLevel);
				}
				else
				{
					((PublicToilet)at).DoSequence();
				}
			}
		}

		private void OnTriggerExit(Collider other)
		{
			if (inCharacterSelectSpot != null && other.GetComponent<CharacterSelectSpot>() == inCharacterSelectSpot)
			{
				inCharacterSelectSpot = null;
			}
		}

		#endregion
	}
}
