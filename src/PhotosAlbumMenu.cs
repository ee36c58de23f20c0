/*
 * Drives a scrolling grid album of saved photos: a fixed pool of PhotoButton cells shows a window
 * of the full photo list, starting at firstPhotoInView, and the window moves by whole rows when
 * the scrollbar, the scroll wheel or directional navigation leaves the grid. Photo data is
 * requested from PhotosManager asynchronously; each request takes a slot in photoLoadInfos, and
 * the slots are linked into a free list and a loading list. Results come back through Interlocked
 * status fields that Update polls and applies to the buttons. Update also runs a small state
 * machine for album browsing, fullscreen viewing and deletion confirmation. Init must run once
 * before Activate; Activate resets the slot lists and starts a photo count refresh, and the first
 * load of visible photos runs when that refresh reports success.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;
using System.Threading;
using System;
using System.Collections;
using Unity.Collections;

namespace Reptile
{
    /// <summary>
    /// Menu controller that Enable pushes onto the UIManager stack; the base class then calls
    /// Activate and Deactivate, and Update polls input and async results only while the menu is
    /// enabled and not transitioning.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class PhotosAlbumMenu : AMenuController
    {
        [SerializeField] private GameObject fullscreenPhoto;
        [SerializeField] private GameObject glyphButtonContainer;
        [SerializeField] private Image fullscreenPhotoImage;
        [SerializeField] private Scrollbar verticalScrollbar;
        [SerializeField] private UIPrompt deletionPrompt;
        [SerializeField] private GameObject photosContainer;
        [SerializeField] private GameObject fullscreenGlyph;
        [SerializeField] private GameObject deleteGlyph;
        [SerializeField] private GridLayoutGroup gridLayout;
        [SerializeField] private RectTransform viewRectTransform;
        [SerializeField] private Canvas photoAlbumCanvas;
        [SerializeField] private TextMeshProUGUI photoCountDisplayText;
        /// <summary>
        /// Buttons are addressed by array position: button i shows photo firstPhotoInView + i, and
        /// the navigation code treats i / horizontalButtonCount as its row, so the array order must
        /// match the visual grid order.
        /// </summary>
        [Tooltip("Make sure these are in ascending order please. (1,2,3,etc.)")]
        [SerializeField] private PhotoButton[] photoButtons;

        /// <summary>
        /// Upper bound for the scrollbar handle size, applied in CalculateScrollBarHandleSize so
        /// the handle never covers more than this fraction of the track.
        /// </summary>
        internal float scrollBarHandleMaxSize = 0.45f;
        /// <summary>
        /// Scrollbar value change per unit of scroll delta in OnPhotoViewScroll; with 0.1, one unit
        /// moves the value from 0.5 to 0.4.
        /// </summary>
        internal float scrollSpeed = 0.1f;

        /// <summary>
        /// Cached in Init and cleared in Terminate; Update reads input through it.
        /// </summary>
        private Core coreInstance;
        private PhotosManager _photosManager;

        /// <summary>
        /// Set by Activate once the slot lists are rebuilt and cleared by Terminate.
        /// </summary>
        internal bool initialized;
        private PhotosAlbumState state;
        /// <summary>
        /// Index into photoButtons of the highlighted cell, not a photo index; -1 means nothing is
        /// selected.
        /// </summary>
        internal int selectedButtonIndex;
        
        // Loader grid relative variables
        internal int horizontalButtonCount;
        /// <summary>
        /// Set by RefreshGridLayoutVariables from the view rect and grid cell size;
        /// horizontalButtonCount * rowsInViewCount is the number of cells visible at once.
        /// </summary>
        internal int rowsInViewCount;
        /// <summary>
        /// Rows needed to lay out all photoButtons, not all photos.
        /// </summary>
        internal int totalRowsCount;

        public delegate void MenuDisableCallback();

        /// <summary>
        /// Set by Enable, invoked once by Deactivate and then cleared.
        /// </summary>
        private MenuDisableCallback menuDisableCallback;

        /// <summary>
        /// Set in ShowMenu and read when the opening animation ends to reveal photosContainer.
        /// </summary>
        private bool isShowingOpeningAnimations;
        /// <summary>
        /// Set in HideMenu and read when the closing animation starts to hide photosContainer.
        /// </summary>
        private bool isShowingClosingAnimations;

        /// <summary>
        /// 0 means no deletion running, DeletePhoto moves it to 1 when it starts one, and
        /// OnDeletionDone moves it to 2; Update swaps 2 back to 0.
        /// </summary>
        internal int deletionStatus;
        internal int photoIndexAwaitingDeletion;
        /// <summary>
        /// Kept in a field so the prompt receives a delegate that stays referenced while the prompt
        /// is open.
        /// </summary>
        internal UnityAction yesActionDeletionPrompt;
        /// <summary>
        /// Last status reported by OnPhotosRefresh; Update swaps it back to 0 each frame so each
        /// report is handled once.
        /// </summary>
        internal int photosRefreshStatus;

        /// <summary>
        /// Update switches on this each frame; only ALBUM lets photo buttons interact, and the
        /// deletion and fullscreen states route input elsewhere.
        /// </summary>
        internal enum PhotosAlbumState
        {
            CLOSED,
            ALBUM,
            FULLSCREEN,
            /// <summary>
            /// Entered from ShowPhotoFullscreen and turned into FULLSCREEN by the next Update, so
            /// fullscreen input is first checked one Update later.
            /// </summary>
            FULLSCREEN_WAIT_FRAME,
            DELETION_CONFIRMATION,
            /// <summary>
            /// Set when the async deletion finishes; the same Update that sets it returns the menu
            /// to ALBUM and re-enables navigation events.
            /// </summary>
            DELETION_COMPLETE,
            DELETION_CANCEL,
        }

        // Loader grid
        internal int firstPhotoInView;
        /// <summary>
        /// Number of buttons that currently map to a real photo; it can be smaller than
        /// photoButtons.Length near the end of the list.
        /// </summary>
        internal int photosInViewCount;

        /// <summary>
        /// Head of the free slot list as a 1-based slot number; slot s lives at photoLoadInfos[s -
        /// 1], and 0 means the list is empty.
        /// </summary>
        internal int nextFreeInfoSlot;
        /// <summary>
        /// Head of the list of slots with a request in flight or a result waiting, also 1-based
        /// with 0 as the empty list.
        /// </summary>
        internal int nextLoadingInfoSlot;
        /// <summary>
        /// One slot per photo button, so at most that many loads can be tracked at once.
        /// </summary>
        internal PhotoLoadInfo[] photoLoadInfos;

        /// <summary>
        /// Stored as int in PhotoLoadInfo.loadComplete so it can be changed with
        /// Interlocked.CompareExchange.
        /// </summary>
        internal enum PhotoLoadStatus
        {
            NULL = 0,
            LOADING,
            COMPLETE,
        }

        /// <summary>
        /// Bookkeeping for one load request; a slot sits in exactly one of the free and loading
        /// lists at a time, linked through next.
        /// </summary>
        internal struct PhotoLoadInfo
        {
            /// <summary>
            /// 1-based number of the next slot in whichever list this slot is in, 0 at the end.
            /// </summary>
            internal volatile int next;
            /// <summary>
            /// Moves from NULL to LOADING when requested, to COMPLETE in LoadPhotoResult, and back
            /// to NULL when Update applies the result or the slot is released.
            /// </summary>
            internal volatile int loadComplete;
            /// <summary>
            /// Absolute photo index requested; LoadPhotoResult compares it so a result for a slot
            /// that was reused for another photo is ignored.
            /// </summary>
            internal volatile int photoIndex;
            /// <summary>
            /// Filled by LoadPhotoResult and read by Update after it sees COMPLETE.
            /// </summary>
            internal volatile PhonePictureData pictureData;
        }

        /// <summary>
        /// Last value passed to ScrollBarMoved.
        /// </summary>
        private float previousScrollbarProgress;

        /// <summary>
        /// One-time setup: stores the manager, hides the menu and the fullscreen view, and gives
        /// each button its array index, which later calls use as the button's position in the grid.
        /// </summary>
        public void Init(PhotosManager photosManager)
        {
            _photosManager = photosManager;
            coreInstance = Core.Instance;
            this.gameObject.SetActive(false);
            fullscreenPhoto.SetActive(false);
            // -1 means no button is selected; SetSelection and GetFirstFocusGameObject both check
            // for it.
            selectedButtonIndex = -1;

            RefreshGridLayoutVariables();
            firstPhotoInView = 0;
            photosInViewCount = 0;

            deletionPrompt.Hide();
            // Init each photo button
            for (int i = 0; i < photoButtons.Length; ++i)
            {
                photoButtons[i].Init(i, this);
            }
            // Sized to the button count, so only as many loads can be in flight as there are cells
            // on screen.
            photoLoadInfos = new PhotoLoadInfo[photoButtons.Length];

            // set all the scroll bar variables
            SetScrollBarValues(verticalScrollbar, 0, 0);

            // Add the scrollbar moved listener
            verticalScrollbar.onValueChanged.AddListener(ScrollBarMoved);
        }

        /// <summary>
        /// A positive delta lowers the scrollbar value, which moves the view toward the first photo
        /// since value 0 is the top in SetScrollBarValues.
        /// </summary>
        internal void OnPhotoViewScroll(float scrollDelta)
        {
            float newScrollBarValue = Mathf.Clamp01(verticalScrollbar.value - scrollSpeed * scrollDelta);
            // Set without notify and then call ScrollBarMoved directly, so the view update runs
            // exactly once instead of once more through the onValueChanged listener.
            verticalScrollbar.SetValueWithoutNotify(newScrollBarValue);
            ScrollBarMoved(newScrollBarValue);
        }

        /// <summary>
        /// Maps a scrollbar value in [0, 1] to a row-aligned first photo. Example with 4 columns, 3
        /// visible rows and 30 photos: 8 rows in total, and a value of 0.6 gives row round(0.6 * 5)
        /// = 3, so the view starts at photo 12 and shows min(12, 30 - 12) = 12 photos.
        /// </summary>
        internal void ScrollBarMoved(float scrollbarProgress)
        {
            previousScrollbarProgress = scrollbarProgress;
            int availablePhotosCount = _photosManager.availablePhotosCount;
            // Rows needed for every photo, so a partial last row counts as a full row.
            int totalRows = GetRowFromPhotoCeil(availablePhotosCount, horizontalButtonCount);
            int firstPhotoInView = 0;
            // Don't need to move scroll bar if the scroll panel doesn't extend beyond view
            if (totalRows > rowsInViewCount)
            {
                // Despite its name this is a photo index: the start of the row holding photo
                // availablePhotosCount, used as an upper bound for the first visible photo.
                int firstRowInView = horizontalButtonCount * GetRowFromPhotoFloor(availablePhotosCount, horizontalButtonCount);
                int nextFirstRowInView = Mathf.RoundToInt(scrollbarProgress * (totalRows - rowsInViewCount));
                firstPhotoInView = Mathf.Min(firstRowInView, nextFirstRowInView * horizontalButtonCount);
            }
            int newPhotosInViewCount = CalculatePhotosInViewCount(photoButtons.Length, availablePhotosCount, firstPhotoInView);
            // Clamping turns a -1 selection into 0, so scrolling with nothing selected selects the
            // first cell.
            int updatedSelectionIndex = Mathf.Clamp(selectedButtonIndex, 0, photoButtons.Length - 1);
            if (this.firstPhotoInView != firstPhotoInView)
            {
                // The scrollbar is not rewritten here because the value came from the scrollbar
                // itself; the view is reloaded only when the first visible photo actually changes.
                UpdateViewAndSelection(firstPhotoInView, newPhotosInViewCount, updatedSelectionIndex, false);
            }
        }

        /// <summary>
        /// Integer division rounded up; used both for the number of rows needed for a count of
        /// photos and for the row of a photo index.
        /// </summary>
        internal static int GetRowFromPhotoCeil(int photoIndex, int horizontalButtonCount)
        {
            return Mathf.CeilToInt((float)photoIndex/(float)horizontalButtonCount);
        }

        internal static int GetRowFromPhotoFloor(int photoIndex, int horizontalButtonCount)
        {
            // Float division floored, equal to integer division for non-negative inputs.
            return Mathf.FloorToInt((float)photoIndex / (float)horizontalButtonCount);
        }

        /// <summary>
        /// Handle size shrinks as photos grow: with 12 cells in view and 60 photos it is 0.2, with
        /// 20 photos 12/20 = 0.6 is capped to scrollBarHandleMaxSize, and with no photos it is 0.
        /// </summary>
        internal float CalculateScrollBarHandleSize(int availablePhotosCount, int rowsInViewCount, int horizontalButtonCount)
        {
            int availableInViewPhotos = (rowsInViewCount * horizontalButtonCount);
            float scrollBarHandleSize = 0f;
            if (availablePhotosCount != 0)
            {
                // Inverse relation between scroll bar handle size and number of photos available.
                // Less photos, bigger handle size, more photos, smaller handle size.
                scrollBarHandleSize = Mathf.Min(scrollBarHandleMaxSize, (float)availableInViewPhotos/(float)availablePhotosCount);
            }
            return scrollBarHandleSize;
        }

        /// <summary>
        /// The scrollbar is shown only when the photos need more rows than the view holds; its
        /// value is the first visible row divided by the number of rows that can be scrolled.
        /// </summary>
        internal void SetScrollBarValues(Scrollbar scrollBar, int availablePhotosCount, int firstPhotoInView)
        {
            int totalRows = GetRowFromPhotoCeil(availablePhotosCount, horizontalButtonCount);
            bool enableScrollBar = totalRows > rowsInViewCount;
            // The enabled flag and the GameObject are switched only on a change, so repeated calls
            // with the same count leave the object alone.
            if (verticalScrollbar.enabled != enableScrollBar)
            {
                verticalScrollbar.enabled = enableScrollBar;
                verticalScrollbar.gameObject.SetActive(enableScrollBar);
            }

            // Size
            float scrollBarHandleSize = CalculateScrollBarHandleSize(availablePhotosCount, rowsInViewCount, horizontalButtonCount);

            // Value
            float firstRowInView = (float)GetRowFromPhotoCeil(firstPhotoInView, horizontalButtonCount);
            float scrollBarProgress = 0f;
            if (totalRows > rowsInViewCount)
            {
                // Example: 30 photos in 4 columns is 8 rows, 3 of them visible; a first photo of
                // 12 is row 3, so the value is 3 / 5 = 0.6, the inverse of ScrollBarMoved.
                scrollBarProgress = firstRowInView / (float)(totalRows - rowsInViewCount);
            }

            verticalScrollbar.size = scrollBarHandleSize;
            // Without notify, so setting the value here does not call ScrollBarMoved and reload
            // the view.
            verticalScrollbar.SetValueWithoutNotify(scrollBarProgress);
        }

        /// <summary>
        /// Undoes Init: drops the scrollbar listeners, the callback and the cached references, and
        /// gives input back to the current player if the world still exists.
        /// </summary>
        public void Terminate()
        {
            initialized = false;
            menuDisableCallback = null;
            verticalScrollbar.onValueChanged.RemoveAllListeners();
            if (WorldHandler.instance != null)
            {
                Player player = WorldHandler.instance.GetCurrentPlayer();
                if (player != null)
                {
                    player.userInputEnabled = true;
                }
            }
            _photosManager = null;
            coreInstance = null;
        }

        /// <summary>
        /// The callback is stored before the push so Deactivate can invoke it when the menu is
        /// popped.
        /// </summary>
        public void Enable(MenuDisableCallback disableCallback)
        {
            menuDisableCallback = disableCallback;
            Core.Instance.UIManager.PushNewMenu(this);
        }

        public override IMenuAnimationTransitionController ShowMenu()
        {
            // Even though this by convention must not be an overload method,
            // Because of the amount of additional code that could be saved by sub-classing this class
            // This deviation was accepted
            isShowingOpeningAnimations = true;
            // The flag is set before the base call so it is already true when the animation
            // callbacks run.
            var inTransition = base.ShowMenu();
            return inTransition;
        }

        public override IMenuAnimationTransitionController HideMenu()
        {
            // Even though this by convention must not be an overload method,
            // Because of the amount of additional code that could be saved by sub-classing this class
            // This deviation was accepted
            isShowingClosingAnimations = true;
            // Closing the prompt first keeps it from staying visible while the album hides.
            CloseDeletionPrompt();
            var outTransition = base.HideMenu();
            return outTransition;
        }

        /// <summary>
        /// photosContainer is revealed only when an opening animation finishes; both flags are
        /// cleared after any animation.
        /// </summary>
        protected override void OnMenuAnimationEnded()
        {
            base.OnMenuAnimationEnded();
            if (isShowingOpeningAnimations)
            {
                photosContainer.SetActive(true);
            }
            isShowingOpeningAnimations = false;
            isShowingClosingAnimations = false;
        }

        /// <summary>
        /// Hiding the container as soon as a closing animation starts keeps the grid out of the
        /// outgoing transition.
        /// </summary>
        protected override void OnMenuAnimationStarted()
        {
            base.OnMenuAnimationStarted();
            if (isShowingClosingAnimations)
            {
                photosContainer.SetActive(false);
            }
        }

        /// <summary>
        /// Returns the button to focus when the menu gains focus, or null when there are no photos
        /// or no selection. A selection beyond the visible grid is pulled back to the last visible
        /// cell first.
        /// </summary>
        public override GameObject GetFirstFocusGameObject()
        {
            GameObject selectedPhoto = null;
            if (_photosManager.availablePhotosCount > 0 && selectedButtonIndex >= 0)
            {
                int safeSelectionIndex = Mathf.Min(selectedButtonIndex, rowsInViewCount*horizontalButtonCount - 1);
                if (safeSelectionIndex != selectedButtonIndex)
                {
                    SetSelection(safeSelectionIndex);
                }
                // SetSelection above has already updated selectedButtonIndex, so this reads the
                // clamped index.
                selectedPhoto = photoButtons[selectedButtonIndex].gameObject;
            }
            return selectedPhoto;
        }

        /// <summary>
        /// Rebuilds explicit navigation for every button from the number of cells that hold photos.
        /// For cell i: left goes to i - 1 except at 0, right goes to i + 1 while both are occupied
        /// and inside the grid, up goes to i - horizontalButtonCount, and down goes to i +
        /// horizontalButtonCount while that cell is occupied and inside the grid.
        /// </summary>
        internal void SetButtonNavigation(int inViewCount, bool updateScrollBar)
        {
            int availablePhotos = inViewCount;
            if (updateScrollBar)
            {
                // Refreshed first, from the current firstPhotoInView, so the scrollbar matches the
                // window the buttons are about to show.
                SetScrollBarValues(verticalScrollbar, _photosManager.availablePhotosCount, firstPhotoInView);
            }

            for (int i = 0; i < photoButtons.Length; ++i)
            {
                // photo button is available or not
                bool buttonAvailable = false;

                // Managing navigation
                Selectable leftSelectable = null;
                Selectable rightSelectable = null;
                Selectable upSelectable = null;
                Selectable downSelectable = null;

                // Number of cells in the visible grid, used as the limit for right moves.
                int totalButtonRows = horizontalButtonCount * rowsInViewCount;
                if (i >= 0 && i < photoButtons.Length)
                {
                    // Setup for Left available
                    if (i != 0)
                    {
                        leftSelectable = photoButtons[i - 1];
                    }

                    // Setup for Right available
                    if (i < availablePhotos)
                    {
                        buttonAvailable = true;
                        // Right is left empty on the last occupied cell and on the last grid cell,
                        // so OnUIMove rather than the EventSystem handles moving past them.
                        if (i < availablePhotos - 1 && i < totalButtonRows - 1)
                        {
                            rightSelectable = photoButtons[i + 1];
                        }
                    }

                    // Setup for Up available
                    if (i >= horizontalButtonCount)
                    {
                        upSelectable = photoButtons[i - horizontalButtonCount];
                    }

                    // Setup for Down available
                    if (i + horizontalButtonCount < availablePhotos && i + horizontalButtonCount < horizontalButtonCount * rowsInViewCount)
                    {
                        downSelectable = photoButtons[i + horizontalButtonCount];
                    }
                }

                Navigation navigation = photoButtons[i].navigation;
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnLeft = leftSelectable;
                navigation.selectOnRight = rightSelectable;
                navigation.selectOnUp = upSelectable;
                navigation.selectOnDown = downSelectable;
                // Wrapping is off so moves off the grid edges reach OnUIMove instead of jumping to
                // the opposite side.
                navigation.wrapAround = false;
                photoButtons[i].navigation = navigation;

                if (buttonAvailable)
                {
                    // Occupied cells without data yet show a loading icon until Update applies the
                    // load result.
                    if (!photoButtons[i].HasPhotoData())
                    {
                        photoButtons[i].ShowLoadingIcon();
                    }
                    else
                    {
                        photoButtons[i].HideLoadingIcon();
                    }
                }
                else
                {
                    // Cells past the last available photo are emptied and show no icon.
                    photoButtons[i].ClearPhoto();
                    photoButtons[i].HideLoadingIcon();
                }
            }
        }

        /// <summary>
        /// Derives the visible grid from the view size. n cells with spacing fit when n * cell + (n
        /// - 1) * spacing &lt;= size, which gives (size + spacing) / (cell + spacing); for example
        /// a 700 unit high view with 200 unit cells and 50 spacing holds 750 / 250 = 3 rows.
        /// </summary>
        internal void RefreshGridLayoutVariables()
        {
            Vector2 cellSize = gridLayout.cellSize;
            Vector2 spacing = gridLayout.spacing;
            RectOffset padding = gridLayout.padding;

            // Because spacing is offset from the first element and the padding is twice,
            Vector2 rectSize = RectTransformUtility.PixelAdjustRect(viewRectTransform, photoAlbumCanvas).size;
            // The cast truncates, so a partially visible row is not counted.
            rowsInViewCount = (int)((rectSize.y + spacing.y) / (cellSize.y + spacing.y));
            horizontalButtonCount = (int)((rectSize.x + spacing.x) / (cellSize.x + spacing.x));
            totalRowsCount = GetRowFromPhotoCeil(photoButtons.Length, horizontalButtonCount);
        }

        /// <summary>
        /// Shows the number of available photos over a fixed maximum.
        /// </summary>
        internal void RefreshTotalPhotoCountDisplayText(int updatedPhotoCount)
        {
            photoCountDisplayText.text = $"{updatedPhotoCount}/{50}";
        }

        /// <summary>
        /// Pauses the game, disables the world camera and player input, and switches the controller
        /// map before setting up the album.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            Core.Instance.BaseModule.PauseGame(PauseType.Photos);
            WorldHandler worldHandler = WorldHandler.instance;
            worldHandler.CurrentCamera.enabled = false;
            worldHandler.GetCurrentPlayer().userInputEnabled = false;
            Core.Instance.GameInput.EnableControllerMap(6, 0);

            // Used here to hide the last selected photo manually, to prevent a ghost selected photo in view
            state = PhotosAlbumState.ALBUM;
            RefreshGridLayoutVariables();
            // Kept hidden until the opening animation ends; OnMenuAnimationEnded shows it again.
            photosContainer.SetActive(false);
            // Clearing the selection hides the highlight left on the previously selected button.
            SetSelection(-1);

            // Free list of loading slots setup
            nextFreeInfoSlot = 1;
            nextLoadingInfoSlot = 0;
            for (int i = 0; i < photoLoadInfos.Length; ++i)
            {
                int nextIndex = i + 1;
                if (i == photoLoadInfos.Length - 1)
                {
                    photoLoadInfos[i].next = 0;
                }
                else
                {
                    // Slot i + 1 points to slot i + 2, the next slot in array order.
                    photoLoadInfos[i].next = nextIndex + 1;
                }
                // Resetting every status to NULL makes any result still arriving from an earlier
                // request fail the LOADING check in LoadPhotoResult and be discarded.
                Interlocked.Exchange(ref photoLoadInfos[i].loadComplete, (int)PhotoLoadStatus.NULL);
            }

            initialized = true;

            // initial default value before loading on view
            firstPhotoInView = 0;
            // Initial value only; the refresh started below replaces the view when Update sees its
            // success status.
            photosInViewCount = _photosManager.availablePhotosCount;
            SetButtonNavigation(photosInViewCount, true);

            // Refresh the amount of photos available
            RefreshTotalPhotoCountDisplayText(_photosManager.availablePhotosCount);
            // Subscribed before the refresh starts so its completion is not missed; Deactivate
            // unsubscribes.
            _photosManager.OnPhotosRefresh += OnPhotosCountUpdated;
            _photosManager.RefreshPhotoCountAsync();
        }

        /// <summary>
        /// Reverses Activate: unsubscribes, unpauses, restores the camera and player input, then
        /// invokes and clears the disable callback. Each external object is null-checked so this
        /// works while the world or core is being torn down.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            if (_photosManager != null)
            {
                _photosManager.OnPhotosRefresh -= OnPhotosCountUpdated;
            }
            if (Core.Instance.BaseModule != null)
            {
                Core.Instance.BaseModule.UnPauseGame(PauseType.Photos);
            }
            state = PhotosAlbumState.CLOSED;

            WorldHandler worldHandler = WorldHandler.instance;

            if (worldHandler != null)
            {
                worldHandler.CurrentCamera.enabled = true;
                Player player = worldHandler.GetCurrentPlayer();
                if (player != null)
                {
                    player.userInputEnabled = true;
                }
            }

            if (menuDisableCallback != null)
            {
                menuDisableCallback();
            }
            menuDisableCallback = null;
            GC.Collect();
        }

        /// <summary>
        /// Only records the status; the handling happens in Update, which swaps the field back to 0
        /// in the same atomic step it reads it.
        /// </summary>
        internal void OnPhotosCountUpdated(ATransaction.TransactionStatus lastTransactionStatus)
        {
            Interlocked.Exchange(ref photosRefreshStatus, (int) lastTransactionStatus);
        }

        /// <summary>
        /// Opens the selected photo fullscreen only from ALBUM and only when the selected button
        /// already has data, reusing that button's sprite.
        /// </summary>
        internal void ShowPhotoFullscreen()
        {
            if (state == PhotosAlbumState.ALBUM && selectedButtonIndex >= 0
                && _photosManager.availablePhotosCount > 0 && photoButtons[selectedButtonIndex].HasPhotoData())
            {
                // Going through FULLSCREEN_WAIT_FRAME delays fullscreen input handling by one
                // Update.
                state = PhotosAlbumState.FULLSCREEN_WAIT_FRAME;
                fullscreenPhoto.SetActive(true);
                glyphButtonContainer.SetActive(true);
                // The scrollbar is locked so the grid behind the fullscreen photo cannot scroll.
                verticalScrollbar.interactable = false;
                fullscreenPhotoImage.sprite = photoButtons[selectedButtonIndex].GetPhoto();
                fullscreenPhotoImage.enabled = true;
            }
        }

        /// <summary>
        /// Completion callback for DeletePhotoAsync; the state-2 handoff is picked up by Update
        /// while the menu is in DELETION_CONFIRMATION.
        /// </summary>
        private void OnDeletionDone()
        {
            Interlocked.Exchange(ref deletionStatus, 2);
        }

        /// <summary>
        /// Starts deletion of the photo on the given button. The 0 to 1 compare-exchange lets only
        /// one deletion start at a time.
        /// </summary>
        private void DeletePhoto(int selectionIndex)
        {
            deletionPrompt.Hide();
            if (Interlocked.CompareExchange(ref deletionStatus, 1, 0) == 0)
            {
                PhonePictureData photoData = photoButtons[selectionIndex].MarkPhotoForDeletion();
                _photosManager.DeletePhotoAsync(photoData, OnDeletionDone);
                // Navigation events stay off until Update handles DELETION_COMPLETE, so the
                // selection cannot move while the delete runs.
                EventSystem.current.sendNavigationEvents = false;
            }
        }

        /// <summary>
        /// Invoked by the prompt's No choice: closes the prompt and gives focus back to the
        /// selected button.
        /// </summary>
        private void CancelPhotoDeletion()
        {
            CloseDeletionPrompt();
            GameObject selectedGameObject = GetFirstFocusGameObject();
            EventSystem.current.SetSelectedGameObject(selectedGameObject);
        }

        /// <summary>
        /// DELETION_CANCEL is turned into ALBUM by the next Update, so album input is ignored for
        /// one frame after the prompt closes.
        /// </summary>
        private void CloseDeletionPrompt()
        {
            state = PhotosAlbumState.DELETION_CANCEL;
            deletionPrompt.Hide();
        }

        /// <summary>
        /// Reverses ShowPhotoFullscreen and returns to ALBUM with the scrollbar unlocked.
        /// </summary>
        protected void HidePhotoFullscreen()
        {
            fullscreenPhotoImage.enabled = false;
            fullscreenPhoto.SetActive(false);
            state = PhotosAlbumState.ALBUM;
            verticalScrollbar.interactable = true;
        }

        protected void ToggleFullscreenUI()
        {
            glyphButtonContainer.SetActive(!glyphButtonContainer.activeSelf);
        }

        /// <summary>
        /// Callback for LoadPhotoAsync. The result is kept only if the slot still targets the same
        /// photo and is still LOADING; moving LOADING to COMPLETE atomically means a released or
        /// reused slot drops the result.
        /// </summary>
        internal void LoadPhotoResult(int loadInfoIndex, int photoIndex, PhonePictureData pictureData)
        {
            if (photoIndex == photoLoadInfos[loadInfoIndex].photoIndex && Interlocked.CompareExchange(ref photoLoadInfos[loadInfoIndex].loadComplete, (int)PhotoLoadStatus.COMPLETE, (int)PhotoLoadStatus.LOADING) == (int)PhotoLoadStatus.LOADING)
            {
                photoLoadInfos[loadInfoIndex].pictureData = pictureData;
            }
        }

        /// <summary>
        /// Pushes a slot onto the front of a list: the head becomes slotToInsert and the old head
        /// is returned for the caller to store in that slot's next. Used for both the free list and
        /// the loading list.
        /// </summary>
        internal static int InsertIntoFreeList(ref int nextInFreeList, int slotToInsert)
        {
            int previousFreeSlot = nextInFreeList;
            nextInFreeList = slotToInsert;
            return previousFreeSlot;
        }

        /// <summary>
        /// Example: 12 buttons, 30 photos, first photo 24 gives min(12, 6) = 6 photos in view.
        /// </summary>
        internal static int CalculatePhotosInViewCount(int photoButtonsLength, int availablePhotosCount, int firstPhotoInView)
        {
            return Mathf.Min(photoButtonsLength, availablePhotosCount - firstPhotoInView);
        }

        /// <summary>
        /// Each frame: handles a pending photo count refresh, applies finished photo loads, checks
        /// for a finished deletion, then runs the input state machine.
        /// </summary>
        protected void Update()
        {
            if (!IsEnabled || IsTransitioning)
            {
                return;
            }

            ATransaction.TransactionStatus _photosRefreshStatus =
                (ATransaction.TransactionStatus)Interlocked.Exchange(ref photosRefreshStatus, 0);
            switch (_photosRefreshStatus)
            {
                case ATransaction.TransactionStatus.RETRY:
                    // A RETRY result requests the count again on the next refresh.
                    _photosManager.RefreshPhotoCountAsync();
                    break;
                case ATransaction.TransactionStatus.EXCEPTION:
                case ATransaction.TransactionStatus.FILE_NOT_FOUND:
                case ATransaction.TransactionStatus.NO_STORAGE:
                case ATransaction.TransactionStatus.CORRUPTED_DATA:
                case ATransaction.TransactionStatus.NO_ACCESS:
                    // cancel any photos being shown
                    photosInViewCount = 0;
                    firstPhotoInView = 0;
                    SetButtonNavigation(0, true);

                    // Show error and return to TitleScreen
                    Core.Instance.BaseModule.ShowErrorAndReturnToIntro(null);
                    break;
                case ATransaction.TransactionStatus.SUCCESS:
                {
                    int availablePhotosCount = _photosManager.availablePhotosCount;
                    // Keeps the first visible photo inside the new photo count; example with 25
                    // photos and 4 columns: a first photo of 28 becomes 24 and stays 24 after row
                    // alignment.
                    int firstPhotoInViewClamped = Mathf.Max(0, Mathf.Min(firstPhotoInView, availablePhotosCount - 1));
                    
                    // Align the first photo in view to the start of its row
                    firstPhotoInViewClamped = Mathf.FloorToInt((float)firstPhotoInViewClamped/horizontalButtonCount) * horizontalButtonCount;
                    
                    // Keep the selection index between 0 and the PhotoButtons length
                    int updatedSelectionIndex = Mathf.Min(0, firstPhotoInView - firstPhotoInViewClamped);
                    if (updatedSelectionIndex >= photoButtons.Length)
                    {
                        updatedSelectionIndex = 0;
                    }
                    
                    firstPhotoInView = firstPhotoInViewClamped;
                    // Called with the same first photo, LoadPhotosRangeIntoView runs neither shift
                    // branch, so every cell in view is requested again with the refreshed count.
                    photosInViewCount = 0;
                    int photosInView = CalculatePhotosInViewCount(photoButtons.Length, _photosManager.availablePhotosCount, firstPhotoInView);
                    
                    // Show the photos again with the proper amounts of photos available
                    UpdateViewAndSelection(firstPhotoInViewClamped, photosInView, updatedSelectionIndex);
                    
                    // Update amount of photos available
                    RefreshTotalPhotoCountDisplayText(_photosManager.availablePhotosCount);
                }
                    break;
                case ATransaction.TransactionStatus.BUSY:
                    break; // Do nothing
            }

            // Load in any photo data we have queued up
            if (nextLoadingInfoSlot != 0)
            {
                int curLoadingSlot = nextLoadingInfoSlot;
                int prevLoadingSlot = curLoadingSlot - 1;
                while (curLoadingSlot != 0)
                {
                    int i = curLoadingSlot - 1;
                    // Swapping COMPLETE to NULL claims the result, so it is applied once even if
                    // LoadPhotoResult and this loop overlap.
                    if (Interlocked.CompareExchange(ref photoLoadInfos[i].loadComplete, (int)PhotoLoadStatus.NULL, (int)PhotoLoadStatus.COMPLETE) == (int)PhotoLoadStatus.COMPLETE)
                    {
                        // photoIndex is absolute; the result goes to the button currently showing
                        // it, and a result for a photo scrolled out of view is dropped while its
                        // slot is still freed.
                        int viewIndex = photoLoadInfos[i].photoIndex - firstPhotoInView;
                        if (viewIndex >= 0 && viewIndex < photoButtons.Length)
                        {
                            PhonePictureData pictureData = photoLoadInfos[i].pictureData;
                            photoButtons[viewIndex].SetPhoto(pictureData);

                            if (viewIndex == selectedButtonIndex)
                            {
                                // Make sure we re-enable the fill animation when we finish loading
                                photoButtons[viewIndex].ShowSelectionImage();
                            }
                        }

                        // Remove from loading list
                        if (nextLoadingInfoSlot == curLoadingSlot)
                        {
                            // Removing the head just advances nextLoadingInfoSlot.
                            nextLoadingInfoSlot = photoLoadInfos[i].next;
                        }
                        else
                        {
                            // Removing current slot from LoadingList
                            photoLoadInfos[prevLoadingSlot].next = photoLoadInfos[i].next;
                        }

                        // Insert into free list for loading
                        photoLoadInfos[i].next = InsertIntoFreeList(ref nextFreeInfoSlot, curLoadingSlot);
                    }

                    curLoadingSlot = photoLoadInfos[i].next;
                    prevLoadingSlot = i;
                }
            }

            // Checked before the state switch so the switch can finish the deletion in the same
            // frame; the 2 to 0 swap also readies deletionStatus for the next deletion.
            if (state == PhotosAlbumState.DELETION_CONFIRMATION
                && Interlocked.CompareExchange(ref deletionStatus, 0, 2) == 2)
            {
                state = PhotosAlbumState.DELETION_COMPLETE;
                // Refreshing the count starts the SUCCESS path above, which reloads the view
                // without the deleted photo.
                _photosManager.RefreshPhotoCountAsync();
            }

            switch (state)
            {
                case PhotosAlbumState.DELETION_CONFIRMATION:
                    // yes and no statuses will be manipulated by UI Prompt. If not done quickly, the following section could go wrong.
                    break;
                case PhotosAlbumState.ALBUM:
                    // In ALBUM at most one action runs per frame: each branch that acts returns
                    // right away.
                    if (coreInstance.GameInput.GetButtonNew(20, 0))
                    {
                        Core.Instance.UIManager.PopCurrentMenu();
                        return;
                    }
                    if (coreInstance.GameInput.GetButtonNew(19, 0))
                    {
                        ShowPhotoFullscreen();
                        return;
                    }
                    // Deletion needs a selected cell whose photo data has loaded, the same check
                    // ShowPhotoFullscreen uses.
                    if (coreInstance.GameInput.GetButtonNew(59, 0) 
                            && selectedButtonIndex >= 0 
                            && _photosManager.availablePhotosCount > 0
                            && photoButtons[selectedButtonIndex].HasPhotoData())
                    {
                        state = PhotosAlbumState.DELETION_CONFIRMATION;
                        // probably useful. Keep reference to the lambda
                        yesActionDeletionPrompt = () => { DeletePhoto(selectedButtonIndex); };
                        deletionPrompt.Show("PHOTOS_MESSAGE", "CHOICEPROMPT_YES", "CHOICEPROMPT_NO", yesActionDeletionPrompt, CancelPhotoDeletion);
                        // Disable Photo Interactability until the deletion is over.
                    }
                    break;
                case PhotosAlbumState.FULLSCREEN:
                    if (coreInstance.GameInput.GetButtonNew(19, 0))
                    {
                        ToggleFullscreenUI();
                        return;
                    }
                    if (coreInstance.GameInput.GetButtonNew(20, 0))
                    {
                        HidePhotoFullscreen();
                        return;
                    }
                    break;
                case PhotosAlbumState.FULLSCREEN_WAIT_FRAME:
                    // The frame after entering fullscreen only switches state, so fullscreen input
                    // checks begin on the next Update.
                    state = PhotosAlbumState.FULLSCREEN;
                    break;
                case PhotosAlbumState.DELETION_CANCEL:
                    state = PhotosAlbumState.ALBUM;
                    break;
                case PhotosAlbumState.DELETION_COMPLETE:
                    // CloseDeletionPrompt sets DELETION_CANCEL, which is replaced by ALBUM on the
                    // next line.
                    CloseDeletionPrompt();
                    state = PhotosAlbumState.ALBUM;
                    // Re-enable navigation events
                    EventSystem.current.sendNavigationEvents = true;
                    break;
            }
        }

        /// <summary>
        /// Lets buttons ignore clicks and selection while the fullscreen view or the deletion
        /// prompt is active.
        /// </summary>
        internal bool PhotoButtonsInteractable()
        {
            return state == PhotosAlbumState.ALBUM;
        }

        /// <summary>
        /// Moves the highlight from the previous button to the new one; -1 only clears it. The
        /// EventSystem selection is set at the end of the frame by EndOfFrameSelect.
        /// </summary>
        internal void SetSelection(int selectionIndex)
        {
            // Hide previous selected photo
            if (selectedButtonIndex >= 0)
            {
                photoButtons[selectedButtonIndex].HideSelectionImage();
            }

            if (selectionIndex >= 0)
            {
                // Show new selected photo
                photoButtons[selectionIndex].ShowSelectionImage();
                StartCoroutine(EndOfFrameSelect(selectionIndex));
            }
            // Stored after the highlight changes because the hide step above reads the old index.
            selectedButtonIndex = selectionIndex;
        }

        /// <summary>
        /// Update the first photo in View, the amount of photos in view, the selection index while updating the internal
        /// photo loader, the scroll bar and the set button navigation
        /// </summary>
        /// <param name="firstPhotoInView">New first photo in the 2D view</param>
        /// <param name="photosInViewCount">New photos in view count in the 2D view</param>
        /// <param name="selectionIndex">New selected photo</param>
        internal void UpdateViewAndSelection(int firstPhotoInView, int photosInViewCount, int selectionIndex, bool updateScrollBar = true)
        {
            // Update Loader
            selectionIndex = LoadPhotosRangeIntoView(firstPhotoInView, photosInViewCount, selectionIndex, updateScrollBar);
            // LoadPhotosRangeIntoView returns the selection translated into the new window, so the
            // same photo stays highlighted when it is still visible.
            SetSelection(selectionIndex);
        }

        /// <summary>
        /// Reacts only to a move that leaves the visible grid; moves inside it go through the
        /// explicit navigation set by SetButtonNavigation. Left and right move the selection target
        /// to the new cell, up and down keep the current selection.
        /// </summary>
        internal void OnUIMove(int index, MoveDirection moveDirection)
        {
            int newIndex = index;
            int index2 = selectedButtonIndex; // Index at which to set the selection
            switch(moveDirection)
            {
                case MoveDirection.Left:
                    newIndex = index - 1;
                    index2 = newIndex;
                    break;
                case MoveDirection.Right:
                    newIndex = index + 1;
                    index2 = newIndex;
                    break;
                case MoveDirection.Up:
                    newIndex = index - horizontalButtonCount;
                    break;
                case MoveDirection.Down:
                    newIndex = index + horizontalButtonCount;
                    break;
            }
            if (newIndex < 0 || newIndex >= horizontalButtonCount * rowsInViewCount)
            {
                // The row change is rounded away from zero, so any step past an edge scrolls a
                // whole row. Example with 4 columns: Right from cell 11 gives 0.25 and scrolls 1
                // row down, and Left from cell 0 gives -0.25 and scrolls 1 row up.
                float rowDelta = (newIndex - index) / (float) horizontalButtonCount;
                float rowSign = Mathf.Sign(rowDelta);
                int rowsMoved = (int) (rowSign * Mathf.Ceil(rowSign * rowDelta));
                int totalPhotosInExtraRows = Mathf.Max(0, _photosManager.availablePhotosCount - rowsInViewCount*horizontalButtonCount);
                // Last row-aligned first photo that still fills the view; example with 30 photos
                // and 12 cells in 4 columns: 18 extra photos round up to 20, showing photos 20 to
                // 29.
                int maxPossibleFirstPhotoInView = horizontalButtonCount * Mathf.CeilToInt((float) totalPhotosInExtraRows/horizontalButtonCount);
                int firstPhotoInView = Mathf.Clamp(this.firstPhotoInView + rowsMoved*horizontalButtonCount, 0, maxPossibleFirstPhotoInView);
                int photosInView = CalculatePhotosInViewCount(photoButtons.Length, _photosManager.availablePhotosCount, firstPhotoInView);
                if (this.firstPhotoInView != firstPhotoInView)
                {
                    // index2 is relative to the old window, and LoadPhotosRangeIntoView shifts it:
                    // Right from cell 11 passes 12, and after a 4-photo scroll it becomes 8, the
                    // next photo.
                    UpdateViewAndSelection(firstPhotoInView, photosInView, index2);
                }
            }
        }

        /// <summary>
        /// Called when a button gains focus; an unchanged index is skipped so the highlight and
        /// coroutine are not restarted.
        /// </summary>
        internal void OnUISelect(int index)
        {
            if (index != selectedButtonIndex)
            {
                SetSelection(index);
            }
        }

        /// <summary>
        /// Sets the EventSystem selection after the frame finishes rendering instead of during the
        /// current input handling.
        /// </summary>
        private IEnumerator EndOfFrameSelect(int movedIndex)
        {
            yield return new WaitForEndOfFrame();
            EventSystem.current.SetSelectedGameObject(photoButtons[movedIndex].gameObject);
        }

        /// <summary>
        /// Moves the window to start at photoIndexFrom, copying already loaded images between
        /// buttons where the old and new windows overlap, and requests loads for the rest.
        /// rangeStatus marks each cell as COMPLETE when an image was copied and NULL when it still
        /// needs loading.
        /// </summary>
        internal int LoadPhotosRangeIntoView(int photoIndexFrom, int photosToLoadCount, int selectionIndex, bool updateScrollBar)
        {
            // Temp arrays are zero-filled by default, so any cell not touched below counts as NULL
            // and is loaded.
            NativeArray<int> rangeStatus = new NativeArray<int>(photoButtons.Length, Allocator.Temp);
            // Buttons with loaded pictures
            if (firstPhotoInView > photoIndexFrom)
            {
                int rowsShown = (int)Mathf.Ceil((float)(firstPhotoInView - photoIndexFrom) / horizontalButtonCount);
                int firstIndex = -(rowsShown * horizontalButtonCount);
                // To Stop backwards iteration when leaving the for loop
                int newPhotosInViewFrom = 0;
                int newPhotosInViewTo = photoButtons.Length;
                // Still has Photos on view after the amount of rows being shown goes over?
                if (rowsShown < totalRowsCount)
                {
                    // Re-use pictures here if already loaded
                    for (int i = (photoButtons.Length - 1); i >= rowsShown * horizontalButtonCount; --i)
                    {
                        rangeStatus[i] = photoButtons[i + firstIndex].HasPhotoData()? (int)PhotoLoadStatus.COMPLETE : (int)PhotoLoadStatus.NULL;
                        if (photoButtons[i + firstIndex].HasPhotoData())
                        {
                            photoButtons[i].SetPhoto(photoButtons[i + firstIndex]);
                        }
                        else
                        {
                            photoButtons[i].ClearPhoto();
                        }
                    }
                    // Only the new top rows remain to be cleared; when the jump is a full grid or
                    // more, every button is cleared.
                    newPhotosInViewTo = rowsShown * horizontalButtonCount;
                }

                // Clear rest of PhotoButtons
                for (int i = newPhotosInViewFrom; i < newPhotosInViewTo; ++i)
                {
                    rangeStatus[i] = (int)PhotoLoadStatus.NULL;
                    photoButtons[i].ClearPhoto(); // Clear Non-Reused Photos
                }
            }
            else if (firstPhotoInView < photoIndexFrom)
            {
                // Already existing pictures
                int photoIndexDiff = photoIndexFrom - firstPhotoInView;
                int rowsRemoved = GetRowFromPhotoCeil(photoIndexDiff, horizontalButtonCount); // Rows removed
                int traverseIndex = photoIndexDiff;
                // Decide whether to break loop at the start if has photos in view or at the end while going backwards
                int newPhotosInViewFrom = 0;
                int newPhotosInViewTo = photoButtons.Length;
                // Still has Photos on view after the amount of rows being removed goes over?
                if (rowsRemoved < totalRowsCount)
                {
                    // Re-use pictures here if already loaded
                    for (int i = 0; i < (totalRowsCount - rowsRemoved) * horizontalButtonCount; ++i)
                    {
                        int oldMemoryIndex = i + traverseIndex;
                        rangeStatus[i] = photoButtons[oldMemoryIndex].HasPhotoData()? (int)PhotoLoadStatus.COMPLETE : (int)PhotoLoadStatus.NULL;
                        if (oldMemoryIndex < photoButtons.Length && photoButtons[oldMemoryIndex].HasPhotoData())
                        {
                            photoButtons[i].SetPhoto(photoButtons[oldMemoryIndex]);
                        }
                        else
                        {
                            photoButtons[i].ClearPhoto();
                        }
                    }
                    newPhotosInViewFrom = (totalRowsCount - rowsRemoved) * horizontalButtonCount;
                    // Clears from the end of the reused cells up to the previous
                    // photosInViewCount, which is not yet updated here.
                    newPhotosInViewTo = photosInViewCount;
                }
                // Clear rest of PhotoButtons
                for (int i = newPhotosInViewFrom; i < newPhotosInViewTo; ++i)
                {
                    rangeStatus[i] = (int)PhotoLoadStatus.NULL;
                    photoButtons[i].ClearPhoto(); // Clear Non-Reused Photos
                }
            }

            // Calculate offset from new photoIndex to maintain selection
            int selectionOffset = photoIndexFrom - firstPhotoInView;

            firstPhotoInView = photoIndexFrom;
            photosInViewCount = photosToLoadCount;

            // Load photos that need to be loaded
            for (int i = 0; i < photosInViewCount; ++i)
            {
                if (rangeStatus[i] == (int)PhotoLoadStatus.NULL)
                {
                    // Ready to Load!
                    int photoIndex = firstPhotoInView + i;
                    int freeInfoSlot = nextFreeInfoSlot;

                    // We ran out of info slots. Remove from loading all slots that are outside of the view range, then regrab free info slots
                    if (freeInfoSlot == 0)
                    {
                        // we don't have a free slot for loading, so remove something from loading that is outside of the visible range (with some overhead)
                        int curSlot = 0;
                        int prevSlot = 0;
                        int slotToSteal = nextLoadingInfoSlot;
                        int prevSlotToSteal = slotToSteal - 1;
                        
                        while (slotToSteal != 0)
                        {
                            int stealIndex = slotToSteal - 1;
                            int loadStatus = Volatile.Read(ref photoLoadInfos[stealIndex].loadComplete);

                            // Stop search on finding a item already being loaded
                            if (loadStatus == (int)PhotoLoadStatus.LOADING && photoLoadInfos[stealIndex].photoIndex == photoIndex)
                            {
                                curSlot = 0;
                                prevSlot = 0;
                                break;
                            }

                            // Keeps the last matching slot in list order as the candidate, along
                            // with the array index of the slot before it for unlinking.
                            if (IsLoadingPictureCompleteOrOutOfRange(loadStatus, photoLoadInfos[stealIndex].photoIndex, firstPhotoInView, photosInViewCount))
                            {
                                curSlot = slotToSteal;
                                prevSlot = prevSlotToSteal;
                            }
                            slotToSteal = photoLoadInfos[stealIndex].next;
                            prevSlotToSteal = stealIndex;
                        }
                        
                        // Release the slot we found to use again
                        if (curSlot != 0)
                        {
                            int index = curSlot - 1;
                            // Setting NULL makes a later LoadPhotoResult for the released request
                            // fail its LOADING check.
                            Interlocked.Exchange(ref photoLoadInfos[index].loadComplete, (int)PhotoLoadStatus.NULL);
                            if (nextLoadingInfoSlot == curSlot)
                            {
                                nextLoadingInfoSlot = photoLoadInfos[index].next;
                            }
                            else
                            {
                                // Removing current slot from LoadingList
                                photoLoadInfos[prevSlot].next = photoLoadInfos[index].next;
                            }

                            // Insert into free list for loading
                            photoLoadInfos[index].next = InsertIntoFreeList(ref nextFreeInfoSlot, curSlot);
                        }
                        // If nothing could be released this stays 0 and the cell keeps its loading
                        // icon without a request.
                        freeInfoSlot = nextFreeInfoSlot;
                    }

                    // Request more PhotosData
                    if (freeInfoSlot != 0)
                    {
                        int index = freeInfoSlot - 1;

                        // Remove from freelist
                        nextFreeInfoSlot = photoLoadInfos[index].next;

                        // Insert into the nextLoadingSlot
                        int prevSlot = InsertIntoFreeList(ref nextLoadingInfoSlot, freeInfoSlot);

                        // Build PhotoLoadInfo struct. Create a struct variable then assign it. This causes the explicit changes to be pushed as a block. Helpful for threads and volatile variables
                        PhotoLoadInfo loadInfo;
                        loadInfo.next = prevSlot;
                        loadInfo.loadComplete = (int)PhotoLoadStatus.LOADING;
                        loadInfo.photoIndex = photoIndex;
                        loadInfo.pictureData = null;
                        photoLoadInfos[index] = loadInfo;

                        // The array index goes with the request so LoadPhotoResult can find the
                        // slot again.
                        _photosManager.LoadPhotoAsync(index, photoIndex, LoadPhotoResult);
                    }
                }
            }
            SetButtonNavigation(photosInViewCount, updateScrollBar);

            // Valid cell range for the translated selection: the occupied cells, capped at the
            // grid size.
            int safeSelectionIndex = Mathf.Min(photosInViewCount, horizontalButtonCount* rowsInViewCount);
            int updatedSelectionIndex = selectionIndex - selectionOffset;
            // If the translated selection leaves the window, keep the previous button index, or
            // move to the last occupied cell when that index is past it.
            if (updatedSelectionIndex < 0 || updatedSelectionIndex >= safeSelectionIndex)
            {
                // lost our selection, make a new one
                updatedSelectionIndex = selectedButtonIndex; // Default selectionIndex is the last selected index
                if (selectedButtonIndex >= safeSelectionIndex)
                {
                    updatedSelectionIndex = safeSelectionIndex - 1; // Go to the last photo in view
                }
            }
            // new selection index
            return updatedSelectionIndex;
        }

        /// <summary>
        /// Get if the prefs data is not null or loading state has been completed.
        /// Also check if the photo is within view to prevent culling the load.
        /// Out of view items are culled to shorten the grid scanning for a free slot.
        /// </summary>
        /// <param name="loadStatus"></param>
        /// <param name="photoIndex"></param>
        /// <param name="firstPhotoInView"></param>
        /// <param name="totalPhotosInViewCount"></param>
        /// <returns>If the data can be overwritten or free the slot for loading</returns>
        private static bool IsLoadingPictureCompleteOrOutOfRange(int loadStatus, int photoIndex, int firstPhotoInView, int totalPhotosInViewCount)
        {
            return loadStatus == (int)PhotoLoadStatus.COMPLETE 
                || ((loadStatus == (int)PhotoLoadStatus.LOADING) && (photoIndex < firstPhotoInView || photoIndex >= (firstPhotoInView + totalPhotosInViewCount)));
        }

        /// <summary>
        /// True when any occupied visible cell still lacks photo data, checking at most the cells
        /// of the visible grid.
        /// </summary>
        private bool IsLoadingAnyVisiblePhoto()
        {
            bool isLoadingAny = false;
            int totalPhotoLimit = Mathf.Min(photosInViewCount, horizontalButtonCount * rowsInViewCount);
            for (int i = 0; i < totalPhotoLimit; ++i)
            {
                if (!photoButtons[i].HasPhotoData())
                {
                    isLoadingAny = true;
                    break;
                }
            }
            return isLoadingAny;
        }
    }
}
