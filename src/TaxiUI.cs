/*
 * Taxi travel menu with one button per stage in stagesToShow. A stage is labelled with its name
 * once its taxi has been found, and with "???" before that. Init clones the first button for every
 * other stage, and Show stores the calling NPC and taxi behaviour and pushes the menu onto the UI
 * manager. Activate labels the buttons and links their navigation. Choosing a stage or cancelling
 * flickers the button, wires the NPC's dialogue end events into a chain and exits the menu. For
 * travel, the chain ends in TeleportToStage, which switches stage and starts the post-load
 * dialogue on the first Taxi found in the new stage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Reptile;
using Reptile.Phone;
using Rewired;

namespace Reptile
{
    public class TaxiUI : MonoBehaviour, IUIMenuController, IUIElement, IMenuAnimationTransitionController
    {
        
        [SerializeField] private GameObject firstButton = null;
        [SerializeField] private MenuTimelineButton cancelButton = null;
        /// <summary>
        /// Alpha for buttons that cannot be selected, 85/255 or about 0.33, passed to every button
        /// through SetButtonVariables.
        /// </summary>
        [SerializeField] private float nonSelectableAlphaValue = 85f / 255f;
        [SerializeField] private GameFontType normalGameFontType;
        [SerializeField] private GameFontType selectedGameFontType;
        
        private MenuTimelineButton[] buttons;
        private TMProLocalizationAddOn[] texts;
        private BaseModule baseModule;
        private Stage stageToLoad = Stage.NONE;
        private NPC taxiNPC;
        /// <summary>
        /// Dialogue numbers on the taxi NPC. The wait dialogue's end starts either cancelDialogue
        /// or preLoadStageDialogue, and the end of preLoadStageDialogue starts the teleport.
        /// </summary>
        private const int waitDialogue = 5;
        private const int cancelDialogue = 4;
        private const int preLoadStageDialogue = 2;
        private const int postLoadStageDialogue = 3;
        /// <summary>
        /// Sets the button order: entry i of this array is shown by buttons[i] and texts[i].
        /// </summary>
        private readonly Stage[] stagesToShow = new Stage[]{Stage.hideout, Stage.downhill, Stage.square, Stage.tower, Stage.Mall, Stage.osaka, Stage.pyramid };
        private Coroutine travelButtonCoroutine;
        private TaxiBehaviour taxiBehaviour;
        /// <summary>
        /// Non-null from a stage or cancel press until Deactivate, and used to ignore further
        /// presses in between.
        /// </summary>
        private MenuTimelineButton buttonClicked;
        
        // IUIElement methods
        public bool IsEnabled { get; set; } = false;
        public bool AlwaysShowOnTop => false;

        
        // IUIMenuController methods
        public Menu MenuType => Menu.TAXI_MENU;
        public bool AllowPauseMenu => false;
        public bool AllowPhone => false;
        public bool AllowMouseInput => true;
        /// <summary>
        /// Always false, so the press guards rely on buttonClicked alone.
        /// </summary>
        public bool IsTransitioning {get => false;}

        /// <summary>
        /// Marks the current stage's progress as found, so its button then shows the stage name and
        /// becomes selectable whenever the player is in another stage.
        /// </summary>
        public static void TaxiFound()
        {
            Core.Instance.SaveManager.CurrentSaveSlot.GetCurrentStageProgress().taxiFound = true;
        }

        /// <summary>
        /// Must run before Show or Activate, which index into buttons and texts.
        /// </summary>
        public void Init()
        {
            baseModule = Core.Instance.BaseModule;
            
            Transform parent = firstButton.transform.parent;
            int stagesToShowCount = stagesToShow.Length;
            buttons = new MenuTimelineButton[stagesToShowCount];
            texts = new TMProLocalizationAddOn[stagesToShowCount];

            // first button
            buttons[0] = firstButton.GetComponent<MenuTimelineButton>();
            texts[0] = firstButton.GetComponentInChildren<TMProLocalizationAddOn>();
            // instantiate others
            for (int i = 1; i < stagesToShowCount; i++)
            {
                // Clones go under the first button's parent, so they sit beside it in the same
                // layout.
                GameObject clone = Instantiate(firstButton, parent);
                MenuTimelineButton newButtonInstantiated = clone.GetComponent<MenuTimelineButton>();
                TMProLocalizationAddOn newTmProLocalizationAddOn = clone.GetComponentInChildren<TMProLocalizationAddOn>();
                buttons[i] = newButtonInstantiated;
                texts[i] = newTmProLocalizationAddOn;
            }
            
            // Links the cancel button to the last stage button; Activate sets this again on each
            // opening.
            cancelButton.SetButtonVariables(null, true, buttons[stagesToShowCount - 1], null, normalGameFontType, selectedGameFontType, nonSelectableAlphaValue);
            
            // set hideout stage
            Core.Instance.SaveManager.CurrentSaveSlot.GetStageProgress(Stage.hideout).taxiFound = true;
            
            // Starts hidden; ShowMenu activates it when the menu is pushed.
            gameObject.SetActive(false);
        }
        
        ///////////////////////////////////////////////////////////////////////////////////////////////
        //                                        Enter/Exit  Menu                                   //
        ///////////////////////////////////////////////////////////////////////////////////////////////
        public void Show(NPC taxiNPC, TaxiBehaviour taxiBehaviour)
        {

            // Ignored while the menu is already enabled, so a second taxi interaction cannot push
            // it twice.
            if (IsEnabled)
            {
                return;
            }

            this.taxiNPC = taxiNPC;
            this.taxiBehaviour = taxiBehaviour;
            this.buttonClicked = null;
            Core.Instance.SaveManager.CurrentSaveSlot.GetAllStageProgress();
            this.stageToLoad = Stage.NONE;
            Core.Instance.UIManager.PushNewMenu(this);
        }

        public void Activate()
        {
            StageProgress[] stageProgresses = Core.Instance.SaveManager.CurrentSaveSlot.GetAllStageProgress();
            MenuTimelineButton lastActiveButton = null;
            for (int i = 0; i < stagesToShow.Length; i++)
            {
                var stageID = stagesToShow[i];
                var button = buttons[i];
                // The stage enum value is used as the index into the stage progress array.
                StageProgress progress = stageProgresses[(int) stagesToShow[i]];
                string stageName = Core.Instance.Localizer.GetStageNameKey(stagesToShow[i]);
                bool canSelect = false;
                if (progress.taxiFound)
                {
                    string flags = null;
                    // The stage the player is in gets an underline tag and stays unselectable, as
                    // does any stage whose taxi has not been found.
                    if (stageID == baseModule.CurrentStage)
                    {
                        flags = "<u>";
                    }
                    else
                    {
                        canSelect = true;
                    }
                    texts[i].AssignAndUpdateTextWithTags(stageName, GroupOptions.Stage, flags);
                }
                else
                {
                    texts[i].AssignAndUpdateText("???", GroupOptions.Stage);
                }

                buttons[i].gameObject.SetActive(true);
                // Listeners are cleared first because Activate runs on every opening and would
                // otherwise stack one handler per visit.
                buttons[i].onClick.RemoveAllListeners();
                // Captures the locals button and stageID, which are new on each iteration, so each
                // listener keeps its own stage rather than the loop's final value.
                buttons[i].onClick.AddListener( ()=> StageButtonClicked(button, stageID));

                // Navigation target after this button: the next stage button, or the cancel button
                // after the last stage.
                var nextButton = cancelButton;
                if (i < stagesToShow.Length - 1)
                {
                    nextButton = buttons[i + 1];
                }
                // lastActiveButton is the previous stage button (null for the first), so the stage
                // buttons form a chain that ends at cancel.
                button.SetButtonVariables(null, canSelect, lastActiveButton, nextButton, normalGameFontType, selectedGameFontType, nonSelectableAlphaValue);
                button.interactable = true;
                lastActiveButton = button;
            }
            
            cancelButton.SetButtonVariables(null, true, lastActiveButton, null, normalGameFontType, selectedGameFontType, nonSelectableAlphaValue);
        }

        public void Hide()
        {
            taxiBehaviour.ExitMenu();
        }
        
        /// <summary>
        /// Replaces every listener on the dialogue's end event, so a wait dialogue set up for
        /// travel is not also wired for cancel, and re-enables exiting the sequence.
        /// </summary>
        private static void SetOnEndSequenceForDialogue(NPC npc, int dialogueIndex, UnityAction onEndCall)
        {
            var dialogue = npc.GetDialogueByNumber(dialogueIndex);
            dialogue.OnEndSequence.RemoveAllListeners();
            dialogue.OnEndSequence.AddListener(onEndCall);
            SequenceHandler.instance.disabledExit = false;
        }
        /// <summary>
        /// For example, pressing a found stage other than the current one plays the confirm sound
        /// and stores the stage in stageToLoad. After the flicker, the wait dialogue is set to lead
        /// to the pre-load dialogue, that one to TeleportToStage, and the menu exits. An
        /// unselectable button only shakes.
        /// </summary>
        public void StageButtonClicked(MenuTimelineButton clickedButton, Stage stageIndex)
        {
            if (stageIndex == Stage.NONE)
                return;

            if (IsTransitioning || buttonClicked != null)
                return;
 
            if (!clickedButton.canBeSelected)
            {
                // Only one shake runs at a time.
                if (travelButtonCoroutine == null)
                {
                    travelButtonCoroutine = StartCoroutine(CanNotTravelButtonEffect(clickedButton));
                }
            }
            else
            {
                Core.Instance.AudioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.confirm);
                stageToLoad = stageIndex;
                buttonClicked = clickedButton;
                StartCoroutine(taxiBehaviour.FlickerDelayedButtonPress(clickedButton,
                () =>
                {
                    NPC npc = taxiNPC;

                    //prepare dialogue 5 wait dialogue for loadStage response
                    SetOnEndSequenceForDialogue(npc, waitDialogue,() =>
                    {
                        npc.StartDialogueByNumber(preLoadStageDialogue);
                    });
                    //prepare dialogue 2 preLoad for trigger LoadStage
                    SetOnEndSequenceForDialogue(npc,preLoadStageDialogue,TeleportToStage);
                    
                    taxiBehaviour.ExitMenu();
                }));
            }
        }

        /// <summary>
        /// Shakes horizontally for 0.25 s with offset = 300 * (0.03125 - PingPong(t, 0.0625)). The
        /// offset starts at +9.375, reaches -9.375 at t = 0.0625 and is back at +9.375 at 0.125,
        /// giving two full swings.
        /// </summary>
        private IEnumerator CanNotTravelButtonEffect(MenuTimelineButton button)
        {
            Core.Instance.AudioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.cancel);
            RectTransform buttonRectTransform = button.RectTransform();
            float originalX = buttonRectTransform.localPosition.x;
            float duration = 0.25f;
            float times = 0.0625f;
            float passedTime = 0;
            float maxOffset = 300f;
            do
            {
                float offset = maxOffset * (times * 0.5f - Mathf.PingPong(passedTime, times));
                buttonRectTransform.localPosition = new Vector3(originalX + offset, buttonRectTransform.localPosition.y, buttonRectTransform.localPosition.z);
                yield return null;
                passedTime += Core.dt;
            } while (passedTime < duration);
            
            // set button back to its original position
            buttonRectTransform.localPosition = new Vector3(originalX, buttonRectTransform.localPosition.y, buttonRectTransform.localPosition.z);
            // Clearing the handle lets the next unselectable press shake again.
            travelButtonCoroutine = null;
        }
        
        /// <summary>
        /// Does nothing unless the event system has a selected object with a Button; otherwise
        /// fires that button's onClick as a click would.
        /// </summary>
        public void ClickSelectedButton()
        {
            if (EventSystem.current.currentSelectedGameObject == null)
                return;
            Button button = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();

            if (button == null)
                return;

            button.onClick.Invoke();
        }
        
        /// <summary>
        /// Subscribes before switching, so the handler is in place when the new stage reports it is
        /// initialized. The delay runs on Core rather than on this menu, whose GameObject HideMenu
        /// deactivates.
        /// </summary>
        public void TeleportToStage()
        {
            StageManager.OnStageInitialized += StageManager_OnStageInitialized;
            Core.Instance.StartCoroutine(TeleportDelayed());
        }
        
        /// <summary>
        /// Waits one frame, then closes all menus and switches to stageToLoad.
        /// </summary>
        private IEnumerator TeleportDelayed()
        {
            yield return null;
            Core.Instance.UIManager.PopAllMenusInstant();
            Core.Instance.BaseModule.SwitchStage(stageToLoad);
        }

        //triggered on StageManager event OnStageInitialized. Private method to allow cleanup of UnityEvent
        private static void StageManager_OnStageInitialized()
        {
            // Static and self-removing, so it handles one stage load only and does not need this
            // menu instance.
            StageManager.OnStageInitialized -= StageManager_OnStageInitialized;

            Taxi[] taxisInHideout = FindObjectsOfType<Taxi>();
            // If the new stage has no Taxi object, no post-load dialogue is played.
            if(taxisInHideout == null || taxisInHideout.Length == 0)
                return;

            //find first taxi
            Taxi taxiInstance = taxisInHideout[0];
            var npc = taxiInstance.GetComponent<NPC>();
            npc.StartDialogueByNumber(postLoadStageDialogue);

        }

        /// <summary>
        /// Same guard as a stage press; making the cancel button buttonClicked blocks any other
        /// press. After the flicker, the wait dialogue's end starts the cancel dialogue.
        /// </summary>
        public void CancelTaxi()
        {
            if (IsTransitioning || buttonClicked != null)
                return;
            
            Core.Instance.AudioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.cancel);
  
            stageToLoad = Stage.NONE;
            buttonClicked = cancelButton;
            StartCoroutine(taxiBehaviour.FlickerDelayedButtonPress(cancelButton,
            () =>
            {
                NPC npc = taxiNPC;
                //prep dialogue 5 cancel for calling post-convo
                SetOnEndSequenceForDialogue(npc, waitDialogue,() =>
                {
                    npc.StartDialogueByNumber(cancelDialogue);
                });
                taxiBehaviour.ExitMenu();
            }));
        }

        //IUIElement methods //
        public GameObject GetFirstFocusGameObject()
        {
            return buttons[0].gameObject;
        }

        /// <summary>
        /// Clearing buttonClicked allows presses again the next time the menu opens.
        /// </summary>
        public void Deactivate()
        {
            taxiNPC = null;
            taxiBehaviour = null;
            buttonClicked = null;
            if (travelButtonCoroutine != null)
            {
                travelButtonCoroutine = null;
            }
        }
        
        protected void HandlePressedBackButton()
        {
            CancelTaxi();
        }
        
        /// <summary>
        /// Focus always returns to the first stage button, because SetLastSelectedObject stores
        /// nothing.
        /// </summary>
        public GameObject GetLastSelectedObject()
        {
            return GetFirstFocusGameObject();
        }

        public void SetLastSelectedObject(GameObject selectedObject) { }
        public void OnPressedBackButton()
        {
            CancelTaxi();
        }

        /// <summary>
        /// Shown and hidden by toggling the GameObject, and returns itself as the transition
        /// controller, whose animation methods do nothing.
        /// </summary>
        public IMenuAnimationTransitionController ShowMenu()
        {
            gameObject.SetActive(true);
            return this;
        }

        public IMenuAnimationTransitionController HideMenu()
        {
            gameObject.SetActive(false);
            return this;
        }

        public GameObject GetRoot()
        {
            return gameObject;
        }

        public void ShowOpeningMenuTransitionAnimation(Menu fromMenu) {}
        public void ShowClosingMenuTransitionAnimation(Menu toMenu) {}
        public void PlayCustomMenuAnimation(int index) {}
        public void PlayCustomMenuAnimationBackwards(int index) {}
    }
}
