/*
 * Chooses the TextMeshPro sprite asset that button glyphs are drawn from, and checks whether a
 * glyph index exists for the active device. The constructor takes the sprite data and GameInput
 * and caches GameInput's Rewired controller handler. The joystick paths ask that handler for
 * player 0's current joystick type GUID and look up the asset or glyph by it. The keyboard paths
 * use the single keyboard asset. Mouse element ids map to keyboard sprite indices by adding
 * MOUSE_SPRITE_START_INDEX.
 */
using System;
using Rewired;
using TMPro;
using UnityEngine;

namespace Reptile
{
    public class TextMeshProButtonSpriteHandler
    {

        #region fd670d5f-51dc-4926-849b-375f12b3e01d
        public TextMeshProButtonSpriteHandler(ButtonSpriteData buttonSpriteData, GameInput gameInput)
        {
            this.buttonSpriteData = buttonSpriteData;
            this.gameInput = gameInput;

            rewiredControllerHandler = gameInput.RewiredControllerHandler;
        }
        #endregion

        #region b3a9115d-c420-4e3d-bd69-dab8805a4802
        /// <summary>
        /// The result is the sum of the id and the offset. For example, element id 3 becomes sprite
        /// index 135.
        /// </summary>
        internal static int ConvertMouseElementIdToKeyboardSpriteIndex(int elementId)
        {
            return elementId += MOUSE_SPRITE_START_INDEX;
        }
        #endregion

        #region cd49147a-341e-4681-82c5-347457f1c7d2
        /// <summary>
        /// Only player 0's controller is considered. Anything that is not a joystick, such as a
        /// keyboard or mouse, gets the keyboard asset.
        /// </summary>
        public void SetCurrentControllerUITextButtonSpriteAsset(TextMeshProUGUI textMesh)
        {
            if (gameInput.IsPlayerControllerJoystick(0))
            {
                SetUITextButtonJoystickSpriteAsset(textMesh);
                return;
            }

            SetUITextButtonKeyboardSpriteAsset(textMesh);
        }
        #endregion

        #region bc28c40f-b436-4864-8d3f-982a7ea7c43d
        /// <summary>
        /// Looks up the asset by the GUID of player 0's current joystick type, so different
        /// joystick types can map to different sprite sheets.
        /// </summary>
        public void SetUITextButtonJoystickSpriteAsset(TextMeshProUGUI textMesh)
        {
            Guid currentGUID = rewiredControllerHandler.GetPlayerCurrentControllerTypeGuid(ControllerType.Joystick, 0);
            TMP_SpriteAsset buttonSpriteAsset = buttonSpriteData.GetButtonSpriteForGUID(currentGUID);

            SetSpriteAssetOnTextMesh(textMesh, buttonSpriteAsset);
        }
        #endregion

        #region 67e9ccf3-ca31-4173-be2e-b790a4612b3b
        public void SetUITextButtonKeyboardSpriteAsset(TextMeshProUGUI textMesh)
        {
            SetSpriteAssetOnTextMesh(textMesh, buttonSpriteData.keyboardSpriteAsset);
        }
        #endregion

        #region 878af36a-ab2f-4714-9c74-01ab16c6bc6c
        /// <summary>
        /// Returns false for missing sprite data or a negative index. Any controller type other
        /// than Joystick is checked against the keyboard glyphs.
        /// </summary>
        public bool HasButtonGlyphSprite(Int32 buttonGlyphSpriteIndex, ControllerType controllerType)
        {
            Boolean hasButtonGlyphSprite = DetermineHasButtonGlyphSprite(buttonGlyphSpriteIndex, controllerType);
            if (!hasButtonGlyphSprite)
            {
                HandleNoButtonGlyphFound(buttonGlyphSpriteIndex);
            }

            return hasButtonGlyphSprite;
        }
        #endregion

        #region a25e7c3d-0e4a-4dfb-83a7-2e0156081e79
        private Boolean DetermineHasButtonGlyphSprite(Int32 buttonGlyphSpriteIndex, ControllerType controllerType)
        {
            if (buttonSpriteData == null)
            {
                return false;
            }

            if (buttonGlyphSpriteIndex < 0)
            {
                return false;
            }

            if (controllerType == ControllerType.Joystick)
            {
                return DetermineHasJoyStickButtonGlyphSprite(buttonGlyphSpriteIndex);
            }

            // The negative check above keeps the UInt32 cast from wrapping: -1 is rejected instead
            // of becoming a huge index.
            return buttonSpriteData.HasKeyboardButtonGlyph((UInt32)buttonGlyphSpriteIndex);
        }
        #endregion

        #region 622f2f7b-3797-4e35-8653-3db7f925e669
        private Boolean DetermineHasJoyStickButtonGlyphSprite(Int32 buttonGlyphSpriteIndex)
        {
            if (buttonGlyphSpriteIndex < 0)
            {
                return false;
            }

            // The joystick glyph lookup is keyed by index and by the current joystick type GUID,
            // so the same index can exist for one gamepad and not for another.
            Guid currentGUID = rewiredControllerHandler.GetPlayerCurrentControllerTypeGuid(ControllerType.Joystick, 0);
            return buttonSpriteData.HasJoystickButtonGlyph((UInt32)buttonGlyphSpriteIndex, currentGUID);
        }
        #endregion

        #region da9aa8e7-43c8-46db-88d6-26adf3c014d7
        private void HandleNoButtonGlyphFound(Int32 buttonGlyphSpriteIndex)
        {
        }
        #endregion

        #region a3270cda-74d7-463b-87ec-069bbafd58b3
        /// <summary>
        /// Assigns only when no asset is set or the asset differs, so repeated refreshes with the
        /// same device leave the text mesh as it is.
        /// </summary>
        private void SetSpriteAssetOnTextMesh(TextMeshProUGUI textMesh, TMP_SpriteAsset buttonSpriteAsset)
        {
            if (textMesh.spriteAsset == null || !textMesh.spriteAsset.Equals(buttonSpriteAsset))
            {
                textMesh.spriteAsset = buttonSpriteAsset;
            }
        }
        #endregion

        public const Int32 MOUSE_SPRITE_START_INDEX = 132;

        private ButtonSpriteData buttonSpriteData = null;

        private GameInput gameInput = null;
        private RewiredControllerHandler rewiredControllerHandler = null;
    }
}
