/*
 * Holds the TextMesh Pro sprite assets for button glyphs: a default asset, a keyboard asset, and
 * per-controller assets keyed by GUID string. A controller with no entry falls back to the default
 * asset, and the glyph checks report whether a sprite index exists in the chosen asset.
 */
using System;
using UnityEngine;
using TMPro;

namespace Reptile
{
    [CreateAssetMenu(order = 1, fileName = "ButtonSpriteData", menuName = "Reptile/Platform/Button sprite data")]
    public class ButtonSpriteData : ScriptableObject
    {
        [Tooltip(@"This is the default button sprite that is used in the game")]
        public TMP_SpriteAsset defaultButtonSpriteAsset;

        [Tooltip(@"This the keyboard asset that can be used if it is supported")]
        public TMP_SpriteAsset keyboardSpriteAsset;

        /// <summary>
        /// Keys are compared against Guid.ToString(), the lowercase hyphenated form, so entries
        /// written in any other format never match.
        /// </summary>
        [SerializeField, Tooltip(@"These are the assets that can be used if there is need of supporting multiple types of controllers")]
        private ButtonSpriteDictionary buttonSpriteAssets = new ButtonSpriteDictionary();

        public TMP_SpriteAsset GetButtonSpriteForGUID(Guid controllerGUID)
        {
            TMP_SpriteAsset buttonSpriteAsset = null;

            if (!buttonSpriteAssets.TryGetValue(controllerGUID.ToString(), out buttonSpriteAsset))
            {
                buttonSpriteAsset = defaultButtonSpriteAsset;
            }

            return buttonSpriteAsset;
        }

        public bool HasKeyboardButtonGlyph(uint spriteIndex)
        {
            return HasButtonGlyph(spriteIndex, keyboardSpriteAsset);
        }

        public bool HasJoystickButtonGlyph(uint spriteIndex, Guid controllerGUID)
        {
            TMP_SpriteAsset joystickSpriteAsset = GetButtonSpriteForGUID(controllerGUID);
            return HasButtonGlyph(spriteIndex, joystickSpriteAsset);
        }

        private bool HasButtonGlyph(uint spriteIndex, TMP_SpriteAsset buttonSpriteAsset)
        {
            // A missing asset, such as an unset keyboard asset, counts as having no glyph.
            if (buttonSpriteAsset == null)
                return false;

            // Valid indices run from 0 to count minus one; with 20 sprites, index 19 passes and 20
            // fails.
            return spriteIndex < buttonSpriteAsset.spriteCharacterTable.Count;
        }
    }

    [Serializable]
    public class ButtonSpriteDictionary : SerializableDictionary<string, TMP_SpriteAsset> { }
}
