/*
 * Shows one button per save slot, labelling each as empty or with the chapter reached, and turns
 * presses into either starting a game or deleting a slot. Starting happens in two steps: a press
 * records the slot and hides the menus, and the game only starts once the menu animation has
 * ended. Deletion goes through a confirmation popup and then a save transaction, whose result may
 * be retried or passed to the platform error handler. Meanwhile a coroutine keeps the loading
 * popup up until canRefreshMenu is set, then relabels the buttons.
 */
using System.Collections;
using DG.Tweening;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile
{
    public class SaveSlotMenu : AMenuController
    {
        private const string FILLED_SLOT_FORMAT = "{0} {1}";

        private const string EMPTY_SLOT_LOCALIZATION_KEY     = "SAVESLOT_EMPTY_SLOT";
        private const string FILLED_SLOT_LOCALIZATION_KEY    = "SAVESLOT_CHAPTER";
        private const string DELETE_MSG_POPUP_LOCALIZATION_KEY  = "SAVESLOT_DELETE_MSG";
        private const string DELETE_BUTTON_LOCALIZATION_KEY     = "BT_DELETE";

        /// <summary>
        /// Set by a slot press and read in OnMenuAnimationEnded, which is where the game actually
        /// starts; it is cleared there after every animation end.
        /// </summary>
        private bool isStartingGame = false;

        /// <summary>
        /// Gate for WaitForSaveslotDeletion: false while a delete transaction or its error handling
        /// is pending, and set true by FinishSaveSlotDeletion whether or not the delete succeeded.
        /// </summary>
        private bool      canRefreshMenu;
        private SaveManager          saveManager;
        private IGameTextLocalizer   localizer;
        private BaseModule           baseModule;
        private AErrorHandler        errorHandler;
        private AStorage             storage;

        private Coroutine waitForSaveSlotDeletionRoutine;
        /// <summary>
        /// The button index doubles as the save slot id: button i is labelled from slot i, and slot
        /// i is what its presses refer to.
        /// </summary>
        [SerializeField] private Button[] slotButtons;
        [SerializeField] private TextMeshProMenuButton backButton;
        /// <summary>
        /// -1 means no deletion or start is pending; the popup callbacks and OnMenuAnimationEnded
        /// set these back to -1.
        /// </summary>
        private int     deletingSlotId  = -1;
        private int     startingFromSlot = -1;

        /// <summary>
        /// Relabels the slots before showing, so a slot changed since the last visit shows its
        /// current state.
        /// </summary>
        public override IMenuAnimationTransitionController ShowMenu()
        {
            RefreshMenu();
            return base.ShowMenu();
        }

        public void OnPressedSlotButton(int slotId)
        {
            StartGameFromSlot(slotId);
        }

        public void OnPressedDeleteSlotButton(int slotId)
        {
            // Empty slots have nothing to delete, so no popup is shown for them.
            if (!saveManager.IsSaveSlotOccupied(slotId)) { return; }

            deletingSlotId      = slotId;
            // Records the pressed slot's button as the menu's last selected object while the popup
            // is open.
            lastSelectedButton  = slotButtons[slotId].gameObject;

            ShowDeleteSaveSlotPopup();
        }

        protected override void Start()
        {
            base.Start();
            RefreshMenu();
        }

        protected override void Awake()
        {
            base.Awake();

            uIManager       = Core.Instance.UIManager;
            saveManager     = Core.Instance.SaveManager;
            localizer       = Core.Instance.Localizer;
            baseModule      = Core.Instance.BaseModule;
            errorHandler    = Core.Instance.Platform.ErrorHandler;
            storage         = Core.Instance.Platform.Storage;
        }

        /// <summary>
        /// Stops the deletion wait so it cannot touch the menu or the popup after this object is
        /// destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (waitForSaveSlotDeletionRoutine != null)
            {
                StopCoroutine(waitForSaveSlotDeletionRoutine);
                waitForSaveSlotDeletionRoutine = null;
            }
        }

        protected override void HandlePressedBackButton()
        {
            base.HandlePressedBackButton();
            // the back button has a hover sound, so we don't want the back sound to play as well
            // if that button can play sounds
            if(this.backButton != null)
            {
                if(UnityEngine.EventSystems.EventSystem.current.sendNavigationEvents)
                {
                    mn.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.cancel);
                }
                this.backButton.ShowButtonPress(false);
            }
            else
            {
                // Without a back button to animate, the cancel sound and the return to the
                // previous menu happen at once.
                this.BackButtonDelayedClick(true);
            }
        }

        public void BackButtonDelayedClick (bool playSound = false)
        {
            if (playSound) { mn.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.cancel); }
            uIManager.ShowPreviousMenu(); 
        }

        /// <summary>
        /// If a slot press is pending, the game starts only when this menu's animation finishes.
        /// The flags are cleared on every call, so a later animation does not start a game again.
        /// </summary>
        protected override void OnMenuAnimationEnded()
        {
            base.OnMenuAnimationEnded();

            if(isStartingGame)
            {
                StartGame(startingFromSlot);
            }

            isStartingGame   = false;
            startingFromSlot = -1;
        }

        private void RefreshMenu()
        {
            FillSlotButtons();
        }

        private void FillSlotButtons()
        {
            for (int i = 0; i < slotButtons.Length; i++)
            {
                var slotButton  = slotButtons[i].gameObject;
                var saveSlotData = saveManager.GetSaveSlotData(i);
                
                FillSlotButton(slotButton, saveSlotData);
            }
        }

        /// <summary>
        /// Null slot data means the slot holds no save, and it gets the empty label.
        /// </summary>
        private void FillSlotButton(GameObject slotButton, SaveSlotData saveSlotData)
        {
            if(saveSlotData == null)
            {
                FillEmptySlotButton(slotButton);
                return;
            }

            FillSlotButtonWithData(slotButton, saveSlotData);
        }

        private void FillEmptySlotButton(GameObject slotButton)
        {
            slotButton.GetComponentInChildren<TextMeshProMenuButton>().SetText(localizer.GetUserInterfaceText(EMPTY_SLOT_LOCALIZATION_KEY));
        }

        /// <summary>
        /// The label is the localized chapter text followed by the chapter number of the slot's
        /// current objective.
        /// </summary>
        private void FillSlotButtonWithData(GameObject slotButton, SaveSlotData saveSlotData)
        {
            var objective       = Story.GetObjectiveInfo(saveSlotData);
            var textField       = slotButton.GetComponentInChildren<TextMeshProMenuButton>();
            var textLocalized   = localizer.GetUserInterfaceText(FILLED_SLOT_LOCALIZATION_KEY);
            var slotText            = FormatFilledSlotText(textLocalized, (int) objective.chapter);

            textField.SetText(slotText);
        }

        /// <summary>
        /// Only records the request; StartGame runs later, from OnMenuAnimationEnded.
        /// </summary>
        private void StartGameFromSlot(int slotId)
        {
            isStartingGame      = true;
            startingFromSlot    = slotId;

            uIManager.HideSlotsMenu();
            uIManager.RemoveMainMenu();
        }

        /// <summary>
        /// The main menu music and scene are shut down first. Then an occupied slot is loaded, and
        /// an empty one starts a new game in that slot.
        /// </summary>
        private void StartGame(int slotId)
        {
            baseModule.StopMainMenuSceneMusic();
            baseModule.UnloadMainMenuScene();

            if(saveManager.IsSaveSlotOccupied(slotId))
            {
                baseModule.StartGameFromSaveSlot(slotId);
            }
            else
            {
                baseModule.StartNewGameForSaveSlot(slotId);
            }
        }

        private void ShowDeleteSaveSlotPopup()
        {
            uIManager.overlay.ShowPopup(DELETE_MSG_POPUP_LOCALIZATION_KEY, DELETE_BUTTON_LOCALIZATION_KEY, "BT_CANCEL", OnPressedPopupDeleteButton, OnPressedPopupCancelButton);
        }

        /// <summary>
        /// Deletes the slot stored when the delete button was pressed, then clears the pending id
        /// whatever the outcome.
        /// </summary>
        private void OnPressedPopupDeleteButton()
        {
            DeleteSlot(deletingSlotId);
            deletingSlotId  = -1;
        }
        
        private void OnPressedPopupCancelButton()
        {
            deletingSlotId  = -1;
        }

        /// <summary>
        /// Occupancy is checked again at confirm time rather than relying on the check made when
        /// the popup opened.
        /// </summary>
        private void DeleteSlot(int slotId)
        {
            if (saveManager.IsSaveSlotOccupied(slotId))
            {
                StartDeleteSaveSlot(slotId);
            }
        }

        /// <summary>
        /// For example, if the localized text were "Chapter" and chapterId were 3,
        /// FILLED_SLOT_FORMAT would yield "Chapter 3".
        /// </summary>
        private string FormatFilledSlotText(string localizedText, int chapterId)
        {
            return string.Format(FILLED_SLOT_FORMAT, localizedText, chapterId);
        }

        /// <summary>
        /// canRefreshMenu is cleared before the coroutine starts, so the coroutine waits for this
        /// deletion instead of finishing at once on an earlier true value.
        /// </summary>
        private void StartDeleteSaveSlot(int slotId)
        {
            uIManager.overlay.popup.ShowLoading();
            canRefreshMenu = false;
            waitForSaveSlotDeletionRoutine = StartCoroutine(WaitForSaveslotDeletion());

            saveManager.DeleteSaveSlot(slotId).OnTransactionDone += OnSaveSlotDeleteDone;
        }

        /// <summary>
        /// Polls canRefreshMenu each frame; only when it is true are the slot labels rebuilt and
        /// the loading popup hidden.
        /// </summary>
        private IEnumerator WaitForSaveslotDeletion()
        {
            yield return new WaitUntil(() => { return canRefreshMenu;});

            RefreshMenu();
            uIManager.overlay.popup.Hide();
        }

        /// <summary>
        /// Unsubscribes first because RetryDeleteSaveSlot subscribes again to the same transaction,
        /// which keeps one subscription per attempt. Success ends the wait, RETRY status requeues
        /// the transaction, and any other outcome goes to the platform error handler.
        /// </summary>
        private void OnSaveSlotDeleteDone(ATransaction transaction)
        {
            transaction.OnTransactionDone -= OnSaveSlotDeleteDone;
            if(transaction.IsSuccess)
            {
                FinishSaveSlotDeletion();
            }
            else if(transaction.Status == ATransaction.TransactionStatus.RETRY)
            {
                RetryDeleteSaveSlot(transaction);
            }
            else
            {
                HandleDeleteSaveSlotError(transaction);
            }
        }

        /// <summary>
        /// A null error from the handler means nothing is left to handle, so deletion finishes now.
        /// Otherwise finishing waits until the error's handling reports a result.
        /// </summary>
        private void HandleDeleteSaveSlotError(ATransaction transaction)
        {
            var error = errorHandler.HandleDeleteTransactionError(transaction, uIManager.overlay);

            if (error == null)
            {
                FinishSaveSlotDeletion();
                return;
            }

            error.OnErrorHandlerFinished += OnSaveSlotDeleteErrorHandlingFinished;
        }

        /// <summary>
        /// A RETRY result requeues the transaction carried by the error. Any other result ends the
        /// wait, and the menu is refreshed whether or not the slot was removed.
        /// </summary>
        private void OnSaveSlotDeleteErrorHandlingFinished (IError error)
        {
            if (!(error is ITransactionError)) return;

            if (error.ErrorHandlingResult == ErrorHandlingResult.RETRY)
            {
                RetryDeleteSaveSlot((error as ITransactionError).Transaction);
            }
            else
            {
                FinishSaveSlotDeletion();
            }
        }

        /// <summary>
        /// Resets and requeues the same transaction object rather than asking SaveManager for a new
        /// delete, and shows the loading popup again before the new attempt.
        /// </summary>
        private void RetryDeleteSaveSlot(ATransaction transaction)
        {
            uIManager.overlay.popup.ShowLoading();
            transaction.ScheduleForReset();
            storage.EnqueueTransaction(transaction);
            transaction.OnTransactionDone += OnSaveSlotDeleteDone;
        }

        /// <summary>
        /// The only place canRefreshMenu becomes true, which releases WaitForSaveslotDeletion.
        /// </summary>
        private void FinishSaveSlotDeletion()
        {
            canRefreshMenu = true;
        }
    }
}
