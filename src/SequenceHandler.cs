/*
 * Runs Timeline cutscenes while acting as a menu controller that owns the player's state around
 * them. StartEnteringSequence stores per-sequence options, stops any sequence already running, and
 * then either enters at once or fades to black through EnterSequenceRoutine, disabling the player
 * and playing the director. While player.sequenceState is IN_SEQUENCE, UpdateSequenceHandler
 * handles dialogue advancing and a fade-in skip prompt, and starts ExitSequenceRoutine near the
 * end or after skip is held long enough. Exit fades out, stops the director, and hands control to
 * the owning event, progress object or battle, or otherwise back to the player. Init must run
 * first, because it fills the shared references and subscribes to Core's pause events, which
 * OnDestroy removes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Reptile
{
    public class SequenceHandler : AMenuController
    {
        /// <summary>
        /// Caches the core services and the current player once; every later member uses these
        /// references.
        /// </summary>
        public void Init()
        {
            SequenceHandler.instance = this;
            allowMouseInput = false;
            gameInput = Core.Instance.GameInput;
            uIManager = Core.Instance.UIManager;
            audioManager = Core.Instance.AudioManager;
            baseModule = Core.Instance.BaseModule;
            player = WorldHandler.instance.GetCurrentPlayer();
            Core.OnCoreUpdatePaused += this.OnCoreUpdatePaused;
            Core.OnCoreUpdateUnPaused += this.OnCoreUpdateUnPaused;
        }

        /// <summary>
        /// Does nothing unless the player is IN_SEQUENCE, so no input is read during entering,
        /// exiting or outside a sequence.
        /// </summary>
        public void UpdateSequenceHandler()
        {
            if (player.sequenceState == SequenceState.IN_SEQUENCE)
            {
                DialogueUI dialogueUI = uIManager.dialogueUI;
                // Input counts only while this controller is on the menu stack (IsEnabled) and
                // exit is not disabled, and only on the frame button id 2 is newly pressed.
                bool advancePressed = IsEnabled && !disabledExit && gameInput.GetButtonNew(2, 0);
                if (advancePressed && dialogueUI.CanBeSkipped && !dialogueUI.isYesNoPromptEnabled)
                {
                    // When the dialogue is ready, the press resumes the paused playable and closes
                    // the dialogue. Otherwise it only completes the typewriter text, so it takes a
                    // second press to resume.
                    if (dialogueUI.ReadyToResume)
                    {
                        ResumeSequence();
                        if (dialogueUI.IsShowingDialogue())
                        {
                            Core.Instance.AudioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.dialogueconfirm, 0f);
                        }

                        dialogueUI.EndDialogue();
                    }
                    else
                    {
                        FastForwardTypewriter();
                    }
                }

                // The skip prompt works as a small state machine. It stays inert for the first 0.5
                // s after playback starts (skipStartTimer is reset in SetFullyInSequence), and
                // WAIT_FOR_FADE blocks any new fade until the running tween's callback sets the
                // next state.
                if (skipTextActiveState != SkipState.NOT_SKIPPABLE && !dialogueUI.isYesNoPromptEnabled)
                {
                    EffectsUI effects = uIManager.effects;
                    float deltaTime = Core.dt;
                    bool skipHeld = IsEnabled && gameInput.GetButtonHeld(64, 0);
                    if (skipStartTimer >= 0.5f)
                    {
                        if (skipTextActiveState == SkipState.TEXT_ACTIVE)
                        {
                            skipTextTimer += deltaTime;
                            // The prompt fades out once it has been shown for 1.5 s with skip not
                            // held. Holding skip keeps skipTextTimer at 0, so the prompt stays up
                            // while the button is held.
                            if (skipTextTimer > 1.5f && skipTimer == 0f)
                            {
                                effects.FadeSkipOut(skipFadeDuration, UpdateType.Manual).onComplete += delegate ()
                                {
                                    skipTextActiveState = SkipState.IDLE;
                                };
                                skipTextActiveState = SkipState.WAIT_FOR_FADE;
                                skipTextTimer = 0f;
                            }
                        }
                        else if (skipTextActiveState == SkipState.IDLE && !advancePressed)
                        {
                            // From IDLE, holding button id 64 or 4 brings the prompt in, except on
                            // a frame where the dialogue advance was pressed.
                            if (gameInput.GetButtonHeld(64, 0) || gameInput.GetButtonHeld(4, 0))
                            {
                                effects.FadeSkipIn(skipFadeDuration, UpdateType.Manual).onComplete += delegate ()
                                {
                                    skipTextActiveState = SkipState.TEXT_ACTIVE;
                                };
                                skipTextActiveState = SkipState.WAIT_FOR_FADE;
                            }
                        }
                    }

                    // skipTimer only grows while skip is held continuously after the start window,
                    // and it resets to 0 on release. With skipThreshold 0.4 at 60 fps, about 24
                    // held frames trigger the exit.
                    skipStartTimer += deltaTime;
                    if (skipHeld && skipStartTimer >= 0.5f)
                    {
                        skipTimer += deltaTime;
                        skipTextTimer = 0f;
                    }
                    else
                    {
                        skipTimer = 0f;
                    }
                }

                // The stored coroutine handle makes the exit start only once. The exit begins
                // fadeDuration before the end, so the fade to black finishes as the sequence does:
                // with duration 10 and fadeDuration 0.4, it triggers at time 9.6.
                if (exitSequenceRoutine == null && !disabledExit)
                {
                    if (sequence.time >= sequence.duration - fadeDuration || this.skipTimer >= this.skipThreshold)
                    {
                        exitSequenceRoutine = StartCoroutine(ExitSequenceRoutine());
                    }
                }
            }
        }

        /// <summary>
        /// Starts the exit routine directly, without the timing checks or the disabledExit check in
        /// UpdateSequenceHandler, and replaces the stored handle.
        /// </summary>
        public void ExitCurrentSequence()
        {
            exitSequenceRoutine = StartCoroutine(ExitSequenceRoutine());
        }

        /// <summary>
        /// Freezes playback while Core is paused, either through FixedFramerateSequence or by
        /// setting the root playable's speed to 0. Nothing happens during a yes/no prompt or while
        /// exit is disabled.
        /// </summary>
        private void OnCoreUpdatePaused()
        {
            if (sequence != null && !uIManager.dialogueUI.isYesNoPromptEnabled && !disabledExit)
            {
                FixedFramerateSequence framerateSequence = sequence.GetComponent<FixedFramerateSequence>();
                if (framerateSequence != null)
                {
                    framerateSequence.Pause();
                    return;
                }

                if (sequence.playableGraph.IsValid())
                {
                    sequence.playableGraph.GetRootPlayable(0).SetSpeed(0.0);
                }
            }
        }

        /// <summary>
        /// Speed is restored only when no dialogue is active or the active one cannot be skipped. A
        /// skippable dialogue stays paused until the player advances it, which calls
        /// ResumeSequence.
        /// </summary>
        private void OnCoreUpdateUnPaused()
        {
            if (sequence != null && !uIManager.dialogueUI.isYesNoPromptEnabled && !disabledExit)
            {
                FixedFramerateSequence framerateSequence = sequence.GetComponent<FixedFramerateSequence>();
                if (framerateSequence != null)
                {
                    framerateSequence.Resume();
                    return;
                }

                if (sequence.playableGraph.IsValid())
                {
                    DialogueUI dialogueUI = uIManager.dialogueUI;
                    if (dialogueUI != null)
                    {
                        bool dialogueActive = dialogueUI.IsDialogueUIActive();
                        if (!dialogueActive || (dialogueActive && !dialogueUI.CanBeSkipped))
                        {
                            sequence.playableGraph.GetRootPlayable(0).SetSpeed(1.0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// PRE_ENTERING counts as in-sequence for IsInSequence, but StartEnteringSequence does not
        /// treat it as a running sequence to stop.
        /// </summary>
        public void SetPreEnteringSequence()
        {
            player.sequenceState = SequenceState.PRE_ENTERING;
        }

        public void StartEnteringSequence(PlayableDirector setSequence, GameplayEvent setGameplayEvent = null, bool setHidePlayer = true, bool setInterruptPlayer = true, bool instantly = false, bool setPausePlayer = false, bool setAllowPhoneOnAfterSequence = true, ProgressObject setProgressObject = null, bool skippable = true, bool lowerVolumeDuringSequence = false, Battle setBattle = null, bool disabledExitOnInput = false)
        {
            sequenceOverwritten = false;
            // A sequence already past PRE_ENTERING is stopped and marked as overwritten, so
            // SetPartiallyInSequence does not disable the player a second time.
            if (IsInSequence() && player.sequenceState != SequenceState.PRE_ENTERING)
            {
                FixedFramerateSequence component = sequence.gameObject.GetComponent<FixedFramerateSequence>();
                if (component != null)
                {
                    component.Stop();
                }
                else
                {
                    sequence.Stop();
                }

                sequenceOverwritten = true;
            }

            // Character select forces the routine path, because EnterSequenceRoutine waits for
            // that ability to end.
            if (player.ability == player.characterSelectAbility)
            {
                instantly = false;
            }

            sequence = setSequence;
            skipTimer = 0f;
            skipTextActiveState = (skippable ? SkipState.IDLE : SkipState.NOT_SKIPPABLE);
            skipTextTimer = 0f;
            isBusy = true;
            invokeExitSequenceEvent = true;
            restartCurrentEncounter = false;
            gameplayEvent = setGameplayEvent;
            progressObject = setProgressObject;
            hidePlayer = setHidePlayer;
            interruptPlayer = setInterruptPlayer;
            pausePlayer = setPausePlayer;
            allowPhoneOnAfterSequence = setAllowPhoneOnAfterSequence;
            battle = setBattle;
            // Evaluates true only when lowerVolumeDuringSequence is true and lowerVolume was
            // false. Trace: false and true give true, true and true give false, and any case with
            // false as the argument gives false.
            lowerVolume = (!(lowerVolume == lowerVolumeDuringSequence) && lowerVolumeDuringSequence);
            disabledExit = disabledExitOnInput;
            audioManager.PauseAllGameplayLoopingSfx();
            audioManager.ClearAllGameplayLoopingSfx();
            if (uIManager.IsShowingAnyMenu)
            {
                uIManager.PopAllMenusInstant();
            }

            // The instant path applies both state steps in the same call, with no fades or waits.
            if (instantly)
            {
                SetInSequenceImmediate();
                return;
            }

            StartCoroutine(EnterSequenceRoutine());
        }

        /// <summary>
        /// Waits for the graffiti game and character select to finish, and stops dancing outright.
        /// It then blocks input, tears down player state, fades to black over 0.4 s, starts the
        /// sequence, holds black for shutDuration, and fades back open with the letterbox bars.
        /// </summary>
        private IEnumerator EnterSequenceRoutine()
        {
            player.sequenceState = SequenceState.ENTERING;
            if (player.inGraffitiGame)
            {
                yield return new WaitUntil(() => !player.inGraffitiGame);
            }

            if (player.ability == player.characterSelectAbility)
            {
                yield return new WaitUntil(() => !(player.ability == player.characterSelectAbility));
            }
            else if (player.ability == player.danceAbility)
            {
                player.StopCurrentAbility();
            }

            player.userInputEnabled = false;
            player.phone.AllowPhone(false, false, false);
            SetPartiallyInSequence();
            yield return uIManager.effects.FadeToBlack(fadeDuration).WaitForCompletion();
            SetFullyInSequence();
            yield return new WaitForSeconds(shutDuration);
            uIManager.effects.FadeOpen(fadeDuration);
            uIManager.effects.ShowVerticalBars();
            yield break;
        }

        /// <summary>
        /// Runs before the screen goes black, so the player stops and loses props and pickup
        /// visuals before the cutscene starts.
        /// </summary>
        private void SetPartiallyInSequence()
        {
            player.FlushInput();
            if (interruptPlayer)
            {
                player.CompletelyStop();
            }

            if (pausePlayer)
            {
                player.PauseForSequence(true);
            }

            player.StopHoldProps();
            player.DestroyPickupVisuals();
            player.phone.AllowPhone(false, false, false);
            if (!sequenceOverwritten)
            {
                player.DisablePlayer();
            }

            if (lowerVolume)
            {
                audioManager.StartTemporarilyLowerVolume(this);
            }
        }

        /// <summary>
        /// Every owner that is set is notified on entry, whereas exit notifies only the first.
        /// Unity's object truth test also treats destroyed owners as absent.
        /// </summary>
        private void SetFullyInSequence()
        {
            player.sequenceState = SequenceState.IN_SEQUENCE;
            if (gameplayEvent)
            {
                gameplayEvent.EnterSequence(sequence);
            }

            if (battle)
            {
                battle.EnterSequence(sequence);
            }

            if (progressObject)
            {
                progressObject.EnterSequence(sequence);
            }

            if (hidePlayer)
            {
                player.HideForSequence(true);
            }

            bool usePhone = false;
            if (progressObject != null)
            {
                usePhone = (progressObject.usePhone != (int)SequenceUsePhone.NONE);
            }

            player.phone.SetAllCamerasForSequenceEnter(usePhone);
            // Controller maps are switched to map 1 for player 0 while the sequence runs;
            // LetPlayerExitSequence or the stage manager restores gameplay input.
            gameInput.DisableAllControllerMaps(0);
            gameInput.EnableControllerMap(1, 0);
            // Pushing itself onto the menu stack is what makes IsEnabled true, and
            // UpdateSequenceHandler needs that to accept input.
            if (!IsEnabled)
            {
                uIManager.PushNewMenuInstant(this);
            }

            player.ui.gameObject.SetActive(false);
            // The director object must be active before the visuals are swapped and playback
            // starts.
            sequence.gameObject.SetActive(true);
            ReplacePlayerVisualsInCutscene();
            ReplaceMaterialsOnCharactersInCutscene();
            FixedFramerateSequence component = sequence.gameObject.GetComponent<FixedFramerateSequence>();
            if (component != null)
            {
                component.Play();
            }
            else
            {
                sequence.Play();
            }

            skipStartTimer = 0f;
        }

        /// <summary>
        /// If the screen is not already clear, it opens instantly and shows the bars so the
        /// cutscene is visible at once.
        /// </summary>
        private void SetInSequenceImmediate()
        {
            EffectsUI effects = uIManager.effects;
            if (!effects.IsFadedToColor(EffectsUI.niceClear))
            {
                effects.FadeOpen(0f);
                effects.ShowVerticalBars();
            }

            SetPartiallyInSequence();
            SetFullyInSequence();
        }

        /// <summary>
        /// Replaces a placeholder child named "CutscenePlayerVisuals" with a copy of the current
        /// player's visuals set to on-foot. The copy takes the placeholder's names, parent, pose
        /// and animator controller, and timeline tracks bound to the placeholder are rebound to it.
        /// Sequences without the placeholder are left unchanged.
        /// </summary>
        private void ReplacePlayerVisualsInCutscene()
        {
            Transform sequenceCharacters = sequence.transform.FindRecursive("CutscenePlayerVisuals");
            if (sequenceCharacters != null)
            {
                GameObject playerVisualsCopy = UnityEngine.Object.Instantiate<GameObject>(WorldHandler.instance.GetCurrentPlayer().visualTf.gameObject);
                CharacterVisual copyVisual = playerVisualsCopy.GetComponent<CharacterVisual>();
                copyVisual.SetMoveStyleVisualAnim(player, MoveStyle.ON_FOOT, null);
                copyVisual.SetMoveStyleVisualProps(player, MoveStyle.ON_FOOT, false);
                GameObject characterObject = copyVisual.characterObject;
                GameObject placeholderObject = sequenceCharacters.gameObject;
                playerVisualsCopy.name = placeholderObject.name;
                characterObject.name = placeholderObject.GetComponent<CharacterVisual>().characterObject.name;
                playerVisualsCopy.transform.parent = placeholderObject.transform.parent;
                playerVisualsCopy.transform.position = placeholderObject.transform.position;
                playerVisualsCopy.transform.rotation = placeholderObject.transform.rotation;
                RuntimeAnimatorController controller = placeholderObject.GetComponent<CharacterVisual>().characterObject.GetComponent<Animator>().runtimeAnimatorController;
                Animator cutscenePlayerAnimator = characterObject.GetComponent<Animator>();
                cutscenePlayerAnimator.runtimeAnimatorController = controller;
                // AlwaysAnimate keeps the copy animating even when it is off-screen.
                cutscenePlayerAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                LookAtIKComponent lookAtIKTrack = characterObject.AddComponent<LookAtIKComponent>();
                IEnumerator<PlayableBinding> enumerator = sequence.playableAsset.outputs.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    UnityEngine.Object allRetargets = enumerator.Current.sourceObject;
                    // Unity's object truth test skips outputs that have no bound object.
                    if (sequence.GetGenericBinding(allRetargets))
                    {
                        string name = sequence.GetGenericBinding(allRetargets).name;
                        if (name == "CharacterObject")
                        {
                            if (allRetargets is AnimationTrack)
                            {
                                sequence.SetGenericBinding(allRetargets, cutscenePlayerAnimator);
                            }
                            else if (allRetargets is LookAtIKTrack)
                            {
                                sequence.SetGenericBinding(allRetargets, lookAtIKTrack);
                            }
                            else
                            {
                                sequence.SetGenericBinding(allRetargets, characterObject.gameObject);
                            }
                        }

                        if (name == "CutscenePlayerVisuals")
                        {
                            // Animator tracks on the root get a newly added Animator on the copy;
                            // other output types bind the copy's GameObject.
                            if (typeof(Animator).IsAssignableFrom(enumerator.Current.outputTargetType))
                            {
                                Animator addedAnimator = playerVisualsCopy.AddComponent<Animator>();
                                addedAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                                sequence.SetGenericBinding(allRetargets, addedAnimator);
                            }
                            else
                            {
                                sequence.SetGenericBinding(allRetargets, playerVisualsCopy);
                            }
                        }
                    }
                }

                // Unity destroys the placeholder at the end of the frame; its controller and names
                // were already read above.
                GameObject.Destroy(placeholderObject);
            }
        }

        /// <summary>
        /// Applies each character's saved outfit material to every outfit-swappable character under
        /// the sequence, including inactive ones.
        /// </summary>
        private void ReplaceMaterialsOnCharactersInCutscene()
        {
            OutfitSwappableCharacter[] componentsInChildren = sequence.transform.GetComponentsInChildren<OutfitSwappableCharacter>(true);
            if (componentsInChildren.Length != 0)
            {
                for (int i = 0; i < componentsInChildren.Length; i++)
                {
                    int outfit = Core.Instance.SaveManager.CurrentSaveSlot.GetCharacterProgress(componentsInChildren[i].Character).outfit;
                    Material material = player.CharacterConstructor.CreateCharacterMaterial(componentsInChildren[i].Character, outfit);
                    componentsInChildren[i].SetMaterialAndOutfit(material, outfit);
                }
            }
        }

        /// <summary>
        /// Setting EXITING stops UpdateSequenceHandler from reading input during the fade.
        /// </summary>
        private IEnumerator ExitSequenceRoutine()
        {
            player.sequenceState = SequenceState.EXITING;
            Core coreInstance = Core.Instance;
            EffectsUI effectsUI = uIManager.effects;
            skipTextActiveState = SkipState.EXITING_SEQUENCE;
            effectsUI.FadeSkipOut(skipFadeDuration, UpdateType.Manual);
            double deltaTime = (double)Time.deltaTime;
            // The fade uses whatever playback time is left, less one frame, capped at
            // fadeDuration, and the rest of fadeDuration is spent holding black. For example,
            // duration 10, time 9.8 and a frame of 0.02 give a 0.18 s fade and 0.22 s of black. A
            // skip at time 3 gives a 0.4 s fade and no hold.
            float fadeSeconds = Mathf.Clamp((float)(sequence.duration - (sequence.time + deltaTime)), 0f, fadeDuration);
            float stayBlackSeconds = fadeDuration - fadeSeconds;
            Tween fadeOutTween = effectsUI.FadeToBlack(fadeSeconds);
            yield return fadeOutTween.WaitForCompletion();
            yield return new WaitForSeconds(stayBlackSeconds);
            SetExitSequence();
            yield return new WaitForSeconds(shutDuration);
            // If another sequence started during the wait, it owns the screen, so fading open and
            // clearing isBusy are skipped.
            yield return new WaitWhile(() => coreInstance.IsCorePaused);
            if (!IsInSequence())
            {
                effectsUI.FadeOpen(fadeDuration);
                isBusy = false;
                effectsUI.HideVerticalBars();
            }

            // Clearing the handle lets UpdateSequenceHandler start an exit for the next sequence.
            exitSequenceRoutine = null;
            yield break;
        }

        /// <summary>
        /// Reverses the entry steps in roughly the opposite order, then hands off to one owner.
        /// </summary>
        private void SetExitSequence()
        {
            if (hidePlayer)
            {
                player.HideForSequence(false);
            }

            if (pausePlayer)
            {
                player.PauseForSequence(false);
            }

            if (lowerVolume || (audioManager.IsVolumeLowered && !IsInSequence()))
            {
                lowerVolume = false;
                audioManager.StopTemporarilyLowerVolume(this);
            }

            player.sequenceState = SequenceState.NONE;
            player.RecheckLoopingSounds();
            // Rewinding to 0 before stopping makes the next play of this director start from the
            // beginning.
            sequence.time = 0.0;
            FixedFramerateSequence component = sequence.gameObject.GetComponent<FixedFramerateSequence>();
            if (component != null)
            {
                component.Stop();
            }
            else
            {
                sequence.Stop();
            }

            // Turns off the current camera when it is not the player's gameplay camera.
            WorldHandler instance = WorldHandler.instance;
            if (instance)
            {
                Player currentPlayer = instance.GetCurrentPlayer();
                if (currentPlayer != null)
                {
                    GameplayCamera gameplayCamera = currentPlayer.cam;
                    if (gameplayCamera != null && instance.CurrentCamera != gameplayCamera.cam)
                    {
                        instance.CurrentCamera.enabled = false;
                    }
                }
            }

            sequence.gameObject.SetActive(false);
            uIManager.AbsolutePopIfPresent(this);
            if (uIManager.dialogueUI.IsShowingDialogue())
            {
                uIManager.dialogueUI.AbortDialogue();
            }

            // Only the first owner set, in the order event, progress object, battle, is told about
            // the exit. The handler calls LetPlayerExitSequence itself only when none of them is
            // set.
            if (gameplayEvent)
            {
                gameplayEvent.ExitSequence(sequence, invokeExitSequenceEvent, restartCurrentEncounter);
                return;
            }

            if (progressObject)
            {
                progressObject.ExitSequence(sequence, invokeExitSequenceEvent, restartCurrentEncounter);
                return;
            }

            if (battle)
            {
                battle.ExitSequence(sequence);
                return;
            }

            LetPlayerExitSequence();
        }

        /// <summary>
        /// The answer decides whether the exit event is invoked, and then playback resumes.
        /// </summary>
        public void AnswerYesNoInvokeEvent(bool answer)
        {
            answeredYes = answer;
            this.invokeExitSequenceEvent = answer;
            ResumeSequence();
        }

        /// <summary>
        /// Answering no asks the owner to restart the current encounter instead of invoking its
        /// exit event.
        /// </summary>
        public void AnswerYesNoInvokeOrRestartEncounter(bool answer)
        {
            answeredYes = answer;
            this.invokeExitSequenceEvent = answer;
            restartCurrentEncounter = !answer;
            ResumeSequence();
        }

        public void AnswerYesNoGeneric(bool answer)
        {
            answeredYes = answer;
            ResumeSequence();
        }

        private void FastForwardTypewriter()
        {
            uIManager.dialogueUI.FastForwardTypewriter();
        }

        /// <summary>
        /// Works on any director passed in, using the same two pause paths as the instance methods.
        /// </summary>
        public static void PauseGraph(PlayableDirector director)
        {
            FixedFramerateSequence component = director.GetComponent<FixedFramerateSequence>();
            if (component != null)
            {
                component.Pause();
                return;
            }

            director.playableGraph.GetRootPlayable(0).SetSpeed(0.0);
        }

        public void ResumeSequence()
        {
            FixedFramerateSequence component = sequence.gameObject.GetComponent<FixedFramerateSequence>();
            if (component != null)
            {
                component.Resume();
                return;
            }

            sequence.playableGraph.GetRootPlayable(0).SetSpeed(1.0);
        }

        /// <summary>
        /// Restores input, UI, cameras and the phone (using allowPhoneOnAfterSequence). Stage input
        /// is restored only when no menu is open and the game is in a stage.
        /// </summary>
        public void LetPlayerExitSequence()
        {
            player.userInputEnabled = true;
            player.ui.gameObject.SetActive(true);
            player.phone.SetAllCamerasForSequenceExit();
            player.phone.AllowPhone(true, false, allowPhoneOnAfterSequence);
            player.EnablePlayer(false);
            if (!uIManager.IsShowingAnyMenu && baseModule.IsPlayingInStage)
            {
                baseModule.StageManager.RestoreCurrentPlayerInput();
            }
        }

        /// <summary>
        /// Any state other than NONE counts, including PRE_ENTERING and EXITING.
        /// </summary>
        public bool IsInSequence()
        {
            return player.sequenceState != SequenceState.NONE;
        }

        /// <summary>
        /// ENTERING is not a transition here; only PRE_ENTERING and EXITING are.
        /// </summary>
        public bool IsInSequenceTransition()
        {
            return player.sequenceState == SequenceState.PRE_ENTERING || player.sequenceState == SequenceState.EXITING;
        }

        /// <summary>
        /// Removing the subscriptions stops Core's static pause events from calling into this
        /// destroyed handler.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (Core.Instance != null && uIManager != null)
            {
                uIManager.AbsolutePopIfPresent(this);
            }

            audioManager = null;
            uIManager = null;
            gameInput = null;
            player = null;
            SequenceHandler.instance = null;
            Core.OnCoreUpdatePaused -= this.OnCoreUpdatePaused;
            Core.OnCoreUpdateUnPaused -= this.OnCoreUpdateUnPaused;
        }

        public override GameObject GetFirstFocusGameObject()
        {
            return null;
        }

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }

        /// <summary>
        /// The active sequence object serves as this menu's root; the result is null before any
        /// sequence is set.
        /// </summary>
        public override GameObject GetRoot()
        {
            if (sequence != null)
            {
                return this.sequence.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Set in Init and cleared in OnDestroy.
        /// </summary>
        public static SequenceHandler instance;

        private GameplayEvent gameplayEvent;

        private ProgressObject progressObject;

        private Battle battle;

        internal bool answeredYes;

        internal bool invokeExitSequenceEvent = true;

        internal bool allowPhoneOnAfterSequence;

        internal bool restartCurrentEncounter;

        /// <summary>
        /// Used for the entry and exit fades and as the early-exit margin before a sequence ends.
        /// </summary>
        private float fadeDuration = 0.4f;

        /// <summary>
        /// Seconds held on black after the sequence starts or stops.
        /// </summary>
        internal float shutDuration = 0.2f;

        private float skipFadeDuration = 0.3f;

        /// <summary>
        /// Seconds skip must be held, after the 0.5 s start window, to end the sequence.
        /// </summary>
        private float skipThreshold = 0.4f;

        internal bool isBusy;

        internal PlayableDirector sequence;

        private bool hidePlayer;

        private bool pausePlayer;

        private bool interruptPlayer;

        /// <summary>
        /// Non-null while an exit is running, which blocks a second automatic exit.
        /// </summary>
        private Coroutine exitSequenceRoutine;

        private Coroutine volumeCoroutine;

        internal SkipState skipTextActiveState = SkipState.IDLE;

        internal bool disabledExit;

        /// <summary>
        /// Seconds since playback began; gates the skip prompt and skip input.
        /// </summary>
        private float skipStartTimer;

        private float skipTimer;

        /// <summary>
        /// True when this entry replaced a running sequence, so the player is already disabled.
        /// </summary>
        private bool sequenceOverwritten;

        private float skipTextTimer;

        private bool lowerVolume;

        private Player player;

        private GameInput gameInput;

        private AudioManager audioManager;

        private BaseModule baseModule;

        /// <summary>
        /// States of the skip prompt; NOT_SKIPPABLE disables the whole skip block in
        /// UpdateSequenceHandler.
        /// </summary>
        internal enum SkipState
        {
            NOT_SKIPPABLE,
            IDLE,
            WAIT_FOR_FADE,
            TEXT_ACTIVE,
            EXITING_SEQUENCE
        }
    }
}
