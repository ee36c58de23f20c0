/*
 * Shows dialogue lines with a typewriter reveal, optional black bars and sound, a continue marker
 * and an optional yes/no prompt. StartDialogue sets the current dialogue, shows the screen and
 * asks the dialogue for its line. SetLine fills the label and starts the TypeText coroutine, which
 * reveals one character at a time. When the reveal ends it sets allTextVisible and shows the
 * continue marker or the pending prompt. EndDialogue tears the screen down and at once starts
 * nextDialogue, so one queued dialogue follows another. Init must be called first, since it stores
 * the collaborators and hooks the language and controller listeners.
 */
using System.Collections;
using DG.Tweening;
using Rewired;

using TextMeshProText = TMPro.TextMeshProUGUI;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Reptile
{
    public class DialogueUI : MonoBehaviour
    {
        private const float BLACK_BARS_ANIMATION_DURATION = 0.25f;

        /// <summary>
        /// Wraps the speaker's localized name with a trailing colon.
        /// </summary>
        private const string CHARACTER_NAME_FORMAT = "{0}:";

        [SerializeField] private RectTransform dialogueScreen;
        [SerializeField] private RectTransform textBox;
        [SerializeField] private TextMeshProText characterNameText;
        [SerializeField] private GameObject characterNameTextContainer;
        [SerializeField] private TextMeshProText textLabel;
        [SerializeField] private YesNoPanel yesNoScreen;
        [SerializeField] private RectTransform continueButton;

        private DialogueBehaviour currentDialogue;
        /// <summary>
        /// Dialogue that EndDialogue starts when the current one ends; cleared afterwards so it
        /// runs once.
        /// </summary>
        internal DialogueBehaviour nextDialogue;

        private Coroutine typingTextCoroutine;

        /// <summary>
        /// Set only when TypeText finishes. It gates the continue marker and the yes/no prompt and
        /// is exposed as ReadyToResume.
        /// </summary>
        private bool allTextVisible;
        /// <summary>
        /// Pending yes/no request; the prompt appears once the text is fully revealed.
        /// </summary>
        private bool showPrompt;
        /// <summary>
        /// Dialogue type captured when the prompt was requested; it decides which SequenceHandler
        /// answer method the buttons call.
        /// </summary>
        private DialogueBehaviour.DialogueType action;
        /// <summary>
        /// Backs both CanBeSkipped and the continue marker's visibility, so when
        /// DetermineContinueButtonVisibility turns it off the dialogue also reports that it cannot
        /// be skipped.
        /// </summary>
        private bool showContinueButton;
        /// <summary>
        /// Set by FastForwardTypewriter and read by TypeText on its next step; SetLine clears it
        /// for each new line.
        /// </summary>
        private bool fastForwardTypewriter;

        private IGameTextLocalizer gameTextLocalizer;
        private UIManager uiManager;
        private EffectsUI effectsUI;
        private GameInput gameInput;

        public bool CanBeSkipped
        {
            get
            {
                return showContinueButton;
            }
            set
            {
                showContinueButton = value;
            }
        }

        public bool ReadyToResume
        {
            get
            {
                return allTextVisible;
            }
        }

        public bool isYesNoPromptEnabled
        {
            get
            {
                return yesNoScreen.IsEnabled;
            }
        }

        /// <summary>
        /// Activates this object but keeps the dialogue screen, continue marker, prompt and name
        /// hidden until a dialogue starts. OnDestroy removes the two listeners added here.
        /// </summary>
        public void Init(IGameTextLocalizer gameTextLocalizer, UIManager uiManager, GameInput gameInput)
        {
            this.gameTextLocalizer = gameTextLocalizer;
            this.uiManager = uiManager;
            this.gameInput = gameInput;
            this.effectsUI = uiManager.effects;

            gameObject.SetActive(true);

            dialogueScreen.gameObject.SetActive(false);
            continueButton.gameObject.SetActive(false);
            yesNoScreen.GetRoot().gameObject.SetActive(false);
            characterNameText.enabled = false;

            gameInput.ListenToLastActiveControllerChanged(OnLastActiveControllerChanged);
            gameTextLocalizer.OnLanguageChanged += OnLanguageChanged;
        }

        private void OnDestroy()
        {
            gameInput.StopListenToLastActiveControllerChanged(OnLastActiveControllerChanged);
            gameTextLocalizer.OnLanguageChanged -= OnLanguageChanged;
        }

        public bool IsDialogueUIActive()
        {
            return dialogueScreen.gameObject.activeInHierarchy;
        }

        public void ToggleDialogueUI(bool state)
        {
            // Skips SetActive when the screen already has the requested state.
            if (dialogueScreen.gameObject.activeInHierarchy == state) return;
            dialogueScreen.gameObject.SetActive(state);
        }

        /// <summary>
        /// Only records the request; EnableYesNoPrompt runs later from
        /// UpdateDialogueContinueInterface, once all the text is visible.
        /// </summary>
        public void RequestYesNoPrompt(DialogueBehaviour.DialogueType setAction)
        {
            this.showPrompt = true;
            action = setAction;
        }

        /// <summary>
        /// Returns early when the prompt is already shown, so the callbacks are not bound again.
        /// Both callbacks read the action field at the moment of the press.
        /// </summary>
        public void EnableYesNoPrompt()
        {
            if (yesNoScreen.IsEnabled)
            {
                return;
            }
            this.showPrompt = false;
            yesNoScreen.SetCallbacks(() => { OnButtonPressed(action, true); }, () => { OnButtonPressed(action, false); });
            Core.Instance.UIManager.ShowDialogueOptions(yesNoScreen);
        }

        /// <summary>
        /// Clears the pending request even when the prompt is not showing, so a prompt that was
        /// requested but not yet shown never appears.
        /// </summary>
        public void DisableYesNoPrompt()
        {
            showPrompt = false;
            if (!yesNoScreen.IsEnabled)
            {
                return;
            }
            yesNoScreen.ResetCallbacks();
            Core.Instance.UIManager.HideDialogueOptions();
        }

        public void FastForwardTypewriter()
        {
            fastForwardTypewriter = true;
        }

        /// <summary>
        /// Ends the current dialogue first, which hides the prompt and may start nextDialogue, then
        /// sends the answer to SequenceHandler by type. Any type other than the two checked goes to
        /// the generic handler.
        /// </summary>
        private void OnButtonPressed(DialogueBehaviour.DialogueType action, bool yesClicked)
        {
            if (IsShowingDialogue())
            {
                EndDialogue();
            }

            if (action == DialogueBehaviour.DialogueType.YES_NO_FOR_INVOKE_EVENT)
            {
                SequenceHandler.instance.AnswerYesNoInvokeEvent(yesClicked);
            }
            else if (action == DialogueBehaviour.DialogueType.YES_NO_INVOKE_OR_RESTART_ENCOUNTER)
            {
                SequenceHandler.instance.AnswerYesNoInvokeOrRestartEncounter(yesClicked);
            }
            else
            {
                SequenceHandler.instance.AnswerYesNoGeneric(yesClicked);
            }
        }

        /// <summary>
        /// Resets the reveal state and hides the continue marker before setting the new text, then
        /// restarts typing. Requires a current dialogue, because UpdateTextLabel reads its speaker.
        /// </summary>
        public void SetLine(string line)
        {
            currentLocalizationLine = line;
            textLabel.maxVisibleCharacters = 0;
            allTextVisible = false;
            fastForwardTypewriter = false;
            continueButton.gameObject.SetActive(false);
            UpdateTextLabel(currentLocalizationLine);
            UpdateDialogueContinueInterface();

            StopTypingText();
            // The previous coroutine is stopped first, so two typewriters never write to the same
            // label.
            typingTextCoroutine = StartCoroutine(TypeText());
        }

        public bool IsShowingDialogue()
        {
            return currentDialogue != null;
        }

        /// <summary>
        /// Passing null clears the current dialogue and does nothing else; EndDialogue relies on
        /// this when nextDialogue is empty.
        /// </summary>
        public void StartDialogue(DialogueBehaviour dialogue)
        {
            currentDialogue = dialogue;
            if (currentDialogue != null)
            {
                if (currentDialogue.showBars != DialogueBehaviour.ShowBarsType.Off)
                {
                    effectsUI.ShowBars(BLACK_BARS_ANIMATION_DURATION);
                }
                // Sound plays only for a clip id other than NONE and pre_start, through the
                // dialogue's own audio source when it has one.
                if (currentDialogue.sfxClip.audioClipId != AudioClipID.NONE && currentDialogue.sfxClip.audioClipId != AudioClipID.pre_start)
                {
                    if (currentDialogue.audioSource != null)
                    {
                        Core.Instance.AudioManager.PlaySfx(currentDialogue.sfxClip, currentDialogue.randomAudioClip, currentDialogue.indexOfAudioClip, currentDialogue.audioSource, currentDialogue.channel);
                    }
                    else
                    {
                        Core.Instance.AudioManager.PlaySfx(currentDialogue.sfxClip, currentDialogue.randomAudioClip, currentDialogue.indexOfAudioClip, currentDialogue.channel);
                    }

                }
                // Dialogues marked doNotPause get no continue marker.
                CanBeSkipped = !currentDialogue.doNotPause;

                ToggleDialogueUI(true);
                // The line is set before the prompt is requested; the prompt still waits, because
                // SetLine has just cleared allTextVisible.
                UpdateDialogueLocalization();

                // A speaker value of zero or less means no name is shown.
                characterNameText.enabled = currentDialogue.speakingCharacterName > 0;

                if (currentDialogue.dialogueType == DialogueBehaviour.DialogueType.YES_NO_INVOKE_OR_RESTART_ENCOUNTER
                    || currentDialogue.dialogueType == DialogueBehaviour.DialogueType.YES_NO_FOR_INVOKE_EVENT
                    || currentDialogue.dialogueType == DialogueBehaviour.DialogueType.YES_NO_GENERIC)
                {
                    RequestYesNoPrompt(currentDialogue.dialogueType);
                    // Yes/no dialogues pause the dialogue's director until an answer comes through
                    // OnButtonPressed.
                    SequenceHandler.PauseGraph(dialogue.director);
                }
            }
        }

        /// <summary>
        /// Clears the queued follow-up before ending, so nothing starts after this dialogue.
        /// </summary>
        public void AbortDialogue()
        {
            nextDialogue = null;
            EndDialogue();
        }

        public void EndDialogue()
        {
            // Bars are hidden here only in OnStartOnly mode; other modes that are not Off leave
            // them up.
            if (currentDialogue != null && currentDialogue.showBars == DialogueBehaviour.ShowBarsType.OnStartOnly && effectsUI != null)
            {
                effectsUI.HideBars(BLACK_BARS_ANIMATION_DURATION);
            }

            StopTypingText();

            ToggleDialogueUI(false);
            DisableYesNoPrompt();
            // Starts the queued dialogue, or clears currentDialogue when nextDialogue is null.
            StartDialogue(nextDialogue);
            // Cleared after the start, so the same dialogue does not chain into itself at the next
            // end.
            nextDialogue = null;
        }

        public void StopTypingText()
        {
            if (typingTextCoroutine != null)
            {
                StopCoroutine(typingTextCoroutine);
            }
        }

        /// <summary>
        /// The name container is shown only for a positive speaker value. After the text is set,
        /// the UI manager applies its localization settings to the label.
        /// </summary>
        private void UpdateTextLabel(string line)
        {
            if (currentDialogue.speakingCharacterName > 0)
            {
                characterNameText.text = string.Format(CHARACTER_NAME_FORMAT, gameTextLocalizer.GetCharacterName(currentDialogue.speakingCharacterName));
                characterNameTextContainer.SetActive(true);
            }
            else
            {
                characterNameText.text = string.Empty;
                characterNameTextContainer.SetActive(false);
            }

            textLabel.text = line;
            uiManager.SetLocalizationValueOnDialogueText(textLabel, gameTextLocalizer);
        }

        /// <summary>
        /// Reveals characters by raising maxVisibleCharacters, waiting 0.02 seconds per step, so a
        /// 50-character line takes about one second unless it is fast-forwarded.
        /// </summary>
        private IEnumerator TypeText()
        {
            // Wait for font resize
            yield return null;

            // Assign alignment based on line count (fix for aligning feature in legacy dialogue)
            if (textLabel.textInfo.lineCount > 1)
            {
                // More than one line aligns to the top; a single line is centred vertically.
                textLabel.verticalAlignment = TMPro.VerticalAlignmentOptions.Top;
            }
            else
            {
                textLabel.verticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
            }

            // Start typing
            int characterCount = textLabel.textInfo.characterCount;
            // characterCount is read after the one-frame wait so it reflects the new text; an
            // empty line skips the loop and counts as fully visible at once.
            int typedCount = 0;
            Core coreInstance = Core.Instance;
            while (typedCount < characterCount)
            {
                // Wait while the game is paused
                if (coreInstance.IsCorePaused)
                {
                    // While the game is paused the reveal stops where it is instead of running on
                    // in the background.
                    yield return new WaitUntil(() => { return !coreInstance.IsCorePaused; });
                }

                textLabel.maxVisibleCharacters = ++typedCount;

                if (fastForwardTypewriter)
                {
                    // The current step still adds one character before the loop breaks; the rest
                    // are revealed just below.
                    break;
                }

                yield return new WaitForSeconds(0.02f);
            }

            if (fastForwardTypewriter)
            {
                textLabel.maxVisibleCharacters = characterCount;
                // wait briefly before showing buttons etc so button-pressing that caused this doesn't
                // immediately trigger some other action
                yield return new WaitForSeconds(0.02f);
            }

            // Set last, so ReadyToResume becomes true only after the final wait.
            allTextVisible = true;
            UpdateDialogueContinueInterface();
        }

        /// <summary>
        /// Does nothing until the text is fully revealed; then it updates the continue marker and
        /// shows any pending prompt.
        /// </summary>
        private void UpdateDialogueContinueInterface()
        {
            if (!allTextVisible) return;

            DetermineContinueButtonVisibility();

            if (showPrompt)
            {
                EnableYesNoPrompt();
            }
        }

        /// <summary>
        /// While a prompt is pending or shown the continue marker is switched off, and
        /// showContinueButton stays false afterwards.
        /// </summary>
        private void DetermineContinueButtonVisibility()
        {
            if (showPrompt || yesNoScreen.IsEnabled || !allTextVisible)
            {
                showContinueButton = false;
            }

            continueButton.gameObject.SetActive(showContinueButton);
        }

        /// <summary>
        /// Re-applies the current line's text without restarting the typewriter, so characters
        /// already revealed stay visible.
        /// </summary>
        private void OnLastActiveControllerChanged(int playerid, ControllerType controllerType)
        {
            // Do nothing when the UI is not active
            if (!dialogueScreen.gameObject.activeSelf)
            {
                return;
            }

            // Refresh the line
            UpdateTextLabel(currentLocalizationLine);

            // Fired when showing the continue interface
            if (allTextVisible)
            {
                UpdateDialogueContinueInterface();
            }
        }

        /// <summary>
        /// A language change restarts the current line from the beginning through SetLine.
        /// </summary>
        private void OnLanguageChanged(IGameTextLocalizer localizer)
        {
            UpdateDialogueLocalization();
        }

        private void UpdateDialogueLocalization()
        {
            if (currentDialogue == null)
            {
                return;
            }

            // The dialogue supplies its own line, and SetLine then restarts the reveal.
            string lineToSet = currentDialogue.GetLineToSet();
            SetLine(lineToSet);
        }

        /// <summary>
        /// Last line passed to SetLine, kept so a controller change can apply it again.
        /// </summary>
        private string currentLocalizationLine = "";
    }
}
