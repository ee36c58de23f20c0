/*
 * Runs a radial dance picker. While it is active, each frame it reads the gamepad sticks or the
 * mouse offset from screen centre, turns that into a direction, and moves, rotates and highlights
 * a pointer over the option buttons. Init must come before Activate, since it stores the input,
 * save slot, screen centre and the pointer's start position. Activate hooks UpdateUI onto
 * Core.OnUpdate and locks camera input, and Deactivate undoes both. Callers poll IsOptionSelected
 * and HasCancelled and read the choice from GetCurrentSelectedOption, which turns the pointer
 * direction into a fraction of a circle and asks each visible button whether it covers that
 * fraction.
 */
using System;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile
{
    public class DanceAbilityUI : AMenuController
    {
        /// <summary>
        /// Number of option buttons; it also sizes the default optionIcons array.
        /// </summary>
        public const int DANCE_OPTIONS_AMOUNT = 6;

        /// <summary>
        /// The bitwise complement of zero, which is -1; the actualIndex &gt;= 0 test in
        /// HighlightSelection relies on it being negative.
        /// </summary>
        private const int NO_DANCE_SELECTED = ~0;

        private const float HALF_CIRCLE_DEGREES = 180;
        private const float FULL_CIRCLE_DEGREES = 360;

        [SerializeField] private RectTransform pointer;
        /// <summary>
        /// Distance in local units from the centre at which the pointer is placed in the chosen
        /// direction.
        /// </summary>
        [SerializeField] private float pointerMovementRadius = 220;
        /// <summary>
        /// A mouse offset from screen centre within this many pixels counts as no input.
        /// </summary>
        [SerializeField] private float pointerMouseDeadzone = 200;

        [SerializeField] private TextMeshProUGUI optionText;
        [SerializeField] private DanceAbilityUIButton[] optionIcons = new DanceAbilityUIButton[DANCE_OPTIONS_AMOUNT];

        private Vector3 pointerOriginalPosition;
        /// <summary>
        /// Last direction applied to the pointer; it is kept between frames so the selection stays
        /// when input drops to zero.
        /// </summary>
        private Vector2 pointerDirection;

        private Vector2 inputVector;
        /// <summary>
        /// Screen centre in pixels, set in Init and updated when the screen size changes.
        /// </summary>
        private Vector2 middleOfScreen;

        private float pointerMouseDeadzoneSqr;

        private GameInput gameInput;
        private SaveSlotData currentSaveSlot;
        /// <summary>
        /// Index of the highlighted button, or NO_DANCE_SELECTED when none is highlighted.
        /// </summary>
        private int currentIndex = NO_DANCE_SELECTED;

        /// <summary>
        /// Resets the pointer, text and selection and refreshes which dances are unlocked before
        /// reading input. With no input yet, the pointer is aimed up so an option is highlighted
        /// from the start.
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            pointer.localPosition = pointerOriginalPosition;
            inputVector = Vector2.zero;
            optionText.text = string.Empty;
            currentIndex = NO_DANCE_SELECTED;

            InitializeDanceButtons();

            // determine the direction of either the gameput or mouseinput
            DetermineInputDirection();
            if (inputVector.sqrMagnitude == 0)
            {
                SetPointerSelection(Vector2.up);
            }

            // Camera input is ignored while the picker is open, so stick or mouse motion only
            // drives the pointer; Deactivate restores it.
            WorldHandler.instance.GetCurrentPlayer().cam.ignoreInput = true;
            Core.OnUpdate += UpdateUI;
        }

        public override void Deactivate()
        {
            // The removal here must match the addition in Activate: each Activate call adds
            // UpdateUI again, so a missed removal would run it twice per frame.
            base.Deactivate();

            WorldHandler.instance.GetCurrentPlayer().cam.ignoreInput = false;
            Core.OnUpdate -= UpdateUI;
        }

        public override GameObject GetFirstFocusGameObject()
        {
            // this menu only listens to input
            return null;
        }

        /// <summary>
        /// The deadzone is stored squared so HandleMouseInput can compare squared magnitudes
        /// without a square root.
        /// </summary>
        public void Init(GameInput gameInput, SaveSlotData saveSlot)
        {
            this.gameInput = gameInput;
            this.currentSaveSlot = saveSlot;

            middleOfScreen = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            pointerOriginalPosition = pointer.localPosition;
            this.pointerMouseDeadzoneSqr = Mathf.Pow(this.pointerMouseDeadzone, 2);

            gameObject.SetActive(false);
            // Paired with the removal in OnDestroy.
            Core.OnScreenSizeChanged += OnScreenSizeChanged;
        }

        public int GetCurrentSelectedOption()
        {
            // Turns the pointer direction into a clockwise fraction of a circle that starts at the
            // top. Up gives SignedAngle 180, so 1 - 360/360 = 0; right gives 90 and 0.25; down
            // gives 0 and 0.5; left gives -90 and 0.75.
            float playerAngle = 1f - (HALF_CIRCLE_DEGREES + Vector2.SignedAngle(Vector2.down, pointerDirection)) / FULL_CIRCLE_DEGREES;
            for (int i = 0; i < optionIcons.Length; i++)
            {
                // Returns the first active button whose arc contains the fraction, so hidden
                // dances are never picked; with no match the result is NO_DANCE_SELECTED.
                if (optionIcons[i].IsActive && optionIcons[i].IsInCircleArc(playerAngle))
                {
                    return i;
                }
            }

            return NO_DANCE_SELECTED;
        }

        /// <summary>
        /// Needs a highlighted option and an enabled menu that is not transitioning; then a fresh
        /// press of one button or holding another confirms.
        /// </summary>
        public bool IsOptionSelected()
        {
            if (currentIndex == NO_DANCE_SELECTED || this.IsTransitioning || !this.IsEnabled)
            {
                return false;
            }

            return gameInput.GetButtonNew(2, 0) || gameInput.GetButtonHeld(66, 0);
        }

        /// <summary>
        /// Cancel is refused during a transition or while disabled; otherwise a fresh press of
        /// either of two buttons counts.
        /// </summary>
        public bool HasCancelled()
        {
            if (this.IsTransitioning || !IsEnabled)
            {
                return false;
            }

            return gameInput.GetButtonNew(3, 0) || gameInput.GetButtonNew(17, 0);
        }

        public void UpdateUI()
        {
            DetermineDanceSelection();
        }

        #region UNITY
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Removed here because Init subscribed it; Core.Instance is checked before reaching
            // UIManager because it may already be gone during teardown.
            Core.OnScreenSizeChanged -= OnScreenSizeChanged;

            if (Core.Instance != null)
            {
                UIManager uiManager = Core.Instance.UIManager;
                if (uiManager != null)
                {
                    // Removes this menu from the UI stack if it is still there, so the stack keeps
                    // no reference to a destroyed menu.
                    uiManager.AbsolutePopIfPresent(this);
                }
            }
        }
        #endregion

        /// <summary>
        /// Every button starts dehighlighted, then is shown or hidden from the save slot's
        /// dancesUnlocked entry at its own DanceSaveId.
        /// </summary>
        private void InitializeDanceButtons()
        {
            for (int i = 0; i < optionIcons.Length; i++)
            {
                optionIcons[i].Dehighlight();
                int saveId = optionIcons[i].DanceSaveId;
                bool unlocked = currentSaveSlot.dancesUnlocked[saveId];
                if (unlocked)
                {
                    optionIcons[i].ShowButton();
                }
                else
                {
                    optionIcons[i].HideButton();
                }
            }
        }

        private void OnScreenSizeChanged(int width, int height)
        {
            middleOfScreen = new Vector2(width * 0.5f, height * 0.5f);
        }

        private void DetermineDanceSelection()
        {
            DetermineInputDirection();

            // Zero input leaves the pointer and highlight where they were.
            if (inputVector.sqrMagnitude > 0)
            {
                // Only set the pointer if there is an input. So the interaction is finished and you can close the menu, if you clsoed it with the mouse
                SetPointerSelection(inputVector);
            }
        }

        private void SetPointerSelection(Vector2 inputDirection)
        {
            // Stored first because HighlightSelection reads it through GetCurrentSelectedOption.
            // The pointer then moves 90 percent of the way to direction times radius; from (0,0)
            // toward up with radius 220 it lands at (0,198).
            pointerDirection = inputDirection;

            // position
            pointer.localPosition = Vector2.Lerp(pointer.localPosition, inputDirection * pointerMovementRadius, 0.9f);

            // rotation
            RotatePointer();

            // highlight
            HighlightSelection();
        }

        private void DetermineInputDirection()
        {
            // on controller, GetAxis
            if (gameInput.IsPlayerControllerJoystick(0))
            {
                // A joystick as the active controller takes priority; otherwise the mouse position
                // decides.
                HandleControllerInput();
                return;
            }

            // on mouse/keyboard, position - centerofscreen with a deadzone
            HandleMouseInput();
        }

        /// <summary>
        /// The left stick wins when it has any deflection, otherwise the right stick is used. With
        /// both at rest, inputVector keeps its previous value. Normalizing keeps a zero vector at
        /// zero and scales any other vector to length 1, so only direction matters.
        /// </summary>
        private void HandleControllerInput()
        {
            float horInput = gameInput.GetAxis(5, 0);
            float vertInput = gameInput.GetAxis(6, 0);

            float horInput_r = gameInput.GetAxis(13, 0);
            float vertInput_r = gameInput.GetAxis(14, 0);

            Vector2 leftStickInput = new Vector2(horInput, vertInput);
            Vector2 rightStickInput = new Vector2(horInput_r, vertInput_r);
            if (leftStickInput.sqrMagnitude > 0)
            {
                inputVector = leftStickInput;
            }
            else if (rightStickInput.sqrMagnitude > 0)
            {
                inputVector = rightStickInput;
            }
            inputVector.Normalize();
        }

        private void HandleMouseInput()
        {
            Vector2 pos = gameInput.GetMousePosition();
            Vector2 centerofscreen = middleOfScreen;
            Vector2 direction = pos - centerofscreen;

            // With the default deadzone of 200 the squared limit is 40000; a cursor 150 pixels
            // from centre gives 22500 and counts as no input.
            if (direction.sqrMagnitude <= pointerMouseDeadzoneSqr)
            {
                direction = Vector2.zero;
            }

            // player has mouse/keyboard pressed
            if (!gameInput.IsPlayerControllerJoystick(0))
            {
                // Normalized so the mouse and stick paths both pass SetPointerSelection a unit
                // direction or zero.
                this.inputVector = direction;
                this.inputVector.Normalize();
            }
        }

        private void RotatePointer()
        {
            Vector2 centerofscreen = middleOfScreen;
            // Vector from the pointer's position back to screen centre; the pointer is rotated by
            // its signed angle from straight down.
            Vector2 pointerDir = centerofscreen - new Vector2(pointer.position.x, pointer.position.y);

            float angle = Vector2.SignedAngle(Vector2.down, pointerDir);
            pointer.localEulerAngles = new Vector3(0, 0, angle);
        }

        /// <summary>
        /// Acts only when the selected index changes, so the text and highlight are not reapplied
        /// every frame.
        /// </summary>
        private void HighlightSelection()
        {
            int actualIndex = GetCurrentSelectedOption();

            if (currentIndex != actualIndex)
            {
                // index is different

                // actual
                if (actualIndex >= 0 && optionIcons[actualIndex].IsActive)
                {
                    // The new button is highlighted before the old one is dehighlighted.
                    optionText.text = optionIcons[actualIndex].DanceName;
                    optionIcons[actualIndex].Highlight();
                    if (currentIndex != NO_DANCE_SELECTED)
                    {
                        optionIcons[this.currentIndex].Dehighlight();
                    }
                }
                else
                {
                    // Pointing at a gap or at a hidden dance clears the label and drops any
                    // highlight.
                    optionText.text = string.Empty;
                    if (currentIndex != NO_DANCE_SELECTED)
                    {
                        optionIcons[currentIndex].Dehighlight();
                    }
                }

                // Stored even when it is NO_DANCE_SELECTED, which makes IsOptionSelected return
                // false until a button is pointed at again.
                this.currentIndex = actualIndex;
            }
        }
    }
}
