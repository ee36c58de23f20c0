/*
 * Runs the menu for choosing a skin for the player's skateboard, BMX or inline skates. Init hides
 * the menu, sorts the three skin arrays by the digit ending each texture name, and clones the
 * first button up to ten buttons. StartMenu picks the array, texts and materials for one move
 * style and pushes the menu, and Activate labels and links the buttons from save data. Selecting a
 * button previews its skin. Clicking an unlocked one saves the skin, retextures the gear and
 * closes the menu. The buttonClicked and isTransitioning fields block input during these steps.
 */
using System;
using System.Collections;
using Reptile.Phone;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Timeline;

namespace Reptile
{
    public class StyleSwitchMenu : MonoBehaviour, IUIMenuController, IMenuAnimationTransitionController
    {
        [SerializeField]
        private GameObject firstButton;

        [SerializeField]
        private MenuTimelineButton cancelButton;

        [SerializeField] 
        private GameFontType normalGameFontType;

        [SerializeField] 
        private GameFontType selectedGameFontType;

        [SerializeField]
        private TMProLocalizationAddOn menuTitleText;

        [SerializeField]        
        private TMProLocalizationAddOn menuHeaderText;

        /// <summary>
        /// Each array is sorted in place by Init and needs at least ten entries, because Activate
        /// reads indexes 0 to 9.
        /// </summary>
        [SerializeField]
        private MoveStyleSkin[] skateboardUnlockables;

        [SerializeField]
        private MoveStyleSkin[] bmxUnlockables;

        [SerializeField]        
        private MoveStyleSkin[] rollerSkatesUnlockables;

        /// <summary>
        /// Handed to every button's SetButtonVariables call along with the two font types.
        /// </summary>
        [SerializeField] 
        private float nonSelectableAlphaValue = 0.32941177f;

        /// <summary>
        /// Points at one of the three serialized arrays, chosen by StartMenu, and is cleared by
        /// Deactivate and Dispose.
        /// </summary>
        MoveStyleSkin[] currentUnlockables;

        /// <summary>
        /// The materials on the player's own gear, retextured when a skin is confirmed.
        /// </summary>
        private Material[] moveStyleMaterials;

        /// <summary>
        /// Preview materials supplied by the StyleSwitchBehaviour, retextured on each selection.
        /// </summary>
        private Material[] previewMaterials;

        private const string skateboardTitle = "MOVESTYLE_TITLE_BOARD";
        private const string bmxTitle = "MOVESTYLE_TITLE_BMX";
        private const string rollerSkatesTitle = "MOVESTYLE_TITLE_INLINE";
        private const string skateboardHeader = "MOVESTYLE_HEADER_BOARD";
        private const string bmxHeader = "MOVESTYLE_HEADER_BMX";
        private const string rollerSkatesHeader = "MOVESTYLE_HEADER_INLINE";
        
        private StyleSwitchBehaviour clipBehaviour;

        /// <summary>
        /// Ten buttons in list order: the serialized first button at index 0, then the nine clones
        /// made by Init.
        /// </summary>
        private MenuTimelineButton[] buttons;
        private TMProLocalizationAddOn[] texts;

        /// <summary>
        /// Non-null while a locked button's shake is running, so only one shake can run at a time.
        /// </summary>
        private Coroutine travelButtonCoroutine;

        private const string lockedSkinButtonLabel = "???";

        private GameObject lastSelectedGameObject;
        /// <summary>
        /// Set once a skin or cancel has been chosen, after which selection, clicks and back
        /// presses are ignored until StartMenu or Deactivate clears it.
        /// </summary>
        private MenuTimelineButton buttonClicked;

        private MoveStyle moveStyleType = MoveStyle.SKATEBOARD;

        private bool isTransitioning = false;
        public bool IsEnabled { get; set; }
        public bool AlwaysShowOnTop { get { return false; } }
        public Menu MenuType { get { return Menu.SWITCH_STYLE_MENU; } }

        public bool AllowPauseMenu { get { return false; } }

        public bool AllowPhone { get { return false; } }

        public bool AllowMouseInput { get { return true; } }

        public bool IsTransitioning
        {
            get => isTransitioning;
        }
        /// <summary>
        /// Orders the skins so that each one sits at the array slot matching its skinIndex.
        /// Example: A with a texture ending in 2, B with no texture at slot 1, and C with a texture
        /// ending in 0 get indexes 2, 1 and 0. At slot 0, A swaps with C, giving C, B, A, and the
        /// recheck then finds every entry in place.
        /// </summary>
        private static void SortSkinUnlockables(MoveStyleSkin[] skinUnlockables)
        {
            // Assign due index values
            for (int i = 0; i < skinUnlockables.Length; i++)
            {
                // An entry without a texture keeps its current position as its index.
                if (skinUnlockables[i].skinTexture == null)
                {
                    skinUnlockables[i].skinIndex = i;
                }
                else
                {
                    string textureName = skinUnlockables[i].skinTexture.name;
                    // Only the final character is read, so a texture name must end in a single
                    // digit; any other character makes Convert.ToInt32 throw, and a digit at or
                    // beyond the array length makes the later lookup throw.
                    int index = Convert.ToInt32(textureName.Substring(textureName.Length - 1));
                    skinUnlockables[i].skinIndex = index;
                }
            }

            // Move entities to assigned positions
            for (int i = 0; i < skinUnlockables.Length; i++)
            {
                int skinIndex = skinUnlockables[i].skinIndex;

                if (i != skinIndex)
                {
                    // Leaves the entry where it is when its target slot already holds a textured
                    // entry with the right index, so a second claim on a filled slot does not swap
                    // that entry back out.
                    if (skinUnlockables[skinIndex].skinIndex == skinIndex && skinUnlockables[skinIndex].skinTexture != null) continue;
                    MoveStyleSkin targetSkinUnlockable = skinUnlockables[skinIndex];
                    skinUnlockables[skinIndex] = skinUnlockables[i];
                    skinUnlockables[i] = targetSkinUnlockable;
                    // Repeats this position so that the entry just swapped in is also placed.
                    i--;
                }
            }
        }

        /// <summary>
        /// Must run before StartMenu and Activate, because it creates the button and text arrays
        /// they use.
        /// </summary>
        public void Init()
        {
            gameObject.SetActive(false);

            // Sorting the unlockables into the correct order
            SortSkinUnlockables(skateboardUnlockables);
            SortSkinUnlockables(bmxUnlockables);
            SortSkinUnlockables(rollerSkatesUnlockables);

            // Ten buttons, matching the fixed count of 10 in Activate's loop.
            int numberOfButtons = 10;
            buttons = new MenuTimelineButton[numberOfButtons];
            texts = new TMProLocalizationAddOn[numberOfButtons];

            buttons[0] = firstButton.GetComponent<MenuTimelineButton>();
            texts[0] = firstButton.GetComponentInChildren<TMProLocalizationAddOn>();
            Transform parentTransform = firstButton.transform.parent;

            for (int i = 1; i < numberOfButtons; i++)
            {
                // Each clone is added as the last child of the first button's parent.
                GameObject buttonObj = Instantiate(firstButton, parentTransform);
                MenuTimelineButton button = buttonObj.GetComponent<MenuTimelineButton>();
                TMProLocalizationAddOn text = buttonObj.GetComponentInChildren<TMProLocalizationAddOn>();

                buttons[i] = button;
                texts[i] = text;
            }

            // Links cancel back to the last button; Activate sets these links again each time it
            // runs.
            cancelButton.SetButtonVariables(null, true, buttons[numberOfButtons - 1], null, normalGameFontType, selectedGameFontType, nonSelectableAlphaValue);
        }

        public void Dispose()
        {
            lastSelectedGameObject = null;
            currentUnlockables = null;
            clipBehaviour = null;
            moveStyleMaterials = null;
            previewMaterials = null;

            if (travelButtonCoroutine != null)
            {
                travelButtonCoroutine = null;
            }
        }

        /// <summary>
        /// Prepares state for one move style and pushes the menu. The order matters: clipBehaviour,
        /// currentUnlockables and both material sets must be set before Activate and the button
        /// handlers use them.
        /// </summary>
        public void StartMenu(StyleSwitchBehaviour clipBehaviour, MoveStyle moveStyle)
        {
            // Set up the variables that will be used to update the texture of the moveStyle gear    
            if (!(moveStyle == MoveStyle.SKATEBOARD || moveStyle == MoveStyle.BMX || moveStyle == MoveStyle.INLINE))
            {
                // Any other move style closes the menu through the behaviour at once, and the menu
                // is never pushed.
                clipBehaviour.ExitMenu();      
                return;
            }
            
            moveStyleType = moveStyle;
            this.clipBehaviour = clipBehaviour;

            // Clears the lock left by an earlier choice, so the new session accepts input.
            this.buttonClicked = null;

            previewMaterials = clipBehaviour.GetPreviewMaterials();

            // Prepare menu text
            switch (moveStyle)
            {
                case MoveStyle.SKATEBOARD:
                    menuTitleText.AssignAndUpdateText(skateboardTitle);
                    menuHeaderText.AssignAndUpdateText(skateboardHeader);
                    currentUnlockables = skateboardUnlockables;
                    break;
                case MoveStyle.BMX:
                    menuTitleText.AssignAndUpdateText(bmxTitle);
                    menuHeaderText.AssignAndUpdateText(bmxHeader);
                    currentUnlockables = bmxUnlockables;
                    break;
                case MoveStyle.INLINE:
                    menuTitleText.AssignAndUpdateText(rollerSkatesTitle);
                    menuHeaderText.AssignAndUpdateText(rollerSkatesHeader);
                    currentUnlockables = rollerSkatesUnlockables;
                    break;
            }

            // The player's live gear materials for this style, which SkinButtonClicked retextures.
            moveStyleMaterials = MoveStyleLoader.GetMoveStyleMaterials(WorldHandler.instance.GetCurrentPlayer(), moveStyle);

            Core.Instance.UIManager.PushNewMenu(Core.Instance.UIManager.styleSwitchUI);
        }

        /// <summary>
        /// Builds the ten buttons from the current save and the array that StartMenu chose.
        /// </summary>
        public void Activate()
        {
            // Get the current active save and the skin of the current character
            AUser user = Core.Instance.Platform.User;
            Player player = WorldHandler.instance.GetCurrentPlayer();

            CharacterProgress characterSaveData = Core.Instance.SaveManager.CurrentSaveSlot.GetCharacterProgress(player.character);
            // The saved skin index is compared with each button's position, which relies on
            // SortSkinUnlockables having placed each skin at its own index.
            int outfitIndex = characterSaveData.moveStyleSkin;

            #region Button setup

            MenuTimelineButton prevButton = null;
            for (int i = 0; i < 10; i++)
            {
                MenuTimelineButton button = buttons[i];
                // Copied into a local so that each lambda captures its own index; a for loop's
                // variable is shared by all iterations.
                int skinIndex = i;
                UnlockableSaveData skinUnlockableSaveData = user.GetUnlockableSaveDataFor(currentUnlockables[i]);

                // A locked skin shows the placeholder label and is passed to the button as not
                // selectable, so clicking it triggers the shake instead.
                if (skinUnlockableSaveData.IsUnlocked)
                {
                    string startTags = null;

                    // If this is the current outfit for the currently played char, underline it
                    if (skinIndex == outfitIndex)
                    {
                        startTags = "<u>";
                    }

                    texts[i].AssignAndUpdateTextWithTags(currentUnlockables[i].Title, GroupOptions.Skin, startTags);
                }
                else 
                { 
                    texts[i].AssignAndUpdateText(lockedSkinButtonLabel);
                }

                // Links the buttons as a vertical list through prev and next, with the tenth
                // button leading to cancel.
                MenuTimelineButton nextButton = (i != 9) ? buttons[i + 1] : cancelButton;
                button.SetButtonVariables(() => {
                    SkinButtonSelected(button, skinIndex);
                }, skinUnlockableSaveData.IsUnlocked, prevButton, nextButton, normalGameFontType, selectedGameFontType, nonSelectableAlphaValue);

                button.interactable = true;

                // Clearing first stops repeated Activate calls from stacking click handlers on the
                // same buttons.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => {
                    SkinButtonClicked(button, skinIndex);
                });

                button.gameObject.SetActive(true);

                prevButton = button;
            }

            // Sets cancel's previous link to the tenth button.
            cancelButton.SetButtonVariables(null, true, prevButton, null, normalGameFontType, selectedGameFontType, nonSelectableAlphaValue);

            #endregion
        }

        /// <summary>
        /// Drops the references held for this session and clears the buttonClicked lock.
        /// </summary>
        public void Deactivate()
        {
            currentUnlockables = null;
            clipBehaviour = null;
            moveStyleMaterials = null;
            previewMaterials = null;
            buttonClicked = null;
        }

        /// <summary>
        /// Previews a skin by putting its texture on the preview materials, and does nothing during
        /// a fade or after a choice has been made.
        /// </summary>
        public void SkinButtonSelected(MenuTimelineButton clickedButton, int skinIndex)
        {
            if (isTransitioning || buttonClicked != null) return;

            // Change the moveStyleMaterial for preview in style gear screen
            Texture moveStyleTexture = WorldHandler.instance.GetCurrentPlayer().CharacterConstructor.GetMoveStyleSkinTexture(moveStyleType, skinIndex);
            if (previewMaterials != null)
            {
                for (int i = 0; i < moveStyleMaterials.Length; i++)
                {
                    previewMaterials[i].mainTexture = moveStyleTexture;
                }
            }
        }

        /// <summary>
        /// For a locked button, starts the shake unless one is already running, in which case the
        /// click does nothing. For an unlocked button, locks input, saves the index, retextures the
        /// gear materials and closes the menu after the behaviour's flicker.
        /// </summary>
        public void SkinButtonClicked(MenuTimelineButton clickedButton, int skinIndex)
        {
            if (!isTransitioning && buttonClicked == null)
            {
                if (!clickedButton.canBeSelected)
                {
                    if (travelButtonCoroutine == null)
                    {
                        travelButtonCoroutine = StartCoroutine(CanNotPerformButtonActionAnimation(clickedButton));
                        return;
                    }
                }
                else
                {
                    // Set before anything else, so any further clicks, selections and back presses
                    // are ignored.
                    buttonClicked = clickedButton;

                    Core core = Core.Instance;
                    core.AudioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.confirm);

                    Player player = WorldHandler.instance.GetCurrentPlayer();
                    CharacterProgress characterSaveData = core.SaveManager.CurrentSaveSlot.GetCharacterProgress(player.character);
                    // Stores the chosen index, which Activate reads back to underline the current
                    // skin.
                    characterSaveData.moveStyleSkin = skinIndex;

                    Texture moveStyleTexture = player.CharacterConstructor.GetMoveStyleSkinTexture(moveStyleType, skinIndex);
                    for (int i = 0; i < moveStyleMaterials.Length; i++)
                    {
                        moveStyleMaterials[i].mainTexture = moveStyleTexture;
                    }

                    StartCoroutine(clipBehaviour.FlickerDelayedButtonPress(clickedButton, clipBehaviour.CloseMenu));
                }
            }
        }

        /// <summary>
        /// Shakes the button sideways: offset = 300 × (0.03125 − PingPong(t, 0.0625)), which swings
        /// between +9.375 and −9.375 with a 0.125 s cycle, so about two cycles fit into 0.25 s.
        /// </summary>
        private IEnumerator CanNotPerformButtonActionAnimation(MenuTimelineButton button)
        {
            Core.Instance.AudioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.cancel);

            RectTransform buttonRectTransform = button.RectTransform();
            float originalX = buttonRectTransform.localPosition.x;
            float duration = 0.25f;
            float times = 0.0625f;
            float passedTime = 0f;
            float maxOffset = 300f;

            do
            {
                float newX = maxOffset * ((times * 0.5f) - Mathf.PingPong(passedTime, times));
                buttonRectTransform.localPosition = new Vector3(originalX + newX, buttonRectTransform.localPosition.y, buttonRectTransform.localPosition.z);

                yield return null;
                // Time is added after the yield, so the first frame uses t = 0 and the loop ends
                // on the first frame at or past 0.25 s.
                passedTime += Core.dt;
            }
            while (passedTime < duration);

            // Restores the exact starting x and clears the handle so that a later shake can start.
            buttonRectTransform.localPosition = new Vector3(originalX, buttonRectTransform.localPosition.y, buttonRectTransform.localPosition.z);
            travelButtonCoroutine = null;
        }

        public GameObject GetLastSelectedObject()
        {
            if (lastSelectedGameObject != null)
            {
                return lastSelectedGameObject;
            }
            // Falls back to the first button when no selection has been recorded.
            return firstButton;
        }

        public void SetLastSelectedObject(GameObject selectedButton)
        {
            lastSelectedGameObject = selectedButton;
        }

        public void OnPressedBackButton()
        {
            // Uses the same lock as a click: setting buttonClicked to cancel means only one close
            // is ever started.
            if (isTransitioning || buttonClicked != null) return;

            Core.Instance.AudioManager.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.cancel);
            buttonClicked = cancelButton;
            StartCoroutine(clipBehaviour.FlickerDelayedButtonPress(cancelButton, clipBehaviour.CloseMenu));
        }

        /// <summary>
        /// Fades to black over 0.4 s, shows the menu while the screen is black, waits 0.2 s, then
        /// fades open over 0.4 s. isTransitioning stays true for the whole sequence, so selections,
        /// clicks and back presses are ignored during it.
        /// </summary>
        private IEnumerator FadeIntoMenu()
        {
            const float fadeDuration = 0.4f;
            const float shutDuration = 0.2f;

            isTransitioning = true;
            yield return Core.Instance.UIManager.effects.FadeToBlack(fadeDuration).WaitForCompletion();

            gameObject.SetActive(true);

            yield return new WaitForSeconds(shutDuration);

            yield return Core.Instance.UIManager.effects.FadeOpen(fadeDuration).WaitForCompletion();
            isTransitioning = false;
        }

        public IMenuAnimationTransitionController ShowMenu()
        {
            // Runs on Core.Instance because this object is inactive until the coroutine activates
            // it, and Unity cannot start a coroutine on an inactive object.
            Core.Instance.StartCoroutine(FadeIntoMenu());
            return this;
        }

        public IMenuAnimationTransitionController HideMenu()
        {
            gameObject.SetActive(false);
            return this;
        }

        public GameObject GetFirstFocusGameObject()
        {
            // Gives the first button its selected colour before focus is handed to it.
            buttons[0].SetSelectedColor();
            return firstButton;
        }

        public GameObject GetRoot()
        {
            return gameObject;
        }

        public void ShowOpeningMenuTransitionAnimation(Menu fromMenu)
        {
        }

        public void ShowClosingMenuTransitionAnimation(Menu toMenu)
        {
        }

        public void PlayCustomMenuAnimation(int index)
        {
        }

        public void PlayCustomMenuAnimationBackwards(int index)
        {
        }
    }
}
