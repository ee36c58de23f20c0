/*
 * Turns a uGUI Button into a menu entry whose TextMeshPro label changes font and colour on
 * highlight, can repeat its last character while highlighted, and can delay its click. Awake
 * gathers child components and precomputes the extended strings and timing intervals. Select,
 * deselect and pointer events then drive HighlightText and OnHandleRemoveButtonHighlight, with
 * isHighlighted and isPressed guarding against repeated transitions. A click goes through
 * ShowButtonPress, which starts a coroutine that blinks the label via Update and waits
 * buttonPressTime. It then restores the idle state in EndButtonPress and only after that raises
 * onDelayedButtonClick. While a delay runs, navigation events can be switched off on the shared
 * EventSystem.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Reptile
{
    public class TextMeshProMenuButton : Button, ITextSelectable
    {

        /// <summary>
        /// A serializable UnityEvent subclass so the delayed callback can be set up in the
        /// Inspector. It fires after the press delay, while the base onClick fires at once.
        /// </summary>
        [System.Serializable]
        public class DelayedButtonClick : UnityEvent { }

        #region d95e7b13-d793-43cb-ae77-f671ec0eec04
        /// <summary>
        /// Drops a lingering highlight from outside the event flow. It does nothing when the button
        /// is not highlighted, so it can be called on every button of a menu.
        /// </summary>
        public void ResetSelectableState()
        {
            if (isHighlighted)
            {
                OnHandleRemoveButtonHighlight();
            }
        }
        #endregion

        #region d55b2aa8-8989-4eb1-9b92-0ebafb8de722
        /// <summary>
        /// Stops the button's Image from receiving pointer raycasts. ShowButtonPressASync calls
        /// this so hovering and clicking the Image have no effect during the press delay. Buttons
        /// without an Image are skipped.
        /// </summary>
        public void DisableSelectableAsRaycastTarget()
        {
            if (image == null)
            {
                return;
            }

            image.raycastTarget = false;
        }
        #endregion

        #region cf084303-c885-478d-893d-5a91f4d776bf
        public void EnableSelectableAsRaycastTarget()
        {
            if (image == null)
            {
                return;
            }

            image.raycastTarget = true;
        }
        #endregion

        #region f0e209e7-78bc-40a5-b328-7208c55b601a
        /// <summary>
        /// Ignored while pressed or already highlighted, so a repeated select during the delay, or
        /// after OnPointerEnter has highlighted, does not re-highlight or replay the sound. The
        /// selection sound plays only while playSoundOnSelect is true; OnPointerEnter clears it
        /// before calling Select so its own sound is not doubled.
        /// </summary>
        public override void OnSelect(BaseEventData eventData)
        {
            if (isPressed || isHighlighted)
            {
                return;
            }

            base.OnSelect(eventData);
            HighlightText();

            if (playSoundOnSelect)
            {
                audioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.selectionMove);
            }
        }
        #endregion

        #region eec73bff-03b1-4975-bfd7-c6aa487bda9a
        /// <summary>
        /// Removes the highlight only when it is shown and no press delay is running, so a pressed
        /// label keeps its look until EndButtonPress. The sound flag is re-armed in every case so
        /// the next selection plays its sound.
        /// </summary>
        public override void OnDeselect(BaseEventData eventData)
        {
            if (!isPressed && isHighlighted)
            {
                base.OnDeselect(eventData);
                OnHandleRemoveButtonHighlight();
            }

            playSoundOnSelect = true;
        }
        #endregion

        #region d139d664-07ae-45c1-8328-47caa0a8b188
        /// <summary>
        /// Hovering either highlights directly, when this button is already the EventSystem
        /// selection, or selects it, which runs OnSelect with the sound suppressed. Either way the
        /// sound plays once, at the end of this method.
        /// </summary>
        public override void OnPointerEnter(PointerEventData eventData)
        {
            if (isPressed || isHighlighted)
            {
                return;
            }

            if (eventData.selectedObject == gameObject)
            {
                HighlightText();
            }
            else
            {
                playSoundOnSelect = false;
                Select();
            }

            audioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.selectionMove);
        }
        #endregion

        #region 2158e186-9b8e-46e7-8196-9fd9f1654b95
        public override void OnPointerExit(PointerEventData eventData)
        {
            if (!isPressed && isHighlighted)
            {
                base.OnPointerExit(eventData);
                OnHandleRemoveButtonHighlight();
            }

            playSoundOnSelect = true;
        }
        #endregion

        #region 5ba9b8cd-ff07-41ac-88c5-b8cb94b06c2c
        /// <summary>
        /// Clears this button's sound flag before the base navigation runs. OnDeselect and
        /// OnPointerExit set it back to true.
        /// </summary>
        public override void OnMove(AxisEventData eventData)
        {
            playSoundOnSelect = false;
            base.OnMove(eventData);
        }
        #endregion

        #region e3925f7a-7828-4f86-9023-a062c1e2ec25
        /// <summary>
        /// Replaces the label at runtime. originalButtonText is stored first because both the
        /// extended strings and SetOriginalText read it. With extension on, the variants are
        /// rebuilt and shown only if the button is highlighted. An empty text skips the rebuild,
        /// which reads the last character.
        /// </summary>
        public void SetText(string newText)
        {
            originalButtonText = newText;
            // ExtendedButton has text altered by script
            if (extendLastCharacter && !string.IsNullOrEmpty(newText))
            {
                SetExtendedText();
            }
            else
            {
                SetOriginalText();
            }
        }
        #endregion

        #region abffb5b6-707b-40d2-9bdb-da9f2781fb31
        /// <summary>
        /// References are fetched before InitializeLastCharacterExtension, which reads the label
        /// text. The EventSystem and AudioManager are cached once here, so later presses act on the
        /// EventSystem that was current at Awake.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Initialize references
            textMeshProMenuButtonFont = GetComponentInChildren<TextMeshProMenuButtonFont>();
            textMeshProButton = GetComponentInChildren<TextMeshProUGUI>();
            textMeshProLocalizationAddon = GetComponentInChildren<TMProLocalizationAddOn>();
            currentEventSystem = EventSystem.current;
            audioManager = Core.Instance.AudioManager;

            // Subscribe to events
            if (HasLocalizationAddon)
            {
                textMeshProLocalizationAddon.OnTextLocalizationChanged += OnTextLocalizationChanged;
            }

            // Initialize variables
            InitializeLastCharacterExtension();
            InitializeOnClickListeners();
            InitializeBlinkFrequency();
            InitializeExtensionAnimationFrequency();
        }
        #endregion

        #region 9f743389-feff-420e-a10c-bd74a32b9869
        /// <summary>
        /// Clears all onClick listeners added at runtime, including ShowButtonPress, detaches from
        /// the localization add-on and stops any running press or extension coroutine.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Remove listeners
            onClick.RemoveAllListeners();

            // Unsubscribe from events
            if (HasLocalizationAddon)
            {
                textMeshProLocalizationAddon.OnTextLocalizationChanged -= OnTextLocalizationChanged;
            }

            StopAllCoroutines();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // A press delay cut short by disabling leaves no idle state behind, so restore it here.
            if (isPressed)
            {
                // EndButtonPress also turns sendNavigationEvents back on, which would otherwise
                // stay off for the whole EventSystem.
                EndButtonPress();
            }
        }
        #endregion

        #region 9821dcfc-a32b-4b88-b10c-c85e629fc624
        private void Update()
        {
            if (isBlinking)
            {
                UpdateBlinking();
            }
        }
        #endregion

        #region 81802ff7-8c0d-4c91-b2a4-a5bca1ea7f3f
        /// <summary>
        /// Adds up frame time and toggles visibility each time blinkFrequency is reached, then
        /// restarts from zero. If blinkFrequency stayed 0 because amountOfBlinks is 0, the label
        /// toggles every frame.
        /// </summary>
        private void UpdateBlinking()
        {
            blinkTime += Time.deltaTime;

            if (blinkTime >= blinkFrequency)
            {
                textMeshProMenuButtonFont.ToggleTextVisibility();

                blinkTime = 0;
            }
        }
        #endregion

        #region 26e891c4-79ed-4a09-98cb-25c2cb5422d1
        private void HighlightText()
        {
            isHighlighted = true;

            textMeshProMenuButtonFont.HighlightText();

            if (extendLastCharacter)
            {
                ExtendLastCharacter();
            }
        }
        #endregion

        #region 768c5d94-2c0c-4ae7-abf7-d1c6e32f6e84
        /// <summary>
        /// Rebuilds the extended strings from the label's current text rather than the
        /// localizedText argument. If the button is highlighted, it then shows the longest variant
        /// at once, without the animation.
        /// </summary>
        private void OnTextLocalizationChanged(SystemLanguage language, string localizedText)
        {
            InitializeLastCharacterExtension();
            if (extendLastCharacter && isHighlighted)
            {
                textMeshProButton.text = extendedButtonText;
            }
        }
        #endregion

        #region 6e11b481-e4ff-4bd1-ba63-7e5e3325128e
        /// <summary>
        /// Captures the current label as the original and precomputes the extended variants. An
        /// empty label leaves extendedButtonTexts and extendedButtonText as they were.
        /// </summary>
        private void InitializeLastCharacterExtension()
        {
            originalButtonText = textMeshProButton.text;

            // Only extend if there is atleast 1 character in the text
            if (extendLastCharacter && textMeshProButton.text.Length > 0)
            {
                CreateExtendedButtonTexts();
            }
        }
        #endregion

        #region ee89962c-5adb-4d17-85a3-94d5ca47a445
        /// <summary>
        /// Hooks the visual press into the base Button's onClick, so a click or submit plays the
        /// confirm sound and blink at once. Listeners on onDelayedButtonClick run only after
        /// buttonPressTime.
        /// </summary>
        internal void InitializeOnClickListeners()
        {
            if (!useDelayedButtonClick)
            {
                return;
            }

            onClick.AddListener(ShowButtonPress);
        }
        #endregion

        #region fb0975bb-6335-4cca-ba89-52a1d61dda29
        private void InitializeBlinkFrequency()
        {
            if (amountOfBlinks == 0)
            {
                return;
            }

            // Skipped for zero to avoid dividing by zero. Example: buttonPressTime 0.5 and 3
            // blinks give a toggle about every 0.167 s.
            blinkFrequency = buttonPressTime / amountOfBlinks;
        }
        #endregion

        #region 57da7ca6-90e7-4e27-9051-e6f71265cc6e
        private void InitializeExtensionAnimationFrequency()
        {
            if (amountOfExtensions == 0)
            {
                return;
            }

            // Example: 0.33 s spread over 2 extensions gives 0.165 s between each added character.
            extensionAnimationFrequency = totalExtensionAnimationTime / amountOfExtensions;
        }
        #endregion

        #region 81d402b8-cd68-4d6c-8a7c-3229633dd710
        /// <summary>
        /// Parameterless overload so it can be registered as an onClick UnityAction. It always
        /// plays the confirm sound.
        /// </summary>
        internal void ShowButtonPress()
        {
            ShowButtonPress(true);
        }
        #endregion

        #region 892fc211-ba22-4fb6-9a26-85fdde8f56b0
        internal void ShowButtonPress(Boolean playSound)
        {
            // Returns while navigation events are off, which is the state DisableInput leaves
            // during a press delay when disableInputDuringDelay is set. This means a second click
            // cannot start an overlapping press.
            if (!currentEventSystem.sendNavigationEvents)
            {
                return;
            }

            if (disableInputDuringDelay)
            {
                DisableInput();
            }

            if (playSound)
            {
                audioManager.PlaySfxUI(SfxCollectionID.MenuSfx, confirmSound);
            }

            StartCoroutine(ShowButtonPressASync());
        }
        #endregion

        #region 54cd579d-40ed-411e-87b8-7606a1cac080
        /// <summary>
        /// Runs the press. It sets isPressed so the select, hover and deselect handlers leave the
        /// label alone, hides the Image from raycasts, and starts blinking by toggling once and
        /// letting Update continue. After buttonPressTime it restores everything through
        /// EndButtonPress before invoking onDelayedButtonClick, so listeners see an idle button
        /// with input enabled.
        /// </summary>
        internal System.Collections.IEnumerator ShowButtonPressASync()
        {
            isPressed = true;
            DisableSelectableAsRaycastTarget();

            if (useBlinkingTextOnPress)
            {
                textMeshProMenuButtonFont.ToggleTextVisibility();
                isBlinking = true;
            }

            yield return new WaitForSeconds(buttonPressTime);

            EndButtonPress();

            if (onDelayedButtonClick != null)
            {
                onDelayedButtonClick.Invoke();
            }
        }

        /// <summary>
        /// Undoes the press. It stops blinking and reactivates the label object. It restores full
        /// alpha so a blink that ended mid-toggle does not leave the text hidden. It re-enables
        /// navigation and raycasts and clears isPressed last.
        /// </summary>
        private void EndButtonPress()
        {
            isBlinking = false;
            textMeshProMenuButtonFont.ShowText();
            textMeshProMenuButtonFont.ShowTextAlpha();
            EnableInput();
            EnableSelectableAsRaycastTarget();
            isPressed = false;
        }
        #endregion

        #region bb419b80-8568-470a-832b-9e729253748a
        /// <summary>
        /// Restores the plain font and colour. The original text replaces the extended one only
        /// when extension is enabled.
        /// </summary>
        private void OnHandleRemoveButtonHighlight()
        {
            DeHighlightText();
            if (extendLastCharacter)
            {
                RemoveExtendedCharacter();
            }
        }
        #endregion

        #region d93fbddb-abbd-4e8d-9c12-62c99ea96eff
        internal void DeHighlightText()
        {
            isHighlighted = false;
            textMeshProMenuButtonFont.DeHighlightText();
        }
        #endregion

        #region 6f50b930-8bbd-40cd-a40d-b78011e4ddde
        /// <summary>
        /// Stops a running extension animation so it cannot write a longer string back after the
        /// highlight is gone.
        /// </summary>
        private void RemoveExtendedCharacter()
        {
            SetOriginalText();
            if (useAnimatedExtensions && extendLastCharacterAnimationRoutine != null)
            {
                StopCoroutine(extendLastCharacterAnimationRoutine);
            }
        }
        #endregion

        #region 0d07fdf8-0725-46ec-934b-93d70b0b5eb4
        /// <summary>
        /// Animated mode keeps the coroutine handle so RemoveExtendedCharacter can stop it.
        /// Otherwise the longest variant is shown at once.
        /// </summary>
        private void ExtendLastCharacter()
        {
            if (useAnimatedExtensions)
            {
                extendLastCharacterAnimationRoutine = StartCoroutine(ShowLastCharacterExtensions());
            }
            else
            {
                textMeshProButton.text = extendedButtonText;
            }
        }
        #endregion

        #region 00c6c7d8-5cc9-465d-9b70-7dd29ad8d9bd
        /// <summary>
        /// Waits before each step. With 2 extensions at 0.165 s, 'Play' stays unchanged, then shows
        /// 'Playy' at 0.165 s and 'Playyy' at 0.33 s. The handle is cleared when the animation
        /// finishes.
        /// </summary>
        private System.Collections.IEnumerator ShowLastCharacterExtensions()
        {
            for (Int32 index = 0; index < extendedButtonTexts.Length; index++)
            {
                yield return new WaitForSeconds(extensionAnimationFrequency);

                textMeshProButton.text = extendedButtonTexts[index];
            }

            extendLastCharacterAnimationRoutine = null;
        }
        #endregion

        #region 9228077b-c597-4ec3-ac0d-d5a350635e3b
        private void SetOriginalText()
        {
            textMeshProButton.text = originalButtonText;
        }
        #endregion

        #region 05f4dca0-9964-4376-a95e-4e98354ed50d
        /// <summary>
        /// Appends the last character of originalButtonText the given number of times, so 'Yes'
        /// with 2 becomes 'Yesss'. It needs a non-empty original text.
        /// </summary>
        private String CreateExtendedButtonText(Int32 amountOfExtensions)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append(originalButtonText);
            for (Int32 i = 0; i < amountOfExtensions; i++)
            {
                stringBuilder.Append(originalButtonText[originalButtonText.Length - 1]);
            }

            return stringBuilder.ToString();
        }
        #endregion

        #region 53318f5d-8e44-45c7-ae66-8a75dc5f5300
        /// <summary>
        /// Builds one string per step, from 1 extra character up to amountOfExtensions, and keeps
        /// the longest as extendedButtonText. For 'No' and 2 this gives 'Noo' and 'Nooo'.
        /// </summary>
        private void CreateExtendedButtonTexts()
        {
            extendedButtonTexts = new String[amountOfExtensions];

            for (Int32 i = 0; i < extendedButtonTexts.Length; i++)
            {
                extendedButtonTexts[i] = CreateExtendedButtonText(i + 1);
            }

            extendedButtonText = extendedButtonTexts[amountOfExtensions - 1];
        }
        #endregion

        #region c8be9743-196c-4b6e-8741-f96a6cbf7c72
        private void SetExtendedText()
        {
            CreateExtendedButtonTexts();
            if (isHighlighted)
            {
                ExtendLastCharacter();
            }
            else
            {
                SetOriginalText();
            }
        }
        #endregion

        #region ae27b54b-865e-4155-a749-bfeda64ac034
        /// <summary>
        /// Turns off navigation events on the EventSystem cached in Awake, which affects every
        /// selectable it drives, not only this button.
        /// </summary>
        private void DisableInput()
        {
            currentEventSystem.sendNavigationEvents = false;
        }
        #endregion

        #region b57bd2a4-7051-4f8a-8f29-fee353cf0ffd
        private void EnableInput()
        {
            currentEventSystem.sendNavigationEvents = true;
        }
        #endregion

        #region 96f3aae7-5a4d-409e-9edc-e3b92d5a0138
        public bool UseDelayedButtonClick => useDelayedButtonClick;
        #endregion

        #region ea3deb40-f3f2-4acf-8cda-4ab41091b5e3
        public bool DisableInputDuringDelay => disableInputDuringDelay;
        #endregion

        #region 8d933c3e-90ee-41f8-a71d-1b5c4d3b5ccc
        public bool IsBlinking => isBlinking;
        #endregion

        #region 126d22cb-a3d3-40dc-a130-9abc39bca30e
        private bool HasLocalizationAddon => textMeshProLocalizationAddon != null;
        #endregion

        /// <summary>
        /// Inspector settings. amountOfBlinks and amountOfExtensions are divisors for intervals
        /// computed only in Awake, so changing them later does not update those intervals.
        /// </summary>
        public bool extendLastCharacter = true;
        public int amountOfExtensions = 2;
        public bool useAnimatedExtensions = true;
        public float totalExtensionAnimationTime = 0.33f;

        // Enabling this will add a button press delay to the OnClick Event of Button.cs
        public bool useDelayedButtonClick = true;

        public bool disableInputDuringDelay = true;
        public float buttonPressTime = 0.5f;
        public bool useBlinkingTextOnPress = true;
        public int amountOfBlinks = 3;
        public AudioClipID confirmSound = AudioClipID.confirm;

        /// <summary>
        /// Set to false by OnPointerEnter and OnMove, and reset to true on deselect and pointer
        /// exit.
        /// </summary>
        private bool playSoundOnSelect = true;
        private string originalButtonText = string.Empty;
        private string extendedButtonText = string.Empty;

        private TextMeshProMenuButtonFont textMeshProMenuButtonFont = null;
        private TMProLocalizationAddOn textMeshProLocalizationAddon = null;
        private TextMeshProUGUI textMeshProButton = null;
        private EventSystem currentEventSystem = null;
        private Coroutine extendLastCharacterAnimationRoutine = null;

        private AudioManager audioManager = null;

        public DelayedButtonClick onDelayedButtonClick;
        private string[] extendedButtonTexts = null;
        /// <summary>
        /// Together with isPressed, this gates the select, deselect, enter and exit handlers. While
        /// isPressed is true, the highlight state is frozen.
        /// </summary>
        private bool isHighlighted = false;
        private Single blinkFrequency = 0.0F;
        private Single extensionAnimationFrequency = 0.0F;
        private Boolean isBlinking = false;
        private Boolean isPressed = false;
        private Single blinkTime = 0.0F;
    }
}
