/*
 * Drives the character-select overlay: a row of icons whose sprites mark the selected slot, and a
 * panel with the highlighted character's name, unlocked-outfit count and move-style icon. Init
 * must run first, because it caches the save manager that SetCharacterInformation and the outfit
 * checks read. Callers set how many icons show with SetAvailableCharacterCount, then move the
 * highlight with SetSelectedCharacterIndex or its reversed variant. Both go through
 * UpdateSelectedCharacter, which remembers the last slot in currentSelectCharacterIndex so only
 * two sprites change per move. The menu takes no focus object and closes through the back button.
 */
using UnityEngine;
using UnityEngine.UI;

using TextMeshProText = TMPro.TextMeshProUGUI;

namespace Reptile
{
    public class CharacterSelectUI : AMenuController
    {
        /// <summary>
        /// Format for the outfit label, filled with the unlocked count and then the total, for
        /// example "2/4".
        /// </summary>
        private const string outfitCountFormat = "{0}/{1}";

        /// <summary>
        /// Marks that no slot has been highlighted yet; while currentSelectCharacterIndex holds it,
        /// UpdateSelectedCharacter has no old sprite to reset.
        /// </summary>
        private const int NO_SELECTED_CHARACTER = -1;

        [SerializeField] private Sprite moveStyleSkateboardIcon;
        [SerializeField] private Sprite moveStyleSkateIcon;
        [SerializeField] private Sprite moveStyleBMXIcon;

        [SerializeField] private Sprite selectedCharacterIcon;
        [SerializeField] private Sprite deselectedCharacterIcon;
        [SerializeField] private Sprite unavailableCharacterIcon;
        /// <summary>
        /// One icon per selectable slot; each method below that takes an index rejects indices at
        /// or past this array's length.
        /// </summary>
        [SerializeField] private Image[] selectedCharacterIcons;

        [SerializeField] private TextMeshProText characterNameLabel;
        [SerializeField] private TextMeshProText characterUnlockedOutfitCountLabel;
        [SerializeField] private Image characterMoveStyle;

        [SerializeField] private OutfitUnlockable[] outfitUnlockables;

        private SaveManager saveManager;

        private int currentSelectCharacterIndex = NO_SELECTED_CHARACTER;

        /// <summary>
        /// Count cached from SetAvailableCharacterCount; the reversed index mapping depends on it,
        /// and at zero or below the reversed setter does nothing.
        /// </summary>
        private int availableCharacters;

        /// <summary>
        /// Starts hidden; must run before SetCharacterInformation, which dereferences saveManager.
        /// </summary>
        public void Init()
        {
            gameObject.SetActive(false);
            saveManager = Core.Instance.SaveManager;
        }

        public override GameObject GetFirstFocusGameObject()
        {
            // this menu only listens to input
            return null;
        }

        /// <summary>
        /// The count is stored before the icons refresh so later SetSelectedCharacterIndexReversed
        /// calls mirror against the same value.
        /// </summary>
        public void SetAvailableCharacterCount(int availableCharacters)
        {
            this.availableCharacters = availableCharacters;
            UpdateAvailableCharacterIcons(availableCharacters);
        }

        /// <summary>
        /// Index 0 maps to itself and any other index i maps to availableCharacters minus i, which
        /// mirrors the rest of the row. With 5 available, 1 becomes 4, 2 becomes 3 and 4 becomes 1.
        /// The result is checked again because it can exceed the icon array when
        /// availableCharacters is larger than that array.
        /// </summary>
        public void SetSelectedCharacterIndexReversed(int newSelectedCharacterIndex)
        {
            if (newSelectedCharacterIndex >= selectedCharacterIcons.Length)
            {
                return;
            }
            if (availableCharacters <= 0)
            {
                return;
            }

            int reversedPlayerIndex = 0;
            if (newSelectedCharacterIndex > 0)
            {
                reversedPlayerIndex = availableCharacters - newSelectedCharacterIndex;
            }

            if (reversedPlayerIndex >= selectedCharacterIcons.Length)
            {
                return;
            }
            UpdateSelectedCharacter(reversedPlayerIndex);
        }

        /// <summary>
        /// Only the upper bound is checked here; the index is otherwise used as given.
        /// </summary>
        public void SetSelectedCharacterIndex(int newSelectedCharacterIndex)
        {
            if (newSelectedCharacterIndex >= selectedCharacterIcons.Length)
            {
                return;
            }
            UpdateSelectedCharacter(newSelectedCharacterIndex);
        }

        /// <summary>
        /// Replaces the slot's sprite directly and leaves currentSelectCharacterIndex unchanged.
        /// </summary>
        public void SetCharacterUnavailable(int unavailableCharacterIndex)
        {
            if (unavailableCharacterIndex >= selectedCharacterIcons.Length)
            {
                return;
            }
            selectedCharacterIcons[unavailableCharacterIndex].sprite = unavailableCharacterIcon;
        }

        /// <summary>
        /// Reads the move style from this character's progress in the current save slot, then
        /// refreshes the outfit count, localized name and move-style icon.
        /// </summary>
        public void SetCharacterInformation(Characters character)
        {
            MoveStyle moveStyle = saveManager.CurrentSaveSlot.GetCharacterProgress(character).moveStyle;

            SetCharacterOutfitsUnlocked(character);
            SetCharacterName(character);
            SetCharacterSelectUIMoveStyle(moveStyle);
        }

        /// <summary>
        /// Base handling runs first, then the cancel sound plays, the gameplay UI is shown again
        /// and the menu pop is deferred to the end of the frame.
        /// </summary>
        protected override void HandlePressedBackButton()
        {
            base.HandlePressedBackButton();
            mn.PlaySfxUI(SfxCollectionID.MenuSfx, AudioClipID.cancel, 0f);

            uIManager.gameplay.gameObject.SetActive(true);

            uIManager.PopCurrentMenuEndOfFrame();
        }

        /// <summary>
        /// Shows the first availableCharacters icons and hides the rest. With 6 icons and 4
        /// available, slots 0 to 3 show and 4 and 5 hide; zero or a negative count hides them all.
        /// </summary>
        private void UpdateAvailableCharacterIcons(int availableCharacters)
        {
            for (int i = 0; i < selectedCharacterIcons.Length; i++)
            {
                if (i < availableCharacters)
                {
                    selectedCharacterIcons[i].gameObject.SetActive(true);
                }
                else
                {
                    selectedCharacterIcons[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The previous slot goes back to the deselected sprite before the new one is marked, so
        /// this path leaves at most one slot showing the selected sprite.
        /// </summary>
        private void UpdateSelectedCharacter(int newSelectedCharacterIndex)
        {
            if (currentSelectCharacterIndex > NO_SELECTED_CHARACTER)
            {
                selectedCharacterIcons[currentSelectCharacterIndex].sprite = deselectedCharacterIcon;
            }
            selectedCharacterIcons[newSelectedCharacterIndex].sprite = selectedCharacterIcon;
            currentSelectCharacterIndex = newSelectedCharacterIndex;
        }

        private void SetMoveStyleIcon(Sprite moveStyle)
        {
            characterMoveStyle.sprite = moveStyle;
        }

        /// <summary>
        /// The total shown is fixed at 4 here rather than counted from outfitUnlockables.
        /// </summary>
        private void SetCharacterOutfitsUnlocked(Characters character)
        {
            int unlockedOutfitsCount = GetCharacterUnlockedOutfitsCount(character);
            characterUnlockedOutfitCountLabel.text = FormatOutfitCount(unlockedOutfitsCount, 4);
        }

        /// <summary>
        /// Scans every entry and counts those that belong to the given character and are unlocked;
        /// entries for other characters are skipped. A character with four entries, one default and
        /// one unlocked in the save, gives 2.
        /// </summary>
        private int GetCharacterUnlockedOutfitsCount(Characters character)
        {
            int unlockedOutfitCount = 0;
            for (int i = 0; i < outfitUnlockables.Length; i++)
            {
                bool isUnlocked = false;
                if (outfitUnlockables[i].character == character)
                {
                    isUnlocked = IsOutfitUnlocked(outfitUnlockables[i]);
                }
                if (isUnlocked)
                {
                    unlockedOutfitCount++;
                }
            }
            return unlockedOutfitCount;
        }

        /// <summary>
        /// Default unlockables count as unlocked without a save lookup; others are looked up by Uid
        /// in the current save slot.
        /// </summary>
        private bool IsOutfitUnlocked(AUnlockable unlockable)
        {
            if (unlockable.IsDefault)
            {
                return true;
            }

            return saveManager.CurrentSaveSlot.GetUnlockableDataByUid(unlockable.Uid).IsUnlocked;
        }

        private string FormatOutfitCount(int unlockedCount, int totalCount)
        {
            return string.Format(outfitCountFormat, unlockedCount, totalCount);
        }

        private void SetCharacterName(Characters character)
        {
            characterNameLabel.text = Core.Instance.Localizer.GetCharacterName(character);
        }

        /// <summary>
        /// INLINE uses the skate icon; any value not listed leaves the previous icon in place.
        /// </summary>
        private void SetCharacterSelectUIMoveStyle(MoveStyle moveStyle)
        {
            switch (moveStyle)
            {
                case MoveStyle.BMX:
                    SetMoveStyleIcon(moveStyleBMXIcon);
                    break;
                case MoveStyle.SKATEBOARD:
                    SetMoveStyleIcon(moveStyleSkateboardIcon);
                    break;
                case MoveStyle.INLINE:
                    SetMoveStyleIcon(moveStyleSkateIcon);
                    break;
            }
        }
    }
}
