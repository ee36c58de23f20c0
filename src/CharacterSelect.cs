using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
	public class CharacterSelect : MonoBehaviour
	{
		[SerializeField] private GameObject swapSequence;

		[SerializeField] private PlayableDirector selectSequence1;
        [SerializeField] private PlayableDirector selectSequence2;
        [SerializeField] private PlayableDirector selectSequence3;
        [SerializeField] private PlayableDirector selectSequence4;
        [SerializeField] private PlayableDirector selectSequence5;
        [SerializeField] private PlayableDirector selectSequence6;
        [SerializeField] private PlayableDirector selectSequence7;
        [SerializeField] private PlayableDirector selectSequence8;
        [SerializeField] private PlayableDirector selectSequence9;
        [SerializeField] private PlayableDirector selectSequence10;
        [SerializeField] private PlayableDirector selectSequence11;
        [SerializeField] private PlayableDirector selectSequence12;
        [SerializeField] private PlayableDirector selectSequence13;
        [SerializeField] private PlayableDirector selectSequence14;
        [SerializeField] private PlayableDirector selectSequence15;
        [SerializeField] private PlayableDirector selectSequence16;
        [SerializeField] private PlayableDirector selectSequence17;
        [SerializeField] private PlayableDirector selectSequence18;
        [SerializeField] private PlayableDirector selectSequence19;

		// annoying collision thing to make the start of the cypher a bit better... eh...
		[SerializeField] private GameObject charCollision;
		[SerializeField] private GameObject charTrigger;

		[SerializeField] private Camera characterSelectCamera;
		[SerializeField] private DownloadableContentItem charactersDownloadableContent;
		private float initialDistance;
		private float initialAngleDifference;

		public const int MAX_CHARACTERS_IN_CIRCLE = 5;
		private const int CHARACTERS_VISIBLE_TO_THE_LEFT = 1;
		private const float QUARTER_CIRCLE_ANGLE = 90f;
		[SerializeField] private UnityEngine.Vector3 localPosOnCharacter = new UnityEngine.Vector3(-1.65f, 1.2f, 0.75f);
		[SerializeField] private float cameraMovementSpeed = 10.67f;
		[SerializeField] private float minimalCameraMovementSpeed = 1f;
		[SerializeField] private float cameraRotationSpeed = 265f;
		[SerializeField] private float minimalRotationSpeed = 10f;
		private int charactersToPlaceInCircleCount;
		private List<UnityEngine.Vector3> characterPositions = new List<UnityEngine.Vector3>();
		private List<UnityEngine.Vector3> characterDirections = new List<UnityEngine.Vector3>();
		private List<Characters> selectableCharacters = new List<Characters>();
		private bool acceptMoveSelection = true;

		public CharacterSelectCharacter[] CharactersInCircle
		{
			get
			{
				return charactersInCircle;
			}
		}

		private static float AnglePerDude(int charactersInCircle)
		{
			// Integer division, capped at 120 degrees: 5 characters give 72, 4 give 90, 3 give
			// 120, and 2 or 1 are capped to 120. A count of zero throws DivideByZeroException.
			return Mathf.Min(360 / charactersInCircle, 120f);
		}

		public void Init(Player p, CharacterSelectSpot setSpot)
		{
			this.spot = setSpot;

			gameInput = Core.Instance.GameInput;
			characterSelectUI = Core.Instance.UIManager.characterSelectUI;
			effectsUI = Core.Instance.UIManager.effects;

			hasCharacterDownloadableContent = Core.Instance.Platform.DownloadableContent.IsDownloadableContentUnlocked(charactersDownloadableContent);

			tf = transform;
			tf.position = setSpot.transform.position;
			tf.rotation = setSpot.transform.rotation;

			player = p;
			p.SetPosAndRotHard(tf.position, tf.rotation);
			
			// The spot's own NPC is hidden while this runs; OnDestroy gives it back.
			setSpot.GetComponentInChildren<NPC>(true).SetAvailable(false);

			characterSelectCamera.cullingMask = WorldHandler.GetGameplayCameraCullingMask();
			characterSelectCameraTf = characterSelectCamera.transform;

			dance2Hash = Animator.StringToHash("dance2");

			// Must run before DefineLocations, which sizes the circle from this list. tf and
			// player must already be set, because the rays start at tf and use the player's
			// capsule.
			PopulateListOfSelectableCharacters(p);
			DefineLocations();

			// Slot i starts with selectableCharacters[i], so selection 0 matches slot 0.
			charactersInCircle = new CharacterSelectCharacter[charactersToPlaceInCircleCount];
			for (int i = 0; i < charactersToPlaceInCircleCount; i++)
			{
				CreateCharacterSelectCharacter(selectableCharacters[i], i, CharacterSelectCharacter.CharSelectCharState.BOUNCING);
			}

			// At most three characters do the intro, one per intro shot. (firstSequence + j) % 5 gives them
			// distinct start sequences from 0–4, beginning at a random one. For example, firstSequence 3
			// gives 3, 4, 0.
			charactersDoingIntroCount = Mathf.Min(charactersToPlaceInCircleCount, 3);
			int firstSequence = UnityEngine.Random.Range(0, 5);
			for (int j = 0; j < charactersDoingIntroCount; j++)
			{
				charactersInCircle[j].startOffset = 1.0f * (float)j;
				charactersInCircle[j].startSequence = (firstSequence + j) % 5;
				charactersInCircle[j].SetState(CharacterSelectCharacter.CharSelectCharState.JOINING);
			}

			characterSelectUI.SetAvailableCharacterCount(selectableCharacters.Count);
			characterSelectUI.SetSelectedCharacterIndexReversed(this.selection);
			// Indexing with selection needs at least one selectable character.
			characterSelectUI.SetCharacterInformation(selectableCharacters[selection]);

			EnableUIControllerMaps();
			Core.Instance.UIManager.gameplay.gameObject.SetActive(false);
			WantedManager.OnWanted += this.OnWanted;

			AudioSource voices = Core.Instance.AudioManager.GetAudioSource(AudioSourceID.Voices);
			SetupAudioSourceBindings(selectSequence1, voices);
			SetupAudioSourceBindings(selectSequence2, voices);
			SetupAudioSourceBindings(selectSequence3, voices);
			SetupAudioSourceBindings(selectSequence4, voices);
			SetupAudioSourceBindings(selectSequence5, voices);
			SetupAudioSourceBindings(selectSequence6, voices);
			SetupAudioSourceBindings(selectSequence7, voices);
			SetupAudioSourceBindings(selectSequence8, voices);
			SetupAudioSourceBindings(selectSequence9, voices);
			SetupAudioSourceBindings(selectSequence10, voices);
			SetupAudioSourceBindings(selectSequence11, voices);
			SetupAudioSourceBindings(selectSequence12, voices);
			SetupAudioSourceBindings(selectSequence13, voices);
			SetupAudioSourceBindings(selectSequence14, voices);
			SetupAudioSourceBindings(selectSequence15, voices);
			SetupAudioSourceBindings(selectSequence16, voices);
			SetupAudioSourceBindings(selectSequence17, voices);
			SetupAudioSourceBindings(selectSequence18, voices);
			SetupAudioSourceBindings(selectSequence19, voices);
			SetState(CharSelectState.CHARACTERS_JOINING);
		}

		/// <summary>
		/// Routes every AudioSource track of the timeline to the shared Voices source. Only outputs
		/// whose target type is exactly AudioSource are rebound.
		/// </summary>
		private void SetupAudioSourceBindings(PlayableDirector director, AudioSource source)
		{
			foreach (var output in director.playableAsset.outputs)
			{
				if (output.outputTargetType != null && output.outputTargetType.Equals(typeof(AudioSource)))
				{
					director.SetGenericBinding(output.sourceObject, source);
				}
			}
		}

		/// <summary>
		/// While browsing, only controller map 1 is active for player 0. EnableInGameControllerMaps
		/// undoes this.
		/// </summary>
		private void EnableUIControllerMaps()
		{
			gameInput.DisableAllControllerMaps(0);
			gameInput.EnableControllerMap(1, 0);
		}

		private void PopulateListOfSelectableCharacters(Player player)
		{
			selectableCharacters.Clear();

			// Assumes Characters values run from 0 to 25; any member outside that range is never
			// offered.
			const int charEnumLength = 26;
			for (int i = 0; i < charEnumLength; i++)
			{
				Characters currentChar = (Characters)i;

				// The headMan variants, the player's current character and locked characters are
				// never offered.
				if (currentChar == Characters.headManNoJetpack || currentChar == Characters.headMan || player.character == currentChar || !IsCharacterUnlocked(currentChar))
					continue;

				selectableCharacters.Add(currentChar);
			}

			Shuffle(selectableCharacters);
		}

		private bool IsCharacterUnlocked(Characters character)
		{
			switch (character)
			{
				// These two depend on ownership of charactersDownloadableContent rather than on
				// save progress.
				case Characters.robot:
				case Characters.skate:
					return hasCharacterDownloadableContent;
				default:
					return Core.Instance.SaveManager.CurrentSaveSlot.GetCharacterProgress(character).unlocked;
			}
		}

		/// <summary>
		/// Fisher–Yates shuffle. The int overload of Range excludes its max, so count + 1 lets an
		/// element stay in place, which keeps every order equally likely.
		/// </summary>
		private void Shuffle(List<Characters> list)
		{
			int count = list.Count;
			while (count > 1)
			{
				count--;
				int index = UnityEngine.Random.Range(0, count + 1);
				var buffer = list[index];
				list[index] = list[count];
				list[count] = buffer;
			}
		}

		private void DefineLocations()
		{
			characterPositions.Clear();
			characterDirections.Clear();

			charactersToPlaceInCircleCount = Mathf.Min(MAX_CHARACTERS_IN_CIRCLE, selectableCharacters.Count);

			// Each ray starts 2.1 units out from the centre at half capsule height and is cast
			// down half the height plus the radius. With height 2 and radius 0.5, it starts 1 up
			// and is 1.5 long, so it finds ground up to 0.5 below the spot, on layer 0 only.
			const float ray_radius = 2.1f;
			const int layermask = 1;
			for (int i = 0; i < charactersToPlaceInCircleCount; i++)
			{
				Vector3 dir = Quaternion.Euler(0, -AnglePerDude(charactersToPlaceInCircleCount) * i, 0) * Vector3.forward;

				CapsuleCollider capsule = player.motor.GetCapsule();
				Vector3 rayOrigin = tf.position + (Vector3.up * (capsule.height / 2)) + (dir * ray_radius);

				RaycastHit hitInfo;
				float rayLength = capsule.height / 2 + capsule.radius;
				// Positions and directions are added together, so their indexes stay paired. A
				// slot whose ray misses is placed at the spot's own height.
				if (Physics.Raycast(rayOrigin, Vector3.down, out hitInfo, rayLength, layermask))
				{
					characterPositions.Add(hitInfo.point);
					characterDirections.Add(dir);
				}
				else
				{
					characterPositions.Add(tf.position + (dir * ray_radius));
					characterDirections.Add(dir);
				}
			}
		}

		private void CreateCharacterSelectCharacter(Characters character, int numInCircle, CharacterSelectCharacter.CharSelectCharState startState)
		{
			// Create a character visual and assign the correct material on it
			CharacterVisual newCharacterVisual = player.CharacterConstructor.CreateNewCharacterVisual(character, player.animatorController, true, player.motor.groundDetection.groundLimit);

			int outFitId = Core.Instance.SaveManager.CurrentSaveSlot.GetCharacterProgress(character).outfit;
			Material newMaterial = player.CharacterConstructor.CreateCharacterMaterial(character, outFitId);
			newCharacterVisual.mainRenderer.sharedMaterial = newMaterial;

			// Overwrites the slot without destroying what was there; callers destroy the old
			// object first.
			charactersInCircle[numInCircle] = newCharacterVisual.gameObject.AddComponent<CharacterSelectCharacter>();

			// Set the position and rotation
			charactersInCircle[numInCircle].transform.position = characterPositions[numInCircle];
			// Faces the centre, opposite to the outward direction the slot was placed along.
			charactersInCircle[numInCircle].transform.rotation = Quaternion.LookRotation(characterDirections[numInCircle]*-1f);
			// Init below also instantiates a swapSequence copy as a child of the character, so
			// destroying the character removes that copy too.
			charactersInCircle[numInCircle].transform.parent = tf;

			// Init modifies the CharacterSelectCharacter (bounce speed etc.)
			charactersInCircle[numInCircle].Init(this, character, charCollision, charTrigger, tf.position, Instantiate(swapSequence, charactersInCircle[numInCircle].transform).GetComponent<PlayableDirector>());

			// Set the state this character should have
			charactersInCircle[numInCircle].SetState(startState);
		}

		public void SetState(CharSelectState setState)
		{
			state = setState;
			stateTimer = 0f;

			switch (state)
			{
				case CharSelectState.CHARACTERS_JOINING:
					// With UpdateType.Manual, these tweens advance only when DOTween is stepped
					// manually.
					effectsUI.ShowBars(BLACK_BAR_ANIMATION_DURATION, CHARACTER_SELECT_BLACK_BAR_HEIGHT, UpdateType.Manual);
					break;
				case CharSelectState.MAIN_STATE:
					Core.Instance.UIManager.PushNewMenu(characterSelectUI);
					effectsUI.HideBars(BLACK_BAR_ANIMATION_DURATION, UpdateType.Manual);

					// Snapping the camera to its first target means the browsing lerp starts with
					// nothing to cover.
					SetCameraValues();
					characterSelectCameraTf.position = camTargetPos;
					characterSelectCameraTf.rotation = camTargetRot;
					break;
				case CharSelectState.CHARACTER_PICKED:
					Core.Instance.AudioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.confirm, 0f);
					break;
				default:
					break;
			}
		}

		private void SetCameraValues()
		{
			// The offset is in the character's frame. With (-1.65, 1.2, 0.75), the camera sits
			// 1.65 to the character's left, 1.2 up and 0.75 ahead, and looks at a point one unit
			// in front of it at the same 1.2 height.
			camTargetPos = charactersInCircle[selectionInCircle].StartPos + (charactersInCircle[selectionInCircle].transform.rotation * localPosOnCharacter);

			camTargetRot = Quaternion.LookRotation(((charactersInCircle[selectionInCircle].StartPos + charactersInCircle[selectionInCircle].transform.forward + Vector3.up * localPosOnCharacter.y) - camTargetPos));
		 }

		public void CharSelectUpdate()
		{
			stateTimer += Core.dt;

			switch (state)
			{
				case CharSelectState.CHARACTERS_JOINING:
					// The intro shows one character per second: slot 0 until 1 s, slot 1 until 2
					// s, and slot 2 until 3 s when there are at least three. Slots 0 and 1 are
					// read whatever the count, so this state needs at least two characters in the
					// circle.
					if (stateTimer < 1.0f)
					{
						Vector3 fromPlayerToChar1 = (characterPositions[0] - tf.position).normalized;
						// The camera sits 0.4 up, one unit from the centre toward the character
						// and one unit along the character's right. It looks at the character at
						// 0.4 height. Slot 1 is offset to its left instead.
						camTargetPos = tf.position + Vector3.up * 0.4f + fromPlayerToChar1 + charactersInCircle[0].transform.right;
						camTargetRot = Quaternion.LookRotation(-(camTargetPos - (characterPositions[0]+ Vector3.up * 0.4f)).normalized);
					}

					// Each fade takes 0.15 s to black and 0.15 s back. Starting at 0.85, the
					// screen is black right at the cut to the next shot at 1.0. The same holds at
					// 1.85 and 2.85.
					if (stateTimer >= 0.85f && stateTimer <= 1f && !effectsUI.IsShowingFade)
						effectsUI.FadeInAndOutBlack(0.15f, 0f, 0.15f, UpdateType.Manual);
					if (stateTimer >= 1f && stateTimer < 2f)
					{
						Vector3 fromPlayerToChar1 = (characterPositions[1] - tf.position).normalized;
						camTargetPos = tf.position + Vector3.up * 0.4f + fromPlayerToChar1 - charactersInCircle[1].transform.right;
						camTargetRot = Quaternion.LookRotation(-(camTargetPos - (characterPositions[1]+ Vector3.up * 0.4f)).normalized);
						
					}

					if (stateTimer >= 1.85f && stateTimer < 2f && !effectsUI.IsShowingFade)
						effectsUI.FadeInAndOutBlack(0.15f, 0f, 0.15f, UpdateType.Manual);

					if (charactersToPlaceInCircleCount >= 3)
					{
						if (stateTimer >= 2f && stateTimer < 3.0f)
						{
							Vector3 fromPlayerToChar1 = (characterPositions[2] - tf.position).normalized;
							camTargetPos = tf.position + Vector3.up * 0.4f + fromPlayerToChar1 + charactersInCircle[2].transform.right;
							camTargetRot = Quaternion.LookRotation(-(camTargetPos - (characterPositions[2]+ Vector3.up * 0.4f)).normalized);
						}
						if (stateTimer >= 2.85f)
						{
							effectsUI.FadeInAndOutBlack(0.15f, 0f, 0.15f, UpdateType.Manual);
						}
						if (stateTimer >= 3f)
							SetState(CharSelectState.MAIN_STATE);
						}
					else if (stateTimer >= 2f)
					{
						SetState(CharSelectState.MAIN_STATE);
					}
					UpdateCharacterSelectCharacters();

					characterSelectCameraTf.position = camTargetPos;
					characterSelectCameraTf.rotation = camTargetRot;
					break;
				case CharSelectState.MAIN_STATE:
					// Camera lerp values
					float distanceCamToTargetPos = Vector3.Distance(camTargetPos, characterSelectCameraTf.position);
					float angleDifferenceCamToTargetRot = Quaternion.Angle(camTargetRot, characterSelectCameraTf.rotation);
					float move = gameInput.GetAxis(0, 0);

					// With a reset threshold of 0, the axis must return to exactly 0 before
					// another step is accepted, and it must reach a full ±1 to step, so each full
					// push moves one character.
					if(move >= -CHARACTER_SELECT_MOVEMENT_RESET_THRESHOLD && move <= CHARACTER_SELECT_MOVEMENT_RESET_THRESHOLD)
                    {
						acceptMoveSelection = true;
					}

					if (Mathf.Abs(move) >= CHARACTER_SELECT_MOVEMENT_THRESHOLD && acceptMoveSelection)
                    {
                        MoveSelection(move);
						acceptMoveSelection = false;
						SetCameraValues();
						initialDistance = Vector3.Distance(camTargetPos, characterSelectCameraTf.position); // keep/Set starting values to compare lerp progress
						initialAngleDifference = Quaternion.Angle(camTargetRot, characterSelectCameraTf.rotation);
					}

					// Speeds scale with the fraction of the distance still left. Example: started
					// 4 units away and now 1 away gives t = 0.25, so speed = 1 + 0.25 × (10.67 −
					// 1) ≈ 3.42 units per second. Lerp clamps t to 0..1.
					float speedMoveTowards = CalculateCameraMovementSpeed(initialDistance, distanceCamToTargetPos);
					float speedRotationTowards = CalculateCameraRotationSpeed(initialAngleDifference, angleDifferenceCamToTargetRot);



					characterSelectCameraTf.position = Vector3.MoveTowards(characterSelectCameraTf.position, camTargetPos, speedMoveTowards * Time.deltaTime);
					characterSelectCameraTf.rotation = Quaternion.RotateTowards(characterSelectCameraTf.rotation, camTargetRot, speedRotationTowards * Time.deltaTime);

					if (gameInput.GetButtonNew(2, 0))
                    {
						SetState(CharSelectState.CHARACTER_PICKED);
					}
					else if(gameInput.GetButtonNew(3, 0))
                    {
						StopCharacterSelect();
					}
					UpdateCharacterSelectCharacters();

					break;
				case CharSelectState.CHARACTER_PICKED:
					// Fades to black over 0.5 s starting at 0.3 s, so the swap after 0.8 s happens
					// under full black.
					if (stateTimer >= 0.3f && !effectsUI.IsShowingFade)
						effectsUI.FadeInAndOutBlack(0.5f, 0f, 0.5f, UpdateType.Manual);
					// FinishCharacterSelect moves to CYPHERING, so the swap runs once.
					if (stateTimer > 0.8f)
					{
						// The slot still holds the picked character here. It is read before
						// SetPlayerToCharacter rebuilds the slot with the player's old character,
						// so the closing sequence is chosen for the new pick.
						Characters prevCharacter = charactersInCircle[selectionInCircle].character;
						SetPlayerToCharacter(selectionInCircle);
						FinishCharacterSelect();
						DoSelectSequence(prevCharacter);
					}
					break;
				case CharSelectState.CYPHERING:
					// no spawning if a NPC of the chosen instance is already there, prevents bad NPC gameplay spawning trouble
					for (int j = 0; j < charactersInCircle.Length; j++)
					{
						if (WorldHandler.instance.CharacterIsAlreadyNPCInScene(charactersInCircle[j].character))
						{
							charactersInCircle[j].SetAvailable(false);
						}
					}
					
					// Sends the next slot in round-robin order once the centre is clear and 1 s
					// has passed since the state began. stateTimer is not reset here, so after
					// that first second the check runs every frame. A TALKING character is
					// skipped, but its turn is still used up.
					if (stateTimer > 1f && NobodyIsInTheCypher())
					{
						int nextSlot = characterNumGoingIn;
						nextSlot++;
						if (nextSlot > charactersToPlaceInCircleCount - 1)
						{
							nextSlot = 0;
						}
						characterNumGoingIn = nextSlot;
						if (charactersInCircle[nextSlot].state != CharacterSelectCharacter.CharSelectCharState.TALKING)
						{
							charactersInCircle[nextSlot].SetState(CharacterSelectCharacter.CharSelectCharState.GOING_IN);
						}
					}
					UpdateCharacterSelectCharacters();
					break;
				default:
					break;
			}
		}

		private float CalculateCameraMovementSpeed(float initialDistance, float distance)
		{
			// initialDistance stays 0 until the first selection move, so until then the camera
			// moves at full speed.
			if(initialDistance > 0f)
				return Mathf.Lerp(minimalCameraMovementSpeed, cameraMovementSpeed, distance / initialDistance);

			return cameraMovementSpeed;
		}

		private float CalculateCameraRotationSpeed(float initalAngleDifference, float angleDifference)
		{
			
			// Above 67.5 degrees (three quarters of 90) the camera turns at full speed. Closer in,
			// the speed drops with the remaining fraction of the starting angle.
			if(angleDifference <= QUARTER_CIRCLE_ANGLE*0.75f)
				return Mathf.Lerp(minimalRotationSpeed, cameraRotationSpeed, angleDifference / initalAngleDifference);

			return cameraRotationSpeed;
		}

		private void UpdateCharacterSelectCharacters()
		{
			for (int i = 0; i < charactersToPlaceInCircleCount; i++)
			{
				charactersInCircle[i].UpdateCharacter();
			}
		}

		private bool NobodyIsInTheCypher()
		{
			for (int i = 0; i < charactersToPlaceInCircleCount; i++)
			{
				// Unavailable characters are ignored, so one left in DOING_RUN or GOING_IN does
				// not block the centre.
				if (charactersInCircle[i].available)
				{
					if (charactersInCircle[i].state == CharacterSelectCharacter.CharSelectCharState.DOING_RUN || charactersInCircle[i].state == CharacterSelectCharacter.CharSelectCharState.GOING_IN)
						return false;
				}
			}
			// Even with no character running, the player standing within 1 unit of the centre
			// keeps the cypher closed.
			return Vector3.Distance(player.tf.position, tf.position) >= 1f;
		}

		public void MoveSelection(float move)
		{
			int step = 0;
			if (move >= 1f)
				step = 1; // right/forward
			else if (move <= -1f)
				step = -1; // left/backwards

			// Indexes move opposite to the input: a push to +1 decreases both. The slot index
			// wraps over the circle count and the list index over the list count, independently,
			// since the list can be longer than the circle.
			this.selectionInCircle -= step;

			if (this.selectionInCircle >= this.charactersToPlaceInCircleCount)
				this.selectionInCircle = 0;
			if (this.selectionInCircle < 0)
				this.selectionInCircle = this.charactersToPlaceInCircleCount - 1;

			int newSelection = this.selection - step;
			if (newSelection >= this.selectableCharacters.Count)
				newSelection = 0;
			if (newSelection < 0)
				newSelection = this.selectableCharacters.Count - 1;

			this.selection = newSelection;

			characterSelectUI.SetSelectedCharacterIndexReversed(this.selection);
			characterSelectUI.SetCharacterInformation(this.selectableCharacters[this.selection]);
			Core.Instance.AudioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.selectionMove, 0f);
			this.UpdateCharactersInCircle(move < 0f);
		}

		public void UpdateCharactersInCircle(bool forward)
		{
			// Moving toward higher indexes pre-loads the slot one past the selection with the list
			// entry one past it. With 7 selectable and 5 slots, stepping from selection 3 to 4
			// rebuilds slot 0 with selectableCharacters[5], so the circle works as a sliding
			// window over the list.
			if (forward)
			{
				int nextSlot = this.selectionInCircle + 1;
				if (nextSlot >= this.charactersToPlaceInCircleCount)
				{
					nextSlot = 0;
				}
				if (nextSlot < 0)
				{
					nextSlot = this.charactersToPlaceInCircleCount + nextSlot;
				}
				int nextCharacterIndex = this.selection + 1;
				if (nextCharacterIndex >= this.selectableCharacters.Count)
				{
					nextCharacterIndex = 0;
				}
				if (nextCharacterIndex < 0)
				{
					nextCharacterIndex = this.selectableCharacters.Count + nextCharacterIndex;
				}
				if (this.charactersInCircle[nextSlot] == null || this.charactersInCircle[nextSlot].character != this.selectableCharacters[nextCharacterIndex])
				{
					if (this.charactersInCircle[nextSlot] != null)
						UnityEngine.Object.Destroy(this.charactersInCircle[nextSlot].gameObject);
					CreateCharacterSelectCharacter(this.selectableCharacters[nextCharacterIndex], nextSlot, CharacterSelectCharacter.CharSelectCharState.BOUNCING);
					return;
				}
			}
			else if (this.charactersInCircle[this.selectionInCircle] == null || this.charactersInCircle[this.selectionInCircle].character != this.selectableCharacters[this.selection])
			{
				if (this.charactersInCircle[this.selectionInCircle].character != this.selectableCharacters[this.selection])
				{
					if (this.charactersInCircle[this.selectionInCircle] != null)
						UnityEngine.Object.Destroy(this.charactersInCircle[this.selectionInCircle].gameObject);
					CreateCharacterSelectCharacter(this.selectableCharacters[this.selection], this.selectionInCircle, CharacterSelectCharacter.CharSelectCharState.BOUNCING);
				}
			}
		}

		private void StopCharacterSelect()
		{
			// The characters stay for the cypher; only the selection camera goes.
			Destroy(characterSelectCameraTf.gameObject);
			player.StopCurrentAbility();
			SetState(CharSelectState.CYPHERING);

			EnableInGameControllerMaps();
		}

		private void FinishCharacterSelect()
		{
			StopCharacterSelect();
		}

		private void EnableInGameControllerMaps()
		{
			gameInput.DisableControllerMap(1, 0);
			gameInput.EnableControllerMaps(BaseModule.IN_GAME_INPUT_MAPS, 0);
		}

		private static PlayableDirector ChooseRandomSelectSequence(PlayableDirector a, PlayableDirector b, PlayableDirector c)
		{
			PlayableDirector result = c;

			// Two separate draws: a wins 33% of the time, b about 0.67 × 0.5 = 33.5%, and c the
			// remaining 33.5%.
			if (UnityEngine.Random.value < 0.33f)
			{
				result = a;
			}
			else if (UnityEngine.Random.value > 1f / 2f)
			{
				result = b;
			}

			return result;
		}

		private PlayableDirector GetSelectSequenceAnim(Characters c)
		{
			// Characters not listed fall back to selectSequence1.
			PlayableDirector result = selectSequence1;

			switch (c)
			{
				case Characters.frank:
					result = ChooseRandomSelectSequence(selectSequence4, selectSequence11, selectSequence5);
					break;

				case Characters.girl1:
					result = ChooseRandomSelectSequence(selectSequence4, selectSequence6, selectSequence14);
					break;

				case Characters.ringdude:
					result = ChooseRandomSelectSequence(selectSequence4, selectSequence3, selectSequence12);
					break;

				case Characters.metalHead:
				case Characters.headMan: 
				case Characters.headManNoJetpack:
					result = ChooseRandomSelectSequence(selectSequence2, selectSequence19, selectSequence14);
					break;

				case Characters.blockGuy: result = ChooseRandomSelectSequence(selectSequence1, selectSequence18, selectSequence10); break;
				case Characters.spaceGirl: result = ChooseRandomSelectSequence(selectSequence17, selectSequence6, selectSequence12); break;
				case Characters.angel: result = ChooseRandomSelectSequence(selectSequence1, selectSequence5, selectSequence14); break;
				case Characters.dj: result = ChooseRandomSelectSequence(selectSequence3, selectSequence10, selectSequence19); break;
				case Characters.dummy: result = ChooseRandomSelectSequence(selectSequence6, selectSequence15, selectSequence17); break;
				case Characters.eightBall:
				case Characters.eightBallBoss: result = ChooseRandomSelectSequence(selectSequence2, selectSequence10, selectSequence11); break;
				case Characters.medusa: result = ChooseRandomSelectSequence(selectSequence7, selectSequence10, selectSequence17); break;
				case Characters.boarder: result = ChooseRandomSelectSequence(selectSequence1, selectSequence6, selectSequence8); break;
				case Characters.prince: result = ChooseRandomSelectSequence(selectSequence7, selectSequence8, selectSequence9); break;
				case Characters.legendFace:
				case Characters.legendMetalHead: result = ChooseRandomSelectSequence(selectSequence8, selectSequence16, selectSequence18); break;
				case Characters.oldheadPlayer: result = ChooseRandomSelectSequence(selectSequence18, selectSequence14, selectSequence10); break;
				case Characters.robot: result = ChooseRandomSelectSequence(selectSequence18, selectSequence9, selectSequence16); break;
				case Characters.skate: result = ChooseRandomSelectSequence(selectSequence13, selectSequence17, selectSequence15); break;
				case Characters.wideKid: result = ChooseRandomSelectSequence(selectSequence18, selectSequence14, selectSequence10); break;
				case Characters.futureGirl: result = ChooseRandomSelectSequence(selectSequence2, selectSequence13, selectSequence14); break;
				case Characters.pufferGirl: result = ChooseRandomSelectSequence(selectSequence3, selectSequence11, selectSequence19); break;
				case Characters.bunGirl: result = ChooseRandomSelectSequence(selectSequence7, selectSequence12, selectSequence14); break;
				case Characters.jetpackBossPlayer: result = ChooseRandomSelectSequence(selectSequence9, selectSequence15, selectSequence12); break;
			}

			return result;

		}

		private void DoSelectSequence(Characters c)
		{
			var seq = GetSelectSequenceAnim(c);

			// Aligns the timeline with the player's facing.
			seq.transform.forward = player.tf.forward;

			SequenceHandler.instance.StartEnteringSequence(seq, null, true, false, true, false, true, null, true, false, null, false);
		}

		public void SwapWithCharacter(GameObject swapTarget)
		{
			// Stays 0 if swapTarget is not one of the circle characters.
			int selectableCharacterIndex = 0;
			for (int i = 0; i < charactersInCircle.Length; i++)
			{
				if (charactersInCircle[i].gameObject == swapTarget)
				{
					selectableCharacterIndex = i;
				}
			}

			player.tf.position = tf.position;
			// Read before SetPlayerToCharacter replaces this slot, so this is the character the
			// player is switching to.
			Characters prevCharacter = charactersInCircle[selectableCharacterIndex].character;
			SetPlayerToCharacter(selectableCharacterIndex);
			for (int j = 0; j < charactersInCircle.Length; j++)
			{
				charactersInCircle[j].SetState(CharacterSelectCharacter.CharSelectCharState.BOUNCING);
				charactersInCircle[j].transform.position = charactersInCircle[j].StartPos;
			}
			// Faces the player along the line from the chosen slot through the centre.
			player.SetRotHard((tf.position - charactersInCircle[selectableCharacterIndex].StartPos).normalized);
			// Restarting the timer holds back the next cypher entrant for another second.
			stateTimer = 0f;

			DoSelectSequence(prevCharacter);
		}

		private void SetPlayerToCharacter(int index)
		{
			CharacterSelectCharacter characterSelectCharacter = charactersInCircle[index];

			Characters prevCharacter = player.character;
			Characters newCharacter = characterSelectCharacter.character;

			// The player takes the slot's character, and the slot is rebuilt with the player's
			// previous one, so the circle keeps the same number of characters. characterVisual is
			// used only after InitVisual.
			player.SetCharacter(newCharacter, 0);
			player.InitVisual();
			player.PlayAnim(player.characterVisual.bounceAnimHash, false, false, -1f);
			player.SetCurrentMoveStyleEquipped(Core.Instance.SaveManager.CurrentSaveSlot.GetCharacterProgress(newCharacter).moveStyle, true, true);
			player.SetRotHard(characterSelectCharacter.visual.tf.forward);

			int outFitId = Core.Instance.SaveManager.CurrentSaveSlot.GetCharacterProgress(characterSelectCharacter.character).outfit;
			Material newMaterial = player.CharacterConstructor.CreateCharacterMaterial(characterSelectCharacter.character, outFitId);
			player.characterVisual.mainRenderer.material = newMaterial;

			// Unity destroys the object at the end of the frame, but the slot is reassigned to the
			// new character right away.
			Destroy(characterSelectCharacter.gameObject);
			CreateCharacterSelectCharacter(prevCharacter, index, CharacterSelectCharacter.CharSelectCharState.BOUNCING);
		}

		public void OnWanted(bool wanted)
		{
			if (wanted)
			{
				WorldHandler.instance.DestroyCharacterSelect();
			}
		}

		private void OnDestroy()
		{
			// spot is set only by Init, so this skips objects that never started.
			if(spot!=null)
			{
				spot.GetComponentInChildren<NPC>(true).SetAvailable(true);
            }
        }

		private const float CHARACTER_SELECT_BLACK_BAR_HEIGHT = 130f;
		private const float BLACK_BAR_ANIMATION_DURATION = 0.25f;
		private Transform tf;
		private Player player;
		private Vector3 camTargetPos;
		private Quaternion camTargetRot;
		private CharacterSelectUI characterSelectUI;
		private CharacterSelect.CharSelectState state;
		private float stateTimer;
		private EffectsUI effectsUI;
		private CharacterSelectCharacter[] charactersInCircle;
		private int charactersDoingIntroCount;
		private const float CHARACTER_SELECT_MOVEMENT_THRESHOLD = 1f;
		private const float CHARACTER_SELECT_MOVEMENT_RESET_THRESHOLD = 0f;
		private int selection;
		private CharacterSelectSpot spot;
		private GameInput gameInput;
		private bool hasCharacterDownloadableContent;
		private int dance2Hash;
		private Transform characterSelectCameraTf;
		private int characterNumGoingIn = 0;
		private int selectionInCircle;
		public enum CharSelectState
		{
			CHARACTERS_JOINING,
			MAIN_STATE,
			CHARACTER_PICKED,
			CYPHERING
		}
	}
}
